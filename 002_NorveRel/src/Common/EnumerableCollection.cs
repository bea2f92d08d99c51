/*
 * Presents any sequence as a read-only ICollection: Add, Clear and Remove throw
 * NotSupportedException, while enumeration, Contains and CopyTo each walk the wrapped sequence
 * again, so that sequence must give the same items every time it is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace NorveRel.Common
{
    public class EnumerableCollection<T> : ICollection<T>
    {
        private readonly IEnumerable<T> items;

        public EnumerableCollection([NotNull] IEnumerable<T> items, int knownCount = -1)
        {
            this.items = items;
            // With the default of -1 the source is enumerated once here just to count it. A caller
            // that passes knownCount must pass the true number, because Count is never checked
            // against the items.
            this.Count = knownCount == -1 ? this.items.Count() : knownCount;
        }

        public int Count { get; private set; }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (var item in this.items)
            {
                array[arrayIndex++] = item;
            }
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }
        
        public bool IsReadOnly => true;
    }
}
