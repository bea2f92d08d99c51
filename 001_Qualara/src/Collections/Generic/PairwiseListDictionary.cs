/*
 * Stores key-value pairs as alternating entries in one flat list of objects, with each key at an
 * even index and its value at the next odd index. Lookups, updates and removals scan the list pair
 * by pair using object.Equals, so each costs time proportional to the number of pairs. Keys and
 * Values are live views over the same list that read every other slot starting at offset 0 or 1.
 * These views reflect later changes but reject modification. Removal shifts later pairs down by
 * two slots and trims the tail, so the remaining pairs keep their order.
 */
using System;
using System.Collections.Generic;

namespace Qualara.Collections.Generic {
    /// A dictionary implementation which is backed by a list instead of a hash.
    /// @param <TKey> the key type
    /// @param <TValue> the value type
    public class PairwiseListDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
        /// <summary>
        /// The shared backing list; index 2n holds a key and 2n+1 its value, which is why the
        /// length must stay even.
        /// </summary>
        private readonly IList<object> list;
        private readonly IndexSkippingCollection<TKey> keyCollection;
        private readonly IndexSkippingCollection<TValue> valueCollection;

        public PairwiseListDictionary()
            : this(new List<object>()) {
        }

        /// <summary>
        /// The given list is used as is, so its existing entries become the initial pairs and
        /// outside changes to it show through.
        /// </summary>
        public PairwiseListDictionary(IList<object> list) {
            // fatal error if the lists count is not even
            if (list.Count % 2 != 0) {
                throw new ArgumentException("List count must be even", "list");
            }

            this.list = list;
            keyCollection = new IndexSkippingCollection<TKey>(list, 0);
            valueCollection = new IndexSkippingCollection<TValue>(list, 1);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
            // Stepping i and j together by two yields one pair per step; for four items this
            // yields (list[0], list[1]) then (list[2], list[3]).
            for (int i = 0, j = 1; j < list.Count; i += 2, j += 2) {
                yield return new KeyValuePair<TKey, TValue>((TKey)list[i], (TValue)list[j]);
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item) {
            Add(item.Key, item.Value);
        }

        public void Clear() {
            list.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item) {
            for (int i = 0; i + 1 < list.Count; i += 2) {
                if (Equals(list[i], item.Key) && Equals(list[i + 1], item.Value)) {
                    return true;
                }
            }
            return false;
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
            // k advances by one array slot per pair while i and j advance by two list slots.
            int i = 0, j = 1, k = arrayIndex;
            for (; j < list.Count; k++) {
                array[k] = new KeyValuePair<TKey, TValue>((TKey)list[i], (TValue)list[j]);
                i += 2;
                j += 2;
            }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) {
            for (int i = 0; i + 1 < list.Count; i += 2) {
                if (Equals(list[i], item.Key) && Equals(list[i + 1], item.Value)) {
                    RemovePair(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves each later pair two slots left, then drops the last two items. E.g. removing key
        /// index 2 from [a,1,b,2,c,3]: the loop copies c,3 into slots 2 and 3, giving
        /// [a,1,c,3,c,3], and the two RemoveAt calls leave [a,1,c,3].
        /// </summary>
        private void RemovePair(int keyIndex) {
            int i = keyIndex;
            int j = keyIndex + 1;
            int k = keyIndex + 2;
            for (int m = keyIndex + 3; m < list.Count; m += 2) {
                list[i] = list[k];
                list[j] = list[m];
                i += 2;
                j += 2;
                k += 2;
            }
            list.RemoveAt(list.Count - 1);
            list.RemoveAt(list.Count - 1);
        }

        /// <summary>
        /// Half the list length, since each pair occupies two entries.
        /// </summary>
        public int Count => list.Count / 2;

        public bool IsReadOnly => false;

        public bool ContainsKey(TKey key) {
            // Scans only the even-index slots through the key view.
            return Keys.Contains(key);
        }

        public void Add(TKey key, TValue value) {
            // Duplicate keys are rejected here, unlike the indexer setter, which overwrites the
            // existing pair instead.
            if (ContainsKey(key)) {
                throw new ArgumentException("Key " + key + " already exists in the dictionary");
            }
            list.Add(key);
            list.Add(value);
        }

        public bool Remove(TKey key) {
            for (int i = 0; i < list.Count; i += 2) {
                if (Equals(list[i], key)) {
                    RemovePair(i);
                    return true;
                }
            }
            return false;
        }

        public bool TryGetValue(TKey key, out TValue value) {
            for (int i = 0; i < list.Count; i += 2) {
                if (Equals(list[i], key)) {
                    // The matching key is at even index i, so its value sits at i + 1.
                    value = (TValue)list[i + 1];
                    return true;
                }
            }
            // On a miss the out value is default(TValue), such as null or zero.
            value = default(TValue);
            return false;
        }

        public TValue this[TKey key] {
            get {
                TValue value;
                if (!TryGetValue(key, out value)) {
                    throw new KeyNotFoundException();
                }
                return value;
            }
            set {
                // Replaces the first matching pair in place, keeping its position; if no key
                // matches, the pair is appended at the end.
                for (int i = 0; i < list.Count; i += 2) {
                    if (Equals(list[i], key)) {
                        list[i] = key;
                        list[i + 1] = value;
                        return;
                    }
                }
                list.Add(key);
                list.Add(value);
            }
        }

        public ICollection<TKey> Keys => keyCollection;

        public ICollection<TValue> Values => valueCollection;

        /// <summary>
        /// Read-only projection over the dictionary's list that visits indexes bias, bias+2, bias+4
        /// and so on; bias 0 selects keys and bias 1 selects values.
        /// </summary>
        private class IndexSkippingCollection<T> : ICollection<T> {
            private readonly IList<object> list;
            private readonly int bias;

            public IndexSkippingCollection(IList<object> items, int bias) {
                this.list = items;
                this.bias = bias;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }

            public IEnumerator<T> GetEnumerator() {
                for (int i = bias; i < list.Count; i += 2) {
                    yield return (T)list[i];
                }
            }

            /// <summary>
            /// Mutating members throw NotSupportedException, so changes must go through the
            /// dictionary itself.
            /// </summary>
            public void Add(T item) {
                throw new NotSupportedException();
            }

            public void Clear() {
                throw new NotSupportedException();
            }

            public bool Contains(T item) {
                for (int i = bias; i < list.Count; i += 2) {
                    if (Equals(list[i], item)) {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Copies every other list entry into consecutive array slots starting at arrayIndex.
            /// </summary>
            public void CopyTo(T[] array, int arrayIndex) {
                int i = bias, j = arrayIndex;
                for (; i < list.Count; i += 2) {
                    array[j++] = (T)list[i];
                }
            }

            public bool Remove(T item) {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Equals the dictionary's count, since each pair contributes one key and one value.
            /// </summary>
            public int Count => list.Count / 2;

            public bool IsReadOnly => true;
        }
    }
}
