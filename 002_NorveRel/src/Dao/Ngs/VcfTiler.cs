using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EvvoLia;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.Threading;
using NorveRel.Ngs;
using NorveRel.Snp;
using NorveRel.VCF;
using JetBrains.Annotations;
using System.Collections.Concurrent;
using NorveRel.SnpModels;
using Qualara;
using Qualara.Collections;
using System.Runtime.CompilerServices;
using CoverageRow = NorveRel.VCF.CoverageRow;

namespace Dao.Ngs
{
	/// <summary>
	/// Parse state is kept in instance fields shared by the parse methods: the current line, field
	/// offsets, open writers, tile numbers and phase-set tracking. The index dictionaries and count
	/// tables also live here; they persist across passes and feed the read methods.
	/// </summary>
	public class VcfTiler
	{
		/// <summary>
		/// Positions are 0-based once shifted. The SNP tile number is pos / 6,400,000 cast to a
		/// byte, so tiles 0..255 cover positions below 1,638,400,000; for example, position
		/// 12,800,000 lies in tile 2.
		/// </summary>
		public const int TILE_SNP_SIZE           = 6400000;
		/// <summary>
		/// The coverage tile number is pos / 64,000 stored as a ushort, so each SNP tile spans 100
		/// coverage tiles; for example, position 12,800,000 is in coverage tile 200.
		/// </summary>
		public const int TILE_COVERAGE_SIZE      = 64000;

		/// <summary>
		/// Set on the 4-byte position written to a head file when the alleles follow as
		/// length-prefixed strings rather than as one packed nucleotide byte. ReadTileHead and
		/// DecodeHead test this bit and strip it.
		/// </summary>
		public const uint BIT_ALLELES_AS_STRINGS = 1u << 31; // 0x80000000
		/// <summary>
		/// Bits of the first byte of a sample record: 0x80 phased; 0x40 allele indices stored as
		/// whole bytes; 0x30 the ploidy field (0x10 haploid, 0x20 diploid, 0x30 tetraploid); 0x04
		/// phase-set toggle; the low two bits hold the dosage.
		/// </summary>
		public const byte BIT_PHASED             = 1 << 7; // 128
		/// <summary>
		/// Set whenever an allele index exceeds 15 and so cannot fit in a nibble.
		/// </summary>
		public const byte BIT_WHOLEBYTE          = 1<<6;
		public const byte BIT_DIPLOID            = 1 << 5; // 32
		/// <summary>
		/// Tetraploid is both ploidy bits together, so readers mask with 0x30 and compare the
		/// result rather than testing one bit.
		/// </summary>
		public const byte BIT_TETRAPLOID         = 1 << 5 | 1 << 4; // 48
		public const byte BIT_HAPLOID            = 1 << 4; // 16
		/// <summary>
		/// Alternates between consecutive phase sets of a sample, through phaseSetBit, so a reader
		/// can see where one phase set ends and the next begins.
		/// </summary>
		public const byte BIT_PHASED_SET         = 1 << 2; // 4

		/// <summary>
		/// Notation for aligned alleles in head files: '-' marks a deleted reference base, and text
		/// inside '[' and ']' is an inserted run, e.g. "A[TT]CG".
		/// </summary>
		private const char DELETION_SYMBOL = '-';
		private const char INSERTION_START_SYMBOL = '[';
		private const char INSERTION_END_SYMBOL = ']';

		/// <summary>
		/// The nine fixed VCF columns run from CHROM to FORMAT, so sample k is found at parts[9 +
		/// k].
		/// </summary>
		private const int NREQUIRED_COLS = 9;
		private const int COL_CONTIG       = 0;
		private const int COL_POS          = 1;
		// ReSharper disable once InconsistentNaming
		private const int COL_REF          = 3;
		private const int COL_ALTS         = 4;
		private const int COL_INFO         = 7;
		private const int COL_FORMAT       = 8;

		private const int MAX_ALLELES = 4;

		private const byte COLON_SEPARATOR = (byte) ':';
		private const byte TAB_SEPARATOR = (byte) '\t';

		private static readonly ByteString CIGAR = new ByteString("CIGAR=");
		private static readonly char[] GT_SEQUENCE = {'G', 'T'};
		private static readonly char[] DP_SEQUENCE = {'D', 'P'};
		private static readonly char[] PS_SEQUENCE = {'P', 'S'};

		/// <summary>
		/// Dosage code kept in the low two bits: 3 when every allele is 0 (reference), 0 when all
		/// alleles are equal and non-reference, 2 when they are mixed and include the reference, 1
		/// when they are mixed without it.
		/// </summary>
		public const byte DOSAGE_MASK        = 0x03; // 3
		public const byte IS_REF             = DOSAGE_MASK;

		// homozygous
		private const byte IS_HOMO           = 0;
		// heterozygous. 'ref' is a reference allele
		private const byte IS_HETERO_REF     = 2;
		// heterozygous. 'ref' is not a reference allele
		private const byte IS_HETERO_DIF     = 1;

		/// <summary>
		/// A record byte of 0 marks a missing genotype. Every written genotype sets a ploidy bit,
		/// so a real record never starts with 0.
		/// </summary>
		private const byte NO_DATA           = 0;

		/// <summary>
		/// The same bit value as BIT_WHOLEBYTE, but in SnpModelIndel flags it marks a position
		/// whose alleles are not all single bases.
		/// </summary>
		public const byte IS_INDEL             = 64; // 0x40

		/// <summary>
		/// Written into the success file when the VCF timestamp cannot be read. IsAlreadyIndexed
		/// never accepts this value as a match.
		/// </summary>
		private const string UNKNOWN_TIME_STRING = "<unknown>";

		private const int REPORT_BLOCK_SIZE = 10000;
		/// <summary>
		/// Third line of the success file. A different stored value makes IsAlreadyIndexed return
		/// DifferentVersion.
		/// </summary>
		public const int VERSION_NO = 2;
		private const char NO_DATA_CHAR = '.';

		/// <summary>
		/// ReadTileSample resets and fills these counters for each sample.
		/// DecodeForTestAndCompressTiles adds them up immediately after each call for its progress
		/// line.
		/// </summary>
		private static int StatSimple;
private static int StatIndels;

/// <summary>
/// Names come in dictionary enumeration order, not index order; WriteIndex sorts by number where
/// the order matters.
/// </summary>
public IList<string> AllSampleNames => AllSampleIndexes.Keys.Select(s => s.ToString()).ToList();

		public IList<string> AllChromNames => AllChromOrderNos.Keys.Select(s => s.ToString()).ToList();

		#region parse while reading VCF

		/// <summary>
		/// Start and length of each tab-separated field of the current line, reused for every line.
		/// The array holds the nine fixed columns plus one slot per sample.
		/// </summary>
		private PosLen[] parts;

		/// <summary>
		/// 256-entry lookup tables indexed by byte value; they mark which byte splits fields for
		/// SplitToIndices and Split.
		/// </summary>
		private static readonly bool[] tabSepa;
		private static readonly bool[] commaSepa;
		private static readonly bool[] colonSepa;

		/// <summary>
		/// One genotype writer per sample column plus the head writer of the open tile.
		/// TileFileManager.SwitchTiles replaces them when the tile number changes; coverage writers
		/// switch through SwitchCoverageTiles.
		/// </summary>
		private BinaryWriter[] files;
		private BinaryWriter headFile;
		private BinaryWriter[] coverageFiles;

		/// <summary>
		/// The current VCF line; the offsets in parts and fieldParts point into it.
		/// </summary>
		private ByteString line;
		/// <summary>
		/// Colon-separated subfields of the sample column being encoded. It is reallocated per line
		/// so that GT at index 0 and the later of DP and PS both fit.
		/// </summary>
		private PosLen[] fieldParts;

		/// <summary>
		/// Subfield indexes that FindFieldsInFormat found in the current line's FORMAT column. GT
		/// is always 0; DP and PS are -1 when absent.
		/// </summary>
		private int gtFieldIndex;
		private int dpFieldIndex;
		private int psFieldIndex;

		/// <summary>
		/// Raw buffer of the current line. EncodeSnpLine indexes it with the GT subfield's Pos, the
		/// same offsets that parts and fieldParts use.
		/// </summary>
		private byte[] gtBuf;

		private ByteString[] lastPhaseSets; //  last phase set for each sample
		private byte[] phaseSetBit; // each sample do ^= for each new phase set

		/// <summary>
		/// Alternate alleles of the current line and, for lines with multi-base alleles, their
		/// alignments against REF as written to the head file.
		/// </summary>
		private ByteString[] altAlleles;
		private ByteString[] aligns;

		private readonly TileFileManager fileManager;

		/// <summary>
		/// Set only by PrepareDirectoryForTiles and cleared in the finally block of the private
		/// MakeTiles. While it is false, the parse methods write nothing and return 0 variants.
		/// </summary>
		private bool ToSaveToFiles;

		private readonly Action<string> progress;
		private readonly Action<string> warningAction;
		private readonly Action<string> errorAction;
		private readonly Action<string, bool> validationAction;

		private CancellationToken cancellationToken; // Cancellation token for canceling
		/// <summary>
		/// Progress and cancellation target for the IFileSource overload of MakeTiles and for
		/// CompressTiles. Only the second constructor sets it.
		/// </summary>
		ICancellableTask status;

		/// <summary>
		/// Contig of the previous data line, used to detect a contig change. The skipping name
		/// makes the "Skipping" message appear once per run of lines from an unselected contig, not
		/// once per line.
		/// </summary>
		private ByteString lastChromName;
		private ByteString lastSkippingChromName;

		/// <summary>
		/// Sentinel meaning no SNP tile is open yet. A byte tile number can never equal it, so the
		/// first data line always opens a tile.
		/// </summary>
		private const uint NOT_INIT = uint.MaxValue;

		/// <summary>
		/// The SNP tile currently open and the coverage tile currently collecting rows.
		/// ushort.MaxValue serves as the sentinel for the coverage tile.
		/// </summary>
		private uint tileNo;
		private ushort tileCoverageNo;

		private ByteStringReader bsr;

		/// <summary>
		/// ignoreCoverage turns off DP handling. skipPSOverlaping turns a phase set that sorts
		/// before the previous one into a warning instead of an exception.
		/// </summary>
		private readonly bool ignoreCoverage;
		private readonly bool skipPSOverlaping;

		#endregion
		
		/// <summary>
		/// Each table marks a single byte as true, so splitting happens on exactly a tab, a comma
		/// or a colon.
		/// </summary>
		static VcfTiler()
		{
			tabSepa = new bool[256];
			tabSepa[TAB_SEPARATOR] = true;

			commaSepa = new bool[256];
			commaSepa[(byte) ','] = true;

			colonSepa = new bool[256];
			colonSepa[COLON_SEPARATOR] = true;
		}

		/// <summary>
		/// Maps each sample name to its 0-based position among the sample columns, and each contig
		/// name to its number in first-seen order. Both cover the whole file.
		/// </summary>
		public readonly IDictionary<ByteString, int> AllSampleIndexes = new Dictionary<ByteString, int>();
		public readonly IDictionary<ByteString, int> AllChromOrderNos = new QualaraDictionary<ByteString, int>();
		/// <summary>
		/// The subsets processed in the current run. UpdateSampleChromLists narrows them to contigs
		/// and samples still lacking success markers; the IFileSource path sets SampleIndexes to
		/// all samples.
		/// </summary>
		public IDictionary<ByteString, int> SampleIndexes = new Dictionary<ByteString, int>();
		public IDictionary<ByteString, int> ChromOrderNos = new QualaraDictionary<ByteString, int>();
		/// <summary>
		/// For each contig number, the SNP tile numbers and coverage tile numbers that occur.
		/// QuickTestVcf or the IFileSource pass gathers them, and WriteIndex saves them.
		/// </summary>
		public readonly SafeDictionary<int, HashSet<byte>> AllSampleTileNos = new SafeDictionary<int, HashSet<byte>>();
		private readonly SafeDictionary<int, HashSet<ushort>> AllCoverageTileNos = new SafeDictionary<int, HashSet<ushort>>();

		/// <summary>
		/// For each contig, tile and sample, the variant count read back from the written tile.
		/// EncodeAndPack compares the sum over samples with snpsFromVcf.
		/// </summary>
		private Dictionary<int, Dictionary<uint, Dictionary<int, int>>> snpsInTile = new Dictionary<int, Dictionary<uint, Dictionary<int, int>>>();
		/// <summary>
		/// For each contig and tile, the number of non-missing genotypes written during the VCF
		/// pass. For example, a line with three samples where one is './.' adds 2.
		/// </summary>
		private SafeDictionary<int, Dictionary<uint, int>> snpsFromVcf = new SafeDictionary<int, Dictionary<uint, int>>();
		/// <summary>
		/// For each contig, the SNP tiles seen by the IFileSource pass, in the order they were
		/// closed. EncodeAndPackWithoutTest compresses exactly these tiles.
		/// </summary>
		private Dictionary<int, List<uint>> tilesInChrom = new Dictionary<int, List<uint>>();
		/// <summary>
		/// Total variants of each sample across all tiles. Together with snpsInTileBySample it is
		/// passed to WriteCountIndexes.
		/// </summary>
		private Dictionary<int, int> snpsInSample = new Dictionary<int, int>();
		private Dictionary<int, Dictionary<int, Dictionary<uint, int>>> snpsInTileBySample = new Dictionary<int, Dictionary<int, Dictionary<uint, int>>>();
		/// <summary>
		/// For each contig, sample and coverage tile, the sum and the maximum of the log-encoded DP
		/// values, kept up to date by UpdateSumMaxCoveragesInTile.
		/// </summary>
		private Dictionary<int, Dictionary<int, Dictionary<ushort, Tuple<int, int>>>> sumMaxCoveragesInTile = new Dictionary<int, Dictionary<int, Dictionary<ushort, Tuple<int, int>>>>();
		/// <summary>
		/// XORed into a sample's phaseSetBit whenever its PS value changes.
		/// </summary>
		private byte PHASE_SET_SWITCHER = 1 << 2; // 4

		/// <summary>
		/// Per-tile statistics by contig and sample, filled by ReadSnpBlockToMemory only while
		/// holding statisticsSync.
		/// </summary>
		public SafeDictionary<ByteString, SafeDictionary<ByteString, SafeDictionary<uint, VcfTileCodecNew.TileStatistics>>> ChromSampleStatisctics { get; set; } = new SafeDictionary<ByteString, SafeDictionary<ByteString, SafeDictionary<uint, VcfTileCodecNew.TileStatistics>>>();

		private readonly object statisticsSync = new object();

        /// <summary>
        /// Taken from the first genotype encoded while it is still 0: 2 for two alleles, 4 for
        /// four, otherwise 1. ReadSnpBlockToMemory passes it as the ploidy of the converted tile.
        /// </summary>
        public int PloidNumber { get; set; }

        /// <summary>
        /// Stores the settings and creates the TileFileManager rooted at root. The status task
        /// stays null, so an instance built here cannot use the IFileSource overload of MakeTiles
        /// or CompressTiles.
        /// </summary>
        public VcfTiler(string root, bool ignoreCoverage, bool skipPSOverlaping, Action<string> progressAction = null, Action<string> warningAction = null, Action<string> errorAction = null,
			Action<string, bool> validation = null, CancellationToken cancellation = default(CancellationToken))
		{
            fileManager = new TileFileManager(root, this);
			this.ignoreCoverage = ignoreCoverage;
            this.skipPSOverlaping = skipPSOverlaping;
            progress = progressAction;
			this.warningAction = warningAction;
			this.errorAction = errorAction;
			this.validationAction = validation;
            cancellationToken = cancellation;
        }


		/// <summary>
		/// Keeps coverage and only warns on overlapping phase sets; the status task is required by
		/// the IFileSource overload of MakeTiles.
		/// </summary>
		public VcfTiler(string root, ICancellableTask status = null) : this(root, false, true)
		{
			this.status = status;
		}

		/// <summary>
		/// Yields the index of each position whose value / 1000 differs from the previous one, i.e.
		/// the first position of each 1,000-nucleotide block. For positions 5, 900, 1200, 1999,
		/// 2500 it yields 0, 2 and 4. Positions must be ascending for each block to be visited only
		/// once.
		/// </summary>
		public static IEnumerable<int> GetSampledPosIndex(IEnumerable<int> positions)
		{
			int lastMile = -1;
			int i = 0;
			foreach (int pos in positions)
			{
				int m = pos / SAMPLED_BLOCK_MILESTONE;
				if (m != lastMile)
				{
					lastMile = m;
					yield return i;
				}
				++i;
			}
		}

		/// <summary>
		/// Second pass over the VCF, for the contigs and samples still missing tiles. Every data
		/// line is written into the open SNP and coverage tiles; the tiles are then reread, checked
		/// and compressed, and the count and coverage indexes are written. shift converts VCF
		/// positions to 0-based, with 1 as the default.
		/// </summary>
		private void MakeTiles(string vcfPath, Stopwatch sw, int shift = 1)
		{
			try
			{
				// Reset so that counts from an earlier run are not compared against this run's
				// tiles.
				snpsFromVcf = new SafeDictionary<int, Dictionary<uint, int>>(); 
				using (IFileSourceWithDecompression fileSource = FileSourceFactory.GetFileSource(vcfPath))
				{
					if (fileSource.NextFile())
					{
					List<CoverageRow[]> covCache = new List<CoverageRow[]>();
					// Loads contig, sample and tile lists from the index written by QuickTestVcf,
					// and narrows ChromOrderNos and SampleIndexes to what still lacks success
					// markers. When nothing is left, the read loop is skipped.
					ReadIndexFiles(vcfPath, false);
					if (ChromOrderNos.Count > 0 && SampleIndexes.Count > 0)
					{
						using (bsr = new ByteStringReader(fileSource.CurrentFileStream, true))
						{
							// Moves past the meta lines; the #CHROM header itself was already
							// parsed by QuickTestVcf.
							while (bsr.ReadLine() != null)
							{
								line = bsr.Line;
								if (line.StartsWith("#CHROM"))
								{
									break;
								}
							}

							// The arrays are sized by the total sample count, not the selected
							// subset, because sampleNo is a column index.
							parts = new PosLen[AllSampleIndexes.Count + NREQUIRED_COLS];

							tileNo = NOT_INIT; 
							tileCoverageNo = ushort.MaxValue;

							files = new BinaryWriter[AllSampleIndexes.Count];
							coverageFiles = new BinaryWriter[AllSampleIndexes.Count];

							lastPhaseSets = new ByteString[AllSampleIndexes.Count];
							phaseSetBit = new byte[AllSampleIndexes.Count];

							lastChromName = null;
							lastSkippingChromName = null;
							using (new DebugTimer("  Encoding/decoding"))
							{
								// tileSnpsCount adds up the non-missing genotypes of the open
								// tile. ctTileNo holds the last coverage tile of the previous
								// contig, so its cached rows can be flushed after the contig
								// changes.
								int tileSnpsCount = 0;
                                var chromOrderNo = -1;
                                ushort ctTileNo = ushort.MaxValue;
								while (bsr.ReadLine() != null)
								{
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();
                                    }
                                    line = bsr.Line;
									if (line.Length == 0 || line[0] == '#') // skip meta and header lines
									{
										continue;
									}

									// A line with fewer than nine plus one-per-sample columns is
									// fatal, because every sample column is read by position.
									if (line.SplitToIndices(tabSepa, parts, firstNFields: -1, fromPos: 0, lineLen: -1) < AllSampleIndexes.Count + NREQUIRED_COLS)
									{
										throw new QualaraException(string.Format("Not enough fields on line {0}", bsr.LineNumber));
									}
									ByteString chromName = new ByteString(line, parts[COL_CONTIG]);

										// Lines of contigs not selected for this run are skipped
										// one by one; the message is printed once per consecutive
										// run of the same contig.
										if (!ChromOrderNos.Any(chrom=>chrom.Key.Equals(chromName)))
									{
										if (!chromName.Equals(lastSkippingChromName))
										{
											ReportProgress("Skipping: " + chromName + "\n");
											lastSkippingChromName = chromName;
										}
										continue;
									}
									if (!Equals(chromName, lastChromName))
									{
										// The finished tile is recorded under the old contig
										// number, before chromOrderNo is updated below.
										if (tileNo != NOT_INIT)
										{
											// there were some tiles from previous chrom
											ReportProgress(string.Format("Total variants in tile {0:N0}: {1:N0}\n", tileNo, tileSnpsCount));
											snpsFromVcf[chromOrderNo][tileNo] = tileSnpsCount;
										}
										ReportProgress($"--Contig:{chromName}");
										chromOrderNo = GetChromOrderNo(chromName);
										// Only a real contig switch resets the tile state; for the
										// first contig the sentinels set before the loop are
										// already in place.
										if (lastChromName != null) // start a new block
										{
											ctTileNo = tileCoverageNo;
											tileNo = NOT_INIT;
											tileCoverageNo = ushort.MaxValue;
											tileSnpsCount = 0;
										}
										lastChromName = chromName;
                                    }
                                    // Shifts the position to 0-based: VCF POS 64,001 with shift 1
                                    // gives 64,000, the first position of coverage tile 1.
                                    uint pos = (uint) (line.ToInt32(parts[COL_POS].Pos, parts[COL_POS].Length) - shift);
                                    // Writing for one chromosome. Tiles are all in order
                                    ushort curCovTileNo = (ushort)(pos / TILE_COVERAGE_SIZE);
                                    // The coverage flush has to happen before the SNP tile switch
                                    // below. After a contig change, coverageFiles still point at
                                    // the previous contig's files until SwitchCoverageTiles runs.
                                    if (curCovTileNo != tileCoverageNo)
                                    {
                                        if (ToSaveToFiles && !ignoreCoverage)
                                        {
											// Cached rows are thrown away when the tile being
											// closed is not in this contig's coverage index, but
											// only while ctTileNo holds no tile from a previous
											// contig.
											if (!AllCoverageTileNos[chromOrderNo].Contains(tileCoverageNo) && ctTileNo == ushort.MaxValue)
											{
												covCache.Clear();
											}
											// tileCoverageNo is the sentinel right after a contig
											// change; in that case the cache belongs to ctTileNo,
											// the previous contig's last coverage tile.
											if (tileCoverageNo != ushort.MaxValue)
											{
												fileManager.WriteCoverageTiles(coverageFiles, covCache, tileCoverageNo);
											}
											else if (ctTileNo != ushort.MaxValue)
											{
												fileManager.WriteCoverageTiles(coverageFiles, covCache, ctTileNo);
                                        }
											covCache.Clear();
                                        }
                                        tileCoverageNo = curCovTileNo;
                                    }
                                    // Compared with the uint tileNo, which starts at NOT_INIT, so
                                    // the first data line always opens a tile.
                                    byte curTileNo = (byte)(pos / TILE_SNP_SIZE);
                                    if (curTileNo != tileNo)
                                    {
                                        if (tileNo != NOT_INIT)
                                        {
                                            ReportProgress($"Total variants in tile {tileNo:N0}: {tileSnpsCount:N0}\n");
											snpsFromVcf[chromOrderNo][tileNo] = tileSnpsCount;
                                        }
                                        tileSnpsCount = 0;
                                        if (ToSaveToFiles)
                                        {
                                            // Closes the current writers and opens the head file
                                            // and the per-sample files of the new tile. Coverage
                                            // writers switch together with the SNP tile, not at
                                            // each coverage tile.
                                            headFile = fileManager.SwitchTiles(chromName, files, headFile, curTileNo);
                                            if (!ignoreCoverage)
                                            {
                                                fileManager.SwitchCoverageTiles(chromName, curTileNo, coverageFiles);
                                            }
                                        }
                                        tileNo = curTileNo;
                                    }
									// We read coverage at the same time as SNPs.
									var coverageRows = new CoverageRow[AllSampleIndexes.Count];

									// parseCoverage is true only when this coverage tile appeared
									// in the index built by QuickTestVcf, which records tiles only
									// for lines whose FORMAT contains DP.
									tileSnpsCount += ParseAndEncodeSnpLine(pos, ref coverageRows, AllCoverageTileNos[chromOrderNo].Contains(curCovTileNo), chromOrderNo, curCovTileNo);
									// Lines with no positive coverage for any sample are not
									// cached.
									if (coverageRows.Any(c => c.CovLog > 0))
									{
										covCache.Add(coverageRows);
									}
								} // for

								// The last coverage tile is flushed and all writers closed before
								// EncodeAndPack rereads the files.
								if (ToSaveToFiles)
								{
									if (!ignoreCoverage)
									{
										if (!AllCoverageTileNos[chromOrderNo].Contains(tileCoverageNo))
										{
											covCache.Clear();
										}
										fileManager.WriteCoverageTiles(coverageFiles, covCache, tileCoverageNo);
									}
									CloseAllFiles();
								}

								// The last tile is never followed by a switch, so its count is
								// recorded here; chromOrderNo still belongs to the final contig.
								ReportProgress($"Total variants in tile {tileNo:N0}: {tileSnpsCount:N0}\n");
								snpsFromVcf[chromOrderNo][tileNo] = tileSnpsCount;

								ReportProgress($"Decoding and compressing tiles took {sw?.Elapsed.TotalSeconds:N2} sec.\n");

								// Rereads every written tile, checks its counts, writes sampled
								// blocks and compresses; it relies on the writers having been
								// closed above.
								EncodeAndPack();
								fileManager.WriteCountIndexes(snpsInSample, snpsInTileBySample);
								fileManager.WriteCoverageSumMaxIndexes(sumMaxCoveragesInTile);

								// Sum over contigs, tiles and samples of the counts read back from
								// the tiles.
								var totalSnpCount = snpsInTile.Values.SelectMany(s => s.Values).SelectMany(t => t.Values).Sum(v => (long)v);
								ReportProgress($"  Total {totalSnpCount:N0} variants processed\n");

								} // timer
							}
						}
					}
					ReportValidation($"- All genotype records from ♦{vcfPath}♦ can be parsed", true);
					// Reached only when the whole pass finished without an exception, so an
					// interrupted run leaves no success markers for a later run to trust.
					CreateSuccessFiles(vcfPath);
				} // file source
			}
			finally
			{
				// Also runs when an exception is thrown, so partly written tiles get closed.
				// ToSaveToFiles is cleared, so the next run must call PrepareDirectoryForTiles
				// again.
				if (files != null || headFile != null || coverageFiles != null)
				{
					ReportProgress("\n");
					ReportProgress($"Closing {files?.Length + (headFile == null ? 0 : 1)+ coverageFiles?.Length} files...\n");
					CloseAllFiles();
				}
				ToSaveToFiles = false;
			}
		}

		/// <summary>
		/// Single-pass alternative that needs no QuickTestVcf. It takes sample columns from the
		/// #CHROM line, writes tiles for every sample, writes a coverage tile at every
		/// coverage-tile change, and records tile numbers in tilesInChrom and AllSampleTileNos as
		/// it reads. It then compresses without count checks and writes all indexes and success
		/// files. Progress and cancellation go through status, so the instance must come from the
		/// constructor that takes one; without ToSaveToFiles no head or genotype records are
		/// written.
		/// </summary>
		public void MakeTiles(IFileSource fs, string vcfPath)
		{
			try
			{
				tilesInChrom.Clear();
				int totalSnps = 0;
				var covCache = new List<CoverageRow[]>();
				using (bsr = new ByteStringReader(fs.CurrentFileStream, true))
				{
					FindAndParseChromLine();
                    parts = new PosLen[AllSampleIndexes.Count + NREQUIRED_COLS];
					tileNo = NOT_INIT;
					tileCoverageNo = ushort.MaxValue;
					files = new BinaryWriter[AllSampleIndexes.Count];
					coverageFiles = new BinaryWriter[AllSampleIndexes.Count];

					lastPhaseSets = new ByteString[AllSampleIndexes.Count];
					phaseSetBit = new byte[AllSampleIndexes.Count];
					// Every sample is processed in this path.
					SampleIndexes = AllSampleIndexes;
					lastChromName = null;
					using (new DebugTimer("  Encoding/decoding"))
					{
                        var chromNo = -1;
                        ushort ctTileNo = ushort.MaxValue;
						while (bsr.ReadLine() != null)
						{
							line = bsr.Line;
							if (line.Length == 0 || line[0] == '#') // skip meta and header lines
							{
								continue;
							}

							if (line.SplitToIndices(tabSepa, parts, firstNFields: -1, fromPos: 0, lineLen: -1) < AllSampleIndexes.Count + NREQUIRED_COLS)
							{
								throw new QualaraException(string.Format("Not enough fields on line {0}", bsr.LineNumber));
							}
                            ByteString chromName = new ByteString(line, parts[COL_CONTIG]);
							if (!Equals(chromName, lastChromName))
							{
                                // The previous contig's last tile is stored under its old number
                                // before chromNo changes.
                                if (tileNo != NOT_INIT)
                                {
	                                if (tilesInChrom.ContainsKey(chromNo))
	                                {
		                                tilesInChrom[chromNo].Add(tileNo);
	                                }
	                                else
	                                {
		                                tilesInChrom[chromNo] = new List<uint>() {tileNo};
	                                }
                                }
								chromNo = GetChromOrderNo(chromName);
								if (lastChromName != null) // start a new block
								{
									ctTileNo = tileCoverageNo;
                                    tileNo = NOT_INIT;
                                    tileCoverageNo = ushort.MaxValue;
								}
								lastChromName = chromName;
							}
                            // Always shifted by 1 here, while the other path takes shift as a
                            // parameter.
                            uint pos = (uint) (line.ToInt32(parts[COL_POS].Pos, parts[COL_POS].Length) - 1);
                            // Writing for one chromosome. Tiles are all in order
                            ushort curCovTileNo = (ushort) (pos / TILE_COVERAGE_SIZE);
                            // Unlike the other path, this one writes every closed coverage tile,
                            // whether or not any row in it has DP.
                            if (curCovTileNo != tileCoverageNo)
							{
								if (tileCoverageNo != ushort.MaxValue)
								{
									fileManager.WriteCoverageTiles(coverageFiles, covCache, tileCoverageNo);
								}
								else if (ctTileNo != ushort.MaxValue)
								{
									fileManager.WriteCoverageTiles(coverageFiles, covCache, ctTileNo);
								}
								covCache.Clear();
								tileCoverageNo = curCovTileNo;
                            }
                            byte curTileNo = (byte) (pos / TILE_SNP_SIZE);
                            if (curTileNo != tileNo)
                            {
	                            AllSampleTileNos[chromNo].Add(curTileNo);
	                            if (tileNo != NOT_INIT)
	                            {
		                            if (tilesInChrom.ContainsKey(chromNo))
		                            {
			                            tilesInChrom[chromNo].Add(tileNo);
		                            }
		                            else
		                            {
			                            tilesInChrom[chromNo] = new List<uint>() {tileNo};
		                            }
	                            }
                                headFile = fileManager.SwitchTiles(chromName, files, headFile, curTileNo);
                                fileManager.SwitchCoverageTiles(chromName, curTileNo, coverageFiles);
                                tileNo = curTileNo;
                            }
							// We read coverage at the same time as SNPs.
							var coverageRows = new CoverageRow[AllSampleIndexes.Count];

							// Returns the number of non-missing genotypes on the line. totalSnps
							// is reset after each progress report, so it counts only the lines
							// since the last report.
							totalSnps += ParseAndEncodeSnpLine(pos, ref coverageRows, chromNo, curCovTileNo);
                            covCache.Add(coverageRows);
							// Every 10,000 lines, cancellation is checked and the percent read and
							// the current contig are reported.
							if (bsr.LineNumber % 10000 == 0)
							{
								if (status.IsCancelled())
								{
									status.Progress = ParseProgress.SignalCancelled();
									throw new OperationCanceledException();
								}
								int progress = CalculateProgress(fs);
								status.Progress = ParseProgress.Signal(progress, bsr.LineNumber);
								status.Progress = ParseProgress.SignalContigUpdated(progress, chromName.ToString(), totalSnps);
								totalSnps = 0;
							}
						}
						// Flushes the coverage tile still open at the end of input and closes all
						// writers before the tiles are reread.
						fileManager.WriteCoverageTiles(coverageFiles, covCache, tileCoverageNo);
						CloseAllFiles();
						// The final tile of the last contig is added here, since no later switch
						// records it.
						if (tilesInChrom.ContainsKey(chromNo))
						{
							tilesInChrom[chromNo].Add(tileNo);
						}
						else
						{
							tilesInChrom[chromNo] = new List<uint>() {tileNo};
						}
						status.Progress = ParseProgress.Signal(CalculateProgress(fs), bsr.LineNumber, "Encoding...");
						status.Progress = ParseProgress.SignalContigUpdated(CalculateProgress(fs), "End of parsing.", totalSnps);

						EncodeAndPackAllChroms();
						fileManager.WriteCountIndexes(snpsInSample, snpsInTileBySample);
						fileManager.WriteCoverageSumMaxIndexes(sumMaxCoveragesInTile);
						WriteIndex();

						// Marks every contig and every sample as selected for loading.
						fileManager.WriteTempIndex(new List<int>(AllChromOrderNos.Values), new List<int>(AllSampleIndexes.Values));
					}
					CreateSuccessFiles(vcfPath);
				}
			}
			finally
			{
				if (files != null || headFile != null || coverageFiles != null)
				{
					CloseAllFiles();
				}
			}
		}

		/// <summary>
		/// Turns the fraction of the file read into a whole percent; for example, 0.375 becomes 37.
		/// </summary>
		private int CalculateProgress(IFileSource fs)
		{
			return (int)(fs.GetCurrentFileProgress()*100);
		}

		/// <summary>
		/// Coverage writers are closed without a head file, since only SNP tiles have one.
		/// </summary>
		private void CloseAllFiles()
		{
			TileFileManager.CloseTiles(files, headFile);
			TileFileManager.CloseTiles(coverageFiles, null);
		}

		private void ReportProgress(string message)
		{
			if (progress != null) progress(message);
		}

		private void ReportWarning(string message)
		{
			if (warningAction != null) warningAction(message);
		}

		private void ReportError(string message)
		{
			if (errorAction != null) errorAction(message);
		}


		private void ReportValidation(string message, bool success)
		{
			if (validationAction != null) validationAction(message, success);
		}

		/// <summary>
		/// Checks the VCF without writing tiles and builds the index the tiling pass depends on:
		/// sample columns from #CHROM, contig numbers in first-seen order, and the SNP and coverage
		/// tiles each contig occupies. It reports and returns false when a contig's lines are not
		/// together, FORMAT lacks GT, a position fails to parse or decreases, or, under Mono, the
		/// open-file limit is too low. On success it keeps or deletes the previous success file,
		/// prepares the tile directories (which turns on writing) and writes the index; contigsOut
		/// lists the contigs found.
		/// </summary>
		public bool QuickTestVcf(string vcfPath, bool ignoreCoverage, out HashSet<string> contigsOut)
		{
			bool ok = true;
			HashSet<ByteString> contigs = new HashSet<ByteString>();
			contigsOut = null;
			int chromNo = -1;
			ByteString gt = new ByteString("GT");
			tileNo = NOT_INIT;
			ByteString dp = new ByteString("DP");

			ushort coverageTileNo = ushort.MaxValue;

			// Lets GetChromOrderNo give numbers to new contigs during this pass; it is switched
			// off again at the end.
			fileManager.IsWritable = true;
			using (IFileSourceWithDecompression fileSource = FileSourceFactory.GetFileSource(vcfPath))
			{
				ReportProgress($"Checking if VCF file has all contigs together, positions ordered, GT field present...\n");
				if (!fileSource.NextFile())
				{
					throw new FileNotFoundException($"Cannot read {vcfPath}.");
				}

				ByteString lastContig = null;
				int lastPos = -1;


				using (bsr = new ByteStringReader(fileSource.CurrentFileStream, true))
				{
					FindAndParseChromLine();
					ReportProgress(string.Format("Found {0} samples.\n", AllSampleIndexes.Count));
					// Under Mono the OS limit must be at least three open files per sample; for
					// example, 1,000 samples need 3,000.
					if (QualaraUtil.IsUnderMono())
					{
						var maxOpenFiles = CheckLimitOnOpenFiles();
						if (maxOpenFiles < AllSampleIndexes.Count * 3)
						{
							ReportError($"The OS limit on the number of open files ({maxOpenFiles}) is lower than nSamples({AllSampleIndexes.Count})*3");
							return false;
						}
						ReportProgress($"The OS limit on the number of open files ({maxOpenFiles}) is high enough: > nSamples({AllSampleIndexes.Count})*3");
                    }
                    parts = new PosLen[AllSampleIndexes.Count + NREQUIRED_COLS];

					Stopwatch sw = new Stopwatch();
					sw.Start();

					while (bsr.ReadLine() != null)
					{
						line = bsr.Line;

						if (line.Length == 0)
						{
							continue;
						}

						// Progress and cancellation are checked only on every 10,000th line.
						if (bsr.LineNumber%10000 == 0)
						{
							ReportProgress($"  LineNo:{bsr.LineNumber:N0}\r");
							sw.Restart();
							if (cancellationToken.IsCancellationRequested)
							{
								cancellationToken.ThrowIfCancellationRequested();
							}
						}

						if (line[0] == '#')
						{
							ReportWarning($"Warning: meta line (#{bsr.LineNumber}) found after #CHROM line will be ignored.");
							continue;
						}

						// Only the nine fixed columns are split here; sample columns are not
						// examined in this pass.
						line.SplitToIndices(tabSepa, parts, NREQUIRED_COLS);
						ByteString chrom = new ByteString(line, parts[COL_CONTIG]);
						// A contig seen for the first time gets its number and resets the ordering
						// and tile state. Meeting a known contig that is not the current one means
						// its lines are not contiguous.
						if (!contigs.Contains(chrom))
						{
							contigs.Add(chrom);
							chromNo = GetChromOrderNo(chrom);

							lastPos = -1;
							lastContig = chrom;
							tileNo = NOT_INIT;
							coverageTileNo = ushort.MaxValue;
						}
						else if (!chrom.Equals(lastContig))
						{
							ReportError($"Line {bsr.LineNumber:N0}: lines for contig {chrom} are not together.");
							return false;
						}

                        ByteString format = new ByteString(line, parts[COL_FORMAT]);
						// Accepts GT anywhere in FORMAT, whereas FindFieldsInFormat, used while
						// tiling, requires GT to be the first key.
						if (format.IndexOf(gt) < 0)
						{
							ReportError($"Line {bsr.LineNumber:N0}: no GT field in FORMAT column.");
							return false;
						}

                        int pos;
                        try
						{
                            pos = new ByteString(line, parts[COL_POS]).ToInt32();
                        }
                        catch (Exception ex)
						{
							ReportError($"Line {bsr.LineNumber:N0}: cannot parse position: {ex.Message}");
							return false;
                        }
                        // Equal positions pass; only a decrease fails, and it is reported after
                        // the reader has been closed.
                        if (pos < lastPos)
						{
							ok = false;
							break;
						}

						lastPos = pos;
                            // Writing for one chromosome. Tiles are all in order                            

                            byte curTileNo = (byte) (pos/TILE_SNP_SIZE);
							if (curTileNo != tileNo)
							{
								AllSampleTileNos[chromNo].Add(curTileNo);
								tileNo = curTileNo;
							}

							// Coverage tiles are recorded only for lines whose FORMAT has DP; this
							// later decides whether the tiling pass parses coverage inside that
							// tile.
							if (!ignoreCoverage && format.IndexOf(dp) >= 0)
							{
                                ushort curTileNo2 = (ushort) (pos/TILE_COVERAGE_SIZE);
                                if (curTileNo2 != coverageTileNo)
							{
                                    AllCoverageTileNos[chromNo].Add(curTileNo2);
                                    coverageTileNo = curTileNo2;
								}
							}
					}
					ReportProgress(string.Format("Number of lines:{0:N0}\n", bsr.LineNumber));
				}
				if (!ok)
				{
					ReportError($"Line:{bsr.LineNumber:N0}. Position out of order, compared to {lastPos}");
					return false;
				}
				ReportValidation($"- All positions are in order", true);
				contigsOut = new HashSet<string>(contigs.Select(c=>c.ToString()));
				// A matching success file means tiles from an earlier run can be kept. Otherwise
				// the success file is deleted so that PrepareDirectoryForTiles treats everything
				// as needing parsing.
				if (IsAlreadyIndexed(vcfPath, ignoreCoverage) == Success.Ok)
				{
					ReportProgress("Files from previous tests can be reused.\n");}
				else
				{
					fileManager.DeleteSuccessFile();
				}
				// Also sets ToSaveToFiles, which the tiling pass needs in order to write.
				PrepareDirectoryForTiles(vcfPath);
				WriteIndex();
				fileManager.IsWritable = false;
			} //file source
			return true;
		}

		/// <summary>
		/// Runs 'ulimit -n'. Output that is not an integer is reported and gives 0, which then
		/// fails the check in QuickTestVcf.
		/// </summary>
		private int CheckLimitOnOpenFiles()
		{
			string limit = QualaraUtil.ExecuteLinuxCommand("ulimit -n");
			if (int.TryParse(limit, out var n))
			{
				return n;
			}
			ReportError("Cannot parse the number (" + limit + ") for the OS limit on the number of open files");
			return 0;
		}

		/// <summary>
		/// Wraps the private MakeTiles: cancellation propagates to the caller, while any other
		/// exception is reported through errorAction and turned into false.
		/// </summary>
		public bool ParseGenotypesAndMakeTiles(string vcfPath, Stopwatch sw, int shift = 1)
		{
			ReportProgress("");
            ReportProgress("Trying to parse/index all genotypes/samples...\n");
            try
			{
				MakeTiles(vcfPath, sw, shift);
			}
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
			{
				ReportError("Problem parsing genotypes: " + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Turns on writing. When an earlier complete run exists (a top-level success file is
		/// present and clearBefore is false), it deletes only the directories of contig and sample
		/// pairs that lack their own success marker, so finished pairs are reused. Without that
		/// success file, TileFileManager receives tilesNeedToParse as true.
		/// </summary>
		public void PrepareDirectoryForTiles(string vcfPath, bool clearBefore = false)
		{
			ToSaveToFiles = true;
			bool tilesNeedToParse = clearBefore || !File.Exists(fileManager.GetSuccessFileName());
			fileManager.PrepareDirectoryForTiles(vcfPath, tilesNeedToParse);
            if (!tilesNeedToParse)
            {
	            foreach (var chromNo in AllChromOrderNos.Values)
	            {
		            foreach (var sampleNo in AllSampleIndexes.Values)
					{
						string tilesDir = fileManager.GetDirectoryPath(chromNo, sampleNo);
						string blocksDirSampled = fileManager.GetDirectoryPath(chromNo, sampleNo, TileBlockType.Sampled);
						string blocksDirCoverage = fileManager.GetDirectoryPath(chromNo, sampleNo, TileBlockType.Coverage);
						if (!File.Exists(fileManager.GetSuccessFileName(tilesDir)))
						{
							TileFileManager.DeleteFolderAsync(tilesDir, fileManager.DeleteDirPath);
							TileFileManager.DeleteFolderAsync(blocksDirSampled, fileManager.DeleteDirPath);
							TileFileManager.DeleteFolderAsync(blocksDirCoverage, fileManager.DeleteDirPath);
						}

						// A tiles directory that has its marker may still lack the coverage
						// marker, for example after a run that ignored coverage; then only the
						// coverage directory is removed.
						if (!File.Exists(fileManager.GetSuccessFileName(blocksDirCoverage)))
						{
							TileFileManager.DeleteFolderAsync(blocksDirCoverage, fileManager.DeleteDirPath);
						}
					}
	            }
            }
		}

		/// <summary>
		/// Writes the top-level success file as four lines, read back by IsAlreadyIndexed in the
		/// same order: VCF path, timestamp (or '&lt;unknown&gt;'), VERSION_NO and the
		/// ignoreCoverage flag. It then creates an empty marker for each processed contig and
		/// sample, and one for each coverage directory unless coverage was ignored.
		/// </summary>
		private void CreateSuccessFiles(string vcfPath)
		{
			using (StreamWriter successFile = File.CreateText(fileManager.GetSuccessFileName()))
			{
				successFile.WriteLine(vcfPath);
				DateTime? vcfTime = GetFileTime(vcfPath);
				var vcfTimeSt = vcfTime==null ? UNKNOWN_TIME_STRING : vcfTime.ToString();
				successFile.WriteLine(vcfTimeSt);
				successFile.WriteLine(VERSION_NO);
				successFile.WriteLine(ignoreCoverage);
			}
			foreach (var chromNo in ChromOrderNos.Values)
			{
				foreach (var sampleNo in SampleIndexes.Values)
				{
					File.Create(fileManager.GetSuccessFileName(fileManager.GetDirectoryPath(chromNo, sampleNo))).Dispose();
					if (!ignoreCoverage)
					{
						File.Create(fileManager.GetSuccessFileName(fileManager.GetDirectoryPath(chromNo, sampleNo, TileBlockType.Coverage))).Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Compares the success file of an earlier run with the current VCF, checking path,
		/// timestamp, version and coverage in that order. When the caller ignores coverage now, any
		/// earlier coverage setting is accepted. Otherwise the earlier run must have had
		/// ignoreCoverage false; a fourth line of 'True' gives CoveragesNeedToBeParsed.
		/// </summary>
		public Success IsAlreadyIndexed(string vcfPath, bool ignoreCoverage = false)
		{
			fileManager.SetDirsName(vcfPath);
			string fileName = fileManager.GetSuccessFileName();
			if (!File.Exists(fileName))
			{
				return Success.IndexFileMissing;
			}
			using (StreamReader reader = File.OpenText(fileName))
			{
				string line1 = reader.ReadLine();
				if (line1 != null && vcfPath == line1)
				{
					string line2 = reader.ReadLine();
					DateTime? vcfTime = GetFileTime(vcfPath);
					var vcfTimeSt = vcfTime==null ? UNKNOWN_TIME_STRING : vcfTime.ToString();
					if (vcfTimeSt == line2 && line2 != UNKNOWN_TIME_STRING)
					{
						string line3 = reader.ReadLine();
						if (line3 != null)
						{
							if (line3 == VERSION_NO.ToString())
							{
								if (ignoreCoverage)
								{
									return Success.Ok;
								}
								string line4 = reader.ReadLine();
								if (line4 != null && line4.ToLower() == "false")
								{
									return Success.Ok;
								}
								return Success.CoveragesNeedToBeParsed;
								
							}
						}
						
						return Success.DifferentVersion;
					}

					return Success.DifferentTimeStamp;
				}

				return Success.DifferentFileName;
			}
		}

		/// <summary>
		/// A remote source, recognised by '://' in the path, uses the source's modification time,
		/// then its creation time, then null. A local path uses FileInfo.LastWriteTime.
		/// </summary>
		public static DateTime? GetFileTime(string vcfPath)
		{
			if (vcfPath.Contains("://"))
			{
				using (IFileSourceWithDecompression fileSource = FileSourceFactory.GetFileSource(vcfPath))
				{
					if (!fileSource.NextFile())
					{
						throw new QualaraProgrammerException($"source file {vcfPath} is empty: fs.NextFile() did not succeed");
					}
					return fileSource.CurrentFileInfo?.ModificationTime ?? fileSource.CurrentFileInfo?.CreationTime;
				}
			}
			else
			{
				return new FileInfo(vcfPath).LastWriteTime;
			}
		}

		/// <summary>
		/// Resets this contig's count tables. Then, for every tile recorded during the VCF pass, it
		/// rereads and compresses the tile and compares the variant count read back with the count
		/// taken from the VCF; a mismatch is reported as an error without stopping.
		/// </summary>
		private void EncodeAndPack(int chromOrderNo)
		{
			snpsInTile[chromOrderNo] = new Dictionary<uint, Dictionary<int, int>>();
			snpsInTileBySample[chromOrderNo] = new Dictionary<int, Dictionary<uint, int>>();
			foreach (var sampleNo in AllSampleIndexes.Values.ToList())
			{
				snpsInTileBySample[chromOrderNo][sampleNo] = new Dictionary<uint, int>();
				if (!snpsInSample.ContainsKey(sampleNo))
				{
					snpsInSample[sampleNo] = 0;
				}
			}

			foreach (var tileNVcf in snpsFromVcf[chromOrderNo])
			{
				uint tileNo = tileNVcf.Key;
				DecodeForTestAndCompressTiles(chromOrderNo, tileNo);
				// Sums over samples; for example, tile counts of 120 and 80 must match a VCF count
				// of 200.
				if (snpsInTile[chromOrderNo][tileNo].Sum(s => s.Value) != snpsFromVcf[chromOrderNo][tileNo])
				{
					ReportError($"  (SNP count in compressed tile {tileNo} for {GetChromName(chromOrderNo)} is different from number of SNPs read from VCF)\n");
				}
				else
				{
					ReportProgress("  (SNP count from VCF block matches SNP count in tile)\n");
				}
			}
		}

		/// <summary>
		/// Counterpart of EncodeAndPack(int) for the IFileSource path: it takes tiles from
		/// tilesInChrom and makes no count comparison.
		/// </summary>
		private void EncodeAndPackWithoutTest(int chromOrderNo)
		{
			snpsInTileBySample[chromOrderNo] = new Dictionary<int, Dictionary<uint, int>>();
			foreach (var sampleNo in AllSampleIndexes.Values.ToList())
			{
				snpsInTileBySample[chromOrderNo][sampleNo] = new Dictionary<uint, int>();
			}

			foreach (uint tileNo in tilesInChrom[chromOrderNo])
			{
				CompressTiles(chromOrderNo, tileNo);
			}
		}

		/// <summary>
		/// Compression is off while tiles are reread, so ReadTileHead and ReadTileSample read the
		/// raw files just written; it is turned back on afterwards for readers.
		/// </summary>
		private void EncodeAndPack()
		{
			fileManager.UseCompression = false;
			snpsInSample.Clear();
			foreach (int chromOrderNo in ChromOrderNos.Values)
			{
				foreach (KeyValuePair<uint, int> tileNVcf in snpsFromVcf[chromOrderNo])
				{
					TileFileManager.CompressFile(fileManager.GetHeadFileName(chromOrderNo, tileNVcf.Key), false);
				}
			}

			foreach (int chromNo in ChromOrderNos.Values)
			{
				EncodeAndPack(chromNo);
			}
			fileManager.UseCompression = true;
		}

		/// <summary>
		/// Every sample's total is zeroed first, because CompressTiles adds to it.
		/// </summary>
		private void EncodeAndPackAllChroms()
		{
			foreach (var sampleNo in AllSampleIndexes.Values.ToList())
			{
				snpsInSample[sampleNo] = 0;
			}

			fileManager.UseCompression = false;
			foreach (var chrom in AllChromOrderNos)
			{
				status.Progress = ParseProgress.Signal(99, 0, $"Encoding {chrom.Key}");
				EncodeAndPackWithoutTest(chrom.Value);
			}

			fileManager.UseCompression = true;
		}

		/// <summary>
		/// Writes the head entry for the current line and then each sample's record, returning the
		/// number of non-missing genotypes written. A line with more than 255 alternates, or with
		/// an allele longer than 32,767 characters, is skipped with a warning before anything is
		/// written for it. One single-base REF with one single-base ALT is packed as a position
		/// plus one byte; every other line is stored as strings.
		/// </summary>
		private int ParseAndEncodeSnpLine(uint pos, ref CoverageRow[] coverageRows, bool parseCoverage, int chromOrderNo, ushort coverageTileNo)
		{
			if (bsr.LineNumber%10000 == 0)
			{
				ReportProgress(string.Format("  Line {0:N0}\r", bsr.LineNumber));
			}

            ByteString allele1 = new ByteString(line, parts[COL_REF]);

            altAlleles = new ByteString(line, parts[COL_ALTS]).Split(commaSepa);
			if (altAlleles.Length > 255)
			{
                ReportWarning($"\nLine {bsr.LineNumber:N0}: Too many alt alleles (>255):{altAlleles.Length}");
                return 0;
            }
            if (allele1.ToString().Length > short.MaxValue)
            {
                ReportWarning($"\nLine {bsr.LineNumber:N0}: Ref allele is too long (>{short.MaxValue}):{allele1.ToString().Length}");
                return 0;
            }
            foreach (ByteString allele2 in altAlleles)
            {
	            if (allele2.ToString().Length > short.MaxValue)
	            {
		            ReportWarning($"\nLine {bsr.LineNumber:N0}: Alt allele is too long (>{short.MaxValue}):{allele2.ToString().Length}");
		            return 0;
	            }
            }

            // Throws when GT is not the first FORMAT key; DP and PS come back as -1 when absent.
            FindFieldsInFormat(line, parts[COL_FORMAT], bsr.LineNumber, out gtFieldIndex, out dpFieldIndex, out psFieldIndex);

			aligns = null;

			// For example, REF C with ALT T gives the byte 0x31: index 1 in the low nibble, 3 in
			// the high nibble. Bases other than A, C, G and T map to 0 in NucInd.
			if (allele1.Length == 1 && altAlleles.Length == 1 && altAlleles[0].Length == 1)
			{
				if (ToSaveToFiles)
				{
					headFile.Write(pos);
				}
				byte ab = SnpModelIndel.NucInd[allele1[0]];
				ab |= (byte)(SnpModelIndel.NucInd[altAlleles[0][0]] << 4);
				if (ToSaveToFiles)
				{
					headFile.Write(ab);
				}
			}
			else // old format
			{
				if (ToSaveToFiles)
				{
					// The high bit marks the string form. It is followed by the alternate count,
					// REF, and one string per alternate, matching the reader in ReadTileHead.
					headFile.Write(pos|BIT_ALLELES_AS_STRINGS);
					headFile.Write((byte)altAlleles.Length);
					headFile.Write(allele1.ToString());
				}
				// Multi-allelic lines whose alleles are all single bases keep their alternates as
				// plain strings. Any longer allele leads to alignment, using the INFO CIGAR values
				// when present.
				if (allele1.Length > 1 || altAlleles.Any(a=>a.Length>1))
				{
					var cigars = FindCigars(new ByteString(line, parts[COL_INFO]), altAlleles.Length, bsr.LineNumber);
					aligns = AlignAlleles(allele1, cigars, altAlleles);
					if (ToSaveToFiles)
					{
						foreach (var align in aligns)
						{
							headFile.Write(align.ToString());
						}
					}
				}
				else if (ToSaveToFiles)
				{
					foreach (var allele in altAlleles)
					{
						headFile.Write(allele.ToString());
					}
				}
			}

			if (ToSaveToFiles)
			{
				// With both DP and PS at -1 the array has length 1, which is enough for GT at
				// index 0.
				fieldParts = new PosLen[Math.Max(psFieldIndex, dpFieldIndex) + 2];
				gtBuf = line.GetBuffer();

				return EncodeSnpLine(pos, ref coverageRows, parseCoverage, chromOrderNo, coverageTileNo);
			}
			return 0;
		}

		/// <summary>
		/// Same as the overload above, but without the periodic progress line and without the
		/// parseCoverage switch, so DP is parsed for every sample that has it.
		/// </summary>
		private int ParseAndEncodeSnpLine(uint pos, ref CoverageRow[] CoverageRowArray, int chromOrderNo, ushort coverageTileNo)
		{
            ByteString allele1 = new ByteString(line, parts[COL_REF]);

            altAlleles = new ByteString(line, parts[COL_ALTS]).Split(commaSepa);
			if (altAlleles.Length > 255)
			{
                ReportWarning($"\nLine {bsr.LineNumber:N0}: Too many alt alleles (>255):{altAlleles.Length}");
                return 0;
            }
            if (allele1.ToString().Length > short.MaxValue)
            {
                ReportWarning($"\nLine {bsr.LineNumber:N0}: Ref allele is too long (>{short.MaxValue}):{allele1.ToString().Length}");
                return 0;
            }
            foreach (ByteString allele2 in altAlleles)
            {
	            if (allele2.ToString().Length > short.MaxValue)
	            {
		            ReportWarning($"\nLine {bsr.LineNumber:N0}: Alt allele is too long (>{short.MaxValue}):{allele2.ToString().Length}");
		            return 0;
	            }
            }

            FindFieldsInFormat(line, parts[COL_FORMAT], bsr.LineNumber, out gtFieldIndex, out dpFieldIndex, out psFieldIndex);

			aligns = null;

			if (allele1.Length == 1 && altAlleles.Length == 1 && altAlleles[0].Length == 1)
			{
				if (ToSaveToFiles)
				{
					headFile.Write(pos);
				}
				byte ab = SnpModelIndel.NucInd[allele1[0]];
				ab |= (byte)(SnpModelIndel.NucInd[altAlleles[0][0]] << 4);
				if (ToSaveToFiles)
				{
					headFile.Write(ab);
				}
			}
			else // old format
			{
				if (ToSaveToFiles)
				{
					headFile.Write(pos|BIT_ALLELES_AS_STRINGS);
					headFile.Write((byte)altAlleles.Length);
					headFile.Write(allele1.ToString());
				}
				if (allele1.Length > 1 || altAlleles.Any(a=>a.Length>1))
				{
					var cigars = FindCigars(new ByteString(line, parts[COL_INFO]), altAlleles.Length, bsr.LineNumber);
					aligns = AlignAlleles(allele1, cigars, altAlleles);
					if (ToSaveToFiles)
					{
						foreach (var align in aligns)
						{
							headFile.Write(align.ToString());
						}
					}
				}
				else if (ToSaveToFiles)
				{
					foreach (var allele in altAlleles)
					{
						headFile.Write(allele.ToString());
					}
				}
			}

			if (ToSaveToFiles)
			{
				fieldParts = new PosLen[Math.Max(psFieldIndex, dpFieldIndex) + 2];
				gtBuf = line.GetBuffer();

				return EncodeSnpLine(pos, ref CoverageRowArray, chromOrderNo, coverageTileNo);
			}
			return 0;
        }

		/// <summary>
		/// Names are written in number order, so a reader can rebuild the name-to-number maps from
		/// their positions. The coverage index is written only when coverage is kept and some tile
		/// had DP.
		/// </summary>
		private void WriteIndex()
		{
			var chromNams = AllChromOrderNos.OrderBy(c => c.Value).Select(c => c.Key).ToList();
			var sampleNams = AllSampleIndexes.OrderBy(c => c.Value).Select(c => c.Key).ToList();
			fileManager.WriteIndex(chromNams, sampleNams, AllSampleTileNos);
			if (!ignoreCoverage && AllCoverageTileNos.Any())
			{
				ReportProgress($"Saving index for {AllCoverageTileNos.Count} coverage tiles...");
				fileManager.WriteCoverageIndex(chromNams, AllCoverageTileNos);
			}
		}

		/// <summary>
		/// Translates the chosen names into numbers and stores them as the list of contigs and
		/// samples to load; UpdateSampleChromLists reads this list back. An unknown sample name
		/// makes the Dictionary lookup throw.
		/// </summary>
		public void WriteTempIndex(IList<string> chromNamesToBeLoad, IList<string> sampleNamesToBeLoad)
		{
			var chroms = new List<int>();
			var samples = new List<int>();
			foreach (var chrN in chromNamesToBeLoad)
			{
				chroms.Add(AllChromOrderNos[new ByteString(chrN)]);
			}

			foreach (var sampN in sampleNamesToBeLoad)
			{
				samples.Add(AllSampleIndexes[new ByteString(sampN)]);
			}
			fileManager.WriteTempIndex(chroms, samples);
		}

		/// <summary>
		/// Encodes each selected sample's GT subfield into one record appended to that sample's
		/// file, and collects DP when asked. A record is one header byte followed by the allele
		/// indices, packed two per byte as high then low nibble, or one per byte when any index
		/// exceeds 15. For example, '0/1' gives 0x22 then 0x01, and '1|1' without PS gives 0xA0
		/// then 0x11. Returns the number of non-missing records written.
		/// </summary>
		private int EncodeSnpLine(uint pos, ref CoverageRow[] coverageRows, bool parseCoverage, int chromOrderNo, ushort coverageTileNo)
		{
			int lineSnps = 0;
			foreach (var sampleNo in SampleIndexes.Values)
            {
				// sampleNo is an index over all samples (i.e current column)
				// it can be greater or equal to total number of columns (when only a subset of accessions were specified)
				// in that case, just skip those columns, they are outside the parts array

				if (NREQUIRED_COLS + sampleNo >= parts.Length || sampleNo >= AllSampleIndexes.Count || parts[NREQUIRED_COLS + sampleNo].Length == 0)
				{
					// this happens when there are fewer fields
					ReportProgress($"line contains fewer fields than expected, line:{bsr.LineNumber}");
					// The loop stops here, so no later sample on this line is processed.
					break;
				}
			    
                // Splits only within this sample's column; nFields shows whether the sample has a
                // DP subfield.
                int nFields = line.SplitToIndices(colonSepa, fieldParts, firstNFields: -1,
                    fromPos: parts[NREQUIRED_COLS + sampleNo].Pos, lineLen: parts[NREQUIRED_COLS + sampleNo].Length);

                PosLen gtpart = fieldParts[gtFieldIndex];
                ByteString field = new ByteString(line, gtpart);
                // A GT starting with '.', such as './.', is written as the single 0 byte.
                if (field.StartsWith('.')) // no data (missing value)
                {
					files[sampleNo].Write(NO_DATA);
				}
				else // we have SOME data
				{
					int from = gtpart.Pos;
					int to = from + gtpart.Length;

					bool noNonhomRef = true;
					byte delimiter = 0;
                    int prevAllele = -1;
                    bool allelesAreSameAsInHead = true;
                    int countNByte = 0;
                    byte[] alleles = new byte[4];
                    bool digitExpected = false;
                    int alleleNo = 0;

					// Each pass reads one allele: a first digit, then more digits up to '/' or
					// '|', then steps past the separator. alleleNo ends as the index of the last
					// allele read, so 0, 1 and 3 mean haploid, diploid and tetraploid.
					for (; alleleNo < 4 /* limit ploidy to 4, see size of the alleles array*/; alleleNo++)
					{
                        byte c = gtBuf[from];
                        // A '.' after a separator, as in '0/.', also makes the whole record
                        // missing.
                        if (c == NO_DATA_CHAR)
						{
                            digitExpected = true;
                            break;
						}

						byte curAllele = 255;
						if (c >= '0' && c <= '9')
						{
							curAllele = (byte)(c - '0');
						}
						else
						{
							throw new QualaraException($"Line {bsr.LineNumber:N0}: illegal symbol ('{(char) c}') in genotype '{field}'");
						}
						while (from < to - 1)	// further digits are optional
						{
						    ++from;
						    c = gtBuf[from];
						    if (c == '/' || c == '|')
						    {
						        // separator
						        delimiter |= c;
                                break;
						    }
                            if (c >= '0' && c <= '9')
                            {
                                // Multi-digit indices build up digit by digit; for example, '12'
                                // gives 12, which later forces the whole-byte form.
                                curAllele = (byte)(curAllele * 10 + (c - '0'));
                            }
                            else
                            {
                                throw new QualaraException($"Line {bsr.LineNumber:N0}: illegal symbol ('{(char)c}') in genotype '{field}'");
                            }
						}
                            alleles[alleleNo] = curAllele;
						// Check if all alleles are the same
						if (alleleNo == 0)
						{
							prevAllele = curAllele;
						}
						else if (curAllele != prevAllele)
						{
							allelesAreSameAsInHead = false;
						}
						if (curAllele == 0)
						{
							countNByte++;
						}
						else
						{
							noNonhomRef = false;
                        }
                        ++from;
						if (from >= to)
						{
							break;
						}
					}
					if (digitExpected) // no data, this happens when '.' was expected to be a digit
                    {
						files[sampleNo].Write(NO_DATA);
					}
					else
					{
                    // determine byte for nucleotide
					byte genotype;
					// For example, '0/0' gives IS_REF (3), '2/2' gives IS_HOMO (0), '0/2' gives
					// IS_HETERO_REF (2) and '1/2' gives IS_HETERO_DIF (1).
					if (!noNonhomRef)
					{
						genotype = allelesAreSameAsInHead ? IS_HOMO : ((countNByte > 0) ? IS_HETERO_REF : IS_HETERO_DIF);
					}
					else
					{
						genotype = IS_REF;
					}

					byte first = genotype;

					if (delimiter == '|') // phased
					{
						first |= BIT_PHASED;

						if (psFieldIndex >= 0)
						{
							// Note, that we take gt field index, even if file has PS comes before GT.
							ByteString ps = new ByteString(line, fieldParts[psFieldIndex]);
							// A PS of '.' leaves the phase-set bit out of this record and does not
							// change the stored phase set.
							if (!ps.StartsWith('.')) 
							{
								if (!ps.Equals(lastPhaseSets[sampleNo]))
								{
									// Each sample's phase sets are expected to rise in natural
									// order. A smaller value than the previous one is a warning or
									// a fatal error, depending on skipPSOverlaping; after a
									// warning it still starts a new set.
									if (lastPhaseSets[sampleNo] != null && ByteString.NATURAL_COMPARER.Compare(lastPhaseSets[sampleNo], ps) > 0)
									{
										if (skipPSOverlaping)
										{
											ReportWarning($"Line {bsr.LineNumber:N0}: Current phase set overlaps with a previous one.");
										}
										else
										{
											throw new QualaraException($"Line {bsr.LineNumber:N0}: Current phase set overlaps with a previous one.");
										}								
									}
									// Toggling keeps the phase-set information in one bit per
									// record. Starting from 0, PS values 100, 100, 250 give the
									// bits 4, 4, 0.
									phaseSetBit[sampleNo] ^= PHASE_SET_SWITCHER;
									lastPhaseSets[sampleNo] = ps;
								}
								first |= phaseSetBit[sampleNo];
							}

						}
					}

					// Only the first genotype encoded by the instance sets PloidNumber; later ones
					// leave it unchanged.
					if (PloidNumber == 0)
					{
						if (alleleNo == 1)
						{
							PloidNumber = 2;
						}
						else if (alleleNo == 3)
						{
							PloidNumber = 4;
						}
						else
						{
							PloidNumber = 1;
						}
					}

					if (alleleNo == 1)
					{ 
						first |= BIT_DIPLOID;
						// Indices up to 15 fit in a nibble. A genotype such as '3/17' needs the
						// whole-byte form: a header with 0x40, then 3 and 17.
						if (alleles[0] > 15 || alleles[1] > 15)
						{
							first |= BIT_WHOLEBYTE;
							files[sampleNo].Write(first);
							files[sampleNo].Write(alleles[0]);
							files[sampleNo].Write(alleles[1]);
						}
						else
						{
							files[sampleNo].Write(first);

							byte second = (byte)(alleles[1] | (alleles[0] << 4));
							files[sampleNo].Write(second);
						}
					}
					else if (alleleNo == 3)
					{ 
						first |= BIT_TETRAPLOID; // BIT_TETRAPLOID = BIT_DIPLOID | BIT_HAPLIOD
						if (alleles[0] > 15 || alleles[1] > 15 || alleles[2] > 15 || alleles[3] > 15)
						{
							first |= BIT_WHOLEBYTE;
							files[sampleNo].Write(first);
							for (int i = 0; i < 4; i++)
							{
								files[sampleNo].Write(alleles[i]);
							}
						}
						else
						{
							files[sampleNo].Write(first);
							byte second = (byte)(alleles[1] | (alleles[0] << 4));
							files[sampleNo].Write(second);
							second = (byte)(alleles[3] | (alleles[2] << 4));
							files[sampleNo].Write(second);
						}
					}
					else if (alleleNo == 0)
					{
						// A haploid index is written as one byte in both forms; when the
						// whole-byte bit is clear, readers take its low nibble as the index.
						first |= BIT_HAPLOID;
						if (alleles[0] > 15)
						{
							first |= 1 << 6;
							files[sampleNo].Write(first);
							files[sampleNo].Write(alleles[0]);
						}
						else
						{
							files[sampleNo].Write(first);
							files[sampleNo].Write(alleles[0]);
						}
					}
					else
					{
						// Rejects alleleNo 2 (three alleles) and alleleNo 4, reached when the loop
						// runs out at five or more alleles.
						string haploidOrDiploid = "number of alleles=" + (alleleNo + 1);
						throw new QualaraException($"Contig:{GetChromName(chromOrderNo)}. Position:{pos + 1}. Don't know how to handle {(alleleNo == 2 ? "triploids" : haploidOrDiploid)}");
					}

					lineSnps++;
					}
				}

				// Coverage is parsed even for a missing genotype, as long as the sample has a DP
				// subfield and this tile is wanted.
				if (parseCoverage && dpFieldIndex >= 0 && nFields > dpFieldIndex)
				{
					// DP
					byte logVal = VcfCompression.EncodeReadCount(VcfFormatParser.ConvertMultiDigitsToInt(new ByteString(line, fieldParts[dpFieldIndex]).GetBuffer(), 0));
					// DP is stored log-encoded by VcfCompression.EncodeReadCount, and the same
					// value feeds the per-tile sum and maximum.
					UpdateSumMaxCoveragesInTile(chromOrderNo, sampleNo, coverageTileNo, logVal);
					coverageRows[sampleNo] = new CoverageRow((int)pos, logVal);
                }
            }
			return lineSnps;
		}

		/// <summary>
		/// Same encoding as the overload above, except that DP is collected whenever the sample has
		/// it.
		/// </summary>
		private int EncodeSnpLine(uint pos, ref CoverageRow[] CoverageRowArray, int chromOrderNo, ushort coverageTileNo)
        {
			int lineSnps = 0;
			foreach (var sampleNo in SampleIndexes.Values)
            {
				// sampleNo is an index over all samples (i.e current column)
				// it can be greater or equal to total number of columns (when only a subset of accessions were specified)
				// in that case, just skip those columns, they are outside the parts array

				if (NREQUIRED_COLS + sampleNo >= parts.Length || sampleNo >= AllSampleIndexes.Count || parts[NREQUIRED_COLS + sampleNo].Length == 0)
				{
					// this happens when there are fewer fields
					ReportProgress($"line contains fewer fields than expected, line:{bsr.LineNumber}");
					break;
				}
			    
                int nFields = line.SplitToIndices(colonSepa, fieldParts, firstNFields: -1,
                    fromPos: parts[NREQUIRED_COLS + sampleNo].Pos, lineLen: parts[NREQUIRED_COLS + sampleNo].Length);

				PosLen gtpart = fieldParts[gtFieldIndex];
                ByteString field = new ByteString(line, gtpart);
                if (field.StartsWith('.')) // no data (missing value)
                {
					files[sampleNo].Write(NO_DATA);
				}
				else // we have SOME data
				{
					int from = gtpart.Pos;
					int to = from + gtpart.Length;

					bool noNonhomRef = true;
					byte delimiter = 0;
                    int prevAllele = -1;
                    bool allelesAreSameAsInHead = true;
                    int countNByte = 0;
                    byte[] alleles = new byte[4];
                    bool digitExpected = false;
                    int alleleNo = 0;

					for (; alleleNo < 4 /* limit ploidy to 4, see size of the alleles array*/; alleleNo++)
					{
                        byte c = gtBuf[from];
                        if (c == NO_DATA_CHAR)
						{
                            digitExpected = true;
                            break;
						}

						byte curAllele = 255;
						if (c >= '0' && c <= '9')
						{
							curAllele = (byte)(c - '0');
						}
						else
						{
							throw new QualaraException($"Line {bsr.LineNumber:N0}: illegal symbol ('{(char) c}') in genotype '{field}'");
						}
						while (from < to - 1)	// further digits are optional
						{
						    ++from;
						    c = gtBuf[from];
						    if (c == '/' || c == '|')
						    {
						        // separator
						        delimiter |= c;
                                break;
						    }
                            if (c >= '0' && c <= '9')
                            {
                                curAllele = (byte)(curAllele * 10 + (c - '0'));
                            }
                            else
                            {
                                throw new QualaraException($"Line {bsr.LineNumber:N0}: illegal symbol ('{(char)c}') in genotype '{field}'");
                            }
						}
                            alleles[alleleNo] = curAllele;
						// Check if all alleles are the same
						if (alleleNo == 0)
						{
							prevAllele = curAllele;
						}
						else if (curAllele != prevAllele)
						{
							allelesAreSameAsInHead = false;
						}
						if (curAllele == 0)
						{
							countNByte++;
						}
						else
						{
							noNonhomRef = false;
                        }
                        ++from;
						if (from >= to)
						{
							break;
						}
					}
					if (digitExpected) // no data, this happens when '.' was expected to be a digit
                    {
						files[sampleNo].Write(NO_DATA);
					}
					else
					{
                    // determine byte for nucleotide
					byte genotype;
					if (!noNonhomRef)
					{
						genotype = allelesAreSameAsInHead ? IS_HOMO : ((countNByte > 0) ? IS_HETERO_REF : IS_HETERO_DIF);
					}
					else
					{
						genotype = IS_REF;
					}

					byte first = genotype;

					if (delimiter == '|') // phased
					{
						first |= BIT_PHASED;
						if (psFieldIndex >= 0)
						{

							// Note, that we take gt field index, even if file has PS comes before GT.
							ByteString ps = new ByteString(line, fieldParts[psFieldIndex]);
							if (!ps.StartsWith('.'))
							{
								if (!ps.Equals(lastPhaseSets[sampleNo]))
								{
									if (lastPhaseSets[sampleNo] != null && ByteString.NATURAL_COMPARER.Compare(lastPhaseSets[sampleNo], ps) > 0)
									{
										if (skipPSOverlaping)
										{
											ReportWarning($"Line {bsr.LineNumber:N0}: Current phase set overlaps with a previous one.");
										}
										else
										{
											throw new QualaraException($"Line {bsr.LineNumber:N0}: Current phase set overlaps with a previous one.");
										}								
									}
									phaseSetBit[sampleNo] ^= PHASE_SET_SWITCHER;
									lastPhaseSets[sampleNo] = ps;
								}
								first |= phaseSetBit[sampleNo];

							}

						}
					}

					if (PloidNumber == 0)
					{
						if (alleleNo == 1)
						{
							PloidNumber = 2;
						}
						else if (alleleNo == 3)
						{
							PloidNumber = 4;
						}
						else
						{
							PloidNumber = 1;
						}
					}

					if (alleleNo == 1)
					{ 
						first |= BIT_DIPLOID;
						if (alleles[0] > 15 || alleles[1] > 15)
						{
							first |= BIT_WHOLEBYTE;
							files[sampleNo].Write(first);
							files[sampleNo].Write(alleles[0]);
							files[sampleNo].Write(alleles[1]);
						}
						else
						{
							files[sampleNo].Write(first);

							byte second = (byte)(alleles[1] | (alleles[0] << 4));
							files[sampleNo].Write(second);
						}
					}
					else if (alleleNo == 3)
					{ 
						first |= BIT_TETRAPLOID; // BIT_TETRAPLOID = BIT_DIPLOID | BIT_HAPLIOD
						if (alleles[0] > 15 || alleles[1] > 15 || alleles[2] > 15 || alleles[3] > 15)
						{
							first |= BIT_WHOLEBYTE;
							files[sampleNo].Write(first);
							for (int i = 0; i < 4; i++)
							{
								files[sampleNo].Write(alleles[i]);
							}
						}
						else
						{
							files[sampleNo].Write(first);
							byte second = (byte)(alleles[1] | (alleles[0] << 4));
							files[sampleNo].Write(second);
							second = (byte)(alleles[3] | (alleles[2] << 4));
							files[sampleNo].Write(second);
						}
					}
					else if (alleleNo == 0)
					{
						first |= BIT_HAPLOID;
						if (alleles[0] > 15)
						{
							first |= 1 << 6;
							files[sampleNo].Write(first);
							files[sampleNo].Write(alleles[0]);
						}
						else
						{
							files[sampleNo].Write(first);
							files[sampleNo].Write(alleles[0]);
						}
					}
					else
					{
						string haploidOrDiploid = "number of alleles=" + (alleleNo + 1);
						throw new QualaraException($"Contig:{GetChromName(chromOrderNo)}. Position:{pos + 1}. Don't know how to handle {(alleleNo == 2 ? "triploids" : haploidOrDiploid)}");
					}
					lineSnps++;
					}
                }
				if (dpFieldIndex >= 0 && nFields > dpFieldIndex)
				{
					// DP
					byte logVal = VcfCompression.EncodeReadCount(VcfFormatParser.ConvertMultiDigitsToInt(new ByteString(line, fieldParts[dpFieldIndex]).GetBuffer(), 0));
					UpdateSumMaxCoveragesInTile(chromOrderNo, sampleNo, coverageTileNo, logVal);
					CoverageRowArray[sampleNo] = new CoverageRow((int)pos, logVal);
                }
            }
			return lineSnps;
		}

		/// <summary>
		/// Adds cov to the running sum and raises the maximum for this contig, sample and coverage
		/// tile, creating any missing level. For example, values 5 then 3 give (8, 5).
		/// </summary>
		private void UpdateSumMaxCoveragesInTile(int chromOrderNo, int sampleNo, ushort tileNo, int cov)
		{
			if (sumMaxCoveragesInTile.ContainsKey(chromOrderNo))
			{
				if (sumMaxCoveragesInTile[chromOrderNo].ContainsKey(sampleNo))
				{
					Tuple<int, int> sumMax;
					if (sumMaxCoveragesInTile[chromOrderNo][sampleNo].TryGetValue(tileNo, out sumMax))
					{
						var sum = sumMax.Item1;
						var max = sumMax.Item2;
						sumMaxCoveragesInTile[chromOrderNo][sampleNo][tileNo] = Tuple.Create(sum + cov, max < cov ? cov : max);
					}
					else
					{
						sumMaxCoveragesInTile[chromOrderNo][sampleNo].Add(tileNo, Tuple.Create(cov, cov));
					}
				}
				else
				{
					sumMaxCoveragesInTile[chromOrderNo].Add(sampleNo, new Dictionary<ushort, Tuple<int, int>>(){{tileNo, Tuple.Create(cov, cov)}});
				}
			}
			else
			{
				sumMaxCoveragesInTile.Add(chromOrderNo, new Dictionary<int, Dictionary<ushort, Tuple<int, int>>>(){{sampleNo, new Dictionary<ushort, Tuple<int, int>>(){{tileNo, Tuple.Create(cov, cov)}}}});
			}
		}

		/// <summary>
		/// Reads up to and including the #CHROM header and gives each sample column after the nine
		/// fixed ones its 0-based index, so the tenth column is sample 0. An empty name ends the
		/// list and a repeated name throws. Without a #CHROM line the reader ends at the end of
		/// input and AllSampleIndexes is left unchanged.
		/// </summary>
		private void FindAndParseChromLine()
		{
			HashSet<ByteString> chroms = new HashSet<ByteString>();
			while (bsr.ReadLine() != null)
			{
				line = bsr.Line;
				if (line.StartsWith("#CHROM"))
				{
                    var toks = line.Split(TAB_SEPARATOR);
                    for (int i = NREQUIRED_COLS; i < toks.Length; ++i)
                    {
                        var tok = toks[i];
                        if (tok.Length == 0)
                        {
                            break;
                        }
                        if (chroms.Contains(tok))
                        {
                            throw new QualaraException($"Found duplicate Sample: {tok}. Check the line that starts with #CHROM");
						}
                        chroms.Add(tok);
                        AllSampleIndexes[tok] = i-NREQUIRED_COLS;
					}
					return;
				}
			}
		}

		/// <summary>
		/// Rereads one tile for each selected sample to fill the three count tables, writes a
		/// sampled block when the tile is large enough, compresses the sample file, and finally
		/// deletes the uncompressed head file.
		/// </summary>
		private void DecodeForTestAndCompressTiles(int chromNo, uint tileN)
		{
			int countSimple = 0;
			int countIndel = 0;
			TileHead head = ReadTileHead(chromNo, tileN);
			snpsInTile[chromNo][tileN] = new Dictionary<int, int>();
			foreach (int smplNo in SampleIndexes.Values)
			{
				IList<SnpModelIndel> snps = ReadTileSample(chromNo, smplNo, tileN, head);
				snpsInTile[chromNo][tileN][smplNo] = snps.Count;
				snpsInTileBySample[chromNo][smplNo][tileN] = snps.Count;
				snpsInSample[smplNo] += snps.Count;
				// Null for tiles with fewer than 20,000 variants, so small tiles get no sampled
				// block.
				var sampledPositions = GetSampledTilePositions(snps);
				if (sampledPositions != null && sampledPositions.Any())
				{
					string sampledFile = fileManager.GetTileFileName(chromNo, smplNo, tileN, TileBlockType.Sampled);
					byte[] sampledBytes = GetSampledTile(chromNo, smplNo, tileN, head, sampledPositions);
					CompressBlockToFile(sampledFile, sampledBytes); 
				}
				// Compressed only after the sampled block is cut, because GetSampledTile reads the
				// uncompressed file.
				TileFileManager.CompressFile(fileManager.GetTileFileName(chromNo, smplNo, tileN), true);

				// ReadTileSample resets these static counters for each sample, so they are added
				// up straight after each call.
				countSimple += StatSimple;
				countIndel += StatIndels;
			}
			
			if (File.Exists(fileManager.GetHeadFileName(chromNo, tileN)))
            {
			    File.Delete(fileManager.GetHeadFileName(chromNo, tileN)); // Delete the head file at this point. We don't need it anymore.
			}
			ReportProgress($" --Contig:{GetChromName(chromNo):N0} Tile:{tileN:N0}: Simple SNPs:{countSimple:N0}; Indels:{countIndel:N0} ");
		}

		/// <summary>
		/// IFileSource counterpart of DecodeForTestAndCompressTiles. It checks cancellation,
		/// compresses the head file after reading it, and handles every sample rather than only the
		/// selected ones.
		/// </summary>
		private void CompressTiles(int chromNo, uint tileN)
		{
			if (status.IsCancelled())
			{
				status.Progress = ParseProgress.SignalCancelled();
				throw new OperationCanceledException();
			}
			TileHead head = ReadTileHead(chromNo, tileN);
			// The head is compressed only after ReadTileHead has read it raw.
			TileFileManager.CompressFile(fileManager.GetHeadFileName(chromNo, tileN), true);
			foreach (int smplNo in AllSampleIndexes.Values)
			{
				IList<SnpModelIndel> snps = ReadTileSample(chromNo, smplNo, tileN, head);
				snpsInTileBySample[chromNo][smplNo][tileN] = snps.Count;
				snpsInSample[smplNo] += snps.Count;
				var sampledPositions = GetSampledTilePositions(snps);
				if (sampledPositions != null && sampledPositions.Any())
				{
					CompressBlockToFile(fileManager.GetTileFileName(chromNo, smplNo, tileN, TileBlockType.Sampled), GetSampledTile(chromNo, smplNo, tileN, head, sampledPositions));
				}
				TileFileManager.CompressFile(fileManager.GetTileFileName(chromNo, smplNo, tileN), true);
			}
		}

		/// <summary>
		/// Sampled-block threshold: GetSampledTilePositions needs at least twice this many variants
		/// in a tile (count / 10,000 above 1), while ReadSnpBlockToMemory needs at least this many.
		/// </summary>
		public const int SAMPLED_BLOCK_REASONABLE_SNP_COUNT = 10000;
		public const int SAMPLED_BLOCK_MILESTONE = 1000;// Make sure SAMPLED_BLOCK_MILESTONE<SAMPLED_BLOCK_REASONABLE_SNP_COUNT!

		/// <summary>
		/// Returns the position of the first variant in each 1,000-nucleotide block, or null when
		/// the tile has fewer than 20,000 variants. Positions must arrive in ascending order, as
		/// they do from ReadTileSample.
		/// </summary>
		private static int[] GetSampledTilePositions(IList<SnpModelIndel> tileSnps)
		{
			if (tileSnps.Count() / SAMPLED_BLOCK_REASONABLE_SNP_COUNT <= 1)
			{
				return null;
			}
			var lro = new List<int>();
			int lastRound = -1;
			foreach (SnpModelIndel pc in tileSnps)
			{
				int round = pc.Pos / SAMPLED_BLOCK_MILESTONE;
				if (round != lastRound)
				{
					lastRound = round;
					lro.Add(pc.Pos);
				}
			}
			return lro.ToArray();
		}

		private void CompressBlockToFile(string sampleFilename, byte[] rawBytes)
		{
			TileFileManager.CompressBlockToFile(sampleFilename, rawBytes);
        }

        /// <summary>
        /// Aligns each alternate to REF. It uses that alternate's CIGAR when one was found, and the
        /// Aligner when cigars is null or the entry is null.
        /// </summary>
        private ByteString[] AlignAlleles(ByteString @ref, [CanBeNull] ByteString[] cigars, ByteString[] alts)
        {
            ByteString[] aligns = new ByteString[alts.Length];
            for (int i = 0; i < aligns.Length; ++i)
            {
                aligns[i] = Align(@ref, cigars == null ? null : cigars[i], alts[i]);
            }
            return aligns;
        }

        private ByteString Align(ByteString @ref, [CanBeNull] ByteString cigar, ByteString allele)
        {
            if (null == cigar)
            {
                var aligner = new Aligner();
                aligner.Align(@ref.ToString(), allele.ToString());
                string topAlign = aligner.TopAlign.ToUpper();
                string botAlign = aligner.BottomAlign.ToUpper();
                // Three bytes per column is the most one column can produce: '[', a base and ']'.
                byte[] aligned = new byte[aligner.TopAlign.Length * 3];
                int jj = 0;
                for (int index = 0; index < aligner.TopAlign.Length; index++)
                {
                    // Columns are compared after upper-casing. A run of '-' in the top row becomes
                    // one bracketed insertion of the bottom row's bases, a '-' in the bottom row
                    // becomes a deletion mark, and any mismatch keeps the bottom base.
                    if (topAlign[index] == botAlign[index])
                        aligned[jj++] = (byte)botAlign[index];
                    else if (topAlign[index] == DELETION_SYMBOL)
                    {
                        aligned[jj++] = (byte)INSERTION_START_SYMBOL;
                        aligned[jj++] = (byte)botAlign[index];
                        // index moves over the run and then steps back once, because the for
                        // loop's own increment moves past the run's last column.
                        ++index;
                        while (index < topAlign.Length && topAlign[index] == DELETION_SYMBOL)
                            aligned[jj++] = (byte)botAlign[index++];
                        --index;
                        aligned[jj++] = (byte)INSERTION_END_SYMBOL;
                    }
                    else if (botAlign[index] == DELETION_SYMBOL)
                    {
                        aligned[jj++] = (byte)DELETION_SYMBOL;
                    }
                    else
                    {
                        aligned[jj++] = (byte)botAlign[index];
                    }
                }

                return new ByteString(aligned, new PosLen() { Pos = 0, Length = jj });
            }
            else
            {
                int ai = 0;
                int bi = 0;
                // Sized to twice the longer of REF and ALT. A write outside it throws and lands in
                // the catch below, which falls back to the Aligner.
                byte[] buf = new byte[Math.Max(@ref.Length, allele.Length)*2];
                int jj = 0;
                // An alternate equal to REF is returned as REF with a warning.
                if (object.Equals(allele, @ref))
                {
                    ReportWarning("allele is the same as reference!");
                    return @ref;
                }
                try {
                    int x = 0;
                    for (int i = 0; i < cigar.Length; ++i)
                    {
                        if ((cigar[i] >= '0') && (cigar[i] <= '9'))
                        {
                            x = x * 10 + (cigar[i] - '0');
                            continue;
                        }
                        if (cigar[i] == 'M')
                        {
                            for (int j = 0; j < x; ++j)
                            {
                                buf[jj++] = @ref[ai++];
                            }
                            bi += x;
                        }
                        else if (cigar[i] == 'X')
                        {
                            for (int j = 0; j < x; ++j)
                            {
                                buf[jj++] = allele[bi++];
                            }
                            ai += x;
                        }
                        else if (cigar[i] == 'D')
                        {
                            for (int j = 0; j < x; ++j)
                            {
                                buf[jj++] = (byte)DELETION_SYMBOL;
                            }
                            ai += x;
                        }
                        else if (cigar[i] == 'I')
                        {
                            buf[jj++] = (byte)INSERTION_START_SYMBOL;
                            for (int j = 0; j < x; ++j)
                            {
                                buf[jj++] = allele[bi++];
                            }
                            buf[jj++] = (byte)INSERTION_END_SYMBOL;
                        }
                        x = 0;
                    }
                    return new ByteString(buf, new PosLen() { Pos = 0, Length = jj });
                } catch (Exception)
                {
                    return Align(@ref, null, allele);
                }
            }
        }

        /// <summary>
        /// Reads the comma-separated values after 'CIGAR=' in INFO, one per alternate. A value is
        /// taken only when a ',' or ';' follows it, and reading stops at ';'. Slots left unfilled
        /// stay null; values beyond the alternate count only produce a progress message. Returns
        /// null when INFO has no CIGAR key.
        /// </summary>
        private ByteString[] FindCigars(ByteString info, int nalleles, int lineNo)
        {
            var BEGIN = info.IndexOf(CIGAR);
            if (BEGIN >= 0)
            {
                var cigars = new ByteString[nalleles];
                int nCigar = 0;
                BEGIN += CIGAR.Length;
                var infoBuf = info.GetBuffer();
                for (int i = BEGIN; i < info.Length; ++i)
                {

                    if ((infoBuf[i] == ',') || (infoBuf[i] == ';'))
                    {
                        if (nCigar < nalleles)
                        {
                            cigars[nCigar++] = new ByteString(info, new PosLen() { Pos = BEGIN, Length = i - BEGIN });
                            if (infoBuf[i] == ';')
                            {
                                break;
                            }
                            BEGIN = i + 1;
                        }
                        else
							ReportProgress($"Number of CIGARs is larger than number of alleles. LineNo:{lineNo}");
                    }
                }
                return cigars;
            }
            return null;
        }

		/// <summary>
		/// Finds the subfield indexes of GT, DP and PS in FORMAT. GT must be the first key, or a
		/// VcfParseException is thrown. After it, colons are counted to number the later keys; a
		/// matched DP or PS takes the current number and consumes its own colon. 'GT:AD:DP:PS'
		/// gives GT 0, DP 2 and PS 3. A FORMAT of fewer than two characters returns all three as -1
		/// without throwing.
		/// </summary>
		private static void FindFieldsInFormat(ByteString line, PosLen part, long lineNumber, out int gtFieldIndex, out int dpFieldIndex, out int psFieldIndex)
        {
			gtFieldIndex = -1;
			dpFieldIndex = -1;
			psFieldIndex = -1;
			var lbuf = line.GetBuffer();
			int lbeg = part.Pos;
			int lend = part.Pos + part.Length;
			if (lbeg + 1 < lend)
			{
				int nfields = 0;
				if (lbuf[lbeg] == GT_SEQUENCE[0] && lbuf[lbeg + 1] == GT_SEQUENCE[1])
				{
					if (lbeg + 2 >= lend || lbuf[lbeg + 2] == ':')
					{
						gtFieldIndex = nfields++;
						lbeg += 3;
					}
				}
				if (gtFieldIndex == -1)
				{
					throw new VcfParseException(VcfWarningCode.Error, $"No GT field is found in the format of line {lineNumber}");
				}
				while(lbeg < lend)
	            {
					if (lbuf[lbeg] == COLON_SEPARATOR)
					{
						nfields++;
					}
					else if (lbuf[lbeg] == DP_SEQUENCE[0] && lbuf[lbeg + 1] == DP_SEQUENCE[1])
					{
						if (lbeg + 2 >= lend || lbuf[lbeg + 2] == ':')
						{
							dpFieldIndex = nfields++;
							lbeg += 2;
						}
					}
					else if (lbuf[lbeg] == PS_SEQUENCE[0] && lbuf[lbeg + 1] == PS_SEQUENCE[1])
					{
						if (lbeg + 2 >= lend || lbuf[lbeg + 2] == ':')
						{
							psFieldIndex = nfields++;
							lbeg += 2;
						}
					}
					lbeg++;
				}
			}
		}

		// chromNo and sampNo are from 0 to ChromOrderNos.Count/SampleIndexesCount
		public byte[] ReadTileBlockToMemory(ByteString chromName, ByteString sampleName, uint tileN, bool decompress, TileBlockType tileBlockType = TileBlockType.Snp)
		{
			// Looks the numbers up by name; an unknown sample name makes the indexer throw.
			return ReadTileBlockToMemory(GetChromOrderNo(chromName), SampleIndexes[sampleName], tileN, decompress, tileBlockType);
		}

		/// <summary>
		/// Ploidy of the first non-missing record in the decompressed tile, or 0 when every record
		/// is missing.
		/// </summary>
		public byte GetPloidNumberFromSnpTileBlock(ByteString chromName, ByteString sampleName, uint tileN)
		{
            return VcfTilerCodec.GetTilePloidNumber(TileFileManager.DecompressBytes(ReadTileBlockToMemory(chromName, sampleName, tileN, false, TileBlockType.Snp)));            
        }

        /// <summary>
        /// Converts one stored tile to the VcfTileCodecNew format. It decompresses the tile,
        /// rebuilds it with headV0 and PloidNumber, records its statistics and re-encodes it with
        /// Gzip. For tiles of at least 10,000 variants it also encodes the entries at
        /// newHeadSampledIndices as a sampled tile. Returns null when the conversion gives null.
        /// </summary>
        public SnpTileBlock ReadSnpBlockToMemory(ByteString chromName, ByteString sampleName, uint tileN, TileHead headV0, VcfTileCodecNew.VcfTileHead newHead, int[] newHeadSampledIndices)
		{
			byte[] sampledTile = null;
			byte[] snpTileRaw = ReadTileBlockToMemory(chromName, sampleName, tileN, false, TileBlockType.Snp);
			byte[] decompressed = TileFileManager.DecompressBytes(snpTileRaw);
			var newFormatV0Copy = VcfTileCodecNew.VcfTile.CreateFromV0Tile((byte)PloidNumber, headV0, decompressed);
			if (newFormatV0Copy == null) // old version vcf file!
				return null;

			var ts = VcfTileCodecNew.GetTileStatistics(newHead, newFormatV0Copy, false);
			// The shared statistics dictionary is written only while holding statisticsSync.
			lock (statisticsSync)
			{
				ChromSampleStatisctics[chromName][sampleName][tileN] = ts;
			}
			
            snpTileRaw = newFormatV0Copy.EncodeToBytes(VcfTileCodecNew.VcfTile.CompressionType.Gzip);
			int snpCount = newFormatV0Copy.SnpNumber;

			if (snpCount >= SAMPLED_BLOCK_REASONABLE_SNP_COUNT)
			{
				var entriesList = newFormatV0Copy.GetEntries(newHeadSampledIndices).ToList();
                if (entriesList.Count > 0)
                {
                    sampledTile = new VcfTileCodecNew.VcfTile((byte)PloidNumber, entriesList).EncodeToBytes(VcfTileCodecNew.VcfTile.CompressionType.Gzip);
                }
			}
			
			return new SnpTileBlock
			{
				SnpTile = snpTileRaw,
				SampledTile = sampledTile,
				SnpCount = snpCount,
				V0Format = false
			};
		}

		/// <summary>
		/// Reads the raw coverage file and adds the sum and maximum of its log-encoded values.
		/// </summary>
		public CoverageTileBlock ReadCoverageBlockToMemory(ByteString chromName, ByteString sampleName, uint tileN)
		{
			byte[] coverageTile = ReadTileBlockToMemory(GetChromOrderNo(chromName), SampleIndexes[sampleName], tileN, false, TileBlockType.Coverage);
			int maxCoverage;
			var sumCoverage = CountCoverageInTile(coverageTile, out maxCoverage);
			return new CoverageTileBlock
			{
				CoverageTile = coverageTile,
				SumCoverage = sumCoverage,
				MaxCoverage = maxCoverage
			};
		}

		// n is the order number of the Chromosome and the Sample
		public byte[] ReadTileBlockToMemory(int chromOrderNo, int smplNo, uint tileN, bool decompress, TileBlockType tileBlockType = TileBlockType.Snp)
		{
			// A missing sampled file gives null, since only large tiles have one; a missing SNP or
			// coverage file throws.
			return ReadBlockToMemory(fileManager.GetTileFileName(chromOrderNo, smplNo, tileN, tileBlockType), decompress, tileBlockType != TileBlockType.Sampled);
		}

		public byte[] ReadHeadBlockToMemory(int chromOrderNo, uint tileN, bool decompress)
		{
			return ReadBlockToMemory(fileManager.GetHeadFileName(chromOrderNo, tileN), decompress);
		}

		/// <summary>
		/// Decompresses only when both decompress and UseCompression are true, so files come back
		/// raw while EncodeAndPack runs.
		/// </summary>
		private byte[] ReadBlockToMemory(string fileName, bool decompress = true, bool throwException = true)
        {
            if (!File.Exists(fileName))
            {
				if (throwException)
				{
					throw new QualaraException($"Cannot read block. The file {fileName} does not exist.");					
				}
				return null;
            }
            byte[] rawBytes = File.ReadAllBytes(fileName);
            return decompress && fileManager.UseCompression ? TileFileManager.DecompressBytes(rawBytes) : rawBytes;
        }

        /// <summary>
        /// Counts the non-missing records in an uncompressed genotype file by skipping each
        /// record's bytes. A 0 record is one byte. After the header, whole-byte records take 4, 2
        /// or 1 bytes for tetraploid, diploid and haploid; packed records take 2 or 1.
        /// </summary>
        private int CountSnpsInTile(byte[] rawBytes)
        {
            int count = 0;
		    int i = 0;
            while (i < rawBytes.Length)
            {
                byte first = rawBytes[i++];
                if (first == 0)
                {
                continue;
                }
                if ((first & BIT_WHOLEBYTE) == BIT_WHOLEBYTE)
                {
                if ((first & (BIT_DIPLOID | BIT_HAPLOID)) == BIT_TETRAPLOID)
                {
                    i += 4;
                }
                else if ((first & BIT_DIPLOID) == BIT_DIPLOID)
                {
                    i += 2;
                }
                else
                    ++i;
                }
                else
                {
                    if ((first & (BIT_DIPLOID | BIT_HAPLOID)) == BIT_TETRAPLOID)
                        i++;
                    ++i;
                }
		        ++count;
            }
		    return count;
        }

		/// <summary>
		/// Each block in a coverage file is an int nucleotide position, an int length and that many
		/// bytes. Returns, for each block with a non-zero sum, its coverage tile number (position /
		/// 64,000), raw bytes, sum and maximum. A missing file gives an empty list.
		/// </summary>
		public IList<Tuple<uint, byte[], int, int>> ReadCoverageTile(ByteString chromName, ByteString sampleName, uint tileN)
		{
			var coverageRows = new List<Tuple<uint, byte[], int, int>>();
			byte[] rawTileBytes = fileManager.ReadCoverageTileIfExist(GetChromOrderNo(chromName), SampleIndexes[sampleName], (int)tileN);
			if (rawTileBytes == null)
			{
				return coverageRows;
			}
			using (BinaryReader reader = new BinaryReader(new MemoryStream(rawTileBytes), Encoding.Default, false))
			{
				while (reader.BaseStream.Position < reader.BaseStream.Length)
				{
					uint tileNo = (uint) reader.ReadInt32()/TILE_COVERAGE_SIZE;
					int blockBytesLen = reader.ReadInt32();
					byte[] rawCoverageBytes = reader.ReadBytes(blockBytesLen);
					int maxCoverage;
					var sumCoverage = CountCoverageInTile(rawCoverageBytes, out maxCoverage);
					if (sumCoverage != 0)
					{
						coverageRows.Add(Tuple.Create(tileNo, rawCoverageBytes, sumCoverage, maxCoverage));
					}
				}
			}
			return coverageRows;
		}

		/// <summary>
		/// Yields raw coverage blocks whose start position lies in [startNuc, endNuc], reading the
		/// coverage file of every SNP tile the range touches; for example, 6,000,000 to 7,000,000
		/// reads tiles 0 and 1. It stops completely at the first block past endNuc, relying on
		/// ascending order.
		/// </summary>
		public IEnumerable<byte[]> ReadCoverageTile(int chromN, int sampleN, int startNuc, int endNuc)
		{
			int tileNStart = startNuc / TILE_SNP_SIZE;
			int tileNEnd = endNuc / TILE_SNP_SIZE;
			for (int tileN = tileNStart; tileN <= tileNEnd; tileN++)
			{
				byte[] rawTileBytes = fileManager.ReadCoverageTileIfExist(chromN, sampleN, tileN);
				if (rawTileBytes != null)
				{	
					using (BinaryReader reader = new BinaryReader(new MemoryStream(rawTileBytes), Encoding.Default, false))
					{
						while (reader.BaseStream.Position != reader.BaseStream.Length)
						{
							var nucNo = reader.ReadInt32();
							var blockBytesLen = reader.ReadInt32();
							var rawCoverageBytes = reader.ReadBytes(blockBytesLen);
							if (startNuc > nucNo)
							{
								continue;
							}
							if (nucNo > endNuc)
							{
								yield break;
							}
							yield return rawCoverageBytes;
						}
					}
				}
			}
		}

		/// <summary>
		/// Decodes the block and returns the sum of its log coverage values, with their maximum in
		/// maxCoverage; an empty block gives 0 and 0.
		/// </summary>
		private int CountCoverageInTile(byte[] rawBytes, out int maxCoverage)
		{
			var covList = TileFileManager.DecodeCoverage(rawBytes).ToList();
			if (covList.Count == 0)
			{
				maxCoverage = 0;
				return 0;
			}
			maxCoverage = covList.Max(cov => cov.CovLog);
			return covList.Sum(cov => cov.CovLog);
		}

		/// <summary>
		/// Decodes one sample's genotype file against the tile head. The file holds one record per
		/// head position, in the same order, so the two are walked together, and a 0 record is
		/// skipped after its single byte. Each non-missing record becomes a SnpModelIndel:
		/// nucleotides are stored directly when all alleles are single bases; otherwise indices are
		/// renumbered and the indel flag is set. An allele index past the alternates is rethrown
		/// after a note, and any failure prints the contig and 1-based position in red.
		/// </summary>
		private IList<SnpModelIndel> ReadTileSample(int chromOrderNo, int smplNo, uint tileN, TileHead head)
		{
			StatIndels = 0;
			StatSimple = 0;
		    List<SnpModelIndel> snps = new List<SnpModelIndel>(head.Positions.Count);
			string fileName = fileManager.GetTileFileName(chromOrderNo, smplNo, tileN, TileBlockType.Snp);
		    bool success = false;
            int lastPos = -1;
            try
		    {
		        using (FileStream fs = File.OpenRead(fileName))
		        {
		            using (BinaryReader reader = new BinaryReader(fs))
		            {
		                byte[] buf = new byte[fs.Length];
		                reader.Read(buf, 0, buf.Length);
		                // The file is still raw while EncodeAndPack runs with compression off.
		                byte[] decompressed = fileManager.UseCompression ? TileFileManager.DecompressBytes(buf) : buf;
		                int ic = 0;
		                foreach (VcfPosAlleles h in head.Positions)
		                {
		                    lastPos = h.Pos;
		                    byte first = decompressed[ic++];
		                    if (first == 0)
		                    {
		                        continue;
		                    }

		                    byte lefta;
		                    byte righta;
		                    byte lefta2;
		                    byte righta2;

		                    // Whole-byte records hold one, two or four allele bytes, depending
		                    // on the ploidy bits.
		                    if ((first & BIT_WHOLEBYTE) == BIT_WHOLEBYTE)
		                    {
		                        if ((first & (BIT_DIPLOID | BIT_HAPLOID)) == BIT_TETRAPLOID)
		                        {
		                            lefta = decompressed[ic++];
		                            righta = decompressed[ic++];
		                            lefta2 = decompressed[ic++];
		                            righta2 = decompressed[ic++];
		                        }
		                        else if ((first & (BIT_DIPLOID | BIT_HAPLOID)) == BIT_DIPLOID)
		                        {
		                            lefta = decompressed[ic++];
		                            righta = decompressed[ic++];
		                            lefta2 = 0;
		                            righta2 = 0;
		                        }
		                        else // haploid
		                        {
		                            lefta = 0;
		                            righta = decompressed[ic++];
		                            lefta2 = 0;
		                            righta2 = 0;
		                        }
		                    }
		                    else
		                    {
		                        byte second = decompressed[ic++];
		                        righta = (byte)(second & 15);				// 0x0F = 15
		                        lefta = (byte)((byte)(second >> 4) & 15);   // 0x0F = 15
		                        if ((first & (BIT_DIPLOID | BIT_HAPLOID)) == BIT_TETRAPLOID)
		                        {
		                            byte third = decompressed[ic++];
		                            righta2 = (byte)(third & 15);
		                            lefta2 = (byte)((byte)(third >> 4) & 15);
		                        }
		                        else // diploid
		                        {
		                            lefta2 = 0;
		                            righta2 = 0;
		                        }
		                    }

		                    // Index 0 is REF and index k is the k-th alternate. For packed SNV
		                    // entries Ref and Alleles hold nucleotide indexes; for string entries
		                    // they hold the bases.
		                    ByteString leftAll = lefta == 0 ? h.Ref : h.Alleles[lefta - 1];
		                    ByteString rightAll = righta == 0 ? h.Ref : h.Alleles[righta - 1];

		                    // 0x30 = 48 = ploidy tetraploid 
		                    // 0x20 = 32 = ploidy diploid
		                    // 0x10 = 16 = ploidy haploid
		                    if ((first & (BIT_DIPLOID | BIT_HAPLOID)) == BIT_TETRAPLOID)
		                    {
		                        ByteString leftAll2 = lefta2 == 0 ? h.Ref : h.Alleles[lefta2 - 1];
		                        ByteString rightAll2 = righta2 == 0 ? h.Ref : h.Alleles[righta2 - 1];
		                        if (leftAll.Length == 1 && rightAll.Length == 1 && leftAll2.Length == 1 && rightAll2.Length == 1)
		                        {			// all are SNV
		                            // The record's phase-set toggle bit becomes the phase
		                            // argument, so consecutive phase sets decode as alternating
		                            // PhaseA and PhaseB.
		                            SnpModelIndel snp = new SnpModelIndel(h.Pos, h.Ref[0], h.Ref[0], leftAll[0], rightAll[0], leftAll2[0], rightAll2[0], (byte)(first & 3), ((first & BIT_PHASED) > 0), ((first & BIT_PHASED_SET) > 0));
		                            snps.Add(snp);
		                            ++StatSimple;
		                        }
		                        else // some alleles are not single nucleotides
		                        {
		                            // Gives the distinct non-zero indices the numbers 0, 1, ... in
		                            // the set's enumeration order and gives REF (0) the next
		                            // number. For lefta 0 and righta 2, alternate 2 becomes 0 and
		                            // REF becomes 1, so the record holds REF index 1 with alleles
		                            // 1 and 0.
		                            HashSet<byte> index = new HashSet<byte>();
		                            index.Add(0);
		                            index.Add(lefta);
		                            index.Add(righta);
		                            index.Add(lefta2);
		                            index.Add(righta2);
		                            byte[] nind = new byte[256];
		                            byte ib = 0;
		                            foreach (byte val in index)
		                            {
		                                if (val != 0)
		                                {
		                                    nind[val] = ib++;
		                                }
		                            }
		                            nind[0] = ib;
		                            // (first & 3 | 64) keeps the dosage and sets the indel flag,
		                            // because & binds more tightly than |.
		                            SnpModelIndel snp = new SnpModelIndel(h.Pos, nind[0], h.Ref[0], nind[lefta], nind[righta], nind[lefta2], nind[righta2], (byte)(first & 3 | 64), ((first & BIT_PHASED) > 0), ((first & BIT_PHASED_SET) > 0));
		                            snps.Add(snp);
		                            ++StatIndels;
		                        }
		                    }
		                    else if ((first & (BIT_DIPLOID | BIT_HAPLOID)) == BIT_DIPLOID) // diploid
		                    {
		                        if (leftAll.Length == 1 && rightAll.Length == 1)
		                        {
		                            SnpModelIndel snp = new SnpModelIndel(h.Pos, h.Ref[0], h.Ref[0], leftAll[0], rightAll[0], (byte)(first & 3), ((first & BIT_PHASED) > 0), ((first & BIT_PHASED_SET) > 0));
		                            snps.Add(snp);
		                            ++StatSimple;
		                        }
		                        else
		                        {
		                            HashSet<byte> index = new HashSet<byte>();
									index.Add(0);
									index.Add(lefta);
									index.Add(righta);
		                            byte[] nind = new byte[256];
		                            byte ib = 0;
		                            foreach (byte val in index)
		                            {
		                                if (val != 0)
		                                {
									        nind[val] = ib++;
		                                }
		                            }
		                            nind[0] = ib;
		                            SnpModelIndel snp = new SnpModelIndel(h.Pos, nind[0], SnpModelIndel.NucInd[h.Ref[0]], nind[lefta], nind[righta], (byte)(first & 3 | 64), ((first & BIT_PHASED) > 0), ((first & BIT_PHASED_SET) > 0));
		                            snps.Add(snp);
		                            ++StatIndels;
		                        }
		                    }
		                    else if ((first & (BIT_HAPLOID | BIT_DIPLOID)) == BIT_HAPLOID) // haploid
		                    {
		                        // For haploid records lefta is 0, so leftAll is REF and the allele
		                        // that was read fills the second slot.
		                        if (leftAll.Length == 1 && rightAll.Length == 1)
		                        {
		                            SnpModelIndel snp= new SnpModelIndel(h.Pos, h.Ref[0], h.Ref[0], leftAll[0], rightAll[0], (byte)(first & 3), ((first & BIT_PHASED) > 0), ((first & BIT_PHASED_SET) > 0));
		                            snps.Add(snp);
		                            ++StatSimple;
		                        }
		                        else
		                        {
		                            HashSet<byte> index = new HashSet<byte>();
		                            index.Add(0);
		                            index.Add(lefta);
		                            index.Add(righta);
		                            byte[] nind = new byte[256];
		                            byte ib = 0;
		                            foreach (byte val in index)
		                            {
		                                if (val != 0)
		                                {
		                                    nind[val] = ib++;
		                                }
		                            }
		                            nind[0] = ib;
		                            SnpModelIndel snp = new SnpModelIndel(h.Pos, nind[0], SnpModelIndel.NucInd[h.Ref[0]], nind[lefta], nind[righta], (byte)(first & 3 | 64), ((first & BIT_PHASED) > 0), ((first & BIT_PHASED_SET) > 0));
		                            snps.Add(snp);
		                            ++StatIndels;
		                        }
		                    }
		                }
		            }
		            success = true;
		        }
		    }
		    catch (ArgumentOutOfRangeException)
		    {
                // A List index past the alternates throws ArgumentOutOfRangeException; for
                // example, index 3 at a position with one alternate.
                ReportProgress("Allele index is outside of available range. E.g., if only one allele is available but index points to allele number 3");
                throw;
		    }
            finally
		    {
                if (!success)
                {
                    ConsoleColor prevColor = Console.ForegroundColor;
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine($"Error on vcf line for contig:{GetChromName(chromOrderNo)}, position {lastPos+1}.");
                    Console.ForegroundColor = prevColor;
                }
		    }


		    return snps;
		}

		
		// chromNo and sampNo are from 0 to ChromOrderNos.Count/SampleIndexesCount
		private byte[] GetSampledTile(int chromOrderNo, int smplNo, uint tileN, TileHead head, int[] sampledPosArray)
		{
			using (FileStream fs = File.OpenRead(fileManager.GetTileFileName(chromOrderNo, smplNo, tileN, TileBlockType.Snp)))
			{
				using (BinaryReader reader = new BinaryReader(fs))
				{
					byte[] buf = new byte[fs.Length];
					// A sampled block cannot be larger than its source file, so the file length
					// bounds the buffer; the result is trimmed to the bytes actually used.
					byte[] sampled = new byte[fs.Length];
					reader.Read(buf, 0, buf.Length);
					byte[] decompressed = fileManager.UseCompression ? TileFileManager.DecompressBytes(buf) : buf;
					int ic = 0;
					int si = 0;
					int sampref = 0;
					foreach (VcfPosAlleles h in head.Positions)
					{
						byte first = decompressed[ic];
						if (first == 0)
						{
							ic++;
						}
						else
						{
							int offs = 0;
							byte[] tmpbuf = new byte[7]; // header byte followed by the allele bytes of the variant
							System.Buffer.BlockCopy(decompressed, ic++, tmpbuf, offs++, 1);
							if ((first & BIT_WHOLEBYTE) == BIT_WHOLEBYTE)
							{
								// Whole-byte records carry 4, 2 or 1 index bytes depending on
								// ploidy; packed records carry 1, or 2 for tetraploid.
								int nBytes = (first & (BIT_DIPLOID | BIT_HAPLOID)) == BIT_TETRAPLOID ? 4 : (first & (BIT_DIPLOID | BIT_HAPLOID)) == BIT_DIPLOID ? 2 : 1;
								System.Buffer.BlockCopy(decompressed, ic, tmpbuf, offs, nBytes);
								ic += nBytes;
								offs += nBytes;
							}
							else
							{
								System.Buffer.BlockCopy(decompressed, ic++, tmpbuf, offs++, 1);
								if ((first & (BIT_DIPLOID | BIT_HAPLOID)) == BIT_TETRAPLOID)
								{
									System.Buffer.BlockCopy(decompressed, ic++, tmpbuf, offs++, 1);
								}
							}

							// sampledPosArray comes from this sample's non-missing variants, so
							// matches are only looked for on non-missing records.
							if (sampledPosArray.Length > si && sampledPosArray[si] == h.Pos)
							{
								System.Buffer.BlockCopy(tmpbuf, 0, sampled, sampref, offs);
								sampref += offs;
								si++;
							}
						}
                    }
					byte[] chunk = new byte[sampref];
					System.Buffer.BlockCopy(sampled, 0, chunk, 0, sampref);
					return chunk;
				}
			}
		}

		/// <summary>
		/// Rebuilds a tile head from its file. Each entry is a 4-byte position followed either by
		/// one packed byte (REF index in the low two bits, ALT index in the high nibble) or, when
		/// the high bit is set, by an alternate count, REF and the alternates as strings, which
		/// also go into AlleleIndex. Throws unless the directory names were set first. A truncated
		/// final entry ends reading with a progress note instead of failing.
		/// </summary>
		private TileHead ReadTileHead(int chromOrderNo, uint tileN)
		{
            if (string.IsNullOrEmpty(fileManager.DirName))
            {
					throw new QualaraProgrammerException("Need to prepare tiler for reading first before reading tiles");
            }
            var rb = ReadHeadBlockToMemory(chromOrderNo, tileN, true);
            TileHead res = new TileHead();
            using (MemoryStream ms = new MemoryStream(rb))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    while (true)
                    {
                        try
                        {
                            if (reader.BaseStream.Position == reader.BaseStream.Length)
                            {
                                break;
                            }
                            int pos = reader.ReadInt32();
                            // int & uint widens both to long, so the test sees the high bit of a
                            // negative int.
                            if ((pos & BIT_ALLELES_AS_STRINGS) > 0)
                            {
                                pos = (int)(pos & ~BIT_ALLELES_AS_STRINGS);
                                VcfPosAlleles posAlleles = new VcfPosAlleles(false){Pos = pos};
		                        byte len = reader.ReadByte();
                                posAlleles.Ref = new ByteString(reader.ReadString());
		                        for (int i = 0; i < len; ++i)
		                        {
		                            string sa = reader.ReadString();
		                            posAlleles.Alleles.Add(new ByteString(sa));
		                            res.AlleleIndex.AddString(sa);
		                        }
		                        res.Positions.Add(posAlleles);
                            }
                            else
                            {
                                VcfPosAlleles posAlleles = new VcfPosAlleles(true){Pos = pos};
		                        byte alleles = reader.ReadByte();
                                // NucInd maps 0..3 to themselves, so Ref and Alleles hold
                                // nucleotide indexes here, matching allelesAreIndices true.
                                posAlleles.Ref = new ByteString(new[] { SnpModelIndel.NucInd[alleles & 3] });
                                posAlleles.Alleles.Add(new ByteString(new[] { SnpModelIndel.NucInd[alleles >> 4] }));
                                res.Positions.Add(posAlleles);
                            }
                        }
                        catch (IOException)
                        {
                            ReportProgress(res.Positions.Count + "\t" + res.AlleleIndex.Count);
                            break;
                        }
                    }
                }
            }
            return res;
		}

		/// <summary>
		/// Loads the index written by QuickTestVcf and selects contigs and samples. With
		/// useCompression false, as MakeTiles passes, the selection is narrowed to pairs still
		/// lacking success markers. Returns false when no index can be read.
		/// </summary>
		public bool ReadIndexFiles(string vcfPath, bool useCompression = true)
		{
			if (!GetContigSampleListsFromIndexFile(vcfPath))
			{
				return false;
			}

			UpdateSampleChromLists(!useCompression);
			fileManager.UseCompression = useCompression;

			return true;
		}

		public int GetTileSnpCount(int chromOrderNo, int sampleOrderNo, int tileNo)
		{
			return fileManager.GetSnpCountPerTile(chromOrderNo, sampleOrderNo, tileNo);
		}
		public int GetSampleSnpCount(int sampleNo)
		{
			return fileManager.GetSnpCountPerSample(sampleNo);
		}
		public int GetTotalSnpCount()
		{
			return fileManager.GetTotalSnpCount();
		}
		public Tuple<int, int> GetCoverageSumMax(int chromOrderNo, int sampleOrderNo, int tileNo = -1)
		{
			return fileManager.GetCoverageSumMaxPerTile(chromOrderNo, sampleOrderNo, tileNo);
		}

		public List<Tuple<int, int, int>> GetCoverageSumMaxPerSample(int chromOrderNo, int sampleOrderNo)
		{
			return fileManager.GetCoverageSumMaxPerSample(chromOrderNo, sampleOrderNo);
		}

		/// <summary>
		/// Fills AllChromOrderNos, AllSampleIndexes and AllSampleTileNos from the index of this
		/// VCF, and also the coverage tile lists unless coverage is ignored.
		/// </summary>
		public bool GetContigSampleListsFromIndexFile(string vcfPath)
		{
			fileManager.SetDirsName(vcfPath);
			if (!fileManager.ReadIndex(AllChromOrderNos, AllSampleIndexes, AllSampleTileNos))
			{
				return false;
			}
			if (!ignoreCoverage)
			{
				fileManager.ReadCoverageIndex(AllChromOrderNos.Count, AllCoverageTileNos);
			}
			return true;
		}

		/// <summary>
		/// Adds the contigs and samples listed in the temp index to ChromOrderNos and
		/// SampleIndexes. When tilesNeedToParse is true, a contig is dropped if every selected
		/// sample has its success markers there, and SampleIndexes becomes only the samples missing
		/// a marker somewhere. For one sample complete on contig 1 but not on contig 2, only contig
		/// 2 remains, with that sample.
		/// </summary>
		private void UpdateSampleChromLists(bool tilesNeedToParse)
		{
			var chromNamesToBeLoad = new List<int>();
			var sampleNamesToBeLoad = new List<int>();

			fileManager.ReadTempIndex(chromNamesToBeLoad, sampleNamesToBeLoad);

			foreach (var chromNo in chromNamesToBeLoad)
			{
				ChromOrderNos.Add(AllChromOrderNos.First(s => s.Value == chromNo));
			}
			foreach (var sampleNo in sampleNamesToBeLoad)
			{
				SampleIndexes.Add(AllSampleIndexes.First(s => s.Value == sampleNo));
			}
			if (tilesNeedToParse)
			{
                var failedSamples = new Dictionary<ByteString, int>();
				var successfulChroms = new List<int>();
				foreach (int chromOrderNo in ChromOrderNos.Values)
				{
					bool chromSuccess = true;
					foreach (var sample in SampleIndexes)
					{
						if (!File.Exists(fileManager.GetSuccessFileName(fileManager.GetDirectoryPath(chromOrderNo, sample.Value))) ||
                            !ignoreCoverage && !File.Exists(fileManager.GetSuccessFileName(fileManager.GetDirectoryPath(chromOrderNo, sample.Value, TileBlockType.Coverage))))
						{
							chromSuccess = false;
							failedSamples[sample.Key] = sample.Value;
						}
					}
					if (chromSuccess)
					{
						successfulChroms.Add(chromOrderNo);
					}
				}
				foreach (int chromOrderNo in successfulChroms)
				{
					ChromOrderNos.Remove(GetChromName(chromOrderNo));
				}
				SampleIndexes.Clear();
				SampleIndexes = failedSamples;
			}
		}

		/// <summary>
		/// Reverse lookup by scanning the dictionary; First throws InvalidOperationException for an
		/// unknown number.
		/// </summary>
		private ByteString GetChromName(int idx)
		{
			return AllChromOrderNos.First(c => c.Value == idx).Key; 
		}

		/// <summary>
		/// While the file manager is writable, as during QuickTestVcf, an unknown name gets the
		/// next number, so contigs are numbered 0, 1, 2 in first-seen order. Otherwise the name
		/// must already be indexed, and an empty index throws.
		/// </summary>
		public int GetChromOrderNo(ByteString chromName)
		{
			if (fileManager.IsWritable)
			{
				if (AllChromOrderNos.ContainsKey(chromName))
				{
					return AllChromOrderNos[chromName];
				}
				AllChromOrderNos[chromName] = AllChromOrderNos.Count;
				return AllChromOrderNos[chromName];			
			}
			if (AllChromOrderNos.Count == 0)
			{
				throw new QualaraProgrammerException("Tiler's chrom names index is not initialized.");
			}
			return AllChromOrderNos[chromName];
		}

		/// <summary>
		/// Returns -1 for an unknown contig instead of throwing.
		/// </summary>
		public int GetChromOrderNo(string chromName)
		{
            var nam = new ByteString(chromName);
			if (AllChromOrderNos.ContainsKey(nam))
			{
				return AllChromOrderNos[nam];
			}
			return -1;
		}

		/// <summary>
		/// Same lookup for sample names, returning -1 when the name is unknown.
		/// </summary>
		public int GetSampleOrderNo(string sampleName)
		{
            var nam = new ByteString(sampleName);
			if (AllSampleIndexes.ContainsKey(nam))
			{
				return AllSampleIndexes[nam];
			}
			return -1;
        }

        /// <summary>
        /// True when every selected contig and sample pair has its tile success marker, plus its
        /// coverage marker unless coverage is ignored. Names that are not in the index are not
        /// checked.
        /// </summary>
        public bool AllSuccessFilesExist(IList<string> sampleNames, ICollection<string> contigsNames)
        {
            foreach (var chromOrderNoByName in AllChromOrderNos)
            {
                // Only for the selected contigs
                if (contigsNames.Contains(chromOrderNoByName.Key.ToString()))
                {
                    foreach (var sample in AllSampleIndexes)
                    {
                        // Only for the selected samples
                        if (sampleNames.Contains(sample.Key.ToString()))
                        {
                            if (!File.Exists(fileManager.GetSuccessFileName(fileManager.GetDirectoryPath(chromOrderNoByName.Value, sample.Value))) ||
                                !ignoreCoverage && !File.Exists(fileManager.GetSuccessFileName(fileManager.GetDirectoryPath(chromOrderNoByName.Value, sample.Value, TileBlockType.Coverage))))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
	/// <summary>
	/// Result of IsAlreadyIndexed, which returns Ok, IndexFileMissing, DifferentFileName,
	/// DifferentTimeStamp, DifferentVersion or CoveragesNeedToBeParsed.
	/// </summary>
	public enum Success
	{
		Ok,
		IndexFileMissing,
		DifferentFileName,
		DifferentTimeStamp,
		InconsistentIndex,
		DifferentVersion,
		AccessionsMissing,
		CoveragesNeedToBeParsed
	}

	#region Tile classes
	/// <summary>
	/// Result of ReadSnpBlockToMemory: the re-encoded tile, the sampled tile (null when none was
	/// built) and the variant count. V0Format is true unless set; ReadSnpBlockToMemory sets it to
	/// false.
	/// </summary>
	public class SnpTileBlock
	{
		public byte[] SnpTile;
		public byte[] SampledTile;
		public int SnpCount;
		public bool V0Format = true;
	}

	/// <summary>
	/// Result of ReadCoverageBlockToMemory: the raw coverage bytes plus the sum and maximum of
	/// their log values.
	/// </summary>
	public class CoverageTileBlock
	{
		public byte[] CoverageTile;
		public int SumCoverage;
		public int MaxCoverage;
	}

	/// <summary>
	/// Static decoders for the head and genotype bytes that VcfTiler writes, for callers holding
	/// those bytes in memory. ReadNextPos walks one record at a time, and each decoder calls it
	/// once per head position or sampled position so the byte offset stays aligned.
	/// </summary>
	public class VcfTilerCodec
	{
		/// <summary>
		/// Uses the same entry format as ReadTileHead; string entries get allelesAreIndices false
		/// and feed AlleleIndex. Unlike ReadTileHead, a truncated entry throws.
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
						// Removes the string-form flag to recover the 0-based position.
						pos = pos & 0x7FFFFFFF;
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
						posAl.Ref = new ByteString(new[] { SnpModelIndel.NucInd[alleles & 3] });
						posAl.Alleles.Add(new ByteString(new[] { SnpModelIndel.NucInd[(alleles >> 4)] }));
						head.Positions.Add(posAl);
					}
				}
				return head;
			}
		}

		/// <summary>
		/// Decodes a genotype block into SnpModelIndel values and fills Indels with each indel
		/// position's allele list: renumbered alternates, then REF. Positions are compared as Pos +
		/// 1 against an inclusive Start..End. ReadNextPos runs for every head position before the
		/// range test, because skipping a record without reading it would misalign the offset; the
		/// loop stops at the first position past the range.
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
		/// Returns the ploidy of the first non-missing record (4, 2 or 1 from the ploidy bits), or
		/// 0 when every record is missing. It reads headers until one is non-zero, so it never
		/// needs record lengths.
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
		/// Builds the SnpModelIndel for one record. When all alleles are single bases they are
		/// stored directly. Otherwise, if outIndels is given, distinct indices are renumbered, the
		/// alternates in that order with REF last go to outIndels[Pos], and the 0x40 flag is set;
		/// with outIndels null such a record gives null. For diploid 0/2 with alternates X and Y,
		/// outIndels gets [Y, REF] and the alleles are 1 and 0, with REF index 1.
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
		/// Fast path used when genotypes are not needed. It keeps dosage, phase and ploidy and sets
		/// every allele index to 0. For a multi-base REF it sets the indel flag, zeroes the REF
		/// index and stores only REF in outIndels.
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

		/// <summary>
		/// Decodes the head and also returns the first position of each 1,000-nucleotide block, the
		/// positions a sampled tile is matched against.
		/// </summary>
		public static TileHead DecodeSampledHead(byte[] rawHeadBytes, out int[] positions)
		{
			var tileHead = DecodeHead(rawHeadBytes);
			positions = tileHead.GetSampledPositions();
			return tileHead;
		}

		/// <summary>
		/// Decodes a sampled block whose records follow the sampled positions in order, one per
		/// position. Only dosage and ploidy are kept: diploid and tetraploid records become
		/// SnpModelIndel values with zero allele indices and no phase, haploid records are dropped,
		/// and Indels comes back empty.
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
		
		/// <summary>
		/// Like DecodeTile without outIndels: positions whose alleles are not all single bases are
		/// dropped.
		/// </summary>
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

		/// <summary>
		/// The raw header byte and the four allele indices of one record, as ReadNextPos left them.
		/// </summary>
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
		/// Reads records until the bytes run out, so count must be at least the number of records.
		/// A missing record has Flag 0, and its indices are left over from the previous record,
		/// since ReadNextPos does not reset them.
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
		/// Reads one record at fpos and advances past it. For a 0 header (missing genotype) it
		/// returns false, consuming only that byte and leaving the indices as they were.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool ReadNextPos(byte[] rawBytes, ref int fpos, ref byte flags, ref byte ind0, ref byte ind1, ref byte ind2, ref byte ind3)
		{
			flags = rawBytes[fpos++];
			if (flags == 0) {
				return false;
			}
			// With 0x40 set, the indices are stored as whole bytes: four, two or one (ind1) by
			// ploidy. Otherwise they are packed two per byte, for example 0x12 gives ind0 = 1 and
			// ind1 = 2.
			if ((flags & 0x40) == 0x40) {
				ind0 = (flags & 0x30) == 0x10 ? (byte)0 : rawBytes[fpos++];
				ind1 = rawBytes[fpos++];
				ind2 = (flags & 0x30) == 0x30 ? rawBytes[fpos++] : (byte)0;
				ind3 = (flags & 0x30) == 0x30 ? rawBytes[fpos++] : (byte)0;
			} else {
				var val = rawBytes[fpos++];
				ind1 = ((byte)(val & 0xF));
				ind0 = ((byte)((val >> 4) & 0xF));
				// read the second tuple only for tetraploid positions
				if ((flags & 0x30) == 0x30) {
					val = rawBytes[fpos++];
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

	/// <summary>
	/// One tile's positions in file order, with the strings of string-form alleles collected in
	/// AlleleIndex. This order is also the order of records in every sample file of the tile.
	/// </summary>
	public class TileHead : ISizeAware
	{
		/// <summary>
		/// Both return -1 for an empty head.
		/// </summary>
		public int FirstPos => Positions.Count > 0 ? Positions[0].Pos : -1;
		public int LastPos => Positions.Count > 0 ? Positions[Positions.Count - 1].Pos : -1;

		/// <summary>
		/// Positions at the indexes given by GetSampledPosIndex; a head of 5, 900, 1200, 1999, 2500
		/// gives 5, 1200 and 2500.
		/// </summary>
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

	/// <summary>
	/// One head entry. With allelesAreIndices true (packed SNV entries), Ref and the single allele
	/// hold nucleotide indexes 0..3; otherwise they hold the VCF strings, and IsIndel is then true
	/// even for a multi-allelic line of single bases.
	/// </summary>
	public class VcfPosAlleles : ISizeAware
	{
		private readonly bool allelesAreIndices;

		public int Pos;
		public ByteString Ref;
		/// <summary>
		/// Gives a nucleotide index for both forms; a first base other than A, C, G or T maps to 0.
		/// </summary>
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

		/// <summary>
		/// Yields nothing for string-form entries.
		/// </summary>
		public IEnumerable<byte> GetNonIndelAlleleIndices()
		{
			if (allelesAreIndices) {
				foreach (var allele in Alleles) {
					yield return allele[0];
				}
			}
		}

		public int EstimatedSizeBytes => Ref.Length + Alleles.Sum(a => a.Length + 4);
	}

	/// <summary>
	/// Compact genotype of one position. NucByte holds up to four 2-bit allele indexes, the first
	/// in the top bits. Flags holds dosage in bits 0-1, polyploid in bit 2, the REF index in bits
	/// 3-5, indel in bit 6 and phased in bit 7. RefByte holds the REF nucleotide in its low two
	/// bits and has bit 7 set for PhaseA.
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

		/// <summary>
		/// Unphased unless bit 7 of Flags is set; then bit 7 of RefByte chooses PhaseA over PhaseB.
		/// </summary>
		public SnpModel.PhaseType Phase {
			get {
				if ((Flags & IS_PHASED) == 0) {
					return SnpModel.PhaseType.NotPhased;
				}
				return (RefByte & IS_PHASED) > 0 ? SnpModel.PhaseType.PhaseA : SnpModel.PhaseType.PhaseB;
			}
		}

		public SnpModel.DosageType Dosage {
			get { return (SnpModel.DosageType)(Flags & 3); }
		}

		/// <summary>
		/// Yields two indexes, or four when the polyploid flag is set.
		/// </summary>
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

		/// <summary>
		/// Maps A, C, G and T in either case to 0..3, and the values 0..4 to themselves, so the
		/// constructors accept both bases and indexes already converted. Any other byte maps to 0.
		/// </summary>
		public static byte[] NucInd = new byte[256];
		public static readonly char[] IndexToNuc = { 'A', 'C', 'G', 'T' };
		public static readonly char[] IndexToNucLowerCase = { 'a', 'c', 'g', 't' };
		static SnpModelIndel()
		{
			NucInd[(byte)'A'] = NucInd[(byte)'a'] = 0;
			NucInd[(byte)'C'] = NucInd[(byte)'c'] = 1;
			NucInd[(byte)'G'] = NucInd[(byte)'g'] = 2;
			NucInd[(byte)'T'] = NucInd[(byte)'t'] = 3;
			NucInd[0] = 0;
			NucInd[1] = 1;
			NucInd[2] = 2;
			NucInd[3] = 3;
			NucInd[4] = 4;
		}

		/// <summary>
		/// Packs ind1..ind4 at two bits each, takes the dosage from its enum, sets polyploid when
		/// ploidNum is above 2, puts the REF index in bits 3-5 and sets the indel flag. PhaseA sets
		/// bit 7 in both RefByte and Flags; PhaseB sets it only in Flags.
		/// </summary>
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

		/// <summary>
		/// Two-allele form: n1 and n2 go through NucInd into the top two 2-bit slots and the lower
		/// slots stay 0, so bases A and G give NucByte 0x20. dosageAndIndel is ORed in unchanged,
		/// n0 gives the REF index, n0Var gives the REF nucleotide, and phase sets bit 7 of RefByte.
		/// </summary>
		public SnpModelIndel(int pos, byte n0, byte n0Var, byte n1, byte n2, byte dosageAndIndel, bool isPhased, bool phase = false)
		{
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

		/// <summary>
		/// Four-allele form: n1..n4 fill the slots from the top, so A, C, G, T give 0x1B, and the
		/// polyploid flag is always set.
		/// </summary>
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
			Flags |= 0x4;
			RefByte = NucInd[n0Var];
			if (phase) {
				RefByte |= 0x80;
			}
		}
	}
	#endregion

	/// <summary>
	/// Decoded genotypes of a tile plus, keyed by position, the allele strings of indel positions:
	/// renumbered alternates, then REF.
	/// </summary>
	public class TileSnps
	{
		public Dictionary<int, ByteString[]> Indels;
		public List<SnpModelIndel> Snps = new List<SnpModelIndel>();
	}
}
