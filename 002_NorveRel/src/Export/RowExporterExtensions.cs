/*
 * Gives the full column set for a request: the exporter's fixed columns for the request's source,
 * followed by its dynamic columns for that request.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;


namespace NorveRel.Export
{
	public static class RowExporterExtensions
	{
		public static IList<IExportDataColumn> GetAllKnownColumns(this IRowExporter exporter, IExportRequest request)
		{
			var fixedColumns = exporter.GetFixedColumns(request.ExportSourceInfo).ToList();
			fixedColumns.AddRange(exporter.GetDynamicColumns(request));
			return fixedColumns;
		}
	}
}
