/*
 * Keeps an internal R-tree node that either holds its children from the start or loads them on
 * demand from a proxy. Expand asks the proxy for the children and marks the node expanded. RTree
 * treats an expanded node without children as an error and reports unexpanded nodes to its search
 * action. The string form prints the bound, then any children one level deeper.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Qualara.Common.SearchTree
{
    public class RTreeInternalNode<TKey> : RTreeNodeBase<TKey> where TKey : IComparable, IComparable<TKey>, IEquatable<TKey>
    {
        #region Properties

        public IList<RTreeNodeBase<TKey>> Children { get; private set; }

        public override bool IsLeaf => false;

        public bool IsExpanded { get; private set; }

        public IRTreeInternalNodeProxy<TKey> InternalNodeProxy { get; private set; }

        #endregion Properties



        #region Constructors

        public RTreeInternalNode(IInterval<TKey> bound, IList<IInterval<TKey>> keys, IList<RTreeNodeBase<TKey>> children) : base(bound, keys)
        {
            if (children == null)
            {
                throw new ArgumentNullException("children");
            }

            // One key per child, so Keys[i] goes with Children[i], unlike the B-tree node, which
            // has one child more than keys.
            if (this.N != children.Count)
            {
                throw new ArgumentException("Child nodes must have matching keys.");
            }

            Children = children;
            IsExpanded = false;
        }

        /// <summary>
        /// In proxy mode, keys start empty through the base constructor, Children stays null until
        /// Expand, and IsExpanded is false.
        /// </summary>
        public RTreeInternalNode(IInterval<TKey> bound, IRTreeInternalNodeProxy<TKey> internalNodeProxy) : base(bound)
        {
            if (internalNodeProxy == null)
            {
                throw new ArgumentNullException("internalNodeProxy");
            }

            InternalNodeProxy = internalNodeProxy;
        }

        #endregion Constructors



        #region Methods

        public void Expand()
        {
            // A node built with its children has no proxy and nothing to load.
            if (this.IsExpanded || this.InternalNodeProxy == null)
            {
                return;
            }

            // IsExpanded is set only after the proxy returns, so if the proxy throws, a later call
            // tries again.
            this.Children = this.InternalNodeProxy.Expand();
            this.IsExpanded = true;
        }

        public override string ToString() => Bound.ToString();

        public override void ToString(ref System.Text.StringBuilder stringBuilder, int level)
        {
            // Prints only Bound, not the keys.
            stringBuilder.AppendFormat("{0}{1}", string.Concat(Enumerable.Repeat("  ", level).ToArray()), this.Bound);
            // Children are printed when the node holds them: built with them, or expanded.
            if (this.Children != null && this.Children.Count > 0)
            {
                level += 1;
                foreach (var child in this.Children)
                {
                    stringBuilder.AppendLine();
                    child.ToString(ref stringBuilder, level);
                }
            }
        }

        #endregion Methods
    }
}
