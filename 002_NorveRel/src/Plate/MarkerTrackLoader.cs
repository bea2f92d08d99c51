/*
 * Validates marker track descriptions and loads their high-resolution data as GenericBpTrackData.
 * Loading first asks MarkerMappingsStore for a compressed mappings block for the track and returns
 * it still compressed. Only when no block is found, or reading one fails, does it query the
 * database for intervals, passing the requested range. It adjusts those intervals when the map's
 * distance unit is base pairs.
 */
using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.CompressedDataBlock;
using NorveRel.CompressedDataBlock.Marker;
using NorveRel.Marker;

namespace NorveRel.Plate
{
    public class MarkerTrackLoader : ITrackLoader
    {
        protected readonly Maps.TrackType TrackType;
        public MarkerMappingsStore MarkerMappingsStore { get; set; }
        public IErrorLogger ErrorLogger { get; set; }

        public MarkerTrackLoader(Maps.TrackType trackType)
        {
            TrackType = trackType;
        }


        /// <summary>
        /// Throws ArgumentException unless the track type string matches this loader's type,
        /// OrderNo is positive and the name is non-empty; ValidateTrackId runs first.
        /// </summary>
        public void Validate(IMapItem mapItem, TrackInfo trackInfo)
        {
            this.ValidateTrackId(trackInfo);
            if (!Equals(Maps.TrackTypeFromString(trackInfo.TrackType), TrackType))
                throw new ArgumentException("Track type should be " + TrackType, "trackInfo");
            if (trackInfo.OrderNo <= 0)
                throw new ArgumentException("OrderNo must be > 0", "trackInfo");
            if (String.IsNullOrEmpty(trackInfo.Name))
                throw new ArgumentException("Name should not be empty", "trackInfo");
        }


        public virtual ITrackData LoadHighRes(IQualaraDbConnection conn, IQualaraDbFactory connFactory, IMapItem mapItem, TrackInfo trackInfo, Interval nucRange = null)
        {
            NumId trackId = trackInfo.TrackId.Value;
            var block = LoadCompressedMappingsBlock(trackId);
            if (block != null)
            {
                // Compressed before its type and bytes are taken, so the returned track holds only
                // the compressed form; NucRange is not set on this path.
                block.Compress();
                return new GenericBpTrackData
                {
                    CompressedMappingsBlockType = block.GetBlockType(),
                    CompressedMappingsBlockBytes = block.CompressedData,
                    CacheCategory = trackInfo.ToCacheCategory()
                };
            }
            IList<MarkerIntervalModel> intervals = LoadMarkerIntervals(conn, trackId, nucRange);
            String distanceUnit = mapItem == null ? null : mapItem.DistanceUnit;
            // Only maps whose distance unit parses as BP_DU have AdjustForBp applied, each result
            // replacing its interval in the list.
            if (!String.IsNullOrEmpty(distanceUnit) && Maps.DistanceUnitFromDbString(distanceUnit) == Maps.DistanceUnitTypes.BP_DU)
            {
                for (int i = 0; i < intervals.Count; i++)
                    intervals[i] = intervals[i].AdjustForBp();
            }            
            return new GenericBpTrackData
            {
                Intervals = intervals,
                NucRange = nucRange,
                CacheCategory = trackInfo.ToCacheCategory()
            };
        }

        /// <summary>
        /// Fills a new list from MapDb for the track, passing nucRange through.
        /// </summary>
        protected IList<MarkerIntervalModel> LoadMarkerIntervals(IQualaraDbConnection conn, NumId trackId, Interval nucRange)
        {
            var intervals = new List<MarkerIntervalModel>();
            MapDb.LoadMarkerIntervals(conn.Db, trackId, intervals, nucRange);
            return intervals;
        }

        /// <summary>
        /// Returns the first block in the track's packs that belongs to trackId and passes header
        /// validation. Returns null when the store is missing, cannot load compressed markers, or
        /// has no such block.
        /// </summary>
        protected IMarkerMappingCompressedDataBlock LoadCompressedMappingsBlock(NumId trackId)
        {
            if (MarkerMappingsStore != null && MarkerMappingsStore.CanLoadCompressedMarkers())
            {
                try
                {
                    foreach (var pack in MarkerMappingsStore.LoadTrackPacks(trackId, null))
                    {
                        DataBlocksPack dataPack = pack.UncompressToDataBlocksPack();
                        if (dataPack != null)
                        {
                            IMarkerMappingCompressedDataBlock block = dataPack.GetBlockWithTrackId(trackId) as IMarkerMappingCompressedDataBlock;

                            if (block != null)
                            {
                                block.ValidateCompressedHeader();
                                return block;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a failed header check, is logged and becomes null, so
                    // LoadHighRes falls back to the database.
                    ErrorLogger.LogError("Failed to decompress marker block", e);
                }
            }
            return null;
        }
    }
}
