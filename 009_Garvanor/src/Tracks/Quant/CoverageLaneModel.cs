/*
 * A coverage lane that counts as loaded from construction. It holds either a pre-loaded low-res
 * coverage model or an empty one, so Load and LoadLowResCoverage never fetch anything.
 * LoadNucRange reads per-position coverage for a range from CoverageDb into a sparse byte list.
 * FormatMagnitude turns a byte magnitude into a grouped read count.
 */
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.QuantModels;
using NorveRel.Snp;
using NorveRel.SnpModels;

namespace Garvanor.Tracks.Quant {
    public class CoverageLaneModel : QuantLaneModel {
        public string FullName { get; private set; }

        public CoverageLaneModel(NumId genomeDnaId, NumId dnaLibraryId, string name, LowResQuantModel preLoadedCoverage = null, string fullName = "")
            : base(genomeDnaId, dnaLibraryId, name) {
            LowResHeatMap = preLoadedCoverage;
            IsLoaded = true;
            if (LowResHeatMap == null) {
                // With no pre-loaded coverage, an empty bin map keyed by the DNA library id stands
                // in, so LowResHeatMap is never null.
                LowResHeatMap = new LowResCoverageModel(dnaLibraryId, new Dictionary<int, SumMaxBin>());
            }
            // A null or empty fullName falls back to the short name.
            FullName = string.IsNullOrEmpty(fullName) ? name : fullName;
        }

        public override bool Load() {
            return true;
        }

        protected override LowResQuantModel LoadLowResCoverage() {
            return null;
        }

        public object LoadNucRange(Interval nucRange) {
            var coverages = new SparseSortedList<byte>();
            // Passes the lane's DNA library id, the genome DNA id, the currently loaded range and
            // the requested range, and fills the list in place.
            CoverageDb.AppendCoverage(coverages, LaneId, GenomeDnaId, LoadedNucRange, nucRange);
            return coverages;
        }

        public override string FormatMagnitude(double magnitude) {
            // The magnitude is cast to byte, which drops any fraction before the read-count
            // lookup. "###,###" prints a count of 0 as an empty string and 1234567 as 1,234,567 in
            // a culture that groups with commas.
            return string.Format("{0:###,###}", NorveRel.Snp.SnpDao.GetReadCount((byte) magnitude));
        }
    }
}
