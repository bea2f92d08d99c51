/*
 * Keeps export rows together with an ordered set of columns, each flagged visible or hidden, where
 * value i of every row belongs to column i. The constructor seeds the set with the primary key
 * column. Merge, which Set also uses, adds incoming columns as visible and walks stored and
 * incoming rows by primary key through the lazy DoMergeOrderedRows. It then rebuilds the row list
 * from that stream until MaxUniqueRowCount distinct keys have been seen. Readers such as
 * UniqueRows and GetFilteredUniqueRows drop hidden values, de-duplicate on the columns ExportUtils
 * reports as distinct, and translate between column layouts through ExportContext. ReorderColumns
 * rewrites every row to a new column order, and ClearAll and Clear keep only the primary key
 * column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using JetBrains.Annotations;

namespace NorveRel.Export
{
    public class RowBuffer : IRowBuffer, IEnumerable<ExportRow>
    {
        /// <summary>
        /// Stored rows. Value i of each row belongs to columns[i]; FilterRow relies on this
        /// alignment, and ReorderColumns keeps it by rewriting every row.
        /// </summary>
        private readonly IList<ExportRow> rows;
        /// <summary>
        /// Column order and visibility. VisibleColumn equality looks only at the column, so the set
        /// holds each column once whatever its visibility.
        /// </summary>
        private readonly LinkedSet<VisibleColumn> columns;
        /// <summary>
        /// Column that ClearAll and Clear keep, and the key DoMergeOrderedRows merges on; the
        /// public constructor rejects null.
        /// </summary>
        private readonly IExportDataColumn primaryKeyColumn;
        /// <summary>
        /// Size of the window of remembered keys while de-duplicating: fixed in Merge, and the
        /// default for DeduplicateRows.
        /// </summary>
        private const int MAX_DUP_ROWS = 512;
        public IList<IExportDataColumn> AllColumns
        {
            get
            {
                // Builds a fresh list of clones in stored order, hidden columns included, so
                // callers can change the list without touching the buffer's column set.
                var result = new List<IExportDataColumn>();
                foreach (var column in this.columns)
                {
                    result.Add((IExportDataColumn) column.Column.Clone());
                }
                return result;
            }
        }

        public IList<IExportDataColumn> VisibleColumns
        {
            get
            {
                var result = new List<IExportDataColumn>();
                // Same as AllColumns but skips hidden entries, keeping stored order.
                foreach (var column in this.columns.Where(c => c.Visible))
                {
                    result.Add((IExportDataColumn) column.Column.Clone());
                }
                return result;
            }
            set
            {
                // A null value hides every column. Matching uses the columns' own Equals and
                // GetHashCode, and listed columns that the buffer lacks are ignored.
                var lookup = value != null ? new HashSet<IExportDataColumn>(value) : new HashSet<IExportDataColumn>();
                for (int i = 0; i < this.columns.Count; i++)
                {
                    var visible = lookup.Contains(this.columns[i].Column);
                    // VisibleColumn is a struct read through an indexer, so the whole entry is
                    // replaced; setting Visible on the returned copy would not reach the set.
                    this.columns[i] = new VisibleColumn(this.columns[i].Column, visible);
                }
            }
        }

        public ExportContext ExportContext
        {
            get
            {
                // Describes the visible-column layout, which is the shape of rows produced by
                // FilterRows.
                return new ExportContext(this.VisibleColumns);
            }
        }

        public IList<IExportDataColumn> DistinctColumns
        {
            get
            {
                return ExportUtils.GetDistinctColumns(this.VisibleColumns);
            }
        }

        public IList<ExportRow> UniqueRows
        {
            get
            {
                // Hidden values are removed first, so keys are read in the visible layout; at most
                // MaxUniqueRowCount distinct rows come back.
                return DeduplicateRows(this.FilterRows(), this.VisibleColumns, this.MaxUniqueRowCount, MAX_DUP_ROWS).ToList();
            }
        }

        public IList<ExportRow> AllRows
        {
            get
            {
                // A new list, but the ExportRow objects in it are the stored ones.
                return this.rows.ToList();
            }
        }

        /// <summary>
        /// Cap on distinct keys kept by Merge and on rows returned by UniqueRows and
        /// GetFilteredUniqueRows; 1000 after the public constructor.
        /// </summary>
        public int MaxUniqueRowCount { get; set; }

        public RowBuffer(IExportDataColumn primaryKeyColumn)
        {
            if (primaryKeyColumn == null)
            {
                throw new ArgumentNullException("primaryKeyColumn");
            }

            this.primaryKeyColumn = primaryKeyColumn;
            this.rows = new List<ExportRow>();
            // The primary key column starts visible and first in order.
            this.columns = new LinkedSet<VisibleColumn>
                               {
                                   new VisibleColumn(primaryKeyColumn)
                               };
            this.MaxUniqueRowCount = 1000;
        }

        /// <summary>
        /// Copies the row list and the column set into new containers, while the ExportRow and
        /// column objects themselves are shared with other.
        /// </summary>
        protected RowBuffer(RowBuffer other)
        {
            this.rows = other.rows.ToList();
            this.MaxUniqueRowCount = other.MaxUniqueRowCount;
            this.primaryKeyColumn = other.primaryKeyColumn;
            this.columns = new LinkedSet<VisibleColumn>(other.columns);
        }

        /// <summary>
        /// After both clears, Merge sees no local rows, so each incoming row is copied onto the
        /// incoming column layout. The primary key column is cleared as well and returns only if
        /// newColumns contains it.
        /// </summary>
        public void Set(IList<IExportDataColumn> newColumns, IEnumerable<ExportRow> newRows)
        {
            this.columns.Clear();
            this.rows.Clear();
            this.Merge(newColumns, newRows);
        }

        public void ShowHideColumn(IExportDataColumn column, bool visible)
        {
            // An unknown column, or a visibility that already matches, leaves the set untouched.
            int index = this.columns.IndexOf(c => Equals(c.Column, column));
            if (index < 0)
            {
                return;
            }

            if (this.columns[index].Visible == visible)
            {
                return;
            }

            // Replaced as a whole because the struct comes back from the indexer as a copy.
            this.columns[index] = new VisibleColumn(this.columns[index].Column, visible);
        }

        public IEnumerable<ExportRow> GetAllRows(IList<IExportDataColumn> rowColumns = null)
        {
            // Without a column list, the stored rows come back in the full stored layout.
            if (rowColumns == null)
            {
                return this.rows.ToList();
            }
            var availableColumns = this.AllColumns;
            // rowColumns itself is edited: columns the buffer lacks are removed from the caller's
            // list. The loop walks backwards so a removal doesn't shift indexes not yet visited.
            for (int i = rowColumns.Count - 1; i >= 0; --i)
            {
                if (!availableColumns.Contains(rowColumns[i]))
                {
                    rowColumns.RemoveAt(i);
                }
            }
            // Rows are stored in the all-column layout, so they are translated from that context
            // into the order of the pruned list.
            return ExportUtils.TranslateRows(this.rows, new ExportContext(availableColumns), new ExportContext(rowColumns));
        }

        public IEnumerable<ExportRow> GetFilteredUniqueRows(IList<IExportDataColumn> rowColumns = null)
        {
            // Without a column list, rows come back in the visible-column layout.
            if (rowColumns == null)
            {
                return DeduplicateRows(this.FilterRows(), this.VisibleColumns, this.MaxUniqueRowCount, MAX_DUP_ROWS);
            }
            var availableColumns = this.VisibleColumns;
            // Prunes the caller's list in place of columns that are hidden or absent, walking
            // backwards for the same reason as GetAllRows.
            for (int i = rowColumns.Count - 1; i >= 0; --i)
            {
                if (!availableColumns.Contains(rowColumns[i]))
                {
                    rowColumns.RemoveAt(i);
                }
            }
            // De-duplication runs on the visible layout before translation, so keys come from the
            // distinct visible columns whatever rowColumns asks for.
            var uniqueRows = DeduplicateRows(this.FilterRows(), availableColumns, this.MaxUniqueRowCount, MAX_DUP_ROWS);
            return ExportUtils.TranslateRows(uniqueRows, this.ExportContext, new ExportContext(rowColumns));
        }

        /// <summary>
        /// Keeps value i only when columns[i] is visible. Example: columns [Id visible, Name
        /// hidden, City visible] and values [7, "x", "Oslo"] give [7, "Oslo"].
        /// </summary>
        private ExportRow FilterRow(ExportRow row)
        {
            var result = new ExportRow();
            for (int i = 0; i < row.ColumnValues.Count; i++)
            {
                if (this.columns[i].Visible)
                {
                    result.ColumnValues.Add(row.ColumnValues[i]);
                }
            }
            return result;
        }

        private IEnumerable<ExportRow> FilterRows()
        {
            // Lazy; each row is filtered only when the result is enumerated, against the
            // visibility in force at that moment.
            return this.rows.Select(this.FilterRow);
        }

        /// <summary>
        /// Requested columns come first in the given order, and every other column follows in its
        /// current order. Example: stored [Id, A, B] with request [B] gives [B, Id, A], and row [1,
        /// "a", "b"] becomes ["b", 1, "a"].
        /// </summary>
        public void ReorderColumns(IList<IExportDataColumn> newOrderedColumns)
        {
            if (this.columns.Count == 0)
            {
                return;
            }

            var newColumnOrder = new List<IExportDataColumn>(newOrderedColumns.Count);
            var availableColumns = this.AllColumns;
            foreach (var column in newOrderedColumns)
            {
                // The stored column equal to the requested one goes into the new order, not the
                // caller's object. An unknown column throws before any row or column changes.
                var realColumn = availableColumns.FirstOrDefault(c => Equals(c, column));
                if (realColumn == null)
                {
                    throw new ArgumentException(string.Format("Unknown column \"{0}\"", column));
                }

                newColumnOrder.Add(realColumn);
            }

            if (newColumnOrder.Count < availableColumns.Count)
            {
                foreach (var column in availableColumns)
                {
                    if (!newColumnOrder.Contains(column))
                    {
                        newColumnOrder.Add(column);
                    }
                }
            }

            // When the order is unchanged, nothing is rewritten and visibility is kept.
            if (availableColumns.SequenceEqual(newColumnOrder))
            {
                return;
            }

            var reorderedContext = new ExportContext(newColumnOrder);
            var reorderedRows = new List<ExportRow>(this.rows.Count);
            bool first = true;
            // For each old column index i, its value in every row is moved to that column's slot
            // in the new layout.
            for (int i = 0; i < availableColumns.Count; i++)
            {
                int newColumnLocation = reorderedContext.IndexOf(availableColumns[i]);
                // The first old column creates every new row, sized for the new layout; later
                // columns fill values into those rows.
                if (first)
                {
                    for (int j = 0; j < this.rows.Count; ++j)
                    {
                        var newRow = new ExportRow(new object[newColumnOrder.Count]);
                        newRow.ColumnValues[newColumnLocation] = this.rows[j].ColumnValues[i];
                        reorderedRows.Add(newRow);
                    }
                    first = false;
                }
                else
                {
                    for (int j = 0; j < this.rows.Count; ++j)
                    {
                        // A row shorter than the old layout keeps nulls in the slots it has no
                        // value for.
                        if (i >= this.rows[j].ColumnValues.Count)
                        {
                            continue;
                        }

                        reorderedRows[j].ColumnValues[newColumnLocation] = this.rows[j].ColumnValues[i];
                    }
                }
            }

            this.columns.Clear();
            // Columns are rebuilt with the default visibility, so after a real reorder every
            // column is visible again.
            this.columns.AddRange(newColumnOrder.Select(c => new VisibleColumn(c)));
            this.rows.Clear();
            this.rows.AddRange(reorderedRows);
        }

        public void ClearAll()
        {
            this.rows.Clear();
            // Drops every column except the primary key column, whatever its visibility.
            this.columns.RemoveWhere(c => !Equals(c.Column, this.primaryKeyColumn));
        }

        /// <summary>
        /// Null means all columns. Values are set to null through a wrapped row by column, using
        /// the all-column context.
        /// </summary>
        public void ClearRowData(ICollection<IExportDataColumn> columnsToClear = null)
        {
            var available = this.AllColumns;
            ICollection<IExportDataColumn> actualColumns;
            if (columnsToClear == null)
            {
                actualColumns = available;
            }
            else
            {
                // Works on a copy, so the caller's collection is not changed when unknown columns
                // are dropped.
                actualColumns = new List<IExportDataColumn>(columnsToClear);
                var remove = new List<IExportDataColumn>();
                foreach (var column in actualColumns)
                {
                    if (!available.Contains(column))
                    {
                        remove.Add(column);
                    }
                }
                actualColumns.RemoveRange(remove);
            }

            if (actualColumns.Count == 0)
            {
                // Nothing known to clear, so rows are not touched.
                return;
            }

            // The context spans all columns, matching the stored row layout, so each wrapper
            // addresses the right slot. No row is stored back afterwards, so the clearing happens
            // through the wrappers' setters.
            var context = new ExportContext(available);
            foreach (var wrapped in this.rows.Select(context.WrapRow))
            {
                foreach (var column in actualColumns)
                {
                    wrapped[column] = null;
                }
            }
        }

        public void Merge(IList<IExportDataColumn> columnsToMerge, IEnumerable<ExportRow> rowsToMerge)
        {
            if (columnsToMerge == null)
            {
                throw new ArgumentNullException("columnsToMerge");
            }

            if (rowsToMerge == null)
            {
                throw new ArgumentNullException("rowsToMerge");
            }
            // A new column is appended as visible. For a column already present, only its
            // Parameters are updated, and only when the incoming column supports parameters.
            foreach (var column in columnsToMerge)
            {
                var newColumn = new VisibleColumn(column, true);
                // Lookup ignores visibility because VisibleColumn equality compares only the
                // column.
                var index = this.columns.IndexOf(newColumn);
                if (index < 0)
                {
                    this.columns.Add(newColumn);
                }
                else
                {
                    if (column.SupportsParameters)
                    {
                        // The struct copy from the indexer still refers to the stored column
                        // object, so this assignment changes the stored column.
                        this.columns[index].Column.Parameters = column.Parameters;
                    }
                }
            }
            IList<IExportDataColumn> mergedColumns;
            // MergeOrderedRows is lazy and reads a copy of the current rows, so this.rows can be
            // cleared before the merged stream is enumerated below.
            var merged = MergeOrderedRows(
                this.AllColumns, this.rows.ToList(),
                columnsToMerge, rowsToMerge,
                out mergedColumns, this.primaryKeyColumn);
            this.rows.Clear();

            var dupRows = new HashSet<ExportRowKey>();
            var dupRowsList = new CircularBuffer<ExportRowKey>(MAX_DUP_ROWS);
            int count = 0;
            
            // Keys use the distinct columns among the visible ones, but they are read from rows in
            // the merged layout through mergeContext.
            var distinctColumns = this.DistinctColumns;
            var mergeContext = new ExportContext(mergedColumns);
            foreach (var row in merged.Select(mr => mergeContext.WrapRow(mr)))
            {
                // Every merged row is stored, duplicates included; the key set only decides when
                // MaxUniqueRowCount distinct keys have been seen.
                this.rows.Add(row.RowData);
                var key = BuildExportRowKey(distinctColumns, row, count);
                if (!dupRows.Add(key))
                {
                    continue;
                }

                // Once the set holds more than MAX_DUP_ROWS keys, the buffer's First key is
                // removed from it, which bounds the set's size. A repeat whose earlier key has
                // been removed counts as new.
                if (dupRows.Count > MAX_DUP_ROWS)
                {
                    dupRows.Remove(dupRowsList.First);
                }
                dupRowsList.Add(key);

                // Rows after the one that completes MaxUniqueRowCount distinct keys are dropped.
                // Example: with a cap of 2 and keys A, A, B, C, the rows A, A, B are stored and C
                // is not.
                if (++count >= this.MaxUniqueRowCount)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The merged layout is the local columns followed by the remote columns not already
        /// present. The out value is assigned here, because an iterator method can't have out
        /// parameters, and the row merge is left to the lazy DoMergeOrderedRows.
        /// </summary>
        public static IEnumerable<ExportRow> MergeOrderedRows(
            [NotNull] ICollection<IExportDataColumn> localColumns, [NotNull] IEnumerable<ExportRow> localRows,
            [NotNull] ICollection<IExportDataColumn> remoteColumns, [NotNull] IEnumerable<ExportRow> remoteRows,
            out IList<IExportDataColumn> mergedColumns,
            IExportDataColumn primaryKeyColumn)
        {
            var newColumns = localColumns.ToList();
            foreach (var column in remoteColumns)
            {
                var original = newColumns.FirstOrDefault(c => Equals(c, column));
                if (original == null)
                {
                    newColumns.Add(column);
                }
                else if (column.SupportsParameters)
                {
                    // Parameters of a matching remote column are copied onto the local column
                    // object held in newColumns.
                    original.Parameters = column.Parameters;
                }
            }
            mergedColumns = newColumns;
            return DoMergeOrderedRows(localRows, newColumns, remoteRows, remoteColumns, primaryKeyColumn);
        }

        /// <summary>
        /// Walks local and remote rows together, comparing CompositeExportRowKey values, and emits
        /// rows in the merged layout. The comparisons assume both inputs ascend by primary key.
        /// Nothing runs until enumeration, and both iterators are disposed when enumeration ends or
        /// is abandoned.
        /// </summary>
        private static IEnumerable<ExportRow> DoMergeOrderedRows(
            IEnumerable<ExportRow> localRows, ICollection<IExportDataColumn> newColumns,
            IEnumerable<ExportRow> remoteRows, ICollection<IExportDataColumn> remoteColumns,
            IExportDataColumn primaryKeyColumn)
        {
            var context = new ExportContext(newColumns.ToList());
            using (var localIterator = new ExportRowIterator("local", newColumns, localRows.GetEnumerator(), primaryKeyColumn))
            using (var remoteIterator = new ExportRowIterator("remote", remoteColumns, remoteRows.GetEnumerator(), primaryKeyColumn))
            {
                // After the first remote row, remote keys are read from the row's primary key
                // value, which must be a CompositeExportRowKey for the cast to succeed.
                Func<IIndexedRow, CompositeExportRowKey> getPk =
                    row => (CompositeExportRowKey)row[primaryKeyColumn];
                // A remote row is copied onto the merged column layout.
                IIndexedRow ToMergedLayout(IIndexedRow remote)
                {
                    var mapped = context.CreateRow();
                    foreach (var column in remoteColumns)
                    {
                        mapped[column] = remote[column];
                    }
                    return mapped;
                }

                // With no local rows every remote row is copied onto the merged column layout.
                if (!localIterator.MoveNext())
                {
                    while (remoteIterator.MoveNext())
                    {
                        yield return ToMergedLayout(remoteIterator.Current).RowData;
                    }
                    yield break;
                }

                // With no remote rows, local rows are passed through as stored, without cloning.
                if (!remoteIterator.MoveNext())
                {
                    do
                    {
                        yield return localIterator.Current.RowData;
                    } while (localIterator.MoveNext());
                    yield break;
                }

                // iNext is the current remote row. iNextValid turns false when local rows run out,
                // and iNextNonNull when remote rows run out. iDoCompare is false while a remote
                // row already read ahead waits in remoteIterator.Current.
                var iNext = remoteIterator.Current;
                var iNextId = remoteIterator.CurrentRowId;
                bool iNextValid = true;
                bool iNextNonNull = true;
                bool iDoCompare = true;
                // True while the last remote row has been read but not yet emitted or merged.
                bool iNextPending = false;

                int compare = localIterator.CurrentRowId.CompareTo(iNextId);
                // Emits whichever side has the smaller key and advances that side, until the keys
                // meet or a side runs out. Example: local 1, 5 and remote 3, 4 emit 1, 3 and 4
                // here, leaving local 5 for the last loop.
                while (compare != 0 & iNextValid & iNextNonNull)
                {
                    IIndexedRow next;
                    if (compare < 0)
                    {
                        next = (IIndexedRow)localIterator.Current.Clone();
                        if (!localIterator.MoveNext())
                        {
                            iNextValid = false;
                        }
                    }
                    else
                    {
                        next = ToMergedLayout(iNext);

                        if (!remoteIterator.MoveNext())
                        {
                            iNextNonNull = false;
                        }
                        else
                        {
                            iNext = remoteIterator.Current;
                            iNextId = getPk(iNext);
                        }
                    }
                    compare = localIterator.CurrentRowId.CompareTo(iNextId);
                    yield return next.RowData;
                }

                // Entered once the keys have met. Each pass emits one row. On equal keys, a local
                // clone takes remote values only for its null columns; on a smaller remote key,
                // the remote row alone is emitted; otherwise the local row is emitted.
                while (iNextValid && iNextNonNull)
                {
                    compare = localIterator.CurrentRowId.CompareTo(iNextId);
                    IIndexedRow next;
                    if (compare == 0)
                    {
                        next = (IIndexedRow)localIterator.Current.Clone();
                        foreach (var column in remoteColumns)
                        {
                            if (column.Equals(primaryKeyColumn))
                            {
                                // The primary key value is replaced only when the remote key has a
                                // larger NumberOfKeys than the local one.
                                if (localIterator.CurrentRowId.NumberOfKeys < iNextId.NumberOfKeys)
                                {
                                    next[column] = iNextId;
                                }
                            }
                            else if (next[column] == null)
                            {
                                next[column] = iNext[column];
                            }
                        }
                    }
                    else if (compare > 0)
                    {
                        next = ToMergedLayout(iNext);
                    }
                    else
                    {
                        next = (IIndexedRow)localIterator.Current.Clone();
                    }

                    // Reads the next remote row, or reuses the one read earlier when iDoCompare is
                    // false, and decides whether the local side advances too before the next
                    // comparison.
                    if (!iDoCompare || remoteIterator.MoveNext())
                    {
                        if (!iDoCompare)
                        {
                            iDoCompare = true;
                        }
                        var maybeNext = remoteIterator.Current;
                        var maybeNextId = getPk(maybeNext);
                        // When the next remote key is above the current local key, local advances.
                        // If the new local key is below that remote key but not above iNext, the
                        // remote row is held back by clearing iDoCompare, and iNext stays.
                        if (localIterator.CurrentRowId.CompareTo(maybeNextId) < 0)
                        {
                            if (localIterator.MoveNext())
                            {
                                if (maybeNextId.CompareTo(localIterator.CurrentRowId) > 0)
                                {
                                    if (localIterator.CurrentRowId.CompareTo(iNextId) > 0)
                                    {
                                        iNext = maybeNext;
                                        iNextId = maybeNextId;
                                    }
                                    else
                                    {
                                        iDoCompare = false;
                                    }
                                }
                                else
                                {
                                    iNext = maybeNext;
                                    iNextId = maybeNextId;
                                }
                            }
                            else
                            {
                                iNextValid = false;
                            }
                        }
                        else
                        {
                            iNext = maybeNext;
                            iNextId = maybeNextId;
                        }
                    }
                    else
                    {
                        // Remote rows ran out. If this pass emitted the local row (compare < 0),
                        // iNext has not gone out yet and stays pending. Local advances unless its
                        // row was not emitted (compare > 0). Example: local 1, 2 and remote 1, 3
                        // emit merged 1 and local 2 here, then 3 as the pending row at the end.
                        iNextNonNull = false;
                        iNextPending = compare < 0;
                        if (!(compare > 0))
                        {
                            if (!localIterator.MoveNext())
                            {
                                iNextValid = false;
                            }
                        }
                    }

                    yield return next.RowData;
                }

                // Runs once local rows have run out. Each remaining remote row is emitted, filling
                // only null columns. The row is built over a clone of the local iterator's current
                // row when the keys are equal, otherwise over an empty merged row.
                while (iNextNonNull)
                {
                    iNext = remoteIterator.Current;
                    iNextId = getPk(iNext);
                    compare = localIterator.CurrentRowId.CompareTo(iNextId);
                    IIndexedRow next;
                    if (compare == 0)
                    {
                        next = (IIndexedRow)localIterator.Current.Clone();
                    }
                    else
                    {
                        next = context.CreateRow();
                    }

                    foreach (var column in remoteColumns)
                    {
                        if (next[column] == null)
                        {
                            next[column] = iNext[column];
                        }
                    }
                    yield return next.RowData;

                    if (!remoteIterator.MoveNext())
                    {
                        break;
                    }
                }

                // Runs when local rows remain after remote rows ran out. Remaining local rows go
                // out as clones, a pending remote row goes out before the first local row with a
                // greater key, and a local row whose key equals iNextId takes its values into null
                // columns.
                if (iNextValid)
                {
                    do
                    {
                        IIndexedRow next = (IIndexedRow) localIterator.Current.Clone();
                        compare = localIterator.CurrentRowId.CompareTo(iNextId);
                        // A pending remote row whose key falls before this local row is emitted
                        // first, copied onto the merged column layout.
                        if (iNextPending && compare > 0)
                        {
                            iNextPending = false;
                            yield return ToMergedLayout(iNext).RowData;
                        }
                        if (compare == 0)
                        {
                            iNextPending = false;
                            foreach (var column in remoteColumns)
                            {
                                if (column.Equals(primaryKeyColumn))
                                {
                                    if (localIterator.CurrentRowId.NumberOfKeys < iNextId.NumberOfKeys)
                                    {
                                        next[column] = iNextId;
                                    }
                                }
                                else if (next[column] == null)
                                {
                                    next[column] = iNext[column];
                                }
                            }                           
                        }
                        yield return next.RowData;
                    } while (localIterator.MoveNext());
                }

                // A remote row with a key greater than the last local row has not been emitted
                // yet, so it is copied onto the merged column layout and appended at the end.
                if (iNextPending)
                {
                    yield return ToMergedLayout(iNext).RowData;
                }
            }
        }

        /// <summary>
        /// Keeps value i when allColumns[i] is among visibleColumns, so allColumns must describe
        /// the layout of row. Example: allColumns [Id, Name, City] with visible {Name} turns [7,
        /// "x", "Oslo"] into ["x"].
        /// </summary>
        public static ExportRow FilterRow(ExportRow row,
                                          IList<IExportDataColumn> allColumns,
                                          ICollection<IExportDataColumn> visibleColumns)
        {
            var result = new ExportRow();
            for (int i = 0; i < row.ColumnValues.Count; i++)
            {
                if (visibleColumns.Contains(allColumns[i]))
                {
                    result.ColumnValues.Add(row.ColumnValues[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Equality and hash come only from Column, so Visible has no effect on lookups in the
        /// column set or on Merge's IndexOf.
        /// </summary>
        private struct VisibleColumn : IEquatable<VisibleColumn>
        {
            [NotNull]
            public readonly IExportDataColumn Column;
            public bool Visible;

            public VisibleColumn(IExportDataColumn column, bool visible = true)
                : this()
            {
                this.Column = column;
                this.Visible = visible;
            }

            public bool Equals(VisibleColumn other)
            {
                return this.Column.Equals(other.Column);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                return obj is VisibleColumn && this.Equals((VisibleColumn)obj);
            }

            public override int GetHashCode()
            {
                return this.Column.GetHashCode();
            }
        }

        /// <summary>
        /// Trailing nulls are dropped before storing and hashing, so [1, "a", null] and [1, "a"]
        /// are equal keys. The hash folds each non-null value as hash * 31 + value hash, which
        /// wraps on overflow unless the build enables checked arithmetic.
        /// </summary>
        private struct ExportRowKey: IEquatable<ExportRowKey>
        {
            public readonly IList<object> ColumnValues;
            private readonly int hash;

            public ExportRowKey([NotNull] IList<object> values)
            {
                // Finds the last non-null value; i ends at -1 when every value is null, giving an
                // empty key.
                int i = values.Count - 1;
                for (; i >= 0; --i)
                {
                    if (values[i] == null)
                    {
                        continue;
                    }
                    break;
                }
                this.hash = 0;
                this.ColumnValues = new List<object>(i + 1);
                for (int j = 0; j <= i; j++)
                {
                    var val = values[j];
                    this.ColumnValues.Add(val);
                    if (val != null)
                    {
                        this.hash = this.hash * 31 + val.GetHashCode();
                    }
                }
            }

            public bool Equals(ExportRowKey other)
            {
                // A default-constructed key has no list and equals only another such key.
                if (this.ColumnValues == null)
                {
                    return other.ColumnValues == null;
                }
                return this.ColumnValues.SequenceEqual(other.ColumnValues);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                return obj is ExportRowKey && this.Equals((ExportRowKey)obj);
            }

            public override int GetHashCode()
            {
                return this.hash;
            }
        }

        /// <summary>
        /// Lazily yields the first row for each key, forgetting old keys once more than
        /// maxBufferSize are held, and stops after maxRowCount rows. Unlike Merge, it skips
        /// duplicates instead of passing them through.
        /// </summary>
        public static IEnumerable<ExportRow> DeduplicateRows(
            IEnumerable<ExportRow> rows, IList<IExportDataColumn> columns, int maxRowCount = int.MaxValue, int maxBufferSize = MAX_DUP_ROWS)
        {
            var distinctColumns = ExportUtils.GetDistinctColumns(columns);
            var context = new ExportContext(columns);
            var dupRows = new HashSet<ExportRowKey>();
            var dupRowsList = new CircularBuffer<ExportRowKey>(maxBufferSize);
            int count = 0;
            foreach (var row in rows.Select(r => context.WrapRow(r)))
            {
                var key = BuildExportRowKey(distinctColumns, row, count);
                if (!dupRows.Add(key))
                {
                    continue;
                }

                if (dupRows.Count > maxBufferSize)
                {
                    dupRows.Remove(dupRowsList.First);
                }
                dupRowsList.Add(key);

                yield return row.RowData;

                // count equals the number of rows yielded so far, and it also serves as the key
                // when there are no distinct columns.
                if (++count >= maxRowCount)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// With no distinct columns, the key is the running count, which changes after every
        /// accepted row, so no row counts as a duplicate and only the row cap applies. Otherwise
        /// the key is the row's values in the distinct columns, in that order.
        /// </summary>
        private static ExportRowKey BuildExportRowKey(ICollection<IExportDataColumn> distinctColumns,
                                              IIndexedRow row, int rowCount)
        {
            if (distinctColumns.Count <= 0)
            {
                return new ExportRowKey(new List<object> { rowCount });
            }
            var key = new List<object>();
            foreach (var column in distinctColumns)
            {
                key.Add(row[column]);
            }
            return new ExportRowKey(key);
        }

        #region IList<ExportRow> Members

        public int Count
        {
            get
            {
                return this.rows.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public ExportRow this[int index]
        {
            get
            {
                return this.rows[index];
            }
            set
            {
                this.Insert(index, value);
            }
        }

        public int IndexOf(ExportRow item)
        {
            return this.rows.IndexOf(item);
        }

        public void Insert(int index, ExportRow item)
        {
        }

        public void RemoveAt(int index)
        {
        }

        public void Add(ExportRow item)
        {
        }

        public void Clear()
        {
            // Same effect as ClearAll: rows go, and every column except the primary key is
            // removed, walking backwards so RemoveAt doesn't shift entries not yet visited.
            this.rows.Clear();
            for (int i = this.columns.Count - 1; i >= 0; --i)
            {
                if (Equals(this.primaryKeyColumn, this.columns[i].Column))
                {
                    continue;
                }
                this.columns.RemoveAt(i);
            }
        }

        public bool Contains(ExportRow item)
        {
            return this.rows.Contains(item);
        }

        public void CopyTo(ExportRow[] array, int arrayIndex)
        {
            this.rows.CopyTo(array, arrayIndex);
        }

        public bool Remove(ExportRow item)
        {
            return false;
        }

        public IEnumerator<ExportRow> GetEnumerator()
        {
            // Enumerates the live List<ExportRow>. A Merge, Set or ReorderColumns during
            // enumeration changes that list, and List<T>'s enumerator then throws on the next
            // step.
            return this.rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.rows.GetEnumerator();
        }
        #endregion

        public object Clone()
        {
            // Gives a buffer with its own row list and column set but the same row and column
            // objects, through the protected copy constructor.
            return new RowBuffer(this);
        }
    }
}
