using System;
using System.Collections.Generic;

namespace Qualara.Common.SearchTree
{
    /// <summary>
    /// A search tree that maps keys to values; TValue is restricted to reference types so that a
    /// search can return null.
    /// </summary>
    public interface ISearchTree<TKey, TValue> : ISearchTree
        where TKey : IComparable, IComparable<TKey>, IEquatable<TKey>
        where TValue : class
    {
        IEnumerable<TKey> Keys { get; }

        TKey Min { get; }
        TKey Max { get; }

        void Add(TKey key, TValue value);     // if key exists in the tree, updates the existing one
        bool Contains(TKey key);
        void Remove(TKey key);
        /// <summary>
        /// For a missing key, check the implementation's behaviour before relying on a null result.
        /// </summary>
        TValue Search(TKey key, Action<ISearchTreeNode> action);   // if item is not in the tree null is returned or throws exception depending on the implementation
    }
}
