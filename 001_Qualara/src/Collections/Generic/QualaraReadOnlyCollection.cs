/*
 * Exposes an existing collection for reading only. Enumeration, Contains, CopyTo and Count pass
 * through to it, so later changes to that collection show here, while Add, Clear and Remove throw
 * InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Qualara.Collections.Generic
{
    public class QualaraReadOnlyCollection<T> : ICollection<T>, IReadOnlyCollection<T>
    {
        /// <summary>
        /// Held by reference, not copied.
        /// </summary>
        private readonly ICollection<T> collection;

        public QualaraReadOnlyCollection([NotNull] ICollection<T> collection)
        {
            this.collection = collection;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return collection.GetEnumerator();
        }

        public void Add(T item)
        {
            throw new InvalidOperationException("This collection is read-only");
        }

        public void Clear()
        {
            throw new InvalidOperationException("This collection is read-only");
        }

        public bool Contains(T item)
        {
            return collection.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            collection.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            throw new InvalidOperationException("This collection is read-only");
        }

        public int Count
        {
            get { return collection.Count; }
        }

        public bool IsReadOnly
        {
            // True in every case, matching the mutators that throw.
            get { return true; }
        }
    }
}
