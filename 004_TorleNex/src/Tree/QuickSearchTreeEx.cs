using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections;
using Qualara.Collections.Generic;
using Qualara.Threading;
using TorleNex.Common;
using TorleNex.DevEx;
using TorleNex.Grid;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Data;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Annotations;

namespace TorleNex.Tree;

/// <summary>
/// A special tree control that displays and manages its own list of items. The user may search and filter
/// the list with the search box at the top.
/// </summary>
/// <seealso cref="DevExpress.XtraEditors.XtraUserControl" />
/// <seealso cref="TorleNex.Grid.IQuickSearchControl" />
[Description("Displays a searchable tree.")]
public class QuickSearchTreeEx : XtraUserControl, TorleNex.Grid.IQuickSearchControl
{
   /// <summary>
   /// Pairs BeginUpdate with EndUpdate, so repainting resumes when the object is disposed.
   /// </summary>
   private class UpdateTracker : IDisposable
   {
      private readonly TreeList Tree;
      internal UpdateTracker(TreeList tree)
      {
         this.Tree = tree;
         this.Tree.BeginUpdate();
      }
      public void Dispose()
      {
         this.Tree.EndUpdate();
      }
   }

   /// <summary>
   /// The field name for which to use the associated value for the tooltip.
   /// </summary>
   private string toolTipFieldName;
   private Qualara.OGNL.OgnlExpression toolTipOgnl;

   private TorleNex.Grid.QuickSearchDataSourceEx dataSource;
   private IList<Delegate> maskedFieldsDelegates;
   private IList<string> maskedFields;
   private HashSet<object> _disabledCheckboxNodeKeys;
   private readonly IList<Delegate> maskedNodesDelegates;
   private IList maskedNodes;
   private TorleNex.DevEx.CellStyleHandler cellStyleHandler;
   private TorleNex.DevEx.CellWidgetHandler cellWidgetHandler;
   private EventHandler<CustomCellImagePaintEventArgs> customCellImagePaint;
   private object _nodeImageList;
   private TorleNex.DevEx.GridSortHandler customSortHandler;
   private TorleNex.DevEx.RowPinHandler rowPinHandler;
   private int? pixelsPerCharacter;
   private readonly SingleTaskExecutor<IList<string>, IDictionary<string, int>> autoFitColumnsExecutor;
   private bool showSpinnerOnAutoSize;
   private readonly GridSupport helper;
   private bool handleTreeSelection;
   private const int AUTO_SIZE_WIDTH_PADDING = 5;

   private static readonly Brush DISABLED_CHECKBOX_BRUSH = new SolidBrush(Color.FromArgb(128, Color.Gray));

   /// <summary>
   /// Maps value types to unbound column types for CreateUnboundColumn. Nullable and non-nullable
   /// forms map alike.
   /// </summary>
   private static readonly IDictionary<Type, UnboundColumnType> COLUMN_TYPES = new Dictionary<Type, UnboundColumnType>
   {
      { typeof(object), UnboundColumnType.Bound },
      { typeof(bool), UnboundColumnType.Boolean },
      { typeof(bool?), UnboundColumnType.Boolean },
      { typeof(int), UnboundColumnType.Integer },
      { typeof(int?), UnboundColumnType.Integer },
      { typeof(long), UnboundColumnType.Decimal },
      { typeof(long?), UnboundColumnType.Decimal },
      { typeof(Qualara.Db.NumId), UnboundColumnType.Decimal },
      { typeof(Qualara.Db.NumId?), UnboundColumnType.Decimal },
      { typeof(float), UnboundColumnType.Decimal },
      { typeof(float?), UnboundColumnType.Decimal },
      { typeof(double), UnboundColumnType.Decimal },
      { typeof(double?), UnboundColumnType.Decimal },
      { typeof(string), UnboundColumnType.String },
      { typeof(DateTime), UnboundColumnType.DateTime },
      { typeof(DateTime?), UnboundColumnType.DateTime },
   };

   /// <summary>
   /// The delay after a key press and before triggering the QuickFilterChanged event
   /// </summary>
   /// <value>The delay after a key press and before triggering the QuickFilterChanged event</value>
   [Description("The delay after a key press and before triggering the QuickFilterChanged event")]
   [DefaultValue(500)]
   public int ReFilterDelay { get { return textBoxSearch.ReFilterDelay; } set { textBoxSearch.ReFilterDelay = value; } }

   /// <summary>
   /// Whether the "..." button is visible.
   /// </summary>
   /// <value>
   ///   <c>true</c> if "..." button is visible; otherwise, <c>false</c>.
   /// </value>
   [Description("Shows or hids the \"...\" button"), DefaultValue(false)]
   public bool ColumnsButtonVisible { get { return textBoxSearch.ShowEllipsisButton; } set { textBoxSearch.ShowEllipsisButton = value; } }

   /// <summary>
   /// The name of the field used to identify nodes. Used to get/set the ExpandedNodes and SelectedNodes collections.
   /// </summary>
   /// <value>
   /// The name of the identification field.
   /// </value>
   [Description("The name of the property that identifies each node."), DefaultValue("Id")]
   public string KeyFieldName { get { return treeList.KeyFieldName; } set { treeList.KeyFieldName = value; } }

   [Description("Checkboxes of children and parents will be checked recursively when a user changes the check state of a node.")]
   [DefaultValue(true)]
   public bool AllowRecursiveNodeChecking { get { return treeList.OptionsBehavior.AllowRecursiveNodeChecking; } set { treeList.OptionsBehavior.AllowRecursiveNodeChecking = value; } }

   /// <summary>
   /// The name of the field that defines the ParentKey hierarchical relationship between elements in the tree.
   /// </summary>
   /// <value>
   /// The ParentId field name.
   /// </value>
   [Description("The name of the property that identifies each node's parent."), DefaultValue("ParentId")]
   public string ParentFieldName { get { return treeList.ParentFieldName; } set { treeList.ParentFieldName = value; } }

   /// <summary>
   /// Gets or sets the value indicating whether to enable selected node clicked events
   /// </summary>
   /// <value>
   /// A value indicating whether selected node clicked events are enabled.
   /// </value>
   /// <remarks>
   /// If <b>true</b>, make sure that <b>ShowSelectionIndicator</b> is set to <b>false</b>, otherwise it will mask clicking on a currently selected node.
   /// </remarks>
   [Description("If set, selection changed event fires when a selected node is clicked."), DefaultValue("false")]
   public bool EnableSelectedNodeClickedEvents { get; set; }

   /// <summary>
   /// Boolean property that determines whether the search text box is shown or not.
   /// </summary>
   /// <value>
   /// <c>true</c> if search box is enabled; otherwise, <c>false</c>.
   /// </value>
   [Description("If false, the search box will not be shown."), DefaultValue(true)]
   public bool SearchEnabled
   {
      get { return textBoxSearch.Visible; }
      set
      {
         // Each column's filter option follows the search box visibility.
         if (textBoxSearch.Visible != value)
         {
            textBoxSearch.Visible = value;
            foreach (TreeListColumn column in treeList.Columns)
            {
               column.OptionsFilter.AllowFilter = value;
            }
         }
      }
   }

   /// <summary>
   /// Gets or sets the text in the control's search box. Calling this may cause the QuickFilter event to fire.
   /// </summary>
   /// <value>
   /// The search text.
   /// </value>
   [Description("Passthrough for the text in the search box."), DefaultValue(true)]
   public string SearchText { get { return textBoxSearch.SearchText; } set { textBoxSearch.SearchText = value; } }

   /// <summary>
   /// Gets or sets the name of the tooltip field.
   /// </summary>
   /// <value>
   /// The name of the tooltip field.
   /// </value>
   /// <remarks>
   /// Setting this will enable the tooltip, if the field name is not null or empty.
   /// </remarks>
   [Description("If not null or empty, specifies the field whose value will be used as the tooltip for a tree node."), DefaultValue(null)]
   public string ToolTipFieldName
   {
      get { return toolTipFieldName; }
      set
      {
         if (toolTipFieldName != value)
         {
            toolTipFieldName = value;
            // Drops the cached expression so the next tooltip resolves the new field.
            this.toolTipOgnl = null;
            if (string.IsNullOrEmpty(toolTipFieldName))
            {
               treeList.OptionsBehavior.ShowToolTips = false;
            }
            else
            {
               treeList.OptionsBehavior.ShowToolTips = true;
            }
         }
      }
   }

   /// <summary>
   /// Occurs when the datasource or its contents are changed.
   /// </summary>
   [Description("Fires when the datasource or its contents are changed.")]
   public event EventHandler DataSourceChanged;

   /// <summary>
   /// Gets or sets the data source contining the items in the grid.
   /// </summary>
   /// <value>
   /// The data source.
   /// </value>
   /// <remarks>
   /// See the documentation of the QuickSearchDataSource class for an explanation of how to specify display fields and list entries.
   /// </remarks>
   [Description("The data source containing the items in the grid"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public Grid.QuickSearchDataSourceEx DataSource
   {
      get { return dataSource; }
      // Order matters. Old handlers are detached, the tree is emptied, columns are rebuilt for the
      // new source, and only then are its items bound, followed by field sizes and events.
      // Assigning the same instance again does nothing and raises no event.
      set
      {
         if (ReferenceEquals(dataSource, value))
            return;
         this.DetachEvents(dataSource);
         dataSource = value;
         // The tree is given an empty list before the columns change, so no rows of the previous
         // items are drawn against the new columns. A null data source leaves the tree on this
         // empty list.
         this.treeList.DataSource = new List<object>();
         this.CreateColumns();
         if (dataSource != null)
         {
            this.treeList.DataSource = dataSource.Items;
         }
         this.UpdateGridFields();
         this.AttachEvents(dataSource);
         this.OnDataSourceChanged();
      }
   }

   /// <summary>
   /// Gets or sets the non-display field list.
   /// </summary>
   /// <value>
   /// The non-display field list.
   /// </value>
   /// <remarks>
   /// Fields on this list will never be selected or shown in the grid, even if they are marked as "visible", 
   /// mandatory, or any other attribute.
   /// </remarks>
   [Description("Fields on this list will never be shown in the tree, even if they are marked as \"visible\"")]
   public IList<string> MaskedFieldNames
   {
      get { return maskedFields; }
      set
      {
         if (ReferenceEquals(maskedFields, value))
            return;
         this.DetachEvents(maskedFields);
         maskedFields = value;
         gridFieldList.UpdateMaskedFields(maskedFields);
         this.AttachEvents(maskedFields);
         this.CreateColumns();
      }
   }

   /// <summary>
   /// Sets the checkbox state of specific node keys to be disabled (Checkbox non-interactive)
   /// </summary>
   /// <remarks>
   /// Will remove old ones if reassigned
   /// </remarks>
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public IEnumerable DisabledCheckboxNodeKeys
   {
      get { return _disabledCheckboxNodeKeys; }

      // Every assignment replaces the whole set, and null clears it. The draw handler is detached
      // first and reattached only for a non-empty set, so it is never subscribed twice.
      set
      {
         this._disabledCheckboxNodeKeys = new HashSet<object>();
         this.treeList.CustomDrawNodeCheckBox -= this.treeList_CustomDrawNodeCheckBox;

         if (value is not null)
         {
            this._disabledCheckboxNodeKeys.AddRange(value);
         }

         // The drawing handler is attached only when at least one key is disabled.
         if (this._disabledCheckboxNodeKeys.Count > 0)
         {
            this.treeList.CustomDrawNodeCheckBox += this.treeList_CustomDrawNodeCheckBox;
         }
      }
   }

   /// <summary>
   /// Sets which nodes are masked out from being displayed in the tree.
   /// </summary>
   /// <value>The masked nodes keys.</value>
   [Description("Nodes whose keys are on this list will never be shown in the tree")]
   public IList MaskedNodeKeys
   {
      get { return maskedNodes; }
      // Node filtering is enabled only while at least one key is masked. RefreshDataSource runs
      // FilterNode again for every node.
      set
      {
         if (ReferenceEquals(maskedNodes, value))
            return;
         this.DetachEvents(maskedNodes);
         maskedNodes = value;
         this.AttachEvents(maskedNodes);
         Utils.EnableFiltering(treeList, maskedNodes != null && this.MaskedNodeKeys.Count > 0);
         treeList.RefreshDataSource();
      }
   }

   /// <summary>
   /// Gets or sets whether or not to show the checkboxes that appear next to each item in the tree.
   /// </summary>
   /// <value>
   /// <c>true</c> if items are selectable with checkboxes; otherwise, <c>false</c>.
   /// </value>
   [Description("Toggles the checkboxes on tree nodes."), DefaultValue(true)]
   public bool ShowCheckboxes
   {
      get { return treeList.OptionsView.ShowCheckBoxes; }
      set { treeList.OptionsView.ShowCheckBoxes = value; }
   }

   /// <summary>
   /// Syntactic sugar for setting and getting the data source's Items property
   /// </summary>
   /// <value>
   /// The items.
   /// </value>
   [Description("Syntactic sugar for DataSource.Items"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public Object Items
   {
      get { return dataSource == null ? null : dataSource.Items; }
      set
      {
         if (dataSource != null)
            dataSource.Items = value;
      }
   }

   /// <summary>
   /// Syntactic sugar for setting and getting the data source's Fields property
   /// </summary>
   /// <value>
   /// The fields list.
   /// </value>
   [Description("Syntactic sugar for DataSource.Fields"), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public Qualara.GUI.QuickSearchGrid.FieldList Fields
   {
      get { return dataSource == null ? null : dataSource.Fields; }
      set
      {
         if (dataSource == null)
            return;
         dataSource.Fields = value;
      }
   }

   /// <summary>
   /// Gets or sets a value indicating whether [spinner visible].
   /// </summary>
   /// <value>
   ///   <c>true</c> if [spinner visible]; otherwise, <c>false</c>.
   /// </value>
   [Description("Shows or hides the main spinner."), DefaultValue(false)]
   public bool SpinnerVisible { get { return mainSpinner.Visible; } set { mainSpinner.Visible = value; } }

   /// <summary>
   /// Returns the name of the column the tree is sorted on, if any. If the tree is sorted on multiple columns,
   /// returns the first one only.
   /// </summary>
   /// <value>
   /// The name of the sorted field.
   /// </value>
   /// <remarks>Use <b>SortBy</b> overloads to sort programmatically.</remarks>
   [Description("The name of the column the tree is sorted by, if any. Use the SortBy methodto sort the tree programmatically.")]
   public string SortedColumnName
   {
      get
      {
         // Returns null when the tree is unsorted.
         if (treeList.SortedColumnCount < 1)
            return null;
         return treeList.GetSortColumn(0)?.FieldName;
      }
   }

   /// <summary>
   /// Turns multiple row selection on or off. Note that clicking a node causes it to be selected whether multiple
   /// selection is allowed or not, so if multiple selection is off, another node will need to be selected in order
   /// to deselect a node.
   /// </summary>
   [Description("Turns multiple row selection on or off.")]
   [DefaultValue(false)]
   public bool MultiSelect
   {
      get { return treeList.OptionsSelection.MultiSelect; }
      set { treeList.OptionsSelection.MultiSelect = value; }
   }

   /// <summary>
   /// When MultiSelect is true, set to <C>true</C> to make selecting nodes work like the original tree view;
   /// selecting will be by clicking instead of ctrl-clicking. If MultiSelect is false, this has no effect.
   /// </summary>
   [Description("If true, clicking a node will select that node. By default, a Ctrl+Click is required.Has no effect if MultiSelect is false.")]
   [DefaultValue(false)]
   public bool SelectOnClick { get; set; }

   /// <summary>
   /// Gets or sets a value indicating whether the expanded/collapsed and selected/deselected states of
   /// tree nodes should be preserved if at all possible after the Items property is set. If false,
   /// all nodes are collapsed and deselected.
   /// </summary>
   /// <value>
   ///   <c>true</c> if [preserve node state]; otherwise, <c>false</c>.
   /// </value>
   [Description("If true, the expanded/collapsed and selected/deselected states of tree nodes will be preserved if at all possible, even after the Items property is set. ")]
   [DefaultValue(false)]
   public bool PreserveNodeState { get; set; }

   /// <summary>
   /// Gets or sets whether or not to show the borders around the individual rows.
   /// </summary>
   /// <value>
   /// <c>true</c> if border around rows is visible; otherwise, <c>false</c>.
   /// </value>
   [Description("Turns the border around each row on or off.")]
   [DefaultValue(true)]
   public bool ShowRowLines
   {
      get { return treeList.OptionsView.ShowHorzLines; }
      set { treeList.OptionsView.ShowHorzLines = treeList.OptionsView.ShowVertLines = value; }
   }

   /// <summary>
   /// Gets or sets a value indicating whether to show the grid column headers.
   /// </summary>
   /// <value>
   /// <c>true</c> if column headers are visible; otherwise, <c>false</c>.
   /// </value>
   [Description("If false, hides the column headers."), DefaultValue(true)]
   public bool ShowColumnHeaders { get { return treeList.OptionsView.ShowColumns; } set { treeList.OptionsView.ShowColumns = value; } }

   [Description("If true, displays [+][-] signs and connecting node lines, as the Windows control does."), DefaultValue(false)]
   public bool WindowsStyle
   {
      get { return treeList.LookAndFeel.UseWindowsXPTheme; }
      set { treeList.LookAndFeel.UseWindowsXPTheme = value; }
   }

   /// <summary>
   /// Gets or sets the prompt.
   /// </summary>
   /// <value>
   /// The prompt.
   /// </value>
   [Description("The gray text that's shown in an empty search box"), DefaultValue("Search...")]
   public string SearchPrompt { get { return textBoxSearch.SearchPrompt; } set { textBoxSearch.SearchPrompt = value; } }

   /// <summary>
   /// Returns the records of all descendants, depth-first, each child followed by its own
   /// descendants. An unknown key or a leaf gives an empty list.
   /// </summary>
   public System.Collections.Generic.IList<Object> GetChildNodes(object nodeKey)
   {
      List<Object> list = new List<Object>();
      TreeListNode n = this.treeList.FindNodeByKeyID(nodeKey);
      if (n == null)
         return list;
      if (!n.HasChildren)
         return list;
      foreach (TreeListNode nodeChild in n.Nodes)
      {
         list.Add(this.treeList.GetDataRecordByNode(nodeChild));
         list.AddRange(this.GetChildNodes(nodeChild.GetValue(this.treeList.KeyFieldName)));
      }
      return list;
   }

   /// <summary>
   /// Only cells whose editor is a ComboBoxEdit can be edited. Every other column, including one
   /// without an editor, cancels editing. The constructor sets Editable true after the designer
   /// sets it false, so this handler is the only gate.
   /// </summary>
   private void treeList_ShowingEditor(object sender, CancelEventArgs e)
   {
      TreeListColumn focusedColumn = treeList.FocusedColumn;

      if (focusedColumn.ColumnEdit == null)
      {
         e.Cancel = true;
         return;
      }

      if (focusedColumn.ColumnEdit.EditorTypeName == "ComboBoxEdit")
      {
         e.Cancel = false;
         return;
      }

      e.Cancel = true;
   }

   /// <summary>
   /// Automatically sizes the grid columns so that the largest item each contains can be displayed without truncation.
   /// </summary>
   /// <param name="maskedFields">The masked fields.</param>
   /// <param name="showSpinner">if set to <c>true</c> [show spinner].</param>
   /// <remarks>If maskedFields is non-null and non-empty, columns whose names are contained in it will be ignored.</remarks>
   public void AutoFitColumns(IList<string> maskedFields = null, bool showSpinner = false)
   {
      // Only the advanced path uses maskedFields and showSpinner; its widths are applied in
      // autoFitColumnsExecutor_Complete. The simple path stores the best-fit widths as field
      // weights keyed by field name.
      if (UseAdvancedColumnAutoFit)
      {
         this.showSpinnerOnAutoSize = showSpinner;
         this.autoFitColumnsExecutor.Execute(maskedFields, false);
      }
      else
      {
         var fieldWeights = new Dictionary<string, int>();
         this.treeList.BestFitColumns();
         foreach (TreeListColumn treeListColumn in this.treeList.Columns)
         {
            fieldWeights[treeListColumn.FieldName] = treeListColumn.Width;
         }

         gridFieldList.SetFieldWeights(fieldWeights);
      }
   }

   /// <summary>
   /// Gets the selected records.
   /// </summary>
   /// <returns>A list of items.</returns>
   [CanBeNull]
   public IList<T> GetSelectedItems<T>()
   {
      // Multi-select reads the selection, single-select the focused node. Records that are not T
      // are skipped, and nothing selected gives an empty list.
      if (treeList.OptionsSelection.MultiSelect)
      {
         return treeList.Selection.OfType<TreeListNode>()
            .Select(n => treeList.GetDataRecordByNode(n))
            .OfType<T>()
            .ToList();
      }

      var result = new List<T>();
      TreeListNode focusedNode = treeList.FocusedNode;
      if (focusedNode != null)
      {
         var node = treeList.GetDataRecordByNode(focusedNode);
         if (node is T)
            result.Add((T)node);
      }

      return result;
   }

   /// <summary>
   /// A convenience method for getting the first selected item.
   /// </summary>
   [CanBeNull]
   public T GetFirstSelectedItem<T>()
   {
      if (treeList.OptionsSelection.MultiSelect)
      {
         return treeList.Selection.OfType<TreeListNode>()
            .Select(n => treeList.GetDataRecordByNode(n))
            .OfType<T>()
            .FirstOrDefault();
      }

      TreeListNode focusedNode = treeList.FocusedNode;
      if (focusedNode != null)
      {
         object node = treeList.GetDataRecordByNode(focusedNode);
         if (node is T)
            return (T)node;
      }

      return default(T);
   }

   /// <summary>
   /// Gets the checked record or records, if any.
   /// </summary>
   /// <returns>The list of checked records</returns>
   public IList<T> GetCheckedItems<T>()
   {
      List<T> items = new List<T>();
      treeList.NodesIterator.DoOperation(node =>
      {
         object item = treeList.GetDataRecordByNode(node);
         if (item is T && node.CheckState == CheckState.Checked)
            items.Add((T)item);
      });
      return items;
   }

   /// <summary>
   /// Also returns parents whose children are only partly checked.
   /// </summary>
   public IList<T> GetCheckedAndIndeterminateItems<T>()
   {
      List<T> items = new List<T>();
      treeList.NodesIterator.DoOperation(node =>
      {
         object item = treeList.GetDataRecordByNode(node);
         if (item is T && node.CheckState != CheckState.Unchecked)
            items.Add((T)item);
      });
      return items;
   }

   /// <summary>
   /// Gets the check state of each node's item.
   /// </summary>
   public IList<ItemState<T>> GetNodeCheckStates<T>()
   {
      List<ItemState<T>> items = new List<ItemState<T>>();
      treeList.NodesIterator.DoOperation(node =>
      {
         object item = treeList.GetDataRecordByNode(node);
         if (item is T)
            items.Add(new ItemState<T>((T)item, node.CheckState));
      });
      return items;
   }

   /// <summary>
   /// Sets the tree selections to nodes containing specific keys. If null, clears the selection.
   /// </summary>
   /// <param name="keys">The keys.</param>
   /// <remarks>Keys that are not found are ignored.</remarks>
   public void SelectKeys(System.Collections.IEnumerable keys)
   {
      // A null argument clears the selection; keys not found are ignored.
      if (keys == null)
      {
         ClearSelection();
         return;
      }
      this.SelectNodes(keys.OfType<object>()
            .Select(key => treeList.FindNodeByKeyID(key)).
            Where(node => node != null));
   }

   /// <summary>
   /// Sets the node check states.
   /// </summary>
   /// <param name="items">The items.</param>
   public void SetNodesCheckedByKey<T>(IEnumerable<ItemState<T>> items)
   {
      // Programmatic check changes are made inside one update block with selection handling muted.
      // Keys not found are ignored.
      using (PerformUpdate())
      {
         this.handleTreeSelection = false;
         treeList.UncheckAll();
         foreach (ItemState<T> itemState in items)
         {
            var node = treeList.FindNodeByKeyID(itemState.Item);
            if (node != null)
            {
               // The third argument applies the current AllowRecursiveNodeChecking setting, so
               // checking a parent may also check its children.
               treeList.SetNodeCheckState(node, itemState.CheckState, AllowRecursiveNodeChecking);
            }
         }
         this.handleTreeSelection = true;
      }
   }

   /// <summary>
   /// provides the same functionality as the other overloads
   /// Used for iterating over a ParamList using SelectKeys(griddatasource.CurrentRow as params object[])
   /// </summary>
   /// <param name="keys">An array of keys</param>
   public void SelectKeys(params object[] keys)
      => this.SelectKeys((IEnumerable)keys);

   /// <summary>
   /// Selects tree nodes by a field maintained in its datasource, and any of whose
   /// values are on the provided list of allowed values. In other words, if the value of the
   /// field named by <em>fieldName</em> for any node is in <em>values</em>', it shall be selected.
   /// If <em>values</em> is null, clears all selections.
   /// </summary>
   /// <param name="fieldName">The name of the field. The field need not be visible in the tree; however, the field must
   /// be defined as one of the datasource's allowed fields.</param>
   /// <param name="values">An enumeration of the values that, if they are in the named field, will cause the node to be selected.</param>
   public void SelectNodesByField(string fieldName, System.Collections.IEnumerable values)
   {
      // A null value list clears the selection. Values with no matching node are ignored.
      if (values == null)
      {
         ClearSelection();
         return;
      }
      this.SelectNodes(this.FindNodesByField(fieldName, values));
   }

   /// <see cref="SelectNodesByField(string,System.Collections.IEnumerable)"/>
   public void SelectNodesByField(string fieldName, params object[] values)
      => this.SelectNodesByField(fieldName, (System.Collections.IEnumerable)values);

   public void ScrollNodeToBottomOfViewByField(string fieldName, object value)
   {
      if (value == null)
         return; // the code below breaks if value is null
      TreeListNode node = treeList.FindNodeByFieldValue(fieldName, value);
      if (node == null)
         return; // not found
      // Number of rows that fit, minus one. Example: a 400-pixel tree with 20-pixel rows gives 19.
      // A node at visible index 50 then gets top index 32, so it is the 19th row, the last of the
      // 19. Max keeps nodes near the top from giving a negative index.
      int height = Math.Max(0, treeList.Height / treeList.ViewInfo.RowHeight - 1);
      int visibleIndex = treeList.GetVisibleIndexByNode(node);
      treeList.TopVisibleNodeIndex = Math.Max(0, visibleIndex - height + 1);
   }

   /// <summary>
   /// Sets the expanded/collapsed state of nodes whose named fields contains a given value.
   /// </summary>
   /// <param name="fieldName">Name of the field.</param>
   /// <param name="expanded">if set to <c>true</c> expand nodes; otherwise, collapse them.</param>
   /// <param name="values">The values.</param>
   /// <remarks>Use caution when trying to specify fields that do not currently contain a display column</remarks>
   public void SetExpandedNodesByField(string fieldName, bool expanded, System.Collections.IEnumerable values)
   {
      // A null value list does nothing. Only nodes whose state differs are changed, inside one
      // update.
      if (values == null)
         return;
      this.treeList.BeginUpdate();
      foreach (TreeListNode node in this.FindNodesByField(fieldName, values)
         .Where(n => n.Expanded != expanded))
      {
         node.Expanded = expanded;
      }
      this.treeList.EndUpdate();
   }

   /// <see cref="SetExpandedNodesByField(string,bool,System.Collections.IEnumerable)"/>
   public void SetExpandedNodesByField(string fieldName, bool expanded, params object[] values)
      => this.SetExpandedNodesByField(fieldName, expanded, (IEnumerable)values);

   public void ExpandAll() => this.treeList.ExpandAll();
   public void CollapseAll() => this.treeList.CollapseAll();

   private void treeList_CustomDrawNodeCheckBox(object sender, CustomDrawNodeCheckBoxEventArgs e)
   {
      // Keys are compared with the HashSet's default equality. A boxed int and a boxed long of the
      // same number do not match, so keys must have the key field's type.
      var nodeKeyValue = e.Node[this.KeyFieldName];
      if (nodeKeyValue != null && this._disabledCheckboxNodeKeys.Contains(nodeKeyValue))
      {
         // Draws the checkbox as is, but then colors it dark
         e.ObjectArgs.State = DevExpress.Utils.Drawing.ObjectState.Disabled;
         e.DefaultDraw();
         // After the normal disabled drawing, a half-transparent gray fill (alpha 128) darkens the
         // box. Handled stops the tree from drawing it again.
         e.Graphics.FillRectangle(DISABLED_CHECKBOX_BRUSH, e.Bounds);
         e.Handled = true;
      }
   }

   /// <summary>
   /// Fields with representative samples are queued for measurement on the next paint. Field
   /// weights are given to gridFieldList only when at least one field has a weight. When the weight
   /// count differs from the field count, the fields without a weight get a default one first.
   /// </summary>
   private void UpdateGridFields()
   {
      this.fieldsToUpdateMinimumWidth.Clear();
      this.fieldsToUpdateMinimumWidth.AddRange(GridUtils.FieldsWithRepresentativeSample(this.Fields));

      var fieldWeights = GetFieldWeights();
      if (fieldWeights.Count <= 0)
      {
         gridFieldList.UpdateFields(null, maskedFieldNames: this.maskedFields);
         return;
      }

      // Weight list might be malformed, so check it against the number of fields.
      if (fieldWeights.Count != Fields.Count)
      {
         UpdateNullFieldWeights();
      }

      gridFieldList.UpdateFields(Fields, maskedFieldNames: this.maskedFields);

      UpdateGridFieldWidths();
   }

   /// <summary>
   /// The weight-changed handler is muted while default weights are assigned. Otherwise each
   /// assignment would trigger a full width recalculation.
   /// </summary>
   private void UpdateNullFieldWeights()
   {
      handleFieldWeightChangedEvent = false;
      foreach (Qualara.GUI.QuickSearchGrid.FieldInfo field in Fields)
      {
         if (field.Weight == null)
            field.Weight = new Qualara.GUI.QuickSearchGrid.FieldWeight();
      }
      handleFieldWeightChangedEvent = true;
   }

   private IList<Qualara.GUI.QuickSearchGrid.FieldWeight> GetFieldWeights()
   {
      List<Qualara.GUI.QuickSearchGrid.FieldWeight> fieldWeights = new List<Qualara.GUI.QuickSearchGrid.FieldWeight>();
      if (Fields == null || Fields.Count == 0)
         return fieldWeights;

      foreach (var fieldInfo in this.Fields)
      {
         if (fieldInfo.Weight != null)
            fieldWeights.Add(fieldInfo.Weight);
      }

      return fieldWeights;
   }

   /// <summary>
   /// Makes a tree node visible by searching a datasource field.
   /// </summary>
   /// <param name="fieldName">Datasource field name</param>
   /// <param name="fieldValues">A list of values, for instance all the IDs of all the ancestors of the node one wants to expand to see.</param>
   public void MakeNodeVisibleByField(string fieldName, System.Collections.IEnumerable fieldValues)
   {
      // The nodes are materialized once, so each is made visible without repeating the search.
      var nodes = FindNodesByField(fieldName, fieldValues);
      if (nodes == null)
         return;
      var nodesArray = nodes.ToArray();
      if (nodesArray.Length == 0)
         return;
      using (PerformUpdate())
      {
         foreach (TreeListNode node in nodesArray)
         {
            treeList.MakeNodeVisible(node);
         }
      }
   }

   public bool NodesExists(string fieldName, object fieldValue)
   {
      var nodes = FindNodesByField(fieldName, new[] { fieldValue });
      return nodes.ToList().Count > 0;
   }

   public bool MakeNodeVisibleByField(string fieldName, object fieldValue)
   {
      var tn = FindNodesByField(fieldName, new[] { fieldValue }).FirstOrDefault();
      if (tn == null)
         return false;

      treeList.MakeNodeVisible(tn);
      return true;
   }

   /// <summary>
   /// Sets an item's image index, if checkboxes are not displayed.
   /// </summary>
   /// <param name="nodeKey">The node key to find. Note that it is the value of the field specified in
   /// the KeyFieldName field in the underlying data source, not the record/item.</param>
   /// <param name="imageIndex">The new image index.</param>
   public void SetItemImageIndex(object nodeKey, int imageIndex)
   {
      TreeListNode node = treeList.FindNodeByKeyID(nodeKey);
      if (node != null)
      {
         node.ImageIndex = node.SelectImageIndex = imageIndex;
      }
   }

   /// <summary>
   /// Sets the image index of all nodes.
   /// </summary>
   /// <param name="indexImageForNodeFunc">A function that determines the new index based on the node's data item.</param>
   public void SetNodesImageIndices(Func<object, int> indexImageForNodeFunc)
   {
      // Nodes whose record cannot be read, or is null, are skipped and keep their image.
      treeList.NodesIterator.DoOperation(node =>
      {
         object item;
         try
         {
            item = treeList.GetDataRecordByNode(node);
         }
         catch
         {
            return;
         }
         if (item == null)
            return;
         node.ImageIndex = node.SelectImageIndex = indexImageForNodeFunc(item);
      });
   }

   /// <summary>
   /// Forces the tree's rowtop to be the top of the tree. Useful when adding records to a sorted tree so
   /// as not to confuse the user.
   /// </summary>
   public void ScrollToTop()
   {
      try
      {
         treeList.TopVisibleNodeIndex = 0;
      }
      catch
      {
         // Could not scroll.
      }
   }

   public void SortBy(string columnName, SortOrder newOrder)
   {
      this.SortBy(new[] { new KeyValuePair<string, SortOrder>(columnName, newOrder) });
   }

   /// <summary>
   /// Sortby with multiple SortOrder elements. Will only take effect if
   /// each item in the collection corresponds to a grid column.
   /// </summary>
   /// <param name="newOrder">The new order.</param>
   public void SortBy(IEnumerable<KeyValuePair<string, SortOrder>> newOrder)
   {
      // Existing sorting is cleared first. Names without a column are ignored, and EndSort in
      // finally re-sorts once even if a criterion throws.
      treeList.BeginSort();
      try
      {
         treeList.ClearSorting();
         foreach (KeyValuePair<string, SortOrder> sortCriterion in newOrder)
         {
            var treeColumn = treeList.Columns[sortCriterion.Key];
            if (treeColumn != null)
               treeColumn.SortOrder = sortCriterion.Value;
         }
      }
      finally
      {
         treeList.EndSort();
      }

   }

   public void SortBy(string columnName, ListSortDirection direction)
   {
      this.SortBy(columnName, GridUtils.ToSortOrder(direction));
   }

   public void SortBy(IEnumerable<KeyValuePair<string, ListSortDirection>> newOrder)
   {
      this.SortBy(newOrder.Select(kvp => new KeyValuePair<string, SortOrder>(kvp.Key, GridUtils.ToSortOrder(kvp.Value))));
   }

   /// <summary>
   /// Sets the item checked state to checked or unchecked by key.
   /// </summary>
   /// <param name="nodeKey">The node key.</param>
   /// <param name="isChecked">if set to <c>true</c> this item shall be checked.</param>
   /// <remarks>Has no effect if checkboxes are invisible.</remarks>
   public void SetItemChecked(object nodeKey, bool isChecked)
   {
      TreeListNode node = treeList.FindNodeByKeyID(nodeKey);
      if (node != null && node.Checked != isChecked)
      {
         node.Checked = isChecked;
      }
   }

   /// <summary>
   /// Sets the checked state of all nodes that match a predicate.
   /// </summary>
   /// <param name="predicate">The predicate.</param>
   /// <param name="isChecked">if set to <c>true</c> this item shall be checked.</param>
   public void SetNodesChecked(Func<object, bool> predicate, bool isChecked)
   {
      // The predicate is called only for nodes whose check state would change.
      treeList.NodesIterator.DoOperation(node =>
      {
         object item;
         try
         {
            item = treeList.GetDataRecordByNode(node);
         }
         catch
         {
            return;
         }
         if (item == null)
            return;
         if (node.Checked != isChecked && predicate(item))
         {
            node.Checked = isChecked;
         }
      });
   }

   /// <summary>
   /// Sets nodes' checked state. The delegate is called for each node and returns the check state
   /// that node's checkbox shall have.
   /// </summary>
   /// <param name="checkStateHandler">A delegate invoked to determine an item's check state.</param>
   /// <remarks>Has no effect if checkboxes are invisible.</remarks>
   public void SetNodesChecked(Func<object, CheckState> checkStateHandler)
   {
      treeList.NodesIterator.DoOperation(node =>
      {
         object item;
         try
         {
            item = treeList.GetDataRecordByNode(node);
         }
         catch
         {
            return;
         }
         if (item == null)
            return;
         CheckState checkedState = checkStateHandler(item);
         if (node.CheckState != checkedState)
            node.CheckState = checkedState;
      });
   }

   /// <summary>
   /// Unchecks all the checkboxes contained within nodes. Set the CheckState of all TreeListNodes
   /// to CheckState.Unchecked. Has no effect if checkboxes are invisible.
   /// <remarks>Has no effect if checkboxes are invisible.</remarks>
   /// </summary>
   public void UncheckAll()
   {
      treeList.NodesIterator.DoOperation(node => node.CheckState = CheckState.Unchecked);
   }

   /// <summary>
   /// Sets the nodes check state from the children.
   /// A leaf node gets the state returned by the handler.
   /// A parent node gets the state its children share, or "Indeterminate" if the children's states differ.
   /// </summary>
   public void SetNodesCheckedFromChildren(Func<object, CheckState> checkStateHandler)
   {
      // Only root nodes start the recursion; SetCheckState then handles all descendants. The
      // handler is called with records of leaf nodes only.
      treeList.NodesIterator.DoOperation(node =>
      {
         if (node.ParentNode == null)
         {
            SetCheckState(node, checkStateHandler);
         }
      });
   }

   /// <summary>
   /// A parent's state comes only from its children, never from the handler.
   /// </summary>
   private void SetCheckState(TreeListNode node, Func<object, CheckState> checkStateHandler)
   {
      if (node.HasChildren)
      {
         node.CheckState = SetCheckedStateOfChildren(node.Nodes, checkStateHandler);

      }
      else
      {
         node.CheckState = checkStateHandler(treeList.GetDataRecordByNode(node));
      }
   }

   /// <summary>
   /// Visits every child even after the result has become Indeterminate, because each child's own
   /// state must still be set. Example: Checked, Checked, Unchecked gives Indeterminate; three
   /// Checked gives Checked. The caller guarantees at least one child.
   /// </summary>
   private CheckState SetCheckedStateOfChildren(TreeListNodes children, Func<object, CheckState> checkStateHandler)
   {
      TreeListNode firstNode = children.FirstNode;
      this.SetCheckState(firstNode, checkStateHandler);

      CheckState firstCheckedState = firstNode.CheckState;

      while (firstNode.NextNode != null)
      {
         firstNode = firstNode.NextNode;
         this.SetCheckState(firstNode, checkStateHandler);
         if (firstCheckedState != CheckState.Indeterminate && firstNode.CheckState != firstCheckedState)
         {
            firstCheckedState = CheckState.Indeterminate;
         }
      }

      return firstCheckedState;
   }

   /// <summary>
   /// Sets the visible state of a specific node.
   /// </summary>
   /// <param name="nodeKey">The node key.</param>
   /// <param name="visible">if set to <c>true</c> this item shall be visible.</param>
   public void SetNodeVisible(object nodeKey, bool visible)
   {
      TreeListNode node = treeList.FindNodeByKeyID(nodeKey);
      if (node != null && node.Visible != visible)
      {
         node.Visible = visible;
      }
   }

   /// <summary>
   /// Sets the container width once the tree has its real size.
   /// </summary>
   private void treeList_Load(object sender, EventArgs e)
   {
      gridFieldList.ContainerWidth = InnerGridWidth;
   }

   /// <summary>
   /// Skipped while UpdateGridFieldWidths sets widths itself, so only user or external resizes are
   /// recorded as manual widths.
   /// </summary>
   private void treeList_ColumnWidthChanged(object sender, ColumnChangedEventArgs e)
   {
      if (GetFieldWeights().Count == 0)
         return;

      if (!this.handleColumnWidthChange)
         return;

      gridFieldList.FieldWidthManuallyModified(e.Column.FieldName, e.Column.Width);

      int remainingWidth = InnerGridWidth - GetColumnsWidth();
      // Free space after a shrink goes to the first column in collection order whose VisibleIndex
      // is higher than the resized one. Hidden columns have a negative index and are never picked.
      // Example: a 400-pixel tree whose columns now sum to 350 gives that column 50 more pixels.
      if (remainingWidth > 0)
      {
         // Give the free space to the next visible column, or to the resized column if it is the last one.
         TreeListColumn column = treeList.Columns.FirstOrDefault(c => c.VisibleIndex > e.Column.VisibleIndex) ?? e.Column;
         int newWidth = column.Width + remainingWidth;
         column.Width = newWidth;
         gridFieldList.SetFieldWeight(column.FieldName, newWidth);
         return;
      }

      // When the columns overflow the tree, resize adjustment stops so the user's widths are not
      // squeezed back on the next resize.
      this.adjustColumnWidthOnResize = false;
   }

   private void treeList_Resize(object sender, EventArgs e)
   {
      if (GetFieldWeights().Count == 0)
         return;

      // While adjustment is paused, a resize only checks whether the tree has grown to hold all
      // columns. That resize itself leaves widths alone; later ones recompute them.
      if (!this.adjustColumnWidthOnResize)
      {
         if (InnerGridWidth >= GetColumnsWidth())
            this.adjustColumnWidthOnResize = true;
         return;
      }

      gridFieldList.ContainerWidth = InnerGridWidth;
      UpdateGridFieldWidths();
   }

   /// <summary>
   /// Suspends the tree's updates until the returned object is disposed.
   /// </summary>
   public IDisposable PerformUpdate()
   {
      return new UpdateTracker(treeList);
   }

   /// <summary>
   /// The width of the grid control minus the column that displays which row has focus.
   /// </summary>
   [Description("The width of the grid control minus the column that displays which row has focus.")]
   protected int InnerGridWidth => this.treeList.Width;

   /// <summary>
   /// Gets or sets a value indicating whether to use the advanced column autofit feature.
   /// </summary>
   /// <value>
   ///   <c>true</c> if the advanced column autofit feature should be used; otherwise, <c>false</c>.
   /// </value>
   [Description("Whether or not to use the advanced column autofiting feature.")]
   public bool UseAdvancedColumnAutoFit { get; set; }

   /// <summary>
   /// Gets or sets the tooltip text converter.
   /// </summary>
   /// <value>
   /// The tooltip text converter.
   /// </value>
   /// <remarks>
   /// This converter customizes the cell tooltip text before it is displayed.
   /// </remarks>
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public Func<string, string> TooltipTextConverter { get; set; }

   /// <summary>
   /// A flag for storing events fired when the tree column size is changed so that they would be ignored when the control is resized.
   /// </summary>
   private bool adjustColumnWidthOnResize = true;

   /// <summary>
   /// A collection of all the column/field info.
   /// </summary>
   private readonly GridFieldList gridFieldList = new GridFieldList();
   /// <summary>
   /// A flag that controls whether or not to handle the field weight changed event.
   /// </summary>
   private bool handleFieldWeightChangedEvent = true;
   /// <summary>
   /// A collection of fields whose minimum widths need to be calculated from a representative sample.
   /// </summary>
   /// <remarks>We store this collection since the representative sample requires the control to be repainted to calculate the string
   /// width with the control's font. Though it is likely to contain only one item (the FieldInfo is initially configured),
   /// using a collection allows for future expansion if necessary.</remarks>
   private readonly ICollection<Qualara.GUI.QuickSearchGrid.FieldInfo> fieldsToUpdateMinimumWidth = new List<Qualara.GUI.QuickSearchGrid.FieldInfo>();
   /// <summary>
   /// A flag to ignore calculating the column widths when the columns width is modified.
   /// </summary>
   private bool handleColumnWidthChange = true;

   /// <summary>
   /// Initializes a new instance of the <see cref="QuickSearchTreeEx"/> class.
   /// </summary>
   public QuickSearchTreeEx()
   {
      this.InitializeComponent();
      // Tooltip info comes from toolTipController_GetActiveObjectInfo.
      DevExUtils.FixToolTipMemoryLeak(this, this.toolTipController, toolTipController_GetActiveObjectInfo);
      this.AllowRecursiveNodeChecking = true;
      this.toolTipFieldName = null;
      this.helper = new GridSupport();
      this.handleTreeSelection = true;
      this.mainSpinner.AutoCenter = true;
      this.helper.ColumnSpinnerTemplate.SpinnerRotated += (s, e) => this.CheckColumnSpinners();

      // A default data source exists from construction on, so DataSource is non-null until it is
      // set to null.
      this.dataSource = new QuickSearchDataSourceEx();
      this.AttachEvents(this.dataSource);

      this.maskedFieldsDelegates = new List<Delegate>();
      this.maskedNodesDelegates = new List<Delegate>();

      this.maskedNodes = null;
      this.SelectOnClick = false;
      this._disabledCheckboxNodeKeys = new HashSet<object>();
      this.treeList.OptionsBehavior.Editable = true;
      this.treeList.ShowingEditor += this.treeList_ShowingEditor;

      // AlwaysExecute is set on the executor. The spinner appears only while work is running and
      // the caller asked for it.
      this.autoFitColumnsExecutor = new SingleTaskExecutor<IList<string>, IDictionary<string, int>>(this.autoFitColumnsExecutor_Execute, this.autoFitColumnsExecutor_Complete, b => this.SpinnerVisible = b && this.showSpinnerOnAutoSize)
      {
         AlwaysExecute = true,
      };

      gridFieldList.ContainerWidth = InnerGridWidth;

      // A change to the minimum widths reapplies the column widths.
      gridFieldList.MinimumFieldWidthsChanged += (sender, args) =>
      {
         UpdateGridFieldWidths();
      };

      UseAdvancedColumnAutoFit = false;
      this.treeList.Paint += this.TreeListOnPaint;
   }

   /// <summary>
   /// Leaves the existing columns untouched when there is no data source, no OGNL expressions or no
   /// non-masked fields. Each column's Tag holds its OGNL expression, which sorting, display values
   /// and tooltips read back.
   /// </summary>
   private void CreateColumns()
   {
      if (this.dataSource?.OgnlExpressions == null)
         return;

      var nonMaskedFieldOgnlInfos = GridUtils.GetNonMaskedFields(this.dataSource.Fields, this.dataSource.OgnlExpressions, this.maskedFields);
      if (nonMaskedFieldOgnlInfos == null)
         return; // an exception would probably make more sense

      treeList.Columns.Clear();

      // Note that this order varies from CreateColumns() in QuickSearchGrid, because we're unlikely to ever produce a bindingsource for a tree.
      foreach (var foi in nonMaskedFieldOgnlInfos)
      {
         var ogn = foi.Ognl;
         TreeListColumn column = GridUtils.CanCreateBoundColumn(ogn, this.dataSource) ? this.CreateBoundColumn(ogn) : this.CreateUnboundColumn(ogn);

         column.Tag = ogn;

         ConfigureColumn(column, foi.Field);
      }

      SetColumnSortModes();

      // Column headers appear only with two or more columns, and this overrides ShowColumnHeaders
      // whenever columns are rebuilt.
      treeList.OptionsView.ShowColumns = treeList.Columns.Count > 1;
      this.CheckColumnSpinners();
   }

   /// <summary>
   /// Custom sort mode is needed for comparisons to reach treeList_CompareNodeValues. It is
   /// switched on whenever a sort or pin handler is set, and the default mode is used when neither
   /// is.
   /// </summary>
   private void SetColumnSortModes()
   {
      var sortMode = customSortHandler == null && rowPinHandler == null ? DevExpress.XtraGrid.ColumnSortMode.Default : DevExpress.XtraGrid.ColumnSortMode.Custom;
      foreach (TreeListColumn col in treeList.Columns)
      {
         col.SortMode = sortMode;
      }
   }

   /// <summary>
   /// Finds nodes by values in a field.
   /// </summary>
   /// <param name="fieldName">The field name.</param>
   /// <param name="values">Values to find.</param>
   /// <returns></returns>
   /// <remarks>ToArray() should be called on the result to avoid lazy evaluation problems.</remarks>
   private IEnumerable<TreeListNode> FindNodesByField(string fieldName, System.Collections.IEnumerable values)
   {
      return from v in values.OfType<object>()
             let n = treeList.FindNodeByFieldValue(fieldName, v)
             where n != null
             select n;
   }

   /// <summary>
   /// Clears the selection.
   /// </summary>
   public void ClearSelection()
   {
      // In single-select mode "clearing" focuses the first root node, because a single-select tree
      // always has a focused node when it has nodes.
      if (treeList.OptionsSelection.MultiSelect)
      {
         treeList.Selection.Clear();
         return;
      }
      treeList.FocusedNode = treeList.Nodes?.FirstNode;
   }

   /// <summary>
   /// Tells the tree to refresh its display of the underlying datasource's items.
   /// </summary>
   public void RefreshDataSource()
   {
      treeList.RefreshDataSource();
   }

   /// <summary>
   /// In multi-select mode the selection is replaced without raising SelectionChanged. In
   /// single-select mode only the first node is focused, which raises it through
   /// FocusedNodeChanged. No nodes at all clears the selection.
   /// </summary>
   private void SelectNodes(IEnumerable<TreeListNode> nodes)
   {
      if (nodes == null)
      {
         ClearSelection();
         return;
      }
      if (treeList.OptionsSelection.MultiSelect)
      {
         using (PerformUpdate())
         {
            this.handleTreeSelection = false;
            treeList.Selection.Clear();
            foreach (TreeListNode node in nodes)
            {
               treeList.Selection.Add(node);
            }
            this.handleTreeSelection = true;
         }
         return;
      }
      var n = nodes.FirstOrDefault();
      if (n == null)
      {
         ClearSelection();
         return;
      }
      treeList.FocusedNode = n;
   }

   /// <summary>
   /// Creates a column that's linked to a field name in the datasource.
   /// </summary>
   /// <param name="ognlExpression">An array of strings defining the field structure.</param>
   /// <returns>The created column.</returns>
   private TreeListColumn CreateBoundColumn(Qualara.OGNL.OgnlExpression ognlExpression)
   {
      TreeListColumn column = treeList.Columns.AddField(ognlExpression.PropertyPath);
      column.VisibleIndex = treeList.Columns.Count - 1;
      column.OptionsColumn.AllowSort = true; // standard
      return column;
   }

   /// <summary>
   /// Creates column with text from the fields.
   /// </summary>
   /// <returns>The created column.</returns>
   private TreeListColumn CreateUnboundColumn(Qualara.OGNL.OgnlExpression ognlExpression)
   {
      TreeListColumn column = treeList.Columns.AddField(ognlExpression.PropertyPath);
      column.VisibleIndex = treeList.Columns.Count - 1;
      // Types not in COLUMN_TYPES fall back to Bound. long and NumId columns use Decimal.
      column.UnboundType = COLUMN_TYPES.TryGetValue(ognlExpression.ValueType, out var typeValue) ? typeValue : UnboundColumnType.Bound;
      column.OptionsColumn.AllowSort = true; // standard
      return column;
   }

   /// <summary>
   /// Configures the column. This should be invoked after <see cref="CreateBoundColumn"/> or <see cref="CreateUnboundColumn"/>.
   /// </summary>
   /// <param name="column">The column.</param>
   /// <param name="field">The field.</param>
   private void ConfigureColumn(TreeListColumn column, Qualara.GUI.QuickSearchGrid.FieldInfo field)
   {
      column.Caption = field.Caption;
      column.Visible = field.Visible;
      if (!string.IsNullOrEmpty(field.ValueFormat))
      {
         column.Format.FormatType = DevExpress.Utils.FormatType.Custom;
         column.Format.FormatString = field.ValueFormat;
      }

      RepositoryItem widget = this.helper.CreateWidget(field.Widget);

      if (widget != null)
      {
         // The combo's text editor is disabled, so only items from OptionsList can be chosen.
         column.ColumnEdit = widget;
         if (field.Widget == Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.ComboBox)
         {
            if (widget is DevExpress.XtraEditors.Repository.RepositoryItemComboBox comboBox)
            {
               comboBox.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;

               if (field.OptionsList != null)
                  comboBox.Items.AddRange(field.OptionsList);
            }
         }
      }

      column.OptionsFilter.AllowFilter = this.SearchEnabled;
      column.OptionsColumn.AllowSize = true;
   }

   /// <summary>
   /// Sorting order is pin state first, then CustomSortHandler, then a natural string compare for
   /// simple string columns, then the OGNL comparison of the whole records. A step that sets
   /// e.Result returns, so later steps never see that pair.
   /// </summary>
   private void treeList_CompareNodeValues(object sender, CompareNodeValuesEventArgs e)
   {
      object row1 = null;
      object row2 = null;
      bool isPinned = false;
      bool getDataRow = true;
      if (this.rowPinHandler != null)
      {
         row1 = treeList.GetDataRecordByNode(e.Node1);
         row2 = treeList.GetDataRecordByNode(e.Node2);
         // The records are already fetched for the pin test, so later steps reuse row1 and row2
         // instead of looking them up again.
         getDataRow = false;
         bool p1 = this.rowPinHandler(row1);
         bool p2 = this.rowPinHandler(row2);
         // Only a pinned/unpinned pair is decided here. The sign follows SortOrder so the pinned
         // row lands before the unpinned one in both directions. Two pinned or two unpinned rows
         // fall through to the normal comparison.
         if (p1 != p2)
         {
            if (p1)
               e.Result = e.SortOrder == SortOrder.Ascending ? -1 : 1;
            else
               e.Result = e.SortOrder == SortOrder.Ascending ? 1 : -1;
            return;
         }
         isPinned = p1;
      }

      if (this.customSortHandler != null)
      {
         if (getDataRow)
         {
            row1 = treeList.GetDataRecordByNode(e.Node1);
            row2 = treeList.GetDataRecordByNode(e.Node2);
         }

         int? result = this.customSortHandler(row1, row2, e.Column.FieldName);
         if (result != null)
         {
            // Between two pinned rows in a descending sort, the handler's result is negated.
            // Pinned rows thus keep the handler's own order while the unpinned rows below them
            // follow the sort direction.
            e.Result = isPinned && e.SortOrder == SortOrder.Descending ? -result.Value : result.Value;
            return;
         }
      }

      Qualara.OGNL.OgnlExpression ognl = e.Column.Tag as Qualara.OGNL.OgnlExpression;
      if (ognl == null)
         return;

      // Optimize for string columns. No benefit seen for others.
      if (ognl.IsSimple)
      {
         // Only the first non-null value decides the type. If both are null the nodes are equal;
         // if one is null it reaches NaturalCompare as a null string.
         object o = e.NodeValue1 ?? e.NodeValue2;
         if (o == null)
         {
            e.Result = 0;
            return;
         }

         if (o is string)
         {
            // Went with string specific implementation because ToString() might not work, e.g., Id of NumId.Empty.
            e.Result = Qualara.Common.QualaraUtil.NaturalCompare((string)e.NodeValue1, (string)e.NodeValue2, true);
            return;
         }
      }

      if (getDataRow)
      {
         row1 = treeList.GetDataRecordByNode(e.Node1);
         row2 = treeList.GetDataRecordByNode(e.Node2);
      }

      var comp = ognl.GetComparison(true);
      e.Result = comp(row1, row2);
   }

   /// <summary>
   /// The subscriber paints the whole image area and is always given the first field's name.
   /// Handled stops the tree's default image.
   /// </summary>
   private void treeList_CustomDrawNodeImages(object sender, CustomDrawNodeImagesEventArgs e)
   {
      if (this.customCellImagePaint == null)
         return;

      object record = treeList.GetDataRecordByNode(e.Node);
      int nodeIndex = treeList.GetNodeIndex(e.Node);
      string fieldName = (this.Fields == null || this.Fields.Count == 0) ? null : this.Fields[0].PropertyName;
      this.customCellImagePaint(this, new CustomCellImagePaintEventArgs(e.Graphics, e.SelectRect, nodeIndex, fieldName, record));
      e.Handled = true;
   }

   /// <summary>
   /// Handles the CustomNodeCellEdit event of the treeList control. Allows programmers to implement the CellWidgetHandler delegate
   /// to modify the tree's widgets on a cell by cell basis.
   /// </summary>
   /// <param name="sender">The source of the event.</param>
   /// <param name="e">The <see cref="DevExpress.XtraTreeList.GetCustomNodeCellEditEventArgs"/> instance containing the event data.</param>
   private void treeList_CustomNodeCellEdit(object sender, GetCustomNodeCellEditEventArgs e)
   {
      if (CellWidgetHandler == null)
         return;
      CellWidgetHandler(new NodeWidgetEventArgs(e, treeList, helper));
   }

   /// <summary>
   /// Handles the GetNodeDisplayValue event of the treeList control.
   /// </summary>
   /// <param name="sender">The source of the event.</param>
   /// <param name="e">The <see cref="GetNodeDisplayValueEventArgs"/> instance containing the event data.</param>
   private void treeList_GetNodeDisplayValue(object sender, GetNodeDisplayValueEventArgs e)
   {
      // The tree formats e.Value itself, so the raw OGNL value is returned rather than a string.
      if (e.Column == null || this.Items == null)
         return;

      // Note: since 'e.Value' is not yet set, we can not use e.Value.ToString() to call DevEx currency/numerical/datetime ToString() properly
      //       especially not for the DateTime and nullables. Therefor we should leave the grid to convert Value to string.

      Qualara.OGNL.OgnlExpression ognl = e.Column.Tag as Qualara.OGNL.OgnlExpression;
      if (ognl == null)
         return;
      e.Value = ognl.Get(this.treeList.GetDataRecordByNode(e.Node));
   }

   private void DetachEvents(TorleNex.Grid.QuickSearchDataSourceEx ds)
   {
      if (ds == null)
         return;
      this.DetachEvents(ds.Fields);
      ds.FieldsChanged -= this.dataSource_FieldsChanged;
      ds.DataSourceChanged -= this.dataSource_DataSourceChanged;
      ds.ItemsListChanged -= this.dataSource_ItemsListChanged;
      ds.ListItemPropertyChanged -= this.dataSource_ListItemPropertyChanged;
   }

   private void AttachEvents(TorleNex.Grid.QuickSearchDataSourceEx ds)
   {
      if (ds == null)
         return;
      ds.FieldsChanged += this.dataSource_FieldsChanged;
      ds.DataSourceChanged += this.dataSource_DataSourceChanged;
      ds.ItemsListChanged += this.dataSource_ItemsListChanged;
      ds.ListItemPropertyChanged += this.dataSource_ListItemPropertyChanged;
      this.AttachEvents(ds.Fields);
   }

   /// <summary>
   /// States are captured before the tree rebinds and restored afterwards. A new Items instance is
   /// rebound with the selection cleared and all nodes collapsed. The same instance is only
   /// refreshed.
   /// </summary>
   private void dataSource_DataSourceChanged(object sender, EventArgs e)
   {
      using (this.PerformUpdate())
      {
         var nodeStates = this.PreserveNodeState ? this.GetNodeStates() : null;

         if (!ReferenceEquals(this.treeList.DataSource, this.dataSource.Items))
         {
            this.treeList.DataSource = this.dataSource.Items;
            ClearSelection();
            CollapseAll();
         }
         else
         {
            this.treeList.RefreshDataSource();
         }

         if (this.PreserveNodeState)
            this.RestoreNodeStates(nodeStates);
      }
   }

   private void dataSource_FieldsChanged(object sender, TorleNex.Grid.FieldsChangedEventArgs e)
   {
      this.DetachEvents(e.OldFields);
      this.AttachEvents(e.NewFields);
      this.CreateColumns();
      this.UpdateGridFields();

      treeList.RefreshDataSource();
   }

   private void DetachEvents(Qualara.GUI.QuickSearchGrid.FieldList fields)
   {
      if (fields == null)
         return;
      fields.FieldWeightPropertyChanged -= fields_FieldWeightChanged;
      fields.FieldWeightWeightChanged -= this.fields_FieldWeightWeightChanged;
      fields.FieldWeightAbsoluteWidthChanged -= this.fields_FieldWeightAbsoluteWidthChanged;
      fields.FieldWeightMinimumDisplayCharactersChanged -= this.fields_FieldWeightMinimumDisplayCharactersChanged;
      fields.FieldRepresentativeSampleChanged -= this.fields_FieldRepresentativeSampleChanged;
      fields.FieldValueFormatChanged -= this.fields_FieldValueFormatChanged;

      fields.FieldVisibilityChanged -= this.fields_FieldVisibilityChanged;
      fields.FieldBusyStateChanged -= this.fields_FieldBusyStateChanged;
      fields.FieldsChanged -= this.fields_FieldsChanged;
   }

   private void AttachEvents(Qualara.GUI.QuickSearchGrid.FieldList fields)
   {
      if (fields == null)
         return;
      fields.FieldWeightPropertyChanged += fields_FieldWeightChanged;
      fields.FieldWeightWeightChanged += this.fields_FieldWeightWeightChanged;
      fields.FieldWeightAbsoluteWidthChanged += this.fields_FieldWeightAbsoluteWidthChanged;
      fields.FieldWeightMinimumDisplayCharactersChanged += this.fields_FieldWeightMinimumDisplayCharactersChanged;
      fields.FieldRepresentativeSampleChanged += this.fields_FieldRepresentativeSampleChanged;
      fields.FieldValueFormatChanged += this.fields_FieldValueFormatChanged;

      fields.FieldVisibilityChanged += this.fields_FieldVisibilityChanged;
      fields.FieldBusyStateChanged += this.fields_FieldBusyStateChanged;
      fields.FieldsChanged += this.fields_FieldsChanged;
   }

   private void fields_FieldsChanged(Qualara.GUI.QuickSearchGrid.FieldList sender, EventArgs e)
   {
      this.CreateColumns();
      this.CheckColumnSpinners();
      this.UpdateGridFields();
      treeList.RefreshDataSource();
   }

   private void fields_FieldWeightMinimumDisplayCharactersChanged(Qualara.GUI.QuickSearchGrid.FieldList sender, Qualara.GUI.QuickSearchGrid.FieldInfo field)
   {
      gridFieldList.SetFieldMinimumDisplayCharacters(field.PropertyName, field.Weight.MinimumDisplayCharacters);
      UpdateGridFieldWidths();
   }

   private void fields_FieldRepresentativeSampleChanged(Qualara.GUI.QuickSearchGrid.FieldList sender, Qualara.GUI.QuickSearchGrid.FieldInfo field)
   {
      // If this were a DevEx grid, we would recalculate the width of strings that match the field name
      // and the representative string, since all like columns have the same width. In the tree, we
      // insist on disallowing same-name columns with different layout.

      // When no representative sample is given, return to the default forced width set on the column (at design-time or later).
      if (field.RepresentativeSample != null && field.RepresentativeSample.Count > 0)
      {
         // Refresh forces a paint, and TreeListOnPaint measures the queued sample.
         this.fieldsToUpdateMinimumWidth.Add(field);
         this.treeList.Refresh();
      }
      else if (this.fieldsToUpdateMinimumWidth.Contains(field))
      {
         this.fieldsToUpdateMinimumWidth.Remove(field);
      }
   }

   private void fields_FieldWeightAbsoluteWidthChanged(Qualara.GUI.QuickSearchGrid.FieldList sender, Qualara.GUI.QuickSearchGrid.FieldInfo field)
   {
      gridFieldList.SetFieldAbsoluteWidth(field.PropertyName, field.Weight.AbsoluteWidthInPixels);

      UpdateGridFieldWidths();
   }

   private void fields_FieldWeightWeightChanged(Qualara.GUI.QuickSearchGrid.FieldList sender, Qualara.GUI.QuickSearchGrid.FieldInfo field)
   {
      gridFieldList.SetFieldWeight(field.PropertyName, field.Weight.Weight);

      UpdateGridFieldWidths();
   }

   private void fields_FieldWeightChanged(Qualara.GUI.QuickSearchGrid.FieldList sender, Qualara.GUI.QuickSearchGrid.FieldInfo field)
   {
      if (!this.handleFieldWeightChangedEvent)
         return;

      gridFieldList.UpdateFieldWeight(field.PropertyName, field.Weight);

      UpdateGridFieldWidths();
   }

   private void fields_FieldValueFormatChanged(Qualara.GUI.QuickSearchGrid.FieldList sender, Qualara.GUI.QuickSearchGrid.FieldInfo field)
   {
      TreeListColumn column = this.GetColumn(field);
      if (column == null)
         return;

      if (string.IsNullOrEmpty(field.ValueFormat))
      {
         column.Format.FormatType = DevExpress.Utils.FormatType.None;
         return;
      }

      column.Format.FormatType = DevExpress.Utils.FormatType.Custom;
      column.Format.FormatString = field.ValueFormat;
   }

   private void fields_FieldVisibilityChanged(Qualara.GUI.QuickSearchGrid.FieldList sender, Qualara.GUI.QuickSearchGrid.FieldInfo field)
   {
      TreeListColumn column = this.GetColumn(field);

      gridFieldList.SetFieldVisibility(field.PropertyName, field.Visible);
      UpdateGridFieldWidths();

      if (column == null || column.Visible == field.Visible)
         return;

      column.Visible = field.Visible;
      this.CheckColumnSpinners();
      // Indices are renumbered only when a column becomes visible; a hidden column leaves the
      // others as they are.
      if (column.Visible)
         this.UpdateVisibilityIndices();
   }

   /// <summary>
   /// Updates the visibility indices for all the columns so that there are no visibility gaps in the order of display.
   /// </summary>
   private void UpdateVisibilityIndices()
   {
      // Visible indices follow the field order with no gaps. Masked fields have no column and are
      // skipped.
      using (this.PerformUpdate())
      {
         int visibleIndex = 0;
         foreach (Qualara.GUI.QuickSearchGrid.FieldInfo field in this.Fields)
         {
            if (field.Visible)
            {
               if (this.maskedFields == null || !this.maskedFields.Contains(field.PropertyName))
               {
                  this.treeList.Columns[field.PropertyName].VisibleIndex = visibleIndex++;
               }
            }
         }
      }
   }

   private void fields_FieldBusyStateChanged(Qualara.GUI.QuickSearchGrid.FieldList sender, Qualara.GUI.QuickSearchGrid.FieldInfo field)
   {
      this.CheckColumnSpinners();
   }

   /// <summary>
   /// Headers are invalidated and painted at once so the spinner appears or disappears immediately.
   /// </summary>
   private void CheckColumnSpinners()
   {
      if ((this.DataSource == null) || (this.DataSource.Fields == null))
         return;
      var bf = this.DataSource.Fields.Where(f => f.Visible && f.Busy).ToList();
      this.helper.ColumnSpinnerTemplate.Visible = bf.Count > 0;
      foreach (TreeListColumn column in treeList.VisibleColumns)
      {
         treeList.InvalidateColumnHeader(column);
      }
      treeList.Update();
   }

   /// <summary>
   /// Repaints the first row, from the top visible index on, whose record is the very instance that
   /// changed. The event is forwarded whether or not a row was found.
   /// </summary>
   private void dataSource_ListItemPropertyChanged(object sender, TorleNex.Grid.ListItemChangedEventArgs e)
   {
      if (this.dataSource == null || this.dataSource.Items == null)
         return;

      for (int index = treeList.TopVisibleNodeIndex; index < treeList.VisibleNodesCount; index++)
      {
         TreeListNode node = treeList.GetNodeByVisibleIndex(index);
         if (treeList.GetDataRecordByNode(node) == e.Item)
         {
            treeList.RefreshNode(node);
            break;
         }
      }

      this.OnListItemPropertyChanged(new TorleNex.Grid.ListItemChangedEventArgs(e.Item, e.PropertyName));
   }

   /// <summary>
   /// Node states are read before RefreshDataSource and put back after ItemsListChanged has been
   /// raised, so handlers see the tree before restoration.
   /// </summary>
   private void dataSource_ItemsListChanged(object sender, ListChangedEventArgs e)
   {
      using (PerformUpdate())
      {
         var nodeStates = this.PreserveNodeState ? this.GetNodeStates() : null;
         treeList.RefreshDataSource();
         this.OnItemsListChanged(e);

         if (this.PreserveNodeState)
            this.RestoreNodeStates(nodeStates);
      }
   }

   /// <summary>
   /// Captures expansion, selection and check state per node, keyed by key.ToString(). If two keys
   /// share a string form, the last node visited wins. Nodes without a key value are not recorded.
   /// </summary>
   public TreeNodeStatesCollection GetNodeStates()
   {
      var nodeStates = new Dictionary<string, TreeNodeState>();
      this.treeList.NodesIterator.DoOperation(node =>
      {
         object key = node[this.KeyFieldName];
         if (key == null)
            return;

         nodeStates[key.ToString()] = new TreeNodeState(node.Expanded, node.Selected, node.CheckState);
      });

      return new TreeNodeStatesCollection { NodeStates = nodeStates };
   }

   /// <summary>
   /// States are matched by the string form of the key, so two keys with the same ToString() share
   /// one saved entry. Null keys are skipped.
   /// </summary>
   public void RestoreNodeStates(TreeNodeStatesCollection nodeStates)
   {
      if (nodeStates == null)
         return;

      // Recursive checking is switched off while leaves are restored, so setting one leaf does not
      // overwrite its siblings and parents. The user's setting is put back at the end. It is only
      // changed when checkboxes are shown, which is also the only case where it is restored.
      var recursiveSetting = this.treeList.OptionsBehavior.AllowRecursiveNodeChecking;
      if (ShowCheckboxes && recursiveSetting)
      {
         this.treeList.OptionsBehavior.AllowRecursiveNodeChecking = false;
      }
      var leavesWithCheckStates = new Dictionary<object, CheckState>();

      this.treeList.NodesIterator.DoOperation(node =>
      {
         TreeNodeState treeNodeState;
         object key = node[this.KeyFieldName];
         if (key == null || !nodeStates.TryGetValue(key.ToString(), out treeNodeState))
            return;

         if (node.Expanded != treeNodeState.Expanded)
            node.Expanded = treeNodeState.Expanded;

         if (node.Selected != treeNodeState.Selected)
            node.Selected = treeNodeState.Selected;

         // Only leaves whose check state differs from the saved one are recorded. Parent states
         // are not taken from the saved data but recomputed from their children below.
         if (ShowCheckboxes && !node.HasChildren && node.CheckState != treeNodeState.CheckState)
         {
            leavesWithCheckStates.Add(node[this.KeyFieldName], treeNodeState.CheckState);
         }
      });

      if (ShowCheckboxes)
      {
         // Leaves get their saved state and every parent is derived from its children. For
         // example, saved leaves Checked and Unchecked under one parent restore that parent as
         // Indeterminate.
         Utils.SetNodesCheckedFromChildren(this.treeList, n =>
         {
            var checkState = n.CheckState;
            if (leavesWithCheckStates.TryGetValue(n[this.KeyFieldName], out var savedState))
            {
               checkState = savedState;
               n.CheckState = checkState;
            }
            return checkState;
         });
         this.treeList.OptionsBehavior.AllowRecursiveNodeChecking = recursiveSetting;
      }
   }

   private void DetachEvents(IList<string> oldMaskedFields)
   {
      if (Qualara.GUI.GuiUtils.IsDesignMode())
         return;
      EventUtils.DetachListChangedEvents(oldMaskedFields, this.maskedFieldsDelegates);
      this.maskedFieldsDelegates.Clear();
   }

   private void AttachEvents(IList<string> newMaskedFields)
   {
      if (Qualara.GUI.GuiUtils.IsDesignMode())
         return;
      Qualara.Common.QualaraUtil.AddRange<Delegate>(this.maskedFieldsDelegates, EventUtils.AttachListChangedEvents(newMaskedFields, this, nameof(this.maskedFields_ListChanged)));
   }

   private void DetachEvents(System.Collections.IList oldMaskedNodes)
   {
      if (Qualara.GUI.GuiUtils.IsDesignMode())
         return;
      EventUtils.DetachListChangedEvents(oldMaskedNodes, this.maskedNodesDelegates);
      this.maskedNodesDelegates.Clear();
   }

   private void AttachEvents(System.Collections.IList newMaskedNodes)
   {
      if (Qualara.GUI.GuiUtils.IsDesignMode())
         return;
      Qualara.Common.QualaraUtil.AddRange<Delegate>(this.maskedNodesDelegates, EventUtils.AttachListChangedEvents(newMaskedNodes, this, nameof(this.maskedNodes_ListChanged)));
   }

   private TreeListColumn GetColumn(Qualara.GUI.QuickSearchGrid.FieldInfo field) => this.treeList.Columns.Cast<TreeListColumn>().FirstOrDefault(c => object.Equals(c.FieldName, field.PropertyName));

   [UsedImplicitly]
   private void maskedFields_ListChanged(object sender, ListChangedEventArgs e)
   {
      if (!ReferenceEquals(this.maskedFields, sender))
         return;
      this.CreateColumns();
   }

   [UsedImplicitly]
   private void maskedNodes_ListChanged(object sender, ListChangedEventArgs e)
   {
      if (!ReferenceEquals(this.maskedNodes, sender))
         return;
      Utils.EnableFiltering(treeList, this.maskedNodes != null && this.MaskedNodeKeys.Count > 0);
      treeList.RefreshDataSource();
   }

   private void treeList_AfterCheckNode(object sender, NodeEventArgs e)
   {
      this.OnNodeCheckedChanged(new NodeCheckedChangedEventArgs(treeList.GetDataRecordByNode(e.Node), e.Node.Checked));
   }

   private void textBoxSearch_SearchTextChanged(object sender, EventArgs e)
   {
      this.ApplyQuickFilter();
   }

   /// <summary>
   /// Hide nodes/branches of nodes that do not have values in any display field that contain the search key sequence. The search is a case-insensitive
   /// substring search. However, this means the descendants of a non-leaf node whose parent does not match the substring
   /// do not match, even if the child does; they are also hidden.
   /// </summary>
   private void ApplyQuickFilter()
   {
      if (Fields == null)
         return;

      Cursor c = this.Cursor; // this may not work when embedded in a SplitPane
      // The previous cursor is restored in the finally block, even if filtering throws.
      Cursor = Cursors.WaitCursor;
      try
      {
         var searchText = textBoxSearch.SearchText;
         // The tree's own find filter is applied first. The explicit Visible/Expanded changes
         // below then decide which branches remain.
         treeList.ApplyFindFilter(searchText);
         if (string.IsNullOrEmpty(searchText))
         {
            // An empty search makes every node visible again, but a masked one. Expansion states
            // are left as the search left them.
            using (this.PerformUpdate())
            {
               this.treeList.NodesIterator.DoOperation(node => node.Visible = this.maskedNodes == null || this.maskedNodes.Count == 0 || !this.OnMaskNode(node));
            }
         }
         else
         {
            var filterText = searchText.ToLowerInvariant();
            // Only fields that are visible and have a column are searched, so masked fields never
            // produce a match.
            var columns = Fields.Where(f => f.Visible).Select(f => treeList.Columns[f.PropertyName]).Where(col => col != null).ToList();
            var ops = new NodeOperations();
            foreach (TreeListNode node in treeList.Nodes.Cast<TreeListNode>())
            {
               ShowHideBranch(ops, node, false, filterText, columns);
            }
            if (!ops.IsEmpty)
            {
               // Children precede their parents in each list because the walk is post-order. All
               // changes run inside one update block so the tree repaints once.
               using (this.PerformUpdate())
               {
                  foreach (TreeListNode node in ops.Hide)
                  {
                     node.Visible = node.Expanded = false;
                  }
                  foreach (TreeListNode node in ops.Expand)
                  {
                     node.Visible = node.Expanded = true;
                  }
                  foreach (TreeListNode node in ops.Collapse)
                  {
                     node.Expanded = false;
                  }
                  foreach (TreeListNode node in ops.Show)
                  {
                     node.Visible = true;
                  }
               }
            }
         }
      }
      finally
      {
         Cursor = c;
      }
   }

   /// <summary>
   /// Walks the branch depth-first and only records operations; nothing is shown or hidden until
   /// ApplyQuickFilter applies the lists. Returns true when this node or any descendant matches. A
   /// masked node is hidden with its whole branch and never counts as a match.
   /// </summary>
   private bool ShowHideBranch(NodeOperations ops, TreeListNode node, bool parentMatches, string filterText, IList<TreeListColumn> columns)
   {
      if (node == null)
         return false;
      if (this.maskedNodes != null && this.maskedNodes.Count > 0 && this.OnMaskNode(node))
      {
         ops.Hide.Add(node);
         return false;
      }
      // Both sides are lowered with ToLowerInvariant, so the match is a case-insensitive substring
      // test on the displayed text of the visible columns. Example: "ACME Ltd" matches the search
      // "me l".
      bool nodeMatches = columns.Any(c => node.GetDisplayText(c).ToLowerInvariant().Contains(filterText));
      bool childMatches = false;
      // Every child is visited even after a match, so each node in the tree ends up in at least
      // one operation list.
      foreach (TreeListNode child in node.Nodes.Cast<TreeListNode>())
      {
         if (ShowHideBranch(ops, child, nodeMatches, filterText, columns))
            childMatches = true;
      }

      // Each node lands in exactly one of: Hide, Expand, Show, Show+Expand or Show+Collapse. The
      // lists never give one node conflicting instructions, whatever order they are applied in.
      if (nodeMatches)
      {
         ops.Show.Add(node);
         // A matching node with no matching descendant is collapsed. Its direct children are shown
         // but stay out of sight until the user expands it.
         if (childMatches)
            ops.Expand.Add(node);
         else
            ops.Collapse.Add(node);
      }
      else if (childMatches)
      {
         ops.Expand.Add(node);
      }
      else if (parentMatches)
      {
         // If parent matched, even though it doesn't anymore, it expands enough so that the user
         // can see it did match.
         ops.Show.Add(node);
      }
      else
      {
         ops.Hide.Add(node);
      }

      return nodeMatches || childMatches;
   }

   /// <summary>
   /// Updates the grid field widths based on the grid's current weights.
   /// </summary>
   private void UpdateGridFieldWidths()
   {
      // Can't calculate widths until the grid has been rendered at least once. Width isn't calculated if the 
      // Pixels per character isn't calculated, so check that.
      if (!this.pixelsPerCharacter.HasValue)
         return;

      if (GetFieldWeights().Count == 0)
         return;

      // Clearing handleColumnWidthChange keeps the widths set here from being recorded as manual
      // resizes by treeList_ColumnWidthChanged.
      this.handleColumnWidthChange = false;
      using (this.PerformUpdate())
      {
         foreach (GridFieldInfo gridFieldInfo in this.gridFieldList.FieldInfosToDisplay)
         {
            // The loop stops at the first field without a column; later fields keep their widths.
            if (this.treeList.Columns[gridFieldInfo.FieldName] == null)
               break;
            // The grid doesn't display stretched columns right unless we explicity set MaxWidth somewhere.
            this.treeList.Columns[gridFieldInfo.FieldName].Width = gridFieldInfo.WidthManuallyModified ?
               gridFieldInfo.Weight :
               Math.Max(gridFieldInfo.MinimumWidth, gridFieldInfo.Weight);
         }
      }
      this.handleColumnWidthChange = true;
   }

   /// <summary>
   /// Calculates the pixels per character and the minimum widths of fields with a representative sample
   /// from the tree's graphics context, then updates the column widths.
   /// </summary>
   private void TreeListOnPaint(object sender, PaintEventArgs e)
   {
      // This method will execute every time the grid is repainted, so it's clearly not ideal. However,
      // we can't know the number of pixels per character in advance since it's font-specific.
      if (this.pixelsPerCharacter.HasValue && this.fieldsToUpdateMinimumWidth.Count == 0)
         return;

      if (!this.pixelsPerCharacter.HasValue)
      {
         this.pixelsPerCharacter = TorleNex.Common.GridUtils.CalculatePixelsPerCharacter(e.Graphics, this.treeList.Font);
         gridFieldList.PixelsPerCharacter = this.pixelsPerCharacter;
      }

      // Sample widths are measured with the column's cell font and the paint's Graphics, then the
      // pending list is emptied so each sample is measured once per change.
      if (this.fieldsToUpdateMinimumWidth.Count > 0)
      {
         // If the widget doesn't calculate widths initially, the minimum widths won't ever update. Calculate them if needed.
         if (this.GetFieldWeights().Count == 0)
         {
            this.UpdateNullFieldWeights();
            gridFieldList.UpdateFields(this.Fields, maskedFieldNames: this.maskedFields);
         }

         foreach (Qualara.GUI.QuickSearchGrid.FieldInfo field in this.fieldsToUpdateMinimumWidth)
         {
            Font font = this.treeList.Columns[field.PropertyName].AppearanceCell.Font;
            gridFieldList.SetFieldMinimumWidth(field.PropertyName, GridUtils.CalculateMinimumWidthFromRepresentativeSample(field.RepresentativeSample, e.Graphics, font));
         }

         this.fieldsToUpdateMinimumWidth.Clear();
      }

      this.UpdateGridFieldWidths();
   }

   private int GetColumnsWidth()
   {
      int columnsWidth = 0;

      foreach (TreeListColumn column in treeList.Columns)
      {
         if (column.Visible)
         {
            columnsWidth += column.Width;
         }
      }

      return columnsWidth;
   }

   /// <summary>
   /// Returns pixel widths per field, or null when the tree has not painted yet or every field is
   /// masked. The caption width plus padding is the floor for each field. A null value counts as 1
   /// pixel; other values count their formatted length times pixelsPerCharacter. Example: at 7 px
   /// per character, the caption "Name" gives 4*7+5 = 33, and the value "Alexander" gives 9*7 = 63,
   /// so 63 is kept.
   /// </summary>
   private IDictionary<string, int> autoFitColumnsExecutor_Execute(IList<string> maskedFields)
   {
      if (!pixelsPerCharacter.HasValue)
         return null;

      var items = this.dataSource.Items as System.Collections.IList;
      // A null argument falls back to the control's own masked field list.
      if (maskedFields == null)
         maskedFields = this.maskedFields;

      // Test if all fields are masked and return null if so.
      if (maskedFields != null && this.Fields.All(f => maskedFields.Contains(f.PropertyName)))
         return null;

      SafeDictionary<string, int> maxSizes = new SafeDictionary<string, int>(() => 0);
      var fois = GridUtils.GetNonMaskedFields(this.dataSource.Fields, this.dataSource.OgnlExpressions, maskedFields).ToList(); // We are going to enumerate through this twice.

      foreach (
         Qualara.GUI.QuickSearchGrid.FieldInfo f in
            fois.Select(foi => foi.Field))
      {
         maxSizes[f.PropertyName] = f.Caption.Length * this.pixelsPerCharacter.Value + AUTO_SIZE_WIDTH_PADDING;
      }
      if (items == null || items.Count == 0)
         return maxSizes;

      foreach (object item in items)
      {
         foreach (var foi in fois)
         {
            object v = foi.Ognl.Get(item);
            int length = 1;
            if (v != null)
            {
               // With a ValueFormat, the length is that of string.Format("{0:<format>}", v),
               // matching how the column displays the value.
               length = string.IsNullOrEmpty(foi.Field.ValueFormat) ? v.ToString().Length : string.Format("{0:" + foi.Field.ValueFormat + "}", v).Length;
               length *= this.pixelsPerCharacter.Value;
            }
            if (length > maxSizes[foi.Field.PropertyName])
               maxSizes[foi.Field.PropertyName] = length;
         }
      }
      return maxSizes;
   }

   /// <summary>
   /// Applies the widths from the executor. A null result means nothing was measured, and only the
   /// spinner flag is reset.
   /// </summary>
   private void autoFitColumnsExecutor_Complete(IList<string> maskedFields, IDictionary<string, int> fieldWidths)
   {
      if (fieldWidths == null)
      {
         this.showSpinnerOnAutoSize = false;
         return;
      }

      // Sum up the estimated widths.
      int sumWidth = 0;

      var fieldWeights = new Dictionary<string, int>();
      using (this.PerformUpdate())
      {
         foreach (var kvp in fieldWidths)
         {
            // The added padding is required to maintain the visibility of column sort symbols,
            // as well as the expand ghost button on tree nodes
            var treeListColumnWidth = kvp.Value + AUTO_SIZE_WIDTH_PADDING;

            // Set new column width
            treeList.Columns[kvp.Key].Width = treeListColumnWidth;

            // Add to new weight dictionary
            fieldWeights.Add(kvp.Key, treeListColumnWidth);

            sumWidth += treeListColumnWidth;
         }

         // Spare space goes to the column with the highest VisibleIndex; hidden columns have a
         // negative index and are never chosen. Example: columns of 38 and 68 in a 300-pixel tree
         // leave 194, so the last column becomes 262.
         if (sumWidth < InnerGridWidth)
         {
            int lastVisibleIndex = treeList.Columns.Max(c => c.VisibleIndex);
            TreeListColumn lastVisibleColumn = treeList.Columns.FirstOrDefault(c => c.VisibleIndex == lastVisibleIndex);
            if (lastVisibleColumn != null)
            {
               var adjustedSize = lastVisibleColumn.Width + (InnerGridWidth - sumWidth);
               lastVisibleColumn.Width = adjustedSize;
               fieldWeights[lastVisibleColumn.FieldName] = adjustedSize;
               sumWidth = InnerGridWidth;
            }
         }
      }

      if (GetFieldWeights().Count > 0)
      {
         gridFieldList.SetFieldWeights(fieldWeights);

         // When the columns are wider than the tree, resize-driven width recalculation is paused
         // until the tree is wide enough again.
         if (sumWidth > InnerGridWidth)
         {
            this.adjustColumnWidthOnResize = false;
         }
      }

      this.showSpinnerOnAutoSize = false;
   }

   /// <summary>
   /// With EnableSelectedNodeClickedEvents, clicking an already selected cell raises
   /// SelectionChanged with true. The tree raises nothing itself when the selection does not
   /// change.
   /// </summary>
   private void treeList_MouseDown(object sender, MouseEventArgs e)
   {
      if (EnableSelectedNodeClickedEvents)
      {
         if (this.dataSource == null || this.dataSource.Items == null || this.dataSource.Fields == null)
            return;

         TreeListHitInfo hitinfo = treeList.CalcHitInfo(e.Location);

         if (hitinfo.HitInfoType != HitInfoType.Cell || hitinfo.Column == null || hitinfo.Node == null)
         {
            // Click is not on a cell.
            return;
         }

         if (e.Button == MouseButtons.Left)
         {
            // Check if node being clicked on is currently selected
            if (hitinfo.Node.Selected)
            {
               // Fire selection changed event to fire on selected but mouse-up (process event like a changed selection)
               this.OnSelectionChanged(new SelectedNodeEventArgs(true));
            }
         }
      }
   }

   /// <summary>
   /// Handles the MouseUp event of the treeList control.
   /// </summary>
   /// <param name="sender">The source of the event.</param>
   /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
   private void treeList_MouseUp(object sender, MouseEventArgs e)
   {
      if (this.dataSource == null || this.dataSource.Items == null || this.dataSource.Fields == null)
         return;

      TreeListHitInfo hitinfo = treeList.CalcHitInfo(e.Location);

      if (hitinfo.HitInfoType != HitInfoType.Cell || hitinfo.Column == null || hitinfo.Node == null)
      {
         // Click is not on a cell.
         return;
      }

      // A right-click focuses the node with selection handling muted, so no SelectionChanged is
      // raised before NodeRightClick, whose mouse place is in this control's coordinates (the
      // list lies below the search box), where a handler places its menu.
      if (e.Button == MouseButtons.Right)
      {
         this.handleTreeSelection = false;
         try
         {
            treeList.FocusedNode = hitinfo.Node;
         }
         finally
         {
            this.handleTreeSelection = true;
         }
         var at = PointToClient(treeList.PointToScreen(e.Location));
         this.OnNodeRightClick(new NodeRightClickEventArgs(treeList.GetDataRecordByNode(hitinfo.Node), new MouseEventArgs(e.Button, e.Clicks, at.X, at.Y, e.Delta)));
         return;
      }

      // check if col is a link type
      Qualara.GUI.QuickSearchGrid.FieldInfo field = this.dataSource.Fields[hitinfo.Column.FieldName];

      if (field == null)
         return;

      Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType widget = this.GetWidget(hitinfo.Node, field);

      // Link-like and check cells raise CellLinkClicked (the tree's editor is shown for combo boxes
      // alone, so a check cell's owner toggles it); label, none and progress cells do not.
      if (widget == Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Text ||
          widget == Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Unknown ||
          widget == Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Progress)
         return;

      // fire cell link event
      this.OnCellLinkClicked(new Common.CellLinkClickedEventArgs(field, treeList.GetDataRecordByNode(hitinfo.Node), treeList.GetNodeIndex(hitinfo.Node)));
   }

   private void treeList_MouseMove(object sender, MouseEventArgs e)
   {
      TreeListHitInfo hitinfo = treeList.CalcHitInfo(e.Location);

      if (hitinfo.HitInfoType != HitInfoType.Cell || hitinfo.Column == null || hitinfo.Node == null)
      {
         // if hittype is not a cell, return cursor and exit
         if (treeList.Cursor == Cursors.Hand)
            treeList.Cursor = Cursors.Default;

         return;
      }

      // check if col is a link type
      Qualara.GUI.QuickSearchGrid.FieldInfo field = this.dataSource.Fields[hitinfo.Column.FieldName];

      if (field == null)
      {
         // if field doesn't exist, return cursor and exit
         if (treeList.Cursor == Cursors.Hand)
            treeList.Cursor = Cursors.Default;

         return;
      }

      Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType widget = this.GetWidget(hitinfo.Node, field);

      // The hand cursor is shown only over Link, Button and Memo cells. The cursor is assigned
      // only when it actually changes.
      if (widget != Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Link &&
          widget != Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Button && widget != Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.RtfText)
      {
         // if we're not on a link or button, set cursor back to normal
         if (treeList.Cursor == Cursors.Hand)
            treeList.Cursor = Cursors.Default;

         return;
      }

      if (treeList.Cursor == Cursors.Hand)
         return;

      treeList.Cursor = Cursors.Hand;
   }

   /// <summary>
   /// A CellWidgetHandler that sets a widget wins. Otherwise the widget remembered for the focused
   /// row is used, and without a handler the field's own widget is used.
   /// </summary>
   private Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType GetWidget(TreeListNode node, Qualara.GUI.QuickSearchGrid.FieldInfo field)
   {
      if (CellWidgetHandler == null || node == null)
      {
         return field.Widget;
      }

      var e = new InternalWidgetEventArgs(node, field.PropertyName, treeList);
      CellWidgetHandler(e);

      if (e.WidgetModified)
         return e.Widget;

      return this.helper.GetFocusedRowWidget(field, node.Id);
   }

   /// <summary>
   /// The default header is drawn first, then the spinner, 9 pixels left of the right edge and
   /// vertically centered. Only headers of busy fields are drawn this way.
   /// </summary>
   private void treeList_CustomDrawColumnHeader(object sender, CustomDrawColumnHeaderEventArgs e)
   {
      TreeListColumn column = e.Column;

      if (column == null || e.ColumnType != HitInfoType.Column)
         return;
      Qualara.GUI.QuickSearchGrid.FieldInfo fi = this.Fields[column.FieldName];
      if (fi == null || fi.Busy == false)
         return;
      e.Painter.DrawObject(e.ObjectArgs);

      Rectangle rect = e.Bounds;

      this.helper.ColumnSpinnerTemplate.PaintSpinner(e.Graphics, new Point(Math.Max(rect.Left, rect.Right - 9), rect.Top + rect.Height / 2));

      e.Handled = true;
   }

   /// <summary>
   /// e.Handled = true hides the node. The check is skipped entirely when no keys are masked.
   /// </summary>
   private void treeList_FilterNode(object sender, FilterNodeEventArgs e)
   {
      if (this.maskedNodes != null && this.maskedNodes.Count > 0)
      {
         e.Handled = this.OnMaskNode(e.Node);
      }
   }

   /// <summary>
   /// Keys are matched with the list's Contains, so they must equal the key field values, type
   /// included. Without a KeyFieldName nothing is masked. A masked node is also set invisible here.
   /// </summary>
   protected virtual bool OnMaskNode(TreeListNode node)
   {
      if (!string.IsNullOrEmpty(this.treeList.KeyFieldName))
      {
         object value = node.GetValue(this.treeList.KeyFieldName);
         if ((value != null) && this.maskedNodes.Contains(value))
         {
            node.Visible = false;
            return true;
         }
      }
      return false;
   }

   /// <summary>
   /// Distributes an event to a user-defined node style event handler.
   /// </summary>
   /// <param name="sender">The source of the event.</param>
   /// <param name="e">The <see cref="GetCustomNodeCellStyleEventArgs"/> instance containing the event data.</param>
   private void treeList_NodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
   {
      if (this.CellStyleHandler != null)
      {
         this.CellStyleHandler(new NodeStyleEventArgs(e, treeList));
      }
   }

   private void treeList_SelectionChanged(object sender, EventArgs e)
   {
      // Muted during programmatic selection changes.
      if (!this.handleTreeSelection)
         return;
      // The custom Selected property of the ItemInfo objects must be updated before firing this event, so the event cannot be added directly to the treeList.
      this.OnSelectionChanged(new SelectedNodeEventArgs(false));
   }

   /// <summary>
   /// With MultiSelect and SelectOnClick, a plain click toggles the node's selection; a Ctrl+click
   /// is left to the tree. In single-select mode the node is marked selected before
   /// SelectionChanged is raised, so handlers already see it.
   /// </summary>
   private void treeList_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
   {
      if (!this.handleTreeSelection)
         return;
      if (treeList.OptionsSelection.MultiSelect)
      {
         if (SelectOnClick && e.Node != null && (Control.ModifierKeys & Keys.Control) == 0)
         {
            e.Node.Selected = !e.Node.Selected;
         }
         return;
      }
      //To be consistent with the multiselect branch, don't fire event unless necessary.
      if (e.Node != null && !e.Node.Selected)
      {
         // Selected must be updated before firing this event, so use custom event handler instead
         // of relying on the grid's FocusedRowChanged event (which fires after Selected is updated).
         e.Node.Selected = true;
      }
      this.OnSelectionChanged(new SelectedNodeEventArgs(false));
   }

   private void treeList_KeyUp(object sender, KeyEventArgs e)
   {
      // Only a bare Space key raises NodeSpacePressed, and only when a node is focused.
      if (e.Modifiers == Keys.None && e.KeyCode == Keys.Space)
      {
         var focusedNode = treeList.FocusedNode;
         if (focusedNode != null)
            this.OnNodeSpacePressed(new NodeItemEventArgs(treeList.GetDataRecordByNode(focusedNode)));
      }
   }

   /// <summary>
   /// The OGNL expression for the tooltip field is resolved once and cached until ToolTipFieldName
   /// changes. No tooltip appears when no expression has that property path.
   /// </summary>
   private void toolTipController_GetActiveObjectInfo(object sender, DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventArgs e)
   {
      if (toolTipFieldName == null && e.SelectedControl != treeList)
         return;

      if (DataSource?.OgnlExpressions == null)
         return;

      TreeListHitInfo hitinfo = treeList.CalcHitInfo(e.ControlMousePosition);
      if (hitinfo.HitInfoType != HitInfoType.Cell)
         return;

      if (this.toolTipOgnl == null)
      {
         this.toolTipOgnl = DataSource.OgnlExpressions.FirstOrDefault(o => object.Equals(toolTipFieldName, o.PropertyPath));
         if (this.toolTipOgnl == null)
            return;
      }

      string text = this.toolTipOgnl.Get(treeList.GetDataRecordByNode(hitinfo.Node))?.ToString();
      // The converter runs only on non-empty text. The tooltip allows HTML, so the text is shown
      // as HTML.
      if (!string.IsNullOrEmpty(text) && TooltipTextConverter != null)
         text = TooltipTextConverter(text);

      var setupArgs = new DevExpress.Utils.SuperToolTipSetupArgs();
      setupArgs.Contents.Text = text;
      var superToolTip = new DevExpress.Utils.SuperToolTip();
      superToolTip.Setup(setupArgs);

      e.Info = new DevExpress.Utils.ToolTipControlInfo(new DevExpress.XtraTreeList.ViewInfo.TreeListCellToolTipInfo(hitinfo.Node, hitinfo.Column, null), text)
      {
         SuperTip = superToolTip,
         ToolTipType = DevExpress.Utils.ToolTipType.SuperTip,
         AllowHtmlText = DevExpress.Utils.DefaultBoolean.True,
      };
   }

   protected virtual void OnDataSourceChanged()
   {
      this.DataSourceChanged?.Invoke(this, EventArgs.Empty);
   }

   protected virtual void OnItemsListChanged(ListChangedEventArgs e)
   {
      this.ItemsListChanged?.Invoke(this, e);
   }

   protected virtual void OnListItemPropertyChanged(TorleNex.Grid.ListItemChangedEventArgs e)
   {
      this.ListItemPropertyChanged?.Invoke(this, e);
   }

   protected virtual void OnNodeCheckedChanged(NodeCheckedChangedEventArgs e)
   {
      this.NodeCheckedChanged?.Invoke(this, e);
   }

   protected virtual void OnCellLinkClicked(Common.CellLinkClickedEventArgs e)
   {
      this.CellLinkClicked?.Invoke(this, e);
   }

   protected virtual void OnSelectionChanged(SelectedNodeEventArgs e)
   {
      this.SelectionChanged?.Invoke(this, e);
   }

   protected virtual void OnNodeSpacePressed(NodeItemEventArgs e)
   {
      this.NodeSpacePressed?.Invoke(this, e);
   }

   protected virtual void OnNodeRightClick(NodeRightClickEventArgs e)
   {
      this.NodeRightClick?.Invoke(this, e);
   }

   #region events and event accessors

   /// <summary>
   /// Fires when items are added to, removed from, or rearranged within the data source. This event will not ever
   /// fire unless the actual value of Items has a ListChanged event. 
   /// </summary>
   [Description("Fires when items are added to, removed from, or rearranged within the data source. This event will not ever fire unless the actual value of Items has a ListChanged event. ")]
   public event ListChangedEventHandler ItemsListChanged;

   /// <summary>
   /// Occurs when a single item's properties have changed.
   /// </summary>
   [Description("Fires when a single item's properties have changed.")]
   public event EventHandler<TorleNex.Grid.ListItemChangedEventArgs> ListItemPropertyChanged;

   /// <summary>
   /// Occurs when a node's checkbox has been checked or unchecked by an end-user.
   /// </summary>
   [Description("Fires when a node's checkbox has been checked or unchecked by an end-user.")]
   public event EventHandler<NodeCheckedChangedEventArgs> NodeCheckedChanged;

   /// <summary>
   /// Occurs when the user clicks a link in one of the grid cells. Links can be created by setting FieldInfo.IsLink to "true".
   /// Note that the RowIndex property of the event will always be -1.
   /// </summary>
   [Description("Occurs when the user clicks a link in one of the grid cells. Links can be created by setting FieldInfo.IsLink to \"true\". Note that the RowIndex property of the event will always be -1.")]
   public event EventHandler<Common.CellLinkClickedEventArgs> CellLinkClicked;

   /// <summary>
   /// Occurs when nodes are selected or de-selected.
   /// </summary>
   [Description("Fires when nodes are selected or de-selected.")]
   public event EventHandler<SelectedNodeEventArgs> SelectionChanged;

   /// <summary>
   /// Occurs when the spacebar is pressed while the cursor is over a node.
   /// </summary>
   [Description("Fires when the spacebar is pressed while the cursor is over a node.")]
   public event EventHandler<NodeItemEventArgs> NodeSpacePressed;

   /// <summary>
   /// Occurs when a node is right-clicked. This can be used to display a context menu.
   /// </summary>
   [Description("Fires when a node is right-clicked. This can be used to display a context menu.")]
   public event EventHandler<NodeRightClickEventArgs> NodeRightClick;

   /// <summary>
   /// This delegate is invoked when a node needs to be styled in a custom fashion.
   /// This is a delegate, NOT an event, because a node can only have one style at a time.
   /// </summary>
   [Description("This delegate is invoked when a node needs to be styled in a custom fashion. This is a delegate, NOT an event, because a node can only have one style at a time.")]
   public TorleNex.DevEx.CellStyleHandler CellStyleHandler
   {
      get
      {
         return cellStyleHandler;
      }
      // The visible rows are repainted right away so the new style shows without waiting for data
      // changes.
      set
      {
         cellStyleHandler = value;
         if (this.treeList.Nodes != null && this.treeList.Nodes.Count > 0)
         {
            int numberRows = 0;
            for (int index = treeList.TopVisibleNodeIndex; numberRows < this.treeList.VisibleNodesCount; index++)
            {
               TreeListNode n = this.treeList.GetNodeByVisibleIndex(index);
               if (n != null)
                  treeList.RefreshNode(n);
               numberRows++;
            }
         }
      }
   }

   /// <summary>
   /// This delegate is invoked to allow the programmer a chance to dynamically change a single
   /// cell from a textbox to a progress bar, link, etc.
   /// </summary>
   [Description("This delegate is invoked to allow the programmer a chance to dynamically change a single" +
                "cell from a textbox to a progress bar, link, etc.")]
   public TorleNex.DevEx.CellWidgetHandler CellWidgetHandler
   {
      get
      {
         return this.cellWidgetHandler;
      }
      set
      {
         if (this.cellWidgetHandler == value)
            return;
         this.cellWidgetHandler = value;
         // The widget remembered for the focused row came from the old handler, so it is dropped.
         this.helper.ClearFocusedRow();
      }
   }

   /// <summary>
   /// While CustomCellImagePaint has subscribers, the image list slot belongs to it and the new
   /// value is only stored.
   /// </summary>
   public object NodeImageList { get => this._nodeImageList; set { this._nodeImageList = value; if (this.customCellImagePaint == null) treeList.SelectImageList = value; } }

   public string ImageIndexFieldName { get => treeList.ImageIndexFieldName; set => treeList.ImageIndexFieldName = value; }

   /// <summary>
   /// Subscribe to this event in order to draw custom images next to node names.
   /// </summary>
   [Description("Subscribe to this event in order to draw custom icons next to node names.")]
   public event EventHandler<CustomCellImagePaintEventArgs> CustomCellImagePaint
   {
      // The first subscriber hooks the node image drawing. When no NodeImageList was set, an empty
      // ImageCollection is assigned while custom painting is active.
      add
      {
         if (this.customCellImagePaint == null)
         {
            if (this._nodeImageList == null)
               treeList.SelectImageList = new DevExpress.Utils.ImageCollection();
            treeList.CustomDrawNodeImages += this.treeList_CustomDrawNodeImages;
         }
         customCellImagePaint += value;
      }
      // The last subscriber to leave unhooks the drawing and removes the ImageCollection only if
      // no NodeImageList owns the slot.
      remove
      {
         if (this.customCellImagePaint != null)
         {
            customCellImagePaint -= value;
            if (this.customCellImagePaint == null)
            {
               treeList.CustomDrawNodeImages -= this.treeList_CustomDrawNodeImages;
               if (this._nodeImageList == null)
                  treeList.SelectImageList = null;
            }
         }
      }
   }

   /// <summary>
   /// This delegate is invoked when the grid is sorted; it can completely overwrite the
   /// usual sort settings.
   /// </summary>
   [Description("This delegate is invoked when the grid is sorted; it can completely overwrite the usual sort settings.")]
   public TorleNex.DevEx.GridSortHandler CustomSortHandler
   {
      get { return customSortHandler; }
      set
      {
         if (this.customSortHandler == value)
            return;
         this.customSortHandler = value;

         this.SetColumnSortModes();
      }
   }

   /// <summary>
   /// This delegate is invoked when the grid is sorted; it is used to determine whether a row should
   /// be pinned to the top of the grid, regardless of the sort order
   /// </summary>
   [Description("This delegate is invoked when the grid is sorted; it is used to determine whether a row should"
      + "be pinned to the top of the grid, regardless of the sort order")]
   public TorleNex.DevEx.RowPinHandler RowPinHandler
   {
      get
      {
         return rowPinHandler;
      }
      set
      {
         if (this.rowPinHandler == value)
            return;
         rowPinHandler = value;

         this.SetColumnSortModes();
      }
   }
   #endregion events and event accessors
   #region Event Args Classes...

   private class NodeCellEventArgs : ICellEventArgs
   {
      protected readonly TreeList Tree;

      public object Item => this.Tree.GetDataRecordByNode(this.node);

      public string FieldName => this.columnName;

      public string DisplayText => this.node.GetDisplayText(this.columnName);

      public object ParentNodeKey
      {
         get
         {
            var pn = this.node.ParentNode;
            return pn?.GetValue(this.Tree.KeyFieldName);
         }
      }

      public bool Selected => this.node.Selected;

      public object FieldValue => this.node.GetValue(this.columnName);

      private readonly string columnName;
      private readonly TreeListNode node;
      protected NodeCellEventArgs(TreeListNode node, string columnName, TreeList tree)
      {
         this.node = node;
         this.columnName = columnName;
         this.Tree = tree;
      }
   }

   /// <summary>
   /// The node style event arguments.
   /// </summary>
   /// <seealso cref="TorleNex.Tree.QuickSearchTreeEx.NodeCellEventArgs" />
   private class NodeStyleEventArgs : NodeCellEventArgs, ICellStyleEventArgs
   {
      private readonly GetCustomNodeCellStyleEventArgs args;

      public Font Font { get { return this.args.Appearance.Font; } set { this.args.Appearance.Font = value; } }

      public Color ForeColor { get { return this.args.Appearance.ForeColor; } set { this.args.Appearance.ForeColor = value; } }

      public Color BackColor { get { return this.args.Appearance.BackColor; } set { this.args.Appearance.BackColor = value; } }

      internal NodeStyleEventArgs(GetCustomNodeCellStyleEventArgs args, TreeList tree) : base(args.Node, args.Column.FieldName, tree)
      {
         this.args = args;
      }
   }


   /// <summary>
   /// The node widget event arguments.
   /// </summary>
   /// <seealso cref="TorleNex.Tree.QuickSearchTreeEx.NodeCellEventArgs" />
   private class NodeWidgetEventArgs : NodeCellEventArgs, ICellWidgetEventArgs
   {
      private readonly GetCustomNodeCellEditEventArgs args;
      private readonly GridSupport helper;
      private Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetSettings _widgetSettings;

      public Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType Widget
      {
         get { return this.helper.GetWidgetType(this.args.RepositoryItem); }
         // The repository item is replaced only when the widget type changes, which keeps settings
         // already on an item of the same type. On the focused row the choice is also recorded
         // with the helper.
         set
         {
            var repositoryItem = this.helper.CreateWidget(value);
            if (repositoryItem != null)
            {
               if (this.args.RepositoryItem == null || this.args.RepositoryItem.GetType() != repositoryItem.GetType())
               {
                  this.args.RepositoryItem = repositoryItem;

                  this.ApplyWidgetSettings();
               }
            }
            if (IsFocused)
            {
               this.helper.SetFocusedRowWidget(this.args.Column.FieldName, this.args.Node.Id, value);
            }
         }
      }

      public Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetSettings WidgetSettings
      {
         get
         {
            return this._widgetSettings;
         }
         set
         {
            this._widgetSettings = value;
            this.ApplyWidgetSettings();
         }
      }

      private void ApplyWidgetSettings()
      {
         if (this.args.RepositoryItem == null || this._widgetSettings == null)
            return;

         helper.ApplyWidgetSettings(args.RepositoryItem, this._widgetSettings);
      }

      public IList<string> ValueList
      {
         set
         {
            GridUtils.SetValueList(this.args.RepositoryItem, value);
         }
      }

      public bool IsFocused => this.args.Column != null && ReferenceEquals(Tree.FocusedNode, this.args.Node);

      public NodeWidgetEventArgs(GetCustomNodeCellEditEventArgs args, TreeList tree, GridSupport helper) : base(args.Node, args.Column.FieldName, tree)
      {
         this.args = args;
         this.helper = helper;
      }
   }

   /// <summary>
   /// The grid widget event arguments.
   /// </summary>
   /// <seealso cref="TorleNex.Tree.QuickSearchTreeEx.NodeCellEventArgs" />
   private class InternalWidgetEventArgs : NodeCellEventArgs, ICellWidgetEventArgs
   {
      private Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType widget;
      /// <summary>
      /// Setting Widget marks it modified, which tells GetWidget the handler made a choice; the
      /// default None is then not mistaken for one.
      /// </summary>
      public Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType Widget { get { return this.widget; } set { this.WidgetModified = true; this.widget = value; } }

      public Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetSettings WidgetSettings
      {
         get => null;
         set { }
      }

      public IList<string> ValueList { get; set; }

      public bool WidgetModified { get; private set; }

      public bool IsFocused { get; private set; }

      public InternalWidgetEventArgs(TreeListNode node, string columnName, TreeList tree) : base(node, columnName, tree)
      {
         this.widget = Qualara.GUI.QuickSearchGrid.FieldInfo.WidgetType.Unknown;
         this.WidgetModified = false;
         this.IsFocused = node.Focused;
      }
   }
   #endregion Event Args Classes...
   #region InitializeComponent
   /// <summary>
   /// Required designer variable.
   /// </summary>
   private Container components = null;

   private TableLayoutPanel layoutMain;
   private TorleNex.Common.FindPanelEx textBoxSearch;
   private Qualara.GUI.TransparentSpinnerControl mainSpinner;
   protected TreeListWithModifiedViewInfo treeList;
   private DevExpress.Utils.ToolTipController toolTipController;

   /// <summary>
   /// Clean up any resources being used.
   /// </summary>
   /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
   protected override void Dispose(bool disposing)
   {
      if (disposing && (this.components != null))
      {
         this.components.Dispose();
      }
      base.Dispose(disposing);
   }

   #region Component Designer generated code

   /// <summary>
   /// Required method for Designer support - do not modify
   /// the contents of this method with the code editor.
   /// </summary>
   private void InitializeComponent()
   {
      this.components = new System.ComponentModel.Container();
      this.treeList = new TreeListWithModifiedViewInfo();
      this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
      this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
      this.textBoxSearch = new TorleNex.Common.FindPanelEx();
      this.mainSpinner = new Qualara.GUI.TransparentSpinnerControl();
      ((System.ComponentModel.ISupportInitialize)(this.treeList)).BeginInit();
      this.layoutMain.SuspendLayout();
      this.SuspendLayout();
      // 
      // treeList
      // 
      this.treeList.Appearance.FocusedCell.ForeColor = System.Drawing.SystemColors.HighlightText;
      this.treeList.Appearance.FocusedCell.Options.UseForeColor = true;
      this.treeList.Appearance.FocusedRow.BackColor = System.Drawing.Color.DodgerBlue;
      this.treeList.Appearance.FocusedRow.ForeColor = System.Drawing.Color.White;
      this.treeList.Appearance.FocusedRow.Options.UseBackColor = true;
      this.treeList.Appearance.FocusedRow.Options.UseForeColor = true;
      this.treeList.Appearance.HideSelectionRow.BackColor = System.Drawing.Color.DodgerBlue;
      this.treeList.Appearance.HideSelectionRow.ForeColor = System.Drawing.Color.White;
      this.treeList.Appearance.HideSelectionRow.Options.UseBackColor = true;
      this.treeList.Appearance.HideSelectionRow.Options.UseForeColor = true;
      this.treeList.Appearance.SelectedRow.BackColor = System.Drawing.Color.DodgerBlue;
      this.treeList.Appearance.SelectedRow.ForeColor = System.Drawing.Color.White;
      this.treeList.Appearance.SelectedRow.Options.UseBackColor = true;
      this.treeList.Appearance.SelectedRow.Options.UseForeColor = true;
      this.treeList.Dock = System.Windows.Forms.DockStyle.Fill;
      this.treeList.KeyFieldName = "Id";
      this.treeList.Location = new System.Drawing.Point(3, 29);
      this.treeList.Name = "treeList";
      this.treeList.OptionsBehavior.AutoPopulateColumns = false;
      this.treeList.OptionsBehavior.Editable = false;
      this.treeList.OptionsCustomization.AllowFilter = false;
      this.treeList.OptionsFilter.AllowFilterEditor = false;
      this.treeList.OptionsFilter.AllowMRUFilterList = false;
      this.treeList.OptionsFind.AllowIncrementalSearch = true;
      this.treeList.OptionsFind.FindDelay = 500;
      this.treeList.OptionsFind.ShowClearButton = false;
      this.treeList.OptionsFind.ShowCloseButton = false;
      this.treeList.OptionsSelection.EnableAppearanceFocusedCell = false;
      this.treeList.OptionsView.ShowCheckBoxes = true;
      this.treeList.OptionsView.ShowIndicator = false;
      this.treeList.ParentFieldName = "ParentId";
      this.treeList.Size = new System.Drawing.Size(356, 400);
      this.treeList.TabIndex = 0;
      this.treeList.ToolTipController = this.toolTipController;
      this.treeList.CompareNodeValues += new DevExpress.XtraTreeList.CompareNodeValuesEventHandler(this.treeList_CompareNodeValues);
      this.treeList.FilterNode += new DevExpress.XtraTreeList.FilterNodeEventHandler(this.treeList_FilterNode);
      this.treeList.GetNodeDisplayValue += new DevExpress.XtraTreeList.GetNodeDisplayValueEventHandler(this.treeList_GetNodeDisplayValue);
      this.treeList.ColumnWidthChanged += new DevExpress.XtraTreeList.ColumnWidthChangedEventHandler(this.treeList_ColumnWidthChanged);
      this.treeList.CustomNodeCellEdit += new DevExpress.XtraTreeList.GetCustomNodeCellEditEventHandler(this.treeList_CustomNodeCellEdit);
      this.treeList.NodeCellStyle += new DevExpress.XtraTreeList.GetCustomNodeCellStyleEventHandler(this.treeList_NodeCellStyle);
      this.treeList.AfterCheckNode += new DevExpress.XtraTreeList.NodeEventHandler(this.treeList_AfterCheckNode);
      this.treeList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeList_FocusedNodeChanged);
      this.treeList.SelectionChanged += new System.EventHandler(this.treeList_SelectionChanged);
      this.treeList.CustomDrawColumnHeader += new DevExpress.XtraTreeList.CustomDrawColumnHeaderEventHandler(this.treeList_CustomDrawColumnHeader);
      this.treeList.Load += new System.EventHandler(this.treeList_Load);
      this.treeList.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeList_KeyUp);
      this.treeList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeList_MouseDown);
      this.treeList.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeList_MouseMove);
      this.treeList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeList_MouseUp);
      this.treeList.Resize += new System.EventHandler(this.treeList_Resize);
      // 
      // toolTipController
      // 
      this.toolTipController.AllowHtmlText = true;
      this.toolTipController.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.toolTipController_GetActiveObjectInfo);
      // 
      // layoutMain
      // 
      this.layoutMain.ColumnCount = 1;
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutMain.Controls.Add(this.treeList, 0, 1);
      this.layoutMain.Controls.Add(this.textBoxSearch, 0, 0);
      this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.layoutMain.Location = new System.Drawing.Point(0, 0);
      this.layoutMain.Name = "layoutMain";
      this.layoutMain.RowCount = 2;
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutMain.Size = new System.Drawing.Size(362, 432);
      this.layoutMain.TabIndex = 1;
      // 
      // textBoxSearch
      // 
      this.textBoxSearch.Dock = System.Windows.Forms.DockStyle.Top;
      this.textBoxSearch.Location = new System.Drawing.Point(3, 3);
      this.textBoxSearch.Name = "textBoxSearch";
      this.textBoxSearch.ShowEllipsisButton = false;
      this.textBoxSearch.Size = new System.Drawing.Size(356, 20);
      this.textBoxSearch.TabIndex = 1;
      this.textBoxSearch.SearchTextChanged += new System.EventHandler(this.textBoxSearch_SearchTextChanged);
      // 
      // mainSpinner
      // 
      this.mainSpinner.BackColor = System.Drawing.Color.Transparent;
      this.mainSpinner.FirstBladeColor = System.Drawing.Color.Black;
      this.mainSpinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
      this.mainSpinner.Location = new System.Drawing.Point(51, 54);
      this.mainSpinner.Name = "mainSpinner";
      this.mainSpinner.Size = new System.Drawing.Size(48, 41);
      this.mainSpinner.TabIndex = 2;
      this.mainSpinner.Text = "Loading...";
      this.mainSpinner.Visible = false;
      // 
      // QuickSearchTreeEx
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.mainSpinner);
      this.Controls.Add(this.layoutMain);
      this.Name = "QuickSearchTreeEx";
      this.Size = new System.Drawing.Size(362, 432);
      ((System.ComponentModel.ISupportInitialize)(this.treeList)).EndInit();
      this.layoutMain.ResumeLayout(false);
      this.ResumeLayout(false);
   }

   #endregion Component designer? generated code

   /// <summary>
   /// The node operations collected while applying the quick filter.
   /// </summary>
   private class NodeOperations
   {
      public readonly List<TreeListNode> Show;
      public readonly List<TreeListNode> Hide;
      public readonly List<TreeListNode> Expand;
      public readonly List<TreeListNode> Collapse;

      /// <summary>
      /// True when the search produced no visibility or expansion change.
      /// </summary>
      public bool IsEmpty => this.Show.Count == 0 && this.Hide.Count == 0 && this.Expand.Count == 0 && this.Collapse.Count == 0;

      public NodeOperations()
      {
         this.Show = new List<TreeListNode>();
         this.Hide = new List<TreeListNode>();
         this.Expand = new List<TreeListNode>();
         this.Collapse = new List<TreeListNode>();
      }
   }
   #endregion InitializeComponent
}
