namespace Qualara.Common.SearchTree
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Binary search tree which as follows:
    /// 
    /// 1 - The left subtree of a node contains only nodes with keys 
    ///     less than the node's key.
    /// 2 - The right subtree of a node contains only nodes with keys 
    ///     greater than the node's key. 
    /// 3 - The left and right subtree each must also be a binary tree.
    /// 4 - There must be no duplicate nodes.
    /// </summary>
    /// <typeparam name="TKey">Node key type.</typeparam>
    /// <typeparam name="TValue">Node value type.</typeparam>
    /// <seealso cref="ISearchTree&lt;TKey, TValue&gt;" />
    public class BinarySearchTree<TKey, TValue> : SearchTreeBase, ISearchTree<TKey, TValue>
        where TKey : IComparable, IComparable<TKey>, IEquatable<TKey>
        where TValue : class
    {
        #region Properties

        /// <summary>
        /// Gets the root node.
        /// </summary>
        /// <value>
        /// Root node.
        /// </value>
        public BinarySearchTreeNode<TKey, TValue> RootNode { get; private set; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public override int Count => BinarySearchTree<TKey, TValue>.GetCount(RootNode);

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public override int Height => BinarySearchTree<TKey, TValue>.GetHeight(RootNode);

        /// <summary>
        /// Gets the left most node.
        /// </summary>
        /// <value>
        /// Minimum number of node.
        /// </value>
        public BinarySearchTreeNode<TKey, TValue> MinNode
        {
            // Throws ArgumentException on an empty tree rather than returning null, so Min, Max
            // and Keys all throw when there is no root.
            get
            {
                if (this.RootNode == null)
                {
                    throw new ArgumentException();
                }

                return BinarySearchTree<TKey, TValue>.GetMinNode(RootNode);
            }
        }

        /// <summary>
        /// Gets the right most node.
        /// </summary>
        /// <value>
        /// A maximum number of node.
        /// </value>
        public BinarySearchTreeNode<TKey, TValue> MaxNode
        {
            get
            {
                if (this.RootNode == null)
                {
                    throw new ArgumentException();
                }

                return BinarySearchTree<TKey, TValue>.GetMaxNode(RootNode);
            }
        }

        /// <summary>
        /// Gets the minimum key.
        /// </summary>
        /// <value>
        /// The minimum key.
        /// </value>
        public TKey Min => MinNode.Key;
        
        /// <summary>
        /// Gets the maximum key.
        /// </summary>
        /// <value>
        /// The maximum key.
        /// </value>
        public TKey Max => MaxNode.Key;

        /// <summary>
        /// Gets the keys.
        /// </summary>
        /// <value>
        /// The keys.
        /// </value>
        public IEnumerable<TKey> Keys => BinarySearchTree<TKey, TValue>.GetKeys(RootNode, Min, Max);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BinarySearchTree&lt;TKey, TValue&gt;"/> class.
        /// </summary>
        /// <param name="rootNode">The root node.</param>
        /// <exception cref="ArgumentNullException">rootNode</exception>
        public BinarySearchTree(BinarySearchTreeNode<TKey, TValue> rootNode)
        {
            if (rootNode == null)
            {
                throw new ArgumentNullException(nameof(rootNode));
            }

            RootNode = rootNode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinarySearchTree&lt;key, value&gt;"/> class.
        /// </summary>
        public BinarySearchTree()
        {
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Froms the bulk loading.
        /// </summary>
        /// <param name="keyValuePairs">The key value pairs.</param>
        /// <param name="isBalanced">if set to <c>true</c> [is balanced].</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">values</exception>
        public static BinarySearchTree<TKey, TValue> FromBulkLoading(IEnumerable<KeyValuePair<TKey, TValue>> keyValuePairs, bool isBalanced = true)
        {
            if (keyValuePairs == null)
            {
                throw new ArgumentNullException(nameof(keyValuePairs));
            }

            // Sorting is required because the balanced build picks the middle element of each
            // slice as the subtree root. OrderBy is stable, so duplicate keys keep their input
            // order and the last of them is the one kept.
            var values = keyValuePairs
                .OrderBy(x => x.Key)
                .ToArray();

            // An empty input gives a tree with a null root, not one built from a default node.
            if (values.Length == 0)
            {
                return new BinarySearchTree<TKey, TValue>();
            }

            // The balanced path builds nodes directly from the sorted array and never calls Add,
            // so duplicate keys are merged here, keeping the last value as Add would.
            if (isBalanced)
            {
                var distinct = values
                    .Where((x, i) => i == values.Length - 1 || x.Key.CompareTo(values[i + 1].Key) != 0)
                    .ToArray();
                return new BinarySearchTree<TKey, TValue>(
                    BinarySearchTree<TKey, TValue>.GetRootNodeFromValues(distinct));
            }

            // The unbalanced path inserts keys in ascending order, so every node gets only a right
            // child and the tree becomes a chain of height n.
            var binarySearchTree = new BinarySearchTree<TKey, TValue>();
            foreach (var value in values)
            {
                // Add treats a null value as a removal, so pairs with a null value are dropped
                // here, unlike in the balanced path.
                binarySearchTree.Add(value.Key, value.Value);
            }

            return binarySearchTree;
        }

        /// <summary>
        /// Gets the root node from values.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        private static BinarySearchTreeNode<TKey, TValue> GetRootNodeFromValues(
            KeyValuePair<TKey, TValue>[] source)
        {
            var length = source.Length;
            if (length == 0)
            {
                return null;
            }

            // For an even length the upper middle is chosen: length 4 gives index 2, leaving 2
            // keys on the left and 1 on the right.
            var middle = length / 2;
            var rootNode = new BinarySearchTreeNode<TKey, TValue>(source[middle]);

            BinarySearchTree<TKey, TValue>.AddChildrenFromValues(source, middle, rootNode);
            return rootNode;
        }

        /// <summary>
        /// Adds the children from values.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="middle">The middle value.</param>
        /// <param name="node">The node.</param>
        private static void AddChildrenFromValues(
            KeyValuePair<TKey, TValue>[] source,
            int middle,
            BinarySearchTreeNode<TKey, TValue> node)
        {
            // Each child is built from a copied slice of the array, so every level allocates new
            // arrays and the whole build costs O(n log n) copying.
            var length = source.Length;

            // left child
            var leftLength = middle;
            // The left slice is source[0..middle), which holds every key smaller than the node's
            // key.
            if (leftLength > 0)
            {
                var left = new KeyValuePair<TKey, TValue>[middle];
                Array.Copy(source, left, middle);

                var leftMiddle = leftLength / 2;
                var leftNode = new BinarySearchTreeNode<TKey, TValue>(left[leftMiddle]);
                node.LeftChild = leftNode;

                // A slice of length 1 has leftMiddle 0, so it becomes a leaf and the recursion
                // stops there. Longer slices always have leftMiddle of at least 1.
                if (leftMiddle > 0)
                {
                    BinarySearchTree<TKey, TValue>.AddChildrenFromValues(left, leftMiddle, leftNode);
                }
            }

            // right child
            var rightLength = length - middle - 1;
            if (rightLength > 0)
            {
                var right = new KeyValuePair<TKey, TValue>[rightLength];
                Array.Copy(source, middle + 1, right, 0, rightLength);

                var rightMiddle = rightLength / 2;
                var rightNode = new BinarySearchTreeNode<TKey, TValue>(right[rightMiddle]);
                node.RightChild = rightNode;

                // A right slice of length 2 has rightMiddle 1, so its node takes the upper key and
                // the lower key becomes its left child.
                if (rightMiddle > 0)
                {
                    BinarySearchTree<TKey, TValue>.AddChildrenFromValues(right, rightMiddle, rightNode);
                }
            }
        }

        /// <summary>
        /// Froms the bulk loading.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="keySelector">The key selector.</param>
        /// <param name="isBalanced">if set to <c>true</c> [is balanced].</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// values
        /// or
        /// keySelector
        /// </exception>
        public static BinarySearchTree<TKey, TValue> FromBulkLoading(
            IEnumerable<TValue> values,
            Func<TValue, TKey> keySelector,
            bool isBalanced = true)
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

            return BinarySearchTree<TKey, TValue>.FromBulkLoading(keyValuePairs, isBalanced);
        }

        /// <summary>
        /// Gets the left most node of node.
        /// </summary>
        /// <param name="node">The current node.</param>
        /// <returns></returns>
        private static BinarySearchTreeNode<TKey, TValue> GetMinNode(BinarySearchTreeNode<TKey, TValue> node)
        {
            return node.LeftChild == null
                ? node
                : BinarySearchTree<TKey, TValue>.GetMinNode(node.LeftChild);
        }

        /// <summary>
        /// Gets the right most node of node.
        /// </summary>
        /// <param name="node">The current node.</param>
        /// <returns></returns>
        private static BinarySearchTreeNode<TKey, TValue> GetMaxNode(BinarySearchTreeNode<TKey, TValue> node)
        {
            return node.RightChild == null
                ? node
                : BinarySearchTree<TKey, TValue>.GetMaxNode(node.RightChild);
        }

        private static int GetCount(BinarySearchTreeNode<TKey, TValue> node)
        {
            if (node == null)
            {
                return 0;
            }

            // The IsLeaf shortcut only avoids two recursive calls that would return 0. The count
            // is the number of nodes.
            return node.IsLeaf
                ? 1
                : 1
                    + BinarySearchTree<TKey, TValue>.GetCount(node.LeftChild)
                    + BinarySearchTree<TKey, TValue>.GetCount(node.RightChild);
        }

        private static int GetHeight(BinarySearchTreeNode<TKey, TValue> node)
        {
            // Height counts nodes, not edges: an empty tree is 0 and a single node is 1.
            return node == null ? 0 : Math.Max(
                BinarySearchTree<TKey, TValue>.GetHeight(node.LeftChild),
                BinarySearchTree<TKey, TValue>.GetHeight(node.RightChild)) + 1;
        }

        /// <summary>
        /// Gets the keys between from and to.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <returns></returns>
        private static IEnumerable<TKey> GetKeys(BinarySearchTreeNode<TKey, TValue> node, TKey from, TKey to)
        {
            // Keys evaluates Min and Max first, so it throws on an empty tree instead of returning
            // an empty sequence.
            var queue = new Queue<TKey>();

            // get sorted keys from range
            BinarySearchTree<TKey, TValue>.FillKeysInQueue(node, queue, from, to);

            return queue;
        }

        /// <summary>
        /// Fills the keys in queue.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="queue">The queue.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        private static void FillKeysInQueue(BinarySearchTreeNode<TKey, TValue> node, Queue<TKey> queue, TKey from, TKey to)
        {
            if (node == null)
            {
                return;
            }

            var current = node.Key;
            // The left subtree can hold keys in range only if from is below the current key, and
            // the right subtree only if to is above it. This prunes branches that lie outside
            // [from, to].
            var fromCompare = from.CompareTo(current);
            var toCompare = to.CompareTo(current);

            if (fromCompare < 0)
            {
                BinarySearchTree<TKey, TValue>.FillKeysInQueue(node.LeftChild, queue, from, to);
            }

            // The bounds are inclusive. Visiting left, then self, then right leaves the queue in
            // ascending key order.
            if (fromCompare <= 0 && toCompare >= 0)
            {
                queue.Enqueue(current);
            }

            if (toCompare > 0)
            {
                BinarySearchTree<TKey, TValue>.FillKeysInQueue(node.RightChild, queue, from, to);
            }
        }

        #endregion

        #region Instances methods

        /// <summary>
        /// Unvisits all visited nodes.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        private void Unvisit(BinarySearchTreeNode<TKey, TValue> node)
        {
            // This is a pre-order walk, so the parent raises its unvisited event before its
            // children. It throws if node is null, which happens when the tree is empty.
            node.Unvisit();
            this.OnNodeUnvisited(new SearchTreeNodeEventArgs(node));

            if (node.LeftChild != null)
            {
                Unvisit(node.LeftChild);
            }

            if (node.RightChild != null)
            {
                Unvisit(node.RightChild);
            }
        }

        /// <summary>
        /// Adds the specified key to child nodes with subtree.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private static BinarySearchTreeNode<TKey, TValue> Add(BinarySearchTreeNode<TKey, TValue> node, TKey key, TValue value)
        {
            if (node == null)
            {
                return new BinarySearchTreeNode<TKey, TValue>(key, value);
            }

            // An equal key replaces the stored value in place, so the tree never holds two nodes
            // with the same key.
            var compareKey = key.CompareTo(node.Key);
            if (compareKey < 0)
            {
                node.LeftChild = BinarySearchTree<TKey, TValue>.Add(node.LeftChild, key, value);
            }
            else if (compareKey > 0)
            {
                node.RightChild = BinarySearchTree<TKey, TValue>.Add(node.RightChild, key, value);
            }
            else
            {
                node.Value = value;
            }

            return node;
        }

        /// <summary>
        /// Determines whether this instance contains the specified key.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        ///   <c>true</c> if [contains] [the specified key]; otherwise, <c>false</c>.
        /// </returns>
        private static bool Contains(BinarySearchTreeNode<TKey, TValue> node, TKey key)
        {
            if (node == null)
            {
                return false;
            }

            var compareKey = key.CompareTo(node.Key);

            if (compareKey < 0)
            {
                return BinarySearchTree<TKey, TValue>.Contains(node.LeftChild, key);
            }

            if (compareKey > 0)
            {
                return BinarySearchTree<TKey, TValue>.Contains(node.RightChild, key);
            }

            return true;
        }

        /// <summary>
        /// Removes the specified key from child nodes of specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="key">The key.</param>
        public static BinarySearchTreeNode<TKey, TValue> Remove(BinarySearchTreeNode<TKey, TValue> node, TKey key)
        {
            if (node == null)
            {
                return null;
            }

            // Each recursive call returns the new subtree root, and the parent re-links it. That
            // is why the caller must assign the result.
            var compareKey = key.CompareTo(node.Key);
            if (compareKey < 0)
            {
                node.LeftChild = BinarySearchTree<TKey, TValue>.Remove(node.LeftChild, key);
            }
            else if (compareKey > 0)
            {
                node.RightChild = BinarySearchTree<TKey, TValue>.Remove(node.RightChild, key);
            }
            else
            {
                // node with only one child or no child
                if (node.RightChild == null)
                {
                    return node.LeftChild;
                }

                if (node.LeftChild == null)
                {
                    return node.RightChild;
                }

                // node has two children
                var tempNode = node;
                node = BinarySearchTree<TKey, TValue>.GetMinNode(tempNode.RightChild);

                // RemoveMinNode must run before the left link is set. It detaches the successor
                // from the right subtree, keeping the successor's own right child. If the
                // successor is the direct right child, this returns that child's right subtree.
                node.RightChild = BinarySearchTree<TKey, TValue>.RemoveMinNode(tempNode.RightChild);
                node.LeftChild = tempNode.LeftChild;
            }

            return node;
        }

        private static BinarySearchTreeNode<TKey, TValue> RemoveMinNode(BinarySearchTreeNode<TKey, TValue> node)
        {
            // The leftmost node has no left child, so its right subtree takes its place.
            if (node.LeftChild == null)
            {
                return node.RightChild;
            }

            node.LeftChild = BinarySearchTree<TKey, TValue>.RemoveMinNode(node.LeftChild);
            return node;
        }

        private static BinarySearchTreeNode<TKey, TValue> RemoveMaxNode(BinarySearchTreeNode<TKey, TValue> node)
        {
            if (node.RightChild == null)
            {
                return node.LeftChild;
            }

            node.RightChild = BinarySearchTree<TKey, TValue>.RemoveMaxNode(node.RightChild);
            return node;
        }

        private TValue Search(BinarySearchTreeNode<TKey, TValue> node, TKey key, Action<ISearchTreeNode> action)
        {
            if (node == null)
            {
                return null;
            }

            var compareKey = key.CompareTo(node.Key);

            if (compareKey < 0)
            {
                return this.Search(node.LeftChild, key, action);
            }
            
            if (compareKey > 0)
            {
                return this.Search(node.RightChild, key, action);
            }
            
            // The callback runs only on a match. A missing key returns null and the callback is
            // never invoked.
            action?.Invoke(node);
            return node.Value;
        }

        public override void Unvisit()
        {
            if (this.RootNode == null)
            {
                return;
            }

            this.Unvisit(this.RootNode);
        }

        /// <summary>
        /// Adds the specified value to the tree.
        /// </summary>
        /// <param name="key">The key of the node.</param>
        /// <param name="value">The value of the node.</param>
        public void Add(TKey key, TValue value)
        {
            // A null value is treated as a request to remove the key rather than to store null, so
            // Search never returns null for a key that is present.
            if (value == null)
            {
                // remove node
                this.Remove(key);
                return;
            }

            this.RootNode = BinarySearchTree<TKey, TValue>.Add(this.RootNode, key, value);
        }

        /// <summary>
        /// Removes all nodes in binary search tree.
        /// </summary>
        public override void Clear()
        {
            this.RootNode = null;
        }

        /// <summary>
        /// Determines whether this instance contains the specified node.
        /// </summary>
        /// <param name="key">The node key of the tree.</param>
        /// <returns>
        ///   <c>true</c> if [contains] [the specified node]; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(TKey key)
        {
            return BinarySearchTree<TKey, TValue>.Contains(RootNode, key);
        }

        /// <summary>
        /// Removes the node with the specified key.
        /// </summary>
        /// <param name="key">The node key.</param>
        public void Remove(TKey key)
        {
            this.RootNode = BinarySearchTree<TKey, TValue>.Remove(this.RootNode, key);
        }

        /// <summary>
        /// Visits the node of tree with the specified node key.
        /// </summary>
        /// <param name="key">The node key.</param>
        /// <returns>
        /// Value of specified node. Otherwise, <c>null</c>.
        /// </returns>
        public TValue Search(TKey key, Action<ISearchTreeNode> action = null)
        {
            return this.Search(this.RootNode, key, action);
        }

        /// <summary>
        /// Levels the traverse pre order.
        /// </summary>
        /// <param name="node">The node.</param>
        public void TraversePreOrder(BinarySearchTreeNode<TKey, TValue> node)
        {
            if (node == null)
            {
                return;
            }

            // root
            node.Visit();
            this.OnNodeVisited(new SearchTreeNodeEventArgs(node));

            // left
            TraversePreOrder(node.LeftChild);

            // right
            TraversePreOrder(node.RightChild);
        }

        public void TraversePreOrder()
        {
            this.TraversePreOrder(this.RootNode);
        }

        /// <summary>
        /// Levels the travserse in order.
        /// </summary>
        /// <param name="node">The node.</param>
        public void TraverseInOrder(BinarySearchTreeNode<TKey, TValue> node)
        {
            if (node == null)
            {
                return;
            }

            // left
            TraverseInOrder(node.LeftChild);

            // root
            node.Visit();
            this.OnNodeVisited(new SearchTreeNodeEventArgs(node));

            // right
            TraverseInOrder(node.RightChild);
        }

        public void TraverseInOrder()
        {
            this.TraverseInOrder(this.RootNode);
        }

        /// <summary>
        /// Levels the traverse post order.
        /// </summary>
        /// <param name="node">The node.</param>
        public void TraversePostOrder(BinarySearchTreeNode<TKey, TValue> node)
        {
            if (node == null)
            {
                return;
            }

            // left
            TraversePostOrder(node.LeftChild);

            // right
            TraversePostOrder(node.RightChild);

            // root
            node.Visit();
            this.OnNodeVisited(new SearchTreeNodeEventArgs(node));
        }

        public void TraversePostOrder()
        {
            this.TraversePostOrder(this.RootNode);
        }

        /// <summary>
        /// Each node is written on its own line, indented two spaces per depth level, with the left
        /// child before the right child. A one-child node gives no sign of which side the child is
        /// on.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            if (this.RootNode != null)
            {
                this.RootNode.ToString(ref stringBuilder, 0);
            }
            else
            {
                stringBuilder.Append("Empty binary search tree.");
            }

            return stringBuilder.ToString();
        }

        #endregion
    }
}
