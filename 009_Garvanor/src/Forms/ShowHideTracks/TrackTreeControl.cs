/*
 * Shows a map's tracks as a tree built from a flat list of nodes linked by parent ids. Disabled
 * nodes can't be selected, and their whole subtree is left out of TrackNames. Setting Items
 * rebuilds the tree and reselects the previous track by name. Setting DisabledNodeIds recolours
 * the nodes and clears a selection that has become disabled. SelectionChanged passes on the tree's
 * AfterSelect, and a Loading label can cover the tree while data arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Db;

namespace Garvanor.Forms.ShowHideTracks
{
    /// <summary>
    /// Shows a map's tracks as a tree of groups and tracks. Disabled nodes are greyed and cannot
    /// be selected. TrackNames are the tracks under the selected node (the node itself when it is
    /// a track).
    /// </summary>
    public class TrackTreeControl : UserControl
    {
        private readonly TreeView tree;
        private readonly Label spinnerLabel;
        /// <summary>
        /// Never null; the Items setter replaces null with an empty list.
        /// </summary>
        private IList<TrackMapTreeNode> items = new List<TrackMapTreeNode>();
        /// <summary>
        /// Never null; the DisabledNodeIds setter replaces null with an empty set.
        /// </summary>
        private ICollection<NumId> disabledNodeIds = new HashSet<NumId>();

        [Description("Fires when the selected node changes.")]
        public event EventHandler SelectionChanged;

        public TrackTreeControl()
        {
            tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, Name = "tree" };
            tree.BeforeSelect += tree_BeforeSelect;
            tree.AfterSelect += (s, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
            spinnerLabel = new Label
            {
                Text = "Loading...",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Visible = false
            };
            Controls.Add(spinnerLabel);
            Controls.Add(tree);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<TrackMapTreeNode> Items
        {
            get => items;
            set
            {
                // Rebuild clears every node and so drops the selection. The selected name is kept
                // first and restored afterwards, which comes to nothing when the track is gone or
                // disabled.
                var selected = SelectedTrackName;
                items = value ?? new List<TrackMapTreeNode>();
                Rebuild();
                SelectedTrackName = selected;
            }
        }

        /// <summary>The nodes that are shown greyed and cannot be selected.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICollection<NumId> DisabledNodeIds
        {
            get => disabledNodeIds;
            set
            {
                disabledNodeIds = value ?? new HashSet<NumId>();
                foreach (var node in AllTreeNodes())
                {
                    // Nodes that are enabled again go back to the tree's own colour, not just the
                    // disabled ones to grey.
                    node.ForeColor = IsDisabled(node) ? SystemColors.GrayText : tree.ForeColor;
                }
                // The selected node may have been disabled by the new set, so it is deselected.
                if (tree.SelectedNode != null && IsDisabled(tree.SelectedNode))
                {
                    tree.SelectedNode = null;
                }
            }
        }

        [DefaultValue(false)]
        public bool SpinnerVisible
        {
            get => spinnerLabel.Visible;
            set
            {
                spinnerLabel.Visible = value;
                // Keeps the label above the tree, which fills the same area.
                if (value) spinnerLabel.BringToFront();
            }
        }

        /// <summary>The name of the selected track; null when a group or nothing is selected.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SelectedTrackName
        {
            get
            {
                var node = tree.SelectedNode?.Tag as TrackMapTreeNode;
                return node != null && node.ItemType == TrackMapTreeNode.NodeType.Track ? node.Name : null;
            }
            set
            {
                // A null value, or no enabled track of that name, clears the selection. With
                // duplicate names, the first node AllTreeNodes yields wins.
                var match = value == null ? null : AllTreeNodes().FirstOrDefault(n =>
                    n.Tag is TrackMapTreeNode tn && tn.ItemType == TrackMapTreeNode.NodeType.Track && tn.Name == value && !IsDisabled(n));
                if (!ReferenceEquals(tree.SelectedNode, match))
                {
                    tree.SelectedNode = match;
                }
            }
        }

        /// <summary>The names of the tracks under the selected node.</summary>
        [Browsable(false)]
        public IList<string> TrackNames
        {
            get
            {
                var names = new List<string>();
                if (tree.SelectedNode != null) CollectTrackNames(tree.SelectedNode, names);
                return names;
            }
        }

        /// <summary>
        /// Stops at a disabled node, so its enabled children are skipped too. For example, a
        /// disabled group holding tracks A and B adds nothing.
        /// </summary>
        private void CollectTrackNames(TreeNode node, IList<string> names)
        {
            if (IsDisabled(node)) return;
            if (node.Tag is TrackMapTreeNode tn && tn.ItemType == TrackMapTreeNode.NodeType.Track)
            {
                names.Add(tn.Name);
            }
            foreach (TreeNode child in node.Nodes)
            {
                CollectTrackNames(child, names);
            }
        }

        /// <summary>
        /// Nodes without a TrackMapTreeNode tag are never disabled.
        /// </summary>
        private bool IsDisabled(TreeNode node) => node.Tag is TrackMapTreeNode tn && disabledNodeIds.Contains(tn.NodeId);

        private void tree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Cancelling here blocks selection by mouse and by code alike, which keeps disabled
            // nodes out of SelectedTrackName.
            if (e.Node != null && IsDisabled(e.Node)) e.Cancel = true;
        }

        private IEnumerable<TreeNode> AllTreeNodes()
        {
            // Depth-first with an explicit stack. Roots are pushed in order and popped last first,
            // so roots A and B yield B and its subtree before A. The walk is lazy and reads the
            // live tree.
            var stack = new Stack<TreeNode>(tree.Nodes.Cast<TreeNode>());
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                yield return node;
                foreach (TreeNode child in node.Nodes) stack.Push(child);
            }
        }

        /// <summary>Builds the tree: each node under its parent, and under the root when its parent is not listed.</summary>
        private void Rebuild()
        {
            tree.BeginUpdate();
            try
            {
                tree.Nodes.Clear();
                // Every node is created before any is linked, so a child may come before its
                // parent in the list.
                var byId = new Dictionary<NumId, TreeNode>();
                foreach (var item in items.Where(i => i != null))
                {
                    var node = new TreeNode(item.Name) { Tag = item };
                    if (IsDisabled(node)) node.ForeColor = SystemColors.GrayText;
                    byId[item.NodeId] = node;
                }
                foreach (var item in items.Where(i => i != null))
                {
                    var node = byId[item.NodeId];
                    // Invalid or unlisted parent ids, and nodes that name themselves as parent,
                    // put the node at the root.
                    if (item.ParentNodeId.IsValid && byId.TryGetValue(item.ParentNodeId, out var parent) && !ReferenceEquals(parent, node))
                        parent.Nodes.Add(node);
                    else
                        tree.Nodes.Add(node);
                }
                tree.ExpandAll();
            }
            finally
            {
                // Runs even if building throws, so the tree always resumes painting.
                tree.EndUpdate();
            }
        }
    }
}
