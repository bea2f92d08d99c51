// Stand-in for the DevExpress WinForms suite (DevExpress.XtraTreeList.TreeList): a TreeView whose
// nodes are TreeListNodes, filled from a data source or by hand. See XtraTreeList.cs for its parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using DevExpress.XtraTreeList.ViewInfo;

namespace DevExpress.XtraTreeList
{
    /// <summary>A TreeView of TreeListNodes. It shows no column headers, so CustomDrawColumnHeader
    /// and ColumnWidthChanged are not raised; CustomDrawNodeImages and CustomDrawNodeCheckBox are,
    /// over the image and check box that the TreeView drew, while they have handlers. A node's text
    /// is its first visible column; the later ones are drawn beside it, sharing the tree's width by
    /// their widths, and a click on one of their cells edits it.</summary>
    public class TreeList : TreeView, ISupportInitialize
    {
        public void BeginInit() => BeginUpdate();
        public void EndInit() { ApplyOptions(); EndUpdate(); }
        private object dataSource;
        private IList list = new object[0];
        private readonly Dictionary<object, TreeListNode> nodesByKey = new Dictionary<object, TreeListNode>();
        private TreeListNode focusedNode;
        private bool syncing;
        private int sortUpdating;
        private string findText = "";
        private object selectImageList, stateImageList;
        private ToolTipController toolTipController;

        public TreeList()
        {
            Nodes = new TreeListNodes(this);
            Columns = new TreeListColumnCollection(this);
            Selection = new TreeListMultiSelection(this);
            NodesIterator = new TreeListNodesIterator(this);
            ViewInfo = CreateViewInfo();
            HideSelection = false;
            FullRowSelect = true;
            OptionsView.Changed += (s, e) => ApplyOptions();
        }

        protected virtual TreeListViewInfo CreateViewInfo() => new TreeListViewInfo(this);

        public new TreeListNodes Nodes { get; }
        internal TreeNodeCollection BaseNodes => base.Nodes;
        public TreeListColumnCollection Columns { get; }
        public TreeListMultiSelection Selection { get; }
        public TreeListNodesIterator NodesIterator { get; }
        public TreeListViewInfo ViewInfo { get; }
        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
        public TreeListOptionsFind OptionsFind { get; } = new TreeListOptionsFind();
        public TreeListOptionsFilter OptionsFilter { get; } = new TreeListOptionsFilter();
        public TreeListOptionsCustomization OptionsCustomization { get; } = new TreeListOptionsCustomization();
        /// <summary>
        /// Nothing in this class reads Appearance or LookAndFeel. Rows are painted with the
        /// TreeView's own Font, ForeColor and selection colours, unlike DevExpress, where these
        /// appearances style the rows, cells and focused node.
        /// </summary>
        public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public string KeyFieldName { get; set; } = "ID";
        public string ParentFieldName { get; set; } = "ParentID";
        public string ImageIndexFieldName { get; set; } = "";
        public string CheckBoxFieldName { get; set; } = "";
        public object RootValue { get; set; }
        public TreeListColumn FocusedColumn { get; set; }
        public IList<TreeListColumn> VisibleColumns => Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
        public int SortedColumnCount => SortedColumns.Count;

        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event EventHandler SelectionChanged;
        public event NodeEventHandler AfterCheckNode;
        public event NodeEventHandler NodeChanged;
        public event FilterNodeEventHandler FilterNode;
        public event GetNodeDisplayValueEventHandler GetNodeDisplayValue;
        public event GetCustomNodeCellStyleEventHandler NodeCellStyle;
        public event GetCustomNodeCellEditEventHandler CustomNodeCellEdit;
        public event CompareNodeValuesEventHandler CompareNodeValues;
        public event ColumnWidthChangedEventHandler ColumnWidthChanged;
        private CustomDrawNodeCheckBoxEventHandler customDrawNodeCheckBox;
        private CustomDrawNodeImagesEventHandler customDrawNodeImages;

        public event CustomDrawNodeCheckBoxEventHandler CustomDrawNodeCheckBox
        {
            add { customDrawNodeCheckBox += value; UpdateDrawMode(); }
            remove { customDrawNodeCheckBox -= value; UpdateDrawMode(); }
        }

        public event CustomDrawNodeImagesEventHandler CustomDrawNodeImages
        {
            add { customDrawNodeImages += value; UpdateDrawMode(); }
            remove { customDrawNodeImages -= value; UpdateDrawMode(); }
        }

        private void UpdateDrawMode()
        {
            var mode = customDrawNodeImages != null || customDrawNodeCheckBox != null || VisibleColumns.Count > 1 ? TreeViewDrawMode.OwnerDrawText : TreeViewDrawMode.Normal;
            if (DrawMode != mode) DrawMode = mode;
        }

        /// <summary>The TreeView draws the node; then the image left of the text, and the check box
        /// left of that, are handed to the custom draw events.</summary>
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            e.DrawDefault = true;
            // Mono draws a focused tree's selected node in the highlight text colour with no highlight under it
            if ((e.State & TreeNodeStates.Selected) != 0 && Focused) e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
            base.OnDrawNode(e);
            if (!(e.Node is TreeListNode node) || e.Bounds.IsEmpty) return;
            var cache = new GraphicsCache(e.Graphics);
            int right = e.Bounds.X;
            if (ImageList != null)
            {
                var size = ImageList.ImageSize;
                var rect = new Rectangle(right - size.Width - 1, e.Bounds.Y + (e.Bounds.Height - size.Height) / 2, size.Width, size.Height);
                right = rect.X;
                if (customDrawNodeImages != null)
                {
                    var args = new CustomDrawNodeImagesEventArgs(cache, rect, () => DrawNodeImage(e.Graphics, node, rect), node) { SelectRect = rect };
                    customDrawNodeImages(this, args);
                }
            }
            if (CheckBoxes && customDrawNodeCheckBox != null)
            {
                var rect = new Rectangle(right - 16, e.Bounds.Y + (e.Bounds.Height - 13) / 2, 13, 13);
                CustomDrawNodeCheckBoxEventArgs args = null;
                args = new CustomDrawNodeCheckBoxEventArgs(cache, rect, () => DrawNodeCheckBox(e.Graphics, node, rect, args.ObjectArgs.State), node);
                customDrawNodeCheckBox(this, args);
            }
            var columns = VisibleColumns;
            for (int i = 1; i < columns.Count; i++)
            {
                var cell = CellBounds(columns, i, e.Bounds);
                if (CellEdit(node, columns[i]) is RepositoryItemCheckEdit)
                {
                    var box = new Rectangle(cell.X + 2, cell.Y + (cell.Height - 13) / 2, 13, 13);
                    var value = node.GetValue(columns[i]);
                    if (value == null) ControlPaint.DrawMixedCheckBox(e.Graphics, box, ButtonState.Checked);
                    else ControlPaint.DrawCheckBox(e.Graphics, box, value is true ? ButtonState.Checked : ButtonState.Normal);
                }
                else TextRenderer.DrawText(e.Graphics, GetNodeDisplayText(node, columns[i]), Font, cell, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>The cell of the index'th visible column in a row: the columns share the tree's width by their widths.</summary>
        private Rectangle CellBounds(IList<TreeListColumn> columns, int index, Rectangle row)
        {
            int total = Math.Max(1, columns.Sum(c => c.Width)), before = columns.Take(index).Sum(c => c.Width);
            // Column widths act only as shares of the client width here, so a row never scrolls
            // sideways. This is unlike DevExpress, where with OptionsView.AutoWidth off each
            // column keeps its own width.
            int left = ClientSize.Width * before / total, right = ClientSize.Width * (before + columns[index].Width) / total;
            return new Rectangle(left, row.Y, right - left, row.Height);
        }

        private TreeListColumn ColumnAt(int x)
        {
            var columns = VisibleColumns;
            for (int i = columns.Count - 1; i > 0; i--) if (x >= CellBounds(columns, i, Rectangle.Empty).X) return columns[i];
            return columns.FirstOrDefault() ?? Columns.FirstOrDefault();
        }

        /// <summary>A cell's editor: its column's, or the one CustomNodeCellEdit gives.</summary>
        private RepositoryItem CellEdit(TreeListNode node, TreeListColumn column)
        {
            if (CustomNodeCellEdit == null || column == null) return column?.ColumnEdit;
            var e = new GetCustomNodeCellEditEventArgs(node, column, column.ColumnEdit);
            CustomNodeCellEdit(this, e);
            return e.RepositoryItem;
        }

        /// <summary>A click on a cell of a later column focuses its node and, unless ShowingEditor cancels,
        /// shows a combo box editor over it, whose choice is the cell's value.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var hit = CalcHitInfo(e.Location);
            var columns = VisibleColumns;
            if (e.Button != MouseButtons.Left || hit.HitInfoType != HitInfoType.Cell || columns.IndexOf(hit.Column) < 1) return;
            TreeListNode node = hit.Node;
            TreeListColumn column = hit.Column;
            FocusedNode = node;
            FocusedColumn = column;
            var c = new CancelEventArgs(!OptionsBehavior.Editable || OptionsBehavior.ReadOnly || !column.OptionsColumn.AllowEdit || column.OptionsColumn.ReadOnly);
            ShowingEditor?.Invoke(this, c);
            // Only a RepositoryItemComboBox gets an editor over a later column's cell. Any other
            // editor opens nothing, and a click on a check edit cell does not toggle it, unlike
            // DevExpress, which shows the column's in-place editor of any kind.
            if (c.Cancel || !(CellEdit(node, column) is RepositoryItemComboBox edit)) return;
            var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Font = Font, Bounds = CellBounds(columns, columns.IndexOf(column), node.Bounds) };
            combo.Items.AddRange(edit.Items.ToArray());
            combo.SelectedItem = node.GetValue(column);
            combo.SelectedIndexChanged += (s, a) => SetNodeValue(node, column, combo.SelectedItem);
            combo.LostFocus += (s, a) => BeginInvoke(() => { Controls.Remove(combo); combo.Dispose(); });
            Controls.Add(combo);
            combo.Focus();
        }

        private void DrawNodeImage(Graphics g, TreeListNode node, Rectangle rect)
        {
            int index = node.IsSelected && node.SelectedImageIndex >= 0 ? node.SelectedImageIndex : node.ImageIndex;
            if (ImageList != null && index >= 0 && index < ImageList.Images.Count) g.DrawImage(ImageList.Images[index], rect);
        }

        private static void DrawNodeCheckBox(Graphics g, TreeListNode node, Rectangle rect, DevExpress.Utils.Drawing.ObjectState state)
        {
            // Indeterminate draws as an unchecked box here, unlike DevExpress, which draws a
            // mixed-state box for it.
            var look = node.CheckState == CheckState.Checked ? ButtonState.Checked : ButtonState.Normal;
            if ((state & DevExpress.Utils.Drawing.ObjectState.Disabled) != 0) look |= ButtonState.Inactive;
            ControlPaint.DrawCheckBox(g, rect, look | ButtonState.Flat);
        }
        public event CustomDrawColumnHeaderEventHandler CustomDrawColumnHeader;
        public event CustomColumnDataEventHandler CustomUnboundColumnData;
        public event CancelEventHandler ShowingEditor;
        public event EventHandler NodesReloaded;
        public event EventHandler Load;

        public object SelectImageList { get => selectImageList; set { selectImageList = value; ImageList = ToImageList(value); } }
        /// <summary>
        /// The state image list is only stored and never drawn, unlike DevExpress, which shows each
        /// node's state image beside its select image. Here the TreeView's own state images carry
        /// the check boxes.
        /// </summary>
        public new object StateImageList { get => stateImageList; set => stateImageList = value; }

        private static ImageList ToImageList(object images)
        {
            if (images is ImageList l) return l;
            if (images is ImageCollection c) { var il = new ImageList { ImageSize = c.ImageSize, ColorDepth = ColorDepth.Depth32Bit }; foreach (var i in c.Images) il.Images.Add(i); return il; }
            return null;
        }

        public ToolTipController ToolTipController
        {
            get => toolTipController;
            set { toolTipController?.RemoveClientControl(this); toolTipController = value; value?.AddClientControl(this); }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            ApplyOptions();
            Load?.Invoke(this, EventArgs.Empty);
        }

        private void ApplyOptions()
        {
            LabelEdit = OptionsBehavior.Editable && !OptionsBehavior.ReadOnly;
            CheckBoxes = OptionsView.ShowCheckBoxes;
            ShowRootLines = OptionsView.ShowRoot;
            ShowPlusMinus = OptionsView.ShowButtons;
            ShowLines = OptionsView.ShowTreeLines;
            if (CheckBoxes) foreach (var n in TreeListNodesIterator.All(Nodes)) ShowCheck(n);
        }

        // ---------------------------------------------------------------- data

        public object DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource is IBindingList old) old.ListChanged -= OnListChanged;
                dataSource = value;
                if (dataSource is IBindingList b) b.ListChanged += OnListChanged;
                RefreshDataSource();
            }
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && e.NewIndex >= 0 && e.NewIndex < list.Count)
            {
                var node = TreeListNodesIterator.All(Nodes).FirstOrDefault(n => n.Record == list[e.NewIndex]);
                if (node != null) { RefreshNode(node); return; }
            }
            RefreshDataSource();
        }

        /// <summary>Builds the nodes from the data source again, keeping the expanded, checked and focused nodes by key.</summary>
        public void RefreshDataSource()
        {
            if (dataSource == null && Nodes.Count > 0 && list.Count == 0) return;
            var expanded = new HashSet<object>(TreeListNodesIterator.All(Nodes).Where(n => n.Expanded).Select(KeyOf).Where(k => k != null));
            var focusedKey = focusedNode == null ? null : KeyOf(focusedNode);
            var selectedKeys = new HashSet<object>(Selection.Select(KeyOf).Where(k => k != null));
            var checks = new Dictionary<object, CheckState>();
            foreach (var n in TreeListNodesIterator.All(Nodes)) if (KeyOf(n) is object k) checks[k] = n.CheckState;

            BeginUpdate();
            syncing = true;
            try
            {
                Selection.Clear();
                focusedNode = null;
                Nodes.Clear();
                nodesByKey.Clear();
                list = dataSource == null ? new object[0] : dataSource is IListSource ls ? ls.GetList() : dataSource as IList ?? (dataSource as IEnumerable)?.Cast<object>().ToList() ?? (IList)new object[0];
                if (OptionsBehavior.AutoPopulateColumns && Columns.Count == 0 && dataSource != null) PopulateColumns();
                bool hierarchical = HasField(KeyFieldName) && HasField(ParentFieldName);
                var created = new List<TreeListNode>();
                foreach (var record in list)
                {
                    var node = new TreeListNode(this, record);
                    created.Add(node);
                    var key = hierarchical || HasField(KeyFieldName) ? XtraEditors.Repository.DataMembers.GetValue(record, KeyFieldName) : null;
                    if (key != null && !nodesByKey.ContainsKey(key)) nodesByKey[key] = node;
                }
                foreach (var node in created)
                {
                    TreeListNode parent = null;
                    if (hierarchical)
                    {
                        var parentKey = XtraEditors.Repository.DataMembers.GetValue(node.Record, ParentFieldName);
                        if (parentKey != null && !Equals(parentKey, RootValue) && nodesByKey.TryGetValue(parentKey, out var p) && p != node && !IsAncestor(node, p)) parent = p;
                    }
                    (parent?.Nodes ?? Nodes).Add(node);
                    if (HasField(ImageIndexFieldName) && XtraEditors.Repository.DataMembers.GetValue(node.Record, ImageIndexFieldName) is int image) node.ImageIndex = node.SelectedImageIndex = image;
                    if (HasField(CheckBoxFieldName) && XtraEditors.Repository.DataMembers.GetValue(node.Record, CheckBoxFieldName) is bool check) node.SetCheckStateSilently(check ? CheckState.Checked : CheckState.Unchecked);
                }
                SortNodes();
                FilterNodes();
                foreach (var n in TreeListNodesIterator.All(Nodes))
                {
                    var key = KeyOf(n);
                    if (key == null) continue;
                    if (checks.TryGetValue(key, out var state) && !HasField(CheckBoxFieldName)) n.SetCheckStateSilently(state);
                    if (expanded.Contains(key)) n.Expand();
                    if (selectedKeys.Contains(key)) Selection.Add(n);
                }
                RefreshTexts();
            }
            finally { syncing = false; EndUpdate(); }
            var focus = focusedKey != null && nodesByKey.TryGetValue(focusedKey, out var f) ? f : null;
            if (focus != null) FocusedNode = focus;
            NodesReloaded?.Invoke(this, EventArgs.Empty);
        }

        private static bool IsAncestor(TreeListNode node, TreeListNode candidate)
        {
            for (var p = candidate; p != null; p = p.ParentNode) if (p == node) return true;
            return false;
        }

        private bool HasField(string field)
        {
            if (string.IsNullOrEmpty(field) || list.Count == 0) return false;
            var first = list[0];
            if (first is System.Data.DataRowView drv) return drv.Row.Table.Columns.Contains(field);
            return TypeDescriptor.GetProperties(first).Find(field.Split('.')[0], false) != null;
        }

        private object KeyOf(TreeListNode node) => node.Record != null && HasField(KeyFieldName) ? XtraEditors.Repository.DataMembers.GetValue(node.Record, KeyFieldName) : node.Id;

        public void PopulateColumns()
        {
            Columns.Clear();
            int i = 0;
            foreach (var name in XtraEditors.Repository.DataMembers.GetNames(dataSource))
            {
                bool service = name == KeyFieldName || name == ParentFieldName || name == ImageIndexFieldName;
                var c = Columns.AddField(name);
                if (!service || OptionsBehavior.PopulateServiceColumns) c.VisibleIndex = i++;
            }
        }

        public object GetDataRecordByNode(TreeListNode node) => node?.Record ?? node?.values;
        public TreeListNode FindNodeByKeyID(object key) => key != null && nodesByKey.TryGetValue(key, out var n) ? n : TreeListNodesIterator.All(Nodes).FirstOrDefault(x => Equals(KeyOf(x), key));
        public TreeListNode FindNodeByID(int id) => TreeListNodesIterator.All(Nodes).FirstOrDefault(n => n.Id == id);
        public TreeListNode FindNodeByFieldValue(string fieldName, object value) => TreeListNodesIterator.All(Nodes).FirstOrDefault(n => Equals(n.GetValue(fieldName), value));

        /// <summary>Adds a node with these values (an object[] of column values, or a record) under a parent.</summary>
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
        {
            var nodes = parentNode?.Nodes ?? Nodes;
            return nodes.Add(nodeData);
        }

        public TreeListNode AppendNode(object nodeData, int parentNodeId) => AppendNode(nodeData, FindNodeByID(parentNodeId));

        internal object GetNodeValue(TreeListNode node, TreeListColumn column, string field)
        {
            if (column != null && column.UnboundType != Data.UnboundColumnType.Bound)
            {
                var e = new CustomColumnDataEventArgs(column, node, node.Record, null, true);
                CustomUnboundColumnData?.Invoke(this, e);
                return e.Value;
            }
            if (node.values != null)
            {
                int i = column?.AbsoluteIndex ?? -1;
                return i >= 0 && i < node.values.Length ? node.values[i] : null;
            }
            return XtraEditors.Repository.DataMembers.GetValue(node.Record, column?.FieldName ?? field);
        }

        internal void SetNodeValue(TreeListNode node, TreeListColumn column, object value)
        {
            if (column == null) return;
            if (node.values != null)
            {
                int i = column.AbsoluteIndex;
                var values = node.values;
                if (i >= values.Length) { Array.Resize(ref values, Columns.Count); node.values = values; }
                values[i] = value;
            }
            else if (column.UnboundType != Data.UnboundColumnType.Bound) CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, node, node.Record, value, false));
            else XtraEditors.Repository.DataMembers.SetValue(node.Record, column.FieldName, value);
            RefreshNode(node);
            NodeChanged?.Invoke(this, new NodeEventArgs(node));
        }

        /// <summary>A cell's text: the value from GetNodeDisplayValue, through the cell's editor or the column's format; an image has none.</summary>
        internal string GetNodeDisplayText(TreeListNode node, TreeListColumn column)
        {
            var value = GetNodeValue(node, column, null);
            if (GetNodeDisplayValue != null)
            {
                var e = new GetNodeDisplayValueEventArgs(node, column, value);
                GetNodeDisplayValue(this, e);
                value = e.Value;
            }
            if (value is Image) return "";
            var edit = CellEdit(node, column);
            if (edit != null && !(edit is RepositoryItemCheckEdit)) return edit.GetDisplayText(value);
            return column == null ? Convert.ToString(value) : column.Format.GetDisplayText(value);
        }

        /// <summary>The node shows the text of its first visible column; the later ones are drawn.</summary>
        private void ShowNode(TreeListNode node)
        {
            var columns = VisibleColumns;
            string text;
            if (columns.Count == 0) text = node.values != null ? string.Join("  ", node.values.Select(Convert.ToString)) : Convert.ToString(node.Record);
            else text = GetNodeDisplayText(node, columns[0]) ?? "";
            if (node.Text != text) node.Text = text;
            if (columns.Count > 1) Invalidate();
            if (NodeCellStyle != null && columns.Count > 0)
            {
                var appearance = new AppearanceObject();
                // NodeCellStyle is raised once per node, for the first visible column only, and
                // its colours and font go to the whole row. DevExpress raises it for each cell and
                // styles that cell alone.
                NodeCellStyle(this, new GetCustomNodeCellStyleEventArgs(node, columns[0], appearance));
                node.ForeColor = appearance.Options.UseForeColor ? appearance.ForeColor : Color.Empty;
                if (!Selection.Contains(node) || !OptionsSelection.MultiSelect) node.BackColor = appearance.Options.UseBackColor ? appearance.BackColor : Color.Empty;
                node.NodeFont = appearance.Options.UseFont ? appearance.Font : null;
            }
            ShowCheck(node);
        }

        internal void RefreshTexts()
        {
            if (syncing && Nodes.Count == 0) return;
            UpdateDrawMode();
            BeginUpdate();
            try { foreach (var n in TreeListNodesIterator.All(Nodes)) ShowNode(n); }
            finally { EndUpdate(); }
        }

        public void RefreshNode(TreeListNode node) { if (node != null) ShowNode(node); }
        public void InvalidateColumnHeader(TreeListColumn column) => Invalidate();
        /// <summary>
        /// Widths fit the captions alone, plus 16 pixels, unlike DevExpress, which also measures
        /// the cells' contents.
        /// </summary>
        public void BestFitColumns() { foreach (var c in VisibleColumns) c.Width = Math.Max(c.MinWidth, TextRenderer.MeasureText(c.Caption, Font).Width + 16); }

        /// <summary>Editing a node's text edits its first visible column; ShowingEditor may cancel it.</summary>
        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);
            var column = VisibleColumns.FirstOrDefault();
            var c = new CancelEventArgs(column == null || !column.OptionsColumn.AllowEdit || column.OptionsColumn.ReadOnly);
            FocusedColumn = column;
            ShowingEditor?.Invoke(this, c);
            e.CancelEdit = c.Cancel;
        }

        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            var column = VisibleColumns.FirstOrDefault();
            if (e.CancelEdit || e.Label == null || column == null || !(e.Node is TreeListNode node)) return;
            e.CancelEdit = true;
            SetNodeValue(node, column, e.Label);
        }

        // ---------------------------------------------------------------- nodes in the TreeView

        internal void OnNodeAdded(TreeListNode node)
        {
            foreach (var n in new[] { node }.Concat(TreeListNodesIterator.All(node.Nodes))) n.TreeListOwner = this;
            if (node.Visible) InsertVisual(node);
            foreach (var n in new[] { node }.Concat(TreeListNodesIterator.All(node.Nodes))) if (!syncing) ShowNode(n);
        }

        internal void OnNodeRemoved(TreeListNode node)
        {
            foreach (var n in new[] { node }.Concat(TreeListNodesIterator.All(node.Nodes)))
            {
                Selection.RemoveSilently(n);
                if (n == focusedNode) focusedNode = null;
            }
        }

        internal void OnNodesCleared(TreeListNodes nodes)
        {
            if (nodes == Nodes) { base.Nodes.Clear(); Selection.Clear(); focusedNode = null; }
            else ((TreeNode)nodes.ParentNode).Nodes.Clear();
        }

        /// <summary>Puts a node into its parent's TreeNode collection, after its visible siblings before it.</summary>
        private void InsertVisual(TreeListNode node)
        {
            var owner = node.Owner;
            var view = node.ParentNode != null ? ((TreeNode)node.ParentNode).Nodes : base.Nodes;
            if (owner == null || node.TreeView == this || (node.ParentNode != null && node.Parent == node.ParentNode)) return;
            int index = 0;
            foreach (var sibling in owner) { if (sibling == node) break; if (sibling.Visible) index++; }
            view.Insert(Math.Min(index, view.Count), node);
        }

        internal void OnNodeVisibilityChanged(TreeListNode node)
        {
            if (node.Visible) InsertVisual(node);
            else node.Remove();
        }

        internal void ShowCheck(TreeListNode node)
        {
            // The TreeView's check box holds only checked or not, so an Indeterminate node shows
            // unchecked, unlike DevExpress, which shows a third, mixed state.
            bool check = node.CheckState == CheckState.Checked;
            if (((TreeNode)node).Checked == check) return;
            bool old = syncing;
            syncing = true;
            try { ((TreeNode)node).Checked = check; }
            finally { syncing = old; }
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            if (syncing || !(e.Node is TreeListNode node)) return;
            var next = ((TreeNode)node).Checked ? CheckState.Checked : CheckState.Unchecked;
            SetNodeCheckState(node, next, OptionsBehavior.AllowRecursiveNodeChecking);
            AfterCheckNode?.Invoke(this, new NodeEventArgs(node));
        }

        /// <summary>Sets a node's check state; recursive, its children take it and its parents follow their children.</summary>
        public void SetNodeCheckState(TreeListNode node, CheckState state, bool recursive)
        {
            if (node == null) return;
            node.CheckState = state;
            if (!recursive) return;
            foreach (var child in TreeListNodesIterator.All(node.Nodes)) child.CheckState = state;
            for (var p = node.ParentNode; p != null; p = p.ParentNode)
            {
                bool all = p.Nodes.All(c => c.CheckState == CheckState.Checked), none = p.Nodes.All(c => c.CheckState == CheckState.Unchecked);
                p.CheckState = all ? CheckState.Checked : none ? CheckState.Unchecked : CheckState.Indeterminate;
            }
        }

        public void SetNodeCheckState(TreeListNode node, CheckState state) => SetNodeCheckState(node, state, false);
        public void UncheckAll() { foreach (var n in TreeListNodesIterator.All(Nodes)) n.CheckState = CheckState.Unchecked; }

        // ---------------------------------------------------------------- focus and selection

        public TreeListNode FocusedNode
        {
            get => focusedNode;
            set
            {
                if (value == focusedNode) return;
                var old = focusedNode;
                focusedNode = value;
                bool was = syncing;
                syncing = true;
                try { SelectedNode = value; }
                finally { syncing = was; }
                if (!OptionsSelection.MultiSelect || (ModifierKeys & (Keys.Control | Keys.Shift)) == 0) Selection.Set(value);
                FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, value));
            }
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (syncing) return;
            var node = e.Node as TreeListNode;
            if (OptionsSelection.MultiSelect && node != null && (ModifierKeys & Keys.Control) != 0)
            {
                if (Selection.Contains(node)) Selection.Remove(node); else Selection.Add(node);
            }
            FocusedNode = node;
        }

        internal void OnSelectionChangedInternal(TreeListNode node, bool selected)
        {
            if (node != null) ShowSelection(node);
            else foreach (var n in Selection) ShowSelection(n);
            // a single-selection tree tells of its selection through FocusedNodeChanged alone
            if (!syncing && OptionsSelection.MultiSelect) SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void ShowSelection(TreeListNode node)
        {
            if (!OptionsSelection.MultiSelect) return;
            bool selected = Selection.Contains(node);
            node.BackColor = selected ? SystemColors.Highlight : Color.Empty;
            node.ForeColor = selected ? SystemColors.HighlightText : Color.Empty;
        }

        public void SelectAll() { foreach (var n in TreeListNodesIterator.All(Nodes)) Selection.Add(n); }

        // ---------------------------------------------------------------- visible order

        private IEnumerable<TreeListNode> VisibleNodes()
        {
            for (var n = base.Nodes.Count > 0 ? base.Nodes[0] : null; n != null; n = n.NextVisibleNode)
                if (n is TreeListNode t) yield return t;
        }

        public int VisibleNodesCount => VisibleNodes().Count();
        public TreeListNode GetNodeByVisibleIndex(int index) => index < 0 ? null : VisibleNodes().Skip(index).FirstOrDefault();
        public int GetVisibleIndexByNode(TreeListNode node) { int i = 0; foreach (var n in VisibleNodes()) { if (n == node) return i; i++; } return -1; }
        public int GetNodeIndex(TreeListNode node) => node?.Owner?.IndexOf(node) ?? -1;
        public void MakeNodeVisible(TreeListNode node) => node?.EnsureVisible();

        public int TopVisibleNodeIndex
        {
            get => TopNode is TreeListNode t ? GetVisibleIndexByNode(t) : 0;
            set { var n = GetNodeByVisibleIndex(value); if (n != null) TopNode = n; }
        }

        /// <summary>What is at a point: the node's text and the space right of it are cells, in the column at the point.</summary>
        public TreeListHitInfo CalcHitInfo(Point pt)
        {
            var hit = HitTest(pt);
            var result = new TreeListHitInfo { HitPoint = pt, Node = hit.Node as TreeListNode };
            switch (hit.Location)
            {
                case TreeViewHitTestLocations.Label:
                // The node's image counts as a cell here, unlike DevExpress, which reports
                // HitInfoType.SelectImage for a point on it.
                case TreeViewHitTestLocations.Image:
                case TreeViewHitTestLocations.RightOfLabel:
                    result.HitInfoType = HitInfoType.Cell; result.Column = ColumnAt(pt.X); break;
                case TreeViewHitTestLocations.StateImage: result.HitInfoType = HitInfoType.NodeCheckBox; break;
                case TreeViewHitTestLocations.PlusMinus: result.HitInfoType = HitInfoType.Button; break;
                case TreeViewHitTestLocations.Indent: result.HitInfoType = HitInfoType.Row; break;
                default: result.HitInfoType = result.Node != null ? HitInfoType.Row : ClientRectangle.Contains(pt) ? HitInfoType.Empty : HitInfoType.None; break;
            }
            if (result.Node != null) result.RowInfo = ViewInfo.CalcRowInfo(result.Node);
            return result;
        }

        // ---------------------------------------------------------------- sort and filter

        private List<TreeListColumn> SortedColumns => Columns.Where(c => c.SortOrder != SortOrder.None).OrderBy(c => c.SortIndex < 0 ? int.MaxValue : c.SortIndex).ToList();
        public TreeListColumn GetSortColumn(int index) { var s = SortedColumns; return index >= 0 && index < s.Count ? s[index] : null; }
        public void BeginSort() => sortUpdating++;
        public void EndSort() { if (--sortUpdating <= 0) { sortUpdating = 0; ApplySort(); } }
        public void ClearSorting() { foreach (var c in Columns) c.SortOrder = SortOrder.None; ApplySort(); }

        private void ApplySort()
        {
            if (sortUpdating > 0) return;
            BeginUpdate();
            try { SortNodes(); RebuildView(); }
            finally { EndUpdate(); }
        }

        private void SortNodes()
        {
            var sorts = SortedColumns;
            if (sorts.Count == 0) return;
            Sort(Nodes, sorts);
        }

        private void Sort(TreeListNodes nodes, List<TreeListColumn> sorts)
        {
            nodes.Sort((a, b) =>
            {
                foreach (var c in sorts)
                {
                    var va = a.GetValue(c); var vb = b.GetValue(c);
                    int r = CompareValues(va, vb);
                    if (CompareNodeValues != null && c.SortMode == XtraGrid.ColumnSortMode.Custom)
                    {
                        var e = new CompareNodeValuesEventArgs(a, b, va, vb, c, c.SortOrder) { Result = r };
                        CompareNodeValues(this, e);
                        r = e.Result;
                    }
                    if (c.SortOrder == SortOrder.Descending) r = -r;
                    if (r != 0) return r;
                }
                return a.Id.CompareTo(b.Id);
            });
            foreach (var n in nodes) Sort(n.Nodes, sorts);
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null || a == DBNull.Value) return b == null || b == DBNull.Value ? 0 : -1;
            if (b == null || b == DBNull.Value) return 1;
            if (a is IComparable ca && a.GetType() == b.GetType()) return ca.CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }

        /// <summary>Puts every visible node into the TreeView again in the nodes' order, keeping expansion.</summary>
        private void RebuildView()
        {
            var expanded = TreeListNodesIterator.All(Nodes).Where(n => n.IsExpanded).ToList();
            bool was = syncing;
            syncing = true;
            try
            {
                base.Nodes.Clear();
                foreach (var n in TreeListNodesIterator.All(Nodes)) ((TreeNode)n).Nodes.Clear();
                AddVisual(Nodes, base.Nodes);
                foreach (var n in expanded) n.Expand();
                if (focusedNode != null && focusedNode.TreeView == this) SelectedNode = focusedNode;
            }
            finally { syncing = was; }
        }

        private static void AddVisual(TreeListNodes nodes, TreeNodeCollection view)
        {
            foreach (var n in nodes)
            {
                if (!n.Visible) continue;
                view.Add(n);
                AddVisual(n.Nodes, ((TreeNode)n).Nodes);
            }
        }

        /// <summary>Shows only the nodes that hold the text, with their parents.</summary>
        public void ApplyFindFilter(string text)
        {
            // No find panel is shown here, whatever OptionsFind holds, and the filter changes only
            // through this call. In DevExpress, the find panel sets it as the user types.
            findText = text ?? "";
            BeginUpdate();
            try { FilterNodes(); RebuildView(); }
            finally { EndUpdate(); }
        }

        public void FilterNodes() => FilterNodes(Nodes);

        private bool FilterNodes(TreeListNodes nodes)
        {
            bool any = false;
            foreach (var n in nodes)
            {
                bool childVisible = FilterNodes(n.Nodes);
                bool visible;
                var e = new FilterNodeEventArgs(n);
                if (OptionsBehavior.EnableFiltering && FilterNode != null) FilterNode(this, e);
                if (e.Handled) visible = n.Visible;
                else
                {
                    visible = string.IsNullOrEmpty(findText) || childVisible
                        || (n.Text ?? "").IndexOf(findText, StringComparison.CurrentCultureIgnoreCase) >= 0
                        || Columns.Any(c => (GetNodeDisplayText(n, c) ?? "").IndexOf(findText, StringComparison.CurrentCultureIgnoreCase) >= 0);
                    n.SetVisibleSilently(visible);
                }
                any |= visible;
            }
            return any;
        }
    }
}
