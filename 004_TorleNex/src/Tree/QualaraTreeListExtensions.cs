/*
 * Data types for tree controls. One type holds a node's state (expanded, selected, check state),
 * and a collection keeps these states in a dictionary under string keys. The event argument
 * classes carry a node's item, a right-click's mouse arguments, a selection flag or a new checked
 * value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace TorleNex.Tree {
    [Serializable]
    public class TreeNodeState {
        public bool Expanded { get; set; }
        public bool Selected { get; set; }
        public CheckState CheckState { get; set; }

        public TreeNodeState(bool expanded, bool selected, CheckState checkState) {
            Expanded = expanded;
            Selected = selected;
            CheckState = checkState;
        }
    }

    [XmlInclude(typeof(TreeNodeStatesCollection))]
    public class TreeNodeStatesCollection {
        public Dictionary<string, TreeNodeState> NodeStates { get; set; }

        /// <summary>
        /// Leaves state null and returns false when the key is absent. NodeStates must be set
        /// before this is called, and a null key throws as it does for Dictionary.
        /// </summary>
        public bool TryGetValue(string key, out TreeNodeState state) {
            state = null;
            TreeNodeState s = null;
            if (NodeStates.TryGetValue(key, out s)) {
                state = s;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Right-click on a node; carries the node's item and the mouse args (in the tree control's
    /// coordinates) so the handler can place a menu.
    /// </summary>
    public class NodeRightClickEventArgs : NodeItemEventArgs {
        public readonly MouseEventArgs MouseEventArgs;

        public NodeRightClickEventArgs(object item, MouseEventArgs e) : base(item) {
            MouseEventArgs = e;
        }
    }
    /// <summary>
    /// Carries one flag, SelectedNodeClicked, which is fixed at construction.
    /// </summary>
    public class SelectedNodeEventArgs : EventArgs {
        public readonly bool SelectedNodeClicked;

        public SelectedNodeEventArgs(bool selectedNodeClicked) {
            SelectedNodeClicked = selectedNodeClicked;
        }
    }
    public class NodeItemEventArgs : EventArgs {
        public readonly object Item;

        public NodeItemEventArgs(object item) {
            Item = item;
        }
    }

    /// <summary>
    /// Carries the node's item together with the checked value being set on it.
    /// </summary>
    public class NodeCheckedChangedEventArgs : EventArgs {
        public readonly object NodeItem;
        public readonly bool NewCheckedValue;

        public NodeCheckedChangedEventArgs(object nodeItem, bool newCheckedValue) {
            NodeItem = nodeItem;
            NewCheckedValue = newCheckedValue;
        }
    }
}
