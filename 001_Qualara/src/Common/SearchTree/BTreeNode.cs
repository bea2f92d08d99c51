/*
 * Keeps a B-tree node: its keys in one list and its children in another. It counts as a leaf
 * exactly when it has no children, and it prints itself with its subtree indented by depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Qualara.Common.SearchTree
{
    public class BTreeNode<TKey> : SearchTreeNodeBase where TKey : struct, IComparable, IComparable<TKey>, IEquatable<TKey>
    {
        #region Properties

        /// <summary>
        /// The list passed in is kept by reference; BTree inserts into and removes from it
        /// directly.
        /// </summary>
        public IList<TKey> Keys { get; private set; }

        /// <summary>
        /// Key count, which BTree compares with M to decide a split.
        /// </summary>
        public int N => Keys.Count;

        public IList<BTreeNode<TKey>> Children { get; set; }

        public override bool IsLeaf => !Children.Any();

        #endregion Properties



        #region Constructors

        public BTreeNode(IList<TKey> keys, IList<BTreeNode<TKey>> children)
        {
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            if (children == null)
            {
                throw new ArgumentNullException("children");
            }

            Keys = keys;
            Children = children;
        }

        public BTreeNode(IList<TKey> keys) : this(keys, new List<BTreeNode<TKey>>())
        {
        }

        public BTreeNode() : this(new List<TKey>(), new List<BTreeNode<TKey>>())
        {
        }

        #endregion Constructors



        #region Methods

        public bool Contains(TKey key) => Keys.Contains(key);

        public override string ToString() => string.Join(", ", Keys);

        /// <summary>
        /// Prints in pre-order: this node's keys, then each child on its own line, two spaces
        /// deeper. For example, root [5] with leaves [1, 3] and [7] prints "5", "  1, 3", "  7".
        /// </summary>
        public override void ToString(ref StringBuilder stringBuilder, int level)
        {
            stringBuilder.AppendFormat("{0}{1}", string.Concat(Enumerable.Repeat("  ", level).ToArray()), this.ToString());
            if (Children != null)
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
