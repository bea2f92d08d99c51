/*
 * Presents the TSub entries of an IList<TBase> as their own list, and leaves entries of other
 * types in place. Nothing is copied. Each read walks the wrapped list and skips entries that are
 * not TSub. GetListIndex turns a position among TSub entries into a position in the wrapped list.
 * Adds and inserts land in the wrapped list, and ReplaceWith rewrites the TSub slots in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Collections.Generic
{
    public class HeteroListAdapter<TBase, TSub> : IList<TSub> where TSub : TBase
    {
        /// <summary>
        /// Shared with the caller, so changes made through either reference are seen by the other.
        /// </summary>
        private readonly IList<TBase> list;

        public HeteroListAdapter(IList<TBase> list)
        {
            this.list = list;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<TSub> GetEnumerator()
        {
            return new SubListEnumerator(list);
        }

        public void Add(TSub item)
        {
            list.Add(item);
        }

        public void Clear()
        {
            // RemoveWhere is an extension method; the predicate selects only TSub entries, so
            // entries of other types stay.
            list.RemoveWhere(item => item is TSub);
        }

        public bool Contains(TSub item)
        {
            return list.Contains(item);
        }

        public void CopyTo(TSub[] array, int arrayIndex)
        {
            var i = arrayIndex;
            foreach (var item in this)
            {
                array[i++] = item;
            }
        }

        public bool Remove(TSub item)
        {
            return list.Remove(item);
        }

        public int Count
        {
            // Scans the whole wrapped list on every call.
            get {return list.Count(it => it is TSub);}
        }

        public bool IsReadOnly
        {
            get {return list.IsReadOnly;}
        }

        public int IndexOf(TSub item)
        {
            var index = 0;
            foreach (var candidate in this)
            {
                // The default comparer for Item[] uses Equals(Object), nonhomogenously overridden in subclasses
                if (Equals(candidate, item))
                    return index;
                index++;
            }
            return -1;
        }

        public void Insert(int index, TSub item)
        {
            // A position that exists maps to the wrapped index of the TSub entry now there, so the
            // item goes just before it and after any non-TSub entries that precede it.
            var shifted = GetListIndex(index);
            // Inserting at position Count finds no TSub slot, so the item goes to the end of the
            // wrapped list; e.g. with [A, s1, B], Insert(1, x) gives [A, s1, B, x].
            if (shifted == -1 && index == Count)
                shifted = list.Count;
            list.Insert(shifted, item);
        }

        public void RemoveAt(int index)
        {
            var shifted = GetListIndex(index);
            list.RemoveAt(shifted);
        }

        /// <summary>
        /// Reads the wrapped list by index at each step, so it sees changes made between calls.
        /// </summary>
        private class SubListEnumerator : IEnumerator<TSub>
        {
            private readonly IList<TBase> list;
            private int index;

            public SubListEnumerator(IList<TBase> list)
            {
                this.list = list;
                index = -1;
            }

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                do
                {
                    // Skips non-TSub entries; once index reaches list.Count the enumeration is
                    // over.
                    index++;
                    if (index >= list.Count)
                        return false;
                } while (!(list[index] is TSub));

                return true;
            }

            public void Reset()
            {
                index = -1;
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            public TSub Current
            {
                get
                {
                    return (TSub)list[index];
                }
            }
        }

        public TSub this[int index]
        {
            get { return (TSub)list[GetListIndex(index)]; }
            set
            {
                var shifted = GetListIndex(index);
                list[shifted] = value;
            }
        }

        /// <summary>
        /// Maps a position among TSub entries to a wrapped-list position, or returns -1 when the
        /// position is negative or past the last TSub entry; e.g. in [A, s1, B, s2], index 1 maps
        /// to 3.
        /// </summary>
        private int GetListIndex(int index)
        {
            var i = 0;
            var filteredIndex = 0;
            for (; i < list.Count; i++)
            {
                if (list[i] is TSub)
                {
                    if (filteredIndex == index)
                        return i;
                    filteredIndex++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Replaces the <typeparamref name="TSub"/> items in the underlying list with a new set of <typeparamref name="TSub"/>, or calls <see cref="Clear()"/> if null.
        /// Intended for use if one is sure the provided items represent a true change in values, allowing one to forgo being sure
        /// to select the right insert or delete methods
        /// </summary>
        public void ReplaceWith(IEnumerable<TSub> items)
        {
            if (items == null)
            {
                Clear();
                return;
            }

            var enumerator = items.GetEnumerator();
            var i = 0;
            // Overwrites TSub slots in order with the new items; i stops at the first TSub slot
            // left unwritten, or at list.Count.
            for (; i < list.Count; i++)
            {
                if (!(list[i] is TSub))
                    continue;
                if (!enumerator.MoveNext())
                    break;
                list[i] = enumerator.Current;
            }

            // Every TSub slot was rewritten, so any items left over are appended at the end.
            if (i >= list.Count)
            {
                while (enumerator.MoveNext())
                    list.Add(enumerator.Current);
                return;
            }

            // The items ran out first, so the TSub entries from i onward are removed from the
            // back, which keeps earlier indexes valid. E.g. [A, s1, B, s2, s3] with items [x, y]
            // becomes [A, x, B, y].
            for (var j = list.Count - 1; j >= i; j--)
            {
                if (list[j] is TSub)
                    list.RemoveAt(j);
            }
        }
    }
}
