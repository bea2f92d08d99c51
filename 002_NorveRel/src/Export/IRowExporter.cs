/*
 * Gives export access for one track type. It has the same operations as IExportDao without the
 * TrackType argument, plus a settable QualaraDbFactory. It is IDisposable, so whoever obtains one
 * from IRowExporterFactory.GetExporter should dispose it. Calls that take a status accept an
 * optional cancellable task, null by default.
 */
using System;
using System.Collections.Generic;

using Qualara.Db.Factory;
using Qualara.Threading;

using JetBrains.Annotations;

namespace NorveRel.Export
{
    /// <summary>
    /// Interface for exporting data for all track types
    /// </summary>
    public interface IRowExporter : IDisposable
    {
        IQualaraDbFactory QualaraDbFactory { get; set; }

        IEnumerable<ExportRow> GetRows(IExportRequest request, 
                                       ICancellableTask status = null);

        ICollection<KeyValuePair<string, object>> ResolveIds(ICollection<string> names, 
                                                             ICancellableTask status = null);

        ICollection<IExportDataColumn> GetFixedColumns(IExportSourceInfo sourceInfo);

        ICollection<IExportDataColumn> GetDynamicColumns(IExportRequest request, 
                                                         ICancellableTask status = null);

        int CountRows(IExportRequest request, 
                      ICancellableTask status = null);

        IExportDataColumn GetPrimaryKeyColumn();

        IList<IExportDataColumn> GetAllInternalColumns();

        IExportDataColumn GetMappingColumn();
    }
}
