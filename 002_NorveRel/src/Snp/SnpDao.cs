/*
 * Stores and reads per-library coverage and SNP data kept as compressed blocks in database tables
 * keyed by library/genome pair. Coverage is held in bins of BINSIZE nucleotides: DecodeCoverage
 * selects bins, decompresses them and hands each to DecodeCoverageBin, which unpacks log-scaled
 * coverage bytes into a caller-supplied dictionary clipped to a region. SNPs are written by
 * DbCompressSnps, which loads all SNPs for a pair, slices the sequence into SNP_TILE_SIZE tiles,
 * encodes each with EncodeSnpTile and inserts one snp_bin row per non-empty tile. Reads go through
 * GetTiles and GetHighResTiles, which build SnpTile objects from snp_bin rows or from
 * vcf_tile/vcf_line_head rows. Database positions are one-based; the code subtracts 1 when reading
 * and adds 1 when binding.
 */
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.Threading;
using NorveRel.SnpModels;
using NorveRel.VCF;
using Dao.Ngs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NorveRel.Snp
{
    /// <summary>
    /// Every member is static and the class holds no instance state, so methods can be called
    /// without an instance and share nothing but the constants below.
    /// </summary>
    public class SnpDao
    {
        /*
         * This class queries the snp_bin and coverage_bin tables.
         */
        public const int BINSIZE = 64000;
        /// <summary>
        /// In the old coverage format a byte of 128 ends a run of delta bytes; because it is read
        /// before the signed cast, a delta of -128 cannot appear as data.
        /// </summary>
        public const int END_OF_CHUNK = 128;
        /// <summary>
        /// GetReadCount and EncodeReadCount both use this base; for example a count of 100 encodes
        /// to round(log1.2 100) = round(25.26) = 25, which decodes back to round(1.2^25) = 95.
        /// </summary>
        public const float LOG_BASE = 1.2f; // Higher # implies higher compression and higher error rate.

        public const byte FORMAT_EVERY_NUC = 1;
        public const byte FORMAT_INTERVAL = 2;
        public const byte FORMAT_STEP = 3;

        /// <summary>
        /// Equals 100 × BINSIZE, so one SNP tile spans 100 coverage-sized bins and EncodeSnpTile
        /// writes up to 100 bin groups into it.
        /// </summary>
        public const int SNP_TILE_SIZE = 6400000;

        /// <summary>
        /// Callers append a where clause; the aliases pos, dna_library_id, snp_count and block are
        /// the names PopulateSnpTile reads by column name.
        /// </summary>
        public const string SNP_TILE_QUERY_BASE = @"
select
   sb.pos as pos
   , lgp.dna_library_id as dna_library_id
   , sb.snp_count as snp_count
   , sb.block as block
from snp_bin sb
join lib_genome_pair lgp on sb.lib_genome_pair_id=lgp.lib_genome_pair_id ";

        /// <summary>
        /// Fills placeholder {0} of MAX_COVERAGE_QUERY with a single-library predicate; that field
        /// can be used here even though it is declared below because it is a const, fixed at
        /// compile time.
        /// </summary>
        private static readonly string MAX_COVERAGE_QUERY_SINGLE =
            string.Format
            (
                MAX_COVERAGE_QUERY
                , "p.dna_library_id = :dnaLibraryId"
            );

        /// <summary>
        /// Same template with an IN-list predicate; the bound list is supplied one SplitInClause
        /// batch at a time by the multi-library GetMaxCoverage.
        /// </summary>
        private static readonly string MAX_COVERAGE_QUERY_MULTI =
            string.Format
            (
                MAX_COVERAGE_QUERY
                , "p.dna_library_id in (:dnaLibraryIds<list(numid)>)"
            );
        /// <summary>
        /// An aggregate without group by returns one row even when nothing matches, and nvl turns
        /// the null maxima into 0, so callers receive 0/0 rather than no row.
        /// </summary>
        private const string MAX_COVERAGE_QUERY = 
            "select nvl(max(b.max_value), 0) as max_value, nvl(max(b.sum_value), 0) as sum_value from coverage_bin b, lib_genome_pair p where b.lib_genome_pair_id = p.lib_genome_pair_id   and {0} and p.genome_dna_id = :genomeDnaId ";
        #region decode coverage

        /// <summary>
        /// Unpacks one decompressed coverage bin into dic, keeping only positions inside region
        /// (both ends inclusive, null meaning all) and stopping as soon as a position passes
        /// region.Right; values already in dic for other positions are left untouched.
        /// </summary>
        public static void DecodeCoverageBin(byte[] bytes, IDictionary<int, byte> dic, int binStart, Interval region, bool oldFormat = true)
        {
            int binEnd = binStart + BINSIZE;
            // If the region starts after this bin ends, no position in the bin can qualify.
            if (region != null && region.Left > binEnd)
                // This is okay and can happen since dic is being re-used in the calling routine.
                // A future bin may actually end two or three bins beyond the start of the current region.
                return;

            if (oldFormat)
            {
                // Each pass of this loop starts at a chunk header: a two-byte offset from
                // binStart, then signed delta bytes up to END_OF_CHUNK; after the inner loop bi
                // sits on the terminator and the loop's bi++ steps past it. Example on a
                // little-endian machine with binStart 1000: bytes 10,0,5,3,128 give positions 1010
                // = 5 and 1011 = 8.
                for (int bi = 0; bi < bytes.Length; bi++)
                {
                    int i = BitConverter.ToUInt16(bytes, bi) + binStart;
                    bi += 2;

                    int pos = i;
                    // The delta chain restarts at zero for every chunk, so the first byte of a
                    // chunk is its absolute value.
                    int prevNuc = 0;
                    while (bi < bytes.Length && bytes[bi] != SnpDao.END_OF_CHUNK)
                    {
                        // The sbyte cast makes deltas signed and the sum wraps into a byte; for
                        // example prevNuc 8 plus byte 0xFE (-2) yields 6.
                        byte nuc = (byte)((sbyte)bytes[bi] + prevNuc);
                        // Positions only grow inside a bin, so once one is beyond the region
                        // nothing later in the bin can be inside it.
                        if (region != null && pos > region.Right)
                            return;

                        if (region == null || pos >= region.Left)
                        {
                            dic[pos] = nuc;
                        }

                        pos++;
                        prevNuc = nuc;
                        bi++;
                    }
                }
            }
            else
            {
                using (var reader = new BinaryReader(new MemoryStream(bytes), Encoding.Default, false))
                {
                    // The decoded rows carry a position and a log-scaled coverage byte; they are
                    // clipped exactly like the old format.
                    var rows = TileFileManager.DecodeCoverage(bytes);
                    foreach (var row in rows)
                    {
                        // The early return relies on rows arriving in ascending Pos order.
                        if (region != null && row.Pos > region.Right)
                            return;

                        if (region == null || row.Pos >= region.Left)
                        {
                            dic[row.Pos] = row.CovLog;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads every coverage bin for one pair, or only those overlapping region when it is
        /// valid, and merges them into dic in position order; passing the same dic across calls
        /// accumulates several regions into one container.
        /// </summary>
        public static IDictionary<int, byte> DecodeCoverage(QualaraDb db, NumId libGenomePairId, Interval region = null, IDictionary<int, byte> dic = null)
        {
            if (dic == null)
                dic = new SparseSortedList<byte>();

            // The lower bound is rounded down to a bin start so the bin containing region.Left is
            // fetched; for example Left 130000 gives (130000 / 64000) × 64000 = 128000.
            using (QualaraResultSet rs = (region != null && region.IsValid)
                ? QualaraDbHelper.SelectB(db,
                    @"select block, pos from coverage_bin where lib_genome_pair_id=:pairId 
              and pos between :startPos and :endPos
              order by pos",
                      "pairId", libGenomePairId,
                      "startPos", GetBinCoordinate(region.Left),
                      "endPos", region.Right
                  )
                :
            QualaraDbHelper.SelectB(db, "select block, pos from coverage_bin where lib_genome_pair_id=:pairId order by pos", "pairId", libGenomePairId))
            {
                while (rs.NextRow())
                {
                    byte[] compressed = rs.GetBytes(0);
                    byte[] bytes = QualaraUtil.Decompress(compressed);
                    // Stored positions are one-based, so subtracting 1 gives the zero-based bin
                    // start that DecodeCoverageBin adds offsets to.
                    int binStart = rs.GetInt32(1) - 1;
                    // oldFormat is left at its default of true, so blocks read here are decoded
                    // with the delta-chunk layout.
                    DecodeCoverageBin(bytes, dic, binStart, region);
                }
            }

            return dic;
        }

        /// <summary>
        /// Returns the still-compressed block of the lowest-positioned bin in nucRange for one
        /// library, or null when none exists; the +1 turns the zero-based range into stored
        /// one-based positions.
        /// </summary>
        public static byte[] GetCompressedCoverage(
            QualaraDb db,
            NumId genomeDnaId,
            NumId dnaLibraryId,
            Interval nucRange
        )
        {
            using (var rs = QualaraDbHelper.SelectB(db,
                @"select block from coverage_bin 
              join lib_genome_pair using (lib_genome_pair_id)
              where genome_dna_id = :genomeDnaId and dna_library_id = :dnaLibraryId
                and pos between :startPos and :endPos
                order by pos"
                , "genomeDnaId", genomeDnaId
                , "dnaLibraryId", dnaLibraryId
                , "startPos", nucRange.Left + 1
                , "endPos", nucRange.Right + 1
            ))
            {
                var gotOne = rs.MoveNext();
                return gotOne ? rs.GetBytes(0) : null;
            }
        }
        /// <summary>
        /// Returns, per library, a compressed block within nucRange; rows come in ascending pos and
        /// each overwrites the entry, so each library keeps the block with the highest position.
        /// The bool is true for a coverage_bin block and false for a VCF_COVERAGE block.
        /// </summary>
        public static IDictionary<NumId, Tuple<byte[], bool>> GetCompressedCoverage(
            QualaraDb db,
            NumId genomeDnaId,
            Interval nucRange,
            IEnumerable<NumId> dnaLibraryIds
        )
        {
            var result = new Dictionary<NumId, Tuple<byte[], bool>>();
            // SplitInClause breaks the ids into batches so each IN list is bound and queried
            // separately, with results merged into the same dictionary.
            foreach (var ids in dnaLibraryIds.SplitInClause())
            {
                using (var rs = QualaraDbHelper.SelectB(db,
                       @"select dna_library_id, block from coverage_bin 
              join lib_genome_pair using (lib_genome_pair_id)
              where genome_dna_id = :genomeDnaId and dna_library_id in (:dnaLibraryIds<list(numid)>)
                and pos between :startPos and :endPos
                order by pos"
                        , "genomeDnaId", genomeDnaId
                        , "dnaLibraryIds", ids.ToList()
                        , "startPos", nucRange.Left + 1
                        , "endPos", nucRange.Right + 1
                    ))
                {
                    foreach (var row in rs)
                    {
                        result[row.GetNumId("dna_library_id")] = Tuple.Create(row.GetBytes("block"), true);
                    }
                }
            }
            // The VCF_COVERAGE query runs only when no library found anything in coverage_bin, so
            // a mix of sources is never returned.
            if (result.Count == 0 && VCFTablesExists(db))
            {
                foreach (var ids in dnaLibraryIds.SplitInClause())
                {
                    using (var rs = QualaraDbHelper.SelectB(db,
                        @"
SELECT
   DNA_LIBRARY_ID AS DNA_LIBRARY_ID
   , VC.BLOCK AS BLOCK
FROM VCF_COVERAGE VC
JOIN VCF_LINE_HEAD VLH ON VC.VCF_ID=VLH.VCF_ID
WHERE
   DNA_LIBRARY_ID IN (:dnaLibraryIds<list(numid)>)
AND
   VC.GENOME_DNA_ID = :genomeDnaId
AND
   VC.POS BETWEEN :startPos AND :endPos
ORDER BY VC.POS"
                        , "genomeDnaId", genomeDnaId
                        , "dnaLibraryIds", ids.ToList()
                        , "startPos", nucRange.Left + 1
                        , "endPos", nucRange.Right + 1
                      ))
                    {
                        foreach (var row in rs)
                        {
                            result[row.GetNumId("dna_library_id")] = Tuple.Create(row.GetBytes("block"), false);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the highest max_value of coverage_bin over all given libraries, optionally
        /// limited to nucRange; a batch whose scalar query reports no value leaves the result
        /// unchanged, so no data gives 0.
        /// </summary>
        public static byte GetMultiMaxCoverage(
            QualaraDb db,
            NumId genomeDnaId,
            IEnumerable<NumId> dnaLibraryIds,
            Interval nucRange
        )
        {
            // take the realized maximum of the max_value of coverage_bin.
            string query = "select max(max_value) from coverage_bin join lib_genome_pair using(lib_genome_pair_id) where genome_dna_id=:genomeDnaId and dna_library_id in (:dnaLibIds<list(numid)>)";

            // Holds name/value pairs in bind order; the range pair is appended only for a valid
            // nucRange, matching the optional text added to query.
            var parameters = new List<object>() { "genomeDnaId", genomeDnaId };
            if (nucRange != null && nucRange.IsValid)
            {
                query += " and pos between :startPos and :endPos";
                parameters.AddRange(new object[] {
                    "startPos", nucRange.Left + 1,
                    "endPos", nucRange.Right + 1
                });
            }

            byte max = 0;
            foreach (var ids in dnaLibraryIds.SplitInClause())
            {
                // Each batch works on a copy, so the dnaLibIds pair is added once per query
                // instead of piling up in the shared list.
                var parms = parameters.ToList();
                parms.Add("dnaLibIds");
                parms.Add(ids.ToList());
                if (QualaraDbHelper.SelectScalarIntB(db,
                   query, out int v
                   , parms.ToArray()
               ))
                {
                    if (v > max)
                    {
                        max = (byte)v;
                    }
                }
            }

            return max;
        }
        /// <summary>
        /// Maps each zero-based bin start to its stored sum and max for one library on one genome;
        /// if coverage_bin has no rows, the same shape is read from vcf_coverage. A repeated pos
        /// overwrites the earlier entry.
        /// </summary>
        public static Dictionary<int, SumMaxBin> GetLowResCoverage(
            QualaraDb db,
            NumId dnaLibraryId,
            NumId genomeDnaId
        )
        {
            var result = new Dictionary<int, SumMaxBin>();
            using (var rs = QualaraDbHelper.SelectB(db,
                @"
select
   cb.pos
   , cb.sum_value
   , cb.max_value
from
   coverage_bin cb
   join lib_genome_pair lgp on cb.lib_genome_pair_id=lgp.lib_genome_pair_id
where
   lgp.dna_library_id=:dnaLibId
   and lgp.genome_dna_id=:genomeDnaId
order by cb.pos"
                    , "dnaLibId", dnaLibraryId
                    , "genomeDnaId", genomeDnaId
                ))
            {
                while (rs.NextRow())
                {
                    // The one-based stored position becomes the zero-based bin start used as the
                    // dictionary key.
                    int pos = rs.GetInt32(0) - 1;
                    int sum = rs.GetInt32(1);
                    int max = rs.GetInt32(2);

                    result[pos] = new SumMaxBin(sum, max);
                }
            }
            if (result.Count == 0 && VCFTablesExists(db))
            {
                using (var rs = QualaraDbHelper.SelectB(db, @"
select
   pos
   , sum_value
   , max_value
from
   vcf_coverage
where
   dna_library_id=:dnaLibId
   and genome_dna_id=:genomeDnaId
order by pos"
                    , "dnaLibId", dnaLibraryId
                    , "genomeDnaId", genomeDnaId
                ))
                {
                    while (rs.NextRow())
                    {
                        int pos = rs.GetInt32(0) - 1;
                        int sum = rs.GetInt32(1);
                        int max = rs.GetInt32(2);

                        result[pos] = new SumMaxBin(sum, max);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Same bin map as above, selected by pair id directly, with no VCF fallback, so an empty
        /// dictionary means the pair has no coverage bins.
        /// </summary>
        public static Dictionary<int, SumMaxBin> GetLowResCoverage(
            QualaraDb db,
            NumId libGenomePairId
        )
        {
            var result = new Dictionary<int, SumMaxBin>();

            using (var rs = QualaraDbHelper.SelectB(db,
                @"select pos, sum_value,max_value from coverage_bin 
              where lib_genome_pair_id=:pairId order by pos"
                    , "pairId", libGenomePairId
                ))
            {
                while (rs.NextRow())
                {
                    int pos = rs.GetInt32(0) - 1;
                    int sum = rs.GetInt32(1);
                    int max = rs.GetInt32(2);

                    result[pos] = new SumMaxBin(sum, max);
                }
            }

            return result;
        }

        /// <summary>
        /// Because the aggregate query always yields one row, this normally returns true with 0/0
        /// for a pair without bins; the false branch covers a result set with no row.
        /// </summary>
        public static bool GetMaxCoverage(
            QualaraDb db,
            NumId libGenomePairId,
            out SumMaxBin max
        )
        {
            using (var rs = QualaraDbHelper.SelectB(db,
                @"select nvl(max(max_value), 0) as max_value, nvl(max(sum_value), 0) as sum_value from coverage_bin where lib_genome_pair_id = :libGenomePairId",
                "libGenomePairId", libGenomePairId
            ))
            {
                if (rs.MoveNext())
                {
                    // SumMaxBin takes sum first and max second, the reverse of the select order;
                    // columns are read by name, so the select order does not matter.
                    max = new SumMaxBin(rs.GetInt32("sum_value"), rs.GetInt32("max_value"));
                    return true;
                }
            }
            max = null;
            return false;
        }

        /// <summary>
        /// Same as the pair-id overload but matches the pair through dna_library_id and
        /// genome_dna_id with MAX_COVERAGE_QUERY_SINGLE.
        /// </summary>
        public static bool GetMaxCoverage(
            QualaraDb db,
            NumId dnaLibraryId,
            NumId genomeDnaId,
            out SumMaxBin max
        )
        {
            using (var rs = QualaraDbHelper.SelectB(db, MAX_COVERAGE_QUERY_SINGLE, "dnaLibraryId", dnaLibraryId, "genomeDnaId", genomeDnaId))
            {
                if (rs.MoveNext())
                {
                    max = new SumMaxBin(rs.GetInt32("sum_value"), rs.GetInt32("max_value"));
                    return true;
                }
            }
            max = null;
            return false;
        }

        /// <summary>
        /// Folds the aggregate row of every id batch into one SumMaxBin through Update; if it still
        /// reports IsEmpty afterwards, the out value is null and the method returns false.
        /// </summary>
        public static bool GetMaxCoverage(
            QualaraDb db,
            ICollection<NumId> dnaLibraryIds,
            NumId genomeDnaId,
            out SumMaxBin max
        )
        {
            max = new SumMaxBin();
            foreach (var ids in dnaLibraryIds.SplitInClause())
            {
                using (var rs = QualaraDbHelper.SelectB(db, MAX_COVERAGE_QUERY_MULTI, 
                    "dnaLibraryIds", ids.ToList(),
                    "genomeDnaId", genomeDnaId
                ))
                {
                    while (rs.MoveNext())
                    {
                        max.Update(rs.GetInt32("sum_value"), rs.GetInt32("max_value"));
                    }
                }
            }

            if (!max.IsEmpty)
            {
                return true;
            }
            max = null;
            return false;
        }
        #endregion

        #region compress coverage

        /// <summary>
        /// Rounds a zero-based position down to the start of its bin; 130000 gives 128000 and 63999
        /// gives 0.
        /// </summary>
        public static int GetBinCoordinate(int nucs)
        {
            return (nucs / BINSIZE) * BINSIZE;
        }

        /// <summary>
        /// Zero-based bin number; 130000 / 64000 = 2 with integer division.
        /// </summary>
        public static int GetBinIndex(int pos)
        {
            return pos / BINSIZE;
        }

        /// <summary>
        /// Inverse of EncodeReadCount: 0 → 0, 1 → 1, otherwise round(1.2^n); for example 4 gives
        /// round(2.07) = 2 and 25 gives 95. The &lt;= test can only match 0, since a byte cannot be
        /// negative.
        /// </summary>
        public static int GetReadCount(byte logCoverage)
        {
            if (logCoverage <= 0)
                return 0;

            if (logCoverage == 1)
                return 1;

            return (int)Math.Round(Math.Pow(SnpDao.LOG_BASE, logCoverage));
        }

        /// <summary>
        /// Rounds log base 1.2 of the count; 2 gives round(3.80) = 4. Even int.MaxValue gives
        /// round(117.85) = 118, so every non-negative int fits a byte.
        /// </summary>
        public static byte EncodeReadCount(int count)
        {
            if (count == 0)
                return 0;

            // Kept as its own case so a single read encodes as 1, which GetReadCount maps straight
            // back to 1.
            if (count == 1)
                return 1;

            return (byte)Math.Round(Math.Log(count, SnpDao.LOG_BASE), 0);
        }

        #endregion

        #region SNP methods
        /// <summary>
        /// True when at least one snp_bin row exists for the pair; the query selects the constant
        /// 1, so the value check passes whenever a row is read.
        /// </summary>
        public static bool HasCompression(QualaraDb db, NumId libGenomePairId)
        {
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, "select 1 from snp_bin where lib_genome_pair_id=:libGenomePairId"
                    , "libGenomePairId", libGenomePairId))
            {
                if (rs.NextRow() && rs.GetInt32(0) > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Rebuilds snp_bin rows for one pair: loads all its SNPs, then for each SNP_TILE_SIZE
        /// slice of the sequence writes a full and an optional sampled block. nSnps is increased by
        /// the SNPs written, adding to the caller's value. Returns false on load failure or
        /// cancellation; rows already inserted are not removed here.
        /// </summary>
        public static bool DbCompressSnps(QualaraDb db, NumId libGenomePairId, ref int nSnps, ICancellableTask reporter = null)
        {
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db,
                @"select seq_len as end_pos from genome_dna_vw
               join lib_genome_pair using(genome_dna_id)
               where lib_genome_pair_id=:libGenomePairId", "libGenomePairId", libGenomePairId))
            {
                // A pair with no sequence length row has nothing to compress and counts as
                // success.
                if (!rs.NextRow())
                    return true;

                // seq_len - 1 is the last zero-based position; the tile loop runs while a tile
                // start is below it.
                int endPos = rs.GetInt32("end_pos") - 1;

                var p = new DbSnpProvider(libGenomePairId);

                GC.Collect();

                // All SNPs are loaded once up front; each tile below only narrows Region on the
                // same provider.
                if (!p.GetAllSnps(db, reporter))
                    return false;

                //
                // Write out all SNPs. The high res compression is first.
                //
                p.Region = new Interval();
                DbSnpProvider sampledProvider // Null if zoom/sample not available.
                    = DbSnpProvider.CreateSampledProviderWithKeys(p, libGenomePairId);

                for (int i = 0; i < endPos; i += SNP_TILE_SIZE)
                {
                    if (reporter != null && reporter.IsCancelled())
                        return false;

                    // Tiles are inclusive and zero-based: the first covers 0..6399999 and the next
                    // starts at 6400000.
                    p.Region = new Interval(i, i + SNP_TILE_SIZE - 1);
                    int nSnps2;
                    byte[] compressed = SnpDao.EncodeSnpTile(p, out nSnps2);
                    byte[] sampledCompressed = null;
                    int sampledNSnps = 0;
                    if (sampledProvider != null)
                    {
                        // The sampled provider is given the same window, so both blocks in a row
                        // describe the same tile.
                        sampledProvider.Region = p.Region;
                        sampledCompressed = SnpDao.EncodeSnpTile(sampledProvider, out sampledNSnps);
                    }

                    // Tiles without SNPs produce no row, so a missing snp_bin pos means an empty
                    // tile.
                    if (nSnps2 > 0)
                    {
                        nSnps += nSnps2;
                        if (reporter != null)
                        {
                            reporter.Progress = new ProgressInfo(0, 100)
                            { UserObject = string.Format("Snps encoded: {0}", nSnps) };
                        }
                            // st is the one-based tile start. The sampled block is stored only if
                            // it holds SNPs; otherwise the column is null and readers fall back to
                            // block.
                            QualaraDbHelper.DmlB(db,
                                @"insert into snp_bin
                           (lib_genome_pair_id,pos,block,snp_count, sampled_block)
                          values
                           (:libGenomePairId,:st,:block,:snpCount, :sampledBlock)",
                                        "libGenomePairId", libGenomePairId,
                                        "st", i + 1,
                                        "block", compressed,
                                        "snpCount", nSnps2,
                                        "sampledBlock", sampledCompressed != null && sampledNSnps > 0 ? sampledCompressed : null);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Layout before compression: per bin, a 2-byte bin index and a 2-byte SNP count, then per
        /// SNP one nucleotide byte and a 2-byte distance from the previous SNP, the first measured
        /// from the bin start. Example: bin 2 (start 128000) holding SNPs at 128010 and 128015
        /// writes deltas 10 and 5. snpCount returns the number of SNPs encoded.
        /// </summary>
        public static byte[] EncodeSnpTile(ISnpProvider snpProvider, out int snpCount)
        {
            snpCount = 0;
            var bins = new SafeDictionary<int, IList<SnpModel>>(() => new List<SnpModel>());
            InDelSnps indels = snpProvider.GetSnps();
            var snps = indels.Snps;
            var insertions = indels.InDels1;

            foreach (SnpModel snp in snps)
            {
                snpCount++;
                // Grouping by GetBinIndex keeps each delta below BINSIZE, which fits a ushort.
                bins[GetBinIndex(snp.Pos)].Add(snp);
            }

            using (var stream = new MemoryStream())
            {
                foreach (KeyValuePair<int, IList<SnpModel>> snpBin in bins)
                {
                    // Only the first two bytes of the four-byte int are written, which on a
                    // little-endian machine are its low 16 bits.
                    stream.Write(BitConverter.GetBytes(snpBin.Key), 0, 2); // Bin index
                    stream.Write(BitConverter.GetBytes((short)snpBin.Value.Count), 0, 2); // number of snps
                    int lastSnpPos = snpBin.Key * SnpDao.BINSIZE;
                    foreach (SnpModel snp in snpBin.Value)
                    {
                        stream.WriteByte(snp.NucByteDiploid); // Encode nucleotide as a byte.

                        // The delta assumes SNPs within a bin arrive in ascending position order.
                        stream.Write(BitConverter.GetBytes((ushort)(snp.Pos - lastSnpPos)), 0, 2);

                        if (snp.Var1 == '+')
                        {
                            IList<ByteString> val = insertions[snp.Pos];
                        }

                        lastSnpPos = snp.Pos;
                    }
                }
                return QualaraUtil.Compress(stream.ToArray());
            }
        }

        /// <summary>
        /// Decodes every SNP in the tile (null range) into dic keyed by position; a position
        /// already present is overwritten.
        /// </summary>
        public static void DecodeSnpTile(SnpTile snpTile, IDictionary<int, SnpModel> dic)
        {
            foreach (SnpModel snp in snpTile.DecodeAsStream(null))
            {
                dic[snp.Pos] = snp;
            }
        }

        /// <summary>
        /// Streams SNPs lazily, passing nucRange through so the tile does the filtering.
        /// </summary>
        public static IEnumerable<SnpModel> DecodeSnpTileAsStream(SnpTile snpTile, Interval nucRange = null)
        {
            foreach (SnpModel snp in snpTile.DecodeAsStream(nucRange))
            {
                yield return snp;
            }
        }

        /// <summary>
        /// Only for sampling optimization
        /// </summary>
        public static void DecodeSnpsForOneLibPair(QualaraDb db, NumId libGenomePairId, out IDictionary<int, SnpModel> dic, ICancellableTask reporter = null)
        {
            // Decodes all snp_bin rows of one pair into one dictionary, preferring sampled_block
            // and falling back to block where it is null; cancellation sets dic to null.
            dic = new Dictionary<int, SnpModel>();
            using (var crs = QualaraDbHelper.SelectB(db, "select pos, block, sampled_block, snp_count from snp_bin where lib_genome_pair_id=:libGenomePairId order by pos"
                , "libGenomePairId", libGenomePairId))
            {
                while (crs.NextRow())
                {
                    if (reporter != null && reporter.IsCancelled())
                    {
                        dic = null;
                        return;
                    }

                    int snpCount = crs.GetInt32("snp_count");
                    int snpCount0 = dic.Count;

                    DecodeSnpTile(new SnpTile(crs.GetBytes("sampled_block") ?? crs.GetBytes("block")), dic);

                    // dic.Count - snpCount0 is the number of new distinct positions this row
                    // added, so SNPs landing on positions already present are not counted.
                    if (snpCount != dic.Count - snpCount0)
                    {
                        System.Console.WriteLine(string.Format("Expected {0} SNPs, got {1}", snpCount, dic.Count));
                    }
                }
            }
        }

        /// <summary>
        /// Fills a new dictionary, so positions from earlier calls never mix in.
        /// </summary>
        public static void DecodeTile(SnpTile tile, out IDictionary<int, SnpModel> dic)
        {
            dic = new Dictionary<int, SnpModel>();
            SnpDao.DecodeSnpTile(tile, dic);
        }

        /// <summary>
        /// Loads all tiles for one library on one genome, optionally within region. With lowRes
        /// each row takes sampled_block when present and reports is_high_res = 1 only when it fell
        /// back to block. If snp_bin has no tiles, the VCF tile tables are queried in multiploid
        /// form.
        /// </summary>
        public static LowResSnpModel GetTiles(QualaraDb db, NumId dnaLibId, NumId genomeDnaId, bool lowRes = false, Interval region = null)
        {
            bool allHighRes = true;
            IList<SnpTile> tiles = GetSnpTiles(
                $@"
select
   pos
   , snp_count
   , {(lowRes? "nvl(sampled_block, block) as block, (case when sampled_block is null then 1 else 0 end) as is_high_res " : "block")}
from snp_bin sb
join lib_genome_pair lgp on sb.lib_genome_pair_id=lgp.lib_genome_pair_id ", NorveRel.SnpModels.SnpPloidFormat.OldDiploidOnly, db, dnaLibId, genomeDnaId, ref allHighRes, lowRes, region);

            if ((tiles == null || tiles.Count == 0) && VCFTablesExists(db))
            {
                string s = @"
select
   vlh.pos
   , vt.snp_count
   , vlh.block as headBlock";
                // The is_high_res column is selected only for lowRes, which is the only case where
                // GetSnpTiles reads it.
                s += (lowRes? ", nvl(vt.sampled_block, vt.block) as block, (case when vt.sampled_block is null then 1 else 0 end) as is_high_res ": ", vt.block");
                // pos_end is optional; PopulateSnpTileMultiploid checks for the column before
                // reading it.
                if (QualaraDbHelper.ColumnsExist(db, "vcf_line_head", "pos_end"))
                {
                    s += ", vlh.pos_end as pos_end";
                }
                s += @"
from vcf_tile vt
join vcf_line_head vlh on vt.head_id=vlh.head_id ";
                tiles = GetSnpTiles(s, NorveRel.SnpModels.SnpPloidFormat.Multiploid, db, dnaLibId, genomeDnaId, ref allHighRes, lowRes, region);
            }

            // The flag is true when full resolution was asked for or every row was high res; for
            // example lowRes rows flagged 1 and 0 give false. With no rows at all allHighRes stays
            // true.
            return new LowResSnpModel(tiles, !lowRes | allHighRes);
        }

        /// <summary>
        /// Picks a library's storage format by probing: any snp_bin row means OldDiploidOnly,
        /// otherwise any vcf_tile row means Multiploid, otherwise Undefined. Each while loop
        /// returns on its first row, acting as an existence test.
        /// </summary>
        private static NorveRel.SnpModels.SnpPloidFormat GetListPloidFormat(QualaraDb db, NumId genomeDnaId, NumId dnaLibId)
        {
            using (var rs = QualaraDbHelper.SelectB(db, @"
select
   sb.pos
from snp_bin sb
   join lib_genome_pair lgp on sb.lib_genome_pair_id=lgp.lib_genome_pair_id 
where lgp.genome_dna_id = :genomeDnaId
   and lgp.dna_library_id = :dnaLibId"
    , "genomeDnaId", genomeDnaId
    , "dnaLibId", dnaLibId
        ))
            {
                while (rs.NextRow())
                {
                    return NorveRel.SnpModels.SnpPloidFormat.OldDiploidOnly;
                }
            }

            using (var rs = QualaraDbHelper.SelectB(db, @"
select
   vlh.pos
from vcf_tile vt
   join vcf_line_head vlh on vt.head_id=vlh.head_id
where vlh.genome_dna_id = :genomeDnaId
   and vt.dna_library_id = :dnaLibId"
    , "genomeDnaId", genomeDnaId
    , "dnaLibId", dnaLibId
        ))
            {
                while (rs.NextRow())
                {
                    return NorveRel.SnpModels.SnpPloidFormat.Multiploid;
                }
            }

            return NorveRel.SnpModels.SnpPloidFormat.Undefined;
        }

        #region high res tiles
        /// <summary>
        /// Wraps selectSql with library, genome and optional region filters, ordered by pos, and
        /// builds one tile per row in the given format. The unqualified column names must resolve
        /// unambiguously among the tables selectSql joins; region is inclusive and converted to
        /// one-based bounds.
        /// </summary>
        private static IList<SnpTile> GetSnpTiles(string selectSql, NorveRel.SnpModels.SnpPloidFormat ploid, QualaraDb db, NumId dnaLibId, NumId genomeDnaId, ref bool allHighRes, bool lowRes = false, Interval region = null)
        {
            var result = new List<SnpTile>();
            var b = new SimpleQueryBuilder(selectSql);
            b.AddWhere("dna_library_id = :dnaLibId", "dnaLibId", dnaLibId);
            b.AddWhere("genome_dna_id = :genomeDnaId", "genomeDnaId", genomeDnaId);

            if (region != null)
            {
                b.AddWhere("pos between :st and :en");
                b.SetBindVar("st", region.Left + 1);
                b.SetBindVar("en", region.Right + 1);

            }
            b.OrderBy = "pos";

            // With lowRes, is_high_res is read from each row, so that column must be in
            // selectSql.
            using (var rs = QualaraDbHelper.SelectB(db
                , b.BuildSql()
                , b.BuildBindVars()
            ))
            {
                while (rs.NextRow())
                {
                    if (ploid == NorveRel.SnpModels.SnpPloidFormat.Multiploid)
                    {
                        // dnaLibId is passed, so the tile does not need a dna_library_id column in
                        // the row.
                        var tile = PopulateSnpTileMultiploid(rs, genomeDnaId, dnaLibId);

                        // Only multiploid tiles get IsHighRes set here; without lowRes they are
                        // always marked high res.
                        tile.IsHighRes = !lowRes || rs.GetBoolean("is_high_res");

                        result.Add(tile);
                    }
                    else
                    {
                        // Old-format tiles do not set IsHighRes.
                        result.Add(PopulateSnpTile(rs, genomeDnaId, dnaLibId));
                    }

                    if (lowRes)
                        allHighRes &= rs.GetBoolean("is_high_res");
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the multiploid select list whose aliases match the names
        /// PopulateSnpTileMultiploid reads, including dna_library_id so the library can come from
        /// the row; callers append the where clause.
        /// </summary>
        public static string GetSnpTileMultiploidQuery(QualaraDb db)
        {
            string s = @"select
   vlh.pos as pos
   , vt.dna_library_id as dna_library_id
   , vt.snp_count as snp_count
   , vt.block as block
   , vlh.block as headBlock";
            if (QualaraDbHelper.ColumnsExist(db, "vcf_line_head", "pos_end"))
            {
                s += ", vlh.pos_end as pos_end";
            }
            s += @"
from vcf_tile vt
join vcf_line_head vlh on vt.head_id=vlh.head_id ";
            return s;
        }

        /// <summary>
        /// Fetches, for each library, the tile whose stored start equals regionStartNucs + 1,
        /// paired by index with ploids. Mismatched or empty lists give an empty result. If all
        /// formats agree and are defined, libraries are queried in IN-list batches; otherwise each
        /// library is queried alone and any still Undefined is skipped.
        /// </summary>
        public static IList<SnpTile> GetHighResTiles(QualaraDb db, NumId genomeDnaId, IEnumerable<NumId> dnaLibIds, int regionStartNucs, ICollection<NorveRel.SnpModels.SnpPloidFormat> ploids)
        {
            var result = new List<SnpTile>();
            if (dnaLibIds == null || dnaLibIds.Count() == 0 || ploids == null || ploids.Count() == 0 || dnaLibIds.Count() != ploids.Count())
            {
                return result;
            }

            List<NumId> dnaList = dnaLibIds.ToList();
            List<NorveRel.SnpModels.SnpPloidFormat> ploidList = ploids.ToList();

            // Undefined entries are replaced by probing the database, so the uniformity test below
            // sees resolved formats where data exists.
            if (ploidList.Any(p => p == NorveRel.SnpModels.SnpPloidFormat.Undefined))
            {
                for (int i = 0; i < dnaList.Count; i++)
                {
                    if (ploidList[i] == NorveRel.SnpModels.SnpPloidFormat.Undefined)
                    {
                        ploidList[i] = GetListPloidFormat(db, genomeDnaId, dnaList[i]);
                    }
                }
            }

            bool uniform = true;
            foreach (NorveRel.SnpModels.SnpPloidFormat ploid in ploidList)
            {
                // Any entry differing from the first, or being Undefined, forces the per-library
                // path; for example [Multiploid, OldDiploidOnly] is not uniform.
                if (ploid != ploidList.First() || ploid == NorveRel.SnpModels.SnpPloidFormat.Undefined)
                {
                    uniform = false;
                    break;
                }
            }

            if (uniform)
            {
                string s = ploidList.First() == NorveRel.SnpModels.SnpPloidFormat.Multiploid ? (GetSnpTileMultiploidQuery(db)) : SnpDao.SNP_TILE_QUERY_BASE;
                s += @"
where genome_dna_id = :genomeDnaId
   and pos = :pos
   and dna_library_id in (:dnaLibIds<list(numid)>) ";

                foreach (var ids in dnaList.SplitInClause())
                {
                    using (var rs = QualaraDbHelper.SelectB(db
                                                        , s
                                                        , "genomeDnaId", genomeDnaId
                                                        , "pos", regionStartNucs + 1
                                                        , "dnaLibIds", ids.ToList()
                    ))
                    {
                        while (rs.NextRow())
                        {
                            if (ploidList.First() == NorveRel.SnpModels.SnpPloidFormat.Multiploid)
                            {
                                // A null library id makes the tile read dna_library_id from the
                                // row, which is needed because one batch covers several libraries.
                                result.Add(PopulateSnpTileMultiploid(rs, genomeDnaId, null));
                            }
                            else
                            {
                                result.Add(PopulateSnpTile(rs, genomeDnaId, null));
                            }
                        }
                    }
                }
            }
            else
            {
                // Zip pairs each library id with its format by position, relying on the equal
                // counts checked at the top.
                foreach (var dat in dnaList.Zip(ploidList, (ids, plds) => new { Id = ids, PloidFormat = plds }))
                {
                    if (dat.PloidFormat == NorveRel.SnpModels.SnpPloidFormat.Undefined) continue;
                    string s = dat.PloidFormat == NorveRel.SnpModels.SnpPloidFormat.Multiploid ? (GetSnpTileMultiploidQuery(db)) : SnpDao.SNP_TILE_QUERY_BASE;
                    s += @"
where genome_dna_id = :genomeDnaId
   and pos = :pos
   and dna_library_id = :dnaLibId ";

                    using (var rs = QualaraDbHelper.SelectB(db
                                                        , s
                                                        , "genomeDnaId", genomeDnaId
                                                        , "pos", regionStartNucs + 1
                                                        , "dnaLibId", dat.Id
                    ))
                    {
                        while (rs.NextRow())
                        {
                            if (dat.PloidFormat == NorveRel.SnpModels.SnpPloidFormat.Multiploid)
                            {
                                result.Add(PopulateSnpTileMultiploid(rs, genomeDnaId, null));
                            }
                            else
                            {
                                result.Add(PopulateSnpTile(rs, genomeDnaId, null));
                            }
                        }
                    }
                }
            }
            return result;
        }
#endregion

        /// <summary>
        /// Builds an old-format tile from a row, converting pos to zero-based; an explicit dnaLibId
        /// wins, and dna_library_id is read from the row only when it is null, so queries without
        /// that column need the parameter.
        /// </summary>
        public static SnpTile PopulateSnpTile(QualaraResultSet rs, NumId genomeDnaId, NumId? dnaLibId = null)
        {
            var m = new SnpTile(rs.GetBytes("block"))
            {
                Pos = rs.GetInt32("pos") - 1,
                GenomeDnaId = genomeDnaId,
                DnaLibraryId = dnaLibId ?? rs.GetNumId("dna_library_id"),
                SnpCount = rs.GetInt32("snp_count")
            };
            return m;
        }

        public static SnpTile PopulateSnpTileMultiploid(QualaraResultSet rs, NumId genomeDnaId, NumId? dnaLibId = null)
        {
            // pos_end is null when the column is absent or the value is null; either way the tile
            // gets no end position.
            int? pos_end = rs.HasColumn("pos_end") ? rs.GetInt32Nullable("pos_end") : null;
            // Multiploid tiles combine the header block with the per-library block; the third
            // argument tells the tile whether an end position is present.
            var rec = new SnpTile(rs.GetBytes("headBlock"), rs.GetBytes("block"), pos_end.HasValue)
            {
                Pos = rs.GetInt32("pos") - 1,
                EndPos = pos_end == null ? pos_end : pos_end - 1,
                GenomeDnaId = genomeDnaId,
                DnaLibraryId = dnaLibId ?? rs.GetNumId("dna_library_id"),
                SnpCount = rs.GetInt32("snp_count")
            };
            return rec;
        }

        /// <summary>
        /// Always returns true, so every VCF fallback guarded by it depends only on the first query
        /// coming back empty.
        /// </summary>
        public static bool VCFTablesExists(QualaraDb db)
        {
            return true;
        }
        #endregion
    }
}
