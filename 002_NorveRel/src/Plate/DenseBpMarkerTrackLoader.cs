/*
 * Loads high-resolution data for dense base-pair marker tracks. It first looks for a stored
 * compressed mappings block for the track and returns that block in compressed form. If there is
 * no block, it instead builds a histogram from the annotation database.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.CompressedDataBlock;
using NorveRel.CompressedDataBlock.Marker;
using System.Collections.Generic;

namespace NorveRel.Plate
{
    public class DenseBpMarkerTrackLoader : MarkerTrackLoader
    {
        public DenseBpMarkerTrackLoader()
            : base(TrackType.DENSE_BP_MARKER_TRACK)
        {
        }

        public override ITrackData LoadHighRes(IQualaraDbConnection conn, IQualaraDbFactory connFactory,
            IMapItem mapItem, TrackInfo trackInfo, Interval nucRange = null)
        {
            var trackId = trackInfo.TrackId.Value;

            var block = LoadCompressedMappingsBlock(trackId);
            if (block != null)
            {
                // The block is compressed before CompressedData is read, so the returned bytes are
                // compressed, and the block type is sent with them so they can be decoded.
                block.Compress();
                return new DenseBpMarkerTrackData
                {
                    CompressedMappingsBlockType = block.GetBlockType(),
                    CompressedMappingsBlockBytes = block.CompressedData,
                    HighResLoaded = true
                };
            }

            var res = new Dictionary<int, int>();
            // Fallback when no block exists: the call fills res in place at the high-resolution
            // bin size. HighResLoaded is set on both paths, so either result counts as a completed
            // high-res load.
            AnnotDb.FillBpTrackHistogram(conn.Db, trackId, res, DenseBpMarkerTrackData.HISTOGRAM_BIN_SIZE_HIGH);

            return new DenseBpMarkerTrackData { HighResHistogram = res, HighResLoaded = true };
        }
    }
}
