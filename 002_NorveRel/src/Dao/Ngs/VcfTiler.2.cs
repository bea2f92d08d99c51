using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorveRel.SnpModels;
using Qualara;
using Qualara.Common;
using Qualara.Collections;
using Dao.Ngs;
using Qualara.Common.ByteString;
using System.Runtime.CompilerServices;

namespace Dao.Ngs
{
	#region Tile classes
	public class SnpTileBlock
	{
		public byte[] SnpTile;
		public byte[] SampledTile;
		public int SnpCount;
		public bool V0Format = true;
	}

	public class CoverageTileBlock
	{
		public byte[] CoverageTile;
		public int SumCoverage;
		public int MaxCoverage;
	}

	public class VcfTilerCodec
	{
		/// <summary>
		/// Each entry starts with an Int32. With the top bit set, the remaining bits are the
		/// position and it is followed by an allele count, a reference string and that many allele
		/// strings. Without it, one byte follows, with the reference index in its low 2 bits and
		/// the alternate index in its high nibble.
		/// </summary>
		public static TileHead DecodeHead(byte[] rawHeadBytes)
		{
			using (var ms = new MemoryStream(rawHeadBytes))
			using (var r = new BinaryReader(ms)) {
				var head = new TileHead();
				while (r.BaseStream.Position < r.BaseStream.Length) {
					int pos = r.ReadInt32();
					// is pos only?
					if ((pos & 0x80000000L) > 0) {
						pos = (int)(pos & 0x7FFFFFFF);
						var posAl = new VcfPosAlleles() { Pos = pos };
						byte numAlleles = r.ReadByte();
						posAl.Ref = new ByteString(r.ReadString());
						for (int i = 0; i < numAlleles; i++) {
							string allele = r.ReadString();
							posAl.Alleles.Add(new ByteString(allele));
							head.AlleleIndex.AddString(allele);
						}
						head.Positions.Add(posAl);
					} else {
						var posAl = new VcfPosAlleles(true) { Pos = pos };
						byte alleles = r.ReadByte();
						// NucInd maps 0..4 to themselves, so these values are stored as nucleotide
						// indices rather than letters, which is why the position is created with
						// allelesAreIndices set.
						posAl.Ref = new ByteString(new[] { SnpModelIndel.NucInd[alleles & 3] });
						posAl.Alleles.Add(new ByteString(new[] { SnpModelIndel.NucInd[(alleles >> 4)] }));
						head.Positions.Add(posAl);
					}
				}
				return head;
			}
		}

		/// <summary>
		/// Each record must be read before the range check, even for skipped positions, because
		/// records vary in length and fpos has to advance past them. Pos is compared as Pos + 1
		/// against nucRange, so the range is 1-based and inclusive. The break relies on
		/// head.Positions being in ascending order.
		/// </summary>
		public static TileSnps DecodeTile(byte[] rawBytes, TileHead head, Interval nucRange = null, bool withoutAlleles = false)
		{
			TileSnps tileSnps = new TileSnps();
			tileSnps.Snps = new List<SnpModelIndel>(head.Positions.Count);
			tileSnps.Indels = new Dictionary<int, ByteString[]>();
			byte flags = 0, ind0 = 0, ind1 = 0, ind2 = 0, ind3 = 0;
			int fpos = 0;
			// if alleles are not required, then can read without parse() for indels which is faster
			if (withoutAlleles) {
				if (nucRange != null) {
					foreach (var posAlleles in head.Positions) {
						if (ReadNextPos(rawBytes, ref fpos, ref flags, ref ind0, ref ind1, ref ind2, ref ind3)) {
							if (posAlleles.Pos + 1 < nucRange.Start) {
								continue;
							}
							if (posAlleles.Pos + 1 > nucRange.End) {
								break;
							}
							tileSnps.Snps.Add(CreateSnpWithoutAlleles(posAlleles, tileSnps.Indels, flags, ind0, ind1, ind2, ind3));
						}
					}
				} else {
					foreach (var posAlleles in head.Positions) {
						if (ReadNextPos(rawBytes, ref fpos, ref flags, ref ind0, ref ind1, ref ind2, ref ind3)) {
							tileSnps.Snps.Add(CreateSnpWithoutAlleles(posAlleles, tileSnps.Indels, flags, ind0, ind1, ind2, ind3));
						}
					}
				}
			} else {
				if (nucRange != null) {
					foreach (var posAlleles in head.Positions) {
						if (ReadNextPos(rawBytes, ref fpos, ref flags, ref ind0, ref ind1, ref ind2, ref ind3)) {
							if (posAlleles.Pos + 1 < nucRange.Start) {
								continue;
							}
							if (posAlleles.Pos + 1 > nucRange.End) {
								break;
							}
							var pos = CreateSnp(posAlleles, tileSnps.Indels, flags, ind0, ind1, ind2, ind3);
							if (pos != null) {
								tileSnps.Snps.Add((SnpModelIndel)pos);
							}
						}
					}
				} else {
					foreach (var posAlleles in head.Positions) {
						if (ReadNextPos(rawBytes, ref fpos, ref flags, ref ind0, ref ind1, ref ind2, ref ind3)) {
							var pos = CreateSnp(posAlleles, tileSnps.Indels, flags, ind0, ind1, ind2, ind3);
							if (pos != null) {
								tileSnps.Snps.Add((SnpModelIndel)pos);
							}
						}
					}
				}
			}
			return tileSnps;
		}

		/// <summary>
		/// The first non-empty record decides the ploidy: 0x30 gives 4, 0x20 gives 2, and any other
		/// non-zero flag gives 1. Leading zero bytes are empty one-byte records. A tile with no
		/// calls returns 0.
		/// </summary>
		public static byte GetTilePloidNumber(byte[] rawBytes)
		{
			int fpos = 0;
			while (fpos < rawBytes.Length) {
				byte flags = rawBytes[fpos++];
				if (flags == 0) {
					continue;
				}
				if ((flags & 0x30) == 0x30) {
					return 4;
				}
				if ((flags & 0x20) == 0x20) {
					return 2;
				}
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Index 0 means the reference and index k means Alleles[k - 1]. Returns null for a
		/// position with a multi-base allele when outIndels is null, so callers that pass null get
		/// SNPs only.
		/// </summary>
		private static SnpModelIndel? CreateSnp(VcfPosAlleles pos, IDictionary<int, ByteString[]> outIndels, byte flags, byte ind0, byte ind1, byte ind2, byte ind3)
		{
			SnpModelIndel? snp = null;
			var n0 = ind0 == 0 ? pos.Ref : pos.Alleles[ind0 - 1];
			var n1 = ind1 == 0 ? pos.Ref : pos.Alleles[ind1 - 1];
			if ((flags & 0x30) == 0x30) {
				var n2 = ind2 == 0 ? pos.Ref : pos.Alleles[ind2 - 1];
				var n3 = ind3 == 0 ? pos.Ref : pos.Alleles[ind3 - 1];
				// all SNPs only, create the struct
				if (n0.Length == 1 && n1.Length == 1 && n2.Length == 1 && n3.Length == 1) {
					snp = new SnpModelIndel(pos.Pos, pos.Ref[0], pos.Ref[0], n0[0], n1[0], n2[0],
						n3[0], (byte)(flags & 3), (flags & 0x80) > 0, (flags & 4) > 0);
				}
				// indel present, so GT value list is required
				else if (outIndels != null) {
					// get distinct allele values
					var alleleSet = new HashSet<byte> { 0, ind0, ind1, ind2, ind3 };
					var alleleArr = new ByteString[alleleSet.Count];
					byte[] alleleIndex = new byte[256];
					byte i = 0;
					foreach (byte index in alleleSet) {
						if (index == 0) {
							continue;
						}
						alleleIndex[index] = i;
						alleleArr[i++] = pos.Alleles[index - 1];
					}
					alleleIndex[0] = i;
					alleleArr[i] = pos.Ref;
					// The alleles are keyed by position and the record carries 0x40, so a reader
					// resolves its genotype indices through Indels rather than as nucleotides.
					outIndels[pos.Pos] = alleleArr;
					snp = new SnpModelIndel(pos.Pos, alleleIndex[0], pos.Ref[0], alleleIndex[ind0],
						alleleIndex[ind1], alleleIndex[ind2], alleleIndex[ind3], (byte)((flags & 3) | 0x40),
						(flags & 0x80) > 0, (flags & 4) > 0);
				}
			} else if ((flags & 0x20) == 0x20) {
				if (n0.Length == 1 && n1.Length == 1) {
					snp = new SnpModelIndel(pos.Pos, pos.Ref[0], pos.Ref[0], n0[0], n1[0], (byte)(flags & 3),
						(flags & 0x80) > 0, (flags & 4) > 0);
				} else if (outIndels != null) {
					var alleleSet = new HashSet<byte> { 0, ind0, ind1 };
					var alleleArr = new ByteString[alleleSet.Count];
					byte[] alleleIndex = new byte[256];
					byte i = 0;
					foreach (byte index in alleleSet) {
						if (index == 0) {
							continue;
						}
						alleleIndex[index] = i;
						alleleArr[i++] = pos.Alleles[index - 1];
					}
					alleleIndex[0] = i;
					alleleArr[i] = pos.Ref;
					outIndels[pos.Pos] = alleleArr;
					snp = new SnpModelIndel(pos.Pos, alleleIndex[0], SnpModelIndel.NucInd[pos.Ref[0]],
						alleleIndex[ind0], alleleIndex[ind1], (byte)((flags & 3) | 0x40), (flags & 0x80) > 0, (flags & 4) > 0);
				}
			} else if ((flags & 0x10) == 0x10) {
				// Haploid record: only ind1 holds the call, so it fills both genotype slots.
				if (n0.Length == 1 && n1.Length == 1) {
					snp = new SnpModelIndel(pos.Pos, pos.Ref[0], pos.Ref[0], n1[0], n1[0], (byte)(flags & 3),
						(flags & 0x80) > 0, (flags & 4) > 0);
				} else if (outIndels != null) {
					var alleleSet = new HashSet<byte> { 0, ind0, ind1 };
					var alleleArr = new ByteString[alleleSet.Count];
					byte[] alleleIndex = new byte[256];
					byte i = 0;
					foreach (byte index in alleleSet) {
						if (index == 0) {
							continue;
						}
						alleleIndex[index] = i;
						alleleArr[i++] = pos.Alleles[index - 1];
					}
					alleleIndex[0] = i;
					alleleArr[i] = pos.Ref;
					outIndels[pos.Pos] = alleleArr;
					snp = new SnpModelIndel(pos.Pos, alleleIndex[0], SnpModelIndel.NucInd[pos.Ref[0]],
						alleleIndex[ind1], alleleIndex[ind1], (byte)((flags & 3) | 0x40), (flags & 0x80) > 0, (flags & 4) > 0);
				}
			}
			return snp;
		}

		/// <summary>
		/// The genotype indices are left as zero. A multi-base reference marks the record as an
		/// indel, and Indels then holds only the reference for that position.
		/// </summary>
		private static SnpModelIndel CreateSnpWithoutAlleles(VcfPosAlleles pos, IDictionary<int, ByteString[]> outIndels, byte flags,
			byte ind0, byte ind1, byte ind2, byte ind3)
		{
			var allele = flags & 3;
			var refNuc = pos.Ref[0];
			if (pos.Ref.Length != 1) {
				allele |= 0x40;
				refNuc = 0;
				if (outIndels != null) {
					outIndels[pos.Pos] = new[] { pos.Ref };
				}
			}
			if ((flags & 0x30) != 0x30) {
				return new SnpModelIndel(pos.Pos, refNuc, pos.Ref[0], 0, 0, (byte)allele,
					(flags & 0x80) > 0, (flags & 4) > 0);
			}
			return new SnpModelIndel(pos.Pos, refNuc, pos.Ref[0], 0, 0, 0, 0, (byte)allele,
				(flags & 0x80) > 0, (flags & 4) > 0);
		}

		public static TileHead DecodeSampledHead(byte[] rawHeadBytes, out int[] positions)
		{
			var tileHead = DecodeHead(rawHeadBytes);
			positions = tileHead.GetSampledPositions();
			return tileHead;
		}

		/// <summary>
		/// rawBytes holds one record for each sampled position, in GetSampledPositions order, so
		/// allPosI advances even for empty records. Records are emitted only for diploid and
		/// tetraploid flags.
		/// </summary>
		public static TileSnps DecodeSampledTile(byte[] rawBytes, TileHead head, Interval nucRange = null)
		{
			var snps = new List<SnpModelIndel>(head.Positions.Count);
			var snpArr = new Dictionary<int, ByteString[]>();
			var allPos = head.GetSampledPositions();
			int allPosI = 0;
			var posDict = head.Positions.ToDictionary(x => x.Pos);
			int fpos = 0;
			byte flags = 0, ind0 = 0, ind1 = 0, ind2 = 0, ind3 = 0;
			while (fpos < rawBytes.Length) {
				var pos = allPos[allPosI++];
				if (ReadNextPos(rawBytes, ref fpos, ref flags, ref ind0, ref ind1, ref ind2, ref ind3)) {
					if (nucRange != null) {
						if (pos + 1 < nucRange.Start) {
							continue;
						}
						if (pos + 1 > nucRange.End) {
							break;
						}
					}
					if ((flags & 0x30) == 0x30) {
						const byte n0 = 0, n1 = 0, n2 = 0, n3 = 0;
						snps.Add(new SnpModelIndel(posDict[pos].Pos, n0, n0, n1, n1, n2, n3, (byte)(flags & 3),
							false));
					} else if ((flags & 0x20) == 0x20) {
						const byte n0 = 0, n1 = 0;
						snps.Add(new SnpModelIndel(posDict[pos].Pos, n0, n0, n1, n1, (byte)(flags & 3),
							false, false));
					}
				}
			}
			return new TileSnps { Indels = snpArr, Snps = snps };
		}
		
		public static IList<SnpModelIndel> DecodeTileSkippingIndels(byte[] rawBytes, TileHead head, Interval nucRange = null)
		{
			var snps = new List<SnpModelIndel>(head.Positions.Count);
			byte flags = 0, ind0 = 0, ind1 = 0, ind2 = 0, ind3 = 0;
			int fpos = 0;
			foreach (var posAlleles in head.Positions) {
				if (ReadNextPos(rawBytes, ref fpos, ref flags, ref ind0, ref ind1, ref ind2, ref ind3)) {
					if (nucRange != null) {
						if (posAlleles.Pos + 1 < nucRange.Start) {
							continue;
						}
						if (posAlleles.Pos + 1 > nucRange.End) {
							break;
						}
					}
					var pos = CreateSnp(posAlleles, null, flags, ind0, ind1, ind2, ind3);
					if (pos != null) {
						snps.Add((SnpModelIndel)pos);
					}
				}
			}
			return snps;
		}
		
		/// <summary>
		/// This method is only to be used with DecodeSampledTile to unapck genotypes and tile indices properly.
		/// </summary>
		/// <param name="rawBytes"></param>
		/// <param name="head"></param>
		/// <param name="nucRange"></param>
		/// <returns>This returns a list of SNP's in which the ploidy information may not correct. Also it does not return any INDELs,
		/// POSSIBLE mutli-allelic variants.</returns>
		public static IList<SnpModelIndel> DecodeSampledTileSkippingIndels(byte[] rawBytes, TileHead head, Interval nucRange = null)
		{
			var snps = new List<SnpModelIndel>(head.Positions.Count);
			var allPos = head.GetSampledPositions();
			int allPosI = 0;
			var posDict = head.Positions.ToDictionary(x => x.Pos);
			byte flags = 0, ind0 = 0, ind1 = 0, ind2 = 0, ind3 = 0;
			int fpos = 0;
			while (fpos < rawBytes.Length) {
				var pos = allPos[allPosI++];
				if (ReadNextPos(rawBytes, ref fpos, ref flags, ref ind0, ref ind1, ref ind2, ref ind3)) {
					if (nucRange != null) {
						if (pos + 1 < nucRange.Start) {
							continue;
						}
						if (pos + 1 > nucRange.End) {
							break;
						}
					}				
					var val = CreateSnp(posDict[pos], null, flags, ind0, ind1, ind2, ind3);
					if (val != null) {
						snps.Add((SnpModelIndel)val);
					}
				}
			}
			return snps;
		}

		public struct FlagsAndIndices
		{
			public readonly byte Flag; 
			public readonly byte Ind1;
			public readonly byte Ind2;
			public readonly byte Ind3;
			public readonly byte Ind4;
			
			public FlagsAndIndices(byte flag, byte ind1, byte ind2, byte ind3, byte ind4)
			{
				Flag = flag;
				Ind1 = ind1;
				Ind2 = ind2;
				Ind3 = ind3;
				Ind4 = ind4;
			}
		}		
		
		/// <summary>
		/// count must be at least the number of records, including empty ones, or the array index
		/// overflows.
		/// </summary>
		public static IList<FlagsAndIndices> DecodeTileFlagsAndIndices(int count, byte[] rawBytes)
		{
			var flagAndIndices = new FlagsAndIndices[count];
			int i = 0;
			byte flags = 0, ind0 = 0, ind1 = 0, ind2 = 0, ind3 = 0;
			int fpos = 0;
			while (fpos < rawBytes.Length) {
				ReadNextPos(rawBytes, ref fpos, ref flags, ref ind0, ref ind1, ref ind2, ref ind3);
				flagAndIndices[i++] = new FlagsAndIndices(flags, ind0, ind1, ind2, ind3);
			}
			return flagAndIndices;
		}

		/// <summary>
		/// Reads one record and advances fpos past it. A zero flag byte is an empty record that
		/// takes one byte; it returns false and leaves the index values from the previous record in
		/// place.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool ReadNextPos(byte[] rawBytes, ref int fpos, ref byte flags, ref byte ind0, ref byte ind1, ref byte ind2, ref byte ind3)
		{
			flags = (byte)rawBytes[fpos++];
			if (flags == 0) {
				return false;
			}
			// With 0x40 set, the four indices are stored as whole bytes. Otherwise they are packed
			// two per byte, for example 0x12 gives ind0 = 1 and ind1 = 2.
			if ((flags & 0x40) == 0x40) {
				ind0 = (byte)rawBytes[fpos++];
				ind1 = (byte)rawBytes[fpos++];
				ind2 = (byte)rawBytes[fpos++];
				ind3 = (byte)rawBytes[fpos++];
			} else {
				var val = (byte)rawBytes[fpos++];
				ind1 = ((byte)(val & 0xF));
				ind0 = ((byte)((val >> 4) & 0xF));
				// read the second tuple only for tetraploid positions
				if ((flags & 0x30) == 0x30) {
					val = (byte)rawBytes[fpos++];
					ind3 = ((byte)(val & 0xF));
					ind2 = ((byte)((val >> 4) & 0xF));
				} else {
					ind2 = 0;
					ind3 = 0;
				}
			}
			return true;
		}
	}

	public class TileHead : ISizeAware
	{
		/// <summary>
		/// Returns -1 when there are no positions.
		/// </summary>
		public int FirstPos => Positions.Count > 0 ? Positions[0].Pos : -1;
		public int LastPos => Positions.Count > 0 ? Positions[Positions.Count - 1].Pos : -1;

		public int[] GetSampledPositions()
		{
			var posArr = new List<int>();
			foreach (var head in GetSampledPosIndex()) {
				posArr.Add(Positions[head].Pos);
			}
			return posArr.ToArray();
		}

		public IEnumerable<int> GetSampledPosIndex()
		{
			foreach (var i in VcfTiler.GetSampledPosIndex(Positions.Select(p => p.Pos))) {
				yield return i;
			}
		}

		public int EstimatedSizeBytes => Positions.Sum(p => p.EstimatedSizeBytes);

		public readonly IList<VcfPosAlleles> Positions = new List<VcfPosAlleles>();
		public readonly StringIndex AlleleIndex = new StringIndex(); 
	}

	public class VcfPosAlleles : ISizeAware
	{
		private readonly bool allelesAreIndices;

		public int Pos;
		public ByteString Ref;
		public byte RefNucIndex => allelesAreIndices ? Ref[0] : SnpModelIndel.NucInd[Ref[0]];
		public bool IsIndel => !allelesAreIndices;
		public readonly List<ByteString> Alleles = new List<ByteString>();

		public VcfPosAlleles(bool allelesAreIndices = false)
		{
			this.allelesAreIndices = allelesAreIndices;
		}

		public string GetRefString()
		{
			return allelesAreIndices ? SnpModelIndel.IndexToNuc[Ref[0]].ToString() : Ref.ToString();
		}

		public IEnumerable<string> GetAlleleStrings()
		{
			foreach (var allele in Alleles) {
				yield return allelesAreIndices ? SnpModelIndel.IndexToNuc[allele[0]].ToString() : allele.ToString();
			}
		}

		public IEnumerable<byte> GetNonIndelAlleleIndices()
		{
			if (allelesAreIndices) {
				foreach (var allele in Alleles) {
					yield return allele[0];
				}
			}
		}

		/// <summary>
		/// Counts 4 extra bytes for each allele on top of its length.
		/// </summary>
		public int EstimatedSizeBytes => Ref.Length + Alleles.Sum(a => a.Length + 4);
	}

	/// <summary>
	/// NucByte holds 2 bits per allele, with the first allele in the top bits. Flags holds the
	/// dosage in bits 0-1, polyploidy in 0x4, the reference index in bits 3-5, the indel marker in
	/// 0x40 and the phased marker in 0x80. RefByte holds the reference nucleotide in its low bits
	/// and phase A in 0x80.
	/// </summary>
	public struct SnpModelIndel
	{
		private const byte IS_PHASED = 0x80;
		private const byte IS_POLYPLOID = 0x4;
		private const byte IS_INDEL = 0x40;
		public int Pos;
		public byte NucByte;
		public byte Flags;
		public byte RefByte;
			
		public byte Ref => (byte) ((Flags >> 3) & 0x7); 
		public bool IsPolyploid => (Flags & IS_POLYPLOID) > 0;
		public bool IsIndel => (Flags & IS_INDEL) > 0;
		public int RefCharIndex => RefByte & 3;
		public char RefChar => IndexToNuc[RefCharIndex];
		public char RefCharLowerCase => IndexToNucLowerCase[RefCharIndex];

		public SnpModel.PhaseType Phase {
			get {
				if ((Flags & IS_PHASED) == 0) {
					return SnpModel.PhaseType.NotPhased;
				}
				// Only meaningful when Flags carries 0x80. RefByte 0x80 then distinguishes phase A
				// from phase B.
				return (RefByte & IS_PHASED) > 0 ? SnpModel.PhaseType.PhaseA : SnpModel.PhaseType.PhaseB;
			}
		}

		public SnpModel.DosageType Dosage {
			get { return (SnpModel.DosageType)(Flags & 3); }
		}

		public IEnumerable<byte> IterateAlleleIndices()
		{
			yield return (byte)((NucByte >> 6) & 3);
			yield return (byte)((NucByte >> 4) & 3);
			if (IsPolyploid) {
				yield return (byte)((NucByte >> 2) & 3);
				yield return (byte)((NucByte) & 3);
			}
		}

		public char[] GetAlleles()
		{
			var n = new char[(IsPolyploid ? 4 : 2)];
			int i = 0;
			foreach (var nuc in IterateAlleleIndices()) {
				n[i++] = IndexToNuc[nuc];
			}
			return n;
		}

		public static byte[] NucInd = new byte[256];
		public static readonly char[] IndexToNuc = { 'A', 'C', 'G', 'T' };
		public static readonly char[] IndexToNucLowerCase = { 'a', 'c', 'g', 't' };
		static SnpModelIndel()
		{
			NucInd[(byte)'A'] = NucInd[(byte)'a'] = 0;
			NucInd[(byte)'C'] = NucInd[(byte)'c'] = 1;
			NucInd[(byte)'G'] = NucInd[(byte)'g'] = 2;
			NucInd[(byte)'T'] = NucInd[(byte)'t'] = 3;
			// Values 0..4 map to themselves, so inputs that are already indices pass through the
			// same lookup as letters.
			NucInd[0] = 0;
			NucInd[1] = 1;
			NucInd[2] = 2;
			NucInd[3] = 3;
			NucInd[4] = 4;
		}

		public SnpModelIndel(int pos, byte refIndex, byte refNucIndex, byte ind1, byte ind2, byte ind3, byte ind4, int ploidNum, bool isIndel,
			SnpModel.DosageType dosage, SnpModel.PhaseType phase)
		{
			NucByte = (byte)(((ind1 & 3) << 6) | ((ind2 & 3) << 4) | ((ind3 & 3) << 2) | (ind4 & 3));
			Pos = pos;
			Flags = (byte)((byte)dosage & 3);
			if (ploidNum > 2) {
				Flags |= 0x4;
			}
			Flags |= (byte)(refIndex<<3);
			if (isIndel) {
				Flags |= 0x40;
			}
			RefByte = refNucIndex;
			if (phase == SnpModel.PhaseType.PhaseA) {
				RefByte |= 0x80;
				Flags |= 0x80;
			} else if (phase == SnpModel.PhaseType.PhaseB) {
				Flags |= 0x80;
			}
		}

		public SnpModelIndel(int pos, byte n0, byte n0Var, byte n1, byte n2, byte dosageAndIndel, bool isPhased, bool phase = false)
		{
			// For example, n1 = 'G' (2) and n2 = 'T' (3) give 0b1011, which is shifted to 0xB0,
			// leaving the low nibble free for the two tetraploid slots.
			NucByte = NucInd[n1];
			NucByte <<= 2;
			NucByte |= NucInd[n2];
			NucByte <<= 4;
			Pos = pos;
			Flags = (byte)(dosageAndIndel | (isPhased ? 0x80 : 0));
			byte t = (byte)(NucInd[n0] << 3);
			Flags |= t;
			RefByte = NucInd[n0Var];
			if (phase) {
				RefByte |= 0x80;
			}
		}

		public SnpModelIndel(int pos, byte n0, byte n0Var, byte n1, byte n2, byte n3, byte n4, byte dosageAndIndel, bool isPhased, bool phase = false)
		{
			NucByte = NucInd[n1];
			NucByte <<= 2;
			NucByte |= NucInd[n2];
			NucByte <<= 2;
			NucByte |= NucInd[n3];
			NucByte <<= 2;
			NucByte |= NucInd[n4];
			Pos = pos;
			Flags = (byte)(dosageAndIndel | (isPhased ? 0x80 : 0));
			byte t = (byte)(NucInd[n0] << 3);
			Flags |= t;
			// This constructor always marks the record polyploid, so IterateAlleleIndices yields
			// all four slots.
			Flags |= 0x4;
			RefByte = NucInd[n0Var];
			if (phase) {
				RefByte |= 0x80;
			}
		}
	}
	#endregion

	public class TileSnps
	{
		public Dictionary<int, ByteString[]> Indels;
		public List<SnpModelIndel> Snps = new List<SnpModelIndel>();
	}
}
