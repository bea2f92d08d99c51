/*
 * A coverage lane with an unknown DNA library id and empty low-res coverage. CoverageTrackModel
 * uses it as its "Max" combined lane.
 */
using EvvoLia;
using Qualara.Db;
using NorveRel.QuantModels;

namespace Garvanor.Tracks.Quant {
    public class SynthCoverageLaneModel : CoverageLaneModel {
        public SynthCoverageLaneModel(NumId genomeDnaId, string name)
            : base(genomeDnaId, BioConstants.UNKNOWN_ID, name) {
        }

        protected override LowResQuantModel LoadLowResCoverage() {
            return null;
        }
    }
}
