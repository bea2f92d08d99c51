using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace Qualara.Collections.Generic;

/// <summary>
/// SortedList with ability to efficiently navigate between sparsely distributed keys
/// </summary>
public class SparseSortedList<T> : IDictionary<int, T>, ISparseSortedList {
    /// <summary>
    /// One shared instance is reused for every binary search on the key-sorted list.
    /// </summary>
    public static readonly IComparer<KeyValuePair<int, T>> PAIR_KEY_COMPARER = new PairKeyComparer<T>();

    /// <summary>
    /// Kept sorted by key with unique keys; every binary search depends on this.
    /// </summary>
    readonly List<KeyValuePair<int, T>> list;

    // caching fields for optimizing lookups.
    // they are cleared on dictionary modification
    int lastIndex;  // the index of item corresponding to last searched key
    /// <summary>
    /// lastIndex and lastRequest let IndexOfKey scan forward from the previous hit when keys are
    /// requested in rising order. Any structural change must reset them through ClearViewport.
    /// </summary>
    int lastCoord;  // the value of the last searched key
    int lastRequest; // the last request which lead to a successfull search
    int topIndex;    // the index of the first item whose key is greater or equal to the viewport top
    int topCoord;    // coordinate of the top edge of the current viewport
    int bottomCoord; // coordinate of the bottom edge of the current viewport

    public int TopIndex => topIndex;

    public SparseSortedList() {
        list = new List<KeyValuePair<int, T>>();
        ClearViewport();
    }

    public SparseSortedList(IEnumerable<KeyValuePair<int, T>> orderedItems) : this() => list.AddRange(orderedItems);

    public Interval FullRange {
        get {
            if (list.Count == 0)
                return new Interval();

            return new Interval(list[0].Key, list[list.Count - 1].Key);
        }
    }

    /// <summary>
    /// The bottom edge is always updated. topIndex is recomputed only when the top edge moves, so a
    /// margin change alone with the same top has no effect. For example, with keys 10,20,30, a top
    /// of 25 and a margin of 1, the search gives index 2 and the margin makes it 1.
    /// </summary>
    public void SetViewport(int newTopCoord, int newBottomCoord, int indexMargin = 0) {
        bottomCoord = newBottomCoord;

        // Starts at -1 after ClearViewport, so a first call with a top of -1 leaves topIndex at
        // -1.
        if (topCoord == newTopCoord)
            return;

        topCoord = newTopCoord;

        topIndex = list.BinarySearch(new KeyValuePair<int, T>(newTopCoord, default(T)), PAIR_KEY_COMPARER);

        if (topIndex < 0)
            topIndex = ~topIndex;

        topIndex = Math.Max(0, topIndex - indexMargin);
    }

    void ClearViewport() {
        lastIndex = -1;
        lastCoord = -1;
        lastRequest = -1;

        topIndex = -1;
        topCoord = -1;
        bottomCoord = -1;
    }

    /// <summary>
    /// Walks topIndex incrementally instead of searching again, which is cheap for small scroll
    /// steps.
    /// </summary>
    public void ScrollViewport(int offset) {
        topCoord += offset;
        bottomCoord += offset;

        if (offset > 0) {
            topIndex = Math.Max(0, topIndex);
            while (topIndex < list.Count && list[topIndex].Key < topCoord)
                topIndex++;
        }
        else if (offset < 0) {
            // topIndex can reach -1 here; the viewport readers clamp it to 0.
            topIndex = Math.Min(topIndex, list.Count - 1);
            while (topIndex >= 0 && list[topIndex].Key > topCoord)
                topIndex--;
        }
    }

    /// <summary>
    /// startBias includes one item just above the viewport. endBias includes the first item past
    /// the bottom edge, but only if it is not the last item in the list.
    /// </summary>
    public IEnumerable<T> GetItemsInViewport(bool startBias = false, bool endBias = false) {
        int cnt = list.Count;

        if (cnt > 0) {
            int i = topIndex;

            if (startBias)
                i--;

            i = Math.Max(0, i);

            while (i < cnt) {
                KeyValuePair<int, T> pair = list[i];
                if (pair.Key > bottomCoord)
                    break;

                yield return pair.Value;
                i++;
            }

            if (endBias && i < cnt - 1)
                yield return list[i].Value;
        }
    }

    public IEnumerable<KeyValuePair<int, T>> GetPairsInViewport(bool startBias = false,
        bool endBias = false) {
        int cnt = list.Count;

        if (cnt > 0) {
            int i = topIndex;

            if (startBias)
                i--;

            i = Math.Max(0, i);

            while (i < cnt) {
                KeyValuePair<int, T> pair = list[i];
                if (pair.Key > bottomCoord)
                    break;

                yield return pair;
                i++;
            }

            if (endBias && i < cnt - 1)
                yield return list[i];
        }
    }

    /// <summary>
    /// Converts each value through Convert.ChangeType unless T1 equals T, so the values must be
    /// IConvertible-compatible.
    /// </summary>
    public IEnumerable<KeyValuePair<int, T1>> GetPairsInViewport<T1>() {
        Type tagetType = typeof(T1);

        if (typeof(T) == tagetType)
            return (IEnumerable<KeyValuePair<int, T1>>)GetPairsInViewport();

        return GetPairsInViewport().Select(kvp => new KeyValuePair<int, T1>(kvp.Key, (T1)Convert.ChangeType(kvp.Value, tagetType)));
    }

    #region Implementation of IEnumerable

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
    /// </returns>
    /// <filterpriority>1</filterpriority>
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    #endregion

    #region Implementation of IEnumerable<out KeyValuePair<int,T>>

    public IEnumerator<KeyValuePair<int, T>> GetEnumerator() => list.GetEnumerator();

    #endregion

    #region Implementation of ICollection<KeyValuePair<int,T>>

    /// <summary>
    /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"/>.
    /// </summary>
    /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
    /// <exception cref="T:System.ArgumentException">An element with the same key already exists.</exception>
    public void Add(KeyValuePair<int, T> item) {
        // IndexOfKey returns the complement of the insertion point when the key is absent.
        int idx = IndexOfKey(item.Key);

        if (idx >= 0 && idx < Count)
            throw new ArgumentException("Key is already present in this list");

        idx = ~idx;

        if (idx >= list.Count)
            list.Add(item);
        else 
            list.Insert(idx, item);
    }

    /// <summary>
    /// Add or replace an item. No exceptions thrown.
    /// </summary>
    public void AddOrReplace(KeyValuePair<int, T> item) {
        int idx = IndexOfKey(item.Key);

        if (idx >= 0 && idx < Count) {
            list[idx] = item;
            return;
        }

        idx = ~idx;

        if (idx >= list.Count)
            list.Add(item);
        else
            list.Insert(idx, item);
    }

    /// <summary>
    /// Appends without ordering or duplicate checks; the caller must pass a key greater than the
    /// current last key.
    /// </summary>
    public void AddLast(KeyValuePair<int, T> item) => list.Add(item);

    /// <summary>
    /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
    /// </summary>
    public void Clear() {
        list.Clear();
        // The cached indices would be stale once the list is emptied.
        ClearViewport();
    }

    /// <summary>
    /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
    /// </summary>
    /// <returns>
    /// true if <paramref name="item"/> is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
    /// </returns>
    /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
    public bool Contains(KeyValuePair<int, T> item) => list.Contains(item);

    /// <summary>
    /// Copies the elements of the <see cref="T:System.Collections.Generic.ICollection`1"/> to an <see cref="T:System.Array"/>, starting at a particular <see cref="T:System.Array"/> index.
    /// </summary>
    /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:System.Collections.Generic.ICollection`1"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
    /// <param name="arrayIndex">The zero-based index in <paramref name="array"/> at which copying begins.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="array"/> is null.</exception>
    /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="arrayIndex"/> is less than 0.</exception>
    /// <exception cref="T:System.ArgumentException">The number of elements in the source <see cref="T:System.Collections.Generic.ICollection`1"/> is greater than the available space from <paramref name="arrayIndex"/> to the end of the destination <paramref name="array"/>.</exception>
    public void CopyTo(KeyValuePair<int, T>[] array, int arrayIndex) => list.CopyTo(array, arrayIndex);

    /// <summary>
    /// Removes the item with the key of the given item from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
    /// </summary>
    /// <returns>
    /// true if an item with the key of <paramref name="item"/> was removed; otherwise, false.
    /// </returns>
    /// <param name="item">The object whose key identifies the item to remove.</param>
    public bool Remove(KeyValuePair<int, T> item) {
        int idx = IndexOfKey(item.Key);

        if (idx >= 0 && idx < Count) {
            list.RemoveAt(idx);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
    /// </summary>
    /// <returns>
    /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
    /// </returns>
    public int Count => list.Count;

    /// <summary>
    /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
    /// </summary>
    /// <returns>
    /// true if the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only; otherwise, false.
    /// </returns>
    public bool IsReadOnly => false;

    #endregion

    #region Implementation of IDictionary<int,T>

    /// <summary>
    /// Determines whether the <see cref="T:System.Collections.Generic.IDictionary`2"/> contains an element with the specified key.
    /// </summary>
    /// <returns>
    /// true if the <see cref="T:System.Collections.Generic.IDictionary`2"/> contains an element with the key; otherwise, false.
    /// </returns>
    /// <param name="key">The key to locate in the <see cref="T:System.Collections.Generic.IDictionary`2"/>.</param>
    public bool ContainsKey(int key) => TryGetValue(key, out T _);

    /// <summary>
    /// Adds an element with the provided key and value to the <see cref="T:System.Collections.Generic.IDictionary`2"/>.
    /// </summary>
    /// <param name="key">The object to use as the key of the element to add.</param>
    /// <param name="value">The object to use as the value of the element to add.</param>
    /// <exception cref="T:System.ArgumentException">An element with the same key already exists in the <see cref="T:System.Collections.Generic.IDictionary`2"/>.</exception>
    public void Add(int key, T value) => Add(new KeyValuePair<int, T>(key, value));

    /// <summary>
    /// Adds all the items in the list whose keys fall into the range provided.
    /// Keys are sorted.
    /// </summary>
    public void AddRange(Interval range, IEnumerable<KeyValuePair<int, T>> sortedData) {
        // When the first incoming key sorts past every existing key, the data is appended in bulk.
        // Otherwise each pair is merged, replacing equal keys. The range argument is not
        // consulted.
        if (sortedData == null)
            return;

        if (Count == 0) {
            list.AddRange(sortedData);
            ClearViewport();
            return;
        }

        IEnumerator<KeyValuePair<int, T>> enumerator = sortedData.GetEnumerator();

        if (!enumerator.MoveNext())
            return;

        KeyValuePair<int, T> pair = enumerator.Current;
        int idx = IndexOfKey(pair.Key);

        if (idx < 0)
            idx = ~idx;

        // The appended items go in unchecked, so sortedData must be ascending with no duplicate
        // keys.
        if (idx >= Count) {
            AddLast(pair);

            while (enumerator.MoveNext())
                AddLast(enumerator.Current);
        }
        else {
            AddOrReplace(pair);

            while (enumerator.MoveNext())
                AddOrReplace(enumerator.Current);
        }

        ClearViewport();
    }

    /// <summary>
    /// Removes the element with the specified key from the <see cref="T:System.Collections.Generic.IDictionary`2"/>.
    /// </summary>
    /// <returns>
    /// true if the element is successfully removed; otherwise, false. This method also returns false if <paramref name="key"/> was not found in the original <see cref="T:System.Collections.Generic.IDictionary`2"/>.
    /// </returns>
    /// <param name="key">The key of the element to remove.</param>
    public bool Remove(int key) => Remove(new KeyValuePair<int, T>(key, default));

    /// <summary>
    /// Removes a range of items from the SparseSortedList whose keys fall into the range provided
    /// </summary>
    public void RemoveRange(int fromKey, int toKey) {
        if (Count == 0)
            return;

        KeyValuePair<int, T> pair;
        Interval fullRange = new(list[0].Key, (pair = list[Count - 1]).Key);
        Interval keyRange = new(Math.Min(fromKey, toKey), Math.Max(fromKey, toKey));

        // Removes by position between the nearest keys inside the range. When the range covers
        // every key, the list is simply cleared.
        if (keyRange.Contains(fullRange)) {
            Clear();
            return;
        }

        int fromIndex = IndexOfKey(Math.Min(fromKey, toKey));

        if (fromIndex < 0)
            fromIndex = ~fromIndex;

        int toIndex = IndexOfKey(Math.Max(fromKey, toKey));

        // An absent toKey maps to the last index below it. For example, with keys 10,20,30 and a
        // range of 15 to 25, fromIndex is 1 and toIndex is 1, so one item is removed.
        if (toIndex < 0)
            toIndex = ~toIndex - 1;

        list.RemoveRange(fromIndex, toIndex - fromIndex + 1);
        ClearViewport();
    }

    public bool TryGetValue(int coord, out T value) {
        int idx = IndexOfKey(coord);

        if (idx < 0) {
            value = default;
            return false;
        }

        value = list[idx].Value;
        return true;
    }

    public int IndexOfKey(int coord) {
        // A request below the previous one, or an empty cache, falls back to binary search. Rising
        // requests reuse lastIndex and scan forward, which suits sequential access.
        if (lastIndex < 0 || coord < lastRequest) {
            // do binary search
            lastRequest = coord;

            int binSearchIdx = list.BinarySearch(new KeyValuePair<int, T>(coord, default), PAIR_KEY_COMPARER);

            if (binSearchIdx < 0) {
                lastIndex = ~binSearchIdx;
                return binSearchIdx;
            }

            lastIndex = binSearchIdx;
        }

        lastRequest = coord;

        while (lastIndex < list.Count) {
            KeyValuePair<int, T> valPair = list[lastIndex];
            lastCoord = valPair.Key;

            if (lastCoord == coord)
                return lastIndex;

            if (lastCoord > coord)
                break;

            lastIndex++;
        }

        // Returns the complement of the insertion point, the same contract as List.BinarySearch.
        return ~lastIndex;
    }

    /// <summary>
    /// Returns the position of the key, or the index where it would be inserted.
    /// </summary>
    public int SafeIndexOfKey(int coord) {
        int idx = IndexOfKey(coord);
        if (idx < 0)
            return ~idx;
        return idx;
    }

    /// <summary>
    /// Gets or sets the value with the specified key.
    /// </summary>
    /// <value><typeparamref name="T"/>.</value>
    public T this[int key] {
        get {
            if (!TryGetValue(key, out T value))
                throw new KeyNotFoundException("Key " + key.ToString() + " not found");

            return value;
        }
        // Unlike the Add methods, the setter inserts without resetting the cached viewport
        // indices.
        set {
            int index = IndexOfKey(key);

            if (index < 0) {
                index = ~index;
                if (index >= Count)
                    list.Add(new KeyValuePair<int, T>(key, value));
                else
                    list.Insert(index, new KeyValuePair<int, T>(key, value));
            }
            else
                list[index] = new KeyValuePair<int, T>(key, value);
        }
    }

    /// <summary>
    /// Gets an <see cref="T:System.Collections.Generic.ICollection`1"/> containing the keys of the <see cref="T:System.Collections.Generic.IDictionary`2"/>.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.Generic.ICollection`1"/> containing the keys of the object that implements <see cref="T:System.Collections.Generic.IDictionary`2"/>.
    /// </returns>
    public ICollection<int> Keys => list.Select(kvp => kvp.Key).ToList();

    /// <summary>
    /// Gets an <see cref="T:System.Collections.Generic.ICollection`1"/> containing the values in the <see cref="T:System.Collections.Generic.IDictionary`2"/>.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.Generic.ICollection`1"/> containing the values in the object that implements <see cref="T:System.Collections.Generic.IDictionary`2"/>.
    /// </returns>
    public ICollection<T> Values => list.Select(kvp => kvp.Value).ToList();

    #endregion

    public T ValueAt(int index) => list[index].Value;

    public KeyValuePair<int, T> ItemAt(int index) => list[index];
}

public sealed class PairKeyComparer<T> : IComparer<KeyValuePair<int, T>> {
    #region IComparer<KeyValuePair<int,T>> Members

    /// <summary>
    /// Subtraction can overflow for keys far apart, such as int.MinValue against a positive key,
    /// and then the sign of the result is wrong.
    /// </summary>
    public int Compare(KeyValuePair<int, T> x, KeyValuePair<int, T> y) => x.Key - y.Key;

    #endregion
}
