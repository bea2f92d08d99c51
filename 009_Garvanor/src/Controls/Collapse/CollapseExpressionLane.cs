/*
 * Expression lane that draws from ready expression tiles, taking this lane's sub-lane from each
 * tile on the control or treatment side chosen by the owning panel.
 */
using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles;
using Garvanor.Tiles.Quant;
using Garvanor.Tracks.Quant;

namespace Garvanor.Controls.Collapse {
  public class CollapseExpressionLane : CollapseTiledLane {
    public CollapseExpressionLane(IQuantLaneModel model, [NotNull] CollapseContainerControl parentContainer, string label)
      : base(model, parentContainer, label) {
    }

    protected override IEnumerable<QuantSubLane> GetTileSubLanesInRange(IEnumerable<TileInfo> tilesInRange) {
      // Assumes the parent panel is a CollapseExpressionPanel; tiles that are not ready, or hold
      // no sub-lane for this lane id, are skipped.
      bool isControl = ((CollapseExpressionPanel) ParentPanel).IsControl;
      return tilesInRange
        .Select(tileInfo => tileInfo.Tile)
        .Where(tile => tile.IsReady)
        .Cast<ExpressionTile>()
        .Select(tile => tile.GetLane(Model.LaneId, isControl))
        .Where(lane => lane != null)
        .Cast<QuantSubLane>();
    }
  }
}
