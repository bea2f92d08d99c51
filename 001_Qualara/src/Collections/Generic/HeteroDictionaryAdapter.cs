using System.Collections.Generic;
using System.Linq;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// Adapter for an <see cref="IDictionary{TKey, TBase}" /> as (partial) view of an <see cref="IDictionary{TKey, TSub}" />.
    /// </summary>
    /// <typeparam name="TKey">The type of the keys of the dictionaries.</typeparam>
    /// <typeparam name="TBase">The type of the values of the backing dictionary.</typeparam>
    /// <typeparam name="TSub">The type of the values in the adapter dictionary.</typeparam>
    public class HeteroDictionaryAdapter<TKey, TBase, TSub> : IDictionary<TKey, TSub>
        where TSub : TBase 
    {
        private readonly IDictionary<TKey, TBase> dict;

        /// <summary>
        /// Creates the instance.
        /// </summary>
        public HeteroDictionaryAdapter(IDictionary<TKey, TBase> dict)
        {
            this.dict = dict;
        }

        private IEnumerable<KeyValuePair<TKey, TSub>> GetSubPairs()
        {
            // Only values whose exact runtime type is TSub are exposed; values of types derived
            // from TSub are left out.
            return from kvp in dict
                where IsRelevant (kvp.Value)
                select new KeyValuePair<TKey, TSub> (kvp.Key, (TSub) kvp.Value);
        }

        /// <summary>
        /// Nulls are never relevant, so a null value in the backing dictionary is invisible through
        /// the adapter.
        /// </summary>
        private bool IsRelevant(TBase value)
        {
            // Must use the exact type, because there would be ambiguity if a null value were
            // relevant both as TBase and TSub.
            return value != null && value.GetType() == typeof(TSub);
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TSub>> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<KeyValuePair<TKey, TSub>> GetEnumerator()
        {
            return GetSubPairs().GetEnumerator();
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TSub>> Members

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        public void Add(KeyValuePair<TKey, TSub> item)
        {
            // Writes go straight to the backing dictionary, so keys already holding a value of
            // another type still collide.
            dict.Add (new KeyValuePair<TKey, TBase> (item.Key, item.Value));
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        public void Clear()
        {
            // The keys are copied to a list first because removing while enumerating the backing
            // dictionary would invalidate the enumeration.
            foreach (var key in Keys.ToList())
                dict.Remove (key);
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <returns>
        /// true if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false.
        /// </returns>
        public bool Contains(KeyValuePair<TKey, TSub> item)
        {
            return dict.Contains (new KeyValuePair<TKey, TBase> (item.Key, item.Value));
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(KeyValuePair<TKey, TSub>[] array, int arrayIndex)
        {
            var subValuePairs = GetSubPairs().ToArray();
            // Copies only the TSub entries; the array needs room for Count of them from arrayIndex
            // on.
            System.Array.Copy(subValuePairs, 0, array, arrayIndex, subValuePairs.Length);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <returns>
        /// true if <paramref name="item" /> was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false. This method also returns false if <paramref name="item" /> is not found in the original <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </returns>
        public bool Remove(KeyValuePair<TKey, TSub> item)
        {
            // Removes only a pair whose key and value both match.
            return dict.Remove (new KeyValuePair<TKey, TBase> (item.Key, item.Value));
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <returns>The number of elements whose values are of type <typeparamref name="TSub" />.
        /// </returns>
        public int Count {
            // Each call filters the whole backing dictionary, so this costs time proportional to
            // its size.
            get { return GetSubPairs().Count(); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region IDictionary<TKey,TSub> Members

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the <see cref="T:System.Collections.Generic.IDictionary`2" />.</param>
        /// <returns>
        /// true if the <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the key; otherwise, false.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="key" /> is null.
        /// </exception>
        public bool ContainsKey(TKey key)
        {
            TBase value;
            // A key present with a value of another type is reported as missing.
            return dict.TryGetValue (key, out value) && IsRelevant (value);
        }

        /// <summary>
        /// Adds an element with the provided key and value to the <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </summary>
        /// <param name="key">The object to use as the key of the element to add.</param>
        /// <param name="value">The object to use as the value of the element to add.</param>
        /// <exception cref="T:System.ArgumentException">
        /// An element with the same key already exists in the <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="key" /> is null.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.IDictionary`2" /> is read-only.
        /// </exception>
        public void Add(TKey key, TSub value)
        {
            dict.Add (key, value);
        }

        /// <summary>
        /// Removes the element with the specified key from the <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        /// <returns>
        /// true if the element is successfully removed; otherwise, false.  This method also returns false if <paramref name="key" /> was not found in the original <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="key" /> is null.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.IDictionary`2" /> is read-only.
        /// </exception>
        public bool Remove(TKey key)
        {
            // Removes the key whatever type its value has.
            return dict.Remove (key);
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key whose value to get.</param>
        /// <param name="value">When this method returns, the value associated with the specified key, if the key is found; otherwise, the default value for the type of the <paramref name="value" /> parameter. This parameter is passed uninitialized.</param>
        /// <returns>
        /// true if the object that implements <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the specified key; otherwise, false.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// <paramref name="key" /> is null.
        /// </exception>
        public bool TryGetValue(TKey key, out TSub value)
        {
            TBase actValue;
            if (dict.TryGetValue (key, out actValue) && IsRelevant (actValue))
            {
                value = (TSub) actValue;
                return true;
            }
            value = default(TSub);
            return false;
        }

        /// <summary>
        /// Gets or sets the element with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The element with the specified key</returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">Value for key {0} must be of type {1}, but is of type {2}</exception>
        public TSub this[TKey key]
        {
            get
            {
                TBase data = dict[key];
                if (!IsRelevant (data))
                    throw new KeyNotFoundException (string.Format ("Value for key {0} must be of type {1}, but is of type {2}", key, typeof (TSub), data == null ? typeof(object) : data.GetType()));
                return (TSub) data;
            }
            // Setting replaces a value of any type under the key.
            set { dict[key] = value; }
        }

        /// <summary>
        /// Gets an <see cref="T:System.Collections.Generic.ICollection`1" /> containing the keys of the <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.Generic.ICollection`1" /> containing the keys of the object that implements <see cref="T:System.Collections.Generic.IDictionary`2" />.</returns>
        public ICollection<TKey> Keys
        {
            get { return (from kvp in dict
                where IsRelevant (kvp.Value)
                select kvp.Key).ToList(); }
        }

        /// <summary>
        /// Gets an <see cref="T:System.Collections.Generic.ICollection`1" /> containing the values in the <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.Generic.ICollection`1" /> containing the values in the object that implements <see cref="T:System.Collections.Generic.IDictionary`2" />.</returns>
        public ICollection<TSub> Values
        {
            get { return GetSubPairs().Select(kvp => kvp.Value).ToList(); }
        }

        #endregion
    }
}
