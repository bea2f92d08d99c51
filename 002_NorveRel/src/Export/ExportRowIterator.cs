/*
 * Walks an ExportRow enumerator and hands out each row wrapped in an ExportContext built from the
 * given columns, checking that the key column holds a CompositeExportRowKey. A row whose key is
 * null or of another type stops iteration with a QualaraException that names the source and the
 * 1-based row number. After Dispose the source is released and MoveNext returns false, and Reset
 * is not supported.
 */
using Qualara.Db;
using Qualara.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Export
{
    /// <summary>
    /// This helper class iterates rows of <see cref="IExportDataColumn"/>'s also fetching row-id at
    /// specified position.  Each returned <see cref="ExportRow"/> is guaranteed to contain value for
    /// <see cref="IExportDataColumn.IsPrimaryKey"/> column. The implementation makes sure no row
    /// is missing row-id.
    /// </summary>
    public class ExportRowIterator : IEnumerator<IIndexedRow>
    {
        private IIndexedRow currentRow;
        private CompositeExportRowKey currentRowId;

        private readonly IList<IExportDataColumn> columns;
        private readonly string name;
        private readonly IExportDataColumn keyColumn;
        private IEnumerator<ExportRow> rows;
        private int rowCount;
        private readonly ExportContext context;

        public IIndexedRow Current
        {
            get { return currentRow; }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return currentRow; }
        }

        public CompositeExportRowKey CurrentRowId
        {
            get { return currentRowId; }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the column list the context was built from.
        /// </summary>
        public IList<IExportDataColumn> Columns { get { return columns.ToList(); } }

        public ExportRowIterator(string name, ICollection<IExportDataColumn> columns,
                                    IEnumerator<ExportRow> rows, IExportDataColumn keyColumn)
        {
            this.name = name;
            this.rows = rows;
            this.keyColumn = keyColumn;
            this.columns = new List<IExportDataColumn>(columns);
            context = new ExportContext(this.columns);
            currentRow = null;
            currentRowId = null;
            rowCount = 0;
        }

        public void Dispose()
        {
            rows?.Dispose();
            // Clearing the reference makes later MoveNext calls return false instead of touching
            // the disposed source.
            rows = null;
        }

        public bool MoveNext()
        {
            if (rows == null)
            {
                return false;
            }

            if (!rows.MoveNext())
            {
                return false;
            }

            // Counted before the key is checked, so error messages give the 1-based position of
            // the bad row.
            ++rowCount;
            currentRow = context.WrapRow(rows.Current);
            // The value is also null when the key column is not among the columns, which raises
            // the same exception.
            var keyColumnValue = currentRow[keyColumn];
            if (keyColumnValue == null)
            {
                throw new QualaraException("Local row ID is null at " + name + " row #" + rowCount);
            }

            currentRowId = keyColumnValue as CompositeExportRowKey;
            if (currentRowId == null)
            {
                throw new QualaraException("Local row ID at " + name + " row #" + rowCount + " is not "
                    + nameof(CompositeExportRowKey) + ", but " + keyColumnValue.GetType().FullName);
            }

            return true;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }
}
