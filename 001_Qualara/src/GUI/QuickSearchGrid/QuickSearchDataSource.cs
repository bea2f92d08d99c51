using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.OGNL;


namespace Qualara.GUI.QuickSearchGrid {

    /// <summary>
    /// This class extracts data from a list of objects into a table, retrieving information about each object from the named fields.
    /// The field names are interpreted as OGNL expressions to be applied to each object.
    /// In addition, the original objects can be recalled from the rows of the table.
    /// </summary>

    public class QuickSearchDataSource : DataTable {
        /// <summary>
        /// Each row stores its source object in this column so that rows can be matched back to
        /// their objects.
        /// </summary>
        public const string ITEM_COLUMN_NAME = "__item__";

        private FieldList fields;
        private IEnumerable dataSource;
        private DataView dataView;

        private IRowColorSource rowColorSource;
        private string rowColorColumnName;
        private IRowColorSpec rowColorSpec;

        /// <summary>
        /// Maps field infos to column names
        /// </summary>
        private IDictionary<FieldInfo, string> fieldToColumn;

        /// <summary>
        /// Maps column names to field infos
        /// </summary>
        private IDictionary<string, FieldInfo> columnToField;

        /// <summary>
        /// Maps column names to field paths, i.e. sources for data in those columns
        /// </summary>
        private IDictionary<string, string> columnToFieldPath;

        /// <summary>
        /// Gets or sets the list of objects whose data fills the table. Each row keeps
        /// its associated object in the item column.
        /// </summary>
        [Description("The list whose properties are to be extracted.")]
        public IEnumerable DataSource {
            get { return dataSource; }
            set {
                // The old list and its items are unsubscribed first, so that changes to objects no
                // longer shown cannot update rows.
                if (dataSource == value) {
                    return;
                }

                var ol1 = dataSource as IObservableList;
                if (ol1 != null) {
                    ol1.ListChanged -= OnDataSourceListChanged;
                }
                if (dataSource != null) {
                    foreach (var i in dataSource.OfType<INotifyPropertyChanged>()) {
                        i.PropertyChanged -= OnItemPropertyChanged;
                    }
                }

                dataSource = value;

                var ol2 = value as IObservableList;
                if (ol2 != null) {
                    ol2.ListChanged += OnDataSourceListChanged;
                }

                // Rows are built before the new items are subscribed.
                RebuildData();
                if (dataSource != null) {
                    foreach (var i in dataSource.OfType<INotifyPropertyChanged>()) {
                        i.PropertyChanged += OnItemPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of FieldInfos containing the column names and OGNL expressions to be extracted from each object.
        /// The View will remain empty until this property is set.
        /// </summary>
        [Description("The list of columns that should be visible in this view. The view will not display any data unless this property is set.")]
        public FieldList Fields {
            get { return fields; }
            set {
                if (fields == value) {
                    return;
                }

                if (fields != null) {
                    fields.FieldsChanged -= OnFieldsChanged;
                    fields.FieldVisibilityChanged -= OnFieldVisibilityChanged;
                    fields.FieldBusyStateChanged -= OnFieldBusyStateChanged;
                }

                fields = value;
                if (value != null) {
                    value.FieldsChanged += OnFieldsChanged;
                    value.FieldVisibilityChanged += OnFieldVisibilityChanged;
                    value.FieldBusyStateChanged += OnFieldBusyStateChanged;
                }

                // The maps must be rebuilt before RebuildData, because extraction uses their
                // column names.
                RebuildFieldMaps();

                InvokeFieldsChanged(value, new EventArgs());

                RebuildData();
            }
        }

        /// <summary>
        /// Gets the filtered and sorted data source.
        /// </summary>
        [Description("Returns a filtered view of the data, suitable for binding to a DataGridView control.")]
        public DataView DataView {
            get {
                if (dataView == null) {
                    dataView = new DataView(this);
                }
                return dataView;
            }
        }


        /// <summary>
        /// Gets or sets a list that describes how rows should be coloured, based on the value in a specified column.
        /// </summary>
        [Description("Contains the list of colors that should be used to automatically colorize the rows")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IRowColorSource RowColorSource {
            get { return rowColorSource; }
            set {
                if (rowColorSource == value) {
                    return;
                }
                var ocl1 = rowColorSource as IObservableList;
                if (ocl1 != null) {
                    ocl1.ListChanged -= OnColorListChanged;
                }
                rowColorSource = value;
                var ocl2 = rowColorSource as IObservableList;
                if (ocl2 != null) {
                    ocl2.ListChanged += OnColorListChanged;
                }
                // A new colour source drops any cached colour codes, and the Reset notification
                // forces the spec to be recomputed.
                if (rowColorSource is RowColorList rowColorList) {
                    rowColorList.ClearCache();
                }
                OnColorListChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        /// <summary>
        /// Gets or sets the name of the column whose values are to be used for row coloring.
        /// </summary>
        [Description("The column whose values are used for row coloring")]
        public string RowColorColumnName {
            get { return rowColorColumnName; }
            set {
                if (rowColorColumnName == value) {
                    return;
                }
                rowColorColumnName = value;
                // The spec depends on the column, so it is recomputed lazily on the next read.
                rowColorSpec = null;
                OnRowColorChanged(new RowColorChangedEventArgs(rowColorSource, value));
            }
        }

        /// <summary>
        /// Returns the RowColorSpec object that contains information about automatically coloring rows in the view, based on the RowColorSource and RowColorColumnName.
        /// </summary>
        [Description("Describes how rows should be colored, according to the RowColorColumnName and RowColorSource properties. Returns null if coloring options are not set.")]
        public IRowColorSpec RowColorSpec {
            // This stays null until both the colour source and the column name are set.
            get {
                RebuildRowColorSpec();
                return rowColorSpec;
            }
        }


        /// <summary>
        /// Event that fires when the fields are changed or replaced.
        /// </summary>
        [Description("Fires when the fields are changed or replaced.")]
        public event FieldListChangedEventHandler FieldsChanged;

        /// <summary>
        /// Event that fires when the fields are checked or unchecked in the field chooser
        /// </summary>
        [Description("Fires when the fields are checked or unchecked in the field chooser.")]
        public event FieldChangedEventHandler FieldVisibilityChanged;

		/// <summary>
		/// Event that fires when the fields are marked as "busy" or "not busy"
		/// </summary>
		[Description("Fires when the fields are marked as \"Busy\" or \"Not Busy\"")]
		public event FieldChangedEventHandler FieldBusyStateChanged;

		/// <summary>
		/// Event that fires when the data is changed in ANY way.
		/// </summary>
		[Description("Fires when the data is changed in any way.")]
        public event EventHandler DataChanged;

        /// <summary>
        /// Occurs when the row coloring scheme is changed.
        /// </summary>
        [Description("Fires when the row coloring scheme is changed.")]
        public event RowColorChangedHandler RowColorChanged;

        
        /// <summary>
        /// Constructs a new QuickSearchList source.
        /// </summary>
        public QuickSearchDataSource() {
            dataSource = null;
            dataView = null;
            fields = null;
            fieldToColumn = new Dictionary<FieldInfo, string>();
            columnToField = new Dictionary<string, FieldInfo>();
            columnToFieldPath = new Dictionary<string, string>();
        }

        /// <summary>
        /// Constructs a new QuickSearchList with the given type of object as its data type. Builds
        /// a list of fields based on the properties of the item type.
        /// </summary>
        public QuickSearchDataSource(Type itemType) : this() {
            Fields = FieldList.AddOrderedProperties(itemType);
        }

        public void RebuildData() {
            // The filter and sort of the old view are captured so they can be reapplied to the
            // rebuilt view.
            String rowFilter = null;
            String sort = null;
            if (dataView != null) {
                rowFilter = dataView.RowFilter;
                sort = dataView.Sort;
            }

            // Reset clears both rows and columns. Without data or fields the table is left empty
            // and DataChanged is not raised.
            Reset();

            if (dataSource == null || fields == null) {
                return;
            }

            var accessor = ObjectAccessor.GetInstance();

            QueryUtils.ExtractData(this, dataSource, accessor, ITEM_COLUMN_NAME, fields.ToDataColumnArray(fieldToColumn), columnToFieldPath);
            // This replaces the view object, so anything bound to the earlier DataView keeps the
            // old one.
            dataView = new DataView(this);
            // A saved filter or sort can refer to columns that no longer exist. In that case it is
            // silently dropped instead of failing the rebuild.
            try {
                if (!String.IsNullOrEmpty(rowFilter)) {
                    dataView.RowFilter = rowFilter;
                }
                if (!String.IsNullOrEmpty(sort)) {
                    dataView.Sort = sort;
                }
            } catch (Exception) {
            }

            // Clears the color list cache, as color codes will need recalculating
            if (rowColorSource is RowColorList rowColorList) {
                rowColorList.ClearCache();
            }
            rowColorSpec = null;

            OnDataChanged(new EventArgs());
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e) {
            foreach (DataRow row in Rows) {
                // Rows are matched to objects by reference. Only the first matching row is
                // updated.
                if (row[ITEM_COLUMN_NAME] == sender) {
                    UpdateDataRow(row);
                    return;
                }
            }
        }

        private void UpdateDataRow(DataRow row) {
            var accessor = ObjectAccessor.GetInstance();
            QueryUtils.UpdateDataRow(row, accessor, row[ITEM_COLUMN_NAME], fields.ToDataColumnArray(fieldToColumn), columnToFieldPath);

            // Clears the color list cache, as color codes will need recalculating
            if (rowColorSource is RowColorList rowColorList) {
                rowColorList.ClearCache();
            }
            rowColorSpec = null;
        }
        
        public  void ApplyFilter(QuickFilter quickFilter)
        {
            DataView.RowFilter = quickFilter.ToRowFilter(this.Columns);
        }


        /// <summary>
        /// Returns the RowColorSpec object that contains information about automatically coloring rows in the view.
        /// The object's Analysis property will be null until the RowColorSpec object is retrieved from this method or
        /// from the RowColorSpec property.
        /// </summary>
        public IRowColorSpec RebuildRowColorSpec() {
            // The spec is null when colouring is not configured. If a spec is already cached this
            // also returns null, so callers should read the property to get the cached value.
            if (rowColorSpec != null || rowColorSource == null || rowColorColumnName == null) {
                return null;
            }

            rowColorSpec = rowColorSource.GetColorSpec(DataView, rowColorColumnName);

            return rowColorSpec;
        }

        public IRowColorSpec GetRowColorSpec(string columnName) {
            if (dataSource == null || rowColorSource == null || dataView == null) {
                return null;
            }
            return rowColorSource.GetColorSpec(dataView, columnName);
        }

        public string GetFieldColumnName(FieldInfo field) {
            // If the field has no mapping, its PropertyName is used as the column name.
            if (fieldToColumn == null) {
                return field.PropertyName;
            }

            if (!fieldToColumn.TryGetValue(field, out var result)) {
                return field.PropertyName;
            }
            return result;
        }

        public FieldInfo GetFieldByColumn(string columnName) {
            if (Fields == null) {
                return null;
            }
            FieldInfo result = null;
            // The column map is tried first, then a lookup of the field list by name.
            if (columnToField != null && !columnToField.TryGetValue(columnName, out result)) {
                result = null;
            }
            if (result == null) {
                result = fields[columnName];
            }
            return result;
        }

        private void RebuildFieldMaps() {
            // Column names are made case-safe because DataTable column names are not
            // case-sensitive. Field paths still use the original PropertyName.
            fieldToColumn = Db.QueryUtils.GetCaseSafeColumnNames(Fields, f => f.PropertyName);
            columnToField = new Dictionary<string, FieldInfo>();
            columnToFieldPath = new Dictionary<string, string>();
            foreach (var kvp in fieldToColumn) {
                columnToField[kvp.Value] = kvp.Key;
                columnToFieldPath[kvp.Value] = kvp.Key.PropertyName;
            }
        }

        #region Event handlers

        protected virtual void OnFieldsChanged(FieldList fieldList, EventArgs e) {
            // Events from a list that has since been replaced are ignored.
            if (fieldList != fields)
                return;
            RebuildFieldMaps();

            InvokeFieldsChanged(fieldList, e);
            RebuildData();
        }

        protected virtual void OnFieldVisibilityChanged(FieldList fieldList, FieldInfo fieldInfo) {
            InvokeFieldVisibilityChanged(fieldList, fieldInfo);
        }

        protected virtual void OnFieldBusyStateChanged(FieldList fieldList, FieldInfo fieldInfo) {
            InvokeFieldBusyStateChanged(fieldList, fieldInfo);
        }

        protected virtual void OnColorListChanged(Object sender, ListChangedEventArgs e) {
            rowColorSpec = null;
            OnRowColorChanged(new RowColorChangedEventArgs(rowColorSource, rowColorColumnName));
        }

        protected virtual void OnDataSourceListChanged(Object sender, ListChangedEventArgs e) {
            // Existing items are unsubscribed from the rows before the rebuild, since removed
            // items no longer appear in the sender.
            foreach (var item in this.Rows.Cast<DataRow>().Select(r => r[ITEM_COLUMN_NAME]).Where(i => i != null).OfType<INotifyPropertyChanged>()) {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
            RebuildData();
            foreach (var item in ((IEnumerable)sender).OfType<INotifyPropertyChanged>()) {
                // Removing the handler before adding it prevents double subscription for items
                // that stay in the list.
                item.PropertyChanged -= OnItemPropertyChanged;
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }
        #endregion Event handlers

        #region Event invocation



        /// <summary>
        /// Raises the DataChanged event
        /// </summary>
        protected virtual void OnDataChanged(EventArgs e) {
            DataChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the FieldsChanged event
        /// </summary>
        protected virtual void InvokeFieldsChanged(FieldList fieldList, EventArgs e) {
            if (fieldList != fields) {
                return;
            }
            FieldsChanged?.Invoke(fieldList, e);
        }

        /// <summary>
        /// Raises the FieldVisibilityChanged event
        /// </summary>
        protected virtual void InvokeFieldVisibilityChanged(FieldList fieldList, FieldInfo field) {
            if (fieldList != fields) {
                return;
            }
            FieldVisibilityChanged?.Invoke(fieldList, field);
        }

        /// <summary>
        /// Raises the FieldBusyStateChanged event
        /// </summary>
        protected virtual void InvokeFieldBusyStateChanged(FieldList fieldList, FieldInfo field) {
            if (fieldList != fields) {
                return;
            }
            FieldBusyStateChanged?.Invoke(fieldList, field);
        }

        /// <summary>
        /// Raises the RowColorChanged event
        /// </summary>
        protected virtual void OnRowColorChanged(RowColorChangedEventArgs e) {
            RowColorChanged?.Invoke(this, e);
        }

        #endregion Event invocation


        /// <summary>
        /// Updates any rows in the data table that contain any of the given items
        /// </summary>
        /// <param name="items"></param>
        public void UpdateItems(IEnumerable items) {
            var accessor = ObjectAccessor.GetInstance();

            // Unlike UpdateDataRow, this passes no column or path maps.
            var dataColumns = fields.ToDataColumnArray(null);

            // Items are matched by equality in a hash set, so every row whose object is in the set
            // is updated.
            var h = new HashSet<Object>(items.Cast<Object>());
            foreach (DataRow row in this.Rows) {
                var o = row[ITEM_COLUMN_NAME];
                if (h.Contains(o)) {
                    QueryUtils.UpdateDataRow(row, accessor, o, dataColumns, null);
                }
            }
        }

        public delegate void RowColorChangedHandler(object sender, RowColorChangedEventArgs e);
    }

    /// <summary>
    /// Contains data that describes a change to the row-alternating scheme used by a QuickSearchDataSource instance.
    /// </summary>
    [Description("Contains data that describes a change to the row-alternation scheme")]
    public class RowColorChangedEventArgs : EventArgs {
        public IRowColorSource RowColorList { get; internal set; }
        public string RowColorColumnName { get; internal set; }

        public RowColorChangedEventArgs(IRowColorSource rowColorList, string rowColorColumnName) {
            this.RowColorList = rowColorList;
            this.RowColorColumnName = rowColorColumnName;
        }
    }
}
