/*
 * Static read access to stored coverage, keyed either by a library-genome pair id or by a DNA
 * library id plus a genome DNA id. Most methods open their own QualaraDb from ConnectionString,
 * hand the query to SnpDao and dispose the connection before returning. The overloads that take a
 * QualaraDb run on the caller's connection, so several queries can share one. NgsDb converts
 * between the pair id and the library/genome form where a query needs the other one.
 */
using System;
using System.Collections.Generic;
using Qualara;
using Qualara.Cache;
using Qualara.Common;
using Qualara.Db;
using NorveRel.SnpModels;
using JetBrains.Annotations;

namespace NorveRel.Snp
{
	public class CoverageDb : MapDb
	{
        public static void AppendCoverage([NotNull] IDictionary<int, byte> coverage, NumId dnaLibraryId, NumId genomeDnaId, [CanBeNull] Interval oldRegionNucs, [NotNull] Interval newRegionNucs)
        {
            // object.Equals returns false when only one side is null, so a null old region never
            // matches and the first call always decodes. An unchanged region returns before any
            // connection is opened. The old region serves only this check, and the whole new
            // region is requested.
            if (object.Equals(oldRegionNucs, newRegionNucs)) return;

            using(var db = new QualaraDb(ConnectionString))
            {
                var libGenomePairId = NgsDb.GetLibGenomePairId(genomeDnaId, dnaLibraryId);
                // The caller's dictionary is handed to SnpDao to fill, and nothing is returned.
                SnpDao.DecodeCoverage(db, libGenomePairId, newRegionNucs, coverage);
            }
        }

        public static IDictionary<NumId, LowResCoverageModel> GetLowResCoverage(IEnumerable<NumId> dnaLibraryIds, NumId genomeDnaId)
        {
            // This is the only overload in this class that opens its connection read-only.
            using (var db = new QualaraDb(ConnectionString, readOnly: true))
            {
                return GetLowResCoverage(db, dnaLibraryIds, genomeDnaId);
            }
        }

        public static IDictionary<NumId, LowResCoverageModel> GetLowResCoverage(QualaraDb db, IEnumerable<NumId> dnaLibraryIds, NumId genomeDnaId)
        {
            var coverage = new Dictionary<NumId, LowResCoverageModel>();

            foreach (var dnaLibraryId in dnaLibraryIds)
            {
                var lowResCoverage = new LowResCoverageModel(dnaLibraryId, SnpDao.GetLowResCoverage(db, dnaLibraryId, genomeDnaId));

                // A library with no bins is left out, so callers see a missing key rather than an
                // empty model. For example, three ids where one has no data give two entries. A
                // repeated id overwrites its earlier entry.
                if (lowResCoverage.Bins.Count > 0)
                {
                    coverage[dnaLibraryId] = lowResCoverage;
                }
            }

            return coverage;
        }

        public static LowResCoverageModel GetLowResCoverage(NumId dnaLibraryId, NumId genomeDnaId)
        {
            using(var db = new QualaraDb(ConnectionString))
            {
                return new LowResCoverageModel(dnaLibraryId, SnpDao.GetLowResCoverage(db, dnaLibraryId, genomeDnaId));
            }
        }

        public static LowResCoverageModel GetLowResCoverage(NumId libGenomePairId)
        {
            using(var db = new QualaraDb(ConnectionString))
            {
                // The library id is looked up first so the model can carry it, while the coverage
                // itself is fetched by pair id.
                var dnaLibraryId = NgsDb.GetDnaLibraryId(libGenomePairId);
                return new LowResCoverageModel(dnaLibraryId, SnpDao.GetLowResCoverage(db, libGenomePairId));
            }
        }

        public static SumMaxBin GetGlobalMaxCoverage(NumId libGenomePairId)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                SumMaxBin maxBin;
                // GetMaxCoverage reports success through its return value, and a false result
                // becomes null, so callers must handle a missing maximum.
                return SnpDao.GetMaxCoverage(db, libGenomePairId, out maxBin) ? maxBin : null;
            }
        }

        public static SumMaxBin GetGlobalMaxCoverage(NumId dnaLibraryId, NumId genomeDnaId)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                SumMaxBin maxBin;
                return SnpDao.GetMaxCoverage(db, dnaLibraryId, genomeDnaId, out maxBin) ? maxBin : null;
            }
        }

        public static byte[] GetCompressedCoverage(NumId genomeDnaId, NumId dnaLibraryId, Interval nucRange)
        {
            using(var db = new QualaraDb(ConnectionString))
            {
                return SnpDao.GetCompressedCoverage(db, genomeDnaId, dnaLibraryId, nucRange);
            }
        }

        /// <summary>(covResult, forFullNucRange) Tuple</summary>
        public static IDictionary<NumId, Tuple<byte[],bool>> GetCompressedCoverage(NumId genomeDnaId, Interval nucRange, IEnumerable<NumId> dnaLibraryIds)
        {
            using (var db = new QualaraDb(ConnectionString))
            {
                return SnpDao.GetCompressedCoverage(db, genomeDnaId, nucRange, dnaLibraryIds);
            }
        }

        public static byte GetLocalMaxCoverage(NumId genomeDnaId, IList<NumId> dnaLibraryIds, Interval nucRange)
        {
            using(var db = new QualaraDb(ConnectionString))
            {
                // Returns a byte directly from SnpDao rather than a SumMaxBin, so there is no null
                // case here.
                return SnpDao.GetMultiMaxCoverage(db, genomeDnaId, dnaLibraryIds, nucRange);
            }
        }

        public static SumMaxBin GetGlobalMaxCoverage(QualaraDb db, NumId genomeDnaId, ICollection<NumId> dnaLibraryIds)
        {
            SumMaxBin maxBin;
            // Same null-on-failure rule as the other overloads, but on the caller's connection,
            // which is left open.
            if (!SnpDao.GetMaxCoverage(db, dnaLibraryIds, genomeDnaId, out maxBin)) return null;
            return maxBin;
        }
    }
}
