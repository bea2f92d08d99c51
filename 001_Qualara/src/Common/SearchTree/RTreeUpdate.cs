using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Common.SearchTree
{
    /// <summary>
    /// Adding and removing: a new entry goes down to the leaf whose bound covers it, or else the
    /// nearest one, widening the bounds on its way; a node that grows past M entries is split in
    /// two halves by start, and a full root gets a new root above it.
    /// </summary>
    public partial class RTree<TKey, TValue>
    {
        /// <summary>
        /// Adds each value under the range.
        /// </summary>
        public void Add(IInterval<TKey> range, IEnumerable<TValue> values)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            foreach (var value in values)
            {
                var sibling = Insert(RootNode, range, value);
                if (sibling != null)
                {
                    var oldRoot = RootNode;
                    RootNode = new RTreeInternalNode<TKey>(
                        new Interval<TKey>(Lower(oldRoot.Bound.Start, sibling.Bound.Start), Upper(oldRoot.Bound.End, sibling.Bound.End)),
                        new List<IInterval<TKey>> { oldRoot.Bound, sibling.Bound },
                        new List<RTreeNodeBase<TKey>> { oldRoot, sibling });
                }
            }
        }

        private static TKey Lower(TKey a, TKey b) => a.CompareTo(b) <= 0 ? a : b;

        private static TKey Upper(TKey a, TKey b) => a.CompareTo(b) >= 0 ? a : b;

        private static void Widen(IInterval<TKey> bound, IInterval<TKey> range)
        {
            bound.Start = Lower(bound.Start, range.Start);
            bound.End = Upper(bound.End, range.End);
        }

        private static void SetBound(RTreeNodeBase<TKey> node)
        {
            if (node.N == 0)
            {
                return;
            }

            node.Bound.Start = node.Keys.Select(k => k.Start).Min();
            node.Bound.End = node.Keys.Select(k => k.End).Max();
        }

        /// <summary>
        /// Inserts into the subtree of node; returns the new sibling when node was split.
        /// </summary>
        private RTreeNodeBase<TKey> Insert(RTreeNodeBase<TKey> node, IInterval<TKey> range, TValue value)
        {
            if (node is RTreeLeafNode<TKey, TValue> leaf)
            {
                Widen(leaf.Bound, range);
                leaf.Keys.Add(range);
                leaf.Values.Add(value);
                return leaf.N > M ? Split(leaf) : null;
            }

            var internalNode = (RTreeInternalNode<TKey>)node;
            if (internalNode.Children.Count == 0)
            {
                // The empty tree: its root takes the range as bound and gets its first leaf.
                internalNode.Bound.Start = range.Start;
                internalNode.Bound.End = range.End;
                var first = new RTreeLeafNode<TKey, TValue>(new Interval<TKey>(range.Start, range.End), new List<IInterval<TKey>> { range }, new List<TValue> { value });
                internalNode.Keys.Add(first.Bound);
                internalNode.Children.Add(first);
                return null;
            }

            Widen(internalNode.Bound, range);
            var index = ChooseChild(internalNode, range);
            var child = internalNode.Children[index];
            var newChild = Insert(child, range, value);
            internalNode.Keys[index] = child.Bound;
            if (newChild == null)
            {
                return null;
            }

            internalNode.Keys.Insert(index + 1, newChild.Bound);
            internalNode.Children.Insert(index + 1, newChild);
            return internalNode.N > M ? Split(internalNode) : null;
        }

        /// <summary>
        /// The child whose bound covers the range, else the last one starting at or before it,
        /// else the first.
        /// </summary>
        private static int ChooseChild(RTreeInternalNode<TKey> node, IInterval<TKey> range)
        {
            var result = 0;
            for (var i = 0; i < node.Children.Count; i++)
            {
                var bound = node.Children[i].Bound;
                if (bound.Contains(range))
                {
                    return i;
                }

                if (bound.Start.CompareTo(range.Start) <= 0)
                {
                    result = i;
                }
            }

            return result;
        }

        /// <summary>
        /// Moves the upper half of the node's entries, by start, to a new sibling.
        /// </summary>
        private RTreeNodeBase<TKey> Split(RTreeNodeBase<TKey> node)
        {
            NodeOverflow?.Invoke(this, new SearchTreeNodeEventArgs(node));

            var leaf = node as RTreeLeafNode<TKey, TValue>;
            var internalNode = node as RTreeInternalNode<TKey>;
            var order = Enumerable.Range(0, node.N).OrderBy(i => node.Keys[i].Start).ToList();
            var keys = order.Select(i => node.Keys[i]).ToList();
            var half = keys.Count / 2;
            var upperKeys = keys.Skip(half).ToList();
            var upperBound = new Interval<TKey>(upperKeys.Select(k => k.Start).Min(), upperKeys.Select(k => k.End).Max());

            RTreeNodeBase<TKey> sibling;
            if (leaf != null)
            {
                var values = order.Select(i => leaf.Values[i]).ToList();
                sibling = new RTreeLeafNode<TKey, TValue>(upperBound, upperKeys, values.Skip(half).ToList());
                Refill(leaf.Values, values.Take(half));
            }
            else
            {
                var children = order.Select(i => internalNode.Children[i]).ToList();
                sibling = new RTreeInternalNode<TKey>(upperBound, upperKeys, children.Skip(half).ToList());
                Refill(internalNode.Children, children.Take(half));
            }

            Refill(node.Keys, keys.Take(half));
            SetBound(node);
            return sibling;
        }

        private static void Refill<T>(IList<T> list, IEnumerable<T> items)
        {
            var copy = items.ToList();
            list.Clear();
            foreach (var item in copy)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Removes every entry whose key equals the range from the subtree of node, drops the
        /// nodes that this leaves empty, and narrows the bounds.
        /// </summary>
        private RTreeNodeBase<TKey> Remove(RTreeNodeBase<TKey> node, IInterval<TKey> range)
        {
            if (node == null || node.N == 0 || !range.Overlaps(node.Bound))
            {
                return node;
            }

            if (node is RTreeLeafNode<TKey, TValue> leaf)
            {
                for (var i = leaf.N - 1; i >= 0; i--)
                {
                    if (leaf.Keys[i].Equals(range))
                    {
                        leaf.Keys.RemoveAt(i);
                        leaf.Values.RemoveAt(i);
                    }
                }
            }
            else if (node is RTreeInternalNode<TKey> internalNode)
            {
                for (var i = internalNode.Children.Count - 1; i >= 0; i--)
                {
                    var child = internalNode.Children[i];
                    Remove(child, range);
                    if (child.N == 0)
                    {
                        NodeUnderflow?.Invoke(this, new SearchTreeNodeEventArgs(child));
                        internalNode.Children.RemoveAt(i);
                        internalNode.Keys.RemoveAt(i);
                    }
                    else
                    {
                        internalNode.Keys[i] = child.Bound;
                    }
                }
            }

            SetBound(node);
            return node;
        }
    }
}
