using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Collections.RangeTree
{
    /// <summary>
    /// A value over the range From to To, both inclusive.
    /// </summary>
    public struct RangeValuePair<TKey, TValue>
    {
        public RangeValuePair(TKey from, TKey to, TValue value)
        {
            From = from;
            To = to;
            Value = value;
        }

        public TKey From { get; }
        public TKey To { get; }
        public TValue Value { get; }

        public override string ToString() => $"[{From} - {To}] {Value}";
    }

    /// <summary>
    /// Values over ranges, found by a point or a range they overlap. The ranges are kept sorted
    /// by their start, so a query stops at the first range that starts after it.
    /// </summary>
    public class RangeTree<TKey, TValue> : IRangeTree<TKey, TValue>
    {
        private readonly List<RangeValuePair<TKey, TValue>> items = new List<RangeValuePair<TKey, TValue>>();
        private readonly IComparer<TKey> comparer;
        private bool sorted = true;

        public RangeTree() : this(Comparer<TKey>.Default)
        {
        }

        public RangeTree(IComparer<TKey> comparer)
        {
            this.comparer = comparer;
        }

        public IEnumerable<TValue> Values => items.Select(i => i.Value);
        public int Count => items.Count;

        public IEnumerable<TValue> Query(TKey value) => Query(value, value);

        public IEnumerable<TValue> Query(TKey from, TKey to)
        {
            Sort();
            var result = new List<TValue>();
            foreach (var item in items)
            {
                if (comparer.Compare(item.From, to) > 0)
                    break;
                if (comparer.Compare(item.To, from) >= 0)
                    result.Add(item.Value);
            }

            return result;
        }

        public void Add(TKey from, TKey to, TValue value)
        {
            if (comparer.Compare(from, to) > 0)
                throw new ArgumentOutOfRangeException(nameof(from), "The range ends before it starts");
            items.Add(new RangeValuePair<TKey, TValue>(from, to, value));
            sorted = false;
        }

        public void Remove(TValue item)
        {
            items.RemoveAll(i => EqualityComparer<TValue>.Default.Equals(i.Value, item));
        }

        public void Remove(IEnumerable<TValue> items)
        {
            var set = new HashSet<TValue>(items);
            this.items.RemoveAll(i => set.Contains(i.Value));
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Sorts the ranges added since the last query now, so that the next query does not.
        /// </summary>
        public void RebuildIfNeeded() => Sort();

        private void Sort()
        {
            if (sorted)
                return;
            items.Sort((a, b) => comparer.Compare(a.From, b.From));
            sorted = true;
        }

        public IEnumerator<RangeValuePair<TKey, TValue>> GetEnumerator()
        {
            Sort();
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
