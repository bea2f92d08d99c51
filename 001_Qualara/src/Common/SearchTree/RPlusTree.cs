using System;

namespace Qualara.Common.SearchTree
{
    /// <summary>
    /// Represents a r-plus-tree.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class RPlusTree<TKey, TValue> : RTree<TKey, TValue> where TKey : IComparable, IComparable<TKey>, IEquatable<TKey> where TValue : class
    {
        #region Constructors

        /// <summary>
        /// Initialize a new, empty instances of the RTree with the specified root
        /// node and node capacity.
        /// </summary>
        /// <param name="rootNode">The root node of the tree.</param>
        /// <param name="m">The capacity of each node.</param>
        public RPlusTree(RTreeNodeBase<TKey> rootNode, int m) : base(rootNode, m)
        {
        }

        /// <summary>
        /// Initialize a new, empty instance of the R-Tree with the specified capacity
        /// of each node.
        /// </summary>
        /// <param name="m">The capacity of each node.</param>
        public RPlusTree(int m) : base(m)
        {
        }

        #endregion Constructors
    }
}
