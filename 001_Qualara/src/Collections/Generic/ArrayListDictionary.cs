/*
 * Stores key/value pairs in one insertion-ordered list and serves every dictionary operation by
 * scanning that list linearly, comparing keys with the static object.Equals. Adds go through a
 * duplicate-key check, the indexer setter replaces in place or appends, and removals delete
 * matching entries. The Keys and Values views wrap the same list, so they always show its current
 * contents without copying.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// Both Count properties are explicit interface implementations, so code that holds the
    /// concrete type calls GetCount instead.
    /// </summary>
    public class ArrayListDictionary<TKey, TValue> :
           IDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>>,
     IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable, ICollection
    {
        /// <summary>
        /// This list is the only storage and is shared with both views. Enumeration order is
        /// insertion order, and an in-place replacement keeps the entry's position.
        /// </summary>
        private readonly List<KeyValuePair<TKey, TValue>> list;
        /// <summary>
        /// Created once per instance over the same list, so the object returned by Keys stays valid
        /// and live across later changes.
        /// </summary>
        private readonly ListKeyView keys;
        private readonly ListValueView values;

        public ArrayListDictionary(int estimatedCount)
        {
            // A private lock object for callers to use. No method in this class locks it.
            this.SyncRoot = new object();

            this.list = new List<KeyValuePair<TKey, TValue>>();
            this.keys = new ListKeyView(this.list);
            this.values = new ListValueView(this.list);
        }

        public ArrayListDictionary() : this(100)
        {
           
        }

        public ArrayListDictionary(IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            this.SyncRoot = new object();

            // ToList copies the pairs, so later changes to the source sequence do not reach this
            // dictionary. A null sequence gives an empty one. These pairs do not go through the
            // duplicate-key check that Add performs.
            this.list = items?.ToList() ?? new List<KeyValuePair<TKey, TValue>>();
            this.keys = new ListKeyView(this.list);
            this.values = new ListValueView(this.list);
        }

        #region enumerable
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this.list.GetEnumerator();
        }
        #endregion

        #region collection

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            // Uniqueness depends on this check, so Add and the indexer setter must both go through
            // a key lookup. A null key counts as one key because Equals(null, null) is true.
            if (this.ContainsKey(item.Key))
            {
                throw new ArgumentException("Key " + item.Key + " already exists in the dictionary");
            }

            this.list.Add(item);
        }

        public void Clear()
        {
            this.list.Clear();
        }

        private static bool KvpEquals(KeyValuePair<TKey, TValue> a, KeyValuePair<TKey, TValue> b)
        {
            // The static Equals is null-safe and calls the key's overridden Equals(object).
            // Value-type keys are boxed for each comparison.
            return Equals(a.Key, b.Key) && Equals(a.Value, b.Value);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Matches only when both key and value are equal, so ("a",1) is not contained if the
            // stored pair is ("a",2).
            return this.list.Any(kvp => KvpEquals(kvp, item));
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            this.list.CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Returns true when the reported count of removed matching pairs is above zero.
            return this.list.RemoveWhere(kvp => KvpEquals(kvp, item)) > 0;
        }

        int ICollection<KeyValuePair<TKey, TValue>>.Count
        {
            get
            {
                return this.list.Count;
            }
        }
        #endregion

        #region readonly collection
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region IDictionary<TKey, TValue>
        public bool ContainsKey(TKey key)
        {
            return this.list.Any(kvp => Equals(kvp.Key, key));
        }

        public void Add(TKey key, TValue value)
        {
            this.Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        public bool Remove(TKey key)
        {
            return this.list.RemoveWhere(kvp => Equals(kvp.Key, key)) > 0;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            // Returns at the first match. The loop runs at most one time for a hit and scans the
            // whole list for a miss.
            foreach (var kvp in this.list.Where(kvp => Equals(kvp.Key, key)))
            {
                value = kvp.Value;
                return true;
            }
            value = default(TValue);
            return false;
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue val;
                if (!this.TryGetValue(key, out val))
                {
                    throw new KeyNotFoundException();
                }

                return val;
            }
            set
            {
                // Example: with [("a",1),("b",2)], setting this["a"]=5 gives [("a",5),("b",2)],
                // while setting this["c"]=3 appends and gives [("a",1),("b",2),("c",3)].
                for (int i = 0; i < this.list.Count; i++)
                {
                    if (Equals(this.list[i].Key, key))
                    {
                        this.list[i] = new KeyValuePair<TKey, TValue>(key, value);
                        return;
                    }
                }

                this.list.Add(new KeyValuePair<TKey, TValue>(key, value));
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                return this.keys;
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                return this.values;
            }
        }
        #endregion

        #region ICollection
        public void CopyTo(Array array, int index)
        {
            int i = index;
            // Each pair is boxed into the array through SetValue, which throws if the array's
            // element type cannot hold a KeyValuePair or the index runs past its end.
            foreach (var item in this.list)
            {
                array.SetValue(item, i);
                i++;
            }
        }

        int ICollection.Count
        {
            get
            {
                return this.list.Count;
            }
        }

        /// <summary>
        /// Public access to the count, since both Count properties are reachable only through an
        /// interface cast.
        /// </summary>
        public int GetCount()
        {
            return this.list.Count;
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the collection.
        /// </summary>
        public object SyncRoot { get; private set; }

        /// <summary>
        /// Gets a value indicating whether access to the collection is synchronized (thread-safe).
        /// </summary>
        /// <remarks>Always returns false.</remarks>
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }
        #endregion


        #region Nested ColletionView classes
        /// <summary>
        /// A read-only projection of one part of each pair. Add, Clear and Remove throw
        /// NotSupportedException, while reads pass straight through to the shared list.
        /// </summary>
        private abstract class ListItemView<T> : ICollection<T>
        {
            private readonly IList<KeyValuePair<TKey, TValue>> list;

            public ListItemView(IList<KeyValuePair<TKey, TValue>> list)
            {
                this.list = list;
            }

            protected abstract T GetComponent(KeyValuePair<TKey, TValue> kvp);

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            public IEnumerator<T> GetEnumerator()
            {
                // Select is lazy, so the projection runs during iteration, and changing the
                // dictionary mid-iteration fails the same way the list's own enumerator does.
                return this.list.Select(GetComponent).GetEnumerator();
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
                return this.list.Any(kvp => Equals(this.GetComponent(kvp), item));
            }

            public void CopyTo(T[] array, int arrayIndex)
            {
                // There is no bounds check before writing, so an array too short for Count
                // elements from arrayIndex throws IndexOutOfRangeException partway through the
                // copy.
                int i = arrayIndex;
                foreach (var item in this.list)
                {
                    array[i] = this.GetComponent(item);
                    i++;
                }
            }

            public bool Remove(T item)
            {
                throw new NotSupportedException();
            }

            public int Count
            {
                get
                {
                    return this.list.Count;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return true;
                }
            }
        }

		private class ListKeyView : ListItemView<TKey>
		{
			public ListKeyView(List<KeyValuePair<TKey, TValue>> list) : base(list)
			{
			}

			/// <summary>
			/// Supplies the key half of each pair to the shared view logic.
			/// </summary>
			protected override TKey GetComponent(KeyValuePair<TKey, TValue> kvp)
			{
				return kvp.Key;
			}
		}

		private class ListValueView : ListItemView<TValue>
		{
			public ListValueView(IList<KeyValuePair<TKey, TValue>> list) : base(list)
			{
			}

			/// <summary>
			/// Supplies the value half of each pair. Values can repeat, so Contains here may match
			/// several entries.
			/// </summary>
			protected override TValue GetComponent(KeyValuePair<TKey, TValue> kvp)
			{
				return kvp.Value;
			}
		}

        #endregion
    }
}
