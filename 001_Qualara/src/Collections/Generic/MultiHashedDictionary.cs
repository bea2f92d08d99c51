using System.Collections.Generic;
using System.Linq;
using Qualara.OGNL;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// A dictionary that allows fast lookup by user-defined properties 
    /// </summary>
    /// <typeparam name="TKey">The type of the keys.</typeparam>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public class MultiHashedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// The array of dictionaries. The element at index i maps from the value of the i-th lookup property to a list of all key-value pairs of elements having that value.
        /// </summary>
        private List<Dictionary<object, IList<KeyValuePair<TKey, TValue>>>> dictList;
        /// <summary>
        /// The main dictionary of key-value pairs
        /// </summary>
        private IDictionary<TKey, TValue> dictionary;
        /// <summary>
        /// The array of OGNL property paths that refer to the auxiliary key properties used for lookup
        /// </summary>
        private IList<OgnlExpression> extractors;

        /// <summary>
        /// Gets or sets the key paths defining the auxiliary keys.
        /// </summary>
        public IList<string> KeyPaths
        {
            // Throws when no key paths have been set, because extractors is null then.
            get { return extractors.Select (ognl => ognl.PropertyPath).ToList(); }
            set
            {
                // Null switches auxiliary lookup off entirely; the lookup methods then report no
                // matches.
                if (value == null)
                {
                    extractors = null;
                    dictList = null;
                }
                else
                {
                    // Each path is compiled once against TKey, so auxiliary keys are derived from
                    // the entry's key, never from its value.
                    extractors = value.Select (e => new OgnlExpression ((typeof (TKey)), e, true)).ToList();
                    // Fresh, empty auxiliary indexes are built before the existing entries are
                    // indexed, so any earlier indexes are discarded.
                    InitializeDictList();

                    // previous elements need to be added to the new dictionaries, but only fast lookup is possible for individual elements,
                    // therefore use enumeration on this instance and its backing store
                    foreach (var kvp in dictionary)
                        AddToDictList (kvp);
                }
            }
        }

        /// <summary>
        /// Copy constructor for shallow copy
        /// </summary>
        /// <param name="prototype">The prototype.</param>
        public MultiHashedDictionary (MultiHashedDictionary<TKey, TValue> prototype)
        {
            // Shallow copy: both instances share the same backing dictionary, indexes and
            // extractors, so changes through one show up in the other.
            dictList = prototype.dictList;
            dictionary = prototype.dictionary;
            extractors = prototype.extractors;
        }

        /// <summary>
        /// Initialize the hashed dictionary with an existing dictionary, which stays the backing store for primary keys
        /// </summary>
        /// <param name="backingDictionary">The backing dictionary.</param>
        public MultiHashedDictionary (IDictionary<TKey, TValue> backingDictionary)
        {
            // The given dictionary is used directly; entries added to it by other code bypass the
            // auxiliary indexes.
            dictionary = backingDictionary;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiHashedDictionary{TKey,TValue}"/> class.
        /// </summary>
        public MultiHashedDictionary()
        {
            dictionary = new Dictionary<TKey, TValue>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiHashedDictionary{TKey,TValue}"/> class.
        /// </summary>
        public MultiHashedDictionary (IEnumerable<KeyValuePair<TKey, TValue>> items) : this()
        {
            // Duplicate keys among items are skipped by Add and do not throw.
            AddRange (items);
        }

        /// <summary>
        /// Initializes the list of dictionaries.
        /// </summary>
        void InitializeDictList()
        {
            dictList = new List<Dictionary<object, IList<KeyValuePair<TKey, TValue>>>>();
            for (int i = 0; i < extractors.Count; ++i)
                dictList.Add (new Dictionary<object, IList<KeyValuePair<TKey, TValue>>>());
        }

         /// <summary>
        /// Adds a range of key-value pairs.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <returns>The number of key-value pairs which were successfully added.</returns>
        public int AddRange (IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            int sizeBefore = Count;
            foreach (var kvp in items)
                Add (kvp);
            // Because Add ignores keys already present, this difference counts only the pairs
            // actually added.
            return Count - sizeBefore;
        }

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members
        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator ()
        {
            return dictionary.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members
        /// <summary>
        /// Adds the specified key/value pair.
        /// If the key already exists in this collection, nothing is done.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add (KeyValuePair<TKey, TValue> item)
        {
            // An existing key keeps its old value; Add never overwrites and never throws for
            // duplicates.
            if (dictionary.ContainsKey (item.Key))
                return;
            // The primary dictionary is updated before the indexes so both hold the same pair.
            dictionary.Add (item.Key, item.Value);
            AddToDictList (item);
        }
        
        /// <summary>
        /// Adds the element to the list of dictionaries.
        /// </summary>
        /// <param name="item">The item.</param>
        void AddToDictList (KeyValuePair<TKey, TValue> item)
        {
            if (dictList == null)
                return;
            for (int i = 0; i < extractors.Count; ++i)
            {
                IList<KeyValuePair<TKey, TValue>> pairs;
                // Each index groups pairs by the value its path extracts from the key; pairs
                // sharing that value go into the same list.
                if (!dictList[i].TryGetValue (extractors [i].Getter (item.Key), out pairs))
                {
                    pairs = new List<KeyValuePair<TKey, TValue>>();
                    dictList[i].Add (extractors [i].Getter (item.Key), pairs);
                }
                pairs.Add (item);
            }
        }

        /// <summary>
        /// Removes the pair for this key from every auxiliary index, dropping a bucket once it
        /// becomes empty so lookups for that value report no match.
        /// </summary>
        void RemoveFromDictList (TKey key)
        {
            if (dictList == null)
                return;
            for (int i = 0; i < extractors.Count; ++i)
            {
                IList<KeyValuePair<TKey, TValue>> pairs;
                object hashKey = extractors [i].Getter (key);
                if (dictList[i].TryGetValue (hashKey, out pairs))
                {
                    int j = 0;
                    // Buckets may hold several pairs, so the one with this primary key is searched
                    // linearly.
                    while (j < pairs.Count && !object.Equals (pairs [j].Key, key))
                        ++j;
                    if (j != pairs.Count)
                    {
                        pairs.RemoveAt (j);
                        // Removing empty buckets keeps ContainsKey by auxiliary key returning 0
                        // rather than an empty list.
                        if (pairs.Count == 0)
                            dictList [i].Remove (hashKey);
                    }
                }
            }
        }

        /// <summary>
        /// Clears this collection.
        /// </summary>
        public void Clear()
        {
            // A new dictionary replaces the backing one, so a backing dictionary passed to the
            // constructor is left untouched and no longer used.
            dictionary = new Dictionary<TKey, TValue>();
            if (extractors != null)
                InitializeDictList();
        }

        /// <summary>
        /// Determines whether this collection contains the specified key/value pair.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if this collection contains the specified key/value pair; otherwise, <c>false</c>.</returns>
        public bool Contains(KeyValuePair <TKey, TValue> item)
        {
            // Matches both key and value, not only the key.
            return dictionary.Contains (item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo (KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (var kvp in this)
                array [arrayIndex++] = kvp;
        }

        /// <summary>
        /// Removes the specified key/value pair.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if the key was contained in the collection and was removed, otherwise <c>false</c>.</returns>
        public bool Remove(KeyValuePair <TKey, TValue> item)
        {
            // The pair must match both key and value; a matching key with a different value is not
            // removed.
            if (!dictionary.Contains (item))
                return false;
            dictionary.Remove (item.Key);
            RemoveFromDictList (item.Key);
            return true;
        }

        /// <summary>
        /// Gets the number of elements contained in this collection.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return dictionary.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether this collection is read only.
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly { get; private set; }
        #endregion

        #region IDictionary<TKey,TValue> Members
        /// <summary>
        /// Determines whether this collection contains the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if this collection contains the specified key; otherwise, <c>false</c>.</returns>
        public bool ContainsKey (TKey key)
        {
            return dictionary.ContainsKey (key);
        }

        /// <summary>
        /// Determines whether the internal mapping for the specified auxiliary key contains the specified key value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="keyIndex">Index of the auxiliary key within the key path list.</param>
        /// <returns>The number of situations where the key was found indexed by the auxiliary key.</returns>
        public int ContainsKey (object key, int keyIndex)
        {
            // Returns the number of entries whose auxiliary key equals the given one, or 0 when
            // indexing is off.
            if (dictList == null)
                return 0;
            IList<KeyValuePair<TKey, TValue>> pairs;
            if (dictList[keyIndex].TryGetValue (key, out pairs))
                return pairs.Count;
            return 0;
        }

        /// <summary>
        /// Adds the specified key/value pair.
        /// If the key already exists in this collection, nothing is done.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add (TKey key, TValue value)
        {
            Add (new KeyValuePair<TKey, TValue> (key, value));
        }

        /// <summary>
        /// Removes the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> The key was contained in the collection and it was removed.</returns>
        public bool Remove(TKey key)
        {
            // The first Remove call already removes the entry, so the second call finds nothing.
            if (!dictionary.Remove (key))
                return false;
            dictionary.Remove (key);
            RemoveFromDictList (key);
            return true;
        }

        /// <summary>
        /// Tries to get the value for a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if the key and value were found; otherwise, <c>false</c>.
        /// </returns>
        public bool TryGetValue (TKey key, out TValue value)
        {
            return dictionary.TryGetValue (key, out value);
        }

        /// <summary>
        /// Tries to get the key/value pairs matching the given auxiliary key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="keyIndex">Index of the key.</param>
        /// <param name="items">The items.</param>
        /// <returns><c>true</c> if matching key/value pairs were found; otherwise, <c>false</c>.</returns>
        public bool TryGetValue (object key, int keyIndex, out IList<KeyValuePair<TKey, TValue>> items)
        {
            if (dictList == null)
            {
                items = null;
                return false;
            }
            // The returned list is the internal bucket itself; changing it changes the index.
            return dictList[keyIndex].TryGetValue (key, out items);
        }

        /// <summary>
        /// Removes all values which match the given secondary key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="keyIndex">Index of the key.</param>
        /// <returns>The number of elements removed</returns>
        public int Remove (object key, int keyIndex)
        {
            IList<KeyValuePair<TKey, TValue>> matchingKVPairs;
            // Removes each matching pair from the primary dictionary and from every other index;
            // the index at keyIndex loses the whole bucket at once afterwards.
            if (dictList[keyIndex].TryGetValue (key, out matchingKVPairs))
            {
                foreach (KeyValuePair<TKey, TValue> kvp in matchingKVPairs)
                {
                    dictionary.Remove (kvp.Key);
                    for (int i = 0; i < extractors.Count; ++i)
                    {
                        // The index being emptied is skipped here since its bucket is dropped in
                        // one step below.
                        if (i == keyIndex)
                        {
                            ++i;
                            if (i == extractors.Count)
                                break;
                        }
                        // The pair must be present in every other index, because Add puts it in
                        // all of them; a missing bucket throws KeyNotFoundException.
                        IList<KeyValuePair<TKey, TValue>> pairs = dictList[i][extractors [i].Getter (kvp.Key)];
                        pairs.Remove (kvp);
                        if (pairs.Count == 0)
                            dictList[i].Remove (extractors[i].Getter (kvp.Key));
                    }
                }
                dictList[keyIndex].Remove (key);
                // The count is taken from the removed bucket, which is no longer in the index.
                return matchingKVPairs.Count;
            }
            else
                return 0;
        }

        /// <summary>
        /// Gets or sets the <see cref="TValue"/> with the specified key.
        /// </summary>
        /// <value>The <see cref="TValue"/>.</value>
        public TValue this [TKey key]
        {
            get { return dictionary [key]; }
            set
            {
                if (dictionary.ContainsKey (key))
                {
                    // Assigning an equal value changes nothing and leaves the indexes as they are.
                    if (object.Equals (value, dictionary[key]))
                        return;
                    if (dictionary.ContainsKey (key))
                        Remove (key);
                }
                // Replacing a value goes through remove then add so the auxiliary indexes are
                // rebuilt for the key.
                Add (key, value);
            }
        }

        /// <summary>
        /// Gets the keys.
        /// </summary>
        /// <value>The keys.</value>
        public ICollection<TKey> Keys
        {
            get { return dictionary.Keys; }
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>The values.</value>
        public ICollection<TValue> Values
        {
            get { return dictionary.Values; }
        } 
        #endregion
    }
}
