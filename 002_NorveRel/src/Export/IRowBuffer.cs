/*
 * Buffers export rows together with their columns. It merges further columns and rows in and
 * returns either all rows or only the unique ones. Both can be limited to given columns, with null
 * as the default. VisibleColumns and MaxUniqueRowCount are settable. ClearRowData clears the given
 * columns, and ClearAll clears everything.
 */
using System;
using System.Collections.Generic;

using Qualara.Common;

using NorveRel.Common;

namespace NorveRel.Export
{
    public interface IRowBuffer : ICloneable
    {
        IList<IExportDataColumn> AllColumns { get; }

        IList<ExportRow> AllRows { get; }

        int Count { get; }

        void Merge(IList<IExportDataColumn> columnsToMerge, 
                   IEnumerable<ExportRow> rowToMerge);

        IEnumerable<ExportRow> GetFilteredUniqueRows(IList<IExportDataColumn> columns = null);

        IEnumerable<ExportRow> GetAllRows(IList<IExportDataColumn> columns = null);

        IList<IExportDataColumn> VisibleColumns { get; set; }

        ExportContext ExportContext { get; }

        int MaxUniqueRowCount { get; set; }

        void ClearRowData(ICollection<IExportDataColumn> columns = null);

        void ClearAll();
    }
}
