/*
 * Stores values under key ranges and enumerates them as range-value pairs. It supports point and
 * range queries, adding a value by its bounds, removing by value, and clearing.
 */
using System.Collections.Generic;

namespace Qualara.Collections.RangeTree
{
    public interface IRangeTree<TKey, TValue> : IEnumerable<RangeValuePair<TKey, TValue>>
    {
        IEnumerable<TValue> Values { get; }

        int Count { get; }

        IEnumerable<TValue> Query(TKey value);

        IEnumerable<TValue> Query(TKey from, TKey to);

        void Add(TKey from, TKey to, TValue value);

        void Remove(TValue item);

        void Remove(IEnumerable<TValue> items);

        void Clear();
    }
}
