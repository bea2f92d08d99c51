// Stand-in for the DevExpress WinForms suite (DevExpress.XtraTreeList): the TreeList is a TreeView
// whose nodes are TreeListNodes, built from a data source through KeyFieldName and ParentFieldName
// (or added by hand), with columns that give each node its values and text, check states, a
// selection, sorting and filtering. A node shows its visible columns' values, each in its column.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using DevExpress.XtraTreeList.ViewInfo;

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>A node: its data record (or values), check state, and child nodes.</summary>
    public class TreeListNode : TreeNode
    {
        private static int nextId;
        private CheckState checkState;
        private bool visible = true;
        internal object[] values;

        public TreeListNode() { Id = nextId++; Nodes = new TreeListNodes(this); }
        internal TreeListNode(TreeList tree, object record) : this() { TreeListOwner = tree; Record = record; }

        public int Id { get; }
        public TreeList TreeListOwner { get; internal set; }
        public TreeList TreeList => TreeListOwner;
        public object Record { get; internal set; }
        public new TreeListNodes Nodes { get; }
        public TreeListNode ParentNode { get; internal set; }
        public TreeListNodes Owner => ParentNode?.Nodes ?? TreeListOwner?.Nodes;
        public bool HasChildren => Nodes.Count > 0;
        public new int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
        public new TreeListNode NextNode { get { var o = Owner; int i = o?.IndexOf(this) ?? -1; return i >= 0 && i + 1 < o.Count ? o[i + 1] : null; } }
        public int SelectImageIndex { get => SelectedImageIndex; set => SelectedImageIndex = value; }

        public bool Expanded
        {
            get => IsExpanded;
            set { if (value) Expand(); else Collapse(); }
        }

        public bool Focused
        {
            get => TreeListOwner?.FocusedNode == this;
            set { if (value && TreeListOwner != null) TreeListOwner.FocusedNode = this; }
        }

        public bool Selected
        {
            get => TreeListOwner != null && TreeListOwner.Selection.Contains(this);
            set { if (TreeListOwner == null) return; if (value) TreeListOwner.Selection.Add(this); else TreeListOwner.Selection.Remove(this); }
        }

        /// <summary>A hidden node stays in Nodes but leaves the TreeView.</summary>
        public bool Visible
        {
            get => visible;
            set { if (visible == value) return; visible = value; TreeListOwner?.OnNodeVisibilityChanged(this); }
        }

        public CheckState CheckState
        {
            get => checkState;
            set
            {
                checkState = value;
                TreeListOwner?.ShowCheck(this);
            }
        }

        public new bool Checked { get => checkState == CheckState.Checked; set => CheckState = value ? CheckState.Checked : CheckState.Unchecked; }

        internal void SetCheckStateSilently(CheckState state) => checkState = state;
        internal void SetVisibleSilently(bool value) => visible = value;

        /// <summary>The value of a column (or field name) in this node.</summary>
        public object this[object columnOrField] { get => GetValue(columnOrField); set => SetValue(columnOrField, value); }

        public object GetValue(object columnOrField)
        {
            if (TreeListOwner == null) return null;
            var column = columnOrField as TreeListColumn ?? (columnOrField is string s ? TreeListOwner.Columns[s] : columnOrField is int i && i >= 0 && i < TreeListOwner.Columns.Count ? TreeListOwner.Columns[i] : null);
            return TreeListOwner.GetNodeValue(this, column, columnOrField as string);
        }

        public void SetValue(object columnOrField, object value)
        {
            if (TreeListOwner == null) return;
            // An int is not mapped to a column here, so an absolute column index leaves column
            // null. GetValue above does accept an index, and so does SetValue in DevExpress, where
            // a TreeListColumn, a field name or an absolute index all name the column.
            var column = columnOrField as TreeListColumn ?? (columnOrField is string s ? TreeListOwner.Columns[s] : null);
            TreeListOwner.SetNodeValue(this, column, value);
        }

        public string GetDisplayText(object columnOrField)
        {
            if (TreeListOwner == null) return "";
            var column = columnOrField as TreeListColumn ?? (columnOrField is string s ? TreeListOwner.Columns[s] : columnOrField is int i && i >= 0 && i < TreeListOwner.Columns.Count ? TreeListOwner.Columns[i] : null);
            return TreeListOwner.GetNodeDisplayText(this, column);
        }

    }

    /// <summary>The child nodes of a node, or the root nodes of a tree; hidden nodes included.</summary>
    public class TreeListNodes : IEnumerable<TreeListNode>, IList
    {
        private readonly List<TreeListNode> items = new List<TreeListNode>();
        private readonly TreeListNode owner;
        internal TreeList tree;

        internal TreeListNodes(TreeListNode owner) { this.owner = owner; }
        internal TreeListNodes(TreeList tree) { this.tree = tree; }

        private TreeList Tree => tree ?? owner?.TreeListOwner;
        public TreeListNode ParentNode => owner;
        public TreeList TreeList => Tree;
        public int Count => items.Count;
        public TreeListNode this[int index] => items[index];
        public TreeListNode FirstNode => items.Count > 0 ? items[0] : null;
        public int IndexOf(TreeListNode node) => items.IndexOf(node);
        public bool Contains(TreeListNode node) => items.Contains(node);

        /// <summary>Adds a node with these column values.</summary>
        public TreeListNode Add(object[] values)
        {
            var node = new TreeListNode { values = values };
            Add(node);
            return node;
        }

        public TreeListNode Add(object record)
        {
            if (record is TreeListNode n) { Add(n); return n; }
            if (record is object[] values) return Add(values);
            var node = new TreeListNode { Record = record };
            Add(node);
            return node;
        }

        internal void Add(TreeListNode node) => Insert(items.Count, node);

        internal void Insert(int index, TreeListNode node)
        {
            node.ParentNode = owner;
            node.TreeListOwner = Tree;
            items.Insert(index, node);
            Tree?.OnNodeAdded(node);
        }

        public void Remove(TreeListNode node)
        {
            if (!items.Remove(node)) return;
            node.Remove();
            Tree?.OnNodeRemoved(node);
        }

        public void Clear()
        {
            foreach (var n in items.ToList()) n.Remove();
            items.Clear();
            Tree?.OnNodesCleared(this);
        }

        internal void Sort(Comparison<TreeListNode> comparison) { items.Sort(comparison); }
        internal List<TreeListNode> Items => items;

        internal TreeNodeCollection View => owner != null ? ((TreeNode)owner).Nodes : Tree?.BaseNodes;

        public IEnumerator<TreeListNode> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        int IList.Add(object value) { Add(value); return items.Count - 1; }
        bool IList.Contains(object value) => value is TreeListNode n && Contains(n);
        int IList.IndexOf(object value) => value is TreeListNode n ? IndexOf(n) : -1;
        void IList.Insert(int index, object value) => Insert(index, (TreeListNode)value);
        void IList.Remove(object value) { if (value is TreeListNode n) Remove(n); }
        void IList.RemoveAt(int index) => Remove(items[index]);
        bool IList.IsReadOnly => false;
        bool IList.IsFixedSize => false;
        object IList.this[int index] { get => items[index]; set => throw new NotSupportedException(); }
        void ICollection.CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
    }
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
    public class TreeListNodesIterator
    {
        private readonly TreeList tree;
        internal TreeListNodesIterator(TreeList tree) { this.tree = tree; }

        /// <summary>Does the action on every node, parents before children.</summary>
        public void DoOperation(Action<TreeListNode> action)
        {
            foreach (var n in All(tree.Nodes).ToList()) action(n);
        }

        internal static IEnumerable<TreeListNode> All(TreeListNodes nodes)
        {
            foreach (var n in nodes)
            {
                yield return n;
                foreach (var c in All(n.Nodes)) yield return c;
            }
        }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool AllowSort { get; set; } = true;
        public bool AllowSize { get; set; } = true;
    }

    public class TreeListOptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
        public XtraGrid.Columns.AutoFilterCondition AutoFilterCondition { get; set; }
    }

    public enum FixedStyle { None, Left, Right }

    /// <summary>A column: the field of the records whose value and text it gives a node.</summary>
    public class TreeListColumn : Component
    {
        private bool visible;
        private int visibleIndex = -1, width = 75;
        private string caption;

        public TreeList TreeList { get; internal set; }
        public string Name { get; set; } = "";
        public string FieldName { get; set; } = "";
        public string Caption { get => caption ?? FieldName; set => caption = value; }
        public object Tag { get; set; }
        public int Width { get => width; set { width = value; } }
        public int MinWidth { get; set; } = 20;
        public FormatInfo Format { get; } = new FormatInfo();
        public FormatInfo DisplayFormat => Format;
        public RepositoryItem ColumnEdit { get; set; }
        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
        public TreeListOptionsColumnFilter OptionsFilter { get; } = new TreeListOptionsColumnFilter();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public Data.UnboundColumnType UnboundType { get; set; }
        public XtraGrid.ColumnSortMode SortMode { get; set; }
        public FixedStyle Fixed { get; set; }
        public int SortIndex { get; set; } = -1;
        public SortOrder SortOrder { get; set; }
        public int AbsoluteIndex => TreeList?.Columns.IndexOf(this) ?? -1;
        public Type ColumnType { get; set; } = typeof(object);
        public string GetCaption() => Caption;
        /// <summary>
        /// BestFit has an empty body in this stub, so Width keeps whatever value it had. In
        /// DevExpress it resizes the column to fit its contents.
        /// </summary>
        public void BestFit() { }

        public bool Visible
        {
            get => visible;
            set { visible = value; if (value && visibleIndex < 0) visibleIndex = TreeList?.Columns.Count(c => c.Visible && c != this) ?? 0; if (!value) visibleIndex = -1; TreeList?.RefreshTexts(); }
        }

        public int VisibleIndex
        {
            get => visible ? visibleIndex : -1;
            set { visibleIndex = value; visible = value >= 0; TreeList?.RefreshTexts(); }
        }

        public override string ToString() => Caption;
    }

    public class TreeListColumnCollection : Collection<TreeListColumn>
    {
        private readonly TreeList tree;
        internal TreeListColumnCollection(TreeList tree) { this.tree = tree; }

        public TreeListColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
        public TreeListColumn ColumnByFieldName(string fieldName) => this[fieldName];
        public TreeListColumn AddField(string fieldName) { var c = new TreeListColumn { FieldName = fieldName }; Add(c); return c; }
        public TreeListColumn AddVisible(string fieldName) { var c = AddField(fieldName); c.Visible = true; return c; }
        public TreeListColumn AddVisible(string fieldName, string caption) { var c = AddVisible(fieldName); c.Caption = caption; return c; }
        public void AddRange(TreeListColumn[] columns) { foreach (var c in columns) Add(c); }

        protected override void InsertItem(int index, TreeListColumn item) { base.InsertItem(index, item); item.TreeList = tree; tree.RefreshTexts(); }
        protected override void RemoveItem(int index) { this[index].TreeList = null; base.RemoveItem(index); tree.RefreshTexts(); }
        protected override void ClearItems() { foreach (var c in this) c.TreeList = null; base.ClearItems(); tree.RefreshTexts(); }
    }
}

namespace DevExpress.XtraTreeList.ViewInfo
{
    public class RowInfo
    {
        public TreeListNode Node { get; internal set; }
        public Rectangle Bounds { get; set; }
        public int SelectImageIndex { get; set; } = -1;
        public int StateImageIndex { get; set; } = -1;
        public Rectangle SelectImageBounds { get; set; }
        public Rectangle StateImageBounds { get; set; }
    }

    public class ResourceCache
    {
        public Size SelectImageSize { get; internal set; }
        public Size StateImageSize { get; internal set; }
    }

    /// <summary>The layout of a row: its bounds and where its images go.</summary>
    public class TreeListViewInfo
    {
        public TreeListViewInfo(TreeList treeList) { TreeList = treeList; }
        public TreeList TreeList { get; }
        public ResourceCache RC { get; } = new ResourceCache();
        public int RowHeight => TreeList.ItemHeight;

        internal RowInfo CalcRowInfo(TreeListNode node)
        {
            var r = new RowInfo { Node = node, Bounds = node.Bounds, SelectImageIndex = node.ImageIndex, StateImageIndex = node.StateImageIndex };
            RC.SelectImageSize = XtraEditors.Repository.ImageSizeOf.Get(TreeList.SelectImageList);
            RC.StateImageSize = XtraEditors.Repository.ImageSizeOf.Get(TreeList.StateImageList);
            var indent = new Rectangle(node.Bounds.X - TreeList.Indent, node.Bounds.Y, TreeList.Indent, node.Bounds.Height);
            CalcSelectImageBounds(r, indent);
            CalcStateImageBounds(r, indent);
            return r;
        }

        protected virtual void CalcSelectImageBounds(RowInfo rInfo, Rectangle indentBounds)
        {
            rInfo.SelectImageBounds = RC.SelectImageSize.IsEmpty ? Rectangle.Empty : new Rectangle(indentBounds.Location, RC.SelectImageSize);
        }

        protected virtual void CalcStateImageBounds(RowInfo rInfo, Rectangle indentBounds)
        {
            rInfo.StateImageBounds = RC.StateImageSize.IsEmpty ? Rectangle.Empty : new Rectangle(indentBounds.Location, RC.StateImageSize);
        }
    }

    public class TreeListCellToolTipInfo
    {
        public TreeListCellToolTipInfo(TreeListNode node, TreeListColumn column, object tag) { Node = node; Column = column; Tag = tag; }
        public TreeListNode Node { get; }
        public TreeListColumn Column { get; }
        public object Tag { get; }
        public override bool Equals(object obj) => obj is TreeListCellToolTipInfo o && o.Node == Node && o.Column == Column;
        public override int GetHashCode() => (Node?.GetHashCode() ?? 0) ^ (Column?.GetHashCode() ?? 0);
    }
}

namespace DevExpress.XtraEditors.Repository
{
    internal static class ImageSizeOf
    {
        public static Size Get(object images) => images is ImageList l ? l.ImageSize : images is ImageCollection c ? c.ImageSize : Size.Empty;
    }
}

namespace DevExpress.XtraTreeList.Data
{
    /// <summary>The type of an unbound tree list column's values.</summary>
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
}

namespace DevExpress.XtraTreeList
{
    public enum HitInfoType { None, Cell, Row, Button, Column, ColumnEdge, Empty, RowIndicator, SelectImage, StateImage, NodeCheckBox, VScrollBar, HScrollBar }
    public enum TreeListFilterMode { Default, Standard, Extended, Smart }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeListNode node) { Node = node; }
        public TreeListNode Node { get; }
    }
    public delegate void NodeEventHandler(object sender, NodeEventArgs e);

    public class FocusedNodeChangedEventArgs : NodeEventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) : base(node) { OldNode = oldNode; }
        public TreeListNode OldNode { get; }
    }
    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);


    public class FilterNodeEventArgs : NodeEventArgs
    {
        public FilterNodeEventArgs(TreeListNode node) : base(node) { }
        public bool Handled { get; set; }
    }
    public delegate void FilterNodeEventHandler(object sender, FilterNodeEventArgs e);

    public class GetNodeDisplayValueEventArgs : NodeEventArgs
    {
        public GetNodeDisplayValueEventArgs(TreeListNode node, TreeListColumn column, object value) : base(node) { Column = column; Value = value; }
        public TreeListColumn Column { get; }
        public object Value { get; set; }
    }
    public delegate void GetNodeDisplayValueEventHandler(object sender, GetNodeDisplayValueEventArgs e);

    public class GetCustomNodeCellStyleEventArgs : NodeEventArgs
    {
        public GetCustomNodeCellStyleEventArgs(TreeListNode node, TreeListColumn column, AppearanceObject appearance) : base(node) { Column = column; Appearance = appearance; }
        public TreeListColumn Column { get; }
        public AppearanceObject Appearance { get; }
    }
    public delegate void GetCustomNodeCellStyleEventHandler(object sender, GetCustomNodeCellStyleEventArgs e);

    public class GetCustomNodeCellEditEventArgs : NodeEventArgs
    {
        public GetCustomNodeCellEditEventArgs(TreeListNode node, TreeListColumn column, RepositoryItem item) : base(node) { Column = column; RepositoryItem = item; }
        public TreeListColumn Column { get; }
        public RepositoryItem RepositoryItem { get; set; }
    }
    public delegate void GetCustomNodeCellEditEventHandler(object sender, GetCustomNodeCellEditEventArgs e);

    public class CompareNodeValuesEventArgs : EventArgs
    {
        public CompareNodeValuesEventArgs(TreeListNode node1, TreeListNode node2, object value1, object value2, TreeListColumn column, SortOrder order)
        { Node1 = node1; Node2 = node2; NodeValue1 = value1; NodeValue2 = value2; Column = column; SortOrder = order; }
        public TreeListNode Node1 { get; }
        public TreeListNode Node2 { get; }
        public object NodeValue1 { get; }
        public object NodeValue2 { get; }
        public TreeListColumn Column { get; }
        public SortOrder SortOrder { get; }
        public int Result { get; set; }
    }
    public delegate void CompareNodeValuesEventHandler(object sender, CompareNodeValuesEventArgs e);

    public class ColumnChangedEventArgs : EventArgs
    {
        public ColumnChangedEventArgs(TreeListColumn column) { Column = column; }
        public TreeListColumn Column { get; }
    }
    public delegate void ColumnWidthChangedEventHandler(object sender, ColumnChangedEventArgs e);

    /// <summary>What a node, check box or header paints; DefaultDraw does the TreeView's own painting.</summary>
    public class CustomDrawEventArgs : EventArgs
    {
        private readonly Action defaultDraw;
        internal CustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, Action defaultDraw) { Cache = cache; Bounds = bounds; this.defaultDraw = defaultDraw; ObjectArgs = new ObjectInfoArgs { Bounds = bounds, Cache = cache, DefaultPaint = defaultDraw }; }
        public GraphicsCache Cache { get; }
        public Graphics Graphics => Cache.Graphics;
        public Rectangle Bounds { get; }
        public bool Handled { get; set; }
        public ObjectInfoArgs ObjectArgs { get; }
        public ObjectPainter Painter { get; } = new ObjectPainter();
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public void DefaultDraw() { defaultDraw?.Invoke(); Handled = true; }
    }

    public class CustomDrawNodeCheckBoxEventArgs : CustomDrawEventArgs
    {
        internal CustomDrawNodeCheckBoxEventArgs(GraphicsCache cache, Rectangle bounds, Action defaultDraw, TreeListNode node) : base(cache, bounds, defaultDraw) { Node = node; }
        public TreeListNode Node { get; }
    }
    public delegate void CustomDrawNodeCheckBoxEventHandler(object sender, CustomDrawNodeCheckBoxEventArgs e);

    public class CustomDrawNodeImagesEventArgs : CustomDrawEventArgs
    {
        internal CustomDrawNodeImagesEventArgs(GraphicsCache cache, Rectangle bounds, Action defaultDraw, TreeListNode node) : base(cache, bounds, defaultDraw)
        { Node = node; SelectImageIndex = node.ImageIndex; StateImageIndex = node.StateImageIndex; }
        public TreeListNode Node { get; }
        public int SelectImageIndex { get; set; }
        public int StateImageIndex { get; set; }
        public Rectangle SelectRect { get; set; }
    }
    public delegate void CustomDrawNodeImagesEventHandler(object sender, CustomDrawNodeImagesEventArgs e);

    public class CustomDrawColumnHeaderEventArgs : CustomDrawEventArgs
    {
        internal CustomDrawColumnHeaderEventArgs(GraphicsCache cache, Rectangle bounds, Action defaultDraw, TreeListColumn column, HitInfoType type) : base(cache, bounds, defaultDraw) { Column = column; ColumnType = type; }
        public TreeListColumn Column { get; }
        public HitInfoType ColumnType { get; }
        public string Caption { get; set; }
    }
    public delegate void CustomDrawColumnHeaderEventHandler(object sender, CustomDrawColumnHeaderEventArgs e);

    public class CustomColumnDataEventArgs : EventArgs
    {
        public CustomColumnDataEventArgs(TreeListColumn column, TreeListNode node, object row, object value, bool isGetData) { Column = column; Node = node; Row = row; Value = value; IsGetData = isGetData; }
        public TreeListColumn Column { get; }
        public TreeListNode Node { get; }
        public object Row { get; }
        public object Value { get; set; }
        public bool IsGetData { get; }
        public bool IsSetData => !IsGetData;
    }
    public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);

    /// <summary>What is at a point of the tree.</summary>
    public class TreeListHitInfo
    {
        public Point HitPoint { get; internal set; }
        public TreeListNode Node { get; internal set; }
        public TreeListColumn Column { get; internal set; }
        public HitInfoType HitInfoType { get; internal set; }
        public bool InRow => Node != null;
        public RowInfo RowInfo { get; internal set; }
    }

    /// <summary>The selected nodes, in the order selected.</summary>
    public class TreeListMultiSelection : IEnumerable<TreeListNode>
    {
        private readonly List<TreeListNode> nodes = new List<TreeListNode>();
        private readonly TreeList tree;
        internal TreeListMultiSelection(TreeList tree) { this.tree = tree; }
        public int Count => nodes.Count;
        public TreeListNode this[int index] => nodes[index];
        public bool Contains(TreeListNode node) => nodes.Contains(node);
        public void Add(TreeListNode node)
        {
            if (node == null || nodes.Contains(node)) return;
            if (!tree.OptionsSelection.MultiSelect) nodes.Clear();
            nodes.Add(node);
            tree.OnSelectionChangedInternal(node, true);
        }
        public void Add(IEnumerable<TreeListNode> list) { foreach (var n in list) Add(n); }
        public void Remove(TreeListNode node) { if (nodes.Remove(node)) tree.OnSelectionChangedInternal(node, false); }
        public void Clear() { if (nodes.Count == 0) return; var old = nodes.ToList(); nodes.Clear(); foreach (var n in old) tree.ShowSelection(n); tree.OnSelectionChangedInternal(null, false); }
        public void Set(TreeListNode node) { nodes.Clear(); if (node != null) nodes.Add(node); tree.OnSelectionChangedInternal(node, true); }
        internal void RemoveSilently(TreeListNode node) => nodes.Remove(node);
        public IEnumerator<TreeListNode> GetEnumerator() => nodes.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TreeListOptionsView
    {
        public bool ShowColumns { get; set; } = true;
        public bool ShowCheckBoxes { get; set; }
        public bool ShowHorzLines { get; set; } = true;
        public bool ShowVertLines { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowRoot { get; set; } = true;
        public bool ShowButtons { get; set; } = true;
        public bool ShowTreeLines { get; set; } = true;
        internal event EventHandler Changed;
        internal void Apply() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class TreeListOptionsBehavior
    {
        public bool AllowRecursiveNodeChecking { get; set; }
        public bool Editable { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool ShowToolTips { get; set; } = true;
        public bool EnableFiltering { get; set; }
        public bool AutoPopulateColumns { get; set; } = true;
        public bool PopulateServiceColumns { get; set; }
    }

    public class TreeListOptionsSelection
    {
        public bool MultiSelect { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
    }

    public class TreeListOptionsFind
    {
        public bool AllowIncrementalSearch { get; set; }
        public int FindDelay { get; set; } = 1000;
        public bool ShowClearButton { get; set; } = true;
        public bool ShowCloseButton { get; set; } = true;
    }

    public class TreeListOptionsFilter
    {
        public bool AllowFilterEditor { get; set; } = true;
        public bool AllowMRUFilterList { get; set; } = true;
    }

    public class TreeListOptionsCustomization
    {
        public bool AllowFilter { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowColumnResizing { get; set; } = true;
    }

    public class TreeListAppearanceCollection
    {
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();
        public AppearanceObject FocusedCell { get; } = new AppearanceObject();
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
        public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject EvenRow { get; } = new AppearanceObject();
        public AppearanceObject OddRow { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject Empty { get; } = new AppearanceObject();
    }
}
