/*
 * Keeps distinct items in insertion order. An ObservableList holds the order, and a HashSet
 * answers membership and decides what counts as a duplicate. Each mutator changes both so they
 * hold the same items, and Count is read from the set. Change notices from the inner list are
 * raised again as this object's ListChanged. AddRange, RemoveRange and RemoveWhere wrap their work
 * in BeginUpdate/EndUpdate so the inner list reports it as one event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualara.Common;
using JetBrains.Annotations;

namespace Qualara.Collections.Generic
{
    public class LinkedSet<T> : IList<T>, IList, IObservableList, ISet<T>
    {
        /// <summary>
        /// Order and indexes come from here, and so do all change events.
        /// </summary>
        private readonly ObservableList<T> list;
        /// <summary>
        /// Decides duplicates, using the comparer when one is given.
        /// </summary>
        private readonly HashSet<T> set;

        public event ListChangedEventHandler ListChanged;


        public LinkedSet()
        {
            list = new ObservableList<T>();
            set = new HashSet<T>();
            list.ListChanged += OnListChanged;
        }

        public LinkedSet([NotNull] IEnumerable<T> collection)
            : this()
        {
            // Replaces the set made by this() with another empty default-comparer set before
            // filling it.
            set = new HashSet<T>();
            AddRange(collection);
        }

        public LinkedSet(int count)
        {
            set = new HashSet<T>();
            // count only sets the starting capacity of the inner list.
            list = new ObservableList<T>(count);
            list.ListChanged += OnListChanged;
        }

        public LinkedSet([NotNull] IEnumerable<T> collection, IEqualityComparer<T> comparer)
        {
            set = new HashSet<T>(comparer);
            list = new ObservableList<T>();
            AddRange(collection);
            // Subscribed after AddRange, so the initial fill raises no ListChanged on this object.
            list.ListChanged += OnListChanged;
        }

        #region IList<T>

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public void Add(T item)
        {
            TryAdd(item);
        }

        public void AddRange(IEnumerable items)
        {
            BeginUpdate();
            // An IList source is cast element by element, so an entry that is not a T throws; any
            // other source is filtered with OfType, so such entries are skipped.
            foreach (T item in items as IList ?? items.OfType<T>().ToList())
            {
                // The set decides duplicates, including repeats within items itself, so the list
                // only receives new values.
                if (set.Add(item))
                    list.Add(item);
            }
            // A forced end raises one event: ItemAdded with index -1 when values were added, or
            // Reset when nothing was added.
            EndUpdate();
        }

        public int RemoveRange(IEnumerable items)
        {
            BeginUpdate();
            var removedCount = 0;
            foreach (T item in items)
            {
                if (Remove(item))
                    removedCount++;
            }
            // Not forced, so no event is raised when nothing was removed.
            EndUpdate(removedCount > 0);
            return removedCount;
        }

        public int RemoveWhere(IEnumerable<T> items, Func<T, bool> predicate)
        {
            BeginUpdate();
            var removedCount = 0;
            // Walks from the end so RemoveAt does not shift entries still to be visited.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                var item = list[i];
                if (predicate.Invoke(item))
                {
                    list.RemoveAt(i);
                    set.Remove(item);
                    removedCount++;
                }
            }
            EndUpdate(removedCount > 0);
            return removedCount;
        }

        public bool TryAdd(T item)
        {
            // The set rejects a duplicate before the list is touched, so list and set stay in
            // step.
            if (!set.Add(item)) return false;
            list.Add(item);
            return true;
        }

        public void Clear()
        {
            set.Clear();
            list.Clear();
        }

        public bool Contains(T item)
        {
            return set.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            if (!set.Remove(item)) return false;
            for (var i = 0; i < list.Count; i++)
            {
                // Searches with the set's comparer, so the entry removed is one the set treated as
                // equal to item.
                if (set.Comparer.Equals(list[i], item))
                {
                    list.RemoveAt(i);
                    break;
                }
            }
            return true;
        }

        public int Count
        {
            // Matches list.Count as long as both collections are changed together.
            get { return set.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            // A value already present is skipped without notice: the list is unchanged and no
            // event is raised.
            if (!set.Contains(item))
            {
                list.Insert(index, item);
                set.Add(item);
            }
        }

        public void RemoveAt(int index)
        {
            var item = list[index];
            list.RemoveAt(index);
            set.Remove(item);
        }

        public T this[int index]
        {
            get { return list[index]; }
            // Keeps the hash set in step with the list. A value already held elsewhere is ignored,
            // as in Insert.
            set
            {
                var old = list[index];
                if (!set.Comparer.Equals(old, value) && set.Contains(value)) return;
                set.Remove(old);
                set.Add(value);
                list[index] = value;
            }
        }

        public void Sort()
        {
            list.Sort();
        }

        public void Sort(IComparer<T> comparer)
        {
            list.Sort(comparer);
        }

        public void Sort(Comparison<T> f)
        {
            list.Sort(f);
        }

        public void CopyTo(Array array, int index)
        {
            // Reads through the indexer, so entries land at index, index + 1 and so on.
            for (var i = 0; i < Count; i++)
            {
                array.SetValue(this[i], index + i);
            }
        }

        public object SyncRoot
        {
            get { return list; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        #endregion //IList<T>

        public void InvokeListChanged(ListChangedEventArgs e)
        {
            if (ListChanged != null)
                ListChanged(this, e);
        }

        /// <summary>
        /// Raises inner-list events again with this LinkedSet as sender; a subclass can override
        /// this to act on them first.
        /// </summary>
        protected virtual void OnListChanged(object sender, ListChangedEventArgs e)
        {
            InvokeListChanged(e);
        }

        public void BeginUpdate()
        {
            list.BeginUpdate();
        }

        public void EndUpdate()
        {
            list.EndUpdate();
        }

        /// <summary>
        /// Raises the pending event, or a Reset when nothing is pending and force is true.
        /// </summary>
        internal void EndUpdate(bool force)
        {
            list.EndUpdate(force);
        }

        #region IList

        public int Add(object value)
        {
            Add((T)value);
            return Count - 1;
        }

        public bool Contains(object value)
        {
            return Contains((T)value);
        }

        public int IndexOf(object value)
        {
            return IndexOf((T)value);
        }

        public void Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        public void Remove(object value)
        {
            Remove((T)value);
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (T)value;
            }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        #endregion

        #region ISet<T>

        bool ISet<T>.Add(T item)
        {
            return TryAdd(item);
        }

        public void UnionWith(IEnumerable<T> other)
        {
            foreach (var otherValue in other)
            {
                TryAdd(otherValue);
            }
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            if (Count == 0)
            {
                return;
            }

            // Walks from the end so removals do not skip entries; each Remove raises its own
            // event.
            var otherSet = QualaraUtil.CastSet<T>(other);
            for (var i = list.Count-1; i >= 0; --i)
                if (!otherSet.Contains(list[i]))
                    Remove(list[i]);
        }

        public void ExceptWith(IEnumerable<T> other)
        {
            RemoveRange(other);
        }

        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            // Each distinct value in other toggles membership once.
            foreach (var value in other.Distinct(set.Comparer))
            {
                if (Contains(value))
                    Remove(value);
                else
                    Add(value);
            }
        }

        public bool IsSubsetOf(IEnumerable<T> other)
        {
            var otherEnumerable = QualaraUtil.CastSet<T>(other);
            // Every item here must appear in other, so an empty LinkedSet gives true.
            return this.All(otherEnumerable.Contains);
        }

        public bool IsSupersetOf(IEnumerable<T> other)
        {
            // Every value in other, duplicates included, must be present here; an empty other
            // gives true.
            return other.All(Contains);
        }

        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            if (Count == 0)
            {
                return false;
            }

            // Counts the distinct elements of other. Reaching Count means other covers
            // at least as many as this set holds, so the answer is false.
            var numRemaining = 0;
            foreach (var value in other.Distinct(set.Comparer))
            {
                if(!Contains(value))
                    return false;
                    
                if (++numRemaining >= Count)
                {
                    return false;
                }
            }
            // E.g. with {1, 2, 3}, other [1, 2, 2] yields 2 distinct values, fewer than 3, so
            // true; [1, 2, 3] reaches 3 and returns false early.
            return numRemaining < Count;
        }

        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            if (Count == 0)
            {
                // An empty set is a proper subset of any non-empty other.
                return other.Any();
            }

            var otherSet = QualaraUtil.CastSet<T>(other);
            // other must hold more values than this set and include all of them.
            return otherSet.Count > Count && IsSubsetOf(otherSet);
        }

        public bool Overlaps(IEnumerable<T> other)
        {
            if (Count == 0)
            {
                // An empty set cannot overlap anything.
                return false;
            }

            return other.Any(Contains);
        }

        public bool SetEquals(IEnumerable<T> other)
        {
            return this.ContainsSameElements(QualaraUtil.CastSet<T>(other));
        }

        #endregion
    }
}
