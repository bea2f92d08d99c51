/*
 * Serves export data through a cache-backed store that forwards to the settable ExportDao, which
 * must be set before any call. Dynamic columns and row counts for map-set and single-track sources
 * go through the inherited load-and-index helpers, keyed by map-set or map id plus an item key
 * whose string names the query; ID-list sources go straight to the DAO every time. The other calls
 * are plain pass-throughs. The private key classes carry the track type and request so the loader
 * lambdas can rebuild the DAO call from the key.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using NorveRel.DataStore;
using Qualara.DataStore;

namespace NorveRel.Export
{
    public class ExportStore : CacheBackedStore
    {
        public IExportDao ExportDao { get; set; }

        public ICollection<IExportDataColumn> GetDynamicColumns(TrackType trackType, IExportRequest request, ICancellableTask status = null) {
            // The key is built before the switch, so the request and its ExportSourceInfo must be
            // non-null even for ID-list requests; an unknown source type returns null.
            LoadDynamicColumnsKey key = new LoadDynamicColumnsKey(trackType, request);
            switch (request.ExportSourceInfo.SourceType) {
                case ExportSourceType.MAP_SET:
                    // The loader calls the DAO with the key's track type and request but with the
                    // status given to this call.
                    return LoadAndIndexByMapSetIfNeeded(request.ExportSourceInfo.MapSetId, key, k => ExportDao.GetDynamicColumns(k.TrackType, k.Request, status));
                case ExportSourceType.SINGLE_TRACK:
                    return LoadAndIndexByMapIfNeeded(request.ExportSourceInfo.MapId, key, k => ExportDao.GetDynamicColumns(k.TrackType, k.Request, status));
                case ExportSourceType.ID_LIST:
                    return ExportDao.GetDynamicColumns(trackType, request, status);
                default:
                    return null;
            }
        }

        public IEnumerable<ExportRow> GetRows(TrackType trackType, IExportRequest request, ICancellableTask status = null) {
            return ExportDao.GetRows(trackType, request, status);
        }

        public IExportDataColumn GetPrimaryKeyColumn(TrackType trackType) {
            return ExportDao.GetPrimaryKeyColumn(trackType);
        }

        public IList<IExportDataColumn> GetAllInternalColumns(TrackType trackType) {
            return ExportDao.GetAllInternalColumns(trackType);
        }


        public ICollection<KeyValuePair<string, object>> ResolveIds(TrackType trackType, ICollection<string> names, ICancellableTask status = null) {
            return ExportDao.ResolveIds(trackType, names, status);
        }

        public ICollection<IExportDataColumn> GetFixedColumns(TrackType trackType, IExportSourceInfo sourceInfo) {
            return ExportDao.GetFixedColumns(trackType, sourceInfo);
        }

        public IExportDataColumn GetMappingColumn(TrackType trackType) {
            return ExportDao.GetMappingColumn(trackType);
        }

        public int CountRows(TrackType trackType, IExportRequest request, ICancellableTask status = null) {
            // Same dispatch as GetDynamicColumns; an unknown source type counts as 0 rows.
            CountRowsCacheKey key = new CountRowsCacheKey(trackType, request);
            switch (request.ExportSourceInfo.SourceType) {
                case ExportSourceType.MAP_SET:
                    return LoadAndIndexByMapSetIfNeeded(request.ExportSourceInfo.MapSetId, key, k => ExportDao.CountRows(k.TrackType, k.Request, status));
                case ExportSourceType.SINGLE_TRACK:
                    return LoadAndIndexByMapIfNeeded(request.ExportSourceInfo.MapId, key, k => ExportDao.CountRows(k.TrackType, k.Request, status));
                case ExportSourceType.ID_LIST:
                    return ExportDao.CountRows(trackType, request, status);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Count keys include the joined column list, so requests over the same source with
        /// different columns get separate keys. For source types other than map set and single
        /// track KeyString stays null, and CountRows never hands such a key to the helpers.
        /// </summary>
        private class CountRowsCacheKey : IItemKey {
            public TrackType TrackType { get; }
            public IExportRequest Request { get; }

            public CountRowsCacheKey(TrackType trackType, IExportRequest request) {
                TrackType = trackType;
                Request = request;
                string columnKey = QualaraUtil.JoinString(request.Columns, ", ");
                switch (request.ExportSourceInfo.SourceType) {
                    case ExportSourceType.MAP_SET:
                        // Map-set keys use set id and track name; single-track keys below use map
                        // id, track id and region.
                        KeyString = $"CountRows_{request.ExportSourceInfo.SourceType}_{request.ExportSourceInfo.MapSetId}_{request.ExportSourceInfo.TrackName}_{columnKey}";
                        break;
                    case ExportSourceType.SINGLE_TRACK:
                        KeyString = $"CountRows_{request.ExportSourceInfo.SourceType}_{request.ExportSourceInfo.MapId}_{request.ExportSourceInfo.TrackId}_{request.ExportSourceInfo.MapRegion}_{columnKey}";
                        break;
                }
                
            }

            public string KeyString { get; }

            public string ToKeyString() {
                return KeyString;
            }
        }

        /// <summary>
        /// Unlike the count key, this one leaves out the columns, so dynamic columns are shared by
        /// every request on the same map set and track name, or on the same track id.
        /// </summary>
        private class LoadDynamicColumnsKey : IItemKey {
            public TrackType TrackType { get; }
            public IExportRequest Request { get; }

            public LoadDynamicColumnsKey(TrackType trackType, IExportRequest request) {
                TrackType = trackType;
                Request = request;
                switch (request.ExportSourceInfo.SourceType) {
                    case ExportSourceType.MAP_SET:
                        KeyString = $"DyanmicColumns_{request.ExportSourceInfo.SourceType}_{request.ExportSourceInfo.MapSetId}_{request.ExportSourceInfo.TrackName}";
                        break;
                    case ExportSourceType.SINGLE_TRACK:
                        KeyString = $"DyanmicColumns_{request.ExportSourceInfo.SourceType}_{request.ExportSourceInfo.TrackId}";
                        break;
                }
            }

            public string KeyString { get; }

            public string ToKeyString() {
                return KeyString;
            }
           
        }
    }
}
