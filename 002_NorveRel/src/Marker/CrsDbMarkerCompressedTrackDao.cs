using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CompressedDataBlock;

namespace NorveRel.Marker {
    /// <summary>
    /// Every method returns null rather than an empty list when the table is missing, so callers
    /// can tell that compressed markers are not supported from an empty result.
    /// </summary>
    public class CrsDbMarkerCompressedTrackDao : CrsDbDao, IMarkerCompressedTrackDao, IDao {
        /// <summary>
        /// The first check is cached for the life of this instance. A table created later by
        /// CrsDbMarkerCompressed.CreateTable is not seen until a new instance is made.
        /// </summary>
        private bool? tableExist;

        /// <summary>
        /// Whether the track data table exist in database
        /// </summary>
        private bool TableExist() {
            if (!tableExist.HasValue) {
                using (IQualaraDbConnection conn = OpenConnection(true)) {
                    tableExist = CrsDbMarkerCompressed.TableExist(conn.Db);
                }
            }
            return tableExist.Value;
        }

        /// <summary>
        /// Whether can load compressed markers (whether table exist in database)
        /// </summary>
        /// <returns>Whether can load compressed markers</returns>
        public bool CanLoadCompressedMarkers() {
            return TableExist();
        }

        /// <summary>
        /// Get compressed data from the given track
        /// </summary>
        /// <param name="mapSetId">Map set id</param>
        /// <param name="trackId">Track id</param>
        /// <param name="excludePackIds">List of CompressedDataBlocksPack::Id to be excluded</param>
        /// <returns>List of CompressedDataBlocksPack</returns>
        public IList<CompressedDataBlocksPack> GetCompressedDataForTrack(NumId mapSetId, NumId trackId,
            IList<NumId> excludePackIds) {
            if (!TableExist()) {
                return null;
            }
            var data = new List<CompressedDataBlocksPack>();
            using (IQualaraDbConnection conn = OpenConnection(true)) {
                // A null trackName is passed, so packs are matched only by map set and track id
                // range.
                foreach (CompressedDataBlocksPack cdp in CrsDbMarkerCompressed.GetCompressedTrackData(conn.Db, mapSetId, trackId, null, excludePackIds)) {
                    data.Add(cdp);
                }
            }
            return data;
        }

        /// <summary>
        /// Gets all compressed tracks for the given track name
        /// </summary>
        /// <param name="mapSetId">Map set id</param>
        /// <param name="trackName">Track name</param>
        /// <param name="excludePackIds">List of CompressedDataBlocksPack::Id to be excluded</param>
        public IList<CompressedDataBlocksPack> GetCompressedDataForTracksWithName(NumId mapSetId, string trackName,
            IList<NumId> excludePackIds) {
            if (!TableExist()) {
                return null;
            }
            var data = new List<CompressedDataBlocksPack>();
            using (IQualaraDbConnection conn = OpenConnection(true)) {
                // This calls the overload without trackId. An empty trackName drops the name
                // filter and returns all packs of the map set.
                foreach (CompressedDataBlocksPack cdp in CrsDbMarkerCompressed.GetCompressedTrackData(conn.Db, mapSetId, trackName, excludePackIds)) {
                    data.Add(cdp);
                }
            }
            return data;
        }
    }
}
