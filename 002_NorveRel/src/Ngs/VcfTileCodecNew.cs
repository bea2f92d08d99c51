/*
 * Encodes and decodes per-sample variant tiles: a VcfTileHead lists the alleles at each position,
 * and a VcfTile lists each sample's allele indices into that head, with phase and dosage.
 * GetVcfNonEmptyEntries walks head and tile entries together by position in their lists, skips
 * empty tile entries and can clip to a position range. GetSnps and GetTileStatistics consume those
 * pairs. Head and tile each serialize through a version-1 handler registered in their static
 * constructors, and the payload is compressed only when that saves enough. Head and tile entries
 * must line up one-to-one, or with the sampled head subset, for the pairing to be meaningful.
 */
using Qualara.IO.Compression.LZ4;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Qualara;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.IO.Block;
using NorveRel.Common;
using NorveRel.SnpModels;
using Dao.Ngs;

namespace NorveRel.Ngs {
	public static class VcfTileCodecNew {
		/// <summary>
		/// Per-tile counters that can be summed across tiles with the + operator.
		/// </summary>
		public struct TileStatistics {
			public int SnpCount;
			public int NonRefDosageCount;
			public int NonRefAllelesCount;

			/// <summary>
			/// Sums field by field, so folding many tiles with + gives whole-range totals.
			/// </summary>
			public static TileStatistics operator+(TileStatistics a, TileStatistics b) {
				return new TileStatistics {
					SnpCount = a.SnpCount + b.SnpCount,
					NonRefDosageCount = a.NonRefDosageCount + b.NonRefDosageCount,
					NonRefAllelesCount = a.NonRefAllelesCount + b.NonRefAllelesCount
				};
			}
		}
		
		/// <summary>
		/// Joins a head entry with the tile entry found at the same position in the paired
		/// enumeration; it carries no position check of its own.
		/// </summary>
		public struct PairedVcfEntry
		{
			public readonly VcfTileHeadEntry HeadEntry;

			public readonly VcfTileEntry TileEntry;

			public PairedVcfEntry(VcfTileHeadEntry headEntry, VcfTileEntry tileEntry)
			{
				HeadEntry = headEntry;
				TileEntry = tileEntry;
			}
			
			/// <summary>
			/// Counts how many chromosomes carry each nucleotide index 0..3 and packs the four
			/// counts one per byte: numA in bits 0-7, numC in 8-15, numG in 16-23, numT in 24-31.
			/// Indels return 0. Example: a diploid sample with nucleotide indices 1 and 3 gives
			/// numC=1 and numT=1, which is 0x01000100.
			/// </summary>
			public uint CalculateDosageForNucAlleles(byte ploidNum)
			{
				if (HeadEntry.IsIndel)
				{
					return 0;
				}

				byte numA = 0, numC = 0, numG = 0, numT = 0;
				foreach (byte nucIndex in GetNonIndelAllAlleleNucIndices(ploidNum))
				{
					switch (nucIndex)
					{
						case 0:
							numA++;
							break;
						case 1:
							numC++;
							break;
						case 2:
							numG++;
							break;
						case 3:
							numT++;
							break;
					}
				}
				return ((uint) numA) | ((uint) numC << 8) | ((uint) numG << 16) | ((uint) numT << 24);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public byte GetNonIndelAlleleNucIndex(byte index)
			{
				// Two-step lookup: the tile entry gives the allele number for chromosome index (0
				// = reference), and the head turns that number into a 2-bit nucleotide index.
				return HeadEntry.GetNonIndelAlleleNucIndex(TileEntry.GetAlleleIndex(index));
			}
			
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public IEnumerable<byte> GetNonIndelAllAlleleNucIndices(byte ploidNum)
			{
				// Lazy; applies the same two-step lookup to each chromosome in turn.
				foreach (byte entryAlleleIndex in TileEntry.GetAlleleIndices(ploidNum))
				{
					yield return HeadEntry.GetNonIndelAlleleNucIndex(entryAlleleIndex);
				}
			}
		}

		/// <summary>
		/// When tileHasSampledEntries is set, the head side is cut down to the sampled entries, so
		/// the tile must hold exactly those entries in the same order. A null head or tile yields
		/// nothing. Range bounds are compared inclusively.
		/// </summary>
		public static IEnumerable<PairedVcfEntry> GetVcfNonEmptyEntries(VcfTileHead head, VcfTile tile, bool tileHasSampledEntries, Interval nucRange = null) {
			if (head == null || tile == null) {
				yield break;
			}

			// Fast reject when the requested range lies wholly outside the head's [Pos, PosEnd]
			// span.
			if (nucRange != null) {
				if (nucRange.Start > head.PosEnd) {
					yield break;
				}

				if (nucRange.End < head.Pos) {
					yield break;
				}
			}

			IEnumerable<VcfTileHeadEntry> headEntries = tileHasSampledEntries ? head.GetSampledEntriesWithIndex().Select(t => t.Item2) : head.Entries;
			IEnumerable<VcfTileEntry> tileEntries = tile.GetEntries();
			// Both enumerators advance once per iteration, even for skipped entries, so they stay
			// aligned. The loop ends when either side runs out, so a shorter side cuts the pairing
			// short.
			using (IEnumerator<VcfTileHeadEntry> headEnumerator = headEntries.GetEnumerator()) {
				using (IEnumerator<VcfTileEntry> tileEnumerator = tileEntries.GetEnumerator()) {
					if (nucRange != null) {
						while (headEnumerator.MoveNext() && tileEnumerator.MoveNext()) {
							VcfTileEntry tileEntry = tileEnumerator.Current;
							// Empty tile entries, where the sample matches the reference, are
							// never yielded.
							if (tileEntry.IsEmpty) {
								continue;
							}

							VcfTileHeadEntry headEntry = headEnumerator.Current;
							// Entries before the range are skipped. The first position past the
							// range ends the whole enumeration, which treats head positions as
							// ascending.
							if (headEntry.Position < nucRange.Start) {
								continue; //we still need to move next
							}

							if (headEntry.Position > nucRange.End) {
								yield break;
							}

							yield return new PairedVcfEntry(headEntry, tileEntry);
						}
					} else {
						// Unfiltered path: same lockstep walk, but without the position checks.
						while (headEnumerator.MoveNext() && tileEnumerator.MoveNext()) {
							VcfTileEntry tileEntry = tileEnumerator.Current;
							if (tileEntry.IsEmpty) {
								continue;
							}

							VcfTileHeadEntry headEntry = headEnumerator.Current;
							
							yield return new PairedVcfEntry(headEntry, tileEntry);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Turns each non-empty pair into a SnpModelIndel at the zero-based position (Position -
		/// 1). Ploidy above 4 is rejected because only the slots v0..v3 exist. If
		/// includeIndelAlleles is false, Indels stays null and indel pairs are still added, with
		/// all slots 0.
		/// </summary>
		public static TileSnps GetSnps(VcfTileHead head, VcfTile tile, bool tileHasSampledEntries, bool includeIndelAlleles = true, Interval nucRange = null) {
			var snps = new TileSnps {
				Indels = includeIndelAlleles ? new Dictionary<int, ByteString[]>() : null
			};
			// Lookup from a head allele number (any byte value) to the compact local index used
			// for this indel; it is reused for every entry.
			var b = new byte[256];
			byte ploidNum = head.PloidNumber;
			if (ploidNum > 4) {
				throw new QualaraException("Create TileSnps within VcfTileCodecNew: Only up to 4 ploid level is supported");
			}
			
			foreach (PairedVcfEntry pair in GetVcfNonEmptyEntries(head, tile, tileHasSampledEntries, nucRange)) {
				VcfTileHeadEntry headEntry = pair.HeadEntry;
				VcfTileEntry tileEntry = pair.TileEntry;
				byte refNucIndex = headEntry.RefNucIndex;

				byte v0 = 0, v1 = 0, v2 = 0, v3 = 0;

				if (headEntry.IsIndel) {
					if (includeIndelAlleles) {
						// Allele numbers for each chromosome of this sample.
						byte[] indices = tileEntry.GetAlleleIndices(ploidNum).ToArray();
						// When every called allele is a single base, the indel is recorded as a
						// plain substitution: each slot gets that base's nucleotide index, IsIndel
						// is passed as false, nothing goes into Indels, and continue skips the
						// shared Add below.
						if (indices.All(index => headEntry.IndelAlleles[index].Length == 1)) {
							v0 = SnpModelIndel.NucInd[headEntry.IndelAlleles[indices[0]][0]];
							v1 = ploidNum > 1 ? SnpModelIndel.NucInd[headEntry.IndelAlleles[indices[1]][0]] : (byte) 0;
							v2 = ploidNum > 2 ? SnpModelIndel.NucInd[headEntry.IndelAlleles[indices[2]][0]] : (byte) 0;
							v3 = ploidNum > 3 ? SnpModelIndel.NucInd[headEntry.IndelAlleles[indices[3]][0]] : (byte) 0;
							snps.Snps.Add(new SnpModelIndel(headEntry.Position - 1, refNucIndex, headEntry.RefNucIndex, v0, v1, v2, v3, ploidNum, false, tileEntry.DosageType, tileEntry.PhaseType));
							continue;
						}

						// Distinct allele numbers actually called, with 0 (reference) always
						// added. Example: diploid calls (5,0) give the set {5,0}, so Count is 2.
						HashSet<byte> uniqIndels = new HashSet<byte>(indices) {0};
						ByteString[] indelAlleles = new ByteString[uniqIndels.Count];
						// With at most 4 distinct alleles, non-reference alleles are renumbered
						// 0..count-1 in the set's enumeration order and the reference goes last at
						// index count. Example: set {0,2,5} maps 2→0 and 5→1, and the reference
						// becomes 2, giving indelAlleles [alt2, alt5, ref].
						if (uniqIndels.Count <= 4) {
							// Clears the previous entry's mappings from the first 255 slots before
							// the table is rebuilt.
							Array.Clear(b, 0, 255);

							//NOTE: we created not used "headEntry.IndelAlleles[0]" at the end of copying
							byte count = 0;
							foreach (byte uniqIndex in uniqIndels) {
								if (uniqIndex != 0) {
									b[uniqIndex] = count;
									indelAlleles[count++] = headEntry.IndelAlleles[uniqIndex];
								}
							}

							// The reference index becomes the slot just after the alternates,
							// which is why refNucIndex differs from headEntry.RefNucIndex for
							// indels.
							refNucIndex = count;
							b[0] = count;
							indelAlleles[count] = headEntry.IndelAlleles[0];
							
							// Each chromosome's head allele number is translated through b. In the
							// {5,0} example, calls (5,0) become v0=0 and v1=1.
							v0 = b[tileEntry.GetAlleleIndex(0)];
							v1 = ploidNum > 1 ? b[tileEntry.GetAlleleIndex(1)] : (byte) 0;
							v2 = ploidNum > 2 ? b[tileEntry.GetAlleleIndex(2)] : (byte) 0;
							v3 = ploidNum > 3 ? b[tileEntry.GetAlleleIndex(3)] : (byte) 0;
							
							// Keyed by the same zero-based position that the SnpModelIndel record
							// uses.
							snps.Indels[headEntry.Position - 1] = indelAlleles;
						} else {
							// Five distinct values need four different non-reference alleles plus
							// the reference, which is possible only at ploidy 4. Anything larger
							// throws.
							if (uniqIndels.Count > 5) {
								throw new QualaraException("creating snps from vcf entries: unique indel indices > 5 - how can that happen?");
							}
							
							// With five alleles the mapping is the identity on the four
							// chromosomes: slots 0..3 hold each chromosome's allele and slot 4
							// holds the reference.
							indelAlleles = new ByteString[5];
							for (int i = 0; i < 4; i++) {
								indelAlleles[i] = headEntry.IndelAlleles[tileEntry.GetAlleleIndex(i)];
							}

							indelAlleles[4] = headEntry.IndelAlleles[0];
							
							v0 = 0;
							v1 = 1;
							v2 = 2;
							v3 = 3;
							refNucIndex = 4;
							snps.Indels[headEntry.Position - 1] = indelAlleles;
						}
					}
				} else {
					// Non-indel: only the slots up to the ploidy are filled, and the rest stay 0.
					v0 = pair.GetNonIndelAlleleNucIndex(0);
					if (ploidNum > 1) {
						v1 = pair.GetNonIndelAlleleNucIndex(1);
						if (ploidNum > 2) {
							v2 = pair.GetNonIndelAlleleNucIndex(2);
							if (ploidNum > 3) {
								v3 = pair.GetNonIndelAlleleNucIndex(3);
							}
						}
					}
				}
				
				// Shared Add for non-indels and for multi-base indels. The possibly remapped
				// refNucIndex is passed alongside the head's original RefNucIndex.
				snps.Snps.Add(new SnpModelIndel(headEntry.Position - 1, refNucIndex, headEntry.RefNucIndex, v0, v1, v2, v3, ploidNum, headEntry.IsIndel, tileEntry.DosageType, tileEntry.PhaseType));
			}

			return snps;
		}

		/// <summary>
		/// Counts non-empty entries, entries whose dosage is not Reference, and non-zero allele
		/// numbers over all chromosomes. Example: a diploid entry with calls (0,1) adds 1 to
		/// NonRefAllelesCount. Ploidy comes from the tile, not the head. A null head or tile
		/// returns all zeros.
		/// </summary>
		public static TileStatistics GetTileStatistics(VcfTileHead head, VcfTile tile, bool tileHasSampledEntries) {
			if (head == null || tile == null) {
				return default;
			}

			byte ploidNum = tile.PloidNumber;
			int snpCount = 0;
			int alleleCount = 0;
			int dosageCount = 0;
			
			foreach (PairedVcfEntry pair in GetVcfNonEmptyEntries(head, tile, tileHasSampledEntries)) {
				snpCount++;
				dosageCount += pair.TileEntry.DosageType == SnpModel.DosageType.Reference ? 0 : 1;
				alleleCount += pair.TileEntry.GetAlleleIndices(ploidNum).Sum(index => (index == 0 ? 0 : 1));
			}

			return new TileStatistics {
				SnpCount = snpCount,
				NonRefAllelesCount = alleleCount,
				NonRefDosageCount = dosageCount
			};
		}
		
		/// <summary>
		/// Alleles defined at one position. Position is one-based, since CreateFromV0TileHead adds
		/// 1 and GetSnps subtracts 1. Non-indels pack 2-bit nucleotide indices into
		/// NonIndelAlleles, with the reference in bits 0-1 and alternate k at bits 2k..2k+1. For
		/// indels, IndelAlleles[0] is the reference string and the alternates follow.
		/// </summary>
		public struct VcfTileHeadEntry : ISizeAware {
			public int Position { get; set; }
			public byte NonIndelAlleles { get; set; }
			public ByteString[] IndelAlleles { get; set; }
			public bool IsIndel => IndelAlleles != null;
			
			/// <summary>
			/// Estimates the count of bytes, we may need for storing/transfering this entry
			/// </summary>
			public int EstimatedSizeBytes => 5 + (IndelAlleles?.Sum(x => x.Length + 4) ?? 0);
			
			/// <summary>
			/// For indels, the first byte of the reference string is mapped through
			/// SnpModelIndel.NucInd.
			/// </summary>
			public byte RefNucIndex {
				get {
					if (IndelAlleles == null) {
						return (byte) (NonIndelAlleles & 3);
					}

					return SnpModelIndel.NucInd[IndelAlleles[0][0]];
				}
			}
			
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public byte GetNonIndelAlleleNucIndex(int i) {
				// Example: with NonIndelAlleles 0x1B (binary 00011011), i=0→3, i=1→2, i=2→1 and
				// i=3→0.
				return (byte) ((NonIndelAlleles >> (2 * i)) & 3);
			}

			#region Equality stuff

			public override bool Equals(object obj) {
				if (ReferenceEquals(null, obj)) return false;
				if (obj.GetType() != GetType()) return false;
				return Equals((VcfTileHeadEntry) obj);
			}

			/// <summary>
			/// Compares position and packed alleles first, then indel strings element by element.
			/// Two null indel arrays count as equal, and null versus non-null counts as unequal.
			/// </summary>
			public bool Equals(VcfTileHeadEntry other) {
				if (Position != other.Position) { return false; }

				if (NonIndelAlleles != other.NonIndelAlleles) {
					return false;
				}
				
				if (IndelAlleles == null != (other.IndelAlleles == null)) {
					return false;
				}
				
				if (IndelAlleles == null) {
					return true;
				}
				
				return IndelAlleles.SequenceEqual(other.IndelAlleles);
			}

			/// <summary>
			/// Hashes only the position, which stays consistent with Equals because equal entries
			/// share a position.
			/// </summary>
			public override int GetHashCode() {
				return Position;
			}

			#endregion
		}

		/// <summary>
		/// Header shared by one tile range: Pos..PosEnd, ploidy and the ordered entries. It is
		/// serialized under the "SNPH" tag through EncoderDecoderLight.
		/// </summary>
		public class VcfTileHead : ISizeAware {

			/// <summary>
			/// The gzip form is kept only if it is at most 1/1.5 of the raw size.
			/// </summary>
			private const double MIN_ADDITION_COMPRESSION_RATIO = 1.5;
			
			private const int CURRENT_VERSION = 1;
			
			private static readonly EncoderDecoderLight<VcfTileHead> HeadEncoderDecoder = new EncoderDecoderLight<VcfTileHead>(CURRENT_VERSION, "SNPH");
			
			public int Pos { get; set; }
			public int PosEnd { get; set; }
			public byte PloidNumber { get; private set; }
			public IReadOnlyList<VcfTileHeadEntry> Entries { get; private set; }

			/// <summary>
			/// Estimates the count of bytes, we may need for storing/transfering this entry
			/// </summary>
			public int EstimatedSizeBytes => (5 + Entries?.Sum(e => e.EstimatedSizeBytes)) ?? 0;

			/// <summary>
			/// Only checks ploidy against VcfTile.MAX_PLOID_NUM; the entries array is stored as
			/// given.
			/// </summary>
			public static VcfTileHead Create(int headPosition, int headEndPosition, byte ploidNum, VcfTileHeadEntry[] entries) {
				if (ploidNum > VcfTile.MAX_PLOID_NUM) {
					throw new QualaraException($"Only up to {VcfTile.MAX_PLOID_NUM} ploid level is supported");
				}

				return new VcfTileHead {
					PloidNumber = ploidNum,
					Pos = headPosition,
					PosEnd = headEndPosition,
					Entries = entries
				};
			}

			/// <summary>
			/// Passes zero-based positions to VcfTiler.GetSampledPosIndex and yields each returned
			/// index with its entry. GetVcfNonEmptyEntries relies on this order.
			/// </summary>
			public IEnumerable<Tuple<int, VcfTileHeadEntry>> GetSampledEntriesWithIndex() {
				foreach (int i in VcfTiler.GetSampledPosIndex(Entries.Select(e => e.Position - 1))) {
					yield return Tuple.Create(i, Entries[i]);
				}
			}

			public void Encode(Stream stream) {
				HeadEncoderDecoder.Encode(stream, this);
			}

			public void Decode(Stream stream) {
				HeadEncoderDecoder.Decode(stream, this);
			}

			/// <summary>
			/// Serializes through the registered version handler into a fresh byte array.
			/// </summary>
			public byte[] EncodeToBytes() {
				using (var ms = new MemoryStream()) {
					Encode(ms);
					return ms.ToArray(); 
				}
			}

			/// <summary>
			/// Builds an empty head and fills it with Decode.
			/// </summary>
			public static VcfTileHead DecodeFromBytes(byte[] bytes) {
				var head = new VcfTileHead();
				using (var ms = new MemoryStream(bytes)) {
					head.Decode(ms);
				}

				return head;
			}

			/// <summary>
			/// Converts an older TileHead and returns null when it has no positions. Positions and
			/// Pos are shifted by +1, and PosEnd is headPosition + TILE_SNP_SIZE. Non-indel
			/// example: reference 2 with alternates 0 and 3 packs as 2 | 0&lt;&lt;2 | 3&lt;&lt;4 =
			/// 0x32.
			/// </summary>
			public static VcfTileHead CreateFromV0TileHead(int headPosition, byte ploidNum, TileHead headV0) {
				if ((headV0?.Positions?.Count ?? 0) == 0) {
					return null;
				}

				var headEntries = new VcfTileHeadEntry[headV0.Positions.Count];
				int j = 0;
				foreach (Dao.Ngs.VcfPosAlleles position in headV0.Positions) {
					ByteString[] indelAlleles = null;
					byte nonIndelAlleles = 0;
					if (position.IsIndel) {
						int count = position.Alleles.Count;
						indelAlleles = new ByteString[count + 1];
						indelAlleles[0] = position.Ref;
						for (int i = 0; i < count; i++) {
							indelAlleles[i + 1] = position.Alleles[i];
						}
					} else {
						nonIndelAlleles = position.RefNucIndex;
						int z = 1;
						foreach (byte alleleNucIndex in position.GetNonIndelAlleleIndices()) {
							// z starts at 1 because slot 0 already holds the reference nucleotide.
							nonIndelAlleles |= (byte) (alleleNucIndex << (2 * z++));
						}
					}

					headEntries[j++] = new VcfTileHeadEntry {
						Position = position.Pos + 1,
						NonIndelAlleles = nonIndelAlleles,
						IndelAlleles = indelAlleles
					};
				}

				return Create(headPosition + 1, headPosition + VcfTiler.TILE_SNP_SIZE, ploidNum, headEntries);
			}
			
			/// <summary>
			/// Layout: ploidy byte, Pos, PosEnd and the entry count, then one Int32 offset per
			/// entry, one NonIndelAlleles byte per entry, one indel-allele count per entry (0 for
			/// non-indels), and finally all indel strings flattened through ListCompressor. The
			/// whole block is then written with marker 2 (gzip) or 0 (raw) and a length prefix.
			/// </summary>
			private static void EncodeHeadToStreamV1(Stream stream, VcfTileHead head, int version) {
				byte ploidNum = head.PloidNumber;
				int entriesCount = head.Entries.Count;
				
				int[] posDistances = new int[entriesCount];

				byte[] nonIndelAlleles = new byte[entriesCount];
				byte[] indelAllelesCount = new byte[entriesCount];
				
				var strings = new List<ByteString>(entriesCount * ploidNum);
				
				for (int i = 0; i < entriesCount; i++) {
					VcfTileHeadEntry entry = head.Entries[i];
					// Offsets are stored relative to Pos rather than as absolute positions.
					posDistances[i] = entry.Position - head.Pos;
					
					nonIndelAlleles[i] = entry.NonIndelAlleles;
					
					if (entry.IndelAlleles != null) {
						indelAllelesCount[i] = (byte) entry.IndelAlleles.Length;
						strings.AddRange(entry.IndelAlleles);
					} else {
						indelAllelesCount[i] = 0;	
					}
				}

				byte[] data;
				using (var ms = new MemoryStream()) {
					// PloidNum
					ms.WriteByte(head.PloidNumber);
					
					// this.Pos
					SerializationUtils.WriteInt32(ms, head.Pos);
					
					// this.PosEnd
					SerializationUtils.WriteInt32(ms, head.PosEnd);
					
					// number of entries
					SerializationUtils.WriteInt32(ms, entriesCount);
					
					// distances
					using (var writer = new BinaryWriter(ms, System.Text.Encoding.ASCII, true)) {
						// BinaryWriter writes each offset as 4 little-endian bytes. leaveOpen
						// keeps ms usable afterward.
						foreach (int d in posDistances) {
							writer.Write(d);
						}
					}

					// NonIndelAlleles
					ms.Write(nonIndelAlleles, 0, entriesCount);
					
					// IndelAllelesCount
					ms.Write(indelAllelesCount, 0, entriesCount);
					
					// Indel Alleles compressed
					ListCompressor.Compress(ms, strings);

					data = ms.ToArray();
				}

				// overall gzip it:
				byte[] gzipData = QualaraUtil.Compress(data);
				// Example: raw 300 bytes and gzip 180 gives 180*1.5=270 ≤ 300, so gzip is kept.
				// Gzip 220 gives 330 > 300, so raw is written.
				if (gzipData.Length * MIN_ADDITION_COMPRESSION_RATIO <= data.Length) {
					stream.WriteByte(2);
					SerializationUtils.WriteBytesWithLengthPrefix(stream, gzipData);
				} else {
					stream.WriteByte(0);
					SerializationUtils.WriteBytesWithLengthPrefix(stream, data);
				}
			}

			/// <summary>
			/// Mirrors EncodeHeadToStreamV1 field by field. Any marker other than 2 is read as raw.
			/// </summary>
			private static void DecodeHeadFromStreamV1(Stream stream, VcfTileHead head, int version) {
				byte[] data;
				if (stream.ReadByte() == 2) {
					data = QualaraUtil.Decompress(SerializationUtils.ReadBytesWithLengthPrefix(stream));
				} else {
					data = SerializationUtils.ReadBytesWithLengthPrefix(stream);
				}

				int[] posDistances;
				byte[] nonIndelAlleles;
				byte[] indelAllelesCounts;
				ByteString[] indelStrings;
				using (var ms = new MemoryStream(data)) {
					// PloidNum
					head.PloidNumber = (byte) ms.ReadByte();
					
					// this.Pos
					head.Pos = SerializationUtils.ReadInt32(ms);
					
					// this.PosEnd
					head.PosEnd = SerializationUtils.ReadInt32(ms);
					
					// number of entries:
					int entriesCount = SerializationUtils.ReadInt32(ms);
					
					// distances
					using (var reader = new BinaryReader(ms, System.Text.Encoding.ASCII, true)) {
						posDistances = new int[entriesCount];
						for (int i = 0; i < entriesCount; i++) {
							posDistances[i] = reader.ReadInt32();
						}
					}

					// NonIndelAlleles
					nonIndelAlleles = new byte[entriesCount];
					indelAllelesCounts = new byte[entriesCount];
					// A short read means the payload is truncated, so decoding stops with an
					// exception.
					if (ms.Read(nonIndelAlleles, 0, entriesCount) != entriesCount) {
						throw new QualaraException("Head decoding: failed to read non indel alleles");
					}
					
					// IndelAllelesCount
					if (ms.Read(indelAllelesCounts, 0, entriesCount) != entriesCount) {
						throw new QualaraException("Head decoding: failed to read reference indel alleles number array");
					}
					
					// Indel Alleles compressed
					indelStrings = ListCompressor.Decompress<ByteString>(ms).ToArray();
				}

				// Rebuilds absolute positions as offset + Pos. Indel strings are sliced in order
				// from the flattened list by each entry's count, and counter tracks the next
				// unread string.
				var entries = new VcfTileHeadEntry[posDistances.Length];
				int counter = 0;
				for (int i = 0; i < posDistances.Length; i++) {
					int pos = posDistances[i] + head.Pos;
					byte indelCount = indelAllelesCounts[i];
					ByteString[] indelAlleles = null;
					if (indelCount > 0) {
						indelAlleles = new ByteString[indelCount];
						Array.Copy(indelStrings, counter, indelAlleles, 0, indelCount);
						counter += indelCount;
					}

					entries[i] = new VcfTileHeadEntry {
						Position = pos,
						NonIndelAlleles = nonIndelAlleles[i],
						IndelAlleles = indelAlleles
					};
				}

				head.Entries = entries;
			}
			
			/// <summary>
			/// Registers the version-1 handlers so the shared encoder can dispatch Encode and
			/// Decode calls.
			/// </summary>
			static VcfTileHead() {
				HeadEncoderDecoder.Register(1, EncodeHeadToStreamV1, DecodeHeadFromStreamV1);
			}
		}


		/// <summary>
		/// One sample's genotype entries for a head, kept packed in TileDataV1 and decoded again on
		/// every GetEntries call. Serialized under the "SNPT" tag.
		/// </summary>
		public class VcfTile {
			/// <summary>
			/// Compressed output is kept only if it is at most 1/1.15 of the raw size.
			/// </summary>
			private const double MIN_ADDITION_COMPRESSION_RATIO = 1.15;
			
			private const CompressionType DEFAULT_COMPRESSION = CompressionType.Gzip;

			public enum CompressionType {
				NONE = 0,
				Lz4 = 1, 
				Gzip = 2
			}
			
			/// <summary>
			/// Passes the chosen compression from Encode into the static encoder callback, whose
			/// signature carries only the tile and the version.
			/// </summary>
			private CompressionType latestCompression;
			
			/// <summary>
			/// AlleleIndices is a ulong with one byte per chromosome, which allows at most 8.
			/// </summary>
			public const int MAX_PLOID_NUM = 8;
			
			private const int CURRENT_VERSION = 1;
			
			private static readonly EncoderDecoderLight<VcfTile> TileEncoderDecoder = new EncoderDecoderLight<VcfTile>(CURRENT_VERSION, "SNPT");

			/// <summary>
			/// Null for a tile made with the parameterless constructor until Decode runs. Until
			/// then GetEntries yields nothing and SnpNumber is 0.
			/// </summary>
			private TileDataV1 v1Data;

			public VcfTile() { }

			public VcfTile(byte ploidNum, IList<VcfTileEntry> entries) {
				if (ploidNum > MAX_PLOID_NUM) {
					throw new QualaraException($"Only up to {MAX_PLOID_NUM} ploid level is supported");
				}
				
				PloidNumber = ploidNum;

				v1Data = new TileDataV1(ploidNum, entries);
			}
			
			public byte PloidNumber { get; internal set; }

			public int SnpNumber => v1Data?.NonEmptySnpNumber ?? 0;

			/// <summary>
			/// Per entry: a first byte (0 when empty), then, if non-empty, one byte per chromosome
			/// for indels, or one byte of four 2-bit indices for non-indels (two bytes when ploidy
			/// exceeds 4). The ploidy 2 and 4 branches are unrolled forms of the same format.
			/// </summary>
			private class TileDataV1 {
				
				public byte[] byteArray;
				public int NonEmptySnpNumber { get; private set; }

				internal TileDataV1() {
				}

				public TileDataV1(byte ploidNum, IList<VcfTileEntry> entries) {
					int entriesLen = entries.Count;
					int nonEmptyEntriesCount = 0;
					
					// Worst-case size of 1 + ploidy bytes per entry. Unused space is trimmed at
					// the end.
					byte[] localArray = new byte[entriesLen * (1 + ploidNum)];
					int bPos = 0;
					if (ploidNum == 2) {
						for (int i = 0; i < entriesLen; i++) {
							localArray[bPos++] = Create1stByte(entries[i]);
							if (!entries[i].IsEmpty) {
								if (entries[i].IsIndel) {
									localArray[bPos++] = entries[i].GetAlleleIndex(0);
									localArray[bPos++] = entries[i].GetAlleleIndex(1);
								} else {
									// Keeps only the low 2 bits of each of the first four byte
									// slots. Example: calls (0,1), AlleleIndices 0x0100, pack to
									// the byte 4.
									localArray[bPos++] = BitPacking.FourIndicesToByte((uint) (entries[i].AlleleIndices & 0xFFFFFFFF));
								}
								nonEmptyEntriesCount++;
							}
						}
					} else if (ploidNum == 4) {
						for (int i = 0; i < entriesLen; i++) {
							localArray[bPos++] = Create1stByte(entries[i]);
							if (!entries[i].IsEmpty) {						
								if (entries[i].IsIndel) {
									localArray[bPos++] = entries[i].GetAlleleIndex(0);
									localArray[bPos++] = entries[i].GetAlleleIndex(1);
									localArray[bPos++] = entries[i].GetAlleleIndex(2);
									localArray[bPos++] = entries[i].GetAlleleIndex(3);
								} else {
									localArray[bPos++] = BitPacking.FourIndicesToByte((uint) (entries[i].AlleleIndices & 0xFFFFFFFF));
								}
								nonEmptyEntriesCount++;
							}
						}
					} else if (ploidNum < 5) {
						for (int i = 0; i < entriesLen; i++) {
							localArray[bPos++] = Create1stByte(entries[i]);
							if (!entries[i].IsEmpty) {						
								if (entries[i].IsIndel) {
									foreach (var t in entries[i].GetAlleleIndices(ploidNum)) {
										localArray[bPos++] = t;
									}
								} else {
									localArray[bPos++] = BitPacking.FourIndicesToByte((uint) (entries[i].AlleleIndices & 0xFFFFFFFF));
								}
								nonEmptyEntriesCount++;
							}
						}
					} else {
						for (int i = 0; i < entriesLen; i++) {
							localArray[bPos++] = Create1stByte(entries[i]);
							if (!entries[i].IsEmpty) {						
								if (entries[i].IsIndel) {
									foreach (var t in entries[i].GetAlleleIndices(ploidNum)) {
										localArray[bPos++] = t;
									}
								} else {
									localArray[bPos++] = BitPacking.FourIndicesToByte((uint) (entries[i].AlleleIndices & 0xFFFFFFFF));
									// Chromosomes 4-7 come from the upper 32 bits and go into a
									// second packed byte.
									localArray[bPos++] = BitPacking.FourIndicesToByte((uint) ((entries[i].AlleleIndices >> 32) & 0xFFFFFFFF));
								}
								nonEmptyEntriesCount++;
							}
						}
					}
					
					NonEmptySnpNumber = nonEmptyEntriesCount;
					// Trims the buffer to the bytes actually written.
					byteArray = new byte[bPos];
					Array.Copy(localArray, byteArray, bPos);
				}
				
				/// <summary>
				/// Reverses the constructor's packing. It must be given the ploidy used when
				/// encoding, or the byte cursor drifts out of step with the entries.
				/// </summary>
				public IEnumerable<VcfTileEntry> Iterate(byte ploidNum) {
					int byteArrayLen = byteArray.Length;
					int bPos = 0;
					if (ploidNum == 2) {
						
						while (bPos < byteArrayLen) {
							var entry = Read1stByte(byteArray[bPos++]);
							if (!entry.IsEmpty) {
								if (entry.IsIndel) {
									// Ploidy 2 indel: two raw bytes fill the low 16 bits.
									entry.AlleleIndices = byteArray[bPos++] | ((ulong) byteArray[bPos++] << 8);
								} else {
									entry.AlleleIndices = BitPacking.FourIndicesFromByte(byteArray[bPos++]);
								}
							}

							yield return entry;
						}
					} else if (ploidNum == 4) {
						while (bPos < byteArrayLen) {
							var entry = Read1stByte(byteArray[bPos++]);
							if (!entry.IsEmpty) {
								if (entry.IsIndel) {
									entry.AlleleIndices = byteArray[bPos++] |
									                      ((ulong) byteArray[bPos++] << 8) |
									                      ((ulong) byteArray[bPos++] << 16) |
									                      ((ulong) byteArray[bPos++] << 24);
								} else {
									entry.AlleleIndices = BitPacking.FourIndicesFromByte(byteArray[bPos++]);
								}
							}

							yield return entry;
						}
					} else if (ploidNum < 5) {
						while (bPos < byteArrayLen) {
							var entry = Read1stByte(byteArray[bPos++]);
							if (!entry.IsEmpty) {
								if (entry.IsIndel) {
									for (int i = 0; i < ploidNum; i++) {
										// ORs into a fresh entry whose AlleleIndices starts at 0.
										entry.AlleleIndices |= ((ulong) byteArray[bPos++] << (8 * i));
									}
								} else {
									entry.AlleleIndices = BitPacking.FourIndicesFromByte(byteArray[bPos++]);
								}
							}

							yield return entry;
						}
					} else {
						while (bPos < byteArrayLen) {
							var entry = Read1stByte(byteArray[bPos++]);
							if (!entry.IsEmpty) {
								if (entry.IsIndel) {
									for (int i = 0; i < ploidNum; i++) {
										entry.AlleleIndices |= ((ulong) byteArray[bPos++] << (8 * i));
									}
								} else {
									entry.AlleleIndices = BitPacking.FourIndicesFromByte(byteArray[bPos++]);
									// The second packed byte supplies chromosomes 4-7 in bits 32
									// and up.
									entry.AlleleIndices |= ((ulong) BitPacking.FourIndicesFromByte(byteArray[bPos++])) << 32;
								}
							}

							yield return entry;
						}
					}
				}
				
				/// <summary>
				/// Bit 0 marks non-empty, bits 1-2 hold phase, bits 3-4 hold dosage and bit 5 holds
				/// the indel flag. Example: phase 1, dosage 2, indel gives 1|2|16|32 = 51. A
				/// non-empty entry always has bit 0 set, so 0 can only mean empty.
				/// </summary>
				[MethodImpl(MethodImplOptions.AggressiveInlining)]
				private byte Create1stByte(VcfTileEntry e) {
					if (e.IsEmpty) {
						return 0;
					}

					return (byte) (1 | (((byte) e.PhaseType & 3) << 1) | (((byte) e.DosageType & 3) << 3) | ((e.IsIndel ? 1 : 0) << 5));
				}

				[MethodImpl(MethodImplOptions.AggressiveInlining)]
				private VcfTileEntry Read1stByte(byte b) {
					if (b == 0) {
						return new VcfTileEntry{ IsEmpty = true};
					}
					
					return new VcfTileEntry {
						PhaseType = (SnpModel.PhaseType) ((byte) ((b >> 1) & 3)),
						DosageType = (SnpModel.DosageType) ((byte) ((b >> 3) & 3)),
						IsIndel = ((b >> 5) & 1) == 1
					};
				}

				/// <summary>
				/// Writes the non-empty count and the length-prefixed byteArray into a buffer and
				/// tries the requested compression. The code byte written is the one actually
				/// applied, so NONE is written when compression is skipped or saves too little.
				/// </summary>
				public void EncodeToStream(Stream stream, CompressionType compression) {
					byte[] bytes;
					using (var ms = new MemoryStream()) {
						SerializationUtils.WriteInt32(ms, NonEmptySnpNumber);
						SerializationUtils.WriteBytesWithLengthPrefix(ms, byteArray);
						bytes = ms.ToArray();
					}

					byte[] compressedBytes = null;
					switch (compression) {
						case CompressionType.Lz4: {
							compressedBytes = LZ4Utils.CompressLZ4(bytes);
							break;
						}
						case CompressionType.Gzip: {
							compressedBytes = QualaraUtil.Compress(bytes);
							break;
						}
					}
					
					// Example: 1000 raw bytes compressed to 880 gives 880*1.15=1012 > 1000, so the
					// raw bytes are stored.
					if (compressedBytes != null && compressedBytes.Length * MIN_ADDITION_COMPRESSION_RATIO <= bytes.Length) {
						bytes = compressedBytes;
					} else {
						// if we failed to compress, then reset compression type code
						compression = CompressionType.NONE;
					}
					
					stream.WriteByte((byte) compression);
					SerializationUtils.WriteBytesWithLengthPrefix(stream, bytes);
				}

				/// <summary>
				/// Any code other than Lz4 or Gzip leaves the payload as raw bytes.
				/// </summary>
				public void DecodeFromStream(Stream stream) {
					var compression = (CompressionType) stream.ReadByte();
					byte[] bytes = SerializationUtils.ReadBytesWithLengthPrefix(stream);
					
					switch (compression) {
						case CompressionType.Lz4: {
							bytes = LZ4Utils.DecompressLZ4(bytes);
							break;
						}
						case CompressionType.Gzip: {
							bytes = QualaraUtil.Decompress(bytes);
							break;
						}
					}

					
					using (var ms = new MemoryStream(bytes)) {
						NonEmptySnpNumber = SerializationUtils.ReadInt32(ms);
						byteArray = SerializationUtils.ReadBytesWithLengthPrefix(ms);
					}
				}
			}
			
			/// <summary>
			/// Converts older encoded tile bytes. Flag 0 means empty. Bit 7 marks phased, and bit 2
			/// then picks PhaseA over PhaseB. The low two bits give the dosage. Example: flags 0x86
			/// gives PhaseA with dosage value 2. Returns null when every entry is empty.
			/// </summary>
			public static VcfTile CreateFromV0Tile(byte ploidNum, TileHead headV0, byte[] tileV0RawBytes) {
				IList<VcfTilerCodec.FlagsAndIndices> v0Values = VcfTilerCodec.DecodeTileFlagsAndIndices(headV0.Positions.Count, tileV0RawBytes);

				var entries = new VcfTileEntry[v0Values.Count];
				int nonEmptyEntriesCount = 0;
				for (int i = 0; i < v0Values.Count; i++) {
					VcfTilerCodec.FlagsAndIndices v0 = v0Values[i];
					byte flags = v0.Flag;
					if (flags == 0) {
						entries[i] = new VcfTileEntry {
							IsEmpty = true
						};
						continue;
					}

					var headEntry = headV0.Positions[i];
					// Only four index bytes exist in this form, so chromosomes past the fourth are
					// left 0.
					ulong indices = BitPacking.PackBytes(v0.Ind1, v0.Ind2, v0.Ind3, v0.Ind4);
					
					entries[i] = new VcfTileEntry {
						IsIndel = headEntry.IsIndel,
						PhaseType = (flags & 128) > 0 ? ((flags & 4) > 0 ? SnpModel.PhaseType.PhaseA : SnpModel.PhaseType.PhaseB) : SnpModel.PhaseType.NotPhased,
						DosageType = (SnpModel.DosageType) ((byte) (flags & 3)),
						AlleleIndices = indices
					};

					nonEmptyEntriesCount++;
				}

				if (nonEmptyEntriesCount == 0) {
					return null;
				}

				return new VcfTile(ploidNum, entries);
			}

			/// <summary>
			/// Serializes Encode calls so that one call's latestCompression is not replaced by
			/// another call's before its encoder runs.
			/// </summary>
			private readonly object encodingLock = new object();

			public IEnumerable<VcfTileEntry> GetEntries()
			{
				if (v1Data != null) {
					foreach (VcfTileEntry entry in v1Data.Iterate(PloidNumber)) {
						yield return entry;
					}
				}
			}
			
			/// <summary>
			/// Yields entries whose ordinal appears in indexFilter. The filter must be non-empty
			/// and strictly ascending. Example: [1,3] over five entries yields entries 1 and 3 and
			/// stops after 3.
			/// </summary>
			public IEnumerable<VcfTileEntry> GetEntries(int[] indexFilter)
			{
				if (v1Data != null) {
					int iFilter = 0;
					int i = 0;
					foreach (VcfTileEntry entry in v1Data.Iterate(PloidNumber)) {
						if (indexFilter[iFilter] == i++) {
							yield return entry;

							if (++iFilter >= indexFilter.Length) {
								break;
							}
						}
					}
				}
			}
			
			static VcfTile() {
				TileEncoderDecoder.Register(1, EncodeTileToStreamV1, DecodeTileFromStreamV1);
			}


			/// <summary>
			/// Stores the compression under the lock, then runs the registered encoder, which reads
			/// it.
			/// </summary>
			public void Encode(Stream stream, CompressionType compression = DEFAULT_COMPRESSION) {
				lock (encodingLock) {
					this.latestCompression = compression;
					TileEncoderDecoder.Encode(stream, this);
				}
			}

			public void Decode(Stream stream) {
				TileEncoderDecoder.Decode(stream, this);
			}

			/// <summary>
			/// Defaults to gzip. The tile may still be stored raw if gzip saves too little.
			/// </summary>
			public byte[] EncodeToBytes(CompressionType compression = DEFAULT_COMPRESSION) {
				using (var ms = new MemoryStream()) {
					Encode(ms, compression);
					return ms.ToArray(); 
				}
			}

			/// <summary>
			/// Builds an empty tile and fills it with Decode.
			/// </summary>
			public static VcfTile DecodeFromBytes(byte[] bytes) {
				var tile = new VcfTile();
				using (var ms = new MemoryStream(bytes)) {
					tile.Decode(ms);
				}

				return tile;
			}

			/// <summary>
			/// Writes the ploidy byte, then the V1 payload. A tile without packed data cannot be
			/// encoded.
			/// </summary>
			private static void EncodeTileToStreamV1(Stream stream, VcfTile tile, int version) {
				stream.WriteByte(tile.PloidNumber);
				
				if (version == 1) {
					if (tile.v1Data == null) {
						throw new QualaraException("VCF Tile encoding: V1 data is not present");
					}

					tile.v1Data.EncodeToStream(stream, tile.latestCompression);
				}
			}

			/// <summary>
			/// The ploidy is read first because Iterate needs it to walk the packed bytes.
			/// </summary>
			private static void DecodeTileFromStreamV1(Stream stream, VcfTile tile, int version) {
				tile.PloidNumber = (byte) stream.ReadByte();
				
				if (version == 1) {
					tile.v1Data = new TileDataV1();
					tile.v1Data.DecodeFromStream(stream);
				}
			}
		}
		
		/// <summary>
		/// One sample's call at one head entry. When IsEmpty is set, the other fields are ignored
		/// by Equals and by the encoder.
		/// </summary>
		public struct VcfTileEntry {
			
			/// <summary>
			/// If indicates, that the seq we stored is exactly the same as "ref" for the corresponding "head" entry
			/// </summary>
			public bool IsEmpty { get; set; }
			
			/// <summary>
			/// Index of allele in Head entry allele list for each chromosome, one byte per chromosome (0 = ref, 1 = the first mutation...).
			///    Bits 0-7 store the allele idx for the 1st chromosome, bits 8-15 for the second one and so on.
			/// </summary>
			public ulong AlleleIndices { get; set; }
			
			/// <summary>
			/// Chooses the packing: a full byte per chromosome for indels, or 2 bits per chromosome
			/// otherwise.
			/// </summary>
			public bool IsIndel { get; set; }

			public SnpModel.PhaseType PhaseType { get; set; }

			public SnpModel.DosageType DosageType { get; set; }

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public byte GetAlleleIndex(int i) {
				// Example: AlleleIndices 0x0201 gives 1 for i=0 and 2 for i=1.
				return (byte) ((AlleleIndices >> (8 * i)) & 0xFF);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public void SetAlleleIndex(int i, byte value) {
				// Clears byte slot i, then ORs in the new value. Example: setting i=1 to 5 on
				// 0x0201 gives 0x0501.
				AlleleIndices &= ~(0xFFul << (8*i));
				AlleleIndices |= (ulong)value << (8*i);
			}
			
	        /// <summary>
	        /// Lazily yields the first ploidNum byte slots.
	        /// </summary>
	        public IEnumerable<byte> GetAlleleIndices(byte ploidNum) {
				for (int i = 0; i < ploidNum; i++) {
					yield return GetAlleleIndex(i);
				}
			}

	        
			#region Equality stuff

			public override bool Equals(object obj) {
				if (ReferenceEquals(null, obj)) return false;
				if (obj.GetType() != GetType()) return false;
				return Equals((VcfTileEntry) obj);
			}
        
			/// <summary>
			/// Empty entries are equal to each other whatever their other fields hold.
			/// </summary>
			public bool Equals(VcfTileEntry other) {
				if (IsEmpty != other.IsEmpty) { return false; }

				if (IsEmpty && other.IsEmpty) {
					return true;
				}
				
				if (DosageType != other.DosageType) return false;
				if (PhaseType != other.PhaseType) return false;
				if (IsIndel != other.IsIndel) return false;
				return AlleleIndices == other.AlleleIndices;
			}

			/// <summary>
			/// Empty entries hash to 0, which matches Equals ignoring their fields.
			/// </summary>
			public override int GetHashCode() {
				unchecked {
					return IsEmpty ? 0 : (((((397 ^ (int) DosageType) * 397) ^ (int) PhaseType) * 397 ^ (IsIndel ? 1 : 0)) * 397) ^ AlleleIndices.GetHashCode();
				}
			}
			#endregion
		}

		/// <summary>
		/// Packs allele indices either one per byte (PackBytes) or 2 bits each in one byte
		/// (FourIndices*).
		/// </summary>
		public static class BitPacking {

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static ulong PackBytes(byte ind0) {
				return ind0;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static ulong PackBytes(byte ind0, byte ind1) {
				return ind0 | ((ulong)ind1 << 8); 
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static ulong PackBytes(byte ind0, byte ind1, byte ind2, byte ind3) {
				return ind0 | ((ulong)ind1 << 8) | ((ulong)ind2 << 16) | ((ulong)ind3 << 24);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static ulong PackBytes(byte ind0, byte ind1, byte ind2, byte ind3, byte ind4, byte ind5, byte ind6, byte ind7) {
				return ind0 | ((ulong)ind1 << 8) | ((ulong)ind2 << 16) | ((ulong)ind3 << 24) | ((ulong)ind4 << 32) | ((ulong)ind5 << 40) | ((ulong)ind6 << 48) | ((ulong)ind7 << 56);
			}
			
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static ulong Pack8Bytes(byte[] ind) {
				return ind[0] | ((ulong)ind[1] << 8) | ((ulong)ind[2] << 16) | ((ulong)ind[3] << 24) | ((ulong)ind[4] << 32) | ((ulong)ind[5] << 40) | ((ulong)ind[6] << 48) | ((ulong)ind[7] << 56);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static byte FourIndicesToByte(byte ind0, byte ind1, byte ind2, byte ind3) {
				// Keeps only the low 2 bits of each index. Example: (1,0,3,2) gives 1 | 0 | 48 |
				// 128 = 177.
				return (byte) ((ind0 & 3) | ((ind1 & 3) << 2) | ((ind2 & 3) << 4) | ((ind3 & 3) << 6));
			}
			
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static byte FourIndicesToByte(uint fourIndices) {
				// Same packing as the four-argument overload, reading the low 2 bits of each byte
				// slot of the uint.
				return (byte) ((fourIndices & 3) | (((fourIndices >> 8) & 3) << 2) | (((fourIndices >> 16) & 3) << 4) | (((fourIndices >> 24) & 3) << 6));
			}
			
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static uint FourIndicesFromByte(byte b) {
				// Spreads each 2-bit field into its own byte slot. Example: 177 gives 0x02030001.
				return (uint) (((b & 3)) | ((((b >> 2) & 3) << 8)) | ((((b >> 4) & 3) << 16)) | ((((b >> 6) & 3) << 24)));
			}
		}
	}
}
