namespace Qualara.Common.SearchTree
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Internal nodes hold only separator keys and child links; values live in the leaves. Every
    /// non-leaf node in the tree must be of this type, because the tree casts to it whenever IsLeaf
    /// is false.
    /// </summary>
    public class BPlusTreeInternalNode<TKey> : BPlusTreeNodeBase<TKey>
        where TKey : struct, IComparable, IComparable<TKey>, IEquatable<TKey>
    {
        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <value>
        /// The children.
        /// </value>
        public IList<BPlusTreeNodeBase<TKey>> Children { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is leaf.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is leaf; otherwise, <c>false</c>.
        /// </value>
        public override bool IsLeaf => false;

        /// <summary>
        /// Initializes a new instance of the <see cref="BPlusTreeInternalNode{TKey}"/> class.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <param name="children">The children.</param>
        /// <exception cref="ArgumentNullException">children</exception>
        public BPlusTreeInternalNode(IList<TKey> keys, IList<BPlusTreeNodeBase<TKey>> children)
            : base(keys)
        {
            if (children == null)
            {
                throw new ArgumentNullException(nameof(children));
            }

            // The children list is stored as given and not copied. Traversals assume it is
            // non-empty, and Min and Max descend through its first and last entries.
            this.Children = children;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BPlusTreeInternalNode{TKey}"/> class.
        /// </summary>
        public BPlusTreeInternalNode()
            : this(new List<TKey>(), new List<BPlusTreeNodeBase<TKey>>())
        {
        }
        
        public override string ToString()
        {
            return string.Join(", ", this.Keys);
        }

        public override void ToString(ref StringBuilder stringBuilder, int level)
        {
            stringBuilder.AppendFormat("{0}{1}", string.Concat(Enumerable.Repeat("  ", level).ToArray()), this.ToString());
            
            // Each child goes on a new line one level deeper, in list order. The node's own line
            // shows only its keys, joined by commas.
            if (this.Children != null)
            {
                level = level + 1;
                foreach (var node in this.Children)
                {
                    stringBuilder.AppendLine();
                    node.ToString(ref stringBuilder, level);
                }
            }
        }
    }
}
