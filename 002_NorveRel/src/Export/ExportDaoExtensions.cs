/*
 * Adds an extension that lists every column an export DAO knows for a track type: the fixed
 * columns for the request's source, followed by the request's dynamic columns.
 */
using static NorveRel.CommonModels.Maps;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Export
{
    public static class ExportDaoExtensions
    {
        public static IList<IExportDataColumn> GetAllKnownColumns(this IExportDao exportDao, TrackType trackType, IExportRequest request) {
            List<IExportDataColumn> allColumns = exportDao.GetFixedColumns(trackType, request.ExportSourceInfo).ToList();
            allColumns.AddRange(exportDao.GetDynamicColumns(trackType, request));
            return allColumns;
        }

    }
}
