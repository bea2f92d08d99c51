/*
 * Answers export requests by asking RowExporterFactory for an IRowExporter that matches the track
 * type and delegating the call to it. The trackType argument is used only to choose the exporter
 * and is not passed on. Every public method goes through GetRowExporter, so a fresh lookup happens
 * on each call. The factory must be assigned before the first call.
 */
using System;
using System.Collections.Generic;
using static NorveRel.CommonModels.Maps;
using Qualara.Threading;

namespace NorveRel.Export {
	public class CrsDbExportDao : CrsDbDao, IExportDao {
		
		/// <summary>
		/// Read on every call instead of being captured once, so replacing it takes effect on the
		/// next request.
		/// </summary>
		public IRowExporterFactory RowExporterFactory { get; set; }

		
		public int CountRows(TrackType trackType, IExportRequest request, ICancellableTask status = null) {
			return GetRowExporter(trackType).CountRows(request, status);
		}
		
		public ICollection<IExportDataColumn> GetDynamicColumns (TrackType trackType, IExportRequest request, ICancellableTask status = null) {
			return GetRowExporter(trackType).GetDynamicColumns(request, status);
		}
		
		public ICollection<IExportDataColumn> GetFixedColumns(TrackType trackType, IExportSourceInfo sourceInfo) {
			return GetRowExporter(trackType).GetFixedColumns(sourceInfo);
		}
		
		public IEnumerable<ExportRow> GetRows (TrackType trackType, IExportRequest request, ICancellableTask status = null) {
			return GetRowExporter(trackType).GetRows(request, status);
		}
		
		public ICollection<KeyValuePair<string, object>> ResolveIds (TrackType trackType, ICollection<string> names, ICancellableTask status = null) {
			return GetRowExporter(trackType).ResolveIds(names, status);
		}
		
		public IExportDataColumn GetPrimaryKeyColumn(TrackType trackType) {
			return GetRowExporter(trackType).GetPrimaryKeyColumn();
		}
		
		public IList<IExportDataColumn> GetAllInternalColumns(TrackType trackType) {
			return GetRowExporter(trackType).GetAllInternalColumns();
		}
		
		public IExportDataColumn GetMappingColumn(TrackType trackType) {
			return GetRowExporter(trackType).GetMappingColumn();
		}


		/// <summary>
		/// Checking here rather than in a constructor allows the factory to be set after
		/// construction. When it is unset, every export method fails with an
		/// InvalidOperationException.
		/// </summary>
		private IRowExporter GetRowExporter(TrackType trackType) {
			if(RowExporterFactory == null) { throw new InvalidOperationException("RowExporterFactory has not been initialized."); }
			
			return RowExporterFactory.GetExporter(trackType);
		}
	}
}
