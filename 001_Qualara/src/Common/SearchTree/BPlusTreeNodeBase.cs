namespace Qualara.Common.SearchTree
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Base node of B+tree.
    /// 
    /// Node of B+tree must contain as follows:
    /// 
    ///     1 - variable of size.
    ///     2 - variable of keys.
    ///     3 - variable of next node.
    ///     4 - variable of children of node.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <seealso cref="SearchTreeNodeBase" />
    public abstract class BPlusTreeNodeBase<TKey> : SearchTreeNodeBase 
        where TKey : struct, IComparable, IComparable<TKey>, IEquatable<TKey>
    {
        #region Properties
        
        /// <summary>
        /// Gets the keys.
        /// </summary>
        /// <value>
        /// The keys.
        /// </value>
        public IList<TKey> Keys { get; private set; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int N => this.Keys.Count;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BPlusTreeNodeBase{key}"/> class.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <exception cref="ArgumentNullException">keys</exception>
        protected BPlusTreeNodeBase(IList<TKey> keys)
        {
            // The list is stored as given and not copied, so the caller and this node share later
            // changes to it.
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            // N is this list's count, so a node's size always follows whatever is added to or
            // removed from the list.
            this.Keys = keys;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BPlusTreeNodeBase&lt;key&gt;"/> class.
        /// </summary>
        protected BPlusTreeNodeBase()
            : this(new List<TKey>())
        {
        }
    }
}
