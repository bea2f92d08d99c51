using System.Collections;
using System.Collections.Generic;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// A fixed-capacity buffer kept in one array: items are read by position from the oldest
    /// (index 0), and adding to a full buffer replaces the oldest item.
    /// </summary>
    public class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly T[] items;
        private int start;

        public int Count { get; private set; }
        public int Capacity => items.Length;

        public CircularBuffer(int capacity)
        {
            items = new T[capacity];
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new System.ArgumentOutOfRangeException(nameof(index));
                return items[(start + index) % items.Length];
            }
        }

        /// <summary>The oldest item.</summary>
        public T First => this[0];

        public void Add(T item)
        {
            if (Count < items.Length)
            {
                items[(start + Count) % items.Length] = item;
                Count++;
            }
            else
            {
                items[start] = item;
                start = (start + 1) % items.Length;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Clear()
        {
            System.Array.Clear(items, 0, items.Length);
            start = 0;
            Count = 0;
        }
    }
}
