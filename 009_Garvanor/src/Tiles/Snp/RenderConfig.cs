/*
 * Groups the options, selections and working collections for rendering SNP lanes, and can order
 * lanes by their combined distance.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.SnpModels;
using Garvanor.Tracks.Snp;

namespace Garvanor.Tiles.Snp {
    internal class RenderConfig {
        public SnpRenderOptions Options;
        public IList<GenotypeItem> SelectedGenotypes;
        public IList<NumId> OrderedLanes;

        /// <summary>
        /// Maps lane id to distance; GetLanesByDistanceOrder sorts its keys by these values.
        /// </summary>
        public readonly QualaraDictionary<NumId, float> ComboDistanceMap;

        public readonly IList<NgsBaseChromModel> Chromosomes;
        public readonly IList<NumId> SelectedGenomeDnaIds;
        internal readonly LinkedSet<NumId> DelayedLanes;
        internal readonly KeyValueCollector<ChromLaneKey, float> DistanceCollector;

        /// <summary>
        /// Options and SelectedGenotypes start null; every collection starts empty.
        /// </summary>
        public RenderConfig() {
            Options = null;
            SelectedGenotypes = null;
            DelayedLanes = new LinkedSet<NumId>();
            OrderedLanes = new List<NumId>();
            ComboDistanceMap = new QualaraDictionary<NumId, float>();
            Chromosomes = new List<NgsBaseChromModel>();
            SelectedGenomeDnaIds = new List<NumId>();
            DistanceCollector = new KeyValueCollector<ChromLaneKey, float>();
        }

        /// <summary>
        /// Sorts ascending by distance, e.g. {a: 0.7, b: 0.2} gives [b, a]; an empty map gives an
        /// empty list.
        /// </summary>
        public IList<NumId> GetLanesByDistanceOrder() => (from kvp2 in ComboDistanceMap orderby kvp2.Value select kvp2.Key).ToList();
    }
}
