// Stand-in for the DevExpress WinForms suite (DevExpress.XtraGrid): the GridControl is a
// DataGridView in virtual mode, and its GridView holds the columns, the rows of the data source in
// their sorted and filtered order (a row handle is a row's place in that order), the selection and
// the events. The view infos and painters hand on what the DataGridView paints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }

    public class ViewRepositoryCollection : Collection<BaseView>
    {
        private readonly GridControl grid;
        internal ViewRepositoryCollection(GridControl grid) { this.grid = grid; }
        public void AddRange(BaseView[] views) { foreach (var v in views) Add(v); }
        protected override void InsertItem(int index, BaseView item) { base.InsertItem(index, item); item.GridControl = grid; }
    }

    /// <summary>Shows its MainView's rows in a DataGridView in virtual mode.</summary>
    public partial class GridControl : DataGridView
    {
        private BaseView mainView;
        private object dataSource;
        private ToolTipController toolTipController;

        public GridControl()
        {
            ViewCollection = new ViewRepositoryCollection(this);
            VirtualMode = true;
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            RowHeadersWidth = 24;
            BackgroundColor = SystemColors.Window;
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // Mono keeps a grid scrolled past the rows that it had no room for, when they fit and its scroll bar
            // goes (the first rows out of view, no bar to bring them back): they show from the first again.
            var bar = Controls.OfType<VScrollBar>().First();
            bar.VisibleChanged += (s, e) => { if (!bar.Visible && bar.Value > 0) { bar.Value = 0; OnResize(EventArgs.Empty); } };
        }

        public ViewRepositoryCollection ViewCollection { get; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);

        public BaseView MainView
        {
            get => mainView;
            set
            {
                mainView = value;
                if (value == null) return;
                if (!ViewCollection.Contains(value)) ViewCollection.Add(value);
                value.GridControl = this;
                (value as ColumnView)?.Attach(this);
            }
        }

        public IEnumerable<BaseView> Views => ViewCollection;

        /// <summary>The rows; the main view reads them, and makes its columns if it has none and may.</summary>
        public new object DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                (mainView as ColumnView)?.SetDataSource(value);
            }
        }

        public ToolTipController ToolTipController
        {
            get => toolTipController;
            set
            {
                toolTipController?.RemoveClientControl(this);
                toolTipController = value;
                value?.AddClientControl(this);
            }
        }

        public event EventHandler Load;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            Load?.Invoke(this, EventArgs.Empty);
        }

        public void RefreshDataSource() => (mainView as ColumnView)?.RefreshData();
        public void BeginUpdate() => mainView?.BeginUpdate();
        public void EndUpdate() => mainView?.EndUpdate();

        protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            base.OnCellValueNeeded(e);
            if (mainView is ColumnView v) v.OnCellValueNeeded(e);
        }

        protected override void OnCellValuePushed(DataGridViewCellValueEventArgs e)
        {
            base.OnCellValuePushed(e);
            if (mainView is ColumnView v) v.OnCellValuePushed(e);
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public enum FixedStyle { None, Left, Right }

    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool ReadOnly { get; set; }
        public DefaultBoolean AllowSort { get; set; }
        public bool AllowSize { get; set; } = true;
        public bool AllowShowHide { get; set; } = true;
        public bool AllowIncrementalSearch { get; set; } = true;
        public bool ShowCaption { get; set; } = true;
        public bool TabStop { get; set; } = true;
    }

    public class OptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
        public DevExpress.XtraGrid.Columns.AutoFilterCondition AutoFilterCondition { get; set; }
    }

    public enum AutoFilterCondition { Default, Like, Equals, Contains, BeginsWith, EndsWith }

    /// <summary>A column of a grid view: the field it shows and how.</summary>
    public class GridColumn : Component
    {
        private string caption, fieldName = "";
        private int visibleIndex = -1, width = 75;
        private bool visible;
        private ColumnSortOrder sortOrder;

        public GridColumn() { }

        public ColumnView View { get; internal set; }
        public string Name { get; set; } = "";
        public string Caption { get => caption ?? ""; set { caption = value; Changed(); } }
        public string FieldName { get => fieldName; set { fieldName = value ?? ""; Changed(); } }
        public object Tag { get; set; }
        public string ToolTip { get; set; }
        public int MinWidth { get; set; } = 20;
        public int MaxWidth { get; set; }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public RepositoryItem ColumnEdit { get; set; }
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public UnboundColumnType UnboundType { get; set; }
        public ColumnSortMode SortMode { get; set; }
        public int SortIndex { get; set; } = -1;
        public FixedStyle Fixed { get; set; }
        public ShowButtonModeEnum ShowButtonMode { get; set; }
        public int AbsoluteIndex => View?.Columns.IndexOf(this) ?? -1;
        public bool IsUnbound => UnboundType != UnboundColumnType.Bound;

        /// <summary>The type of the column's values: the unbound type, or the property's type.</summary>
        public Type ColumnType
        {
            get
            {
                switch (UnboundType)
                {
                    case UnboundColumnType.Integer: return typeof(int);
                    case UnboundColumnType.Decimal: return typeof(decimal);
                    case UnboundColumnType.DateTime: return typeof(DateTime);
                    case UnboundColumnType.String: return typeof(string);
                    case UnboundColumnType.Boolean: return typeof(bool);
                    case UnboundColumnType.Object: return typeof(object);
                }
                return View?.GetPropertyType(fieldName) ?? typeof(object);
            }
        }

        public int Width { get => width; set { width = Math.Max(MinWidth, MaxWidth > 0 ? Math.Min(MaxWidth, value) : value); View?.OnColumnWidthSet(this); } }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                if (value && visibleIndex < 0) visibleIndex = View == null ? 0 : View.Columns.Count(c => c.Visible && c != this);
                if (!value) visibleIndex = -1;
                Changed();
            }
        }

        public int VisibleIndex
        {
            get => visible ? visibleIndex : -1;
            set { visibleIndex = value; visible = value >= 0; Changed(); }
        }

        public ColumnSortOrder SortOrder
        {
            get => sortOrder;
            set { sortOrder = value; View?.OnColumnSortChanged(this); }
        }

        internal void SetSortOrderSilently(ColumnSortOrder order) => sortOrder = order;
        internal void SetWidthSilently(int value) => width = value;

        public string GetCaption() => !string.IsNullOrEmpty(caption) ? caption : SplitName(fieldName);
        public void BestFit() => View?.BestFitColumn(this);

        private static string SplitName(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1])) sb.Append(' ');
                sb.Append(name[i]);
            }
            return sb.ToString();
        }

        private void Changed() => View?.OnColumnChanged(this);

        public override string ToString() => GetCaption();
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly ColumnView view;
        internal GridColumnCollection(ColumnView view) { this.view = view; }

        public GridColumn this[string fieldName] => ColumnByFieldName(fieldName);

        public GridColumn ColumnByFieldName(string fieldName) => this.FirstOrDefault(c => c.FieldName == fieldName);

        public GridColumn AddField(string fieldName)
        {
            var c = view.CreateColumn();
            c.FieldName = fieldName;
            Add(c);
            return c;
        }

        public GridColumn AddVisible(string fieldName) { var c = AddField(fieldName); c.Visible = true; return c; }
        public GridColumn AddVisible(string fieldName, string caption) { var c = AddVisible(fieldName); c.Caption = caption; return c; }

        public void AddRange(GridColumn[] columns)
        {
            view.BeginUpdate();
            foreach (var c in columns) Add(c);
            view.EndUpdate();
        }

        protected override void InsertItem(int index, GridColumn item) { base.InsertItem(index, item); item.View = view; view.OnColumnsChanged(); }
        protected override void RemoveItem(int index) { this[index].View = null; base.RemoveItem(index); view.OnColumnsChanged(); }
        protected override void ClearItems() { foreach (var c in this) c.View = null; base.ClearItems(); view.OnColumnsChanged(); }
    }

    public class GridColumnSortInfo
    {
        public GridColumnSortInfo(GridColumn column, ColumnSortOrder sortOrder) { Column = column; SortOrder = sortOrder; }
        public GridColumn Column { get; }
        public ColumnSortOrder SortOrder { get; }
    }

    /// <summary>The sort columns of a view, first to last.</summary>
    public class GridColumnSortInfoCollection : Collection<GridColumnSortInfo>
    {
        private readonly ColumnView view;
        private int updating;
        internal GridColumnSortInfoCollection(ColumnView view) { this.view = view; }

        public GridColumnSortInfo Add(GridColumn column, ColumnSortOrder order) { var i = new GridColumnSortInfo(column, order); Add(i); return i; }
        public void ClearSorting() { Clear(); }
        public void BeginUpdate() => updating++;
        public void EndUpdate() { if (--updating <= 0) { updating = 0; Apply(); } }

        protected override void InsertItem(int index, GridColumnSortInfo item)
        {
            foreach (var existing in this.Where(i => i.Column == item.Column).ToList()) Remove(existing);
            base.InsertItem(Math.Min(index, Count), item);
            Apply();
        }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Apply(); }
        protected override void ClearItems() { base.ClearItems(); Apply(); }

        private void Apply()
        {
            if (updating > 0) return;
            view.ApplySortInfo();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode { Default, ShowAlways, Never }
    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }
    public enum ScrollVisibility { Never, Always, Auto }

    public class ViewFilter
    {
        internal ViewFilter(ColumnView view) { View = view; }
        public ColumnView View { get; }
        public string Expression => View.ActiveFilterString ?? "";
        public bool IsEmpty => string.IsNullOrEmpty(Expression);
        public void Clear() => View.ActiveFilterString = "";
    }

    /// <summary>A view of a grid control: update counting, the name and the control.</summary>
    public abstract class BaseView : Component, ISupportInitialize
    {
        private int updating;
        public GridControl GridControl { get; set; }
        public string Name { get; set; } = "";
        public object Tag { get; set; }
        public bool IsUpdating => updating > 0;
        public event EventHandler DoubleClick;
        public event EventHandler Click;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event KeyPressEventHandler KeyPress;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseMove;

        public virtual void BeginUpdate() => updating++;
        public virtual void EndUpdate() { if (--updating <= 0) { updating = 0; OnEndUpdate(); } }
        public void BeginInit() => BeginUpdate();
        public void EndInit() => EndUpdate();
        protected virtual void OnEndUpdate() { }
        public void Invalidate() => GridControl?.Invalidate();
        public void Focus() => GridControl?.Focus();

        internal void HookControl(GridControl grid)
        {
            grid.DoubleClick += (s, e) => DoubleClick?.Invoke(this, e);
            grid.Click += (s, e) => Click?.Invoke(this, e);
            grid.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
            grid.KeyUp += (s, e) => KeyUp?.Invoke(this, e);
            grid.KeyPress += (s, e) => KeyPress?.Invoke(this, e);
            grid.MouseDown += (s, e) => MouseDown?.Invoke(this, e);
            grid.MouseUp += (s, e) => MouseUp?.Invoke(this, e);
            grid.MouseMove += (s, e) => MouseMove?.Invoke(this, e);
        }
    }

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value) { RowHandle = rowHandle; Column = column; Value = value; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
    }
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle) { PrevFocusedRowHandle = prevFocusedRowHandle; FocusedRowHandle = focusedRowHandle; }
        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class ColumnEventArgs : EventArgs
    {
        public ColumnEventArgs(GridColumn column) { Column = column; }
        public GridColumn Column { get; }
    }
    public delegate void ColumnEventHandler(object sender, ColumnEventArgs e);

    /// <summary>Asks for (IsGetData) or hands on (IsSetData) the value of an unbound column in a row.</summary>
    public class CustomColumnDataEventArgs : EventArgs
    {
        public CustomColumnDataEventArgs(GridColumn column, int listSourceRowIndex, object row, object value, bool isGetAction)
        { Column = column; ListSourceRowIndex = listSourceRowIndex; Row = row; Value = value; IsGetData = isGetAction; }
        public GridColumn Column { get; }
        public int ListSourceRowIndex { get; }
        public object Row { get; }
        public object Value { get; set; }
        public bool IsGetData { get; }
        public bool IsSetData => !IsGetData;
    }
    public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);

    /// <summary>Compares two rows of a column with SortMode Custom; Handled keeps Result.</summary>
    public class CustomColumnSortEventArgs : EventArgs
    {
        public CustomColumnSortEventArgs(GridColumn column, object value1, object value2, ColumnSortOrder sortOrder, int listSourceRowIndex1, int listSourceRowIndex2, object row1, object row2)
        {
            Column = column; Value1 = value1; Value2 = value2; SortOrder = sortOrder;
            ListSourceRowIndex1 = listSourceRowIndex1; ListSourceRowIndex2 = listSourceRowIndex2; RowObject1 = row1; RowObject2 = row2;
        }
        public GridColumn Column { get; }
        public object Value1 { get; }
        public object Value2 { get; }
        public ColumnSortOrder SortOrder { get; }
        public int ListSourceRowIndex1 { get; }
        public int ListSourceRowIndex2 { get; }
        public object RowObject1 { get; }
        public object RowObject2 { get; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    /// <summary>What a cell paints; Handled skips the default painting, DefaultDraw does it now.</summary>
    public class CustomDrawEventArgs : EventArgs
    {
        private readonly Action defaultDraw;
        internal CustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, Action defaultDraw)
        { Cache = cache; Bounds = bounds; Appearance = appearance; this.defaultDraw = defaultDraw; }
        public GraphicsCache Cache { get; }
        public Graphics Graphics => Cache.Graphics;
        public Rectangle Bounds { get; }
        public AppearanceObject Appearance { get; }
        public bool Handled { get; set; }
        public void DefaultDraw() { defaultDraw?.Invoke(); Handled = true; }
    }

    public class RowCellCustomDrawEventArgs : CustomDrawEventArgs
    {
        internal RowCellCustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, Action defaultDraw, int rowHandle, GridColumn column, object cellValue, string displayText)
            : base(cache, bounds, appearance, defaultDraw)
        {
            RowHandle = rowHandle; Column = column; CellValue = cellValue; DisplayText = displayText;
            Cell = new GridCellInfo(column, rowHandle, bounds, column?.ColumnEdit, cellValue, displayText);
        }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object CellValue { get; }
        public string DisplayText { get; set; }
        public GridCellInfo Cell { get; }
    }
    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    /// <summary>A cell as drawn: its editor's view info holds the editor's buttons.</summary>
    public class GridCellInfo
    {
        public GridCellInfo(GridColumn column, int rowHandle, Rectangle bounds, RepositoryItem edit, object value, string text)
        {
            Column = column; RowHandle = rowHandle; Bounds = bounds; CellValue = value;
            ViewInfo = edit is RepositoryItemButtonEdit be
                ? new XtraEditors.ViewInfo.ButtonEditViewInfo(be) { Bounds = bounds, EditValue = value, DisplayText = text }
                : new XtraEditors.ViewInfo.BaseEditViewInfo(edit) { Bounds = bounds, EditValue = value, DisplayText = text };
        }
        public GridColumn Column { get; }
        public int RowHandle { get; }
        public Rectangle Bounds { get; }
        public object CellValue { get; }
        public XtraEditors.ViewInfo.BaseEditViewInfo ViewInfo { get; }
    }

    public class CellToolTipInfo
    {
        public CellToolTipInfo(int rowHandle, GridColumn column, string type) { RowHandle = rowHandle; Column = column; Type = type; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public string Type { get; }
        public override bool Equals(object obj) => obj is CellToolTipInfo o && o.RowHandle == RowHandle && o.Column == Column && o.Type == Type;
        public override int GetHashCode() => RowHandle ^ (Column?.GetHashCode() ?? 0);
    }

    public class GridToolTipInfo
    {
        public GridToolTipInfo(BaseView view, object info) { View = view; Info = info; }
        public BaseView View { get; }
        public object Info { get; }
        public override bool Equals(object obj) => obj is GridToolTipInfo o && o.View == View && Equals(o.Info, Info);
        public override int GetHashCode() => Info?.GetHashCode() ?? 0;
    }

    public class ColumnViewOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        public bool ReadOnly { get; set; }
        public DefaultBoolean AllowAddRows { get; set; }
        public DefaultBoolean AllowDeleteRows { get; set; }
        public bool AutoPopulateColumns { get; set; } = true;
        public bool AllowIncrementalSearch { get; set; }
        public bool CopyToClipboardWithColumnHeaders { get; set; } = true;
    }

    public class ColumnViewOptionsSelection
    {
        public bool MultiSelect { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool EnableAppearanceHideSelection { get; set; } = true;
    }


    public class ColumnViewOptionsFilter
    {
        public bool AllowFilterEditor { get; set; } = true;
        public bool AllowColumnMRUFilterList { get; set; } = true;
    }

    public class ColumnViewOptionsFind
    {
        public bool AllowFindPanel { get; set; } = true;
    }

    public class OptionsLayoutColumns
    {
        public bool AddNewColumns { get; set; } = true;
        public bool RemoveOldColumns { get; set; } = true;
    }

    public class OptionsLayoutGrid
    {
        public OptionsLayoutColumns Columns { get; } = new OptionsLayoutColumns();
    }

    public class ColumnViewOptionsView
    {
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
    }

    /// <summary>A view of rows and columns over the control's DataGridView.</summary>
    public abstract class ColumnView : BaseView
    {
        private object dataSource;
        private IList list = new object[0];
        private PropertyDescriptorCollection properties;
        private int[] order = new int[0];
        private readonly HashSet<int> selected = new HashSet<int>();
        private string activeFilterString = "", findFilterText = "";
        private int focusedRowHandle = GridControl.InvalidRowHandle;
        private bool syncing;
        private GridControl grid;
        private bool attached;
        private bool selectedWhileUpdating;

        protected ColumnView()
        {
            Columns = new GridColumnCollection(this);
            SortInfo = new GridColumnSortInfoCollection(this);
            ActiveFilter = new ViewFilter(this);
        }

        public GridColumnCollection Columns { get; }
        public GridColumnSortInfoCollection SortInfo { get; }
        public ViewFilter ActiveFilter { get; }
        /// <summary>
        /// Nothing in this stub reads this flag; in DevExpress turning it off suspends the active
        /// filter without clearing it.
        /// </summary>
        public bool ActiveFilterEnabled { get; set; } = true;
        public ColumnViewOptionsBehavior OptionsBehavior { get; } = new ColumnViewOptionsBehavior();
        public ColumnViewOptionsSelection OptionsSelection { get; } = new ColumnViewOptionsSelection();
        public ColumnViewOptionsFilter OptionsFilter { get; } = new ColumnViewOptionsFilter();
        public ColumnViewOptionsFind OptionsFind { get; } = new ColumnViewOptionsFind();
        public OptionsLayoutGrid OptionsLayout { get; } = new OptionsLayoutGrid();
        public GridColumn FocusedColumn { get; set; }

        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event SelectionChangedEventHandler SelectionChanged;
        public event CustomColumnDataEventHandler CustomUnboundColumnData;
        public event CustomColumnSortEventHandler CustomColumnSort;
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event EventHandler ColumnFilterChanged;
        public event EventHandler StartSorting;
        public event EventHandler EndSorting;
        public event EventHandler DataSourceChanged;
        public event CellValueChangedEventHandler CellValueChanged;
        public event CancelEventHandler ShowingEditor;

        public object DataSource => dataSource;
        public int RowCount => order.Length;
        public bool IsMultiSelect => OptionsSelection.MultiSelect;
        public int SelectedRowsCount => selected.Count;
        public IList<GridColumn> SortedColumns => SortInfo.Select(s => s.Column).ToList();
        public virtual GridColumn CreateColumn() => new GridColumn();

        /// <summary>
        /// The filter string is stored, and setting it refreshes the rows and raises
        /// ColumnFilterChanged, but PassesFilter never reads it, so in this stub it hides no rows;
        /// DevExpress parses it as filter criteria and shows only the rows that match.
        /// </summary>
        public string ActiveFilterString
        {
            get => activeFilterString;
            set { activeFilterString = value ?? ""; RefreshData(); ColumnFilterChanged?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>Shows only the rows whose displayed text holds the text, in any visible column.</summary>
        public string FindFilterText
        {
            get => findFilterText;
            set { findFilterText = value ?? ""; RefreshData(); ColumnFilterChanged?.Invoke(this, EventArgs.Empty); }
        }

        public void ClearColumnsFilter() { activeFilterString = ""; findFilterText = ""; RefreshData(); ColumnFilterChanged?.Invoke(this, EventArgs.Empty); }
        public void ClearSorting() => SortInfo.ClearSorting();

        // ----------------------------------------------------------- data

        internal void Attach(GridControl control)
        {
            grid = control;
            if (attached) return;
            attached = true;
            HookControl(control);
            control.CurrentCellChanged += (s, e) => OnCurrentCellChanged();
            control.SelectionChanged += (s, e) => OnGridSelectionChanged();
            control.CellFormatting += (s, e) => OnCellFormatting(e);
            control.CellPainting += (s, e) => OnCellPainting(e);
            control.ColumnHeaderMouseClick += (s, e) => OnHeaderClick(e);
            control.ColumnWidthChanged += (s, e) => OnGridColumnWidthChanged(e);
            control.CellMouseClick += (s, e) => OnCellMouseClick(e);
            control.CellBeginEdit += (s, e) => { var c = new CancelEventArgs(); ShowingEditor?.Invoke(this, c); e.Cancel = c.Cancel; };
            ApplyOptions();
            SetDataSource(control.DataSource);
        }

        internal void SetDataSource(object value)
        {
            if (dataSource is IBindingList oldBinding) oldBinding.ListChanged -= OnListChanged;
            dataSource = value;
            if (dataSource is IBindingList binding) binding.ListChanged += OnListChanged;
            if (OptionsBehavior.AutoPopulateColumns && Columns.Count == 0 && value != null) PopulateColumns();
            RefreshData();
            DataSourceChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged) { GridControl?.InvalidateRow(GetRowHandle(e.NewIndex)); return; }
            RefreshData();
        }

        public void PopulateColumns()
        {
            BeginUpdate();
            Columns.Clear();
            foreach (var name in DataMembers.GetNames(dataSource)) Columns.AddVisible(name);
            EndUpdate();
        }

        private static IList ToList(object source)
        {
            if (source == null) return new object[0];
            if (source is IListSource ls) source = ls.GetList();
            if (source is IList l) return l;
            if (source is IEnumerable e) return e.Cast<object>().ToList();
            return new[] { source };
        }

        internal Type GetPropertyType(string field)
        {
            if (list is System.Data.DataView dv && dv.Table.Columns.Contains(field)) return dv.Table.Columns[field].DataType;
            return properties?.Find(field, false)?.PropertyType;
        }

        /// <summary>The row object at an index of the data source.</summary>
        public object GetListRow(int listIndex) => listIndex >= 0 && listIndex < list.Count ? list[listIndex] : null;

        /// <summary>A field's value in a row of the data source, asking CustomUnboundColumnData for unbound columns.</summary>
        public object GetListSourceRowCellValue(int listIndex, GridColumn column)
        {
            var row = GetListRow(listIndex);
            if (row == null || column == null) return null;
            if (column.IsUnbound || (properties != null && properties.Find(column.FieldName, false) == null && !(row is System.Data.DataRowView) && !column.FieldName.Contains(".")))
            {
                var e = new CustomColumnDataEventArgs(column, listIndex, row, null, true);
                CustomUnboundColumnData?.Invoke(this, e);
                if (column.IsUnbound || e.Value != null) return e.Value;
            }
            return DataMembers.GetValue(row, column.FieldName);
        }

        public object GetListSourceRowCellValue(int listIndex, string fieldName) => GetListSourceRowCellValue(listIndex, Columns[fieldName] ?? new GridColumn { FieldName = fieldName });

        /// <summary>Reads the data source again, then filters and sorts its rows; a call off the grid's
        /// thread is handed to that thread.</summary>
        public virtual void RefreshData()
        {
            if (grid != null && grid.InvokeRequired) { grid.BeginInvoke(RefreshData); return; }
            var focusedListIndex = GetDataSourceRowIndex(focusedRowHandle);
            int oldHandle = focusedRowHandle;
            var oldRow = GetListRow(focusedListIndex);
            var selectedListIndexes = selected.Select(GetDataSourceRowIndex).Where(i => i >= 0).ToList();
            list = ToList(dataSource);
            properties = DataMembers.GetItemProperties(list);
            var rows = Enumerable.Range(0, list.Count).Where(PassesFilter).ToArray();
            order = SortRows(rows);
            selected.Clear();
            foreach (var i in selectedListIndexes) { int h = GetRowHandle(i); if (h >= 0) selected.Add(h); }
            int newFocused = GetRowHandle(focusedListIndex);
            if (newFocused < 0 && order.Length > 0) newFocused = 0;
            bool focusChanged = newFocused != oldHandle || !ReferenceEquals(oldRow, GetRow(newFocused));
            SyncGrid(newFocused, focusChanged ? oldHandle : null);
            // with multiple selection the row focused as the rows fill is selected too
            if (focusChanged && selected.Count == 0 && OptionsSelection.MultiSelect) SelectRow(newFocused);
        }

        public void RefreshRow(int rowHandle) { if (grid != null && rowHandle >= 0 && rowHandle < grid.RowCount) grid.InvalidateRow(rowHandle); }

        private bool PassesFilter(int listIndex)
        {
            if (!string.IsNullOrEmpty(findFilterText))
            {
                var text = findFilterText.Trim();
                bool found = false;
                foreach (var c in Columns.Where(c => c.Visible))
                {
                    var display = GetDisplayText(c, GetListSourceRowCellValue(listIndex, c));
                    if (display != null && display.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0) { found = true; break; }
                }
                if (!found) return false;
            }
            return true;
        }

        private int[] SortRows(int[] rows)
        {
            var sorts = SortInfo.Where(s => s.SortOrder != ColumnSortOrder.None && s.Column != null).ToList();
            if (sorts.Count == 0) return rows;
            StartSorting?.Invoke(this, EventArgs.Empty);
            var values = sorts.Select(s => rows.ToDictionary(r => r, r => GetListSourceRowCellValue(r, s.Column))).ToList();
            var sorted = rows.OrderBy(r => r, Comparer<int>.Create((a, b) =>
            {
                for (int i = 0; i < sorts.Count; i++)
                {
                    var s = sorts[i];
                    int result;
                    if (s.Column.SortMode == ColumnSortMode.Custom && CustomColumnSort != null)
                    {
                        var e = new CustomColumnSortEventArgs(s.Column, values[i][a], values[i][b], s.SortOrder, a, b, GetListRow(a), GetListRow(b));
                        e.Result = CompareValues(values[i][a], values[i][b]);
                        CustomColumnSort(this, e);
                        result = e.Result;
                    }
                    else if (s.Column.SortMode == ColumnSortMode.DisplayText)
                        result = string.Compare(GetDisplayText(s.Column, values[i][a]), GetDisplayText(s.Column, values[i][b]), StringComparison.CurrentCulture);
                    else result = CompareValues(values[i][a], values[i][b]);
                    if (s.SortOrder == ColumnSortOrder.Descending) result = -result;
                    if (result != 0) return result;
                }
                return a.CompareTo(b);
            })).ToArray();
            EndSorting?.Invoke(this, EventArgs.Empty);
            return sorted;
        }

        private static int CompareValues(object a, object b)
        {
            if (a == DBNull.Value) a = null;
            if (b == DBNull.Value) b = null;
            if (a == null) return b == null ? 0 : -1;
            if (b == null) return 1;
            if (a is IComparable ca && a.GetType() == b.GetType()) return ca.CompareTo(b);
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }

        private static bool IsNumber(object v) => v is int || v is long || v is double || v is float || v is decimal || v is short || v is byte || v is uint || v is ulong;

        internal void ApplySortInfo()
        {
            foreach (var c in Columns) c.SetSortOrderSilently(ColumnSortOrder.None);
            foreach (var s in SortInfo) s.Column.SetSortOrderSilently(s.SortOrder);
            RefreshData();
        }

        internal void OnColumnSortChanged(GridColumn column)
        {
            var existing = SortInfo.FirstOrDefault(s => s.Column == column);
            if (column.SortOrder == ColumnSortOrder.None) { if (existing != null) SortInfo.Remove(existing); }
            else if (existing == null || existing.SortOrder != column.SortOrder) SortInfo.Add(column, column.SortOrder);
        }

        // ----------------------------------------------------------- rows and handles

        public int GetDataSourceRowIndex(int rowHandle) => rowHandle >= 0 && rowHandle < order.Length ? order[rowHandle] : GridControl.InvalidRowHandle;
        public int GetRowHandle(int dataSourceIndex) => dataSourceIndex < 0 ? GridControl.InvalidRowHandle : Array.IndexOf(order, dataSourceIndex) is int i && i >= 0 ? i : GridControl.InvalidRowHandle;
        public object GetRow(int rowHandle) => GetListRow(GetDataSourceRowIndex(rowHandle));
        public object GetRowCellValue(int rowHandle, GridColumn column) => GetListSourceRowCellValue(GetDataSourceRowIndex(rowHandle), column);
        public object GetRowCellValue(int rowHandle, string fieldName) => GetListSourceRowCellValue(GetDataSourceRowIndex(rowHandle), fieldName);
        public string GetRowCellDisplayText(int rowHandle, GridColumn column) => GetDisplayText(column, GetCellEdit(rowHandle, column), GetRowCellValue(rowHandle, column));
        public string GetRowCellDisplayText(int rowHandle, string fieldName) => GetRowCellDisplayText(rowHandle, Columns[fieldName]);
        public bool IsDataRow(int rowHandle) => rowHandle >= 0 && rowHandle < order.Length;
        public int GetVisibleIndex(int rowHandle) => IsDataRow(rowHandle) ? rowHandle : -1;
        public int GetVisibleRowHandle(int visibleIndex) => IsDataRow(visibleIndex) ? visibleIndex : GridControl.InvalidRowHandle;

        /// <summary>Sets a field of a row, through the row's property or CustomUnboundColumnData.</summary>
        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            int listIndex = GetDataSourceRowIndex(rowHandle);
            var row = GetListRow(listIndex);
            if (row == null || column == null) return;
            if (column.IsUnbound) CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, listIndex, row, value, false));
            else DataMembers.SetValue(row, column.FieldName, value);
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
            RefreshRow(rowHandle);
        }

        public void SetRowCellValue(int rowHandle, string fieldName, object value) => SetRowCellValue(rowHandle, Columns[fieldName], value);

        /// <summary>The text a cell shows: its editor's text, else the column's display format.</summary>
        public string GetDisplayText(GridColumn column, object value)
        {
            if (column == null) return Convert.ToString(value);
            if (column.ColumnEdit != null && !(column.ColumnEdit is RepositoryItemCheckEdit)) return column.ColumnEdit.GetDisplayText(value);
            return column.DisplayFormat.GetDisplayText(value);
        }

        /// <summary>The text a cell shows through the editor it shows (edit), else as GetDisplayText gives it.</summary>
        private string GetDisplayText(GridColumn column, RepositoryItem edit, object value) =>
            edit != null && !(edit is RepositoryItemCheckEdit) ? edit.GetDisplayText(value) : GetDisplayText(column, value);

        public int FocusedRowHandle
        {
            get => focusedRowHandle;
            set
            {
                if (!IsDataRow(value)) value = order.Length > 0 && value >= order.Length ? order.Length - 1 : value < 0 ? GridControl.InvalidRowHandle : value;
                SetFocusedRow(value, true);
            }
        }

        private void SetFocusedRow(int handle, bool moveGrid, bool raise = true)
        {
            if (handle == focusedRowHandle) return;
            int prev = focusedRowHandle;
            focusedRowHandle = handle;
            if (moveGrid && grid != null && IsDataRow(handle) && grid.ColumnCount > 0)
            {
                syncing = true;
                try
                {
                    var col = grid.CurrentCell?.ColumnIndex ?? FirstVisibleGridColumn();
                    if (col >= 0 && grid.Columns[col].Visible) grid.CurrentCell = grid.Rows[handle].Cells[col];
                    if (!OptionsSelection.MultiSelect) { selected.Clear(); selected.Add(handle); SyncSelectionToGrid(); }
                }
                catch (InvalidOperationException) { }
                finally { syncing = false; }
            }
            if (raise) TellFocusMoved(prev, handle);
        }

        private int FirstVisibleGridColumn()
        {
            for (int i = 0; i < grid.ColumnCount; i++) if (grid.Columns[i].Visible) return i;
            return -1;
        }


        // ----------------------------------------------------------- selection

        public int[] GetSelectedRows() => OptionsSelection.MultiSelect ? selected.OrderBy(h => h).ToArray() : IsDataRow(focusedRowHandle) ? new[] { focusedRowHandle } : new int[0];
        public bool IsRowSelected(int rowHandle) => OptionsSelection.MultiSelect ? selected.Contains(rowHandle) : rowHandle == focusedRowHandle;
        public void SelectRow(int rowHandle) { if (IsDataRow(rowHandle) && selected.Add(rowHandle)) SelectionDone(CollectionChangeAction.Add, rowHandle); }
        public void UnselectRow(int rowHandle) { if (selected.Remove(rowHandle)) SelectionDone(CollectionChangeAction.Remove, rowHandle); }
        public void SelectRows(int startRowHandle, int endRowHandle)
        {
            for (int h = Math.Min(startRowHandle, endRowHandle); h <= Math.Max(startRowHandle, endRowHandle); h++) if (IsDataRow(h)) selected.Add(h);
            SelectionDone(CollectionChangeAction.Refresh, int.MinValue);
        }
        public void SelectAll() { for (int h = 0; h < order.Length; h++) selected.Add(h); SelectionDone(CollectionChangeAction.Refresh, int.MinValue); }
        public void ClearSelection() { if (selected.Count == 0) return; selected.Clear(); SelectionDone(CollectionChangeAction.Refresh, int.MinValue); }

        private void SelectionDone(CollectionChangeAction action, int handle)
        {
            // a selection made while updating is told of once, when the update ends or the focus moves
            if (IsUpdating) { selectedWhileUpdating = true; return; }
            SyncSelectionToGrid();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(action, handle));
        }

        /// <summary>The options and columns set while updating (as a designer does, between BeginInit
        /// and EndInit) are shown now.</summary>
        protected override void OnEndUpdate()
        {
            RebuildGridColumns();
            SyncSelectionToGrid();
            TellHeldSelection();
        }

        /// <summary>Tells of the focus move, after a selection not told yet (the grid's users take a
        /// focus change in multiple selection as told by the selection event before it).</summary>
        private void TellFocusMoved(int prev, int handle)
        {
            TellHeldSelection();
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(prev, handle));
        }

        /// <summary>Tells of a selection made while updating, once.</summary>
        private void TellHeldSelection()
        {
            if (!selectedWhileUpdating) return;
            selectedWhileUpdating = false;
            SyncSelectionToGrid();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(CollectionChangeAction.Refresh, int.MinValue));
        }

        private void SyncSelectionToGrid()
        {
            if (grid == null) return;
            bool old = syncing;
            syncing = true;
            try
            {
                foreach (DataGridViewRow r in grid.SelectedRows) if (!selected.Contains(r.Index)) r.Selected = false;
                foreach (var h in selected) if (h >= 0 && h < grid.RowCount && !grid.Rows[h].Selected) grid.Rows[h].Selected = true;
            }
            finally { syncing = old; }
        }

        private void OnGridSelectionChanged()
        {
            if (syncing || grid == null) return;
            var now = new HashSet<int>(grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index));
            if (now.SetEquals(selected)) return;
            selected.Clear();
            foreach (var h in now) selected.Add(h);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(CollectionChangeAction.Refresh, int.MinValue));
        }

        private void OnCurrentCellChanged()
        {
            if (syncing || grid == null) return;
            var cell = grid.CurrentCell;
            if (cell != null) FocusedColumn = cell.OwningColumn?.Tag as GridColumn;
            SetFocusedRow(cell == null ? GridControl.InvalidRowHandle : cell.RowIndex, false);
        }

        // ----------------------------------------------------------- the grid's columns and cells

        internal void OnColumnsChanged() { if (!IsUpdating) RebuildGridColumns(); }
        internal void OnColumnChanged(GridColumn c) => OnColumnsChanged();
        internal void OnColumnWidthSet(GridColumn c)
        {
            if (grid == null) return;
            foreach (DataGridViewColumn gc in grid.Columns) if (gc.Tag == c && gc.Width != c.Width) gc.Width = Math.Max(gc.MinimumWidth, c.Width);
        }

        /// <summary>Makes a DataGridView column for each visible column, in VisibleIndex order.</summary>
        protected void RebuildGridColumns()
        {
            if (grid == null) return;
            syncing = true;
            try
            {
                grid.Columns.Clear();
                foreach (var c in Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
                {
                    var type = c.ColumnType;
                    DataGridViewColumn gc = c.ColumnEdit is RepositoryItemCheckEdit || (c.ColumnEdit == null && type == typeof(bool))
                        ? new DataGridViewCheckBoxColumn()
                        : c.ColumnEdit == null && typeof(Image).IsAssignableFrom(type) ? new DataGridViewImageColumn() : new DataGridViewTextBoxColumn();
                    gc.Name = string.IsNullOrEmpty(c.Name) ? c.FieldName : c.Name;
                    gc.HeaderText = c.OptionsColumn.ShowCaption ? c.GetCaption() : "";
                    gc.Tag = c;
                    gc.MinimumWidth = Math.Max(2, c.MinWidth);
                    gc.Width = Math.Max(gc.MinimumWidth, c.Width);
                    gc.ReadOnly = !OptionsBehavior.Editable || OptionsBehavior.ReadOnly || !c.OptionsColumn.AllowEdit || c.OptionsColumn.ReadOnly;
                    gc.SortMode = c.OptionsColumn.AllowSort != DefaultBoolean.False ? DataGridViewColumnSortMode.Programmatic : DataGridViewColumnSortMode.NotSortable;
                    // Fixed is ignored here and every column scrolls, unlike DevExpress, where a
                    // column with Fixed set to Left or Right stays in view at that side while the
                    // grid scrolls sideways.
                    gc.Frozen = false;
                    gc.Resizable = c.OptionsColumn.AllowSize ? DataGridViewTriState.True : DataGridViewTriState.False;
                    if (c.AppearanceCell.Options.UseTextOptions)
                        gc.DefaultCellStyle.Alignment = ToCellAlignment(c.AppearanceCell.TextOptions.HAlignment);
                    grid.Columns.Add(gc);
                }
                ApplyOptions();
                grid.RowCount = grid.ColumnCount == 0 ? 0 : order.Length; // Mono's grid takes no rows without columns
                ShowSortGlyphs();
            }
            finally { syncing = false; }
        }

        private static DataGridViewContentAlignment ToCellAlignment(HorzAlignment h) =>
            h == HorzAlignment.Center ? DataGridViewContentAlignment.MiddleCenter : h == HorzAlignment.Far ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;

        protected virtual void ApplyOptions()
        {
            if (grid == null) return;
            grid.MultiSelect = OptionsSelection.MultiSelect;
            grid.ReadOnly = !OptionsBehavior.Editable || OptionsBehavior.ReadOnly;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = OptionsBehavior.AllowDeleteRows == DefaultBoolean.True && !grid.ReadOnly;
        }

        private void ShowSortGlyphs()
        {
            if (grid == null) return;
            foreach (DataGridViewColumn gc in grid.Columns)
            {
                var c = gc.Tag as GridColumn;
                if (c == null || gc.SortMode == DataGridViewColumnSortMode.NotSortable) continue;
                gc.HeaderCell.SortGlyphDirection = c.SortOrder == ColumnSortOrder.Ascending ? SortOrder.Ascending : c.SortOrder == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
            }
        }

        /// <summary>Shows the rows again and focuses a row; FocusedRowChanged tells of it only when
        /// the focused row changed (prevFocused holds the handle it had then).</summary>
        private void SyncGrid(int newFocused, int? prevFocused)
        {
            if (grid == null) { focusedRowHandle = newFocused; return; }
            syncing = true;
            try
            {
                if (grid.ColumnCount == 0 && Columns.Any(c => c.Visible)) RebuildGridColumns();
                grid.RowCount = 0;
                grid.RowCount = grid.ColumnCount == 0 ? 0 : order.Length;
                ShowSortGlyphs();
                grid.Invalidate();
            }
            finally { syncing = false; }
            focusedRowHandle = GridControl.InvalidRowHandle;
            SetFocusedRow(newFocused, true, false);
            if (prevFocused != null) TellFocusMoved(prevFocused.Value, newFocused);
            SyncSelectionToGrid();
        }

        internal void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            var column = grid.Columns[e.ColumnIndex].Tag as GridColumn;
            var value = GetRowCellValue(e.RowIndex, column);
            if (grid.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn)
                e.Value = value is bool ? value : column?.ColumnEdit is RepositoryItemCheckEdit ce ? EditorsEquals(value, ce.ValueChecked) : false;
            else if (grid.Columns[e.ColumnIndex] is DataGridViewImageColumn) e.Value = value as Image;
            else e.Value = value;
        }

        private static bool EditorsEquals(object a, object b) => Equals(a, b) || (a != null && b != null && a.ToString() == b.ToString());

        internal void OnCellValuePushed(DataGridViewCellValueEventArgs e)
        {
            var column = grid.Columns[e.ColumnIndex].Tag as GridColumn;
            if (column == null) return;
            object value = e.Value;
            var type = column.ColumnType;
            try { if (value != null && type != typeof(object) && !type.IsInstanceOfType(value)) value = Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type); }
            catch (Exception) { return; }
            SetRowCellValue(e.RowIndex, column, value);
        }

        private void OnHeaderClick(DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || e.ColumnIndex < 0) return;
            var c = grid.Columns[e.ColumnIndex].Tag as GridColumn;
            if (c == null || c.OptionsColumn.AllowSort == DefaultBoolean.False || !AllowSort) return;
            var order = c.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            SortInfo.BeginUpdate();
            if ((ModifierKeys & Keys.Shift) == 0) SortInfo.Clear();
            SortInfo.Add(c, order);
            SortInfo.EndUpdate();
        }

        private static Keys ModifierKeys => Control.ModifierKeys;
        protected virtual bool AllowSort => true;

        private void OnGridColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            if (syncing || !(e.Column.Tag is GridColumn c)) return;
            c.SetWidthSilently(e.Column.Width);
            OnColumnWidthChanged(c);
        }

        protected virtual void OnColumnWidthChanged(GridColumn column) { }
        protected virtual void OnCellMouseClick(DataGridViewCellMouseEventArgs e) { }
        internal virtual void BestFitColumn(GridColumn column) { }

        protected virtual void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var column = grid.Columns[e.ColumnIndex].Tag as GridColumn;
            if (!(grid.Columns[e.ColumnIndex] is DataGridViewTextBoxColumn)) return;
            var edit = GetCellEdit(e.RowIndex, column);
            e.Value = GetDisplayText(column, edit, e.Value);
            if (edit is RepositoryItemHyperLinkEdit link) e.CellStyle.ForeColor = link.LinkColor.IsEmpty ? Color.Blue : link.LinkColor;
            e.FormattingApplied = true;
        }

        protected virtual RepositoryItem GetCellEdit(int rowHandle, GridColumn column) => column?.ColumnEdit;

        protected virtual void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || CustomDrawCell == null) return;
            var column = grid.Columns[e.ColumnIndex].Tag as GridColumn;
            var value = GetRowCellValue(e.RowIndex, column);
            var appearance = new AppearanceObject { BackColor = e.CellStyle.BackColor, ForeColor = e.CellStyle.ForeColor, Font = e.CellStyle.Font };
            var args = new RowCellCustomDrawEventArgs(new GraphicsCache(e.Graphics), e.CellBounds, appearance, () => e.Paint(e.ClipBounds, DataGridViewPaintParts.All),
                e.RowIndex, column, value, Convert.ToString(e.FormattedValue));
            // as the grid draws a cell: its background, then the handler, then its content unless handled
            e.Paint(e.ClipBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.SelectionBackground);
            CustomDrawCell(this, args);
            if (!args.Handled) e.Paint(e.ClipBounds, DataGridViewPaintParts.All & ~(DataGridViewPaintParts.Background | DataGridViewPaintParts.SelectionBackground));
            e.Handled = true;
        }

        protected GridControl Grid => grid;
    }
}

namespace DevExpress.XtraGrid
{
    public partial class GridControl
    {
        /// <summary>
        /// In DevExpress this constant is int.MinValue; this stub uses one above it.
        /// </summary>
        public const int InvalidRowHandle = int.MinValue + 1;
    }
}
