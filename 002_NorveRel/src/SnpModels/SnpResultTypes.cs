/*
 * Plain result carriers for loading scores and tiles, plus a lane-and-origin pair; each holds what
 * its constructor or setters are given without checking it.
 */
using System.Collections.Generic;
using NorveRel.QuantModels;
using Qualara.Db;

namespace NorveRel.SnpModels
{
    /// <summary>
    /// Unlike GenotypeKey, this struct defines no equality or hashing of its own and its properties
    /// are settable.
    /// </summary>
    public struct LaneOriginId: CommonModels.ILaneWithOrigin
    {
        public NumId LaneId { get; set; }
        public CommonModels.Origin Origin { get; set; }

        public LaneOriginId(NumId laneId, CommonModels.Origin origin)
        {
            LaneId = laneId;
            Origin = origin;
        }
    }
    
    public class LoadScoresResult
    {
        public NormScale Scale { get; set; }
        public IDictionary<int, float> Scores { get; set; }
        public bool IsQualitative { get; set; }

        public LoadScoresResult()
        {
        }

        /// <summary>
        /// IsQualitative is left false by this constructor.
        /// </summary>
        public LoadScoresResult(IDictionary<int, float> scores, NormScale scale)
        {
            Scale = scale;
            Scores = scores;
        }
    }
    
    public class LoadTilesResult
    {
        public LowResSnpModel LowResTiles { get; set; }
        public LowResCoverageModel LowResCoverage { get; set; }
        public bool SnpTilesLoaded { get; set; }
        public bool CoverageLoaded { get; set; }

        /// <summary>
        /// The two flags are stored as given and are independent of whether the matching model is
        /// null.
        /// </summary>
        public LoadTilesResult(LowResSnpModel lowResTiles, LowResCoverageModel lowResCoverage, bool snpTilesLoaded, bool coverageLoaded)       
        {
            LowResTiles = lowResTiles;
            LowResCoverage = lowResCoverage;
            SnpTilesLoaded = snpTilesLoaded;
            CoverageLoaded = coverageLoaded;
        }

        public LoadTilesResult()
        {
        }
    }
}
