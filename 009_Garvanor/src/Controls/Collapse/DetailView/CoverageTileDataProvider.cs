/*
 * Supplies coverage data for high-resolution quant rendering. GetTiles pulls the coverage tiles
 * for a range from the track's tile provider. CreateRenderArgs wraps the ready ones in a
 * CompositeMap for one lane, alongside the chromosome and local peak scales. CompositeMap answers
 * lookups by walking its tiles in list order, taking each tile's SyncRoot lock and skipping any
 * tile that is no longer ready.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using NorveRel.SnpModels;
using JetBrains.Annotations;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles.Quant;
using Garvanor.Tracks.Quant;

namespace Garvanor.Controls.Collapse.DetailView;

public class CoverageTileDataProvider : IQuantDataProvider {

  public object GetTiles([NotNull] QuantTrackModel trackModel, [NotNull] Interval nucRange) {
    return trackModel.TileProvider.GetTiles(nucRange).OfType<CoverageTile>().ToList();
  }

  public HighResRenderArgs CreateRenderArgs(
      [NotNull] QuantTrackModel trackModel,
      [NotNull] IQuantLaneModel laneModel,
      [NotNull] object tiles,
      [NotNull] Interval tileNucRange,
      [NotNull] Interval visibleNucRange) {
    // Expects the list produced by GetTiles; the tile provider cast below likewise requires the
    // track to use a CoverageTileProvider.
    var coverageTiles = (IEnumerable<CoverageTile>)tiles;
    return new HighResRenderArgs {
      ChromosomeScale = trackModel.ChromosomePeakScale,
      LocalScale = ((CoverageTileProvider)trackModel.TileProvider).GetLocalPeakScale(visibleNucRange),
      NucRange = tileNucRange,
      QuantData = new CompositeMap(
          coverageTiles.Where(t => t.IsReady).ToList(),
          laneModel.LaneId),
    };
  }

  internal class CompositeMap : INucQuantLookup {
    private readonly IList<CoverageTile> orderedTiles;
    private readonly Qualara.Db.NumId laneId;

    public CompositeMap(IList<CoverageTile> orderedTiles, Qualara.Db.NumId laneId) {
      this.orderedTiles = orderedTiles;
      this.laneId = laneId;
    }

    public bool TryGetValue<T>(int key, out T value) {
      foreach (CoverageTile tile in orderedTiles) {
        lock (tile.SyncRoot) {
          if (!tile.IsReady) continue;
          CoverageSubLane lane = (CoverageSubLane)tile.GetLane(laneId);
          // The first tile in list order that holds the key wins, so where tiles overlap the
          // earlier one supplies the value.
          if (lane != null && lane.Coverage.TryGetValue(key, out value)) return true;
        }
      }
      value = default;
      return false;
    }

    public IEnumerable<KeyValuePair<int, T>> GetCoverage<T>(Interval viewportNucs) {
      foreach (CoverageTile tile in orderedTiles) {
        IList<KeyValuePair<int, T>> coverage = null;
        lock (tile.SyncRoot) {
          if (!tile.IsReady) continue;
          CoverageSubLane lane = (CoverageSubLane)tile.GetLane(laneId);
          if (lane != null) {
            // Copied into a list while locked, so the yield below runs outside the lock and a
            // caller never holds a tile's lock between items.
            coverage = lane.Coverage.GetCoverage<T>(viewportNucs).ToList();
          }
        }
        if (coverage != null) {
          foreach (KeyValuePair<int, T> c in coverage) {
            yield return c;
          }
        }
      }
    }
  }
}
