/*
 * Keeps a B-tree of keys whose nodes split when they reach M keys. Add walks down to a leaf and
 * inserts the key in order. On the way back up, Split cuts each full node into a new left sibling,
 * and the old node keeps the middle key at its front. The parent then moves that key up into
 * itself, and at the root a new root is made. Search, Count, Height and Keys walk RootNode
 * recursively or level by level. Unvisit and TraverseLevelOrder clear or set visit marks and raise
 * the base class node events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Qualara.Common.SearchTree
{
    public partial class BTree<TKey> : SearchTreeBase, ISearchTree<TKey> where TKey : struct, IComparable, IComparable<TKey>, IEquatable<TKey>
    {
        #region Properties

        /// <summary>
        /// Add splits a node as soon as its N reaches M, so between calls every node holds fewer
        /// than M keys.
        /// </summary>
        public int M { get; private set; }

        public event NodeUnderflowHandler NodeUnderflow;

        public event NodeOverflowHandler NodeOverflow;

        public BTreeNode<TKey> RootNode { get; private set; }

        public BTreeNode<TKey> MinNode => GetMinNode(RootNode);

        public BTreeNode<TKey> MaxNode => GetMaxNode(RootNode);

        /// <summary>
        /// An empty root means an empty tree, so default(TKey) comes back instead of a key read
        /// from an empty list.
        /// </summary>
        public TKey Min => RootNode.Keys.Count == 0 ? default(TKey) : MinNode.Keys.First();

        public TKey Max => RootNode.Keys.Count == 0 ? default(TKey) : MaxNode.Keys.Last();

        /// <summary>
        /// Counts nodes, not keys: a root with two leaf children gives 3, whatever the number of
        /// keys.
        /// </summary>
        public override int Count => GetCount(RootNode);

        public override int Height => GetHeight(RootNode);

        /// <summary>
        /// Keys come out level by level through GetKeys, not sorted; for example, root [5] with
        /// leaves [1, 3] and [7] yields 5, 1, 3, 7.
        /// </summary>
        public IEnumerable<TKey> Keys => GetKeys(RootNode);

        #endregion Properties



        #region Constructors

        public BTree(BTreeNode<TKey> rootNode, int m)
        {
            if (rootNode == null)
            {
                throw new ArgumentNullException("rootNode");
            }

            RootNode = rootNode;
            M = m;
        }

        /// <summary>
        /// Starts with one empty leaf as root.
        /// </summary>
        public BTree(int m) : this(new BTreeNode<TKey>(), m)
        {
        }

        #endregion Constructors



        #region Methods

        /// <summary>
        /// Follows the first child down to a leaf, which holds the smallest keys because children
        /// are kept in key order.
        /// </summary>
        private BTreeNode<TKey> GetMinNode(BTreeNode<TKey> node)
        {
            if (node.IsLeaf)
            {
                return node;
            }

            return GetMinNode(node.Children.First());
        }

        private BTreeNode<TKey> GetMaxNode(BTreeNode<TKey> node)
        {
            if (node.IsLeaf)
            {
                return node;
            }

            return GetMaxNode(node.Children.Last());
        }

        private static int GetCount(BTreeNode<TKey> node)
        {
            if (node.IsLeaf)
            {
                return 1;
            }

            return 1 + node.Children.Sum(childNode => GetCount(childNode));
        }

        /// <summary>
        /// Height is measured in nodes: a lone leaf root is 1. A null root is 0.
        /// </summary>
        private static int GetHeight(BTreeNode<TKey> node)
        {
            if (node == null)
            {
                return 0;
            }

            if (node.IsLeaf)
            {
                return 1;
            }

            return node.Children.Max(child => GetHeight(child)) + 1;
        }

        /// <summary>
        /// Uses a breadth-first queue. The sequence is lazy, so it walks the tree as it stands when
        /// enumerated, not when Keys was read.
        /// </summary>
        private static IEnumerable<TKey> GetKeys(BTreeNode<TKey> node)
        {
            var queue = new Queue<BTreeNode<TKey>>();
            queue.Enqueue(node);
            while (queue.Count > 0)
            {
                var curr = queue.Dequeue();
                foreach (var key in curr.Keys)
                {
                    yield return key;
                }

                foreach (var child in curr.Children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Remove visited marks of all descendants of specified node.
        /// </summary>
        /// <param name="node"></param>
        private void Unvisit(BTreeNode<TKey> node)
        {
            // Only leaves get Unvisit and an unvisited event; internal nodes are passed through to
            // reach them.
            if (node.IsLeaf)
            {
                node.Unvisit();
                OnNodeUnvisited(new SearchTreeNodeEventArgs(node));
            }
            else
            {
                foreach (var child in node.Children)
                {
                    this.Unvisit(child);
                }
            }
        }

        /// <summary>
        /// Returns null when node still has fewer than M keys after the insert. Otherwise it
        /// returns the new left sibling made by Split, and the caller must then lift the first key
        /// of node into itself.
        /// </summary>
        private BTreeNode<TKey> Add(BTreeNode<TKey> node, TKey key)
        {
            var index = 0;
            var keys = node.Keys;
            BTreeNode<TKey> newNode = null;

            // Find a subtree for 'key'.
            if (node.IsLeaf)
            {
                // Stops at the first larger key, so a duplicate goes after its equal keys;
                // inserting 3 into keys 1, 3 gives 1, 3, 3.
                for (index = 0; index < node.N; index++)
                {
                    if (key.CompareTo(keys[index]) < 0)
                        break;
                }

                keys.Insert(index, key);
            }
            else
            {
                // index can reach N, meaning the last child, because an internal node has one more
                // child than keys.
                for (index = 0; index <= node.N; index++)
                {
                    // Past the last key, or 'key' is in subtree of child node
                    if (index == node.N || key.CompareTo(keys[index]) < 0)
                    {
                        var newChild = Add(node.Children[index], key);
                        if (newChild == null)
                        {
                            return null;
                        }

                        // The split child keeps the middle key first; move it up into this node.
                        keys.Insert(index, node.Children[index].Keys.First());
                        node.Children[index].Keys.RemoveAt(0);
                        newNode = newChild;
                        break;
                    }
                }
            }

            // Link with child node
            if (newNode != null)
            {
                // Inserting the new left sibling at index puts it before the child it was split
                // from, matching the separator just inserted at the same key index.
                node.Children.Insert(index, newNode);
            }

            return node.N < M ? null : Split(node);
        }

        /// <summary>
        /// Cuts the front of node off into a new node: the first M / 2 - 1 keys and the first M / 2
        /// children. With M = 4 and keys [a, b, c, d], the new node gets [a] and node keeps [b, c,
        /// d], where b is the middle key the caller moves up. A leaf has no children, so children
        /// is empty.
        /// </summary>
        private BTreeNode<TKey> Split(BTreeNode<TKey> node)
        {
            var m = M / 2;

            var keys = node.Keys.Take(m - 1).ToList();
            var children = node.Children.Take(m).ToList();
            // Removing at index 0 once per copied item drops exactly the copied prefix.
            for (var i = 0; i < keys.Count; i++)
            {
                node.Keys.RemoveAt(0);
            }

            for (var i = 0; i < children.Count; i++)
            {
                node.Children.RemoveAt(0);
            }

            return new BTreeNode<TKey>(keys, children);
        }

        /// <summary>
        /// Searches depth-first through every child in order instead of comparing with separators,
        /// and runs action on the node holding the key. Returns default(TKey) when the key is not
        /// found.
        /// </summary>
        private static TKey Search(BTreeNode<TKey> node, TKey key, Action<ISearchTreeNode> action)
        {
            if (node == null)
            {
                return default(TKey);
            }

            if (node.Keys.Contains(key))
            {
                if (action != null)
                {
                    action(node);
                }

                return key;
            }

            foreach (var child in node.Children)
            {
                var result = Search(child, key, action);
                // default(TKey) doubles as the not-found result, so a key equal to it, such as 0
                // for int, is treated as absent, and Contains returns false for it.
                if (!result.Equals(default(TKey)))
                {
                    return result;
                }
            }

            return default(TKey);
        }

        /// <summary>
        /// Visits every node, internal ones included: parents before children, and left to right
        /// within a level.
        /// </summary>
        private void TraverseLevelOrder(BTreeNode<TKey> node)
        {
            var queue = new Queue<BTreeNode<TKey>>();
            queue.Enqueue(node);
            while (queue.Count > 0)
            {
                var curr = queue.Dequeue();
                curr.Visit();
                OnNodeVisited(new SearchTreeNodeEventArgs(curr));
                foreach (var child in curr.Children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        public override void Unvisit()
        {
            Unvisit(RootNode);
        }

        public void Add(TKey key)
        {
            var newNode = Add(RootNode, key);
            if (newNode != null)
            {
                // The old root has just been split: newNode is its left half and its first key is
                // the separator, so the new root holds that one key between the two halves. Height
                // grows by one only here.
                var separator = RootNode.Keys.First();
                RootNode.Keys.RemoveAt(0);
                RootNode = new BTreeNode<TKey>(new List<TKey>() { separator }, new List<BTreeNode<TKey>>() { newNode, RootNode });
            }
        }

        public override void Clear()
        {
            // Leaves an empty leaf root so the tree can be used again.
            RootNode = new BTreeNode<TKey>();
        }

        public bool Contains(TKey key)
        {
            var value = Search(key);
            return !value.Equals(default(TKey));
        }

        /// <summary>
        /// The node returned by the recursive Remove becomes the root.
        /// </summary>
        public void Remove(TKey key) => RootNode = Remove(RootNode, key);

        public TKey Search(TKey key, Action<ISearchTreeNode> action = null) => Search(RootNode, key, action);

        public void TraverseLevelOrder() => TraverseLevelOrder(RootNode);

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            if (RootNode != null)
            {
                RootNode.ToString(ref stringBuilder, 0);
            }
            else
            {
                stringBuilder.Append("Empty B-tree.");
            }

            return stringBuilder.ToString();
        }

        #endregion Methods
    }
}
