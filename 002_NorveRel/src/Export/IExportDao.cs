/*
 * Gives data access for exports, keyed by TrackType so that one DAO serves every track kind. It
 * lists fixed and dynamic columns, counts and returns rows for a request, resolves names to id
 * pairs, and exposes the primary key, internal and mapping columns. Each potentially long call
 * takes an optional ICancellableTask, which is null by default.
 */
using System.Collections.Generic;

using Qualara.Threading;

using static NorveRel.CommonModels.Maps;

using JetBrains.Annotations;

namespace NorveRel.Export
{
    public interface IExportDao : IDao
    {
        IEnumerable<ExportRow> GetRows(TrackType trackType, 
                                       IExportRequest request, 
                                       ICancellableTask status = null);

        ICollection<KeyValuePair<string, object>> ResolveIds(TrackType trackType, 
                                                              ICollection<string> names, 
                                                              ICancellableTask status = null);

        ICollection<IExportDataColumn> GetFixedColumns(TrackType trackType, 
                                                       IExportSourceInfo sourceInfo);

        /// <summary>
        /// GetFixedColumns needs only the source info, while this method takes the whole request
        /// and a status. The dynamic columns can therefore vary with what is requested.
        /// </summary>
        ICollection<IExportDataColumn> GetDynamicColumns(TrackType trackType, 
                                                         IExportRequest request, 
                                                         ICancellableTask status = null);

        int CountRows(TrackType trackType, IExportRequest request, ICancellableTask status = null);

        IExportDataColumn GetPrimaryKeyColumn(TrackType trackType);

        IList<IExportDataColumn> GetAllInternalColumns(TrackType trackType);

        IExportDataColumn GetMappingColumn(TrackType trackType);
    }
}
