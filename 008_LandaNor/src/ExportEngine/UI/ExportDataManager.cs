/*
 * Keeps the load state of export columns for a preview: which row-key ranges of each requested
 * column have arrived, and whether each column covers the export range from ExportStartId to
 * ExportEndId. ColumnsRequested registers columns and ColumnsLoaded records arrived ranges.
 * ColumnsLoaded, the Clear methods and changes to the range or selection re-evaluate the cached
 * flags in columnLoadedInfo. They raise ColumnLoadedChanged for the columns whose flag changed,
 * with unloaded columns reported before loaded ones. IsPreviewLoaded summarizes whether every
 * selected column is loaded and raises IsPreviewLoadedChanged only when it flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using NorveRel.Export;
using JetBrains.Annotations;

namespace LandaNor.ExportEngine.UI
{
    public class ExportDataManager
    {
        #region Fields

        /// <summary>
        /// Written directly only in the constructor; everywhere else it goes through
        /// IsPreviewLoaded, so the change event fires.
        /// </summary>
        private bool isPreviewLoaded;

        /// <summary>
        /// Becomes true the first time the ExportStartId setter runs, even with the value already
        /// held, and is never reset. While this flag and endIdSet are both false, CheckColumnLoaded
        /// reports every column as not loaded.
        /// </summary>
        private bool startIdSet;

        private CompositeExportRowKey exportStartId;

        /// <summary>
        /// Same rule as startIdSet, for the ExportEndId setter.
        /// </summary>
        private bool endIdSet;

        private CompositeExportRowKey exportEndId;

        /// <summary>
        /// Cached loaded flag for each registered column, added together with its ExportColumnData
        /// in ColumnsRequested. The indexer reads elsewhere rely on that pairing and would throw
        /// KeyNotFoundException for a column without an entry.
        /// </summary>
        private readonly IDictionary<IExportDataColumn, bool> columnLoadedInfo;

        /// <summary>
        /// One entry per distinct requested column, matched by Equals, in request order, each
        /// holding a clone of the column and its loaded ranges.
        /// </summary>
        private readonly IList<ExportColumnData> columns;
        
        /// <summary>
        /// The selection as the caller gave it. It may include columns that were never registered;
        /// IsRowLoaded and AreRowsLoaded skip those, and CheckIsPreviewLoaded counts them as not
        /// loaded.
        /// </summary>
        private readonly IList<IExportDataColumn> selectedColumns;

        #endregion

        #region Events

        public event EventHandler<ExportDataColumnsLoadedChangedEventArgs> ColumnLoadedChanged;

        public event EventHandler IsPreviewLoadedChanged;

        #endregion

        #region Properties

        public bool IsPreviewLoaded
        {
            get => isPreviewLoaded;

            protected set
            {
                if (isPreviewLoaded == value)
                {
                    return;
                }

                isPreviewLoaded = value;
                OnIsPreviewLoadedChanged();
            }
        }

        public CompositeExportRowKey ExportStartId
        {
            get => exportStartId;

            set
            {
                // The start is marked as set before the equality check. Assigning the current
                // value, null included, therefore still enables CheckColumnLoaded but triggers no
                // re-evaluation.
                startIdSet = true;
                // Null-aware equality: two nulls are equal; otherwise Equals on the stored key
                // decides.
                if ((exportStartId == null && value == null) ||
                    (exportStartId != null && exportStartId.Equals(value)))
                {
                    return;
                }

                exportStartId = value;
                // Every column flag is re-evaluated against the new range before
                // CheckIsPreviewLoaded reads those flags.
                CheckAllColumns();
                CheckIsPreviewLoaded();
            }
        }

        public CompositeExportRowKey ExportEndId
        {
            get => exportEndId;

            set
            {
                // Same rules as ExportStartId, applied to the end of the export range.
                endIdSet = true;
                if ((exportEndId == null && value == null) ||
                    (exportEndId != null && exportEndId.Equals(value)))
                {
                    return;
                }

                exportEndId = value;
                CheckAllColumns();
                CheckIsPreviewLoaded();
            }
        }

        /// <summary>
        /// Each element comes from ExportColumnData.Column, which returns a Clone() result, in
        /// request order, and a new list is built on each read.
        /// </summary>
        public IList<IExportDataColumn> Columns => columns.Select(c => c.Column).ToList();

        public IList<IExportDataColumn> SelectedColumns
        {
            get => selectedColumns.ToList();

            set
            {
                // A null selection is treated as empty, which deselects every column.
                IList<IExportDataColumn> newColumns = value ?? new List<IExportDataColumn>();

                var modifiedColumns = new List<IExportDataColumn>();

                // Walks backwards so that RemoveAt does not shift the entries still to be visited.
                for (int i = selectedColumns.Count - 1; i >= 0; i--)
                {
                    int idx = newColumns.IndexOf(selectedColumns[i]);
                    if (idx < 0)
                    {
                        selectedColumns.RemoveAt(i);
                        continue;
                    }

                    // A kept column is replaced only when it supports parameters and its
                    // Parameters differ from the incoming column's. It is then swapped for a clone
                    // of the new column and recorded, so its rows loaded under the old Parameters
                    // are cleared below.
                    if (!selectedColumns[i].SupportsParameters || Equals(selectedColumns[i].Parameters, newColumns[idx].Parameters))
                    {
                        continue;
                    }

                    selectedColumns[i] = newColumns[idx].Clone() as IExportDataColumn;
                    modifiedColumns.Add(selectedColumns[i]);
                }

                // Columns not yet selected are appended in the order of the new list; columns
                // already kept stay in their old positions.
                for (int i = 0; i < newColumns.Count; i++)
                {
                    if (selectedColumns.IndexOf(newColumns[i]) < 0)
                    {
                        selectedColumns.Add(newColumns[i]);
                    }
                }

                // Clearing runs after the selection is rebuilt. ClearColumn does not recheck the
                // preview, so the two calls after this loop cover that.
                foreach (IExportDataColumn column in modifiedColumns)
                {
                    ClearColumn(column);
                }

                CheckAllColumns();

                CheckIsPreviewLoaded();
            }
        }

        /// <summary>
        /// Computed on each read from the stored ranges rather than from columnLoadedInfo, and
        /// covers every registered column, selected or not.
        /// </summary>
        public IList<IExportDataColumn> LoadedColumns
        {
            get
            {
                var loadedColumns = new List<IExportDataColumn>();
                foreach (ExportColumnData columnData in columns)
                {
                    if (CheckColumnLoaded(columnData, ExportStartId, ExportEndId))
                    {
                        loadedColumns.Add(columnData.Column);
                    }
                }

                return loadedColumns;
            }
        }

        #endregion

        #region Constructors and destructors

        public ExportDataManager()
        {
            columnLoadedInfo = new Dictionary<IExportDataColumn, bool>();
            selectedColumns = new List<IExportDataColumn>();
            columns = new List<ExportColumnData>();

            isPreviewLoaded = true; // Since there are no columns
        }

        #endregion

        #region Public methods

        /// <summary>
        /// True when every selected, registered column has one stored interval that contains rowId.
        /// Unselected or unregistered columns are ignored, so an empty selection gives true. While
        /// neither end of the range has ever been set, any selected registered column makes the
        /// result false.
        /// </summary>
        public bool IsRowLoaded(CompositeExportRowKey rowId)
        {
            var selected = new HashSet<IExportDataColumn>(selectedColumns);
            foreach (ExportColumnData columnData in columns)
            {
                if (selected.Contains(columnData.Column) && !CheckColumnLoaded(columnData, rowId, rowId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reduces rowIds to their smallest and largest keys and asks whether each selected,
        /// registered column has one interval covering that whole span. The gaps between the rows
        /// must therefore be loaded too: rows 2 and 9 need one interval running from at most 2 to
        /// at least 9.
        /// </summary>
        public bool AreRowsLoaded(IEnumerable<CompositeExportRowKey> rowIds)
        {
            var selected = new HashSet<IExportDataColumn>(selectedColumns);
            CompositeExportRowKey startId = null;
            CompositeExportRowKey endId = null;
            foreach (CompositeExportRowKey rowId in rowIds)
            {
                if (startId == null)
                {
                    startId = rowId;
                    endId = rowId;
                    continue;
                }

                if (rowId.CompareTo(startId) < 0)
                {
                    startId = rowId;
                }

                if (rowId.CompareTo(endId) > 0)
                {
                    endId = rowId;
                }
            }

            // An empty sequence counts as loaded.
            if (startId == null)
            {
                return true;
            }

            foreach (ExportColumnData columnData in columns)
            {
                if (selected.Contains(columnData.Column) && !CheckColumnLoaded(columnData, startId, endId))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Internal stuff

        /// <summary>
        /// Registers columns not seen before and reports their initial state; columns already
        /// registered are skipped and raise nothing.
        /// </summary>
        public void ColumnsRequested(IList<IExportDataColumn> requestedColumns)
        {
            var alreadyLoadedColumns = new List<IExportDataColumn>();
            var notLoadedColumns = new List<IExportDataColumn>();
            // When a range end has been set but the start is null, new columns are marked loaded
            // at once instead of waiting for ColumnsLoaded.
            bool idsCustom = (startIdSet || endIdSet) && exportStartId == null;
            foreach (IExportDataColumn requestedColumn in requestedColumns)
            {
                ExportColumnData columnData = columns.FirstOrDefault(c => c.Column.Equals(requestedColumn));

                if (columnData != null)
                {
                    continue;
                }

                columns.Add(new ExportColumnData(requestedColumn));
                columnLoadedInfo.Add(requestedColumn, idsCustom);
                if (idsCustom)
                {
                    alreadyLoadedColumns.Add(requestedColumn);
                }
                else
                {
                    notLoadedColumns.Add(requestedColumn);
                }
            }

            // Not-loaded columns are reported before loaded ones, the same order the other
            // notifiers use.
            if (notLoadedColumns.Count > 0)
            {
                OnColumnsLoadedChanged(notLoadedColumns, false);
            }

            if (alreadyLoadedColumns.Count > 0)
            {
                OnColumnsLoadedChanged(alreadyLoadedColumns, true);
            }

            CheckIsPreviewLoaded();
        }

        /// <summary>
        /// Records that rows startId..endId arrived for each given column, then checks the column
        /// against the export range, not the arrived range. For example, with an export range of
        /// 1..10, a load of 1..5 leaves the column unloaded (10 is past 5). A later load of 0..12
        /// makes it loaded.
        /// </summary>
        public void ColumnsLoaded(IList<IExportDataColumn> loadedColumns, CompositeExportRowKey startId, CompositeExportRowKey endId)
        {
            var columnsLoadedList = new List<IExportDataColumn>();
            var columnsUnloadedList = new List<IExportDataColumn>();
            foreach (IExportDataColumn loadedColumn in loadedColumns)
            {
                ExportColumnData columnData = columns.FirstOrDefault(c => c.Column.Equals(loadedColumn));

                // Columns never passed to ColumnsRequested are ignored, so their rows are not
                // tracked.
                if (columnData == null)
                {
                    continue;
                }

                columnData.RowsLoaded(startId, endId);

                bool oldValue = columnLoadedInfo[columnData.Column];
                bool newValue = CheckColumnLoaded(columnData, exportStartId, exportEndId);
                if (newValue == oldValue)
                {
                    continue;
                }

                columnLoadedInfo[columnData.Column] = newValue;

                if (newValue)
                {
                    columnsLoadedList.Add(columnData.Column);
                }
                else
                {
                    columnsUnloadedList.Add(columnData.Column);
                }
            }

            if (columnsUnloadedList.Count > 0)
            {
                OnColumnsLoadedChanged(columnsUnloadedList, false);
            }

            if (columnsLoadedList.Count > 0)
            {
                OnColumnsLoadedChanged(columnsLoadedList, true);
            }

            CheckIsPreviewLoaded();
        }

        /// <summary>
        /// The coverage test behind every flag. It is false until either range end has been set.
        /// After that, a null end yields true only for a null start; otherwise one stored interval
        /// must contain startId..endId.
        /// </summary>
        private bool CheckColumnLoaded(ExportColumnData columnData, CompositeExportRowKey startId, CompositeExportRowKey endId)
        {
            if (!startIdSet && !endIdSet)
            {
                return false;
            }

            return endId == null ? startId == null : columnData.IsLoaded(startId, endId);
        }

        /// <summary>
        /// Reads only the cached flag; unknown columns report false.
        /// </summary>
        public bool IsColumnLoaded(IExportDataColumn column)
        {
            return columnLoadedInfo.TryGetValue(column, out bool val) && val;
        }

        /// <summary>
        /// Returns null for an unregistered column, otherwise a fresh copy of its interval list.
        /// </summary>
        public IList<IInterval<CompositeExportRowKey>> GetLoadedRowIntervals(IExportDataColumn column)
        {
            return columns.FirstOrDefault(c => c.Column.Equals(column))?.LoadedRowIntervals;
        }

        /// <summary>
        /// Forgets the loaded rows of every column but keeps the columns registered and selected.
        /// With a non-null ExportEndId, every flag therefore turns false.
        /// </summary>
        public void Clear()
        {
            var loadedColumns = new List<IExportDataColumn>();
            var unloadedColumns = new List<IExportDataColumn>();

            foreach (ExportColumnData columnData in columns)
            {
                columnData.Clear();

                bool oldValue = columnLoadedInfo[columnData.Column];
                bool newValue = CheckColumnLoaded(columnData, exportStartId, exportEndId);
                if (newValue == oldValue)
                {
                    continue;
                }

                columnLoadedInfo[columnData.Column] = newValue;

                if (newValue)
                {
                    loadedColumns.Add(columnData.Column);
                }
                else
                {
                    unloadedColumns.Add(columnData.Column);
                }
            }

            if (unloadedColumns.Count > 0)
            {
                OnColumnsLoadedChanged(unloadedColumns, false);
            }

            if (loadedColumns.Count > 0)
            {
                OnColumnsLoadedChanged(loadedColumns, true);
            }

            CheckIsPreviewLoaded();
        }

        /// <summary>
        /// Clears one column's rows and raises at most one event, naming the column as passed in.
        /// Unknown columns are ignored, and IsPreviewLoaded is not rechecked here.
        /// </summary>
        public void ClearColumn(IExportDataColumn column)
        {
            int idx = columns.IndexOf(c => c.Column.Equals(column));
            if (idx < 0)
            {
                return;
            }

            columns[idx].Clear();

            bool oldValue = columnLoadedInfo[columns[idx].Column];
            bool newValue = CheckColumnLoaded(columns[idx], exportStartId, exportEndId);
            if (oldValue == newValue)
            {
                return;
            }

            columnLoadedInfo[columns[idx].Column] = newValue;
            OnColumnsLoadedChanged(new[] { column }, newValue);
        }

        /// <summary>
        /// With a null start, the preview counts as loaded whatever the columns. Otherwise every
        /// selected column must be registered with a true cached flag, and an empty selection gives
        /// true.
        /// </summary>
        private void CheckIsPreviewLoaded()
        {
            if (exportStartId == null)
            {
                IsPreviewLoaded = true;
                return;
            }

            foreach (IExportDataColumn selectedColumn in selectedColumns)
            {
                ExportColumnData columnData = columns.FirstOrDefault(c => c.Column.Equals(selectedColumn));

                if (columnData == null)
                {
                    IsPreviewLoaded = false;
                    return;
                }

                if (!columnLoadedInfo[selectedColumn])
                {
                    IsPreviewLoaded = false;
                    return;
                }
            }

            IsPreviewLoaded = true;
        }

        /// <summary>
        /// Re-evaluates every registered column, selected or not, against the current export range
        /// and reports only the flags that changed.
        /// </summary>
        private void CheckAllColumns()
        {
            var loadedColumns = new List<IExportDataColumn>();
            var unloadedColumns = new List<IExportDataColumn>();

            foreach (ExportColumnData columnData in columns)
            {
                bool oldValue = columnLoadedInfo[columnData.Column];
                bool newValue = CheckColumnLoaded(columnData, exportStartId, exportEndId);
                if (newValue == oldValue)
                {
                    continue;
                }

                columnLoadedInfo[columnData.Column] = newValue;

                if (newValue)
                {
                    loadedColumns.Add(columnData.Column);
                }
                else
                {
                    unloadedColumns.Add(columnData.Column);
                }
            }

            if (unloadedColumns.Count > 0)
            {
                OnColumnsLoadedChanged(unloadedColumns, false);
            }

            if (loadedColumns.Count > 0)
            {
                OnColumnsLoadedChanged(loadedColumns, true);
            }
        }

        #endregion

        #region Event invocators

        private void OnIsPreviewLoadedChanged()
        {
            IsPreviewLoadedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The list is passed into the event args by reference.
        /// </summary>
        private void OnColumnsLoadedChanged([NotNull] IList<IExportDataColumn> changedColumns, bool value)
        {
            ColumnLoadedChanged?.Invoke(this, new ExportDataColumnsLoadedChangedEventArgs(changedColumns, value));
        }

        #endregion
    }
}
