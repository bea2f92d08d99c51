using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Qualara.Common.SearchTree
{
    /// <summary>
    /// Represents an R-tree that maps interval keys to values.
    /// </summary>
    /// <typeparam name="TKey">The type of the interval bounds in the tree.</typeparam>
    /// <typeparam name="TValue">The type of the values in the tree.</typeparam>
    public partial class RTree<TKey, TValue> : SearchTreeBase, ISearchTree<IInterval<TKey>, IEnumerable<TValue>> where TKey : IComparable, IComparable<TKey>, IEquatable<TKey> where TValue : class
    {
        #region Properties

        public int M { get; private set; }

        public event NodeUnderflowHandler NodeUnderflow;

        public event NodeOverflowHandler NodeOverflow;

        public RTreeNodeBase<TKey> RootNode { get; set; }

        /// <summary>
        /// In-order traverse this tree to find and return the leftmost node.
        /// </summary>
        public RTreeLeafNode<TKey, TValue> MinNode => GetMinNode(RootNode);

        /// <summary>
        /// In-order traverse this tree to find and return the rightmost node.
        /// </summary>
        public RTreeLeafNode<TKey, TValue> MaxNode => GetMaxNode(RootNode);

        public override int Count => GetCount(RootNode);

        /// <summary>
        /// Min and Max order intervals by their own comparison within a single extreme leaf.
        /// </summary>
        public IInterval<TKey> Min => MinNode.Keys.Min();

        public IInterval<TKey> Max => MaxNode.Keys.Max();

        public override int Height => GetHeight(RootNode);

        public IEnumerable<IInterval<TKey>> Keys => throw new NotSupportedException();

        #endregion Properties



        #region Constructors

        /// <summary>
        /// Initialize a new, empty instances of the RTree with the specified root
        /// node and node capacity.
        /// </summary>
        /// <param name="rootNode">The root node of the tree.</param>
        /// <param name="m">The capacity of each node.</param>
        public RTree(RTreeNodeBase<TKey> rootNode, int m)
        {
            if (rootNode == null)
            {
                throw new ArgumentNullException("rootNode");
            }

            RootNode = rootNode;
            M = m;
        }

        /// <summary>
        /// Initialize a new, empty instance of the R-Tree with the specified capacity
        /// of each node.
        /// </summary>
        /// <param name="m">The capacity of each node.</param>
        public RTree(int m) : this(new RTreeInternalNode<TKey>(new Interval<TKey>(default(TKey), default(TKey)), new List<IInterval<TKey>>(), new List<RTreeNodeBase<TKey>>()), m)
        {
        }

        #endregion Constructors



        #region Methods

        /// <summary>
        /// Find and return the leftmost leaf node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static RTreeLeafNode<TKey, TValue> GetMinNode(RTreeNodeBase<TKey> node)
        {
            // The empty root of a new or cleared tree has no children, whose Min() is then null.
            if (node == null)
            {
                return null;
            }

            // A leaf of another value type yields null from the as-cast.
            if (node.IsLeaf)
            {
                return node as RTreeLeafNode<TKey, TValue>;
            }

            if (node is RTreeInternalNode<TKey> internalNode)
            {
                // An expanded internal node with no children has no leaf below it, so it is
                // treated as malformed. An unexpanded node is walked using whatever Children it
                // holds.
                if (internalNode.IsExpanded && internalNode.Children.Count == 0)
                {
                    throw new Exception("'node' is neither a leaf node nor an internal node with child nodes.");
                }

                // Descends into the child with the smallest Bound, by the node ordering in
                // RTreeNodeBase, not the first child in the list.
                return GetMinNode(internalNode.Children.Min());
            }

            return null;
        }

        /// <summary>
        /// Find and return the rightmost leaf node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private static RTreeLeafNode<TKey, TValue> GetMaxNode(RTreeNodeBase<TKey> node)
        {
            if (node == null)
            {
                return null;
            }

            if (node.IsLeaf)
            {
                return node as RTreeLeafNode<TKey, TValue>;
            }

            if (node is RTreeInternalNode<TKey> internalNode)
            {
                if (internalNode.IsExpanded && internalNode.Children.Count == 0)
                {
                    throw new Exception("'node' is neither a leaf node nor an internal node with child nodes.");
                }

                // Descends into the child with the largest Bound, not the last child in the list.
                return GetMaxNode(internalNode.Children.Max());
            }

            return null;
        }

        /// <summary>
        /// Counts nodes. The cast assumes that every non-leaf is an RTreeInternalNode.
        /// </summary>
        private static int GetCount(RTreeNodeBase<TKey> node)
        {
            if (node.IsLeaf)
            {
                return 1;
            }

            return 1 + ((RTreeInternalNode<TKey>)node).Children.Sum(childNode => GetCount(childNode));
        }

        private static int GetHeight(ISearchTreeNode node)
        {
            if (node == null)
            {
                return 0;
            }

            if (node.IsLeaf)
            {
                return 1;
            }

            if (node is RTreeInternalNode<TKey> internalNode)
            {
                if (internalNode.IsExpanded && internalNode.Children.Count == 0)
                {
                    throw new Exception("'node' is neither a leaf node nor an internal node with child nodes.");
                }

                return internalNode.Children.Max(child => GetHeight(child)) + 1;
            }

            return 0;
        }

        /// <summary>
        /// Remove visited marks of all descendants of specified node.
        /// </summary>
        /// <param name="node"></param>
        private void Unvisit(ISearchTreeNode node)
        {
            // Only leaves are unmarked and raise NodeUnvisited. Internal nodes are only recursed
            // into.
            if (node.IsLeaf)
            {
                node.Unvisit();
                OnNodeUnvisited(new SearchTreeNodeEventArgs(node));
            }

            if (node is RTreeInternalNode<TKey> internalNode)
            {
                if (internalNode.IsExpanded && internalNode.Children.Count == 0)
                {
                    throw new Exception("'node' is neither a leaf node nor an internal node with child nodes.");
                }

                foreach (var child in internalNode.Children)
                {
                    this.Unvisit(child);
                }
            }
        }

        /// <summary>
        /// Check whether this tree contains the specified range.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        private static bool Contains(RTreeNodeBase<TKey> node, IInterval<TKey> range)
        {
            // A subtree is skipped when the range misses its Bound. A leaf matches only if one key
            // wholly contains the range; overlap alone is not enough.
            if (node != null && range.Overlaps(node.Bound))
            {
                if (node.IsLeaf)
                {
                    if (node is RTreeLeafNode<TKey, TValue> leafNode)
                    {
                        return leafNode.Keys.Any(key => key.Contains(range));
                    }
                }

                if (node is RTreeInternalNode<TKey> internalNode)
                {
                    if (internalNode.IsExpanded && internalNode.Children.Count == 0)
                    {
                        throw new Exception("'node' is neither a leaf node nor an internal node with child nodes.");
                    }

                    return internalNode.Children.Any(child => RTree<TKey, TValue>.Contains(child, range));
                }
            }

            return false;
        }

        /// <summary>
        /// Search for certain values which keys within the specified range.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="range"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        private static IEnumerable<TValue> Search(RTreeNodeBase<TKey> node, IInterval<TKey> range, Action<ISearchTreeNode> action)
        {
            // Lazy iterator: nothing runs, and action is not called, until the result is
            // enumerated. Leaves yield the values whose keys overlap the range.
            if (node != null && range.Overlaps(node.Bound))
            {
                if (node.IsLeaf)
                {
                    if (node is RTreeLeafNode<TKey, TValue> leafNode)
                    {
                        if (action != null)
                        {
                            action(leafNode);
                        }

                        for (var i = 0; i < leafNode.N; i++)
                        {
                            if (range.Overlaps(leafNode.Keys[i]))
                            {
                                yield return leafNode.Values[i];
                            }
                        }
                    }
                }

                if (node is RTreeInternalNode<TKey> internalNode)
                {
                    if (internalNode.IsExpanded)
                    {
                        if (internalNode.Children.Count == 0)
                        {
                            throw new Exception("'node' is neither a leaf node nor an internal node with child nodes.");
                        }
                    }
                    else
                    {
                        // action fires for an internal node only while it is unexpanded. Expanded
                        // nodes are walked without notification.
                        if (action != null)
                        {
                            action(internalNode);
                        }
                    }

                    foreach (var child in internalNode.Children)
                    {
                        foreach (var value in Search(child, range, action))
                        {
                            yield return value;
                        }
                    }
                }
            }
        }

        private void TraverseLevelOrder(RTreeNodeBase<TKey> node)
        {
            var queue = new Queue<RTreeNodeBase<TKey>>();
            queue.Enqueue(node);
            while (queue.Count > 0)
            {
                var curr = queue.Dequeue();
                curr.Visit();
                OnNodeVisited(new SearchTreeNodeEventArgs(curr));
                // Leaves have no Children, so they are skipped before the cast below.
                if (curr.IsLeaf)
                {
                    continue;
                }

                foreach (var child in ((RTreeInternalNode<TKey>)curr).Children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Remove visited marks of all descendants of root node.
        /// </summary>
        public override void Unvisit()
        {
            Unvisit(RootNode);
        }

        /// <summary>
        /// Remove all keys and their mapping value from this tree.
        /// </summary>
        public override void Clear()
        {
            // Leaves an empty root, as a new tree has, so the tree can be used again.
            RootNode = new RTreeInternalNode<TKey>(new Interval<TKey>(default(TKey), default(TKey)), new List<IInterval<TKey>>(), new List<RTreeNodeBase<TKey>>());
        }

        /// <summary>
        /// Check whether this tree contains the specified range.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public bool Contains(IInterval<TKey> range) => Contains(RootNode, range);

        /// <summary>
        /// Remove the specified range from this search tree.
        /// </summary>
        /// <param name="range">The range to be removed from this search tree.</param>
        public void Remove(IInterval<TKey> range) => RootNode = Remove(RootNode, range);

        /// <summary>
        /// Search for certain value which key within the specified range.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public IEnumerable<TValue> Search(IInterval<TKey> range, Action<ISearchTreeNode> action = null) => Search(RootNode, range, action);

        /// <summary>
        /// Traverse the tree in level order.
        /// </summary>
        public void TraverseLevelOrder() => this.TraverseLevelOrder(RootNode);

        /// <summary>
        /// Returns a string that represents the current search tree
        /// </summary>
        /// <returns>A string that represents the current search tree.</returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            if (RootNode != null)
            {
                RootNode.ToString(ref stringBuilder, 0);
            }
            else
            {
                stringBuilder.Append("Empty R-tree");
            }

            return stringBuilder.ToString();
        }

        #endregion Methods
    }
}
