/*
 * Shows a grid's columns as a check-box tree: checking a node sets the matching FieldInfo's
 * Visible flag, and visibility changes raised by the column list re-check the nodes. There are two
 * modes. PopulateFlat binds the tree straight to a FieldList, with one row per FieldInfo keyed by
 * PropertyName. PopulateTree binds it to a FieldTree's FieldNode rows keyed by NodeId, and maps
 * each node back to a column through its FieldName. Both populate methods move the event hooks
 * from the previous column list to the new one, and CheckNodes rebuilds the check states after
 * each reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.GUI.QuickSearchGrid;
using TorleNex.Tree;
using DevExpress.XtraTreeList.Nodes;

namespace TorleNex.Grid
{
    [Description("Displays a tree where the user can show/hide grid columns by clicking on" +
        "checkboxes. Use the GridColumns property to set the columns.\n" +
        "Note that the Fields property of this control affects the columns" +
        "of this tree itself; it's best to leave it alone in most cases.")]
    public class FieldChooserEx : QuickSearchTreeEx
    {
        /// <summary>
        /// Tree-mode sort handed to SortBy: Caption ascending, then OrderNo ascending.
        /// </summary>
        private static readonly IEnumerable<KeyValuePair<string, ListSortDirection>>
            DEFAULT_SORT_ORDER = new[] {
                new KeyValuePair<string, ListSortDirection>(CAPTION, ListSortDirection.Ascending), 
                new KeyValuePair<string, ListSortDirection>(ORDER_NO, ListSortDirection.Ascending)
            };

        /// <summary>
        /// The grid's column list whose Visible flags the check boxes drive. It is separate from
        /// the one- or two-column FieldList that defines this tree's own columns.
        /// </summary>
        private FieldList gridColumnsList;
        private const string CAPTION = "Caption";
        private const string ORDER_NO = "OrderNo";

        public FieldChooserEx()
        {
            // Starts null so the DetachFieldEvents call inside PopulateFlat has nothing to unhook.
            this.gridColumnsList = null;
            // An empty flat list gives the tree a data source before any grid columns are
            // supplied.
            this.PopulateFlat(new FieldList());

            this.NodeCheckedChanged += this_NodeCheckedChanged;
            // refresh node state after whole table is reloaded, e.g. due to sorting.
            this.treeList.NodesReloaded += (s, e) => this.CheckNodes();
            // Unhook from the grid's field list when this chooser goes away.
            this.Disposed += (s, e) => this.DetachFieldEvents(this.gridColumnsList);
        }

        public void PopulateFlat(FieldList fieldList)
        {
            // Unhook from the previous column list first, so its visibility changes stop reaching
            // this tree.
            this.DetachFieldEvents(this.gridColumnsList);
            var fields =
                new FieldList {
                    new FieldInfo(CAPTION, "Column", typeof(string), true, null)
                };
            var ds =
                new QuickSearchDataSourceEx {
                    Fields = fields,
                    Items = fieldList
                };
            // Flat rows are FieldInfo objects keyed by PropertyName, which is the key that
            // SetItemChecked in fieldList_FieldVisibilityChanged and OnMaskNode rely on.
            this.KeyFieldName = "PropertyName";
            this.ParentFieldName = null;
            this.DataSource = ds;
            this.gridColumnsList = fieldList;
            // Flat mode shows columns in list order, so any sort left over from tree mode is
            // cleared.
            this.treeList.BeginSort();
            this.treeList.ClearSorting();
            this.treeList.EndSort();
            this.AttachFieldEvents(this.gridColumnsList);
        }

        public void PopulateTree(FieldTree fieldTree, FieldList fieldList)
        {
            this.DetachFieldEvents(this.gridColumnsList);
            var fields =
                new FieldList {
                    new FieldInfo(CAPTION, "Column", typeof(string), true, null),
                    new FieldInfo(ORDER_NO, "Order", typeof(int?), false, null)
                };
            var ds =
                new QuickSearchDataSourceEx {
                    Fields = fields,
                    Items = fieldTree.Nodes
                };
            // FieldNode rows form a hierarchy through NodeId and ParentId; group nodes carry no
            // FieldName.
            this.KeyFieldName = "NodeId";
            this.ParentFieldName = "ParentId";
            // Assigned before DataSource because in tree mode CheckNodes looks each node up in
            // gridColumnsList, so the list must already be current whenever nodes are reloaded.
            this.gridColumnsList = fieldList;
            this.DataSource = ds;
            this.SortBy(FieldChooserEx.DEFAULT_SORT_ORDER);
            this.AttachFieldEvents(this.gridColumnsList);
        }

        private void DetachFieldEvents(FieldList fl)
        {
            if (fl == null) {
                return;
            }

            fl.FieldVisibilityChanged -= this.fieldList_FieldVisibilityChanged;
            fl.FieldsChanged -= this.fieldList_FieldsChanged;
        }

        private void AttachFieldEvents(FieldList fl)
        {
            if (fl == null) {
                return;
            }

            fl.FieldVisibilityChanged += this.fieldList_FieldVisibilityChanged;
            fl.FieldsChanged += this.fieldList_FieldsChanged;
        }

        private void fieldList_FieldsChanged(FieldList sender, EventArgs e)
        {
            this.treeList.RefreshDataSource();
        }

        /// <summary>
        /// Mirrors a column's visibility onto its check box. A flat tree is keyed by PropertyName
        /// and can be addressed directly. A FieldNode tree is keyed by NodeId, so it is matched on
        /// FieldName instead, skipping group nodes whose FieldName is null.
        /// </summary>
        private void fieldList_FieldVisibilityChanged(FieldList sender, FieldInfo field)
        {
            if (this.Items is IList<FieldInfo>) {
                this.SetItemChecked(field.PropertyName, field.Visible);
            }
            else if (this.Items is IList<FieldNode>) {
                this.SetNodesChecked(
                    item => {
                        var x = (FieldNode)item;
                        return x.FieldName != null && Equals(x.FieldName, field.PropertyName);
                    },
                    field.Visible);
            }
        }

        /// <summary>
        /// Turns a check-box click into column visibility. In flat mode the record is the FieldInfo
        /// itself. In tree mode a leaf FieldNode is resolved to its FieldInfo by name, while a
        /// group node (empty FieldName) applies the new value to its children instead.
        /// </summary>
        private void this_NodeCheckedChanged(object sender, NodeCheckedChangedEventArgs e)
        {
            FieldInfo item = e.NodeItem as FieldInfo;
            var node = e.NodeItem as FieldNode;

            if (item == null && node != null) {
                if (string.IsNullOrEmpty(node.FieldName)) {
                    // (un)check all children inside a group node.
                    this.treeList.BeginUpdate();
                    try {
                        TreeListNode groupNode = this.treeList.FindNodeByKeyID(node.NodeId);
                        foreach (TreeListNode childNode in groupNode.Nodes) {
                            // Only children whose check box already shows the new value are
                            // updated; any other child keeps its current column visibility.
                            if (childNode.Checked == e.NewCheckedValue) {
                                // A child's record may be a FieldInfo or a FieldNode. A FieldNode
                                // is mapped through gridColumnsList, and a null result is skipped.
                                FieldInfo field = this.treeList.GetDataRecordByNode(childNode) as FieldInfo;
                                if (field == null) {
                                    var fnode = this.treeList.GetDataRecordByNode(childNode) as FieldNode;
                                    if (fnode != null && !string.IsNullOrEmpty(fnode.FieldName)) {
                                        field = this.gridColumnsList[fnode.FieldName];
                                    }
                                }
                                if (field != null) {
                                    field.Visible = e.NewCheckedValue;
                                }
                            }
                        }
                    }
                    finally {
                        this.treeList.EndUpdate();
                    }
                }
                else {
                    item = this.gridColumnsList[node.FieldName];
                }
            }

            // For a group node item is still null here, so only the flat and leaf cases change a
            // column at this point.
            if (item != null) {
                item.Visible = e.NewCheckedValue;
            }
        }

        /// <summary>
        /// Hides a node whose column name is in MaskedNodeKeys and returns true when it does so.
        /// Tree rows are matched by FieldName and flat rows by PropertyName. Group nodes have no
        /// FieldName and are never masked.
        /// </summary>
        protected override bool OnMaskNode(TreeListNode node)
        {
            object record = this.treeList.GetDataRecordByNode(node);
            var fldNode = record as FieldNode;
            if (fldNode != null) {
                if (fldNode.FieldName != null && this.MaskedNodeKeys.Contains(fldNode.FieldName)) {
                    node.Visible = false;
                    return true;
                }
            }
            else {
                var fldInfo = record as FieldInfo;
                if (fldInfo != null && this.MaskedNodeKeys.Contains(fldInfo.PropertyName)) {
                    node.Visible = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the check states from the columns' Visible flags. In tree mode, a node whose
        /// FieldName is null or has no match in gridColumnsList fails the predicate.
        /// </summary>
        private void CheckNodes()
        {
            if (this.DataSource == null) {
                return;
            }

            if (this.Items is FieldList) {
                this.SetNodesChecked(f => ((FieldInfo)f).Visible, true);
            }
            else if (this.Items is IList<FieldNode>) {
                this.SetNodesChecked(o => {
                                         var nodeData = (FieldNode)o;
                                         if (nodeData.FieldName == null) {
                                             return false;
                                         }
                                         FieldInfo fieldInfo = this.gridColumnsList[nodeData.FieldName];
                                         if (fieldInfo == null) {
                                             return false;
                                         }
                                         return fieldInfo.Visible;
                                     }, true);
                // Now ensure subtrees are partially checked, where appropriate.
                foreach (TreeListNode childNode in this.treeList.Nodes.Where(d => d.HasChildren)) {
                    // Example: a node with one checked and one unchecked child becomes
                    // Indeterminate, all checked gives Checked, and none checked gives Unchecked.
                    // Only direct children are looked at.
                    childNode.CheckState = childNode.Nodes.Any(n => n.Checked)
                        ? (childNode.Nodes.All(c => c.Checked) ? CheckState.Checked : CheckState.Indeterminate)
                        : CheckState.Unchecked;
                }
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            // FieldChooserEx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "FieldChooserEx";
            this.SpinnerVisible = true;
            this.ResumeLayout(false);
        }
    }
}
