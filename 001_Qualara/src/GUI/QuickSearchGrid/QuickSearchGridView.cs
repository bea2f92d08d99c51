using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;

namespace Qualara.GUI.QuickSearchGrid
{
    /// <summary>
    /// A customized datagridview which acts as a dynamic, filterable list view.
    /// The underlying grid is a <see cref="DataGridView"/>, and can be accessed
    /// using the public field <see cref="DataGridMain"/>.
    /// </summary>
    [ComplexBindingProperties("DataSource", "DataMember")]
    public partial class QuickSearchGridView : UserControl
    {
        /// <summary>
        /// Pass this as a value to <see cref="LinkColor"/> or <see cref="VisitedLinkColor"/>
        /// to use the "automatically chosen" hyperlink color, i.e. the default behavior of
        /// a <see cref="DataGridViewLinkColumn"/>.
        /// </summary>
        public static readonly Color AUTO_LINK_COLOR = Color.Transparent;

        private const int EXTRA_HEADER_H = 2;
        private bool searchEnabled = true;
        private bool _showModeSwitch = true;
        private QuickSearchDataSource dataSource = null;
        private IList<string> maskedFields;
        private bool useForegroundRowColor = false;
        private Color linkColor = AUTO_LINK_COLOR;
        private Color visitedLinkColor = AUTO_LINK_COLOR;
        private readonly GridRowDragSupport dragSupport;
        private bool trackSortChanges;
        private Color? normalRowBackColor = null;
        private Color? normalRowForeColor = null;
        private readonly IDictionary<string, TransparentSpinnerOverlay> columnSpinners;
        private IList savedSelectedItems = null;
        private bool handleSelectionChanged = true;

        /// <summary>
        /// If false, show a single textbox for typing in search terms.
        /// If true, show a separate search field for each column.
        /// </summary>
        [Description("If false, show a single textbox for typing in search terms.\n If true, show a separate search field for each column.")]
        public bool AdvancedMode
        {
            get
            {
                return radioAdvanced.Checked;
            }
            set
            {
                // The radio is set only when the mode actually changes. Checking radioAdvanced
                // unchecks radioSimple, which raises CheckedChanged and, through it, the mode
                // event and a refilter.
                if (value && !AdvancedMode)
                {
                    radioAdvanced.Checked = true;
                }
                else if(!value && AdvancedMode)
                {
                    radioSimple.Checked = true;
                }
            }
        }

        /// <summary>
        /// Handles updates to the search mode.
        /// </summary>
        public delegate void SearchModeChangedHandler(object sender, QuickSearchEvent e);

        /// <summary>
        /// Occurs whenever the search mode is changed, either programmatically or through
        /// user action.
        /// </summary>
        [Description("Occurs whenever the search mode is changed, either programmatically or through user action")]
        public event SearchModeChangedHandler SearchModeChanged;

        /// <summary>
        /// Handles updates to the filter string.
        /// </summary>
        public delegate void QuickFilterChangedHandler(
            object sender, QuickSearchEvent e);

        /// <summary>
        /// Occurs whenever the filter is changed.
        /// </summary>
        [Description("Occurs whenever the filter is changed")]
        public event QuickFilterChangedHandler QuickFilterChanged;

        /// <summary>
        /// Occurs whenever the user selects or deselects some items in the grid.
        /// </summary>
        [Description("Occurs whenever the user selects or deselects some items in the grid")]
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Exposes the DataSourceChanged event of the underlying grid.
        /// </summary>
        [Description("Exposes the DataSourceChanged event of the underlying grid.")]
        public event EventHandler DataSourceChanged;

        /// <summary>
        /// Exposes the ColumnWidthChanged event of the underlying grid.
        /// </summary>
        [Description("Exposes the ColumnWidthChanged event of the underlying grid.")]
        public event DataGridViewColumnEventHandler ColumnWidthChanged;

        /// <summary>
        /// Occurs when someone clicks a cell whose field's "IsLink" property has been
        /// set to "true".
        /// </summary>
        /// <param name="sender">The <see cref="QuickSearchGridView"/> that was clicked on.</param>
        /// <param name="e">Info about how the link was clicked on by the user.</param>
        public delegate void CellLinkClickedHandler(object sender, CellLinkClickedEvent e);

        /// <summary>
        /// Occurs when a cell whose field's IsLink property was set to true is clicked.
        /// </summary>
        [Description("Occurs when a cell whose field's IsLink property was set to true is clicked.")]
        public event CellLinkClickedHandler CellLinkClicked;

        /// <summary>
        /// Occurs when the row colors have been changed in the datasource,
        /// but after the rows in this grid have been re-colored.
        /// </summary>
        [Description("Occurs when the row colors have been changed in the datasource," +
                     " but after the rows in this grid have been re-colored.")]
        public event QuickSearchDataSource.RowColorChangedHandler RowColorChanged;

        /// <summary>
        /// Occurs when the grid is sorted.
        /// </summary>
        [Description("Occurs when the grid is sorted.")]
        public event EventHandler GridSorted;

        /// <summary>
        /// Occurs when the user presses the "del" key while the grid has focus.
        /// </summary>
        [Description("Occurs when the user presses the \"del\" key while the grid has focus")]
        public event EventHandler DelKeyPressed;

        /// <summary>
        /// The filter (if any) which is currently being applied to the data.
        /// </summary>
        [Description("The filter (if any) which is currently being applied to the data")]
        public QuickFilter QuickFilter
        {
            // Advanced mode gives one AND term per non-empty search cell. Simple mode gives one OR
            // term per column, each with the same query. For example, the query "ab" over 3
            // columns yields 3 terms, and a row matches if any column matches.
            get
            {
                QuickFilter filter = new QuickFilter();
                filter.Operator = AdvancedMode ? FilterOperator.And : FilterOperator.Or;

                if (AdvancedMode)
                { // advanced mode
                    // With no search columns, or no search row yet, the filter has no terms.
                    if (dataGridSearch.Columns.Count < 1)
                    {
                        return filter;
                    }

                    // Filter based on all fields in the headers
                    filter.Operator = FilterOperator.And;
                    if (dataGridSearch.Rows.Count < 1)
                    {
                        return filter;
                    }


                    foreach (DataGridViewCell cell in dataGridSearch.Rows[0].Cells)
                    {
                        // EditedFormattedValue holds the text being typed before the cell commits,
                        // so the filter follows the keystrokes.
                        object valueObj = cell.EditedFormattedValue ?? cell.Value;
                        string value = valueObj == null ? null : valueObj.ToString();

                        if (!string.IsNullOrEmpty(value))
                        {
                            filter.Add(new FilterTerm(GetDataPropertyName(cell.OwningColumn),
                                                      value,
                                                      cell.OwningColumn.ValueType));
                        }
                    }
                }
                else
                { // basic mode
                    filter.Operator = FilterOperator.Or;

                    string query = textBoxSearch.Text;
                    // An empty query, or a missing search row, yields a filter with no terms.
                    if (!string.IsNullOrEmpty(query) && dataGridSearch.Rows.Count > 0)
                    {
                        // Filter on any fields
                        foreach (DataGridViewCell cell in dataGridSearch.Rows[0].Cells)
                        {
                            filter.Add(new FilterTerm(GetDataPropertyName(cell.OwningColumn),
                                                      query,
                                                      cell.OwningColumn.ValueType));
                        }
                    }
                }

                return filter;
            }
        }

        /// <summary>
        /// How long the control waits after the user last pressed a key
        /// before triggering a <see cref="QuickFilterChanged"/> event.
        /// </summary>
        [Description("The delay after a key press and before triggering the QuickFilterChanged event")]
        public int ReFilterDelay
        {
            get
            {
                return timerKeyPress.Interval;
            }
            set
            {
                timerKeyPress.Interval = value;
            }
        }

        /// <summary>
        /// The height of the underlying data grid's <see cref="DataGridViewRow.Height">RowTemplate</see>
        /// </summary>
        [Description("The height of the underlying data grid's RowTemplate")]
        public int RowHeight
        {
            get { return DataGridMain.RowTemplate.Height; }
            set { DataGridMain.RowTemplate.Height = value; }
        }

        public int GridTopPadding
        {
            get
            {
                // In advanced mode the main headers are hidden, so the rows start at Top. Example:
                // Top 80 and header height 23 give 80 + 23 + 2 = 105 in simple mode, or 82 in
                // advanced mode.
                return (
                    AdvancedMode
                        ? DataGridMain.Top
                        : DataGridMain.Top + DataGridMain.ColumnHeadersHeight
                    ) + EXTRA_HEADER_H;
            }
        }

        /// <summary>
        /// If false, none of the search options will be shown. 
        /// </summary>
        [Description("If false, none of the search options will be shown.")]
        public bool SearchEnabled
        {
            get { return searchEnabled; }
            set
            {
                searchEnabled = value;
                UpdateSearchVisibility();
            }
        }

        /// <summary>
        /// Shows or hides the mode switch, <see cref="groupBoxMode"/>.
        /// </summary>
        public bool ShowModeSwitch
        {
            get { return _showModeSwitch; }
            set
            {
                _showModeSwitch = value;
                UpdateSearchVisibility();
            }
        }

        /// <summary>
        /// The data that the control should display. The Columns property must be
        /// set before setting the data source.
        /// </summary>
        [Description("The data that the control should display. " +
                     "The Columns property must be set before setting the data source.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public QuickSearchDataSource DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                // The old source is detached before the new one is attached, so events from the
                // old source no longer reach this control.
                if (dataSource != value)
                {
                    QuickSearchDataSource oldDataSource = dataSource;
                    if (oldDataSource != null) DetachEvents(oldDataSource);

                    dataSource = value;
                    if (value != null)
                    {
                        value.DataChanged += OnDataChanged;
                        value.FieldsChanged += OnFieldsChanged;
                        value.FieldVisibilityChanged += OnFieldVisibilityChanged;
                        value.FieldBusyStateChanged += OnFieldBusyStateChanged;
                        dataSource.RowColorChanged += InvokeRowColorChanged;

                        // Binding and then refiltering builds the columns and applies the current
                        // search to the new data.
                        DataGridMain.DataSource = value.DataView;
                        ReFilterList();
                    }
                    else
                    {
                        DataGridMain.Rows.Clear();
                    }
                    UpdateColumnSpinners();
                }
            }
        }

        /// <summary>
        /// Passthrough to the <see cref="DataSource.Fields"/> property.
        /// </summary>
        [Description("Passthrough to the DataSource.Fields property.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FieldList Fields
        {
            get
            {
                return DataSource == null ? null : DataSource.Fields;
            }
            set
            {
                // Initialize the data source so we can listen for field changes.
                if (DataSource == null) DataSource = new QuickSearchDataSource();

                DataSource.Fields = value;
            }
        }

        /// <summary>
        /// Fields on this list will never be shown in the grid, even if they are marked
        /// as "visible".
        /// </summary>
        [Description("Fields on this list will never be shown in the grid, even if they are marked as \"visible\"")]
        public IList<string> MaskedFields
        {
            get
            {
                return maskedFields;
            }
            set
            {
                // Assigning the same instance does nothing. Changes made inside the list are seen
                // only if it is an IObservableList.
                if (maskedFields == value) return;

                var oldMasked = maskedFields as IObservableList;
                if (oldMasked != null)
                {
                    oldMasked.ListChanged -= OnMaskedFieldsChanged;
                }
                
                maskedFields = value;
                
                var newMasked = maskedFields as IObservableList;
                if (newMasked != null)
                {
                    newMasked.ListChanged += OnMaskedFieldsChanged;
                }
                
                // emulate a Reset changed event
                OnMaskedFieldsChanged(this, new ListChangedEventArgs(ListChangedType.Reset, 0));
            }
        }

        /// <summary>
        /// Passthrough to the <see cref="DataSource.DataSource">DataSource</see> property.
        /// </summary>
        [Description("Passthrough to the DataSource.DataSource property.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable Items
        {
            get
            {
                return DataSource == null ? null : DataSource.DataSource;
            }
            set
            {
                // Assigning null when there is no source does nothing, instead of creating an
                // empty source.
                if (DataSource == null && value == null) return;

                // Initialize the data source so we can listen for field changes.
                if (DataSource == null) DataSource = new QuickSearchDataSource();

                DataSource.DataSource = value;
            }
        }

        /// <summary>
        /// Passthrough to the <see cref="DataSource.RowColorSource">RowColorSource</see> property.
        /// </summary>
        [Description("Passthrough to the DataSource.RowColorSource property.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IRowColorSource RowColorList
        {
            get
            {
                return DataSource == null ? null : DataSource.RowColorSource;
            }
            set
            {
                if (DataSource == null) DataSource = new QuickSearchDataSource();

                DataSource.RowColorSource = value;
            }
        }

        /// <summary>
        /// If true, change the foreground color when coloring a row.
        /// If false (the default), change the background color.
        /// </summary>
        [Description("If true, change the foreground color when coloring a row. " +
                                             "If false (the default), change the background color.")]
        [DefaultValue(false)]
        public bool UseForegroundRowColor
        {
            get
            {
                return useForegroundRowColor;
            }
            set
            {
                if (useForegroundRowColor != value)
                {
                    useForegroundRowColor = value;
                    RecolorRows(true);
                }
            }
        }

        /// <summary>
        /// The color of all columns that are rendered as links.
        /// The default is <see cref="AUTO_LINK_COLOR"/>, which uses the default
        ///  <see cref="DataGridView"/> behavior.
        /// </summary>
        [Description("The color of all columns that are rendered as links. The default " +
                     "is AUTO_LINK_COLOR, which uses the default DataGridView behavior.")]
        [DefaultValue(typeof(Color), "0")]
        public Color LinkColor
        {
            get
            {
                return linkColor;
            }
            set
            {
                if (linkColor != value)
                {
                    linkColor = value;
                    UpdateLinkColors();
                }
            }
        }

        /// <summary>
        /// The color of visited columns links.
        /// The default is <see cref="AUTO_LINK_COLOR"/>, which uses the default
        /// <see cref="DataGridView"/> behavior.
        /// </summary>
        [Description("The color of visited columns links. The default is AUTO_LINK_COLOR, " +
                     "which uses the default DataGridView behavior.")]
        public Color VisitedLinkColor
        {
            get
            {
                return visitedLinkColor;
            }
            set
            {
                if (visitedLinkColor != value)
                {
                    visitedLinkColor = value;
                    UpdateLinkColors();
                }
            }
        }

        /// <summary>
        /// Shows or hids the "..." button that opens a menu item that 
        /// allows the user to choose columns.
        /// </summary>
        [Description("Shows or hids the \"...\" button")]
        [DefaultValue(true)]
        public bool ColumnsButtonVisible
        {
            get
            {
                return buttonChooseColumns.Visible;
            }
            set
            {
                buttonChooseColumns.Visible = value;
            }
        }

        public string DataMember
        {
            get
            {
                return DataGridMain.DataMember;
            }
            set
            {
                DataGridMain.DataMember = value;
            }
        }

        /// <summary>
        /// The items currently selected in the grid.
        /// </summary>
        [Description("The items currently selected in the grid")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList SelectedItems
        {
            get
            {
                // SelectedRows is not kept in display order, so the items are ordered by row
                // index.
                return DataGridMain.SelectedRows
                    .Cast<DataGridViewRow>()
                    .OrderBy(row => row.Index)
                    .Select(row => GetItem(row))
                    .ToList();
            }
            set
            {
                // Null deselects every row. Each row is tested with Contains, so the cost grows
                // with rows × selected items.
                foreach (DataGridViewRow row in DataGridMain.Rows)
                {
                    bool selected = value == null ? false : value.Contains(GetItem(row));
                    if (row.Selected != selected) row.Selected = selected;
                }
            }
        }

        /// <summary>
        /// The items in the grid in the displayed order.
        /// </summary>
        [Description("The items in the grid in the displayed order")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList SortedItems
        {
            get
            {
                return DataGridMain.Rows
                    .Cast<DataGridViewRow>()
                    .Select(row => GetItem(row))
                    .ToList();
            }
        }

        /// <summary>
        /// The rows (if any) currently selected in the grid, cached in a DataTable.
        /// </summary>
        [Description("The rows (if any) currently selected in the grid, cached in a DataTable")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DataTable SelectedRows
        {
            get
            {
                if (dataSource == null) 
                    return null;
                DataColumnCollection cols = dataSource.Columns;
                // Only the column name, type and caption are copied, not constraints. Rows come in
                // SelectedRows order, and each selected row must be bound to a DataRowView.
                var output = new DataTable { CaseSensitive = false };
                foreach(DataColumn dc in cols)
                    output.Columns.Add(new DataColumn {
                        ColumnName = dc.ColumnName,
                        DataType = dc.DataType,
                        Caption = dc.Caption
                    });
                foreach(DataGridViewRow row in DataGridMain.SelectedRows) {
                    DataRowView dataRow = (DataRowView) row.DataBoundItem;
                    var or = output.NewRow();
                    foreach(DataColumn i in cols)
                        or[i.ColumnName] = dataRow[i.ColumnName];
                    output.Rows.Add(or);
                }
                return output;
            }
        }

        public DataGridViewSelectionMode SelectionMode
        {
            get
            {
                return this.DataGridMain.SelectionMode;
            }
            set
            {
                this.DataGridMain.SelectionMode = value;
            }
        }

        /// <summary>
        /// The number of rows currently selected in the grid.
        /// </summary>
        [Description("The number of rows currently selected in the grid.")]
        public int SelectedRowCount
        {
            get
            {
                return DataGridMain.SelectedRows.Count;
            }
        }

        /// <summary>
        /// If true, selected items will be preserved after the grid is sorted.
        /// </summary>
        [Description("If true, selected items will be preserved after the grid is sorted.")]
        [DefaultValue(true)]
        public bool PreserveSelection { get; set; }

        /// <summary>
        /// The name of the column that the grid is being sorted by, or null
        /// if it's not sorted.
        /// </summary>
        [Description("The name of the column that the grid is being sorted by, or null if it's not sorted")]
        public string SortedColumnName
        {
            get
            {
                var sortedColumn = DataGridMain.SortedColumn;
                return sortedColumn == null ? null : sortedColumn.Name;
            }
        }

        /// <summary>
        /// The sort direction of the column that we're currently sorting by, if any.
        /// </summary>
        [Description("The sort direction of the column that we're currently sorting by, if any")]
        public SortOrder SortOrder
        {
            get
            {
                return DataGridMain.SortOrder;
            }
        }

        public DataGridViewColumnCollection Columns
        {
            get
            {
                return DataGridMain.Columns;
            }
        }

        public DataGridViewRowCollection Rows
        {
            get
            {
                return DataGridMain.Rows;
            }
        }

        /// <summary>
        /// If true, dragging a row will raise the <see cref="RowDragged"/> event.
        /// </summary>
        [Description("If true, dragging a row will raise the RowDragged event.")]
        [DefaultValue(false)]
        public bool AllowRowDrag
        {
            get { return dragSupport.Enabled; }
            set { dragSupport.Enabled = value; }
        }

        /// <summary>
        /// Occurs when a row is dragged, unless <see cref="AllowRowDrag"/> is false.
        /// </summary>
        [Description("Occurs when a row is dragged, unless AllowRowDrag is false.")]
        public event EventHandler<RowDraggedEventArgs> RowDragged
        {
            add { dragSupport.RowDragStarted += value; }
            remove { dragSupport.RowDragStarted -= value; }
        }

        /// <summary>
        /// Occurs when the dragged row is dropped, or when drag is cancelled, unless
        /// <see cref="AllowRowDrag"/> is false.
        /// </summary>
        [Description("Occurs when the dragged row is dropped, or when drag is cancelled, unless AllowRowDrag is false.")]
        public event EventHandler<RowDragEndedEventArgs> RowDragEnded
        {
            add { dragSupport.RowDragEnded += value; }
            remove { dragSupport.RowDragEnded -= value; }
        }

        /// <summary>
        /// Initializes an empty <see cref="QuickSearchGridView"/> instance with default settings.
        /// </summary>
        public QuickSearchGridView()
        {
            // Initialize fields.
            dataSource = null;
            searchEnabled = true;
            columnSpinners = new Dictionary<string, TransparentSpinnerOverlay>();
            PreserveSelection = true;

            // Do initialization that needs to be done before any events are handled
            InitializeComponent();
            // This must come after InitializeComponent, because DataGridMain is created there. The
            // field is readonly, so it can only be set in the constructor.
            dragSupport = new GridRowDragSupport(DataGridMain, GetItem) {Enabled = false};
            // Columns come only from RebuildColumns. Auto-generation would add one column per
            // DataView column, including "__item__".
            dataGridSearch.AutoGenerateColumns = false;
            DataGridMain.AutoGenerateColumns = false;
            
            // The search headers are hidden by default, because they will be hidden
            // if the search query is empty.
            dataGridSearch.Visible = false;
            // The single editable search row is added later by UpdateSearchHeaders, once there are
            // columns and data.
            dataGridSearch.Rows.Clear();

            // Register event handlers.
            DataGridMain.Columns.CollectionChanged +=
                (sender, args) => UpdateColumnVisibility(DataGridMain.Columns);
            DataGridMain.DataSourceChanged += (sender, e) => InvokeDataSourceChanged(e);
            DataGridMain.Paint += dataGridMain_Paint;
            DataGridMain.MouseUp += (sender, args) => { if (!handleSelectionChanged) BeginInvoke((MethodInvoker)EndHeaderClick); };

            trackSortChanges = true;
            normalRowBackColor = null;

            // Filter when needed.
            QuickFilterChanged += (a, b) => ReFilterList();
        }

        private void EndHeaderClick()
        {
            // A header click that did not sort leaves forwarding paused; resume it here.
            if (!handleSelectionChanged)
            {
                handleSelectionChanged = true;
                savedSelectedItems = null;
            }
        }

        private void DetachEvents(QuickSearchDataSource ds)
        {
            if (ds != null) 
            {
                ds.DataChanged -= OnDataChanged;
                ds.FieldsChanged -= OnFieldsChanged;
                ds.FieldVisibilityChanged -= OnFieldVisibilityChanged;
                ds.FieldBusyStateChanged -= OnFieldBusyStateChanged;
                ds.RowColorChanged -= InvokeRowColorChanged;
            }
        }

        /// <summary>
        /// Selects all items in the grid.
        /// </summary>
        public void SelectAll()
        {
            this.DataGridMain.SelectAll();
        }

        /// <summary>
        /// Gets the item from the underlying data that's displayed in the row.
        /// </summary>
        /// <param name="row">A row in the grid</param>
        /// <returns>The item that the row is bound to</returns>
        public object GetItem(DataGridViewRow row)
        {
            // Every bound row is a DataRowView whose "__item__" column holds the source object. A
            // row not bound that way fails the cast.
            return ((DataRowView)(row.DataBoundItem))["__item__"];
        }

        /// <summary>
        /// HasDefaultCellStyle is checked first because reading DefaultCellStyle would create a
        /// style for the row. Only the background colour is reported, and Color.Empty counts as no
        /// colour.
        /// </summary>
        public Color? GetColor(DataGridViewRow row)
        {
            if (dataSource == null 
                || dataSource.RowColorSource == null 
                || !row.HasDefaultCellStyle)
            {
                return null;
            }

            Color color = row.DefaultCellStyle.BackColor;
            return color == Color.Empty ? null : color;
        }

        private void dataGridSearch_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            SyncColumnWidth(DataGridMain.Columns, e);
        }

        private void dataGridMain_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // Widths are neither mirrored nor reported while the main grid has no rows.
            if(DataGridMain.Rows.Count > 0)
            {
                SyncColumnWidth(dataGridSearch.Columns, e);
                InvokeColumnWidthChanged(e);
            }
        }

        /// <summary>
        /// Only radioSimple is wired to this handler. Because the two radios share a group,
        /// radioSimple's CheckedChanged fires for a switch in either direction.
        /// </summary>
        private void radioMode_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSearchVisibility();
            InvokeSearchModeChanged(AdvancedMode);
        }

        public void InvokeSelectionChanged(EventArgs e)
        {
            EventHandler handler = SelectionChanged;
            if (handler != null) handler(this, e);
        }

        public void InvokeDataSourceChanged(EventArgs e)
        {
            EventHandler handler = DataSourceChanged;
            if (handler != null) handler(this, e);
        }
        
        public void InvokeColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            DataGridViewColumnEventHandler handler = ColumnWidthChanged;
            if (handler != null) handler(this, e);
        }
        
        private void filter_KeyPress(object sender, KeyPressEventArgs e)
        {
            // This restarts the debounce. With Interval 500, the filter runs 500 ms after the last
            // keystroke, not once per key.
            timerKeyPress.Stop();
            timerKeyPress.Start();
        }

        private void textBoxSearch_TextChanged(object sender, EventArgs e)
        {
            // TextChanged also catches pasted or assigned text, which raises no KeyPress.
            timerKeyPress.Stop();
            timerKeyPress.Start();
        }

        private void dataGridSearch_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Typing in a search cell goes through the same debounce as the simple search box.
            e.Control.KeyPress += filter_KeyPress;
            e.Control.TextChanged += textBoxSearch_TextChanged;

            // if the grid is already populated, pre-select the current search term.
            TextBox box = e.Control as TextBox;
            // SelectionStart at Text.Length puts the caret after an existing term, so typing
            // extends it.
            if(box != null && !string.IsNullOrEmpty(box.Text))
                box.SelectionStart = box.Text.Length;
        }

        private void grid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // RowIndex -1 is the header row, so this click may start a sort. The selection is
            // captured here, and forwarding of SelectionChanged is paused until
            // dataGridMain_Sorted, or the end of a click that did not sort, turns it back on.
            if (PreserveSelection && e.RowIndex == -1)
            {
                // When we sort, preserve the selection.
                // We have to do this or the items will be unselected.
                handleSelectionChanged = false;
                savedSelectedItems = SelectedItems.OfType<object>().ToList();
            }
        }

        /// <summary>
        /// The order matters. Selection events are muted first, because sorting changes the
        /// selection. Then the sort is mirrored, row colours are re-applied to the reordered rows,
        /// and the saved selection is restored. Only after that does a single SelectionChanged go
        /// out.
        /// </summary>
        private void dataGridMain_Sorted(object sender, EventArgs e)
        {
            handleSelectionChanged = false;
            SyncSort(dataGridSearch, DataGridMain);
            RecolorRows(false);

            if (PreserveSelection && savedSelectedItems != null)
            {
                SelectedItems = savedSelectedItems;
            }

            handleSelectionChanged = true;
            if (GridSorted != null)
            {
                GridSorted(sender, e);
            }
            InvokeSelectionChanged(e);
        }

        private void dataGridSearch_Sorted(object sender, EventArgs e)
        {
            SyncSort(DataGridMain, dataGridSearch);
        }

        private void timerKeyPress_Tick(object sender, EventArgs e)
        {
            // The timer is stopped so that each pause in typing fires only one filter change.
            timerKeyPress.Stop();
            OnQuickFilterChanged(new QuickSearchEvent(AdvancedMode, QuickFilter));
        }

        /// <summary>
        /// Sorts the grid programmatically.
        /// </summary>
        /// <param name="columnName">The name of the column to sort by</param>
        /// <param name="direction">The direction to sort the column</param>
        public void SortBy(string columnName, ListSortDirection direction)
        {
            // The selection saved here is restored by dataGridMain_Sorted. A missing or unbound
            // column leaves the grid unsorted.
            if (PreserveSelection)
            {
                savedSelectedItems = SelectedItems.OfType<object>().ToList();
            }

            var column = DataGridMain.Columns[columnName];
            if (column != null && column.IsDataBound)
            {
                DataGridMain.Sort(column, direction);
            }
        }

        /// <summary>
        /// Re-sorts the grid by the currently sorted column, if any exists.
        /// </summary>
        public void ReSort() 
        {
            // A sorted column with SortOrder None is re-sorted ascending.
            if(!string.IsNullOrEmpty(SortedColumnName))
                SortBy(SortedColumnName, (ToListSortDirection(SortOrder) ?? ListSortDirection.Ascending));
        }

        /// <summary>
        /// Columns are diffed by name rather than recreated, so existing columns keep their width
        /// and sort. Stale columns are removed, new ones are inserted at their field's place, and
        /// the display order is then reset from Fields.
        /// </summary>
        private void RebuildColumns(DataGridViewColumnCollection columns)
        {
            if (dataSource == null || dataSource.Fields == null)
            {
                columns.Clear();
                return;
            }

            var knownFields = new HashSet<string>();
            var pendingFields = new LinkedSet<FieldInfo>();
            foreach (DataGridViewColumn column in columns)
            {
                knownFields.Add(column.Name);
            }

            // Filter the fields into two groups:
            // - Already known: remove from the "known" set
            // - Unknown: add to the pendingFields list
            foreach(FieldInfo field in dataSource.Fields) 
            {
                string colName = DataSource.GetFieldColumnName(field);
                if(!knownFields.Contains(colName))
                {
                    pendingFields.Add(field);
                }
                // Names that are still in use are taken out of the set. Whatever remains
                // afterwards has no field.
                knownFields.Remove(colName);
            }

            // Any columns that weren't removed from the set are no longer being used.
            foreach(string existingColumn in knownFields) {
                // A column that cannot be removed is logged and skipped, and the rest are still
                // processed.
                try 
                {
                    columns.Remove(existingColumn);
                }
                catch(Exception e) 
                {
                    Trace.TraceWarning("Error rebuilding columns: " + e);
                }
            }

            // New columns are created as unavailable and are added in the correct order.
            foreach(FieldInfo field in pendingFields)
            {
                string columnName = DataSource.GetFieldColumnName(field);
                DataGridViewColumn col;
                if (!field.IsLink)
                {
                    col = new DataGridViewTextBoxColumn
                    {
                        Name = columnName,
                        HeaderText = field.Caption ?? field.PropertyName,
                    };
                }
                else
                {
                    col = new DataGridViewLinkColumn
                    {
                        Name = columnName,
                        HeaderText = field.Caption ?? field.PropertyName,
                        UseColumnTextForLinkValue = false
                    };
                }

                // The column binds to the DataView column of the same name, as produced by
                // GetFieldColumnName.
                col.DataPropertyName = col.Name;
                col.SortMode = DataGridViewColumnSortMode.Automatic;
                // A column is shown only if its field is visible and its name is not masked.
                col.Visible = field.Visible && !IsMasked(col.Name);

                if (!string.IsNullOrEmpty(field.ValueFormat)) {
                    col.DefaultCellStyle.Format = field.ValueFormat;
                }

                // at its field's place: Mono's DisplayIndex below cannot move a column before one added earlier
                columns.Insert(dataSource.Fields.IndexOf(field), col);
                // Mono's link column takes its link settings only once it is in a grid.
                if (col is DataGridViewLinkColumn linkCol)
                {
                    linkCol.LinkBehavior = LinkBehavior.AlwaysUnderline;
                    SetColumnLinkColor(linkCol);
                }
            }

            // Ensure columns are displayed in the right order.
            int displayIndex = 0;
            // Display indices follow the order of Fields. Fields without a column in the main grid
            // are skipped and use no index, so the indices stay contiguous: with fields A, B (no
            // column), C, column C gets 1.
            foreach (FieldInfo field in dataSource.Fields)
            {
                var column = this.Columns[field.PropertyName];
                if (column == null) continue;

                if (column.DisplayIndex != displayIndex) 
                {
                    column.DisplayIndex = displayIndex;
                }
                displayIndex++;
            }
            
            UpdateSearchHeaders();
        }

        private void UpdateColumnHeaders(DataGridViewColumnCollection columns)
        {
            if (dataSource == null || dataSource.Fields == null) return;
            foreach (DataGridViewColumn column in columns)
            {
                var field = GetField(column);
                if (field != null && !String.Equals(column.HeaderText, field.Caption))
                {
                    column.HeaderText = field.Caption;
                }
            }
        }

        private void UpdateLinkColors()
        {
            foreach (var column in DataGridMain.Columns.OfType<DataGridViewLinkColumn>())
            {
                SetColumnLinkColor(column);
            }
        }

        private void SetColumnLinkColor(DataGridViewLinkColumn column)
        {
            // Only an explicit colour overrides the column's link colour. With AUTO_LINK_COLOR the
            // column keeps the colour it already has.
            if (!AUTO_LINK_COLOR.Equals(linkColor))
            {
                column.LinkColor = linkColor;
            }

            // An automatic visited colour means the link colour is reused, so visited links look
            // unchanged.
            column.VisitedLinkColor = AUTO_LINK_COLOR.Equals(visitedLinkColor)
                ? column.LinkColor
                : visitedLinkColor;

            // Visited state is tracked only when the two colours differ.
            column.TrackVisitedState = !column.VisitedLinkColor.Equals(column.LinkColor);
        }

        /// <summary>
        /// A spinner exists only while the grid has rows and the field is both busy and visible.
        /// Otherwise any spinner is unsubscribed and dropped. Spinners are keyed by PropertyName,
        /// and that key is looked up as a column name when painting.
        /// </summary>
        private void UpdateColumnSpinners()
        {
            if (Fields == null) return;
            bool hasRows = Rows != null && Rows.Count > 0;
            foreach (var field in Fields)
            {
                TransparentSpinnerOverlay spinner;
                if (!columnSpinners.TryGetValue(field.PropertyName, out spinner))
                {
                    spinner = null;
                }
                
                if (hasRows && field.Busy && field.Visible)
                {
                    if (spinner == null)
                    {
                        spinner = new TransparentSpinnerOverlay
                        {
                            InnerRadius = 5,
                            OuterRadius = 10,
                            BladeThickness = 1,
                            AutoCenter = false,
                            DoubleBuffered = true
                        };
                        spinner.SpinnerRotated += spinner_SpinnerRotated;
                        columnSpinners[field.PropertyName] = spinner;
                    }
                }
                else if (spinner != null)
                {
                    spinner.SpinnerRotated -= spinner_SpinnerRotated;
                    columnSpinners.Remove(field.PropertyName);
                }
            }
            // Refresh repaints so that added spinners appear and removed ones are erased.
            DataGridMain.Refresh();
        }

        /// <summary>
        /// Just invalidates the spinner's column to bypass the throttling in
        /// <see cref="DataGridView.Invalidate()"/>.
        /// </summary>
        private void spinner_SpinnerRotated(object sender, EventArgs e)
        {
            foreach (var entry in columnSpinners)
            {
                if (entry.Value == sender)
                {
                    var column = DataGridMain.Columns[entry.Key];
                    if (column != null)
                    {
                        DataGridMain.InvalidateColumn(column.Index);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Spinners are drawn on top of the grid's own painting. They are realigned on every paint
        /// so they follow scrolling and column resizing.
        /// </summary>
        private void dataGridMain_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            foreach (var entry in columnSpinners)
            {
                AlignSpinner(entry.Key, entry.Value);
                entry.Value.Paint(g);
            }
        }

        private void AlignSpinner(string columnName, TransparentSpinnerOverlay spinner)
        {
            var column = DataGridMain.Columns[columnName];
            if (column == null)
            {
                spinner.Visible = false;
                return;
            }
            spinner.Visible = true;
            // With cutOverflow the rectangle covers only the visible part of the column, so the
            // spinner centres on what can be seen.
            Rectangle rect = DataGridMain.GetColumnDisplayRectangle(column.Index, cutOverflow: true);
            spinner.CenterPoint = new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
        }

        /// <summary>
        /// The current sort is captured before the filter and column rebuild, so the same column
        /// and direction can be applied again afterwards.
        /// </summary>
        internal void ReFilterList()
        {
            DataGridViewColumn sortedColumn = DataGridMain.SortedColumn;
            ListSortDirection? sortDirection = ToListSortDirection(DataGridMain.SortOrder);

            if(dataSource != null) {
                // apply the filter
                dataSource.ApplyFilter(QuickFilter);
                
                // the current column set *might* have changed, so reload it 
                RebuildColumns(DataGridMain.Columns);
                UpdateColumnHeaders(DataGridMain.Columns);
                RebuildColumns(dataGridSearch.Columns);
                        // Search cells are widened to match the main grid so that each one sits
                        // above its column.
                        this.SyncColumnWidth(dataGridSearch.Columns);
                    }
            UpdateSearchHeaders();

            if(sortedColumn != null && sortDirection != null) {
                // The column is looked up again by name, since the rebuild may have removed it.
                DataGridViewColumn col = DataGridMain.Columns[sortedColumn.Name];
                if (col != null)
                    DataGridMain.Sort(col, sortDirection.Value);
                }
            UpdateColumnSpinners();
        }

        /// <summary>
        /// The search row is added at most once. This happens only when search columns exist and
        /// the main grid has rows, and the row is never removed here.
        /// </summary>
        private void UpdateSearchHeaders()
        {
            // The search headers are a one-row empty grid, that we can type into
            if (dataGridSearch.Rows.Count < 1
                && dataGridSearch.Columns.Count > 0
                && DataGridMain.Rows.Count > 0)
            {
                dataGridSearch.Rows.Add(1);
            }
        }
        
        /// <summary>
        /// Updates the background color of all rows based on the domian-specific
        /// color that they've been assigned (or lack thereof).
        /// </summary>
        /// <param name="force">
        ///     If true, perform the re-coloring even if no color data is available,
        ///     i.e. in order to change to the default colors.
        /// </param>
        public void RecolorRows(bool force)
        {
            var rowColorSpec = dataSource == null ? null : dataSource.RowColorSpec;
            // Without a spec, force still runs the loop so that every row returns to its saved
            // normal colours.
            if (rowColorSpec != null || force)
            {
                foreach (DataGridViewRow row in DataGridMain.Rows)
                {
                    RecolorRow(row, rowColorSpec);
                }
            }
        }

        /// <summary>
        /// The first time any row is coloured, that row's own colour is saved as the "normal"
        /// colour. It is saved only once and is later used to reset every uncoloured row.
        /// </summary>
        private void RecolorRow(DataGridViewRow row, IRowColorSpec rowColorSpec)
        {
            Color? color = null;
            if (rowColorSpec != null) color = rowColorSpec.GetRowColor(row);

            if (color != null)
            {
                if (useForegroundRowColor)
                {
                    // Save the old foreground color if exists
                    if (normalRowForeColor == null)
                    {
                        normalRowForeColor = row.DefaultCellStyle.ForeColor;
                    }

                    row.DefaultCellStyle.ForeColor = color.Value;
                }
                else
                {
                    // Save the old backcolor if exists
                    if (normalRowBackColor == null)
                    {
                        normalRowBackColor = row.DefaultCellStyle.BackColor;
                    }

                    row.DefaultCellStyle.BackColor = color.Value;
                }
            }
            else
            {
                // Reset the back color to default
                if (normalRowBackColor != null)
                {
                    row.DefaultCellStyle.BackColor = normalRowBackColor.Value;
                }
                if (normalRowForeColor != null)
                {
                    row.DefaultCellStyle.ForeColor = normalRowForeColor.Value;
                }
            }
        }

        /// <summary>
        /// Update which columns are visible when the total column list changes.
        /// Does not affect which columns are masked or hidden in the datasource.
        /// </summary>
        protected void UpdateColumnVisibility()
        {
            UpdateColumnVisibility(dataGridSearch.Columns);
            UpdateColumnVisibility(DataGridMain.Columns);
        }
        
        protected void UpdateColumnVisibility(DataGridViewColumnCollection columns)
        {
            if (dataSource == null || dataSource.Fields == null) 
            {
                foreach (DataGridViewColumn column in columns)
                {
                    column.Visible = false;
                }
            }
            else
            {
                foreach (DataGridViewColumn column in columns)
                {
                    // The "__item__" column carries the source object and is never shown.
                    bool shouldShow = !IsMasked(column.DataPropertyName)
                        && !"__item__".Equals(column.DataPropertyName);
                    if (shouldShow)
                    {
                        var field = GetField(column);
                        if (field == null || !field.Visible)
                        {
                            shouldShow = false;
                        }
                    }
                    column.Visible = shouldShow;
                }
            }
        }

        private bool IsMasked(string fieldName)
        {
            return maskedFields != null && maskedFields.Contains(fieldName);
        }

        /// <summary>
        /// Updates the visibility of controls on the search panel based on other properties.
        ///
        /// This is meant to be called after one of several actions:
        ///
        /// - Toggling "Simple"/"Advanced" search mode
        /// - When setting <see cref="ShowModeSwitch"/>
        /// - When setting <see cref="SearchEnabled"/>
        ///
        /// Any time you change something that might affect whether one of
        /// the controls should be visible, don't set <see cref="Control.Visible"/>
        /// directly.  Instead just change the main property on this control.
        /// </summary>
        protected void UpdateSearchVisibility()
        {
            bool enableSearch = SearchEnabled;
            bool enableModeSwitch = ShowModeSwitch && enableSearch;
            bool advancedMode = AdvancedMode;

            bool showAdvancedSearch = enableSearch && advancedMode;
            bool showSimpleSearch = enableSearch && !advancedMode;


            dataGridSearch.Visible = showAdvancedSearch;
            textBoxSearch.Visible = showSimpleSearch;
            buttonChooseColumns.Visible = enableModeSwitch;
            // In advanced mode the search grid's header row takes the place of the main headers,
            // so the main headers are hidden.
            DataGridMain.ColumnHeadersVisible = !enableSearch || !advancedMode;
            groupBoxMode.Visible = enableModeSwitch;

            UpdateSearchHeaders();
        }

        /// <summary>
        /// Handles the <see cref="QuickSearchGrid.QuickSearchDataSource.DataChanged"/>
        /// event of <see cref="DataSource"/>.
        /// </summary>
        protected virtual void OnDataChanged(object sender, EventArgs e)
        {
            // Replace the data source with an empty list before updating columns.
            // This forces the grid to clear its internal state.
            // Otherwise, bad things (exceptions) happen.
            DataGridMain.DataSource = new List<object>();

            // Change the columns as necessary.
            RebuildColumns(DataGridMain.Columns);

            // The main grid's columns are rebuilt while it is bound to the empty list, then
            // rebound to the real view.
            DataGridMain.DataSource = dataSource.DataView;

            RebuildColumns(dataGridSearch.Columns);
            UpdateColumnHeaders(DataGridMain.Columns);
            UpdateColumnHeaders(dataGridSearch.Columns);

            // only be searchable if we have data
            var view = DataGridMain.DataSource as DataView;
            if (view != null)
            {
                // An empty table disables the search box and shows a placeholder. Both assignments
                // raise TextChanged, which restarts the refilter timer.
                if (view.Table.Rows.Count > 0)
                {
                    textBoxSearch.Enabled = true;
                    textBoxSearch.Text = "";
                }
                else
                {
                    textBoxSearch.Enabled = false;
                    textBoxSearch.Text = "<Search>";
                }
            }
        }
        
        private void RebuildFields()
         {
            RebuildColumns(dataGridSearch.Columns);
            RebuildColumns(DataGridMain.Columns);
        }

        /// <summary>
        /// Handles the <see cref="QuickSearchGrid.QuickSearchDataSource.FieldsChanged"/>
        /// event of <see cref="DataSource"/>.
        /// </summary>
        protected virtual void OnFieldsChanged(FieldList fieldList, EventArgs e)
        {
            RebuildFields();
        }

        protected virtual void OnMaskedFieldsChanged(
            object sender, ListChangedEventArgs e)
        {
            UpdateColumnVisibility();
            UpdateColumnSpinners();
        }

        /// <summary>
        /// Handles the <see cref="QuickSearchGrid.QuickSearchDataSource.FieldVisibilityChanged"/>
        /// event of <see cref="DataSource"/>.
        /// </summary>
        protected virtual void OnFieldVisibilityChanged(FieldList fieldList, FieldInfo e)
        {
            UpdateColumnVisibility();
            UpdateColumnSpinners();
        }

        /// <summary>
        /// Handles the <see cref="QuickSearchGrid.QuickSearchDataSource.FieldBusyStateChanged"/>
        /// event of <see cref="DataSource"/>.
        /// </summary>
        protected virtual void OnFieldBusyStateChanged(FieldList fieldList, FieldInfo e)
        {
            UpdateColumnSpinners();
        }

        protected virtual void InvokeRowColorChanged(
            object sender,
            RowColorChangedEventArgs e)
        {
            // Rows are recoloured before the event is passed on, so subscribers already see the
            // new colours.
            this.RecolorRows(true);

            // Propogate the event
            InvokeRowColorChanged(e);
        }

        protected virtual void OnCellLinkClicked(CellLinkClickedEvent e)
        {
            var handler = CellLinkClicked;
            if (handler != null) handler(this, e);
        }

        protected void InvokeSearchModeChanged(bool isAdvanced)
        {
            SearchModeChangedHandler handler = SearchModeChanged;
            if (handler != null)
            {
                handler(
                    this,
                    new QuickSearchEvent(isAdvanced, QuickFilter));
            }
            // Switching mode changes both the operator and where the query comes from, so the list
            // is filtered again.
            ReFilterList();
        }

        protected virtual void OnQuickFilterChanged(QuickSearchEvent e)
        {
            QuickFilterChangedHandler handler = QuickFilterChanged;
            if (handler != null) handler(this, e);
        }

        protected virtual void InvokeRowColorChanged(RowColorChangedEventArgs e)
        {
            QuickSearchDataSource.RowColorChangedHandler handler = RowColorChanged;
            if (handler != null) handler(this, e);
        }
        
        public static void SyncColumnWidth(DataGridViewColumnCollection to, DataGridViewColumn column)
        {
            DataGridViewColumn other = to[column.Name];
            if (other != null)
            {
                try
                {
                    // Widths are synced both ways, main to search and search to main. This
                    // equality check stops the second event from writing the width back again.
                    if(other.Width != column.Width)
                        other.Width = column.Width;
                }
                catch 
                {
                }
            }
        }

        protected virtual void OnDelKeyPressed(EventArgs e)
        {
            EventHandler handler = DelKeyPressed;
            if (handler != null) handler(this, e);
        }

        public static void SyncColumnWidth(DataGridViewColumnCollection to, DataGridViewColumnEventArgs e)
        {
            SyncColumnWidth(to, e.Column);
        }

        public void SyncColumnWidth(DataGridViewColumnCollection to)
        {
            foreach (DataGridViewColumn column in DataGridMain.Columns)
            {
                SyncColumnWidth(to, column);
            }
        }
        
        /// <summary>
        /// Guards against re-entry: target.Sort raises the target grid's Sorted event, which calls
        /// SyncSort back in the other direction. The flag makes that nested call return at once, so
        /// the two grids do not keep re-sorting each other.
        /// </summary>
        private void SyncSort(DataGridView target, DataGridView source)
        {
            if (!trackSortChanges)
                return;
            trackSortChanges = false;

            if (source.SortedColumn == null)
            {
                return;
            }

            var col = target.Columns[source.SortedColumn.Name];
            if (col == null)
                return;

            ListSortDirection? direction = ToListSortDirection(source.SortOrder);
            if (direction != null)
                target.Sort(col, (ListSortDirection)direction);
            SetSortGlyph(source);
            SetSortGlyph(target);

            trackSortChanges = true;
        }

        /// <summary>
        /// Sets the sort glyph on the column that's indicated by <see cref="DataGridViewColumn.HeaderCell"/>
        /// in <paramref name="target"/>/
        /// </summary>
        /// <param name="target">The grid for which to update the sort glyph.</param>
        private void SetSortGlyph(DataGridView target)
        {
            // Precondition: target.SortedColumn is non-null. SyncSort calls this only after
            // checking the source and sorting the target.
            string sortedColumn = target.SortedColumn.Name;
            var sortDirection = target.SortOrder;
            foreach (DataGridViewColumn col in target.Columns)
            {
                if (col.Name == sortedColumn)
                {
                    col.HeaderCell.SortGlyphDirection = sortDirection;
                }
            }
        }

        /// <summary>
        /// SortOrder.None maps to null, meaning the grid is not sorted.
        /// </summary>
        public static ListSortDirection? ToListSortDirection(SortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case SortOrder.Ascending: return ListSortDirection.Ascending;
                case SortOrder.Descending : return ListSortDirection.Descending;
                default: return null;
            }
        }

        private string GetDataPropertyName(DataGridViewColumn col)
        {
            // A column without a DataPropertyName is matched to a field by its Name.
            return String.IsNullOrEmpty(col.DataPropertyName) ? col.Name : col.DataPropertyName;
        }

        private FieldInfo GetField(DataGridViewColumn col)
        {
            return DataSource != null ? DataSource.GetFieldByColumn(GetDataPropertyName(col)) : null;
        }

        private void dataGridMain_SelectionChanged(object sender, EventArgs e)
        {
            // This is false while a sort is in progress, so the intermediate selection changes are
            // not forwarded.
            if (handleSelectionChanged) 
            {
                InvokeSelectionChanged(e);
            }
        }

        /// <summary>
        /// With force false, rows are recoloured only when a colour spec exists.
        /// </summary>
        private void dataGridMain_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            RecolorRows(false);
        }

        private void buttonChooseColumns_Click(object sender, EventArgs e)
        {
            var fieldListForm = new FieldListForm();
            fieldListForm.Fields = Fields;
            fieldListForm.MaskedFields = MaskedFields;
            Point mousePos = Cursor.Position;
            Rectangle rect = Screen.GetBounds(this);
            // The dialog opens at the cursor, offset 5 px left and 10 px up. It is clamped so its
            // right and bottom edges stay on the screen that holds this control. For example, on a
            // screen whose right edge is 1920, a 300 px wide form appears at X 1620 or further
            // left.
            mousePos.X = Math.Min(mousePos.X - 5, rect.Right - fieldListForm.Width);
            mousePos.Y = Math.Min(mousePos.Y - 10, rect.Bottom - fieldListForm.Height);
            fieldListForm.DesktopLocation = mousePos;
            fieldListForm.ShowDialog(this);
        }

        private void DataGridMain_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks (RowIndex -1) and out-of-range rows are ignored.
            if (e.RowIndex < 0 || e.RowIndex >= DataGridMain.Rows.Count) return;
            
            var column = DataGridMain.Columns[e.ColumnIndex] as DataGridViewLinkColumn;
            if (column == null)
            {
                return;
            }
            var row = Rows[e.RowIndex];
            // The field is found by column name, which RebuildColumns set from GetFieldColumnName.
            OnCellLinkClicked(new CellLinkClickedEvent(Fields[column.Name], row, GetItem(row)));
        }

        private void DataGridMain_KeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Delete raises the event. Shift+Del, Ctrl+Del and similar combinations do
            // not.
            if (e.KeyCode == Keys.Delete
                && e.Modifiers == Keys.None)
            {
                OnDelKeyPressed(e);
            }
        }

        private void QuickSearchGridView_Load(object sender, EventArgs e)
        {
            // The data source and spinners are unhooked when the form closes. This happens only if
            // the control already has a parent form when it loads.
            if (ParentForm != null)
            {
                ParentForm.FormClosed += (s, e2) => 
                {
                    DetachEvents(dataSource);
                    foreach (TransparentSpinnerOverlay spinner in columnSpinners.Values)
                    {
                        spinner.SpinnerRotated -= spinner_SpinnerRotated;
                    }
                };
            }
        }
    }
}
