using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Qualara;
using Qualara.Collections;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.OGNL;
using Qualara.Threading;
using TorleNex.Common;
using TorleNex.DevEx;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraTreeList.ViewInfo;
using JetBrains.Annotations;

namespace TorleNex.Grid
{
	/// <summary>
	/// A more robust alternative to QuickSearchGridView.  Binds to an instance of 
	/// QuickSearchDataSourceEx, which in turn binds to a list of items whose properties
	/// are extracted as grid rows
	/// </summary>
	[Description(
		"A more robust alternative to QuickSearchGridView. Binds to an instance of QuickSearchDataSourceEx, which in turn binds to a list of items whose properties" +
		"are extracted as grid rows")]
	public partial class QuickSearchGridEx : XtraUserControl, IQuickSearchControl
	{
		private static readonly IDictionary<Type, UnboundColumnType> COLUMN_TYPES = new Dictionary<Type, UnboundColumnType>
		{
			{typeof(object), UnboundColumnType.Object},
			{typeof(bool), UnboundColumnType.Boolean},
			{typeof(bool?), UnboundColumnType.Boolean},
			{typeof(int), UnboundColumnType.Integer},
			{typeof(int?), UnboundColumnType.Integer},
			{typeof(long), UnboundColumnType.Decimal},
			{typeof(long?), UnboundColumnType.Decimal},
			{typeof(NumId), UnboundColumnType.Decimal},
			{typeof(NumId?), UnboundColumnType.Decimal},
			{typeof(float), UnboundColumnType.Decimal},
			{typeof(float?), UnboundColumnType.Decimal},
			{typeof(double), UnboundColumnType.Decimal},
			{typeof(double?), UnboundColumnType.Decimal},
			{typeof(string), UnboundColumnType.String},
			{typeof(DateTime), UnboundColumnType.DateTime},
			{typeof(DateTime?), UnboundColumnType.DateTime},
		};

		private bool searchEnabled;
		private bool showModeSwitch = true;

		private bool showGroupPanel;
		private bool adjustColumnWidthOnResize = true;
		private bool autoFitColumnsOnFieldChangedBeforeFieldWeightsUpdated;
		private bool autoFitColumnsOnFieldChangedDueToFieldWeights;

		private readonly GridFieldList gridFieldList = new GridFieldList();
		private readonly ICollection<int> previouslySelectedRowHandles;
		private QuickSearchDataSourceEx dataSource;
		private IList<Delegate> maskedFieldsDelegates;
		private IList<string> maskedFields;
		private CellStyleHandler cellStyleHandler;
		private CellCustomPaintHandler cellCustomPaintHandler;
		private CellWidgetHandler cellWidgetHandler;
		private GridSortHandler gridSortHandler;
		private RowPinHandler rowPinHandler;
		private DrawFocusRectStyle? originalgridFocusRectStyle;
		private GridHitInfo dragHitInfo;
		private readonly IDictionary<string, DockStyle> dockedColumns;
		private int lastRowHandle;
		private Color? lastRowColor;
		private readonly GridSupport helper;
		private bool handleFieldWeightChangedEvent = true;
		private GridColumn lastToolTipColumn;
		private ToolTipControlInfo lastToolTipInfo;
		private int lastToolTipRowHandle;
		private readonly ICollection<FieldInfo> fieldsToUpdateMinimumWidth = new List<FieldInfo>();
		private readonly IDictionary<string, OgnlExpression> toolTips;
		private bool respondToSelection;
		private int? pixelsPerCharacter;
		private readonly SingleTaskExecutor<IList<string>, IDictionary<string, int>> autoFitColumnsExecutor;
		private bool showSpinnerOnAutoSize;
		private int indicatorColumnWidth;
		private const int CAPTION_PADDING = 10;
		private const int AUTO_SIZE_WIDTH_PADDING = 10;

		/// <summary>
		/// If false, show a single textbox for typing in search terms.
		/// 
		/// If true, show a separate search field for each column.
		/// </summary>
		[Description(
			"If false, show a single textbox for typing in search terms.\n If true, show a separate search field for each column.")]
		[DefaultValue(false)]
		public bool AdvancedMode
		{
			get { return (bool)radioGroupMode.EditValue; }
			set
			{
				if (value != (bool)radioGroupMode.EditValue)
				{
					radioGroupMode.EditValue = value;
				}
			}
		}

		/// <summary>
		/// The background color of the grid.
		/// </summary>
		[Description("The background color of the grid.")]
		public Color GridBackColor
		{
			get { return grid.BackColor; }
			set { grid.BackColor = value; }
		}

		/// <summary>
		/// The highlighting color used on the focused row.
		/// </summary>
		[Description("The highlighting color used on the focused row.")]
		public Color FocusedRowHighlightColor
		{
			get { return gridView.Appearance.FocusedRow.BackColor; }
			set { gridView.Appearance.FocusedRow.BackColor = value; }
		}

		/// <summary>
		/// The highlighting color used on the selected rows.
		/// </summary>
		[Description("The highlighting color used on the selected rows.")]
		public Color SelectedRowsHighlightColor
		{
			get { return gridView.Appearance.SelectedRow.BackColor; }
			set { gridView.Appearance.SelectedRow.BackColor = value; }
		}

		/// <summary>
		/// The delay after a key press and before triggering the QuickFilterChanged event
		/// </summary>
		[Description("The delay after a key press and before triggering the QuickFilterChanged event")]
		[DefaultValue(500)]
		public int ReFilterDelay
		{
			get { return textBoxSearch.ReFilterDelay;  }
			set { textBoxSearch.ReFilterDelay = value; }
		}

		/// <summary>
		/// The prompt text that appears inside of the "Search..." box
		/// </summary>
		[Description("The prompt text that appears inside of the \"Search...\" box")]
		[DefaultValue("Search...")]
		public string SearchPrompt
		{
			get 
			{ return textBoxSearch.SearchPrompt; }
			set 
			{ textBoxSearch.SearchPrompt = value; }
		}

		/// <summary>
		/// If false, none of the search options will be shown.
		/// </summary>
		[Description("If false, none of the search options will be shown.")]
		[DefaultValue(true)]
		public bool SearchEnabled
		{
			get { return searchEnabled; }
			set
			{
				if (searchEnabled != value)
				{
					searchEnabled = value;
					UpdateControlVisibility();
				}
			}
		}

		/// <summary>
		/// Passthrough for the text in the search box.
		/// </summary>
		[Description("Passthrough for the text in the search box.")]
		[DefaultValue(true)]
		public string SearchText
		{
			get { return textBoxSearch.SearchText; }
			set { textBoxSearch.SearchText = value; }
		}

		/// <summary>
		/// If false, hides the "Simple/Advanced" radio buttons
		/// </summary>
		[Description("If false, hides the \"Simple/Advanced\" radio buttons")]
		[DefaultValue(true)]
		public bool ShowModeSwitch
		{
			get { return showModeSwitch; }
			set
			{
				if (showModeSwitch != value)
				{
					showModeSwitch = value;
					UpdateControlVisibility();
				}
			}
		}

		/// <summary>
		/// Shows/Hides the group panel in Advanced mode (the panel is always hidden in Simple mode)
		/// </summary>
		[Description("Shows/Hides the group panel in Advanced mode (the panel is always hidden in Simple mode)")]
		[DefaultValue(true)]
		public bool ShowAdvancedGroupPanel
		{
			get { return showGroupPanel; }
			set
			{
				if (showGroupPanel != value)
				{
					showGroupPanel = value;
					if (AdvancedMode)
					{ gridView.OptionsView.ShowGroupPanel = value; }
				}
			}
		}

		/// <summary>
		/// Shows or hids the "..." button
		/// </summary>
		[Description("Shows or hids the \"...\" button")]
		[DefaultValue(true)]
		public bool ColumnsButtonVisible
		{
			get { return textBoxSearch.ShowEllipsisButton; }
			set { textBoxSearch.ShowEllipsisButton = value; }
		}

		/// <summary>
		/// If false, changing the list of fields will not cause the columns to auto-adjust their widths.
		/// </summary>
		[Description("If false, changing the list of fields will not cause the columns to auto-adjust their widths.")]
		[DefaultValue(true)]
		public bool AutoFitColumnsOnFieldChange { get; set; }

		/// <summary>
		/// The number of items currently selected.  Checking this property is much faster than 
		/// calling f.ex. SelectedItems.Count
		/// </summary>
		[Description("The number of items currently selected. Checking this property is much faster than " +
		             "calling f.ex. SelectedItems.Count")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int SelectedItemCount
		{
			// When MultiSelect is off, reports the number of rows the grid reports as selected.
			get { return MultiSelect ? gridView.SelectedRowsCount : gridView.GetSelectedRows().Length; }
		}

		/// <summary>
		/// The items currently selected in the grid.  Setting this property causes
		/// the given items to be selected, assuming they are actually in the grid.
		/// </summary>
		[Description("The items currently selected in the grid. Setting this property causes " +
		             "the given items to be selected, assuming they are actually in the grid.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IList SelectedItems
		{
			get
			{
				return (IList)GetSelectedItems<object>();
			}
			set
			{
				SelectRowItems(value);
			}
		}

		/// <summary>
		/// The data source containing the items in the grid
		/// </summary>
		[Description("The data source containing the items in the grid")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public QuickSearchDataSourceEx DataSource
		{
			get { return dataSource; }
			set
			{
				if (dataSource == value)
				{
					return;
				}

				// Events are detached from the old source before it is replaced, so it no longer
				// drives this grid.
				DetachEvents(dataSource);
				dataSource = value;
				// Remembered row handles refer to the old data and would stop the next selection
				// from being seen as a change.
				previouslySelectedRowHandles.Clear();

				// Items are bound before columns are created, and fields are sized and colours
				// rebuilt inside one update, so the grid redraws once.
				using (PerformUpdate())
				{
					SetGridItems();
					CreateColumns();
					UpdateGridFields();
					RebuildColors();

					// Events are attached only after the grid is built from the new source, so
					// none of its handlers run against a half-built grid.
					AttachEvents(dataSource);
				}

				OnDataSourceChanged();
			}
		}

		/// <summary>
		/// Syntactic sugar for DataSource.Items
		/// </summary>
		[Description("Syntactic sugar for DataSource.Items")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object Items
		{
			get { return dataSource?.Items; }
			set
			{
				if (dataSource != null)
				{
					dataSource.Items = value;
				}
			}
		}

		/// <summary>
		/// Syntactic sugar for DataSource.Fields
		/// </summary>
		[Description("Syntactic sugar for DataSource.Fields")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public FieldList Fields
		{
			get { return dataSource?.Fields; }
			set
			{
				if (dataSource == null)
				{
					return;
				}

				dataSource.Fields = value;
			}
		}

		/// <summary>
		/// Fields on this list will never be shown in the grid, even if they are marked
		/// as "visible"
		/// </summary>
		[Description("Fields on this list will never be shown in the grid, even if they are marked as \"visible\"")]
		public IList<string> MaskedFieldNames
		{
			get { return maskedFields; }
			set
			{
				if (maskedFields == value)
				{
					return;
				}

				DetachEvents(maskedFields);

				maskedFields = value;
				gridFieldList.UpdateMaskedFields(maskedFields);

				AttachEvents(maskedFields);
				CreateColumns();
			}
		}

		/// <summary>
		/// If false, allows single row selection only
		/// </summary>
		[Description("If false, allows single row selection only")]
		[DefaultValue(true)]
		public bool MultiSelect
		{
			get { return gridView.OptionsSelection.MultiSelect; }
			set
			{
				gridView.OptionsSelection.MultiSelect = value;
				gridView.OptionsView.ShowIndicator = value;
			}
		}

		/// <summary>
		/// The indexes of the currently selected rows (if any) in the data source.
		/// </summary>
		[Description("The indexes of the currently selected rows (if any) in the data source.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<int> SelectedRowIndexes
		{
			get { return gridView.GetSelectedRows().Select(i => gridView.GetDataSourceRowIndex(i)); }
			set { SelectRowIndexes(value); }
		}

		/// <summary>
		/// Shows or hides the main spinner.
		/// </summary>
		[Description("Shows or hides the main spinner.")]
		[DefaultValue(false)]
		public bool SpinnerVisible
		{
			get { return mainSpinner.Visible; }
			set { mainSpinner.Visible = value; }
		}

		/// <summary>
		/// The name of the field which is currently used to sort the grid, or null if the grid
		/// is not sorted.  Call the SortBy() method to sort the grid programmatically.
		/// </summary>
		[Description("The name of the field which is currently used to sort the grid, or null if the grid" +
		             "is not sorted. Call the SortBy() method to sort the grid programmatically.")]
		[DefaultValue(null)]
		public string SortedColumnName
		{
			get
			{
				var columns = gridView.SortedColumns;
				return columns != null && columns.Count > 0 ? columns[0].FieldName : null;
			}
		}

		/// <summary>
		/// Fires when the datasource or its contents are changed.
		/// </summary>
		[Description("Fires when the datasource or its contents are changed.")]
		public event EventHandler DataSourceChanged;

		/// <summary>
		/// Occurs when the user clicks a link in one of the grid cells. Links can be created by setting FieldInfo.IsLink to "true"
		/// </summary>
		[Description("Occurs when the user clicks a link in one of the grid cells. Links can be created by setting FieldInfo.IsLink to \"true\"")]
		public event EventHandler<CellLinkClickedEventArgs> CellLinkClicked;

		/// <summary>
		/// Occurs whenever the user selects or deselects some items in the grid
		/// </summary>
		[Description("Occurs whenever the user selects or deselects some items in the grid")]
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Occurs when the user presses the "del" key while the grid has focus
		/// </summary>
		[Description("Occurs when the user presses the \"del\" key while the grid has focus")]
		public event EventHandler DelKeyPressed;

		/// <summary>
		/// Fires when an item row is dragged from the grid to the outside.
		/// The drag-and-drop data from the DragDrop event will also be set to this item.
		/// </summary>
		[Description("Fires when an item row is dragged from the grid to the outside. The drag-and-drop data from the DragDrop event will also be set to this item.")]
		public event EventHandler<ItemEventArgs> ItemDragged;

		/// <summary>
		/// Occurs when the user double clicks on one of the grid rows.
		/// </summary>
		[Description("Occurs when the user double clicks on one of the grid rows.")]
		public event EventHandler<ItemEventArgs> RowDoubleClicked;

		/// <summary>
		/// Occurs when a column's filter condition is changed.
		/// </summary>
		[Description("Occurs when a column's filter condition is changed.")]
		public event EventHandler<EventArgs> FilterChanged;

		/// <summary>
		/// This delegate is invoked when a cell needs to be styled in a custom fashion, in
		/// addition to the row color which is managed by the datasource.  This is a delegate,
		/// NOT an event, because a node can only have one style at a time.
		/// </summary>
		[Description("This delegate is invoked when a cell needs to be styled in a custom fashion, in addition to the row color which is managed by the datasource. This is a delegate, NOT an event, because a node can only have one style at a time.")]
		public CellStyleHandler CellStyleHandler
		{
			get { return cellStyleHandler; }
			set
			{
				if (cellStyleHandler == value)
				{
					return;
				}

				cellStyleHandler = value;

				// The handler is always removed before it is conditionally added back, so repeated
				// assignments never subscribe it twice.
				gridView.RowCellStyle -= gridView_RowCellStyle;
				if (cellStyleHandler != null)
				{
					gridView.RowCellStyle += gridView_RowCellStyle;
				}
			}
		}

		/// <summary>
		/// This delegate is invoked when a cell needs custom painting.This is a delegate,
		/// NOT an event, because a node can only have one style at a time.
		/// </summary>
		[Description("This delegate is invoked when a cell needs custom painting.This is a delegate, NOT an event, because a node can only have one style at a time.")]
		public CellCustomPaintHandler CellCustomPaintHandler
		{
			get { return cellCustomPaintHandler; }
			set
			{
				if (cellCustomPaintHandler == value)
				{
					return;
				}

				cellCustomPaintHandler = value;

				// The same remove-then-add pattern keeps at most one custom paint subscription.
				gridView.CustomDrawCell -= gridView_CustomRowCellPaint;
				if (cellCustomPaintHandler != null)
				{
					gridView.CustomDrawCell += gridView_CustomRowCellPaint;
				}
			}
		}

		/// <summary>
		/// This delegate is invoked when a cell needs to be temporarily changed to look like a progress bar,
		/// a link, etc.
		/// </summary>
		[Description("This delegate is invoked when a cell needs to be temporarily changed to look like a progress bar, a link, etc.")]
		public CellWidgetHandler CellWidgetHandler
		{
			get { return cellWidgetHandler; }
			set
			{
				if (cellWidgetHandler == value)
				{
					return;
				}

				cellWidgetHandler = value;

				// Widgets cached for the focused row came from the previous handler, so they are
				// discarded.
				helper.ClearFocusedRow();
				gridView.CustomRowCellEdit -= gridView_CustomRowCellEdit;
				if (cellWidgetHandler != null)
				{
					gridView.CustomRowCellEdit += gridView_CustomRowCellEdit;
				}
			}
		}

		/// <summary>
		/// This delegate is invoked when the grid is sorted; it can completely overwrite the
		/// usual sort settings.
		/// </summary>
		[Description("This delegate is invoked when the grid is sorted; it can completely overwrite the usual sort settings.")]
		public GridSortHandler GridSortHandler
		{
			get { return gridSortHandler; }
			set
			{
				if (gridSortHandler == value)
				{
					return;
				}

				gridSortHandler = value;
				SetColumnSortModes();
			}
		}

		/// <summary>
		/// This delegate is invoked when the grid is sorted; it is used to determine whether a row should
		/// be pinned to the top of the grid, regardless of the sort order
		/// </summary>
		[Description("This delegate is invoked when the grid is sorted; it is used to determine whether a row should" +
			"be pinned to the top of the grid, regardless of the sort order")]
		public RowPinHandler RowPinHandler
		{
			get { return rowPinHandler; }
			set
			{
				if (rowPinHandler == value)
				{
					return;
				}

				rowPinHandler = value;
				SetColumnSortModes();
			}
		}

		/// <summary>
		/// The width of the grid control minus the column that displays which row has focus.
		/// </summary>
		[Description("The width of the grid control minus the column that displays which row has focus.")]
		protected int InnerGridWidth
		{
			get
			{
				// An indicator width of zero is treated as not yet measured, so it is read from
				// the view info on demand.
				if (indicatorColumnWidth == 0)
				{
					SetIndicatorColumnWidth();
				}

				var result = grid.Bounds.Width - indicatorColumnWidth;
				var viewInfo = gridView.GetViewInfo() as GridViewInfo;
				if (viewInfo != null && viewInfo.VScrollBarPresence == ScrollBarPresence.Visible)
				{
					result -= SystemInformation.VerticalScrollBarWidth;
				}
				// Usable width is the grid width minus the row indicator, minus the vertical
				// scrollbar when it is shown, minus 2. For example, with a grid 600 wide, an
				// indicator 20 wide and a scrollbar 17 wide, the result is 600 - 20 - 17 - 2 =
				// 561.
				return result - 2;
			}
		}

		/// <summary>
		/// Whether or not to use the advanced column autofiting feature.
		/// </summary>
		[Description("Whether or not to use the advanced column autofiting feature.")]
		[DefaultValue(false)]
		public bool UseAdvancedColumnAutoFit { get; set; }

		/// <summary>
		/// Whether or not grid selected row indication is shown.
		/// </summary>
		[Description("Whether or not grid selected row indication is shown.")]
		[DefaultValue(true)]
		public bool ShowSelection
		{
			get { return gridView.OptionsSelection.EnableAppearanceFocusedRow; }
			set
			{
				// The grid's own focus-rectangle style is captured once, so turning selection off
				// and on again restores it instead of leaving None.
				if (!originalgridFocusRectStyle.HasValue)
				{
					originalgridFocusRectStyle = gridView.FocusRectStyle;
				}

				gridView.FocusRectStyle = value ? originalgridFocusRectStyle.Value : DrawFocusRectStyle.None;
				gridView.OptionsSelection.EnableAppearanceFocusedRow = value;
			}
		}

		public QuickSearchGridEx()
		{
			InitializeComponent();

			DevExUtils.FixToolTipMemoryLeak(this, toolTipCell, toolTipCell_GetActiveObjectInfo);

			previouslySelectedRowHandles = new HashSet<int>();
			helper = new GridSupport();
			toolTips = new Dictionary<string, OgnlExpression>();
			lastRowHandle = -1;
			lastToolTipRowHandle = -1;
			lastRowColor = null;
			dockedColumns = new Dictionary<string, DockStyle>();
			AutoFitColumnsOnFieldChange = true;
			dragHitInfo = null;

			mainSpinner.AutoCenter = true;

			showGroupPanel = true;

			helper.ColumnSpinnerTemplate.SpinnerRotated += (s, e) => CheckColumnSpinners();

			maskedFieldsDelegates = new List<Delegate>();
			searchEnabled = true;
			showModeSwitch = true;
			respondToSelection = true;
			dataSource = new QuickSearchDataSourceEx();
			AttachEvents(dataSource);
			AdvancedMode = false;
			UpdateControlVisibility();

			// The executor reports its running state through the spinner. The spinner is shown
			// only if the caller asked for it when calling AutoFitColumns.
			autoFitColumnsExecutor = new SingleTaskExecutor<IList<string>, IDictionary<string, int>>(autoFitColumnsExecutor_Execute,
				autoFitColumnsExecutor_Complete, b => { SpinnerVisible = b && showSpinnerOnAutoSize; }, null, null)
			{AlwaysExecute = true};
			UseAdvancedColumnAutoFit = false;
			
			// This is a first estimate; the width is measured again once the grid has loaded.
			gridFieldList.ContainerWidth = InnerGridWidth;
			gridFieldList.MinimumFieldWidthsChanged += (sender, args) =>
			{ UpdateGridFieldWidths(); };
			grid.Paint += GridOnPaint;
		}

		/// <summary>
		/// Populate the grid with the items, and set the item's fields as the
		/// columns which should be displayed.  The properties are read using
		/// reflection. Equivalent to DataSource = new QuickSearchDataSourceEx { ItemType = typeof(T), Fields = FieldList.AddOrderedProperties(typeof(T)), Items = items }
		/// </summary>
		/// <param name="items">the items to show</param>
		public void AutoPopulate<T>(IList<T> items)
		{
			DataSource = new QuickSearchDataSourceEx
			{
				ItemType = typeof(T),
				Fields = FieldList.AddOrderedProperties(typeof(T)),
				Items = items
			};
		}

		/// <summary>
		/// Stops any adjustments from being processed by the grid until the returned Idispoable
		/// is disposed.  This can substantially speed up bulk operations.
		/// </summary>
		public IDisposable PerformUpdate()
		{
			return new UpdateTracker(gridView);
		}

		/// <summary>
		/// Replaces the Selection property.  Remembers the items that were selected
		/// when this method was called, and re-selects them when the returned
		/// IDisposable instance is disposed
		/// </summary>
		/// <returns>An IDisposable instance for use in a using() block</returns>
		public IDisposable PreserveSelection()
		{
			return new SelectionTracker(this);
		}

		/// <summary>
		/// Sets the column width of each column to accommodate the text within each column
		/// </summary>
		public void AutoFitColumns(IList<string> maskedFitFields = null, bool showSpinner = false)
		{
			if (UseAdvancedColumnAutoFit)
			{
				showSpinnerOnAutoSize = showSpinner;
				autoFitColumnsExecutor.Execute(maskedFitFields);
			}
			else
			{
				gridView.BestFitColumns(true);
				var fieldWeights = new Dictionary<string, int>();
				for (var i = 0; i < gridView.Columns.Count; i++)
				{
					fieldWeights.Add(gridView.Columns[i].FieldName, gridView.Columns[i].Width);
				}
				// Best-fit widths become field weights only when weighted sizing is active.
				if (GetFieldWeights().Count > 0)
				{
					gridFieldList.SetFieldWeights(fieldWeights);
				}
			}		
		}

		/// <summary>
		/// Fully wrap and align the text in the grid column headers.  Useful for when
		/// the fields in the grid have overly long descriptions that are not helpful
		/// to truncate.  Wrapping the text will (obviously) increase the vertical
		/// height of the column headers, and so will increase the height of the grid.
		/// </summary>
		public void WrapColumnHeaders(bool wrap, int numLines = 1)
		{
			if (wrap)
			{
				// The header gets one more line than requested. For example, with FontHeight 13
				// and numLines 2, the header is 13 * 3 = 39 pixels tall.
				gridView.ColumnPanelRowHeight = gridView.Appearance.HeaderPanel.FontHeight * (numLines + 1);
				gridView.Appearance.HeaderPanel.TextOptions.WordWrap = WordWrap.Wrap;
				gridView.Appearance.HeaderPanel.TextOptions.HAlignment = HorzAlignment.Center;
			}
			else
			{
				gridView.ColumnPanelRowHeight = gridView.Appearance.HeaderPanel.FontHeight;
				gridView.Appearance.HeaderPanel.TextOptions.WordWrap = WordWrap.Default;
				gridView.Appearance.HeaderPanel.TextOptions.HAlignment = HorzAlignment.Default;
			}
		}

		/// <summary>
		/// Docks the column with the given field name, preventing it from being reordered
		/// and allowing it to be "frozen" so it remains on the left or right side off the
		/// grid when scrolling around.
		/// </summary>
		/// <param name="fieldName">the field name to dock</param>
		/// <param name="dockStyle">the style to dock the column as</param>
		public void DockColumn(string fieldName, DockStyle dockStyle)
		{
			dockedColumns[fieldName] = dockStyle;
			AdjustDockedColumns();
		}

		private void radioGroupMode_EditValueChanged(object sender, EventArgs e)
		{
			UpdateControlVisibility();
		}

		/// <summary>
		/// Selects all rows in the grid
		/// </summary>
		public void SelectAll()
		{
			gridView.SelectAll();
		}

		/// <summary>
		/// Selects no rows in the grid
		/// </summary>
		public void SelectNone()
		{
			gridView.ClearSelection();
		}

		/// <summary>
		/// Changes the topmost visible row such that the row with the given handle is
		/// readily visible.
		/// </summary>
		/// <param name="dataSourceIndex">the index in the datasource to show</param>
		public void MakeRowVisible(int dataSourceIndex)
		{
			int rowHandle = gridView.GetRowHandle(dataSourceIndex);
			if (!Equals(rowHandle, gridView.FocusedRowHandle))
			{ gridView.FocusedRowHandle = rowHandle; }

			var viewInfo = gridView.GetViewInfo() as GridViewInfo;
			if (viewInfo == null)
			{ return; }
			// If every row is already on screen, or the row is already shown, there is no need to
			// scroll.
			if (viewInfo.RowsInfo.Count >= gridView.RowCount)
			{ return; }
			if (viewInfo.RowsInfo.Any(r => gridView.GetDataSourceRowIndex(r.RowHandle) == dataSourceIndex))
			{ return; }

			gridView.MakeRowVisible(rowHandle);
			// This puts the row at the top of the view instead of at the nearest edge.
			gridView.TopRowIndex = gridView.GetVisibleIndex(rowHandle);
		}

		/// <summary>
		/// Scroll the view to the very top
		/// </summary>
		/// <param name="selectTopRow">if true, select the first row in the grid as well</param>
		public void ScrollToTop(bool selectTopRow = false)
		{
			gridView.FocusedRowHandle = 0;
			gridView.TopRowIndex = 0;
			if (selectTopRow)
			{
				gridView.ClearSelection();
				if (gridView.RowCount > 0)
				{
					gridView.SelectRows(0, 0);
				}
			}
		}

		private void UpdateGridFields()
		{
			fieldsToUpdateMinimumWidth.Clear();
			fieldsToUpdateMinimumWidth.AddRange(GridUtils.FieldsWithRepresentativeSample(Fields));

			var fieldWeights = GetFieldWeights();
			if (fieldWeights.Count > 0)
			{
				// Weighted sizing takes over column widths, so automatic fitting is turned off.
				// The caller's setting is saved so it can be restored once no field has a weight.
				autoFitColumnsOnFieldChangedBeforeFieldWeightsUpdated = AutoFitColumnsOnFieldChange;
				gridView.OptionsView.ColumnAutoWidth = false;
				AutoFitColumnsOnFieldChange = false;
				autoFitColumnsOnFieldChangedDueToFieldWeights = true;
				// If only some fields have weights, the rest get default weights, so gridFieldList
				// receives a weight for every field.
				if (fieldWeights.Count != Fields.Count)
				{ UpdateNullFieldWeights(); }
				gridFieldList.UpdateFields(Fields, maskedFields);
				UpdateGridFieldWidths();
			}
			else
			{
				ResetColumnAutoWidth();
				// The saved setting is restored only if it was overridden because of weights, so a
				// value the caller set directly is kept.
				if (autoFitColumnsOnFieldChangedDueToFieldWeights)
				{
					AutoFitColumnsOnFieldChange = autoFitColumnsOnFieldChangedBeforeFieldWeightsUpdated;
					autoFitColumnsOnFieldChangedDueToFieldWeights = false;
				}
				gridFieldList.UpdateFields(null, maskedFields);
			}
		}

		private void UpdateNullFieldWeights()
		{
			// New empty weights are assigned without raising the weight-changed handler once per
			// field. The caller pushes all fields to gridFieldList in one go afterwards.
			handleFieldWeightChangedEvent = false;
			foreach (var field in Fields)
			{
				if (field.Weight == null)
				{ field.Weight = new FieldWeight(); }
			}
			handleFieldWeightChangedEvent = true;
		}

		private IList<FieldWeight> GetFieldWeights()
		{
			var fieldWeights = new List<FieldWeight>();
			if (Fields == null || Fields.Count == 0)
			{ return fieldWeights; }
			foreach (var field in Fields)
			{
				if (field.Weight != null)
				{
					fieldWeights.Add(field.Weight);
				}
			}
			return fieldWeights;
		}

		/// <summary>
		/// Completely rebuilds the datasource.  Useful when the collection held by the datasource
		/// has changed, or has not implemented INotifyChanged
		/// </summary>
		public void RefreshDataSource()
		{
			ForceRefreshDataSource();
		}

		private void SelectRowIndexes(IEnumerable<int> indexes)
		{
			using (PerformUpdate())
			{
				if (MultiSelect)
				{
					gridView.ClearSelection();
					var first = true;
					foreach (var index in indexes)
					{
						int rowHandle = gridView.GetRowHandle(index);
						gridView.SelectRow(rowHandle);
						if (first)
						{
							MakeRowVisible(index);
							first = false;
						}
					}
				}
				else
				{
					// In single-select mode only the first index is used; the rest are ignored.
					using (var enumerator = indexes.GetEnumerator())
					{
						if (!enumerator.MoveNext())
						{
							return;
						}
						int rowHandle = gridView.GetRowHandle(enumerator.Current);
						gridView.SelectRow(rowHandle);
						MakeRowVisible(enumerator.Current);
					}
				}
			}
		}

		private void SelectRowItems(IList items)
		{
			if (DataSource == null || DataSource.Items == null)
			{
				return;
			}

			var originalSelection = SelectedRowIndexes.ToList();
			if (items == null)
			{
				// A null list clears the selection. An empty list instead goes through the normal
				// path below.
				if (originalSelection.Count > 0)
				{
					gridView.ClearSelection();
				}
				return;
			}

			// An IList is searched with IndexOf; any other enumerable is scanned in order using
			// Equals. Items that are not found are skipped silently.
			IList dataItems = DataSource.Items as IList;
			var enm = DataSource.Items as IEnumerable;
			if (enm == null)
				return;
			var dataHandles = new List<int>();
			foreach (var item in items)
			{
				var handle = -1;
				if (dataItems != null)
				{
					handle = dataItems.IndexOf(item);
				}
				else
				{
					var found = false;
					var idx = 0;
					foreach (var o in enm)
					{
						if (Equals(o, item))
						{
							found = true;
							break;
						}
						++idx;
					}
					if (found)
						handle = idx;
				}
				if (handle >= 0)
					dataHandles.Add(handle);
			}

			// Selecting the same rows again would trigger events and scrolling for nothing.
			if (dataHandles.ContainsSameElements(originalSelection))
			{
				return;
			}

			SelectRowIndexes(dataHandles);
			if (dataHandles.Count > 0 && MultiSelect)
			{
				MakeRowVisible(dataHandles[0]);
			}
		}

		/// <summary>
		/// The items selected in the grid.  Equivalent to grid.SelectItems(grid.DataSource.Items),
		/// but generally faster.  Note that if the items between the grid's DataSource and the
		/// DataSource.Items property are not equal, this may return incorrect results.
		///
		/// If there is no proper selection, returns null.
		/// </summary>
		/// <typeparam name="T">the expected type of the items; invalid items will be filtered out</typeparam>
		[CanBeNull]
		public IList<T> GetSelectedItems<T>()
		{
			if (grid.DataSource == null)
			{
				return null;
			}

			// Rows that are not of type T are dropped rather than throwing.
			var list = gridView.GetSelectedRows().Select(idx => gridView.GetRow(idx)).OfType<T>();
			return list.ToList();
		}

		/// <summary>
		/// Retrieve all of the rows in the grid, taking into account any filters that are applied to it
		/// </summary>
		[CanBeNull]
		public IList<T> GetDisplayedItems<T>()
		{
			if (grid.DataSource == null)
			{
				return null;
			}

			var list = new List<object>(gridView.RowCount);
			for (var i = 0; i < gridView.RowCount; i++)
			{
				list.Add(gridView.GetRow(i));
			}
			// Unlike GetSelectedItems, this uses Cast, so any row that is not a T throws
			// InvalidCastException.
			return list.Cast<T>().ToList();
		}

		/// <summary>
		/// True-valued if a filter is currently applied to the grid, e.g. not all the items are shown.
		/// </summary>
		public bool IsFiltered => gridView.ActiveFilter != null && gridView.ActiveFilterEnabled &&
		                          gridView.ActiveFilter.Expression != "";

		/// <summary>
		/// Retrieves one selected item in the grid
		/// </summary>
		[CanBeNull]
		public T GetFirstSelectedItem<T>()
		{
			if (grid.DataSource == null)
			{
				return default(T);
			}

			return gridView.GetSelectedRows().Select(idx => gridView.GetRow(idx)).OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Copy all selected cells to the clipboard.
		/// </summary>
		/// <param name="includeHeaders">if true, includes the column header names in the copy</param>
		/// <param name="selectedItemsOnly">if true, only selected cells are copied.  Otherwise, all cells are copied
		/// but selection is temporarily changed to select all of them</param>
		/// <returns>true iff the copy was performed</returns>
		public bool CopyToClipboard(bool includeHeaders = true, bool selectedItemsOnly = false)
		{
			// An empty grid copies nothing and reports false.
			if (gridView.RowCount < 1)
			{
				return false;
			}

			using (PerformUpdate())
			{
				IList<int> selectedHandles = null;
				var wasMultiSelect = false;
				var selectionChanged = false;
				var originalTopRowIndex = 0;
				if (!selectedItemsOnly)
				{
					selectedHandles = SelectedRowIndexes.ToList();
					wasMultiSelect = gridView.IsMultiSelect;
					// SelectionChanged is suppressed while all rows are selected for the copy, so
					// listeners never see the temporary selection. The previous flag is restored
					// afterwards.
					selectionChanged = respondToSelection;
					originalTopRowIndex = gridView.TopRowIndex;
					respondToSelection = false;
				}
				
				gridView.OptionsBehavior.CopyToClipboardWithColumnHeaders = includeHeaders;

				if (!selectedItemsOnly)
				{
					gridView.OptionsSelection.MultiSelect = true;
					gridView.SelectAll();
				}

				gridView.CopyToClipboard();

				// Returning here still disposes the update block, so the grid is redrawn. Only the
				// restore steps below are skipped.
				if (selectedItemsOnly)
				{
					return true;
				}

				gridView.ClearSelection();
				gridView.OptionsSelection.MultiSelect = wasMultiSelect;
				// Selection is restored by data-source index, so it survives the temporary
				// multi-select.
				SelectedRowIndexes = selectedHandles;
				// Selecting rows may scroll, so the original scroll position is put back last.
				gridView.TopRowIndex = originalTopRowIndex;
				respondToSelection = selectionChanged;
			}
			return true;
		}

		/// <summary>
		/// Converts the selected rows in the grid to a list of dictionaries, where the keys are the FieldInfos
		/// of the columns and the values are the strings displayed in the spreadsheet cells.   
		/// </summary>
		public IList<IDictionary<FieldInfo, string>> GetSelectedRowColumnValues()
		{
			var result = new List<IDictionary<FieldInfo, string>>();
			var handles = gridView.GetSelectedRows();
			var columns = gridView.Columns.OrderBy(c => c.VisibleIndex).ToList();
			var fieldInfos = new List<FieldInfo>();
			foreach (GridColumn column in columns)
			{
				fieldInfos.Add(Fields.FirstOrDefault(f => string.Equals(f.PropertyName, column.FieldName)));
			}

			foreach (var handle in handles)
			{
				var rowInfo = new LinkedDictionary<FieldInfo, string>();
				for (var i = 0; i < columns.Count; i++)
				{
					rowInfo.Add(fieldInfos[i], gridView.GetRowCellDisplayText(handle, columns[i]));
				}
				result.Add(rowInfo);
			}
			return result;
		}

		/// <summary>
		/// Sort the grid by the given column name, optionally reversing the sort order.  This has the same effect
		/// as clicking on the column headers of the grid in the "Advanced" view.
		/// </summary>
		public void SortBy(string columnName, ListSortDirection direction = ListSortDirection.Ascending)
		{
			var column = gridView.Columns[columnName];
			if (column != null)
			{
				column.SortOrder = direction == ListSortDirection.Ascending ? ColumnSortOrder.Ascending : 
                                                                              ColumnSortOrder.Descending;
			}			   
		}

		/// <summary>
		/// Sort the grid by one or more columns.  Column orderings will be used in the same order as they
		/// are in the list, and conflicts between columns will be resolved in the order as well.  This has 
		/// the same effect as clicking on the column headers of the grid in the "Advanced" view, with shift
		/// held down.
		/// </summary>
		public void SortBy(IList<KeyValuePair<string, ListSortDirection>> columnOrderings)
		{
			if (columnOrderings == null)
			{
				return;
			}

			gridView.SortInfo.ClearSorting();
			foreach (var ordering in columnOrderings)
			{
				var column = gridView.Columns[ordering.Key];
				if (column != null)
				{
					gridView.SortInfo.Add(column, ordering.Value == ListSortDirection.Ascending ?
						ColumnSortOrder.Ascending : ColumnSortOrder.Descending);
				}
			}
		}

		private void UpdateControlVisibility()
		{
			var advanced = AdvancedMode;

			if (advanced)
			{
				gridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.ShowAlways;
			}
			else
			{
				gridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.Never;
			}

			foreach (GridColumn column in gridView.Columns)
			{
				column.OptionsFilter.AllowFilter = advanced;
			}
			gridView.OptionsCustomization.AllowFilter = advanced;
			gridView.OptionsView.ShowAutoFilterRow = advanced;
			gridView.OptionsView.ShowGroupPanel = advanced && showGroupPanel;

			textBoxSearch.Visible = searchEnabled && !advanced;
			radioGroupMode.Visible = searchEnabled && ShowModeSwitch;

			// When the mode switch is hidden, its layout column collapses to width 0, so the
			// search box takes the full width.
			ColumnStyle modeColumnStyle = layoutMain.ColumnStyles[layoutMain.GetColumn(radioGroupMode)];
			if (radioGroupMode.Visible)
			{ 
				modeColumnStyle.SizeType = SizeType.AutoSize;
				modeColumnStyle.Width = radioGroupMode.Width;
			}
			else
			{
				modeColumnStyle.SizeType = SizeType.Absolute;
				modeColumnStyle.Width = 0;
			}

			gridView.BeginUpdate();
			gridView.ClearColumnsFilter();
			// Switching mode clears both column filters and the quick-search text, so no filter
			// carries over from the other mode.
			gridView.FindFilterText = "";
			gridView.EndUpdate();
		}

		private void textBoxSearch_EllipsisButtonClicked(object sender, EventArgs e)
		{
			ShowColumnChooserPopup();
		}

		/// <summary>
		/// Shows a popup that allows the user to customize the fields that are shown in the grid.
		/// Rearranging the columns will also rearrange the fields in the grid, and therefore the 
		/// results of constructs such as "SelectedItems".
		/// </summary>
		public void ShowColumnChooserPopup()
		{
			using (var frm = new FieldListFormEx(DataSource, MaskedFieldNames))
			{
				var position = Cursor.Position;
				var screenRect = Screen.GetBounds(this);
				// The popup opens just below and right of the cursor, and is pulled back so it
				// stays within the screen.
				position.X = Math.Min(position.X + 3, screenRect.Right - frm.Width);
				position.Y = Math.Min(position.Y + 3, screenRect.Bottom - frm.Height);
				frm.DesktopLocation = position;
				frm.ShowDialog(this);
			}
		}

		private void gridView_CustomDrawColumnHeader(object sender, ColumnHeaderCustomDrawEventArgs e)
		{
			var column = e.Column;
			if (column == null)
			{
				return;
			}
			var field = Fields[column.FieldName];
			var busy = field != null && field.Busy;
			var sortGlyphsRect = Rectangle.Empty;
			DrawElementInfo info = null;
			if (busy)
			{ 
				info = GetSortGlyph(e.Info);
				if (info != null)
				{
					sortGlyphsRect = info.ElementInfo.Bounds;
					// While the field is busy, the sort glyph is hidden so the spinner can take
					// its place. Its bounds are restored after drawing, so later paints still show
					// it.
					info.ElementInfo.Bounds = Rectangle.Empty;
				}
			}
			e.Painter.DrawObject(e.Info);
			if (busy)
			{
				if (info != null)
				{ info.ElementInfo.Bounds = sortGlyphsRect; }
				var rect = e.Info.Bounds;
				// The spinner is centred vertically, 9 pixels in from the right edge, but never
				// left of the header's left edge.
				helper.ColumnSpinnerTemplate.PaintSpinner(e.Graphics, new Point(Math.Max(rect.Left, rect.Right - 9),
					rect.Top + rect.Height / 2));
			}
			e.Handled = true;
		}

		private void gridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
		{
			var column = e.Column;
			if (column == null)
			{ return; }
			var field = Fields[column.FieldName];
			if (field == null)
			{ return; }
			if (GetWidget(field, e.RowHandle) != FieldInfo.WidgetType.Link)
			{ return; }
			var viewInfo = e.Cell.ViewInfo as ButtonEditViewInfo;
			if (viewInfo == null)
			{
				return;
			}
			// An empty link cell shows the field's default text as the button caption.
			viewInfo.RightButtons[0].Button.Caption = string.IsNullOrEmpty(e.DisplayText) ?
				field.DefaultText : e.DisplayText;
		}

		private DrawElementInfo GetSortGlyph(GridColumnInfoArgs info)
		{
			return info.InnerElements.Cast<DrawElementInfo>().FirstOrDefault(item => item.ElementPainter is SortedShapeObjectPainter);
		}

		private void CreateColumns()
		{
			if (dataSource?.OgnlExpressions == null)
			{
				return;
			}
			var nonMaskedFields = GridUtils.GetNonMaskedFields(dataSource.Fields, dataSource.OgnlExpressions, maskedFields);
			if (nonMaskedFields == null)
			{
				return;
			}
			var fieldsToShow = new HashSet<string>(nonMaskedFields.Select(inf => inf.Field.PropertyName));

			// Remove columns for all fields that are no longer part of the list
			for (var i = gridView.Columns.Count - 1; i >= 0; --i)
			{
				var column = gridView.Columns[i];
				if (fieldsToShow.Contains(column.FieldName))
				{
					continue;
				}

				gridView.Columns.RemoveAt(i);
				toolTips.Remove(column.FieldName);
			}

			// Add columns for fields that have no column yet
			foreach (var inf in nonMaskedFields)
			{
				if (gridView.Columns[inf.Field.PropertyName] != null)
				{
					continue;
				}
				var ognlExpression = inf.Ognl;
				var col =
					GridUtils.CanCreateBoundColumn(ognlExpression, dataSource) ? CreateBoundColumn(ognlExpression) : CreateUnboundColumn(ognlExpression);
				col.Tag = ognlExpression;
				var name = inf.Field.ToolTipPropertyName;
				// Add tooltips
				if (name != null && !toolTips.ContainsKey(name))
				{
					toolTips[name] = GridUtils.CreateOgnlExpression(DataSource.ItemType, name, inf.Field.ToolTipDataType ?? inf.Field.DataType);
				}
			}
			// Update properties of the columns
			var newIndex = 0;
			foreach (var inf in nonMaskedFields)
			{
				var column = gridView.Columns[inf.Field.PropertyName];
				if (column == null)
				{
					continue;
				}
				ConfigureColumn(column, inf.Field);
				// Visible indexes follow the order of the non-masked field list.
				column.VisibleIndex = newIndex;
				column.Visible = inf.Field.Visible;
				newIndex++;
			}

			SetColumnSortModes();
			// The grid's own cell hints are turned off when custom tooltips exist, so two tooltips
			// never appear at once.
			gridView.OptionsHint.ShowCellHints = toolTips.Count == 0;
			AdjustDockedColumns();
		}

		private void SetColumnSortModes()
		{
			// Custom sorting is needed only when a sort or pin handler exists; otherwise the grid
			// sorts natively.
			var sortMode = gridSortHandler == null && rowPinHandler == null ? ColumnSortMode.Default : ColumnSortMode.Custom;
			foreach (GridColumn column in gridView.Columns)
			{
				column.SortMode = sortMode;
			}
		}

		private void SetColumnVisibility()
		{
			if (dataSource?.Fields == null)
			{
				return;
			}

			foreach (FieldInfo field in dataSource.Fields)
			{
				GridColumn column = gridView.Columns[field.PropertyName];
				if (column != null)
				{
					column.Visible = field.Visible;
				}
			}
		}

		private GridColumn CreateBoundColumn(OgnlExpression ognlExpression)
		{
			var result = gridView.Columns.AddField(ognlExpression.PropertyPath);
			result.OptionsColumn.AllowSort = DefaultBoolean.True;
			return result;
		}

		private GridColumn CreateUnboundColumn(OgnlExpression ognlExpression)
		{
			var result = gridView.Columns.AddField(ognlExpression.PropertyPath);
			UnboundColumnType ctype;
			// Types not in COLUMN_TYPES fall back to Object. Long values and NumId values are
			// mapped to Decimal.
			result.UnboundType = COLUMN_TYPES.TryGetValue(ognlExpression.ValueType, out ctype) ? ctype : UnboundColumnType.Object;
			result.OptionsColumn.AllowSort = DefaultBoolean.True;
			return result;
		}

		private void ConfigureColumn(GridColumn column, FieldInfo field)
		{
			column.Caption = field.Caption;
			column.Visible = field.Visible;
			column.OptionsFilter.AutoFilterCondition = AutoFilterCondition.Contains;
			if (!string.IsNullOrEmpty(field.ValueFormat))
			{
				column.DisplayFormat.FormatType = FormatType.Custom;
				column.DisplayFormat.FormatString = field.ValueFormat;
			}

			if (field.HAlignment != null)
			{
				var alignment = HorzAlignment.Default;
				switch (field.HAlignment)
				{
					case HorizontalAlignment.Left:
						alignment = HorzAlignment.Near;
						break;
					case HorizontalAlignment.Right:
						alignment = HorzAlignment.Far;
						break;
					case HorizontalAlignment.Center:
						alignment = HorzAlignment.Center;
						break;
				}

				column.AppearanceCell.TextOptions.HAlignment = alignment;
			}

			RepositoryItem repItem = helper.CreateWidget(field.Widget);
			if (repItem != null)
			{
				column.ColumnEdit = repItem;
				if (field.Widget == FieldInfo.WidgetType.ComboBox)
				{
					var comboBox = repItem as RepositoryItemComboBox;
					if (comboBox != null)
					{
						comboBox.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
						if (field.OptionsList != null)
						{
							comboBox.Items.AddRange(field.OptionsList);
						}
					}
				}
			}

			column.OptionsFilter.AllowFilter = AdvancedMode;
			// String columns always use custom sorting, so CustomColumnSort sees them even without
			// handlers.
			if (field.DataType != null && typeof(string).IsAssignableFrom(field.DataType))
			{
				column.SortMode = ColumnSortMode.Custom;
			}
			else
			{
				column.SortMode = ColumnSortMode.Default;
			}
		}

		private void CheckColumnSpinners()
		{
			if (DataSource == null || DataSource.Fields == null)
			{
				return;
			}

			var busyFields = DataSource.Fields.Where(f => f.Visible && f.Busy).ToList();
			//NOTE: here be dragons; if you remove this, we get: "You cannot refresh the Grid when its event
			//is executed" crashing on subsequent calls!
			helper.ColumnSpinnerTemplate.Visible = busyFields.Count > 0;
			
			// refresh the visible column headers
			foreach (GridColumn column in gridView.VisibleColumns)
			{
				gridView.InvalidateColumnHeader(column);
			}

			// The headers are repainted at once, so the spinner animates on each rotation.
			grid.Update();
		}

		private void ResetColumnAutoWidth()
		{
			foreach (var field in Fields)
			{
				// This can only turn automatic column width off. A column that does not auto-fit,
				// or that is docked left or right, needs fixed widths.
				if (!field.AutoFitColumnWidth)
				{
					gridView.OptionsView.ColumnAutoWidth = false;
					return;
				}

				DockStyle dockStyle;
				if (dockedColumns.TryGetValue(field.PropertyName, out dockStyle))
				{
					if (dockStyle == DockStyle.Left || dockStyle == DockStyle.Right)
					{
						gridView.OptionsView.ColumnAutoWidth = false;
						return;
					}
				}
			}
		}

		private void AdjustDockedColumns()
		{
			var hasLeftOrRightDocked = false;
			foreach (GridColumn column in gridView.Columns)
			{
				DockStyle dockStyle;
				if (!dockedColumns.TryGetValue(column.FieldName, out dockStyle))
				{
					dockStyle = DockStyle.Fill;
				}
				switch (dockStyle)
				{
					case DockStyle.Left:
						hasLeftOrRightDocked = true;
						if (column.Fixed != FixedStyle.Left)
						{
							column.Fixed = FixedStyle.Left;
						}
						break;
					case DockStyle.Right:
						hasLeftOrRightDocked = true;
						if (column.Fixed != FixedStyle.Right)
						{
							column.Fixed = FixedStyle.Right;
						}
						break;
					default:
						if (column.Fixed != FixedStyle.None)
						{
							column.Fixed = FixedStyle.None;
						}
						break;
				}
			}
			// Once any field has a weight, weighted sizing owns the widths and this docking-based
			// sizing is skipped.
			if (GetFieldWeights().Count > 0)
			{ return; }
			if (hasLeftOrRightDocked || Fields.Any(f => !f.AutoFitColumnWidth))
			{
				gridView.OptionsView.ColumnAutoWidth = false;
				AutoFitColumnsOnFieldChange = false;
				foreach (GridColumn column in gridView.Columns)
				{
					try
					{
						var field = Fields[column.FieldName];
						if (field != null && field.AutoFitColumnWidth)
						{
							// Only columns marked for auto-fitting get their best width; the
							// others keep their current width.
							column.Width = gridView.CalcColumnBestWidth(column);
						}
					}
					catch
					{
						// CalcColumnBestWidth may fail
					}
				}
			}
			else
			{
				gridView.OptionsView.ColumnAutoWidth = true;
			}
		}

		[DebuggerNonUserCode] //prevents first-chance exceptions in DevEx code
		private void gridView_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
		{
			// The columns are read-only, so only value requests are answered.
			if (!e.IsGetData)
				return;

			var ognlExpression = e.Column.Tag as OgnlExpression;
			if (ognlExpression != null)
			{
				e.Value = ognlExpression.Get(e.Row);
			}
		}

		private void gridView_RowCellClick(object sender, RowCellClickEventArgs e)
		{
			if (e.Column == null || e.RowHandle < 0 || dataSource == null ||
				dataSource.Items == null || dataSource.Fields == null)
			{
				return;
			}

			var index = gridView.GetDataSourceRowIndex(e.RowHandle);
			if (index < 0)
			{
				return;
			}

			FieldInfo field = dataSource.Fields[e.Column.FieldName];
			if (field == null)
			{
				return;
			}

			FieldInfo.WidgetType widget = GetWidget(field, e.RowHandle);
			// Widgets at or below TextBox, plus ProgressBar and CheckBox, are not clickable links.
			// They are left to the grid's normal click handling.
			if (widget <= FieldInfo.WidgetType.RtfText || widget == FieldInfo.WidgetType.Progress || widget == FieldInfo.WidgetType.Checkbox)
			{
				return;
			}
			
			e.Handled = true;

			OnCellLinkClicked(new CellLinkClickedEventArgs(field, GridUtils.GetItemAt(dataSource.Items, index), index));
			if (widget == FieldInfo.WidgetType.Button)
			{
				// A button click may change the item, so the row is redrawn.
				gridView.RefreshRow(e.RowHandle);
			}
		}

		private FieldInfo.WidgetType GetWidget(FieldInfo field, int rowHandle)
		{
			// With a widget handler, the widget cached for the row is used instead of the field's
			// static widget.
			return CellWidgetHandler == null ? field.Widget : helper.GetFocusedRowWidget(field, rowHandle);
		}

		private void gridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!CheckNewSelection())   
			{ return; }

			if (respondToSelection)
			{ OnSelectionChanged(); }
		}

		private void gridView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
		{
			if (!CheckNewSelection())
			{ return; }

			// In single-select mode moving the focus is the selection, so it is reported here. In
			// multi-select mode the selection event covers it.
			if (respondToSelection && !MultiSelect)
			{
				OnSelectionChanged();
			}
		}

		private bool CheckNewSelection()
		{
			var selection = new HashSet<int>(gridView.GetSelectedRows());
			// The grid can raise both selection and focus events for a single change. Only a real
			// change in the set of selected handles goes on to raise SelectionChanged.
			if (previouslySelectedRowHandles.ContainsSameElementsFast(selection))
			{
				return false;
			}
			
			previouslySelectedRowHandles.Clear();
			previouslySelectedRowHandles.AddRange(selection);
			return true;
		}

		private void gridView_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete && e.Modifiers == Keys.None)
			{
				OnDelKeyPressed(e);
			}
		}

		private void gridView_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
		{
			var pinned = false;
			if (rowPinHandler != null)
			{
				var pinned1 = rowPinHandler(e.RowObject1);
				var pinned2 = rowPinHandler(e.RowObject2);
				// Pinning decides the order only when exactly one of the two rows is pinned. When
				// both or neither are pinned, the sort handler or the default comparison decides.
				if (pinned1 != pinned2)
				{
					if (pinned1)
					{
						// The grid reverses custom results for descending sorts, so the sign
						// follows the direction to keep a pinned row on top either way. For
						// example, a pinned first row gives -1 when ascending and 1 when
						// descending; both land it above the unpinned row.
						e.Result = e.SortOrder == ColumnSortOrder.Ascending ? -1 : 1;
					}
					else
					{
						e.Result = e.SortOrder == ColumnSortOrder.Ascending ? 1 : -1;
					}
					e.Handled = true;
					return;
				}
				pinned = pinned1;
			}

			// If there is no sort handler, or it returns null, the event is left unhandled and the
			// grid's own comparison applies.
			int? order = gridSortHandler?.Invoke(e.RowObject1, e.RowObject2, e.Column.FieldName);
			if (order != null)
			{
				// Both rows are pinned here, or neither is. For a descending sort the handler's
				// result is negated, so the grid's descending reversal leaves pinned rows in the
				// handler's ascending order. Unpinned rows are still ordered by the sort
				// direction.
				e.Result = (pinned && e.SortOrder == ColumnSortOrder.Descending) ? -order.Value : order.Value;
				e.Handled = true;
				return;
			}
		}

		private void gridView_RowStyle(object sender, RowStyleEventArgs e)
		{
			var rowColor = GetRowColor(e.RowHandle);
			if (rowColor != null)
			{
				e.Appearance.BackColor = rowColor.Value;
			}
		}

		private void gridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
		{
			if (cellStyleHandler == null)
			{
				return;
			}

			CellStyleEventArgs pargs = new CellStyleEventArgs(e, gridView);
			cellStyleHandler(pargs);
		}

		private void gridView_CustomRowCellPaint(object sender, RowCellCustomDrawEventArgs e)
		{
			if (cellCustomPaintHandler == null)
			{
				return;
			}

			CellPaintEventArgs pargs = new CellPaintEventArgs(e, gridView);
			cellCustomPaintHandler(pargs);
		}

		private void gridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
		{
			if (cellWidgetHandler == null)
			{ return; }

			if (!gridView.IsDataRow(e.RowHandle))
			{ return; }

			var pargs = new CellWidgetEventArgs(e, this);
			helper.SetFocusedRowWidget(pargs.FieldName, e.RowHandle, pargs.Widget);
			cellWidgetHandler(pargs);
		}

		private void gridView_CustomDrawRowIndicator(object sender, RowIndicatorCustomDrawEventArgs e)
		{
			// Only data rows with a colour are custom-drawn; all other indicators keep the default
			// painting.
			if (!e.Info.IsRowIndicator || e.RowHandle < 0)
			{
				return;
			}

			Color? rowColor = GetRowColor(e.RowHandle);
			if (rowColor == null)
			{
				return;
			}

			e.Painter.DrawObject(e.Info);
			using (var gb = new SolidBrush(rowColor.Value))
			{
				// The fill is one pixel smaller than the bounds so the indicator's border still
				// shows.
				var r = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
				e.Graphics.FillRectangle(gb, r);
				Size imageSize = ImageCollection.GetImageListSize(e.Info.ImageCollection);
				Rectangle rect = e.Bounds;
				ImageCollection.DrawImageListImage(e.Cache, e.Info.ImageCollection, e.Info.ImageIndex,
					new Rectangle(rect.X + (rect.Width - imageSize.Width) / 2, rect.Y + (rect.Height - imageSize.Height) / 2, imageSize.Width, imageSize.Height));
			}
			e.Handled = true;
		}

		private Color? GetRowColor(int rowHandle)
		{
			// The row colour is cached for a single row handle. Anything that changes the row
			// behind a handle (sorting, item changes, recolouring) must set lastRowHandle to -1,
			// or a stale colour is painted.
			if (lastRowHandle == rowHandle)
			{
				return lastRowColor;
			}

			if (dataSource == null || dataSource.Items == null)
			{
				return null;
			}

			IRowColorSpecEx rcs = dataSource.RowColorSpec;
			if (rcs == null)
			{
				return null;
			}

			IList list = dataSource.Items as IList;
			if (list == null)
			{
				return null;
			}

			int index = gridView.GetDataSourceRowIndex(rowHandle);
			if (index < 0 || index >= list.Count)
			{
				return null;
			}

			// The handle is cached only once the lookup succeeds. Null results from the early
			// returns above are never cached.
			lastRowHandle = rowHandle;
			lastRowColor = rcs.GetRowColor(index, list[index]);
			return lastRowColor;
		}

		/// <summary>
		/// The background color for rows with an even index
		/// </summary>
		public Color EvenRowColor
		{
			get { return gridView.Appearance.EvenRow.BackColor; }
			set
			{
				gridView.Appearance.EvenRow.BackColor = value;
				gridView.OptionsView.EnableAppearanceEvenRow = true;
			}
		}

		/// <summary>
		/// The background color for rows with an odd index
		/// </summary>
		public Color OddRowColor
		{
			get { return gridView.Appearance.OddRow.BackColor; }
			set
			{
				gridView.Appearance.OddRow.BackColor = value;
				gridView.OptionsView.EnableAppearanceOddRow = true;
			}
		}

		private void toolTipCell_GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
		{
			if (e.Info != null || e.SelectedControl != grid || Fields == null)
			{
				return;
			}

		    var hitInfo = gridView.CalcHitInfo(e.ControlMousePosition);
		    if (!hitInfo.InRowCell)
		    {
		        return;
		    }

		    e.Info = lastToolTipInfo;
		    // The same cell asked again returns the cached tooltip without evaluating it again.
		    if (lastToolTipRowHandle == hitInfo.RowHandle && lastToolTipColumn == hitInfo.Column)
		    {
		        return;
            }

            lastToolTipColumn = hitInfo.Column;
            lastToolTipRowHandle = hitInfo.RowHandle;
            string toolTip = null;
            var field = Fields[hitInfo.Column.FieldName];
            OgnlExpression ognl;
            if (field?.ToolTipPropertyName != null && toolTips.TryGetValue(field.ToolTipPropertyName, out ognl))
            {
                object row = gridView.GetRow(hitInfo.RowHandle);
                if (row != null)
                {
                    object value = ognl.Get(row);
                    if (value != null)
                    {
                        toolTip = !string.IsNullOrEmpty(field.ToolTipFormat) 
                            ? string.Format(field.ToolTipFormat, value) : value.ToString();
                    }
                }
            }

            // Without a tooltip property value, the tooltip falls back to the cell value passed
            // through ToolTipFormat, or else to the displayed text.
            if (toolTip == null)
            {
                toolTip = field != null && !string.IsNullOrEmpty(field.ToolTipFormat) ? 
                    string.Format(field.ToolTipFormat, gridView.GetRowCellValue(hitInfo.RowHandle, hitInfo.Column)) :
                    gridView.GetRowCellDisplayText(hitInfo.RowHandle, hitInfo.Column);
            }
            lastToolTipInfo = new ToolTipControlInfo(new GridToolTipInfo(gridView,
                new CellToolTipInfo(hitInfo.RowHandle, hitInfo.Column, "Text")), toolTip);
		    e.Info = lastToolTipInfo;
        }

		/// <summary>
		/// Reorders the visible columns into their arbitrary, yet consistent, original order
		/// </summary>
		public void ReorderVisibleColumns()
		{
			for (var i = 0; i < gridView.Columns.Count; i++)
			{
				if (gridView.Columns[i].Visible)
				{
					gridView.Columns[i].VisibleIndex = i;
				}
			}
		}

		private void grid_MouseDown(object sender, MouseEventArgs e)
		{
			dragHitInfo = gridView.CalcHitInfo(e.Location);
		}

		private void grid_MouseMove(object sender, MouseEventArgs e)
		{
			if (dragHitInfo == null)
			{
				return;
			}

			GridHitInfo hitInfo = dragHitInfo;
			dragHitInfo = null;

			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			Rectangle dragRect = new Rectangle(
				new Point(
					hitInfo.HitPoint.X - SystemInformation.DragSize.Width / 2,
					hitInfo.HitPoint.Y - SystemInformation.DragSize.Height / 2),
				SystemInformation.DragSize);

			// A drag starts only once the mouse leaves the system drag rectangle centred on the
			// press point.
			if (!dragRect.Contains(new Point(e.X, e.Y)))
			{
				var dataItems = dataSource.Items as IList;
				if (dataItems == null)
				{
					return;
				}

				int index = gridView.GetDataSourceRowIndex(hitInfo.RowHandle);
				if (index < 0 || index >= dataItems.Count)
				{
					return;
				}

				object item = dataItems[index];
				// DoDragDrop blocks until the drop ends, so ItemDragged fires after the drop.
				grid.DoDragDrop(item, DragDropEffects.Copy);
				OnItemDragged(new ItemEventArgs(item, index));
			}
		}

		private void grid_Load(object sender, EventArgs e)
		{
			// The hand-cursor handler is added only once the grid has loaded, alongside the drag
			// handler wired in the designer.
			grid.MouseMove += grid_MouseMove2;
			SetIndicatorColumnWidth();
			gridFieldList.ContainerWidth = InnerGridWidth;
		}

		private void SetIndicatorColumnWidth()
		{
			var viewInfo = gridView.GetViewInfo() as GridViewInfo;
			if (viewInfo != null)
			{
				// The indicator is found among the column headers, and its width is 0 if the view
				// has none.
				var indicatorColumn = viewInfo.ColumnsInfo.OfType<GridColumnInfoArgs>()
					.FirstOrDefault(cc => cc.Type == GridColumnInfoType.Indicator);
				indicatorColumnWidth = indicatorColumn?.Bounds.Width ?? 0;
			}
			else
			{ indicatorColumnWidth = 0; }
		}

		private void grid_MouseMove2(object sender, MouseEventArgs e)
		{
			var hitInfo = gridView.CalcHitInfo(e.Location);
			if (hitInfo.Column == null)
			{
				if (grid.Cursor == Cursors.Hand)
				{
					grid.Cursor = Cursors.Default;
				}

				return;
			}

			var widget = Fields[hitInfo.Column.FieldName];
			if (widget == null)
			{
				if (grid.Cursor == Cursors.Hand)
				{
					grid.Cursor = Cursors.Default;
				}
				return;
			}
			FieldInfo.WidgetType wtype = GetWidget(widget, hitInfo.RowHandle);
			// ComboBox, Link and CheckBox cells show a hand cursor; all other cells reset to the
			// default cursor.
			if (wtype != FieldInfo.WidgetType.ComboBox)
			{
				if (wtype != FieldInfo.WidgetType.Link)
				{
					if (wtype != FieldInfo.WidgetType.Checkbox)
					{
						if (grid.Cursor == Cursors.Hand)
						{
							grid.Cursor = Cursors.Default;
						}
						return;
					}
				}
			}

			if (grid.Cursor == Cursors.Hand)
			{
				return;
			}

			grid.Cursor = Cursors.Hand;
		}

		private void DetachEvents(QuickSearchDataSourceEx ds)
		{
			if (ds == null)
			{
				return;
			}

			// The field list's events go with the data source, so they are detached along with it.
			DetachEvents(ds.Fields);
			ds.FieldsChanged -= dataSource_FieldsChanged;
			ds.DataSourceChanged -= dataSource_DataSourceChanged;
			ds.ItemsListChanged -= dataSource_ItemsListChanged;
			ds.ListItemPropertyChanged -= dataSource_ListItemPropertyChanged;
			ds.RowColorsChanged -= dataSource_RowColorsChanged;
		}

		private void AttachEvents(QuickSearchDataSourceEx ds)
		{
			if (ds == null)
			{
				return;
			}

			ds.FieldsChanged += dataSource_FieldsChanged;
			ds.DataSourceChanged += dataSource_DataSourceChanged;
			ds.ItemsListChanged += dataSource_ItemsListChanged;
			ds.ListItemPropertyChanged += dataSource_ListItemPropertyChanged;
			ds.RowColorsChanged += dataSource_RowColorsChanged;
			AttachEvents(ds.Fields);
		}

		private void DetachEvents(FieldList fields)
		{
			if (fields == null)
			{
				return;
			}

			fields.FieldWeightPropertyChanged -= fields_FieldWeightChanged;
			fields.FieldWeightWeightChanged -= fields_FieldWeightWeightChanged;
			fields.FieldWeightAbsoluteWidthChanged -= fields_FieldWeightAbsoluteWidthChanged;
			fields.FieldWeightMinimumDisplayCharactersChanged -= fields_FieldWeightMinimumDisplayCharactersChanged;
			fields.FieldRepresentativeSampleChanged -= fields_FieldRepresentativeSampleChanged;
			fields.FieldValueFormatChanged -= fields_FieldValueFormatChanged;
			fields.FieldVisibilityChanged -= fields_FieldVisibilityChanged;
			fields.FieldBusyStateChanged -= fields_FieldBusyStateChanged;
			fields.FieldsChanged -= fields_FieldsChanged;
		}

		private void AttachEvents(FieldList fields)
		{
			if (fields == null)
			{
				return;
			}

			fields.FieldWeightPropertyChanged += fields_FieldWeightChanged;
			fields.FieldWeightWeightChanged += fields_FieldWeightWeightChanged;
			fields.FieldWeightAbsoluteWidthChanged += fields_FieldWeightAbsoluteWidthChanged;
			fields.FieldWeightMinimumDisplayCharactersChanged += fields_FieldWeightMinimumDisplayCharactersChanged;
			fields.FieldRepresentativeSampleChanged += fields_FieldRepresentativeSampleChanged;
			fields.FieldValueFormatChanged += fields_FieldValueFormatChanged;
			fields.FieldVisibilityChanged += fields_FieldVisibilityChanged;
			fields.FieldBusyStateChanged += fields_FieldBusyStateChanged;
			fields.FieldsChanged += fields_FieldsChanged;
		}

		private void fields_FieldsChanged(FieldList sender, EventArgs e)
		{
			CreateColumns();
			CheckColumnSpinners();
			UpdateGridFields();
			grid.RefreshDataSource();
		}

		private GridColumn GetColumn(FieldInfo field)
		{
			return gridView.Columns.Cast<GridColumn>().FirstOrDefault(c => Equals(c.FieldName, field.PropertyName));
		}

		private void fields_FieldBusyStateChanged(FieldList sender, FieldInfo field)
		{
			CheckColumnSpinners();
		}

		private void fields_FieldVisibilityChanged(FieldList sender, FieldInfo field)
		{
			var column = GetColumn(field);
			gridFieldList.SetFieldVisibility(field.PropertyName, field.Visible);
			UpdateGridFieldWidths();
			// A field without a column, or one whose column already matches, still updates the
			// weighted widths above.
			if (column == null || column.Visible == field.Visible)
			{ return; }
			column.Visible = field.Visible;
			if (column.Visible)
			{
				UpdateVisibilityIndices();
			}
			CheckColumnSpinners();
		}

		private void UpdateVisibilityIndices()
		{
			using (PerformUpdate())
			{
				int newIndex = 0;
				foreach (var field in Fields)
				{
					if (!field.Visible)
					{ continue; }
					if (maskedFields != null && maskedFields.Contains(field.PropertyName))
					{ continue; }

					// Visible indexes are assigned in field order, skipping hidden and masked
					// fields. Every such field is expected to have a column.
					gridView.Columns[field.PropertyName].VisibleIndex = newIndex++;
				}
			}
		}

		private void fields_FieldWeightMinimumDisplayCharactersChanged(FieldList sender, FieldInfo field)
		{
			gridFieldList.SetFieldMinimumDisplayCharacters(field.PropertyName, field.Weight.MinimumDisplayCharacters);
			UpdateGridFieldWidths();
		}

		private void fields_FieldRepresentativeSampleChanged(FieldList sender, FieldInfo field)
		{
			if (field.RepresentativeSample != null && field.RepresentativeSample.Count > 0)
			{
				fieldsToUpdateMinimumWidth.Add(field);
				grid.Refresh(); //forces paint event to fire so we can calculate string widths using Graphics object
			}
			else
			{
				if (fieldsToUpdateMinimumWidth.Contains(field))
				{ fieldsToUpdateMinimumWidth.Remove(field); }
			}
		}

		private void fields_FieldWeightAbsoluteWidthChanged(FieldList sender, FieldInfo field)
		{
			gridFieldList.SetFieldAbsoluteWidth(field.PropertyName, field.Weight.AbsoluteWidthInPixels);
			UpdateGridFieldWidths();
		}

		private void fields_FieldWeightWeightChanged(FieldList sender, FieldInfo field)
		{
			gridFieldList.SetFieldWeight(field.PropertyName, field.Weight.Weight);
			UpdateGridFieldWidths();
		}

		private void fields_FieldWeightChanged(FieldList sender, FieldInfo field)
		{
			if (!handleFieldWeightChangedEvent)
			{ return; }
			gridFieldList.UpdateFieldWeight(field.PropertyName, field.Weight);
			UpdateGridFieldWidths();
		}

		private void fields_FieldValueFormatChanged(FieldList sender, FieldInfo field)
		{
			GridColumn column = GetColumn(field);
			if (column == null)
			{
				return;
			}
			if (string.IsNullOrEmpty(field.ValueFormat))
			{
				column.DisplayFormat.FormatType = FormatType.None;
			}
			else
			{
				column.DisplayFormat.FormatType = FormatType.Custom;
				column.DisplayFormat.FormatString = field.ValueFormat;
			}
		}

		private void dataSource_ListItemPropertyChanged(object sender, ListItemChangedEventArgs e)
		{
			// The scan starts at the top visible row and stops at the first hidden one, so only
			// on-screen rows are refreshed. Off-screen rows pick up the change when they are next
			// drawn.
			for (int rowHandle = gridView.TopRowIndex; rowHandle < gridView.RowCount; rowHandle++)
			{
				int handle = gridView.GetVisibleRowHandle(rowHandle);
				if (gridView.IsRowVisible(handle) == RowVisibleState.Hidden)
				{
					break;
				}

				// Rows are matched by reference, not Equals, so an equal but distinct item is not
				// refreshed. Only the first match is refreshed.
				if (ReferenceEquals(gridView.GetRow(handle), e.Item))
				{
					// The cached colour belongs to this row, which has just changed, so the cache
					// is cleared before the row is repainted.
					if (lastRowHandle == handle)
					{
						lastRowHandle = -1;
					}

					gridView.RefreshRow(handle);
					break;
				}
			}
		}

		private void dataSource_ItemsListChanged(object sender, ListChangedEventArgs e)
		{
			lastRowHandle = -1;
			previouslySelectedRowHandles.Clear();

			ForceRefreshDataSource();
			OnDataSourceChanged();
		}

		private void ForceRefreshDataSource()
		{
			// see DevExpress docs on the RefreshDataSource() weirdness. If the grid's datasource is an IList,
			// just use RefreshDataSource(), otherwise do the null-then-reset method
			object src = grid.DataSource;
			if (src == null)
			{
				grid.DataSource = null;
			}
			else if (src is IList)
			{
				// An IList source can be reloaded in place, and no rebinding is needed.
				grid.RefreshDataSource();
			}
			else
			{
				// Setting the same non-IList source again would not make the grid reload, so it is
				// cleared first and then set back.
				grid.DataSource = null; // yep, this is necessary
				grid.DataSource = src;
			}
		}

		private void RebuildColors()
		{
			lastRowHandle = -1;
			int vrStart, vrEnd;
			GridUtils.GetRowHandlesOnScreen(gridView, out vrStart, out vrEnd);
			for (int i = vrStart; i <= vrEnd; ++i)
			{
				gridView.RefreshRow(i);
			}
			grid.Refresh();
		}

		private void dataSource_DataSourceChanged(object sender, EventArgs e)
		{
			SetGridItems();
			OnDataSourceChanged();
		}

		private void SetGridItems()
		{
			// just changing the items doesn't necessarily change the ds for the grid, and when it doesn't
			// the selected item in the grid doesn't get updated unless we reload the grid
			if (!ReferenceEquals(grid.DataSource, dataSource.Items))
			{
				grid.DataSource = dataSource.Items;
			}
			else
			{
				ForceRefreshDataSource();
			}

			if (AutoFitColumnsOnFieldChange)
			{
				AutoFitColumns(null);
			}
			RebuildColors();
		}


		private void dataSource_RowColorsChanged(object sender, EventArgs e)
		{
			// The row-style handler is attached only while a colour spec exists. It is removed
			// first when the spec is cleared.
			if (dataSource.RowColorSpec == null)
			{
				gridView.RowStyle -= gridView_RowStyle;
			}
			else
			{
				gridView.RowStyle += gridView_RowStyle;
			}

			RebuildColors();
		}

		private void dataSource_FieldsChanged(object sender, FieldsChangedEventArgs e)
		{
			// The handlers move from the old field list to the new one before the columns are
			// rebuilt, so changes to the old list stop affecting the grid.
			DetachEvents(e.OldFields);
			AttachEvents(e.NewFields);
			CreateColumns();
			SetColumnVisibility();
			UpdateGridFields();
			grid.RefreshDataSource();
		}

		private void AttachEvents(IList<string> newMaskedFields)
		{
			// No list-change handlers are attached at design time, and none are detached either.
			if (GuiUtils.IsDesignMode(null))
			{
				return;
			}

			maskedFieldsDelegates.AddRange(EventUtils.AttachListChangedEvents(newMaskedFields, this, "maskedFields_ListChanged"));
		}

		private void DetachEvents(IList<string> oldMaskedFields)
		{
			if (GuiUtils.IsDesignMode(null))
			{
				return;
			}

			EventUtils.DetachListChangedEvents(oldMaskedFields, maskedFieldsDelegates);
			maskedFieldsDelegates.Clear();
		}

		[UsedImplicitly]
		private void maskedFields_ListChanged(object sender, ListChangedEventArgs e)
		{
			// An event from a masked-field list that has since been replaced is ignored.
			if (ReferenceEquals(maskedFields, sender))
			{
				CreateColumns();
			}
		}

		private void textBoxSearch_SearchTextChanged(object sender, EventArgs e)
		{
			ApplyQuickFilter();
		}

		private void ApplyQuickFilter()
		{
			var cursor = Cursor;
			// The wait cursor is shown while the find filter runs, then the previous cursor is
			// restored.
			Cursor = Cursors.WaitCursor;
			gridView.FindFilterText = textBoxSearch.SearchText;
			Cursor = cursor;
		}

		#region Raise Events

		/// <summary>
		/// Raises the "CellLinkClicked" event
		/// </summary>
		/// <param name="e">the event data</param>
		protected virtual void OnCellLinkClicked(CellLinkClickedEventArgs e)
		{
			EventHandler<CellLinkClickedEventArgs> handler = CellLinkClicked;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raises the "SelectionChanged" event
		/// </summary>
		protected virtual void OnSelectionChanged()
		{
			EventHandler handler = SelectionChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the "DelKeyPressed" event
		/// </summary>
		/// <param name="e">the event data</param>
		protected virtual void OnDelKeyPressed(EventArgs e)
		{
			EventHandler handler = DelKeyPressed;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raises the "DataSourceChanged" event
		/// </summary>
		protected virtual void OnDataSourceChanged()
		{
			EventHandler handler = DataSourceChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the "ItemDragged" event
		/// </summary>
		/// <param name="e">the event data</param>
		protected virtual void OnItemDragged(ItemEventArgs e)
		{
			EventHandler<ItemEventArgs> handler = ItemDragged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raises the RowDoubleClicked event
		/// </summary>
		/// <param name="e">the event data</param>
		protected virtual void OnRowDoubleClicked(ItemEventArgs e)
		{
			EventHandler<ItemEventArgs> handler = RowDoubleClicked;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raises the FilterChanged event
		/// </summary>
		/// <param name="e">the event data</param>
		protected virtual void OnFilterChanged(EventArgs e)
		{
			EventHandler<EventArgs> handler = FilterChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		#endregion

		class CellEventArgs : ICellEventArgs
		{
			protected readonly int rowHandle;
			private readonly string columnName;
			private readonly string displayText;
			private readonly object cellValue;
			protected readonly GridView gridView;

			public CellEventArgs(int rowHandle, string columnName, string displayText, object cellValue, GridView gridView)
			{
				this.rowHandle = rowHandle;
				this.columnName = columnName;
				this.displayText = displayText;
				this.cellValue = cellValue;
				this.gridView = gridView;
			}

			public object Item { get { return gridView.GetRow(rowHandle); } }

			public string FieldName { get { return columnName; } }

			public object FieldValue { get { return cellValue; } }

			public string DisplayText
			{
				get
				{
					// When no display text is given, it falls back to the cell value's ToString(),
					// or null.
					if (displayText != null)
						return displayText;
					else if (cellValue != null)
						return cellValue.ToString();
					else
						return null;
				}
			}

			public bool Selected { get { return gridView.IsRowSelected(rowHandle); } }
		}

		class CellStyleEventArgs : CellEventArgs, ICellStyleEventArgs
		{
			readonly RowCellStyleEventArgs args;

			public CellStyleEventArgs(RowCellStyleEventArgs args, GridView gridView)
				: base(args.RowHandle, args.Column.FieldName, null, args.CellValue, gridView)
			{
				this.args = args;
			}

			public Font Font { get { return args.Appearance.Font; } set { args.Appearance.Font = value; } }

			public Color ForeColor { get { return args.Appearance.ForeColor; } set { args.Appearance.ForeColor = value; } }

			public Color BackColor { get { return args.Appearance.BackColor; } set { args.Appearance.BackColor = value; } }
		}

		class CellPaintEventArgs : CellEventArgs, ICellPaintEventArgs
		{
			readonly RowCellCustomDrawEventArgs args;

			public CellPaintEventArgs(RowCellCustomDrawEventArgs args, GridView gridView)
				: base(args.RowHandle, args.Column.FieldName, null, args.CellValue, gridView)
			{
				this.args = args;
			}

			public Graphics Graphics { get { return args.Graphics; } }

			public Rectangle Bounds { get { return args.Bounds; } }
		}

		class CellWidgetEventArgs : CellEventArgs, ICellWidgetEventArgs
		{
			readonly CustomRowCellEditEventArgs args;
			readonly GridSupport helper;
			readonly QuickSearchGridEx parent;
			FieldInfo.WidgetSettings _widgetSettings;

			public CellWidgetEventArgs(CustomRowCellEditEventArgs args, QuickSearchGridEx parent)
				: base(args.RowHandle, args.Column.FieldName, null, args.CellValue, parent.gridView)
			{
				this.helper = parent.helper;
				this.args = args;
				this.parent = parent;
			}

			public IList<string> ValueList { set { GridUtils.SetValueList(args.RepositoryItem, value); } }

			public bool IsFocused { get { return gridView.FocusedRowHandle == rowHandle; } }

			public FieldInfo.WidgetType Widget
			{
				get { return helper.GetWidgetType(args.RepositoryItem); }
				set
				{
					RepositoryItem newRepo = helper.CreateWidget(value);
					if (newRepo != null)
					{
						// The repository item is replaced only when the widget's type actually
						// changes, so its settings are not reset for nothing.
						if (args.RepositoryItem == null || args.RepositoryItem.GetType() != newRepo.GetType())
						{
							args.RepositoryItem = newRepo;
							ApplyWidgetSettings();

							// The widget chosen for the focused row is cached so clicks and cursor
							// changes see it.
							if (IsFocused)
							{
								parent.helper.SetFocusedRowWidget(FieldName, rowHandle, value);
							}
						}
					}
				}
			}

			public FieldInfo.WidgetSettings WidgetSettings
			{
				get { return _widgetSettings; }
				set
				{
					_widgetSettings = value;
					ApplyWidgetSettings();
				}
			}

			private void ApplyWidgetSettings()
			{
				if (args.RepositoryItem != null && _widgetSettings != null)
				{
					helper.ApplyWidgetSettings(args.RepositoryItem, _widgetSettings);
				}
			}
		}

		/// <summary>
		/// An IDisposable specifically for this grid in use within a "using" block
		/// </summary>
		internal class UpdateTracker : IDisposable
		{
			internal readonly GridView GridView;

			internal UpdateTracker(GridView gridView)
			{
				GridView = gridView;
				// BeginUpdate here must be matched by Dispose, or the view stops redrawing.
				GridView.BeginUpdate();
			}

			public void Dispose()
			{
				GridView.EndUpdate();
			}
		}

		/// <summary>
		/// An IDisposable specifically for this grid in use within a "using" block.  The item selection is restored when
		/// the instance is disposed
		/// </summary>
		public class SelectionTracker : IDisposable
		{
			internal readonly QuickSearchGridEx grid;
			internal readonly IList selection;

			public SelectionTracker(QuickSearchGridEx quickSearchGridEx)
			{
				this.grid = quickSearchGridEx;
				// The selection is captured as items, not handles, so it can be restored after the
				// rows are reloaded or reordered. Items no longer present are dropped.
				selection = (IList)grid.GetSelectedItems<object>();
			}

			public void Dispose()
			{
				grid.SelectedItems = selection;
			}
		}

		private IDictionary<string, int> autoFitColumnsExecutor_Execute(IList<string> maskedFields)
		{
			// The pixels per character are known only after the first paint. Before that nothing
			// is measured, and the completion step simply clears the spinner flag.
			if (pixelsPerCharacter == null)
			{
				return null;
			}
			IList dataList = dataSource.Items as IList;
			if (maskedFields == null)
			{ maskedFields = this.maskedFields; }
			// If every field is masked there are no columns to fit.
			if (maskedFields != null && Fields.All(f => maskedFields.Contains(f.PropertyName)))
			{ return null; }

			// Stores the longest width of the contents of each column

			var maxColumnWidths = new SafeDictionary<string, int>(() => 0);

			var fields = GridUtils.GetNonMaskedFields(dataSource.Fields, dataSource.OgnlExpressions, maskedFields).ToList();

			foreach (var field in fields.Select(foi => foi.Field))
			{
				// Each column starts at its caption's estimated width. For example, an 8-character
				// caption at 7 pixels per character is 8 * 7 + 10 = 66.
				maxColumnWidths[field.PropertyName] = field.Caption.Length * pixelsPerCharacter.Value + CAPTION_PADDING;
			}

			if (dataList == null || dataList.Count == 0)
			{
				return maxColumnWidths;
			}

			foreach (var item in dataList)
			{
				foreach (var fieldInfo in fields)
				{
					object result = fieldInfo.Ognl.Get(item);
					// A null value counts as 1 pixel wide, so it never outgrows the caption width.
					var width = 1;
					if (result != null)
					{
						// When a value format is set, the formatted text is measured, because that
						// is what the cell shows. For example, a format of "N2" is applied as
						// "{0:N2}".
						width = string.IsNullOrEmpty(fieldInfo.Field.ValueFormat)
							? result.ToString().Length
							: string.Format("{0:" + fieldInfo.Field.ValueFormat + "}", result).Length;
						width *= pixelsPerCharacter.Value;
					}
					if (width > maxColumnWidths[fieldInfo.Field.PropertyName])
					{
						maxColumnWidths[fieldInfo.Field.PropertyName] = width;
					}
				}
			}

			return maxColumnWidths;
		}

		private void autoFitColumnsExecutor_Complete(IList<string> maskedFields,
			IDictionary<string, int> fieldWidths)
		{
			if (fieldWidths == null)
			{
				showSpinnerOnAutoSize = false;
				return;
			}

			int totalWidth = 0;
			var newColumnWeights = new Dictionary<string, int>();

			using (PerformUpdate())
			{
				foreach (var kvp in fieldWidths)
				{
					// Each measured width gets 10 pixels of padding and becomes that column's new
					// weight.
					var width = kvp.Value + AUTO_SIZE_WIDTH_PADDING;
					gridView.Columns[kvp.Key].Width = width;
					newColumnWeights.Add(kvp.Key, width);
					totalWidth += width;
				}

				// Any space left over goes to the rightmost visible column, so the columns fill
				// the grid. For example, with an inner width of 561 and columns totalling 500, the
				// last column gains 61 pixels.
				if (totalWidth < InnerGridWidth)
				{
					var lastVisibleIndex = gridView.Columns.Max(c => c.VisibleIndex);
					GridColumn lastColumn =
						gridView.Columns.FirstOrDefault(c => c.VisibleIndex == lastVisibleIndex);
					if (lastColumn != null)
					{
						int newWidth = lastColumn.Width + (InnerGridWidth - totalWidth);
						lastColumn.Width = newWidth;
						newColumnWeights[lastColumn.FieldName] = newWidth;
						totalWidth = InnerGridWidth;
					}
				}
			}

			if (GetFieldWeights().Count > 0)
			{
				gridFieldList.SetFieldWeights(newColumnWeights);
				// Columns wider than the grid are kept as fitted, so resizing stops redistributing
				// widths until the grid is wide enough again.
				if (totalWidth > InnerGridWidth)
				{
					adjustColumnWidthOnResize = false;
				}
			}
			showSpinnerOnAutoSize = false;
		}

		private void UpdateGridFieldWidths()
		{
			// Widths cannot be calculated before the first paint has measured pixels per
			// character.
			if (pixelsPerCharacter == null)
			{ return; }
			var fieldWeights = GetFieldWeights();
			if (fieldWeights.Count == 0)
			{ return; }

			gridFieldList.ContainerWidth = InnerGridWidth;
			using (PerformUpdate())
			{
				foreach (var field in gridFieldList.FieldInfosToDisplay)
				{
					if (gridView.Columns[field.FieldName] == null)
					{ return; }
					// A width the user dragged by hand is kept as it is. Otherwise the weighted
					// width is raised to at least the minimum width calculated from the field's
					// sample.
					gridView.Columns[field.FieldName].Width = field.WidthManuallyModified ? field.Weight :
						Math.Max(field.MinimumWidth, field.Weight);
				}
			}
		}

		private void GridOnPaint(object sender, PaintEventArgs e)
		{
			// Painting does width work only once to measure characters, and again whenever fields
			// are waiting for their minimum widths. Both need the paint Graphics.
			if (pixelsPerCharacter != null && fieldsToUpdateMinimumWidth.Count == 0)
			{
				return;
			}

			if (pixelsPerCharacter == null)
			{
				pixelsPerCharacter = GridUtils.CalculatePixelsPerCharacter(e.Graphics, grid.Font);
				gridFieldList.PixelsPerCharacter = pixelsPerCharacter;
			}

			if (fieldsToUpdateMinimumWidth.Count > 0)
			{
				// Minimum widths need weights to act on, so fields without weights get default
				// ones and are registered first.
				if (GetFieldWeights().Count == 0)
				{
					UpdateNullFieldWeights();
					gridFieldList.UpdateFields(Fields, maskedFields);
				}
				foreach (var field in fieldsToUpdateMinimumWidth)
				{
					// Each sample is measured in its own column's cell font. This assumes every
					// queued field has a column.
					var font = gridView.Columns[field.PropertyName].AppearanceCell.Font;
					gridFieldList.SetFieldMinimumWidth(field.PropertyName,
						GridUtils.CalculateMinimumWidthFromRepresentativeSample(field.RepresentativeSample, e.Graphics, font));
				}
				fieldsToUpdateMinimumWidth.Clear();
			}
			UpdateGridFieldWidths();
		}

		private void gridView_ColumnWidthChanged(object sender, ColumnEventArgs e)
		{
			if (GetFieldWeights().Count == 0)
			{ return; }
			gridFieldList.FieldWidthManuallyModified(e.Column.FieldName, e.Column.Width);
			// After a manual resize, any gap to the right of the columns goes to the next column
			// to the right of the resized one (or to the resized column itself if none is found).
			// Overflow instead stops resize adjustment.
			int delta = InnerGridWidth - GetColumnsWidth();
			if (delta > 0)
			{
				var col = gridView.Columns.FirstOrDefault(c => c.VisibleIndex > e.Column.VisibleIndex) ?? e.Column;
				int width = col.Width + delta;
				col.Width = width;
				gridFieldList.SetFieldWeight(col.FieldName, width);
			}
			else
			{
				adjustColumnWidthOnResize = false;
			}
		}

		private void grid_Resize(object sender, EventArgs e)
		{
			if (GetFieldWeights().Count == 0)
			{ return; }
			// While the columns overflow the grid, resizes leave widths alone. Adjustment resumes
			// once the grid is at least as wide as the columns.
			if (!adjustColumnWidthOnResize)
			{
				// GetColumnsWidth counts visible columns only.
				if (InnerGridWidth >= GetColumnsWidth())
				{
					adjustColumnWidthOnResize = true;
				}
				return;
			}
			gridFieldList.ContainerWidth = InnerGridWidth;
			UpdateGridFieldWidths();
		}

		private int GetColumnsWidth()
		{
			int result = 0;
			foreach (GridColumn column in gridView.Columns)
			{
				if (column.Visible)
				{
					result += column.Width;
				}
			}

			return result;
		}

		private void gridView_EndSorting(object sender, EventArgs e)
		{
			// Sorting moves items to different row handles, so the tooltip and row colour caches,
			// which are both keyed by handle, are invalidated.
			lastToolTipRowHandle = -1;
			lastRowHandle = -1;
		}

		private void gridView_DoubleClick(object sender, EventArgs e)
		{
			var pt = gridView.GridControl.PointToClient(Control.MousePosition);
			GridHitInfo info = gridView.CalcHitInfo(pt);
			// Double-clicks outside data rows, such as on headers or group rows, are ignored.
			if (info.InRow || info.InRowCell)
			{
				int index = gridView.GetDataSourceRowIndex(info.RowHandle);
				if (index < 0)
				{
					return;
				}

				OnRowDoubleClicked(new ItemEventArgs(GridUtils.GetItemAt(dataSource.Items, index), index));
			}
		}

		private void gridView_FilterChanged(object sender, EventArgs e)
		{
			OnFilterChanged(e);
		}
	}
}
