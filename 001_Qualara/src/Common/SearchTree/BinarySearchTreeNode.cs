namespace Qualara.Common.SearchTree
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Node of binary search tree.
    /// </summary>
    /// <typeparam name="TKey">Node key type.</typeparam>
    /// <typeparam name="TValue">Node value type.</typeparam>
    /// <seealso cref="SearchTreeNodeBase" />
    /// <seealso cref="IComparable" />
    /// <seealso cref="IComparable&lt;BinarySearchTreeNode&lt;TKey, TValue&gt;&gt;" />
    public class BinarySearchTreeNode<TKey, TValue> : SearchTreeNodeBase, IComparable, IComparable<BinarySearchTreeNode<TKey, TValue>>, IEquatable<BinarySearchTreeNode<TKey, TValue>>
        where TKey : IComparable, IComparable<TKey>, IEquatable<TKey>
        where TValue : class
    {
        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public TKey Key { get; private set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public TValue Value { get; set; }

        /// <summary>
        /// Every key in this subtree must compare lower than Key, and RightChild must hold only
        /// higher keys. The tree's Add and Remove rely on that order.
        /// </summary>
        public BinarySearchTreeNode<TKey, TValue> LeftChild { get; set; }

        /// <summary>
        /// Gets or sets the right child.
        /// </summary>
        /// <value>
        /// The right child.
        /// </value>
        public BinarySearchTreeNode<TKey, TValue> RightChild { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is leaf.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is leaf; otherwise, <c>false</c>.
        /// </value>
        public override bool IsLeaf => LeftChild == null && RightChild == null;

        /// <summary>
        /// Initializes a new instance of the <see cref="BinarySearchTreeNode&lt;TKey, TValue&gt;"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public BinarySearchTreeNode(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="BinarySearchTreeNode&lt;TKey, TValue&gt;"/> class.
        /// </summary>
        /// <param name="keyValuePair">The key value pair.</param>
        public BinarySearchTreeNode(KeyValuePair<TKey, TValue> keyValuePair)
            : this(keyValuePair.Key, keyValuePair.Value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinarySearchTreeNode&lt;TKey, TValue&gt;"/> class.
        /// </summary>
        public BinarySearchTreeNode()
            : this(default(TKey), default(TValue))
        {
        }

        /// <summary>
        /// A non-null argument of another type throws InvalidCastException instead of the
        /// ArgumentException that IComparable implementers usually throw.
        /// </summary>
        public int CompareTo(object other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            if (other is BinarySearchTreeNode<TKey, TValue> == false)
            {
                throw new InvalidCastException($"The '{nameof(other)}' argument is not a {nameof(BinarySearchTreeNode<TKey, TValue>)} object.");
            }

            return CompareTo(other as BinarySearchTreeNode<TKey, TValue>);
        }

        /// <summary>
        /// Comparison and equality look only at Key, so two nodes with the same key and different
        /// values are equal.
        /// </summary>
        public int CompareTo(BinarySearchTreeNode<TKey, TValue> other)
        {
            return Key.CompareTo(other.Key);
        }

        public bool Equals(BinarySearchTreeNode<TKey, TValue> other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            return Key.Equals(other.Key);
        }

        /// <summary>
        /// A node with a null value prints as an empty line in the tree dump. The key is never
        /// printed.
        /// </summary>
        public override string ToString()
        {
            return this.Value != null ? this.Value.ToString() : string.Empty;
        }

        public override void ToString(ref StringBuilder stringBuilder, int level)
        {
            // The indent is two spaces per level. No line break is written before the node itself,
            // so the caller adds it between siblings.
            stringBuilder.AppendFormat("{0}{1}", string.Concat(Enumerable.Repeat("  ", level).ToArray()), this.ToString());

            level++;

            if (this.LeftChild != null)
            {
                stringBuilder.AppendLine();
                this.LeftChild.ToString(ref stringBuilder, level);
            }

            if (this.RightChild != null)
            {
                stringBuilder.AppendLine();
                this.RightChild.ToString(ref stringBuilder, level);
            }
        }
    }
}
