/*
 * Drives a QuickSearchGridEx that shows export rows. Each row is wrapped in ExportRowWrapper,
 * whose string indexer maps a field key to a position in the row's ColumnValues. It does this
 * through the columnFieldIndexes dictionary it shares with this manager, so index changes reach
 * rows already in the grid. UpdateRowData first brings fieldList, that dictionary and
 * currentFields in line with the given ExportColumnFieldInfo list, then replaces the items.
 * SetMissingNamesMode is the one path that fills the grid with something other than wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using NorveRel.Export;
using Qualara.GUI.QuickSearchGrid;
using TorleNex.Grid;
using JetBrains.Annotations;

namespace LandaNor.ExportEngine.UI
{
    public class ExportGridManager
    {
        #region Helper classes

        /// <summary>
        /// Item type handed to the grid; it holds no values of its own and reads them from the
        /// wrapped row when asked.
        /// </summary>
        private class ExportRowWrapper
        {
            #region Properties

            public ExportRow Row { get; }

            #endregion

            #region Fields

            /// <summary>
            /// The same dictionary instance as the manager's field, not a copy, so later updates
            /// are seen at once.
            /// </summary>
            private readonly IDictionary<string, int> columnFieldIndexes;

            #endregion

            #region Indexers

            [UsedImplicitly]
            public object this[string columnKey]
            {
                get
                {
                    // A key missing from the map makes the dictionary indexer throw
                    // KeyNotFoundException. A mapped index outside ColumnValues yields null
                    // instead, for example index 5 on a row with 3 values.
                    int index = columnFieldIndexes[columnKey];
                    if (index < 0 || index >= Row.ColumnValues.Count)
                    {
                        return null;
                    }

                    return Row.ColumnValues[index];
                }
            }

            #endregion

            #region Constructors and destructors

            public ExportRowWrapper(ExportRow exportRow, IDictionary<string, int> columnFieldIndexes)
            {
                Row = exportRow;
                this.columnFieldIndexes = columnFieldIndexes;
            }

            #endregion
        }

        #endregion

        #region Fields

        private readonly IList<ExportColumnFieldInfo> currentFields;

        private readonly FieldList fieldList;

        private readonly QuickSearchGridEx gridRows;

        private readonly IDictionary<string, int> columnFieldIndexes;

        #endregion

        #region Events

        public event EventHandler SelectedRowsChanged;

        #endregion

        #region Properties

        public IList<ExportRow> SelectedExportRows
        {
            get
            {
                var rows = new List<ExportRow>();
                foreach (object item in gridRows.SelectedItems)
                {
                    // Only ExportRowWrapper items count, so while SetMissingNamesMode has put raw
                    // names into the grid this list is empty.
                    if (item is ExportRowWrapper wrapper)
                    {
                        rows.Add(wrapper.Row);
                    }
                }

                return rows;
            }
        }

        public IList<int> SelectedExportRowIndexes => gridRows.SelectedRowIndexes.ToList();

        #endregion

        #region Constructors and destructors

        public ExportGridManager(QuickSearchGridEx gridRows)
        {
            this.gridRows = gridRows;
            // Automatic column fitting is turned off here, and per field in UpdateGridFields.
            this.gridRows.AutoFitColumnsOnFieldChange = false;
            this.gridRows.UseAdvancedColumnAutoFit = false;
            // The grid receives fieldList only when it loads; the same instance is then edited in
            // place by the other methods.
            this.gridRows.Load += GridRows_Load;

            this.gridRows.SelectionChanged += GridRows_SelectionChanged;

            gridRows.DataSource.ItemType = typeof(ExportRowWrapper);

            fieldList = new FieldList();
            currentFields = new List<ExportColumnFieldInfo>();
            columnFieldIndexes = new Dictionary<string, int>();
        }

        #endregion

        #region Public methods

        public void UpdateRows(IEnumerable<ExportRow> rows)
        {
            // Each wrapper gets the shared index map, not a snapshot of it.
            gridRows.Items = rows.Select(r => new ExportRowWrapper(r, columnFieldIndexes)).ToList();
        }

        #endregion

        #region Event handlers

        private void GridRows_SelectionChanged(object sender, EventArgs e)
        {
            SelectedRowsChanged?.Invoke(this, e);
        }

        private void GridRows_Load(object sender, EventArgs e)
        {
            gridRows.Fields = fieldList;
        }

        #endregion

        public void UpdateRowData([NotNull] IEnumerable<ExportRow> newRows, [NotNull] IList<ExportColumnFieldInfo> gridFields)
        {
            // Fields are updated before the rows are swapped, both inside the PerformUpdate scope,
            // which the using block disposes on exit.
            using (gridRows.PerformUpdate())
            {
                UpdateGridFields(gridFields);
                UpdateRows(newRows);
            }
        }

        /// <summary>
        /// Replaces all column fields with a single Name field; the next UpdateGridFields adds the
        /// column fields again.
        /// </summary>
        public void SetMissingNamesMode([NotNull] IList<object> missingNames)
        {
            fieldList.Clear();
            currentFields.Clear();
            columnFieldIndexes.Clear();
            fieldList.Add(new FieldInfo("MissingName", "Name", typeof(string), true, null));

            gridRows.Items = missingNames;
        }

        #region Core

        private void UpdateGridFields(IList<ExportColumnFieldInfo> gridFields)
        {
            // With no column fields yet, the list may still hold the missing-names Name field.
            if (currentFields.Count == 0)
            {
                fieldList.Clear();
            }

            // Walks backwards so that RemoveAt does not shift unvisited entries. It drops every
            // field whose column is no longer in gridFields from all three structures.
            for (int i = currentFields.Count - 1; i >= 0; i--)
            {
                if (gridFields.IndexOf(f => f.Column.Equals(currentFields[i].Column)) != -1)
                {
                    continue;
                }

                string key = GetColumnKey(currentFields[i].Column);
                columnFieldIndexes.Remove(key);
                FieldInfo fieldInfo = fieldList[key];
                fieldList.Remove(fieldInfo);
                currentFields.RemoveAt(i);
            }

            var maskedFields = new List<string>();
            foreach (ExportColumnFieldInfo gridField in gridFields)
            {
                // Matching is by column Equals, while the grid key is Category_Name. Two columns
                // with the same key would make columnFieldIndexes.Add throw ArgumentException.
                int idx = currentFields.IndexOf(f => f.Column.Equals(gridField.Column));
                string fieldKey = GetColumnKey(gridField.Column);
                if (idx < 0)
                {
                    columnFieldIndexes.Add(fieldKey, gridField.ColumnIndex);
                    currentFields.Add(gridField);
                    // New fields go to the end of fieldList; existing fields keep their place even
                    // if gridFields lists them in another order.
                    fieldList.Add(new FieldInfo(fieldKey, gridField.Caption, gridField.DataType, gridField.Selected, null) { AutoFitColumnWidth = false, Busy = gridField.IsBusy });
                }
                else
                {
                    UpdateExistingGridField(idx, gridField);
                }

                if (gridField.Masked)
                {
                    maskedFields.Add(fieldKey);
                }
            }

            // The masked set is replaced as a whole, so fields that are no longer masked lose
            // their masking.
            gridRows.MaskedFieldNames = maskedFields;
        }

        /// <summary>
        /// Updates one field that is already shown; it can only add the field's key to the masked
        /// names, never remove it. Unknown columns are ignored.
        /// </summary>
        private void UpdateGridField(ExportColumnFieldInfo gridField)
        {
            int idx = currentFields.IndexOf(f => f.Column.Equals(gridField.Column));
            if (idx < 0)
            {
                return;
            }

            UpdateExistingGridField(idx, gridField);
            if (!gridField.Masked)
            {
                return;
            }

            string key = GetColumnKey(gridField.Column);
            if (!gridRows.MaskedFieldNames.Contains(key))
            {
                gridRows.MaskedFieldNames.Add(key);
            }
        }

        /// <summary>
        /// Brings the stored entry for one column in line with gridField property by property,
        /// touching the grid field only where a value differs.
        /// </summary>
        private void UpdateExistingGridField(int index, ExportColumnFieldInfo gridField)
        {
            string fieldKey = GetColumnKey(gridField.Column);
            if (currentFields[index].ColumnIndex != gridField.ColumnIndex)
            {
                // Because the wrappers share this map, rows already in the grid read from the new
                // position at once.
                columnFieldIndexes[fieldKey] = gridField.ColumnIndex;
                currentFields[index] = currentFields[index].ChangeColumnIndex(gridField.ColumnIndex);
            }

            if (currentFields[index].Selected != gridField.Selected)
            {
                currentFields[index] = currentFields[index].InvertSelected();
                fieldList[fieldKey].Visible = gridField.Selected;
            }

            if (currentFields[index].IsBusy != gridField.IsBusy)
            {
                currentFields[index] = currentFields[index].InvertIsBusy();
                fieldList[fieldKey].Busy = gridField.IsBusy;
            }

            // The caption is refreshed only when a parameterized column's Parameters differ. In
            // that case the stored entry is replaced by a clone of gridField as well.
            if (!currentFields[index].Column.SupportsParameters ||
                Equals(currentFields[index].Column.Parameters, gridField.Column.Parameters))
            {
                return;
            }

            currentFields[index] = gridField.Clone() as ExportColumnFieldInfo;
            fieldList[fieldKey].Caption = gridField.Caption;
        }

        /// <summary>
        /// The key is Category, an underscore, then Name; for example, "Sales" and "Total" give
        /// "Sales_Total".
        /// </summary>
        private static string GetColumnKey(IExportDataColumn column) => $"{column.Category}_{column.Name}";

        #endregion
    }
}
