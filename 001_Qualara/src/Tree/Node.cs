/*
 * Holds one entry of a keyed tree and its tri-state check mark, asking the owning Tree for its
 * parent and children rather than storing links. Setting CheckState while the tree's recursive
 * flag is on pushes a definite state down to every descendant and recomputes each ancestor from
 * its children. Nodes changed as a side effect are recorded in the tree's NodesChanged list. The
 * downward and upward passes write the private field directly, so they do not re-enter the setter.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

namespace Qualara.Tree
{
    public class Node<TKey, TValue>
    {
        private Node<TKey, TValue> _parent;
        private CheckState checkState;

        public Tree<TKey, TValue> Tree { get; set; }

        public Node<TKey, TValue> Parent
        {
            get
            {
                if (this.Tree == null)
                {
                    return null;
                }

                if (this._parent != null)
                {
                    return this._parent;
                }

                // Cached after the first lookup; without a Tree the result is null and nothing is
                // cached.
                return this._parent = this.Tree.GetParent(this);
            }
        }

        public List<Node<TKey, TValue>> Children
        {
            get
            {
                if (this.Tree == null)
                {
                    return null;
                }
                var children = this.Tree.GetChildren(this);
                // A new list on each call, so callers may change it, or iterate it while the
                // tree's own lists change.
                return children != null ? children.ToList() : null;
            }
        }

        public TValue Data { get; set; }

        internal bool RecurisveChecking
        {
            get {
                return (this.Tree != null && this.Tree.RecursiveChecking);
            }
            set {
                if (this.Tree != null)
                {
                    this.Tree.RecursiveChecking = value;
                }
            }
        }

        internal void SetChildrenCheckState()
        {
            if (this.Children != null && this.Children.Count > 0)
            {
                foreach (var child in this.Children)
                {
                    if (child != null)
                    {
                        if (child.checkState != this.CheckState)
                        {
                            child.checkState = this.CheckState;
                            if (this.Tree != null)
                            {
                                this.Tree.AddNodesChanged(child);
                            }
                        }
                        // Recurses even when the child already matched, so deeper descendants that
                        // differ are still corrected.
                        child.SetChildrenCheckState();
                    }
                }
            }
        }

        internal void SetCheckedStateFromChildren()
        {
            var children = this.Children;
            if (children == null || children.Count == 0)
            {
                return;
            }

            // Example: children Checked, Checked, Unchecked give Indeterminate; all Checked give
            // Checked. Once the state is Indeterminate, no later child changes it.
            var state = children[0].CheckState;

            for (var i = 1; i < children.Count; i++)
            {
                if (children[i].CheckState != state)
                {
                    state = CheckState.Indeterminate;
                }
            }

            if (this.checkState != state)
            {
                this.checkState = state;
                if (this.Tree != null)
                {
                    this.Tree.AddNodesChanged(this);
                }
            }

            if (this.Parent != null)
            {
                // Walks up one level at a time and stops at a top-level node, whose Parent is
                // null.
                this.Parent.SetCheckedStateFromChildren();
            }
        }

        internal void PropagateCheckState()
        {
            if (this.RecurisveChecking && this.Tree != null)
            {
                var parent = this.Parent;
                if (parent != null && parent.CheckState != this.checkState)
                {
                    // Unlike the setter's passes, these assignments go through the CheckState
                    // property, so each one starts its own propagation.
                    parent.CheckState = CheckState.Indeterminate;
                }
                var children = this.Children;
                if (this.checkState != CheckState.Indeterminate && children != null)
                {
                    foreach (var child in children)
                    {
                        if (child != null && child.CheckState != this.checkState)
                        {
                            child.CheckState = this.checkState;
                        }
                    }
                }
            }
        }

        public CheckState CheckState {
            get {
                return this.checkState;
            }
            set {
                if (value != this.checkState)
                {
                    if (this.Tree != null)
                    {
                        // Clears the record of the previous change so NodesChanged reflects only
                        // this assignment; the node itself is not added to it.
                        this.Tree.RemoveAllNodesChanged();
                    }
                    this.checkState = value;
                    if (this.RecurisveChecking)
                    {
                        if (this.Parent != null)
                        {
                            this.Parent.SetCheckedStateFromChildren();
                        }
                        // An Indeterminate value leaves the descendants as they are.
                        if (this.checkState != CheckState.Indeterminate)
                        {
                            this.SetChildrenCheckState();
                        }
                    }
                }
            }
        }

    }  // class Node<TKey, TValue>
}
