using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Common.SearchTree
{
    /// <summary>
    /// Building, adding and removing: bulk loading fills leaves of M sorted entries, linked in
    /// order, under internal nodes keyed by each child's first key. A single entry goes into the
    /// leaf whose keys cover it, in key order, replacing the value of an equal key.
    /// </summary>
    public partial class BPlusTree<TKey, TValue>
    {
        public static BPlusTree<TKey, TValue> FromBulkLoading(IEnumerable<KeyValuePair<TKey, TValue>> keyValuePairs, int m)
        {
            if (keyValuePairs == null)
            {
                throw new ArgumentNullException(nameof(keyValuePairs));
            }

            if (m < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(m));
            }

            var sorted = keyValuePairs.OrderBy(kv => kv.Key).ToList();
            if (sorted.Count == 0)
            {
                return new BPlusTree<TKey, TValue>(m);
            }

            var leaves = new List<BPlusTreeLeafNode<TKey, TValue>>();
            for (var i = 0; i < sorted.Count; i += m)
            {
                var leaf = new BPlusTreeLeafNode<TKey, TValue>(sorted.Skip(i).Take(m).ToList());
                if (leaves.Count > 0)
                {
                    leaves[leaves.Count - 1].Next = leaf;
                }

                leaves.Add(leaf);
            }

            var level = leaves.Cast<BPlusTreeNodeBase<TKey>>().ToList();
            var fanout = Math.Max(2, m);
            while (level.Count > 1)
            {
                var parents = new List<BPlusTreeNodeBase<TKey>>();
                for (var i = 0; i < level.Count; i += fanout)
                {
                    var children = level.Skip(i).Take(fanout).ToList();
                    parents.Add(new BPlusTreeInternalNode<TKey>(children.Select(FirstKey).ToList(), children));
                }

                level = parents;
            }

            return new BPlusTree<TKey, TValue>(level[0]) { M = m };
        }

        private static TKey FirstKey(BPlusTreeNodeBase<TKey> node)
        {
            while (node is BPlusTreeInternalNode<TKey> internalNode)
            {
                node = internalNode.Children[0];
            }

            return node.Keys[0];
        }

        /// <summary>
        /// The leaf under node whose key range holds key: the last child whose first key is not
        /// above it, or the first child.
        /// </summary>
        private static BPlusTreeLeafNode<TKey, TValue> FindLeaf(BPlusTreeNodeBase<TKey> node, TKey key)
        {
            while (node is BPlusTreeInternalNode<TKey> internalNode)
            {
                var next = internalNode.Children[0];
                foreach (var child in internalNode.Children)
                {
                    if (child.N > 0 && FirstKey(child).CompareTo(key) <= 0)
                    {
                        next = child;
                    }
                }

                node = next;
            }

            return node as BPlusTreeLeafNode<TKey, TValue>;
        }

        private static void Add(BPlusTreeNodeBase<TKey> node, TKey key, TValue value)
        {
            var leaf = FindLeaf(node, key);
            var index = 0;
            while (index < leaf.N && leaf.Keys[index].CompareTo(key) < 0)
            {
                index++;
            }

            if (index < leaf.N && leaf.Keys[index].Equals(key))
            {
                leaf.Values[index] = value;
                return;
            }

            leaf.Keys.Insert(index, key);
            leaf.Values.Insert(index, value);
        }

        private static BPlusTreeNodeBase<TKey> Remove(BPlusTreeNodeBase<TKey> node, TKey key)
        {
            if (node == null)
            {
                return null;
            }

            var leaf = FindLeaf(node, key);
            var index = leaf?.Keys.IndexOf(key) ?? -1;
            if (index >= 0)
            {
                leaf.Keys.RemoveAt(index);
                leaf.Values.RemoveAt(index);
            }

            return node;
        }
    }

    public partial class BTree<TKey>
    {
        /// <summary>
        /// Takes the key out of the node that holds it; the nodes are not rebalanced.
        /// </summary>
        private static BTreeNode<TKey> Remove(BTreeNode<TKey> node, TKey key)
        {
            if (node == null)
            {
                return null;
            }

            if (!node.Keys.Remove(key))
            {
                foreach (var child in node.Children.Where(c => c != null))
                {
                    Remove(child, key);
                }
            }

            return node;
        }
    }
}
