/*
 * Wraps a List<T> and raises ListChanged after each change, giving the kind of change and the
 * index touched. BeginUpdate switches events off. While events are off, InvokeListChanged only
 * records a pending kind, and EndUpdate switches events back on and raises one event for the whole
 * batch. AddRange, RemoveRange and Sort each report their work as a single event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Qualara.Collections.Generic
{
    public class ObservableList<T> : IList<T>, IList, IObservableList
    {
        private readonly List<T> list;
        /// <summary>
        /// When false, changes are recorded in listChangedType and not raised.
        /// </summary>
        private bool eventsEnabled;
        /// <summary>
        /// Pending kind for the current batch: null when nothing changed, the shared kind when all
        /// changes match, Reset when kinds differ.
        /// </summary>
        private ListChangedType? listChangedType;

        public event ListChangedEventHandler ListChanged;

        public ObservableList()
        {
            list = new List<T>();
            eventsEnabled = true;
            listChangedType = null;
        }

        public ObservableList(IEnumerable<T> items)
        {
            list = new List<T>(items);
            eventsEnabled = true;
            listChangedType = null;
        }

        public ObservableList(int count)
        {
            list = new List<T>(count);
            eventsEnabled = true;
            listChangedType = null;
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
            list.Add(item);
            InvokeListChanged(ListChangedType.ItemAdded, list.Count - 1);
        }

        public void Clear()
        {
            list.Clear();
            // Reports a Reset at index 0.
            InvokeListChanged(ListChangedType.Reset, 0);
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            // Finds the first equal entry using the default equality of List<T>.
            var index = list.IndexOf(item);
            if (index < 0)
                return false;
            list.RemoveAt(index);
            InvokeListChanged(ListChangedType.ItemDeleted, index);
            return true;
        }

        public void AddRange(IEnumerable items)
        {
            // Saves the previous state, so a call made inside BeginUpdate leaves events off.
            var wasEnabled = eventsEnabled;
            eventsEnabled = false;
            var oldCount = Count;

            list.AddRange(items.Cast<T>());

            eventsEnabled = wasEnabled;

            // One ItemAdded at oldCount, the index of the first new item; e.g. adding 3 items to a
            // list of 5 reports index 5.
            if (Count > oldCount)
                InvokeListChanged(ListChangedType.ItemAdded, oldCount);
        }
        public int RemoveRange(IEnumerable items)
        {
            var wasEnabled = eventsEnabled;
            eventsEnabled = false;
            var oldCount = Count;
            var firstRemovedPos = -1;
            var removedCount = 0;

            // HashSet will discard duplicates
            var removedItems = items as HashSet<T> ?? new HashSet<T>(items.Cast<T>());

            // Walks from the end so RemoveAt does not shift entries not yet checked.
            for (var i = oldCount - 1; i >= 0; i--)
            {
                var item = list[i];
                if (!removedItems.Contains(item)) continue;
                list.RemoveAt(i);
                // Holds the index of a lone removal, and a second removal sets it to -1; e.g.
                // removing only the entry at 4 reports 4, while removing entries at 4 and 1
                // reports -1.
                firstRemovedPos = removedCount == 0 ? i : -1;
                removedCount++;
            }

            eventsEnabled = wasEnabled;

            // One ItemDeleted event covers the whole batch.
            if (Count < oldCount)
                InvokeListChanged(ListChangedType.ItemDeleted, firstRemovedPos);

            return removedCount;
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
            list.Insert(index, item);
            InvokeListChanged(ListChangedType.ItemAdded, index);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
            InvokeListChanged(ListChangedType.ItemDeleted, index);
        }

        public T this[int index]
        {
            get { return list[index]; }
            set
            {
                list[index] = value;
                InvokeListChanged(ListChangedType.ItemChanged, index);
            }
        }

        #endregion

        #region ICollection<T>

        public void CopyTo(Array array, int index)
        {
            for (var i = 0; i < list.Count; i++)
            {
                array.SetValue(list[i], i + index);
            }
        }

        public int Count
        {
            get { return list.Count; }
        }

        public object SyncRoot
        {
            get { return list; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        #endregion

        #region IList

        public int Add(object value)
        {
            Add((T)value);
            return list.Count - 1;
        }

        public bool Contains(object value)
        {
            return list.Contains((T)value);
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

        void IList.RemoveAt(int index)
        {
            list.RemoveAt(index);
            InvokeListChanged(ListChangedType.ItemDeleted, index);
        }

        object IList.this[int index]
        {
            get
            {
                return list[index];
            }
            set
            {
                list[index] = (T)value;
                InvokeListChanged(ListChangedType.ItemChanged, index);
            }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        #endregion

        public void InvokeListChanged(ListChangedEventArgs e)
        {
            // Copied to a local so that an unsubscribe between the check and the call cannot leave
            // a null handler.
            var handler = ListChanged;
            if (handler != null)
                handler(this, e);
        }

        public void InvokeListChanged(ListChangedType newListChangedType, int index)
        {
            // With events on, the change is raised now and any pending kind is dropped.
            if (eventsEnabled)
            {
                InvokeListChanged(new ListChangedEventArgs(newListChangedType, index));
                listChangedType = null;
                return;
            }
            // The first change of a batch sets the pending kind.
            if (listChangedType == null)
            {
                listChangedType = newListChangedType;
                return;
            }
            // Mixed kinds collapse to Reset; e.g. Add then RemoveAt inside one batch ends as a
            // single Reset.
            if (listChangedType != newListChangedType)
            {
                listChangedType = ListChangedType.Reset;
            }
        }

        public void Sort()
        {
            BeginUpdate();
            // List<T>.Sort reports nothing, so the forced Reset from EndUpdate is the only notice.
            list.Sort();
            EndUpdate();
        }

        public void Sort(IComparer<T> comparer)
        {
            BeginUpdate();
            list.Sort(comparer);
            EndUpdate();
        }

        public void Sort(Comparison<T> f)
        {
            BeginUpdate();
            list.Sort(f);
            EndUpdate();
        }

        public void BeginUpdate()
        {
            // Calls do not nest: one EndUpdate turns events back on, however many BeginUpdate
            // calls came before.
            eventsEnabled = false;
        }

        public void EndUpdate()
        {
            EndUpdate(true);
        }

        internal void EndUpdate(Boolean force)
        {
            eventsEnabled = true;
            // With no forced end and nothing pending, no event is raised.
            if (!listChangedType.HasValue && !force)
                return;
            // Batch events carry index -1, and a forced end with nothing pending raises Reset.
            InvokeListChanged(listChangedType.HasValue ? listChangedType.Value : ListChangedType.Reset, -1);
        }
    }
}
