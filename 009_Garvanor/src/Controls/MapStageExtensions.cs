using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Match;
using NorveRel.MultiMap;
using System.Collections.Generic;

namespace Garvanor.Controls {
	public static class MapStageExtensions {
		private const double EXTRA_MAP_ZOOM_FACTOR = 0.1; // 10%

		public static void ShowAndPin(this IMapStage mapStage, IMapItem map, IntervalD zoomRegion = null, IList<NumId> tracksToUnhide = null) {
			mapStage.SetMapPinned(map.MapId, true);
			mapStage.ShowMap(new ShowMapInfo(map) { ZoomRegion = zoomRegion, TracksToUnhide = tracksToUnhide });
		}

		/// <summary>
		/// The zoom region should give us a wider view of the map (+/- 10% of the length of the map) with the point in the middle.
		/// But if the point is near the start of the map (or zoom too close), we need to shift it around so the entire zoom region is still within the map.
		/// </summary>
		public static IntervalD GetZoomRegionAroundPoint(double minCoord, double mapLength, double coord) {
			// The window extends this amount on each side of the point, so its width is 20% of the
			// map length: a map of length 200 gives a half-width of 20.
			double extraZoomAmount = mapLength * EXTRA_MAP_ZOOM_FACTOR;
			var zoomRegion = new IntervalD(coord - extraZoomAmount, coord + extraZoomAmount);
			// Clamps to the map bounds. For minCoord 0, length 200, coord 5, the interval -15..25
			// is trimmed at the map start.
			zoomRegion.TrimWithin(minCoord, minCoord + mapLength);
			return zoomRegion;
		}

		public static IntervalD GetZoomRegionAroundPoint(IMapItem map, double coord) =>
			GetZoomRegionAroundPoint(map.Start.GetValueOrDefault(), map.GetLength(), coord);

		public static IntervalD GetZoomRegionAroundPoint(IVarietyLine line, double coord) =>
			GetZoomRegionAroundPoint(line.MinCoord, line.Length, coord);
	}
}
