using System;
using System.Collections.Generic;

namespace Qualara.Common.SearchTree
{
    /// <summary>
    /// A search tree that holds keys only.
    /// </summary>
    public interface ISearchTree<TKey> : ISearchTree
        where TKey : IComparable, IComparable<TKey>, IEquatable<TKey>
    {
        IEnumerable<TKey> Keys { get; }

        /// <summary>
        /// Min and Max are the smallest and largest keys, by the keys' own ordering.
        /// </summary>
        TKey Min { get; }
        TKey Max { get; }

        void Add(TKey key);     // if key exists in the tree, updates the existing one
        bool Contains(TKey key);
        void Remove(TKey key);
        /// <summary>
        /// Calls the action on each node passed on the way, which is what raises the visit events.
        /// </summary>
        TKey Search(TKey key, Action<ISearchTreeNode> action);   // if item is not in the tree null is returned or throws exception depending on the implementation
    }
}
