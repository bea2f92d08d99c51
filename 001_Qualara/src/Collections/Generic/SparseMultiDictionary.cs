/*
 * Stores a multimap as two dictionaries: keys with one value sit directly in singleValues, and
 * keys with several values sit in a List under multiValues. Both Add overloads move a key from
 * singleValues into a list when more values arrive. Remove with a key and values moves a key back
 * to singleValues when exactly one value remains. Before a list is created, the key is removed
 * from singleValues, so a key lives in at most one of the two dictionaries. Count counts keys
 * while ItemCount counts values. Enumeration, Keys and Values all walk single-value keys first,
 * then multi-value keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Qualara.Common;

namespace Qualara.Collections.Generic;

/// <summary>
/// Dictionary with sparse set of keys where mapping is performed from key to collection of values
/// </summary>
public class SparseMultiDictionary<TKey, TValue> : IDictionary<TKey, IEnumerable<TValue>> {
    /// <summary>
    /// Keys that hold exactly one value, stored without a list; a key found here is never also in
    /// multiValues.
    /// </summary>
    readonly IDictionary<TKey, TValue> singleValues;

    /// <summary>
    /// Keys holding several values, each in its own List obtained through CreateList.
    /// </summary>
    readonly IDictionary<TKey, ICollection<TValue>> multiValues;
    /// <summary>
    /// Views created once in the constructor; they read the two dictionaries directly, so they
    /// reflect every later change.
    /// </summary>
    readonly KeyCollection keyCollection;
    readonly ValueCollection valueCollection;

    /// <summary>
    /// Total number of values across all keys, adjusted by every Add and Remove; Count reports keys
    /// instead.
    /// </summary>
    int itemCount;

    public SparseMultiDictionary() {
        singleValues = new Dictionary<TKey,TValue>();
        multiValues  = new Dictionary<TKey, ICollection<TValue>>();
        keyCollection = new KeyCollection(this);
        valueCollection = new ValueCollection(this);
    }

    public int ItemCount => itemCount;

    /// <summary>
    /// Returns the existing list for key or registers a new empty one, so callers can append
    /// without checking which case applies.
    /// </summary>
    ICollection<TValue> CreateList(TKey key) {
        if (!multiValues.TryGetValue(key, out ICollection<TValue> valueList)) {
            valueList = new List<TValue>();
            multiValues.Add(key, valueList);
        }

        return valueList;
    }

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    #endregion

    public IEnumerator<KeyValuePair<TKey, IEnumerable<TValue>>> GetEnumerator() => DoGetEnumerable().GetEnumerator();

    /// <summary>
    /// Yields every stored value: all single values first, then each list's contents in list order.
    /// </summary>
    public IEnumerable<TValue> GetFlattenedValues() =>
       singleValues.Values.Concat(multiValues.Values.SelectMany(v => v));

    /// <summary>
    /// Single-value keys come before multi-value keys, and this is the order that the public
    /// enumerator and CopyTo expose.
    /// </summary>
    IEnumerable<KeyValuePair<TKey, IEnumerable<TValue>>> DoGetEnumerable() {
        foreach (KeyValuePair<TKey, TValue> kvp in singleValues)
            yield return new KeyValuePair<TKey, IEnumerable<TValue>>(kvp.Key, kvp.Value.AsEnumerable());

        foreach (KeyValuePair<TKey, ICollection<TValue>> kvp in multiValues)
            yield return new KeyValuePair<TKey, IEnumerable<TValue>>(kvp.Key, kvp.Value);
    }

    #region ICollection<KeyValuePair<TKey,IEnumerable<TValue>>> Members

    /// <summary>
    /// Example: Add(k, 1) puts k in singleValues; Add(k, 2) removes it there and creates the list
    /// [1, 2]; Add(k, 3) appends to give [1, 2, 3]. itemCount grows by one per call in every
    /// branch.
    /// </summary>
    public void Add(TKey key, TValue item) {
        if (multiValues.TryGetValue(key, out ICollection<TValue> existingList))
            existingList.Add(item);
        else if (!singleValues.TryGetValue(key, out TValue singleValue))
            singleValues.Add(key, item);
        else {
            // Removing first keeps the key from being present in both dictionaries at once.
            singleValues.Remove(key);
            var list = CreateList(key);
            list.Add(singleValue);
            list.Add(item);
        }

        itemCount++;
    }

    /// <summary>
    /// Goes through the sequence overload, so a null or empty value list adds nothing.
    /// </summary>
    public void Add(KeyValuePair<TKey, IEnumerable<TValue>> item) => Add(item.Key, item.Value);

    public void Clear() {
        singleValues.Clear();
        multiValues.Clear();

        itemCount = 0;
    }

    /// <summary>
    /// Linear scan over every value of every key.
    /// </summary>
    public bool Contains(TValue item) =>
        singleValues.Values.Contains(item) ||
        multiValues.Values.Any(list => list.Contains(item));

    [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
    public bool Contains(KeyValuePair<TKey, IEnumerable<TValue>> item) {
        IEnumerable<TValue> valueList = item.Value;

        if (valueList == null)
            return false;

        using (IEnumerator<TValue> valueEnumerator = valueList.GetEnumerator()) {
            // Return false if the values list is empty
            if (!valueEnumerator.MoveNext())
                return false;

            TValue firstValue = valueEnumerator.Current;

            if (singleValues.TryGetValue(item.Key, out TValue singleValue)) {
                if (valueEnumerator.MoveNext()) // meaning multiple values
                    return false;

                return Equals(singleValue, firstValue);
            }

            if (!multiValues.TryGetValue(item.Key, out ICollection<TValue> multiValue))
                return false;

            if (!multiValue.Contains(firstValue))
                return false;

            // Tracing the stored list [1, 2, 3]: input [3, 1, 2] ends with count 3 and returns
            // true; input [1, 2] ends with count 2 and returns false; input [1, 2, 3, 4] stops at
            // the fourth value because count 4 exceeds 3.
            int count = 1;
            while (valueEnumerator.MoveNext()) {
                count++;
                bool contains = multiValue.Contains(valueEnumerator.Current);

                if (count > multiValue.Count || !contains)
                    return false;
            }

            return count == multiValue.Count;
        }
    }

    /// <summary>
    /// Writes pairs in enumeration order, advancing arrayIndex once per key.
    /// </summary>
    public void CopyTo(KeyValuePair<TKey, IEnumerable<TValue>>[] array, int arrayIndex) {
        foreach (KeyValuePair<TKey, IEnumerable<TValue>> kvp in this)
            array[arrayIndex++] = kvp;
    }

    [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
    public bool Remove(KeyValuePair<TKey, IEnumerable<TValue>> item) {
        IEnumerable<TValue> valueList = item.Value;

        if (valueList == null)
            return false;

        using (IEnumerator<TValue> valueEnumerator = valueList.GetEnumerator()) {
            // Return false if the values list is empty
            if (!valueEnumerator.MoveNext())
                return false;

            TValue firstValue = valueEnumerator.Current;

            if (singleValues.TryGetValue(item.Key, out TValue singleValue)) {

                // If the value list contains more than one value or 
                // the value in the list differs from the one in the dictionary
                if (valueEnumerator.MoveNext() || !Equals(firstValue, singleValue))
                    return false;

                singleValues.Remove(item.Key);
                itemCount--;

                return true;
            }

            if (!multiValues.TryGetValue(item.Key, out ICollection<TValue> multiValue))
                return false;

            bool found = false;

            if (multiValue.Remove(firstValue)) {
                itemCount--;
                found = true;
            }

            while (valueEnumerator.MoveNext()) {
                if (multiValue.Remove(valueEnumerator.Current)) {
                    itemCount--;
                    found = true;
                }
            }

            if (!found)
                return false;

            // Example: k holding [1, 2, 3] and removing (k, [1, 2]) leaves [3], so k moves back to
            // singleValues with value 3 and itemCount drops by 2. A list emptied to zero drops the
            // key entirely.
            switch (multiValue.Count) {
            case 0:
                multiValues.Remove(item.Key);
                break;

            case 1:
                multiValues.Remove(item.Key);
                singleValues.Add(item.Key, multiValue.First());
                break;
            }

            return true;
        }
    }

    #endregion

    #region IDictionary<TKey,ICollection<TValue>> Members

    #region ICollection<KeyValuePair<TKey,ICollection<TValue>>> Members

    /// <summary>
    /// Number of keys, not values; ItemCount holds the value total.
    /// </summary>
    public int Count => singleValues.Count + multiValues.Count;

    public bool IsReadOnly => false;

    #endregion

    public bool ContainsKey(TKey key) => singleValues.ContainsKey(key) || multiValues.ContainsKey(key);

    /// <summary>
    /// Null or empty items add nothing. A new key given one value goes to singleValues. Two or more
    /// values, or an existing key, send everything into a list, with any previous single value
    /// placed ahead of the new ones.
    /// </summary>
    public void Add(TKey key, IEnumerable<TValue> items) {
        if (items == null)
            return;

        TValue secondItem = default(TValue);
        // Becomes true when a list is needed: the input has a second value or the key already
        // exists.
        bool dictionaryHasOneItem = false;

        using (IEnumerator<TValue> enumerator = items.GetEnumerator()) {
            if (!enumerator.MoveNext())
                return;

            TValue firstItem = enumerator.Current;

            bool enumeratorHasTwoItems = false;

            if (enumerator.MoveNext()) {
                secondItem = enumerator.Current;
                dictionaryHasOneItem = true;
                enumeratorHasTwoItems = true;
            }

            bool singleListContainsItem = singleValues.TryGetValue(key, out TValue singleItem);

            if (singleListContainsItem || multiValues.ContainsKey(key))
                dictionaryHasOneItem = true;

            if (!dictionaryHasOneItem) {
                singleValues.Add(key, firstItem);
                itemCount++;
                return;
            }

            // Has no effect when the key is not single-valued; for an existing multi-value key,
            // CreateList returns its current list, so new values are appended to it.
            singleValues.Remove(key);

            ICollection<TValue> multiList = CreateList(key);

            if (singleListContainsItem) {
                multiList.Add(singleItem);
                itemCount++;
            }

            multiList.Add(firstItem);
            itemCount++;

            if (enumeratorHasTwoItems) {
                itemCount++;
                multiList.Add(secondItem);

                while (enumerator.MoveNext()) {
                    itemCount++;
                    multiList.Add(enumerator.Current);
                }
            }
        }
    }

    // Remove all items stored under the given key
    public bool Remove(TKey key) {
        if (singleValues.Remove(key)) {
            itemCount--;
            return true;
        }

        if (!multiValues.TryGetValue(key, out ICollection<TValue> values))
            return false;

        multiValues.Remove(key);
        itemCount -= values.Count;
        return true;
    }

    /// <summary>
    /// Checks singleValues before multiValues; on a miss, value is null and the result is false.
    /// </summary>
    public bool TryGetValue(TKey key, out IEnumerable<TValue> value) {
        if (singleValues.TryGetValue(key, out TValue singleValue)) {
            value = singleValue.AsEnumerable();
            return true;
        }

        if (multiValues.TryGetValue(key, out ICollection<TValue> multiValue)) {
            value = multiValue;
            return true;
        }

        value = null;
        return false;
    }

    public IEnumerable<TValue> this[TKey key] {
        get {
            if (singleValues.TryGetValue(key, out TValue singleValue))
                return singleValue.AsEnumerable();

            // A key missing from both dictionaries reaches Dictionary's indexer here, which throws
            // KeyNotFoundException.
            return multiValues[key];
        }
        set {
            // Replaces the whole value set; a null or empty value leaves the key removed, since
            // Add ignores those.
            Remove(key);
            Add(key, value);
        }
    }

    // Return all items stored under the given key
    public IEnumerable<TValue> GetAll(TKey key) {
        if (singleValues.TryGetValue(key, out TValue singleValue))
            yield return singleValue;
        else
        if (multiValues.TryGetValue(key, out ICollection<TValue> multiValue))
            foreach (TValue item in multiValue)
                yield return item;
    }

    /// <summary>
    /// Both properties return the same view instances on every call; Add, Clear and Remove on these
    /// views throw NotSupportedException.
    /// </summary>
    public ICollection<TKey> Keys => keyCollection;

    public ICollection<IEnumerable<TValue>> Values => valueCollection;

    #endregion

    private class KeyCollection : ICollection<TKey> {
        readonly SparseMultiDictionary<TKey, TValue> parent;

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        public KeyCollection(SparseMultiDictionary<TKey, TValue> parent) => this.parent = parent;

        #region ICollection<TKey> Members

        /// <summary>
        /// Same order as the dictionary's own enumerator: single-value keys, then multi-value keys.
        /// </summary>
        public IEnumerator<TKey> GetEnumerator() {
            foreach (TKey key in parent.singleValues.Keys)
                yield return key;

            foreach (TKey key in parent.multiValues.Keys)
                yield return key;
        }

        public void Add(TKey item) => throw new NotSupportedException();

        public void Clear() => throw new NotSupportedException();

        public bool Contains(TKey item) => parent.ContainsKey(item);

        public void CopyTo(TKey[] array, int arrayIndex) {
            foreach (TKey key in this)
                array[arrayIndex++] = key;
        }

        public int Count => parent.singleValues.Keys.Count + parent.multiValues.Keys.Count;

        public bool IsReadOnly => true;

        public bool Remove(TKey item) => throw new NotSupportedException();

        #endregion
    }

    private class ValueCollection : ICollection<IEnumerable<TValue>> {
        readonly SparseMultiDictionary<TKey, TValue> parent;

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        public ValueCollection(SparseMultiDictionary<TKey, TValue> parent) => this.parent = parent;

        #region ICollection<IEnumerable<TValue>> Members

        public IEnumerator<IEnumerable<TValue>> GetEnumerator() {
            foreach (TValue value in parent.singleValues.Values)
                yield return value.AsEnumerable();

            foreach (ICollection<TValue> list in parent.multiValues.Values)
                yield return list;
        }

        public void Clear() => throw new NotSupportedException();

        public void Add(IEnumerable<TValue> item) => throw new NotSupportedException();

        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        public bool Contains(IEnumerable<TValue> item) {
            if (item == null)
                return false;

            using (IEnumerator<TValue> valueEnumerator = item.GetEnumerator()) {
                // Return false if the input value list is empty
                if (!valueEnumerator.MoveNext())
                    return false;

                TValue firstValue = valueEnumerator.Current;

                // If the first value is a single value and there are no other values to check return true
                if (parent.singleValues.Values.Contains(firstValue)) {
                    return !valueEnumerator.MoveNext();
                }

                var set = new HashSet<TValue> { firstValue };

                while (valueEnumerator.MoveNext())
                    set.Add(valueEnumerator.Current);

                return parent.multiValues.Values.Any(list => set.ContainsSameElements(list));
            }
        }

        public void CopyTo(IEnumerable<TValue>[] array, int arrayIndex) {
            foreach (IEnumerable<TValue> value in this)
                array[arrayIndex++] = value;
        }

        /// <summary>
        /// Matches the parent's Count: one value sequence per key.
        /// </summary>
        public int Count => parent.singleValues.Count + parent.multiValues.Count;

        public bool IsReadOnly => true;

        public bool Remove(IEnumerable<TValue> item) => throw new NotSupportedException();

        #endregion
    }
}
