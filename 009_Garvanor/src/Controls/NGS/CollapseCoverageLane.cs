using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Qualara.Db;
using Garvanor.Controls.Collapse;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles;
using Garvanor.Tiles.Quant;
using Garvanor.Tracks.Quant;

namespace Garvanor.Controls.NGS
{
    /// <summary>
    /// Maintains rendering metadata and tiles for a given coverage lane model. 
    /// The tile system loads coverage tiles and serializes them to the database.
    /// </summary>
    public class CollapseCoverageLane : CollapseTiledLane
    {
        /// <summary>
        /// Create a new lane from the given model, container control (parent) and label
        /// </summary>
        /// <param name="model"></param>
        /// <param name="parentContainer"></param>
        /// <param name="label"></param>
        public CollapseCoverageLane(CoverageLaneModel model, CollapseContainerControl parentContainer, string label)
            : base(model, parentContainer, label)
        {
            FullName = model.FullName;
        }


        /// <summary>
        /// Get the coverage sub-lanes within the tiles in range. Coverage tiles do not support peak lanes but
        /// contain a separate parallel list of coverage sub-lanes for that purpose. Return a filtered subset of 
        /// this array containing only available SubLanes. Tiles may not be ready.
        /// </summary>
        /// <param name="tilesInRange"></param>
        /// <returns></returns>
        protected override IEnumerable<QuantSubLane> GetTileSubLanesInRange(IEnumerable<TileInfo> tilesInRange)
        {
            // An invalid lane id marks the combined peak lane, which reads each tile's PeakLane
            // instead of a per-library lane.
            var peakLane = !Model.LaneId.IsValid;

            // Combine data from multiple tiles that need to be joined into one field of view, filtering for only non-null lanes
            return tilesInRange.Select(tileInfo => tileInfo.Tile).Where(tile => tile.IsReady).Cast<CoverageTile>().Select(tile => peakLane ? tile.PeakLane : tile.GetLane(Model.LaneId)).Where(lane => lane != null).OfType<QuantSubLane>();
        }
    }
}
