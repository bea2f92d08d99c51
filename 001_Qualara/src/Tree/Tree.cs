/*
 * Indexes caller data as a forest using two key functions: one gives an item's own key and one
 * gives its parent's key, with a chosen root key marking top-level items. Nodes maps keys to
 * nodes, Children maps a parent key to the nodes that name it, and RootNodes holds items whose
 * parent key equals the root key. Parents and children are therefore found by lookup rather than
 * through stored links, and because children are filed under their parent's key, items may be
 * added in any order. Adding, removing and check-state calls keep each parent's tri-state mark in
 * line with its children, and CheckBoxTree also raises an event when SetCheckedState changes a
 * mark.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;

namespace Qualara.Tree
{
    public class Tree<TKey, TValue> {

        public List<Node<TKey, TValue>> RootNodes {
            get;
            private set;
        }

        public bool RecursiveChecking {
            get;
            set;
        }

        /// <summary>
        /// Parent key that marks a node as top-level; a node whose own key equals it is not entered
        /// in Nodes.
        /// </summary>
        private TKey RootKey {
            get;
            set;
        }

        private Func<TValue, TKey> KeyExtractor {
            get;
            set;
        }

        private Func<TValue, TKey> ParentKeyExtractor {
            get;
            set;
        }

        protected Dictionary<TKey, Node<TKey, TValue>> Nodes {
            get;
            set;
        }

        /// <summary>
        /// Keyed by parent key; an entry can exist before the parent node itself has been added.
        /// </summary>
        private Dictionary<TKey, List<Node<TKey, TValue>>> Children {
            get;
            set;
        }

        public virtual bool SetCheckedState(TKey key, CheckState checkState)
        {
            var found = false;
            if (this.Nodes.TryGetValue(key, out var node))
            {
                // The recursive flag is on only for this assignment, so setting CheckState
                // elsewhere changes just that node unless the caller sets the flag.
                this.RecursiveChecking = true;
                node.CheckState = checkState;
                this.RecursiveChecking = false;
                found = true;
            }
            return found;
        }

        public Node<TKey, TValue> GetNode(TValue datum)
        {
            // Null when the key is not indexed, which includes the root key.
            this.Nodes.TryGetValue(this.KeyExtractor(datum), out var node);
            return node;
        }

        public Node<TKey, TValue> GetParent(Node<TKey, TValue> node)
        {
            return this.GetParent(node.Data);
        }

        public Node<TKey, TValue> GetParent(TValue datum)
        {
            Node<TKey, TValue> parent = null;
            var parentKey = this.ParentKeyExtractor(datum);
            // A top-level item gets null instead of a lookup of the root key.
            if (!object.Equals(parentKey, this.RootKey))
            {
                this.Nodes.TryGetValue(parentKey, out parent);
            }
            return parent;
        }

        public ICollection<Node<TKey, TValue>> GetChildren(Node<TKey, TValue> node)
        {
            return GetChildren(node.Data);
        }

        public ICollection<Node<TKey, TValue>> GetChildren(TValue datum)
        {
            if (datum == null)
            {
                return null;
            }
            // Null when no item names this one as its parent, so a leaf has null children rather
            // than an empty list.
            this.Children.TryGetValue(this.KeyExtractor(datum), out var children);
            return children;
        }

        public bool TryAddNode(TValue datum, CheckState checkState)
        {
            // Clears NodesChanged so it reports only the effects of this call; the other public
            // mutators start the same way.
            this.RemoveAllNodesChanged();
            return this.TryAddNode<Node<TKey, TValue>>(datum, checkState);
        }

        private bool TryAddNode<TNode>(TValue datum, CheckState checkState) where TNode : Node<TKey, TValue>, new() {
            var key = this.KeyExtractor(datum);
            // A duplicate key returns false with nothing changed, whereas the Dictionary.Add in
            // AddNode would throw.
            if (!this.Nodes.ContainsKey(key))
            {
                this.AddNode<TNode>(datum, checkState);
                return true;
            }

            return false;
        }

        public void AddNode(TValue datum, CheckState checkState) {
            this.AddNode<Node<TKey, TValue>>(datum, checkState);
        }

        public void AddNode<TNode>(TValue datum, CheckState checkState) where TNode : Node<TKey, TValue>, new() {
            this.RemoveAllNodesChanged();
            this.AddNode<TNode>(datum);
            var key = this.KeyExtractor(datum);
            // Goes through the virtual SetCheckedState, so in a CheckBoxTree a change away from
            // the node's current state raises NodeCheckChanged.
            this.SetCheckedState(key, checkState);
        }

        public bool TryAddNode(TValue datum)
        {
            return this.TryAddNode<Node<TKey, TValue>>(datum);
        }

        public bool TryAddNode<TNode>(TValue datum) where TNode : Node<TKey, TValue>, new()
        {
            this.RemoveAllNodesChanged();
            var key = this.KeyExtractor(datum);
            if (!this.Nodes.ContainsKey(key))
            {
                this.AddNode<TNode>(datum);
                return true;
            }

            return false;
        }

        private Node<TKey, TValue> AddNode(TValue datum)
        {
            return this.AddNode<Node<TKey, TValue>>(datum);
        }

        private TNode AddNode<TNode>(TValue datum) where TNode : Node<TKey, TValue>, new()
        {
            var node = new TNode
            {
                Data = datum
            };
            return this.AddNode<TNode>(node);
        }

        private TNode AddNode<TNode>(TNode node) where TNode : Node<TKey, TValue>, new()
        {
            // Set first, because Parent and Children resolve through the Tree and the parent
            // lookup below needs it.
            node.Tree = this;

            var parentKey = this.ParentKeyExtractor(node.Data);
            if (object.Equals(this.RootKey, parentKey))
            {
                this.RootNodes.Add(node);
            }
            else
            {
                if (this.Children.TryGetValue(parentKey, out var children))
                {
                    children.Add(node);
                }
                else
                {
                    children = new List<Node<TKey, TValue>>
                    {
                        node
                    };
                    this.Children.Add(parentKey, children);
                }
            }

            var key = this.KeyExtractor(node.Data);
            if (!object.Equals(key, this.RootKey))
            {
                // Throws ArgumentException if the key is already indexed; the Try methods check
                // for this first.
                this.Nodes.Add(key, node);
            }

            // A new child can turn its parent from Checked to Indeterminate, and the recomputation
            // continues up to the top level.
            if (node.Parent != null)
            {
                node.Parent.SetCheckedStateFromChildren();
            }

            return node;
        }

        private void RemoveNode(Node<TKey, TValue> node) {
            if (node == null) {
                return;
            }

            // Children is a fresh copy, so removing dictionary entries during the loop does not
            // disturb it.
            if (node.Children != null && node.Children.Count > 0) {
                foreach (var child in node.Children) {
                    this.RemoveNode(child);
                }
            }

            var key = this.KeyExtractor(node.Data);
            this.Nodes.Remove(key);
            // Drops this node's own child list; the node's entry in its parent's list is removed
            // by TryRemoveNode.
            this.Children.Remove(key);
        }

        public bool TryRemoveNode(TValue datum) {
            var key = this.KeyExtractor(datum);
            // Items keyed by the root key are never indexed, so removing one is refused.
            if (object.Equals(key, this.RootKey))
            {
                return false;
            }
            this.RemoveAllNodesChanged();
            var node = this.GetNode(datum);
            if (node != null)
            {
                this.RemoveNode(node);
            }
            var parentKey = this.ParentKeyExtractor(datum);
            // Top-level items sit in RootNodes, and all others sit in the list filed under their
            // parent key.
            var children = object.Equals(parentKey, this.RootKey) ? this.RootNodes : null;
            if (children != null || this.Children.TryGetValue(parentKey, out children))
            {
                // Scans backwards by key so RemoveAt does not shift entries still to be visited,
                // and stops at the first match.
                for (var i = children.Count - 1; i >= 0; i--)
                {
                    var child = children[i];
                    if (object.Equals(key, this.KeyExtractor(child.Data)))
                    {
                        children.RemoveAt(i);
                        if (!object.Equals(parentKey, this.RootKey))
                        {
                            this.Nodes.TryGetValue(parentKey, out var parent);
                            if (parent != null)
                            {
                                // Removing a differing child can make the remaining children
                                // agree: Checked, Checked, Unchecked minus the Unchecked one
                                // becomes Checked.
                                parent.SetCheckedStateFromChildren();
                            }
                        }
                        return true;
                    }
                }
            }

            // True when the node was indexed, even if no parent list held it.
            return node != null;
        }

        public void AddNodes<TNode>(IEnumerable<TValue> data) where TNode : Node<TKey, TValue>, new()
        {
            if (data == null)
            {
                return;
            }
            this.RemoveAllNodesChanged();
            foreach (var datum in data)
            {
                // Nodes added here start with the enum default state, Unchecked.
                this.AddNode<TNode>(datum);
            }
        }

        public void AddNodes<TNode>(IEnumerable<TNode> nodes)
            where TNode : Node<TKey, TValue>, new()
        {
            if (nodes == null)
            {
                return;
            }
            this.RemoveAllNodesChanged();
            foreach (var node in nodes)
            {
                // The caller's node objects are stored as given, with Tree overwritten to point
                // here.
                this.AddNode<TNode>(node);
            }
        }

        public Tree(
            Func<TValue, TKey> keyExtractor,
            Func<TValue, TKey> parentKeyExtractor,
            TKey rootKey)
        {
            this.RootNodes = new List<Node<TKey, TValue>>();
            this.Nodes = new Dictionary<TKey, Node<TKey, TValue>>();
            this.Children = new Dictionary<TKey, List<Node<TKey, TValue>>>();

            this.RootKey = rootKey;
            this.KeyExtractor = keyExtractor;
            this.ParentKeyExtractor = parentKeyExtractor;
            this.NodesChanged = new List<Node<TKey, TValue>>();
        }

        public Tree(
            IEnumerable<TValue> data,
            Func<TValue, TKey> keyExtractor,
            Func<TValue, TKey> parentKeyExtractor,
            TKey rootKey) : this(keyExtractor, parentKeyExtractor, rootKey) {

            if (data != null) {
                foreach (var d in data) {
                    // Each item is filed as in AddNode, but without a check state and without
                    // clearing NodesChanged.
                    this.AddNode(d);
                }
            }
        }

        /// <summary>
        /// Recomputes marks depth-first from the top-level nodes: leaves take the handler's answer
        /// for their data, and inner nodes take the combined state of their children.
        /// </summary>
        public void SetNodesCheckedFromChildren(Func<object, CheckState> checkStateHandler)
        {
            foreach (var node in this.RootNodes)
            {
                this.SetCheckStateHandler(node, checkStateHandler);
            }
        }

        private void SetCheckStateHandler(
            Node<TKey, TValue> node,
            Func<object, CheckState> checkStateHandler
            )
        {
            var children = node.Children;
            // Example: leaves answered Checked, Checked and Unchecked give their parent
            // Indeterminate; whether these assignments spread further depends on
            // RecursiveChecking.
            node.CheckState = children != null && children.Count > 0 ?
                this.SetCheckedStateOfChildren(children, checkStateHandler) : checkStateHandler(node.Data);
        }

        public CheckState GetCheckedStateOfChildren(
            Node<TKey, TValue> node,
            Func<object, CheckState> checkStateHandler)
        {
            // Null gives Indeterminate and a leaf gives its own state; otherwise only the direct
            // children's current states are compared, without recomputing them.
            if (node == null)
            {
                return CheckState.Indeterminate;
            }

            if (node.Children != null && node.Children.Count > 0)
            {
                return this.GetCheckedStateOfChildren(node.Children, checkStateHandler);
            }
            else
            {
                return node.CheckState;
            }
            
        }

        private CheckState GetCheckedStateOfChildren(
            List<Node<TKey, TValue>> children,
            Func<object, CheckState> checkStateHandler
            )
        {
            // The shown caller passes only non-empty lists, so index 0 exists; the first mismatch
            // ends the scan with Indeterminate.
            CheckState checkState = children[0].CheckState;
            for (var i = 1; i < children.Count; i++)
            {
                var child = children[i];
                if (child.CheckState != checkState)
                {
                    return CheckState.Indeterminate;
                }
            }

            return checkState;
        }

        private CheckState SetCheckedStateOfChildren(
            List<Node<TKey, TValue>> children,
            Func<object, CheckState> checkStateHandler
            )
        {
            var child = children[0];
            // Each child's subtree is settled before its state is compared, so the combination
            // works bottom-up.
            this.SetCheckStateHandler(child, checkStateHandler);
            CheckState checkState = child.CheckState;
            for (var i = 1; i < children.Count; i++)
            {
                child = children[i];
                this.SetCheckStateHandler(child, checkStateHandler);
                // Once Indeterminate the result stays so, but every remaining child is still
                // visited and updated.
                if (checkState != CheckState.Indeterminate && child.CheckState != checkState)
                {
                    checkState = CheckState.Indeterminate;
                }
            }

            return checkState;
        }

        /// <summary>
        /// Nodes whose mark changed as a side effect of the latest public mutation, such as
        /// descendants set by the downward pass or ancestors recomputed from their children.
        /// </summary>
        public ICollection<Node<TKey, TValue>> NodesChanged { get; private set; }

        internal void AddNodesChanged(Node<TKey, TValue> node)
        {
            // A linear Contains check keeps each node listed once.
            if (!this.NodesChanged.Contains(node))
            {
                this.NodesChanged.Add(node);
            }
        }

        internal void RemoveAllNodesChanged()
        {
            if (this.NodesChanged.Count > 0)
            {
                this.NodesChanged.Clear();
            }
        }
    }

    public class CheckBoxTree<TKey, TValue> : Tree<TKey, TValue> {

        public CheckBoxTree(
            Func<TValue, TKey> keyExtractor,
            Func<TValue, TKey> parentKeyExtractor,
            TKey rootKey) : base(keyExtractor, parentKeyExtractor, rootKey)
        {

            this.NodeCheckChanged = null;
        }

        public delegate void NodeCheckChangeEventHandler(
            Node<TKey, TValue> node,
            CheckState oldCheckState
            );

        public event NodeCheckChangeEventHandler NodeCheckChanged;

        /// <summary>
        /// Returns false only for an unknown key. An unchanged state returns true without raising
        /// the event, and a change raises NodeCheckChanged with the previous state after
        /// propagation has run.
        /// </summary>
        public override bool SetCheckedState(TKey key, CheckState checkState)
        {
            Node<TKey, TValue> node;
            if (!this.Nodes.TryGetValue(key, out node))
            {
                return false;
            }
            if (node.CheckState != checkState)
            {
                var oldState = node.CheckState;
                if (!base.SetCheckedState(key, checkState))
                {
                    return false;
                }
                if (this.NodeCheckChanged != null)
                {
                    this.NodeCheckChanged(node, oldState);
                }
            }

            return true;
        }

        /// <summary>
        /// Works like SetNodesCheckedFromChildren but with no handler: leaf marks are kept and
        /// inner marks are recomputed bottom-up.
        /// </summary>
        public void SetAllNodesCheckedFromChildren()
        {
            foreach (var node in this.RootNodes)
            {
                node.CheckState = this.GetCheckStateFromChildren(node);
            }
        }

        private CheckState GetCheckStateFromChildren(Node<TKey, TValue> node)
        {
            var children = node.Children;
            if (children != null && children.Count > 0)
            {
                foreach (var child in children)
                {
                    // Children are settled before the parent reads them, and each assignment goes
                    // through the CheckState setter, so with RecursiveChecking on it also
                    // propagates.
                    child.CheckState = this.GetCheckStateFromChildren(child);
                }
                node.CheckState = children[0].CheckState;
                for (var i = 1; i < children.Count; i++)
                {
                    // Example: children Checked then Unchecked switch the node to Indeterminate,
                    // and later children leave it there.
                    if (node.CheckState != CheckState.Indeterminate
                        && children[i].CheckState != node.CheckState)
                    {
                        node.CheckState = CheckState.Indeterminate;
                    }
                }
            }

            return node.CheckState;
        }
    }
}
