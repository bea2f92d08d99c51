/*
 * Provides marker tiles 1,500,000 nucleotides wide for one dense marker track model and track id,
 * passing an optional bucket to the base. New tiles start EMPTY and load their own data.
 * Discarding a tile replaces it with a COMPRESSED copy whose cloned marker data is compressed.
 */
#region

using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using Garvanor.Tracks;

#endregion

namespace Garvanor.Tiles.Marker
{
    public class MarkerTileProvider : GarvanorTileProvider<MarkerTrackTile>
    {
        public readonly DenseBpMarkerTrackModel TrackModel;

        public MarkerTileProvider(DenseBpMarkerTrackModel trackModel, NumId trackId,
                                  IBucket tileBucket = null) : base(1500000, tileBucket)
        {
            TrackModel = trackModel;
            TrackId = trackId;
        }

        internal NumId TrackId { get; private set; }

        protected internal override MarkerTrackTile CreateTile(Qualara.Common.Interval nucRange, MarkerTrackTile prototype)
        {
            return new MarkerTrackTile(nucRange, prototype, TileStatus.EMPTY);
        }

        protected override void DiscardTile(MarkerTrackTile tile)
        {
            MarkerTrackTile newTile;
            lock (tile.SyncRoot)
                newTile = new MarkerTrackTile(tile.NucRange, tile, TileStatus.COMPRESSED);

            lock (SyncRoot)
                ReplaceTile(tile, newTile);
        }
    }
}
