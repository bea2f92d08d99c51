using Qualara.Common;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap {
    /// <summary>
    /// Info about the earlier MM selection zoom event, 
    /// used for the zoom-out MM-selection call
    /// </summary>
    public class MultiMapZoomInfo {

        public readonly IMultiMapStage Stage;
        public readonly IVarietyLine Line;
        public readonly IntervalD ZoomRegion;

        /// <summary>
        /// No argument is checked here; IsValid reports missing parts afterwards.
        /// </summary>
        public MultiMapZoomInfo(IMultiMapStage stage, IVarietyLine line, IntervalD zoomRegion) {
            Stage = stage;
            Line = line;
            ZoomRegion = zoomRegion;
        }

        /// <summary>
        /// Only stages, lines and regions that are present and a region that is itself valid count,
        /// so a caller can pass null parts and test this once instead of checking each field.
        /// </summary>
        public bool IsValid =>
            Stage != null
            && Line != null
            && ZoomRegion != null
            && ZoomRegion.IsValid;
    }
}
