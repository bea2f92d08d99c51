/*
 * Keeps a dictionary whose entries come back in a controlled order. A hash map stores the
 * key-to-value lookups, and a parallel key list stores the order. Every add, remove and clear
 * updates both so that they hold the same keys. Enumeration, CopyTo, ValueAt and the Values view
 * walk the key list and fetch each value from the map. SortKeys reorders only the list, so it
 * changes the iteration order without touching any stored value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Collections.Generic {
    public class LinkedDictionary<TKey, TValue> : IDictionary<TKey, TValue> {

        public LinkedDictionary() {
          keys = new List<TKey>();
          map = new Dictionary<TKey, TValue>();
          values = new LinkedValueCollection(this);
        }

        /// <summary>
        /// The capacity presizes both the key list and the map. It does not limit how many entries
        /// can be added.
        /// </summary>
        public LinkedDictionary(int capacity) {
          keys = new List<TKey>(capacity);
          map = new Dictionary<TKey, TValue>(capacity);
          values = new LinkedValueCollection(this);
        }

        /// <summary>
        /// Index is a position in the current key order, not in the map. For example, after
        /// Add("b",1) and then Add("a",2), ValueAt(0) returns 1. An out-of-range index throws from
        /// the key list.
        /// </summary>
        public TValue ValueAt(int index){
          return map[keys[index]];
	}
        /// <summary>
        /// Sorting reorders the key list only, and the result is lasting. Later Adds still append
        /// at the end rather than at their sorted position.
        /// </summary>
        public void SortKeys() {
          keys.Sort();
        }

        public void SortKeys(Comparison<TKey> comparison) {
          keys.Sort(comparison);
        }

        public void SortKeys(IComparer<TKey> comparer) {
          keys.Sort(comparer);
        }

        /// <summary>
        /// Copies the pairs into a new list in the current key order and sorts that copy. The
        /// dictionary's own order stays as it was.
        /// </summary>
        public IList<KeyValuePair<TKey,TValue>> GetSortedItems(Comparison<KeyValuePair<TKey,TValue>> comparison) {
          var items = new List<KeyValuePair<TKey,TValue>>(this);
          items.Sort(comparison);
          return items;
        }

        #region IDictionary<TKey, TValue> Members

        public bool ContainsKey(TKey key) {
          return map.ContainsKey(key);
        }

        /// <summary>
        /// The map is updated first. A duplicate key therefore throws before the key list grows,
        /// and the two collections stay in step.
        /// </summary>
        public void Add(TKey key, TValue value) {
          map.Add(key, value);
          keys.Add(key);
        }

        /// <summary>
        /// The key is dropped from the list only when the map actually held it. The list removal is
        /// a linear scan.
        /// </summary>
        public bool Remove(TKey key) {
          if (map.Remove(key)) {
            keys.Remove(key);
            return true;
          }
          return false;
        }

        public bool TryGetValue(TKey key, out TValue value) {
          return map.TryGetValue(key, out value);
        }

        public TValue this[TKey key] {
          get {
            return map[key];
          }
          // Assigning to an existing key replaces its value and keeps its position. A new key goes
          // through Add and is appended at the end.
          set {
            if (map.ContainsKey(key))
              map[key] = value;
            else
              Add(key, value);
          }
        }


	/// <summary>
	/// Returns the backing key list itself, so it always reflects the current order, including any
	/// sort.
	/// </summary>
	public ICollection<TKey> Keys
	{
		get {
			return keys;
		}
	}

        readonly List<TKey> keys;
        readonly LinkedValueCollection values;
        readonly Dictionary<TKey, TValue> map;

        public ICollection<TValue> Values {
          get {
            return values;
          }
        }

        /// <summary>
        /// A view over the owning dictionary that holds no copy of the values. Each member reads
        /// the owner's key list and map at call time. Every mutating member throws
        /// NotImplementedException.
        /// </summary>
        class LinkedValueCollection : ICollection<TValue>, IList {
          readonly LinkedDictionary<TKey, TValue> d;

          public LinkedValueCollection(LinkedDictionary<TKey, TValue> d) {
            this.d = d;
          }

          #region ICollection<TValue> Members

          public void Add(TValue item) {
            throw new NotImplementedException("This collection is read-only");
          }

          public void Clear() {
            throw new NotImplementedException("This collection is read-only");
          }

          /// <summary>
          /// Searches the map's values. The result does not depend on key order.
          /// </summary>
          public bool Contains(TValue item) {
            return d.map.ContainsValue(item);
          }

          /// <summary>
          /// Writes the values in key order, starting at arrayIndex. It performs no bounds check of
          /// its own.
          /// </summary>
          public void CopyTo(TValue[] array, int arrayIndex) {
            foreach (var key in d.keys) {
              array[arrayIndex++] = d.map[key];
            }
          }

          public bool Remove(TValue item) {
            throw new NotImplementedException("This collection is read-only");
          }

          public int Count {
            get { return d.map.Count; }
          }

          public bool IsReadOnly {
            get { return true; }
          }

          #endregion

          #region IEnumerable<TValue> Members

          IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator() {
            return new LinkedValueEnumerator<TKey,TValue>(d);
          }

          #endregion

          #region IEnumerable Members

          public System.Collections.IEnumerator GetEnumerator() {
            return ((IEnumerable<TValue>)this).GetEnumerator();
          }

          #endregion

          /// <summary>
          /// Walks the owner's key list with its enumerator and looks each key up in the map.
          /// Adding or removing keys during enumeration makes the list enumerator throw on
          /// MoveNext. Replacing the value of an existing key does not.
          /// </summary>
          class LinkedValueEnumerator<TKey1,TValue1> : IEnumerator<TValue1> {
            LinkedDictionary<TKey1,TValue1> d;
            IEnumerator<TKey1> keyEnum;

            public LinkedValueEnumerator(LinkedDictionary<TKey1,TValue1> d) {
              this.d = d;
              this.keyEnum = d.keys.GetEnumerator();
            }

            #region IEnumerator<TValue> Members

            TValue1 IEnumerator<TValue1>.Current {
              get { return d.map[keyEnum.Current]; }
            }

            #endregion

            #region IDisposable Members

            /// <summary>
            /// Releases the key enumerator and the owner reference. The null check makes a second
            /// call do nothing.
            /// </summary>
            public void Dispose() {
	      if(keyEnum != null) {
	              keyEnum.Dispose();
	              keyEnum = null;
	              d = null;
	      }
            }

            #endregion

            #region IEnumerator Members

            public bool MoveNext() {
              return keyEnum.MoveNext();
            }

            public void Reset() {
              keyEnum.Reset();
            }

            public object Current {
              get {
                if (keyEnum.Current == null) return null;
                return d.map[keyEnum.Current];
              }
            }

            #endregion
          }

          #region IList<TValue> Members

          /// <summary>
          /// A linear scan in key order that returns the first match, or -1 if there is none. For
          /// example, with values [5, 7, 5], IndexOf(5) returns 0.
          /// </summary>
          public int IndexOf(TValue item) {
	    int index = 0;
	    foreach(object value in this) {
		    if (Object.Equals(value,item)) return index;
		    index += 1;
	    }
	    return -1;
          }

          public void Insert(int index, TValue item) {
            throw new NotImplementedException("This collection is read-only");
          }

          public void RemoveAt(int index) {
            throw new NotImplementedException("This collection is read-only");
          }

          public TValue this[int index] {
            get {
              return d[d.keys[index]];
            }
            set {
              throw new NotImplementedException("This collection is read-only");
            }
          }

          #endregion

          #region ICollection Members

          /// <summary>
          /// Copies the values one at a time through Array.SetValue in key order, beginning at
          /// index.
          /// </summary>
          public void CopyTo(Array array, int index) {
		  int elementIndex = index;
		  foreach (object element in this){
			  array.SetValue (element, elementIndex++);
		  }
          }

          /// <summary>
          /// The owning dictionary serves as the lock object for this view.
          /// </summary>
          public object SyncRoot {
            get { return d; }
          }

          public bool IsSynchronized {
            get { return false; }
          }

          #endregion

          #region IList Members

          public int Add(object value) {
            throw new NotImplementedException("This collection is read-only");
          }

          /// <summary>
          /// Casts the argument to TValue, so an argument of another type throws
          /// InvalidCastException.
          /// </summary>
          public bool Contains(object value) {
            return Contains((TValue)value);
          }

          public int IndexOf(object value) {
            return this.IndexOf((TValue)value);
          }

          public void Insert(int index, object value) {
            throw new NotImplementedException("This collection is read-only");
          }

          public void Remove(object value) {
            throw new NotImplementedException("This collection is read-only");
          }

          object System.Collections.IList.this[int index] {
            get {
              return d.ValueAt(index);
            }
            set {
              throw new NotImplementedException("This collection is read-only");
            }
          }

          public bool IsFixedSize {
            get { return false; }
          }

          #endregion
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public void Add(KeyValuePair<TKey, TValue> item) {
          Add(item.Key, item.Value);
        }

        public void Clear() {
          map.Clear();
          keys.Clear();
        }

        /// <summary>
        /// Returns true only when the key exists and its stored value equals item.Value under the
        /// default comparer.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item) {
          TValue value;
          if (map.TryGetValue(item.Key, out value)) {
            if (EqualityComparer<TValue>.Default.Equals(value, item.Value))
              return true;
          }
          return false;
        }

        /// <summary>
        /// Fills the array with pairs in the current key order, starting at arrayIndex.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
          foreach (var key in keys) {
            array[arrayIndex++] = new KeyValuePair<TKey, TValue>(key, map[key]);
          }
        }

        /// <summary>
        /// Removes the pair only when the key's stored value matches item.Value. A key with a
        /// different value is left in place.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) {
          TValue value;
          if (map.TryGetValue(item.Key, out value)) {
            if (EqualityComparer<TValue>.Default.Equals(value, item.Value)) {
              keys.Remove(item.Key);
              map.Remove(item.Key);
              return true;
            }
          }
          return false;
        }

        public int Count {
          get { return map.Count; }
        }

        public bool IsReadOnly {
          // Delegates to the key list, which reports itself as writable.
          get { return ((ICollection<TKey>)keys).IsReadOnly; }
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        /// <summary>
        /// Projects each key in list order to a pair built from a map lookup, so enumeration
        /// follows insertion or sort order.
        /// </summary>
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() {
          return Keys.Select(key => new KeyValuePair<TKey, TValue>(key, map[key])).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator() {
          return ((IEnumerable<KeyValuePair<TKey, TValue>>)this).GetEnumerator();
        }

        #endregion
    }
}
