/*
 * Adapts a shared ExportStore to the IRowExporter interface for one track type. Each query method
 * forwards its arguments to the matching ExportStore method and adds this exporter's TrackType as
 * the first argument. As a result, rows, counts, columns and ID lookups all come from the store
 * and are filtered by that track type. The exporter holds no state of its own apart from the store
 * reference, the track type and a settable factory property.
 */
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using System.Collections.Generic;

namespace Garvanor.Export
{
    /// <summary>
    /// An exporter that is specific to a Garvanor client.  This mainly wraps ExportStore and the QualaraDbFactory injection.
    /// </summary>
    public class GarvanorRowExporter : IRowExporter
    {
        public TrackType TrackType { get; }
        public IQualaraDbFactory QualaraDbFactory { get; set; }
        /// <summary>
        /// This reference is shared with the caller rather than owned, so the empty Dispose leaves
        /// the store open.
        /// </summary>
        private readonly ExportStore exportStore;
        /// <summary>
        /// The track type is fixed here and passed to every ExportStore call. Two exporters built
        /// on the same store with different types therefore give different results.
        /// </summary>
        public GarvanorRowExporter(ExportStore exportStore, TrackType trackType)
        {
            this.exportStore = exportStore;
            TrackType = trackType;

        }
        public IEnumerable<ExportRow> GetRows(IExportRequest request, ICancellableTask status = null)
        {
            return exportStore.GetRows(TrackType, request, status);
        }

        /// <summary>
        /// The store resolves the given names to ID pairs within this track type only.
        /// </summary>
        public ICollection<KeyValuePair<string, object>> ResolveIds(ICollection<string> names, ICancellableTask status = null)
        {
            return exportStore.ResolveIds(TrackType, names, status);
        }

        public ICollection<IExportDataColumn> GetFixedColumns(IExportSourceInfo sourceInfo)
        {
            return exportStore.GetFixedColumns(TrackType, sourceInfo);
        }

        public ICollection<IExportDataColumn> GetDynamicColumns(IExportRequest request, ICancellableTask status = null)
        {
            return exportStore.GetDynamicColumns(TrackType, request, status);
        }

        public int CountRows(IExportRequest request, ICancellableTask status = null)
        {
            return exportStore.CountRows(TrackType, request, status);
        }

        public IExportDataColumn GetPrimaryKeyColumn()
        {
            return exportStore.GetPrimaryKeyColumn(TrackType);
        }

        public IList<IExportDataColumn> GetAllInternalColumns()
        {
            return exportStore.GetAllInternalColumns(TrackType);
        }

        public IExportDataColumn GetMappingColumn()
        {
            return exportStore.GetMappingColumn(TrackType);
        }

        /// <summary>
        /// Nothing is released, because the store is owned elsewhere.
        /// </summary>
        public void Dispose() { }
    }
}
