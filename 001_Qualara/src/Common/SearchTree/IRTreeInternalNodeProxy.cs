using System;
using System.Collections.Generic;

namespace Qualara.Common.SearchTree
{
    /// <summary>
    /// Placeholder for internal R-tree nodes that are built only when they are needed.
    /// </summary>
    public interface IRTreeInternalNodeProxy<TKey>
        where TKey : IComparable, IComparable<TKey>, IEquatable<TKey>
    {
        IList<RTreeNodeBase<TKey>> Expand();    // replaces the proxy with the actual internal nodes being proxied for
    }
}
