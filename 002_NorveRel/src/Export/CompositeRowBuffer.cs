/*
 * Keeps exported rows in two inner row buffers and presents them as one buffer keyed on a single
 * primary key column. Merge sends each incoming batch to the full buffer if any of its columns is
 * a mapping column, and to the partial buffer otherwise. Readers combine the two with
 * RowBuffer.MergeOrderedRows by primary key, skipping the merge when one side is empty. Column and
 * limit settings are written to both inner buffers, and Clone copies both through their own Clone.
 */
using Qualara.Collections.Generic;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Export
{
    public class CompositeRowBuffer : IRowBuffer, ICloneable
    {
        /// <summary>
        /// Receives only batches whose columns include no mapping column.
        /// </summary>
        private readonly IRowBuffer partialRows;

        /// <summary>
        /// Receives only batches that contain at least one mapping column.
        /// </summary>
        private readonly IRowBuffer fullRows;

        private readonly IExportDataColumn primaryKeyColumn;

        public int Count
        {
            get
            {
                // Takes the larger inner count rather than the sum, so 3 full rows and 5 partial
                // rows report 5.
                return Math.Max(
                    this.partialRows.Count,
                    this.fullRows.Count);
            }
        }

        public IList<ExportRow> AllRows
        {
            get
            {
                // When one side is empty, the other side's list is returned as is, with no merge
                // and no new list.
                if (this.partialRows.Count == 0)
                {
                    return this.fullRows.AllRows;
                }
                else if (this.fullRows.Count == 0)
                {
                    return this.partialRows.AllRows;
                }

                // Full rows are passed first and the merged sequence is copied into a new list on
                // every read.
                return RowBuffer.MergeOrderedRows(
                    this.fullRows.AllColumns,
                    this.fullRows.AllRows,
                    this.partialRows.AllColumns,
                    this.partialRows.AllRows,
                    out _,
                    this.primaryKeyColumn)
                    .ToList();
            }
        }

        public IList<IExportDataColumn> AllColumns
        {
            get
            {
                var allColumns = new LinkedSet<IExportDataColumn>();

                // An empty buffer adds no columns, so its column list is ignored until it holds
                // rows.
                if (this.fullRows.Count > 0)
                {
                    allColumns.AddRange(this.fullRows.AllColumns);
                }

                if (this.partialRows.Count > 0)
                {
                    allColumns.AddRange(this.partialRows.AllColumns);
                }

                return allColumns;
            }
        }

        public IList<IExportDataColumn> VisibleColumns
        {
            get
            {
                var allVisibleColumns = new LinkedSet<IExportDataColumn>();

                if (this.fullRows.Count > 0)
                {
                    allVisibleColumns.AddRange(this.fullRows.VisibleColumns);
                }

                if (this.partialRows.Count > 0)
                {
                    allVisibleColumns.AddRange(this.partialRows.VisibleColumns);
                }

                return allVisibleColumns;
            }
            set
            {
                // The same list is given to both buffers so that either one can supply the visible
                // columns later.
                this.fullRows.VisibleColumns = value;
                this.partialRows.VisibleColumns = value;
            }
        }

        /// <summary>
        /// A new context is built from the current visible columns on every access.
        /// </summary>
        public ExportContext ExportContext => new ExportContext(this.VisibleColumns);

        public int MaxUniqueRowCount
        {
            get
            {
                // Only the full buffer is read, which matches the partial buffer because the
                // setter always writes both.
                return this.fullRows.MaxUniqueRowCount;
            }
            set
            {
                this.fullRows.MaxUniqueRowCount = value;
                this.partialRows.MaxUniqueRowCount = value;
            }
        }

        public CompositeRowBuffer(
            [NotNull] IExportDataColumn primaryKeyColumn)
        {
            // Both buffers share one primary key column, which MergeOrderedRows relies on to pair
            // rows.
            this.partialRows = new RowBuffer(
                primaryKeyColumn);

            this.fullRows = new RowBuffer(
                primaryKeyColumn);

            this.primaryKeyColumn = primaryKeyColumn;
        }

        protected CompositeRowBuffer(
            [NotNull] IExportDataColumn primaryKeyColumn,
            [NotNull] IRowBuffer partialRows,
            [NotNull] IRowBuffer fullRows)
        {
            this.primaryKeyColumn = primaryKeyColumn;
            // The inner buffers are cloned so the copy and the source do not share row storage,
            // while the key column object is shared.
            this.partialRows = (IRowBuffer)partialRows.Clone();
            this.fullRows = (IRowBuffer)fullRows.Clone();
        }

        public IEnumerable<ExportRow> GetAllRows(
            IList<IExportDataColumn> rowColumns = null)
        {
            IEnumerable<ExportRow> rows;

            if (this.partialRows.Count == 0)
            {
                rows = this.fullRows.AllRows;
            }
            else if (this.fullRows.Count == 0)
            {
                rows = this.partialRows.AllRows;
            }
            else
            {
                rows = RowBuffer.MergeOrderedRows(
                    this.fullRows.AllColumns,
                    this.fullRows.AllRows,
                    this.partialRows.AllColumns,
                    this.partialRows.AllRows,
                    out _,
                    this.primaryKeyColumn);
            }

            // A null rowColumns skips translation and returns the rows in their merged column
            // layout.
            if (rowColumns != null)
            {
                var allColumns = this.AllColumns;

                // The loop walks backwards so that RemoveAt does not shift entries not yet
                // checked, and it trims the caller's list in place.
                for (var i = rowColumns.Count - 1; i >= 0; i--)
                {
                    if (!allColumns.Contains(rowColumns[i]))
                    {
                        rowColumns.RemoveAt(i);
                    }
                }

                // Maps each row from the combined column layout to the trimmed rowColumns layout.
                return ExportUtils.TranslateRows(
                    rows,
                    new ExportContext(allColumns),
                    new ExportContext(rowColumns));
            }

            return rows;
        }

        public IEnumerable<ExportRow> GetFilteredUniqueRows(
            IList<IExportDataColumn> rowColumns = null)
        {
            var visibleColumns = new LinkedSet<IExportDataColumn>(
                this.VisibleColumns);

            // Unlike GetAllRows, this always calls the merge, even when one buffer is empty.
            var mergedRows = RowBuffer.MergeOrderedRows(
                this.fullRows.AllColumns,
                this.fullRows.AllRows,
                this.partialRows.AllColumns,
                this.partialRows.AllRows,
                out _,
                this.primaryKeyColumn);

            // Projection is lazy, so each row is filtered against the visible set only when
            // deduplication enumerates it.
            var filteredMergedRows = mergedRows.Select(r =>
                RowBuffer.FilterRow(r, this.AllColumns, visibleColumns));

            // The unique-row limit comes from MaxUniqueRowCount, which is the full buffer's value.
            return RowBuffer.DeduplicateRows(
                filteredMergedRows,
                visibleColumns,
                this.MaxUniqueRowCount,
                512);
        }

        public void Merge(
            [NotNull] IList<IExportDataColumn> columnsToMerge,
            [NotNull] IEnumerable<ExportRow> rowsToMerge)
        {
            // A single mapping column is enough to send the whole batch to the full buffer.
            var hasMappingColumn = columnsToMerge.Any(column => column.IsMappingColumn);

            if (hasMappingColumn)
            {
                this.fullRows.Merge(columnsToMerge, rowsToMerge);
            }
            else
            {
                this.partialRows.Merge(columnsToMerge, rowsToMerge);
            }
        }

        public void ClearRowData(ICollection<IExportDataColumn> columns = null)
        {
            this.fullRows.ClearRowData(columns);
            this.partialRows.ClearRowData(columns);
        }

        public void ClearAll()
        {
            this.fullRows.ClearAll();
            this.partialRows.ClearAll();
        }

        public object Clone()
        {
            // Passes the current buffers to the protected constructor, which clones them.
            return new CompositeRowBuffer(
                this.primaryKeyColumn,
                this.partialRows,
                this.fullRows);
        }
    }
}
