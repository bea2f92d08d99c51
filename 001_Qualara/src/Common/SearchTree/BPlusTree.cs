namespace Qualara.Common.SearchTree
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// B+tree is an extension of B-tree, where all the values said to be in the leaf nodes,
    /// either exist in the leaf nodes or not, and the leaf nodes are linked together as linked list.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <seealso cref="SearchTreeBase" />
    public partial class BPlusTree<TKey, TValue> : SearchTreeBase, ISearchTree<TKey, TValue>, IEnumerable<BPlusTreeLeafNode<TKey, TValue>>, IMaryTree
        where TKey : struct, IComparable, IComparable<TKey>, IEquatable<TKey>
        where TValue : class
    {
        /// <summary>
        /// Occurs when node underflow.
        /// </summary>
        public event NodeUnderflowHandler NodeUnderflow;

        /// <summary>
        /// Occurs when node overflow.
        /// </summary>
        public event NodeOverflowHandler NodeOverflow;

        /// <summary>
        /// Gets the root node.
        /// </summary>
        /// <value>
        /// The root node.
        /// </value>
        public BPlusTreeNodeBase<TKey> RootNode { get; private set; }

        /// <summary>
        /// Gets the minimum m to keep it balance.
        /// </summary>
        /// <value>
        /// The minimum m.
        /// </value>
        public int M { get; private set; }

        /// <summary>
        /// Gets the minimum node.
        /// </summary>
        /// <value>
        /// The minimum node.
        /// </value>
        public BPlusTreeLeafNode<TKey, TValue> MinNode
        {
            // An empty tree has a leaf as its root, so this returns that leaf. After Clear the
            // root is again an empty leaf.
            get { return GetMinNode(this.RootNode); }
        }

        /// <summary>
        /// Gets the maximum node.
        /// </summary>
        /// <value>
        /// The maximum node.
        /// </value>
        public BPlusTreeLeafNode<TKey, TValue> MaxNode
        {
            get { return GetMaxNode(this.RootNode); }
        }

        /// <summary>
        /// Gets the minimum key.
        /// </summary>
        /// <value>
        /// The minimum key.
        /// </value>
        public TKey Min
        {
            // default(TKey) is returned for an empty root, so an empty tree cannot be told apart
            // from one whose minimum is the default key.
            get { return this.RootNode.Keys.Count == 0 ? default(TKey) : this.MinNode.Keys.First(); }
        }

        /// <summary>
        /// Gets the maximum key.
        /// </summary>
        /// <value>
        /// The maximum key.
        /// </value>
        public TKey Max
        {
            get { return this.RootNode.Keys.Count == 0 ? default(TKey) : this.MaxNode.Keys.Last(); }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public override int Count
        {
            get { return BPlusTree<TKey, TValue>.GetCount(this.RootNode); }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public override int Height
        {
            get { return BPlusTree<TKey, TValue>.GetHeight(this.RootNode); }
        }

        /// <summary>
        /// Gets the keys.
        /// </summary>
        /// <value>
        /// The keys.
        /// </value>
        public IEnumerable<TKey> Keys
        {
            get
            {
                return GetKeys(this.RootNode);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BPlusTree{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="rootNode">The root node.</param>
        public BPlusTree(BPlusTreeNodeBase<TKey> rootNode)
        {
            if (rootNode == null)
            {
                throw new ArgumentNullException(nameof(rootNode));
            }

            this.RootNode = rootNode;
            // M is taken from the given root's leftmost leaf key count. The int constructor
            // overwrites it afterwards, because its new leaf has 0 keys.
            this.M = this.MinNode.N;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BPlusTree{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="m">The minimum m.</param>
        public BPlusTree(int m)
            : this(new BPlusTreeLeafNode<TKey, TValue>())
        {
            this.M = m;
        }

        /// <summary>
        /// Froms the bulk loading.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="keySelector">The key selector.</param>
        /// <param name="m">The minimum m.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// values
        /// or
        /// keySelector
        /// </exception>
        public static BPlusTree<TKey, TValue> FromBulkLoading(
            IEnumerable<TValue> values,
            Func<TValue, TKey> keySelector,
            int m)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            if (keySelector == null)
            {
                throw new ArgumentNullException(nameof(keySelector));
            }

            var keyValuePairs = values
                .Select(value => new KeyValuePair<TKey, TValue>(keySelector(value), value));

            return BPlusTree<TKey, TValue>.FromBulkLoading(keyValuePairs, m);
        }

        /// <summary>
        /// Gets the minimum leaf node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private BPlusTreeLeafNode<TKey, TValue> GetMinNode(BPlusTreeNodeBase<TKey> node)
        {
            // This follows the first child down to a leaf. It assumes every internal node has at
            // least one child and that every non-leaf node is a BPlusTreeInternalNode.
            return node.IsLeaf
                ? node as BPlusTreeLeafNode<TKey, TValue>
                : this.GetMinNode((node as BPlusTreeInternalNode<TKey>).Children.First());
        }

        /// <summary>
        /// Gets the maximum leaf node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private BPlusTreeLeafNode<TKey, TValue> GetMaxNode(BPlusTreeNodeBase<TKey> node)
        {
            return node.IsLeaf
                ? node as BPlusTreeLeafNode<TKey, TValue>
                : this.GetMaxNode((node as BPlusTreeInternalNode<TKey>).Children.Last());
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private static int GetCount(BPlusTreeNodeBase<TKey> node)
        {
            // This counts nodes, both internal and leaf, not keys. Unlike Height, it throws on a
            // null root.
            return node.IsLeaf
                ? 1
                : 1
                    + (node as BPlusTreeInternalNode<TKey>).Children
                        .Sum(childNode => BPlusTree<TKey, TValue>.GetCount(childNode));
        }

        private static int GetHeight(BPlusTreeNodeBase<TKey> node)
        {
            if (node == null)
            {
                return 0;
            }

            if (node.IsLeaf)
            {
                return 1;
            }

            return (node as BPlusTreeInternalNode<TKey>).Children
                .Max(child => BPlusTree<TKey, TValue>.GetHeight(child)) + 1;
        }

        /// <summary>
        /// Gets the keys.
        /// </summary>
        /// <param name="node">The node.</param>
        private static IEnumerable<TKey> GetKeys(BPlusTreeNodeBase<TKey> node)
        {
            // The walk is breadth-first and yields keys only from leaves. Keys come out in sorted
            // order only if all leaves sit at the same depth. The iterator is lazy, so every
            // enumeration walks the tree again.
            var queue = new Queue<BPlusTreeNodeBase<TKey>>();
            queue.Enqueue(node);

            while (queue.Count > 0)
            {
                var currentNode = queue.Dequeue();

                if (currentNode.IsLeaf)
                {
                    foreach (TKey key in currentNode.Keys)
                    {
                        yield return key;
                    }

                    continue;
                }

                foreach (var child in (currentNode as BPlusTreeInternalNode<TKey>).Children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Only leaves are reset and raise an event; internal nodes are passed over. This differs
        /// from TraverseLevelOrder, which visits every node.
        /// </summary>
        private void Unvisit(BPlusTreeNodeBase<TKey> node)
        {
            if (node.IsLeaf)
            {
                node.Unvisit();
                this.OnNodeUnvisited(new SearchTreeNodeEventArgs(node));

                return;
            }

            foreach (var child in (node as BPlusTreeInternalNode<TKey>).Children)
            {
                this.Unvisit(child);
            }
        }

        /// <summary>
        /// This visits every node, internal and leaf, level by level from the root.
        /// </summary>
        private void TraverseLevelOrder(BPlusTreeNodeBase<TKey> node)
        {
            var queue = new Queue<BPlusTreeNodeBase<TKey>>();
            queue.Enqueue(node);

            while (queue.Count > 0)
            {
                var currentNode = queue.Dequeue();
                currentNode.Visit();
                this.OnNodeVisited(new SearchTreeNodeEventArgs(currentNode));

                if (currentNode.IsLeaf == false)
                {
                    foreach (var child in (currentNode as BPlusTreeInternalNode<TKey>).Children)
                    {
                        queue.Enqueue(child);
                    }

                    continue;
                }

                // current node is leaf
            }
        }


        public override void Unvisit()
        {
            this.Unvisit(this.RootNode);
        }

        /// <summary>
        /// Adds the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentNullException">value</exception>
        public void Add(TKey key, TValue value)
        {
            // A null value throws here, while the binary tree treats null as a removal.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            BPlusTree<TKey, TValue>.Add(this.RootNode, key, value);
        }

        /// <summary>
        /// Removes all nodes in B+tree.
        /// </summary>
        public override void Clear()
        {
            this.RootNode = new BPlusTreeLeafNode<TKey, TValue>();
        }

        /// <summary>
        /// Determines whether this instance contains the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        ///   <c>true</c> if [contains] [the specified key]; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(TKey key)
        {
            // Keys is never null. Contains enumerates every key, so it costs O(n) rather than a
            // descent.
            return this.Keys != null && this.Keys.Contains(key);
        }

        /// <summary>
        /// Removes the node with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Remove(TKey key)
        {
            this.RootNode = BPlusTree<TKey, TValue>.Remove(this.RootNode, key);
        }

        /// <summary>
        /// Visits the node of tree with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// If found the value with specified key, otherwise <c>null</c>.
        /// </returns>
        public TValue Search(TKey key, Action<ISearchTreeNode> action = null)
        {
            // This scans leaves from the minimum leaf through the Next links. It is a linear
            // search over the leaf chain, not a descent by key.
            if (!(this.GetEnumerator() is IEnumerator<BPlusTreeLeafNode<TKey, TValue>> enumerator))
            {
                return default(TValue);
            }

            while (enumerator.MoveNext())
            {
                var currentNode = enumerator.Current;
                // Values is indexed in parallel with Keys, so a leaf must keep both lists aligned.
                var index = currentNode.Keys.IndexOf(key);
                if (index > -1)
                {
                    action?.Invoke(currentNode);
                    return currentNode.Values[index];
                }
            }

            return default(TValue);
        }

        /// <summary>
        /// Levels the traverse level order.
        /// </summary>
        public void TraverseLevelOrder()
        {
            this.TraverseLevelOrder(this.RootNode);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            if (this.RootNode != null)
            {
                this.RootNode.ToString(ref stringBuilder, 0);
            }
            else
            {
                stringBuilder.Append("Empty B+tree");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Both GetEnumerator methods return a new enumerator each time, starting before the
        /// minimum leaf.
        /// </summary>
        IEnumerator<BPlusTreeLeafNode<TKey, TValue>> IEnumerable<BPlusTreeLeafNode<TKey, TValue>>.GetEnumerator()
        {
            return new BPlusTreeEnumerator(this);
        }

        public IEnumerator GetEnumerator()
        {
            return new BPlusTreeEnumerator(this);
        }

        public sealed class BPlusTreeEnumerator : IEnumerator<BPlusTreeLeafNode<TKey, TValue>>
        {
            private int index;

            private readonly BPlusTree<TKey, TValue> bPlusTree;

            public BPlusTreeLeafNode<TKey, TValue> Current { get; private set; }

            object IEnumerator.Current => this.Current;

            public BPlusTreeEnumerator(BPlusTree<TKey, TValue> bPlusTree)
            {
                if (bPlusTree == null)
                {
                    throw new ArgumentNullException(nameof(bPlusTree));
                }

                this.bPlusTree = bPlusTree;

                Reset();
            }

            void IDisposable.Dispose()
            {
            }

            public bool MoveNext()
            {
                // The first call lands on the minimum leaf. Later calls follow Next until it is
                // null. Index is used only to detect that first call.
                if (++this.index == 0)
                {
                    this.Current = this.bPlusTree.MinNode;
                }
                else
                {
                    // This check catches a null MinNode after the first call, so the enumerator
                    // stops instead of throwing on Next.
                    if (this.Current == null)
                    {
                        return false;
                    }

                    if (this.Current.Next == null)
                    {
                        return false;
                    }

                    this.Current = this.Current.Next;
                }

                return true;
            }

            /// <summary>
            /// Reset only rewinds the index. Current keeps pointing at the last leaf until the next
            /// MoveNext.
            /// </summary>
            public void Reset()
            {
                this.index = -1;
            }
        }
    }
}
