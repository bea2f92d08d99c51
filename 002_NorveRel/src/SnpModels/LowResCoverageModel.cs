/*
 * Low-resolution coverage for one DNA library, binned at the fixed coverage bin size passed to the
 * base model.
 */
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.QuantModels;

namespace NorveRel.SnpModels
{
    public class LowResCoverageModel : LowResQuantModel
    {
        public NumId DnaLibraryId { get; set; }

        public LowResCoverageModel(NumId dnaLibraryId, System.Collections.Generic.Dictionary<int, SumMaxBin> coverage) : base(coverage, Snps.COVERAGE_BIN_SIZE)
        {
            DnaLibraryId = dnaLibraryId;
        }

        /// <summary>
        /// Empty model with bin size 0 and a default library id.
        /// </summary>
        public LowResCoverageModel() : base(new System.Collections.Generic.Dictionary<int, SumMaxBin>(), 0)
        {
        }
    }
}
