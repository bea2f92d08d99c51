/*
 * A base for R+ tree nodes that adds a Next link to another such node on top of RTreeNodeBase.
 * Each constructor mirrors a base constructor, and the link is set only there and defaults to
 * null.
 */
using Qualara.Common.SearchTree;
using System;
using System.Collections.Generic;

namespace Qualara.Common.SearchTree
{
  public abstract class RPlusTreeNodeBase<TKey> : RTreeNodeBase<TKey> where TKey : IComparable, IComparable<TKey>, IEquatable<TKey>
  {
    protected RPlusTreeNodeBase<TKey> Next { get; private set; }

    protected RPlusTreeNodeBase(IInterval<TKey> bound, IList<IInterval<TKey>> keys, RPlusTreeNodeBase<TKey> next = null)
      : base(bound, keys)
    {
      Next = next;
    }

    protected RPlusTreeNodeBase(IInterval<TKey> bound, RPlusTreeNodeBase<TKey> next = null)
      : base(bound)
    {
      Next = next;
    }

    protected RPlusTreeNodeBase(IList<IInterval<TKey>> keys, RPlusTreeNodeBase<TKey> next = null)
      : base(keys)
    {
      Next = next;
    }
  }
}
