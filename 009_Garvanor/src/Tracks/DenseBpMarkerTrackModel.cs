/*
 * Holds dense marker data for a track: a tile provider built for the track id, light marker
 * intervals and a high-resolution histogram. MergeTrackData accepts only high-resolution blocks,
 * and only while the track is not yet loaded. From such a block it takes markers, histogram and
 * duplicate ids together and sums the histogram bins into ElementCount. Balloons reuse
 * GenericBpTrackModel.CreateMarkerBalloon.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Marker;
using NorveRel.Plate;
using NorveRel.Tracks;
using Qualara.Db;
using LandaNor.Balloon;
using Garvanor.IoC;
using Garvanor.Tiles.Marker;

namespace Garvanor.Tracks
{
    [TrackType(TrackType.DENSE_BP_MARKER_TRACK)]
    public class DenseBpMarkerTrackModel : TrackModel
    {
        public MarkerTileProvider TileProvider { get; private set; }
        public IList<LightMarkerIntervalModel> LightMarkers { get; private set; }
        public IMarkerDao MarkerDao { get; set; }
        public IDictionary<int, int> HighResHistogram;

        public DenseBpMarkerTrackModel(TrackInfo info, MapModel mapModel) : base(info, mapModel) {
            TrackType = TrackType.DENSE_BP_MARKER_TRACK;
            // Fetched once at construction; the public setter lets it be replaced afterwards.
            MarkerDao = Hades.Get<IMarkerDao>();
            // A track without an id passes NumId.INVALID_ID to the tile provider.
            TileProvider = new MarkerTileProvider(this, info.TrackId ?? NumId.INVALID_ID);
        }

        public override void MergeTrackData(ITrackData trackData) {
            var denseTrack = trackData as DenseBpMarkerTrackData;
            if (denseTrack == null) return;

            lock (SyncRoot) {
                if (denseTrack.HasHighRes && !IsLoaded) {
                    LightMarkers = denseTrack.Markers;
                    HighResHistogram = denseTrack.HighResHistogram;
                    if (HighResHistogram != null) {
                        // Example: bins {0:3, 1:5} give ElementCount 8; without a histogram the
                        // count keeps its previous value.
                        ElementCount = HighResHistogram.Sum(x => x.Value);
                    }
                    DuplicateMarkerIds = denseTrack.DuplicateMarkerIds;
                }
            }
        }

        public override Balloon CreateBalloon(Point mouseLocation, object dto, Balloon currentBalloon)
        {
            // A DTO that is not a GenericBpBalloonDto makes CreateMarkerBalloon return null, which
            // falls through to the base balloon.
            return GenericBpTrackModel.CreateMarkerBalloon(MapModel, mouseLocation, dto, currentBalloon) ?? base.CreateBalloon(mouseLocation, dto, currentBalloon);
        }
    }
}
