using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// Provides a list-like view on a slice of an underlying IList, sharing state and thereby being suitable for bidirectional data binding
    /// </summary>
    /// <typeparam name="T">The type of the list's elements</typeparam>
    public class ListSlice<T> : IList<T>, ICollection
    {
        /// <summary>
        /// The underlying list from which the slice is taken
        /// </summary>
        readonly IList<T> list;
        
        /// <summary>
        /// Gets the start index.
        /// </summary>
        /// <value>The start index.</value>
        public int StartIndex { get; private set; }

        /// <summary>
        /// Gets the end index.
        /// </summary>
        /// <value>The end index.</value>
        public int EndIndex { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListSlice`1"/> class.
        /// </summary>
        /// <param name="list">The underlying list from which the slice is taken</param>
        /// <param name="startIndex">Index of the start element</param>
        /// <param name="endIndex">index of the last element to be included in the slice</param>
        /// <exception cref="System.ArgumentException">startIndex may not be negative</exception>
        public ListSlice([NotNull] IList<T> list, int startIndex, int endIndex)
        {
            // The slice shares this list rather than copying it, so edits through either side are
            // seen by the other.
            this.list = list;
            if (startIndex < 0)
                throw new ArgumentException("startIndex may not be negative", "startIndex");
            StartIndex = startIndex;
            // An end beyond the list is clipped to the last element; e.g. a list of 5 with
            // endIndex 9 gives EndIndex 4, and an empty list gives EndIndex -1, so Count is 0 when
            // StartIndex is 0.
            endIndex = Math.Min (endIndex, list.Count - 1);
            EndIndex = endIndex;
        }

        /// <summary>
        /// Clips the slice's indexes so that the slice's count does not exceed the underlying list's count
        /// </summary>
        void ClipIndexes ()
        {
            // The underlying list can shrink behind the slice's back, so every operation that
            // walks the range re-clips first to keep indexes inside the list.
            if (EndIndex >= list.Count)
                EndIndex = list.Count - 1;
            // Only EndIndex is moved here; StartIndex stays put, so a start past the list end
            // leaves EndIndex below StartIndex and the slice reads as empty.
            if (StartIndex >= list.Count)
                EndIndex = list.Count - 1;
        }

        #region IEnumerable Members
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region IEnumerable<T> Members
        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Clipping happens once, when enumeration begins; shrinking the list while enumerating
            // can still index past its end.
            ClipIndexes();
            for (int i = StartIndex; i <= EndIndex; ++i)
                yield return list [i];
        }
        #endregion

        #region ICollection<T> Members
        /// <summary>
        /// Adds an element at the end of the slice.
        /// No underlying elements will be overwritten.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add (T item)
        {
            ClipIndexes();
            // Inserting right after EndIndex shifts later elements up instead of overwriting them;
            // EndIndex then grows to cover the new item.
            list.Insert (EndIndex + 1, item);
            ++EndIndex;
        }

        /// <summary>
        /// Clears the slice.
        /// All underlying elements are removed to adapt to the slice's size change.
        /// </summary>
        public void Clear ()
        {
            ClipIndexes();
            int remaining = list.Count - Count;
            // When the slice covers the whole list, the list is cleared in one call instead of
            // element by element.
            if (StartIndex <= 0 && EndIndex >= list.Count - 1)
                list.Clear();
            else
            {
                // Elements after the slice are copied down over the slice's positions; e.g. list
                // ABCDE with slice 1..2 becomes ADEDE before the tail is trimmed.
                for (int i = StartIndex, j = EndIndex + 1; j < list.Count; ++i, ++j)
                    list [i] = list [j];
            }
            // Setting EndIndex to StartIndex - 1 gives a Count of 0.
            EndIndex = StartIndex - 1;
            // Removing from the end down to the remaining length drops the leftover tail
            // positions, whose elements were already copied down.
            for (int i = list.Count - 1; i >= remaining; --i)
                list.RemoveAt (i);
        }

        /// <summary>
        /// Determines whether this instance contains the object.
        /// </summary>
        /// <param name="item">The object.</param>
        /// <returns><c>true</c> if this instance contains the object; otherwise, <c>false</c>.</returns>
        public bool Contains (T item)
        {
            ClipIndexes();
            for (int i = StartIndex; i <= EndIndex; ++i)
            {
                // object.Equals treats two nulls as equal and uses the element's own Equals
                // otherwise, so matching does not depend on reference identity.
                if (object.Equals (list [i], item))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo (T[] array, int arrayIndex)
        {
            ClipIndexes();
            // The caller's array must have room for Count elements from arrayIndex on; no bounds
            // check is made here.
            for (int i = StartIndex, j = arrayIndex; i <= EndIndex; ++i, ++j)
                array[j] = list [i];
        }

        /// <summary>
        /// Removes the specified object.
        /// An underlying element gets removed to adapt to the slice's size change.
        /// </summary>
        /// <param name="item">The object.</param>
        /// <returns><c>true</c> if the object was removed; otherwise, <c>false</c>.</returns>
        public bool Remove(T item)
        {
            ClipIndexes();
            for (int i = StartIndex; i <= EndIndex; ++i)
            {
                if (object.Equals (list [i], item))
                {
                    // Only the first match is removed, and the underlying list closes the gap, so
                    // EndIndex drops by one to keep the slice's start fixed.
                    list.RemoveAt (i);
                    --EndIndex;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the number of elements contained in the slice.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                // No clipping happens here, so after the underlying list shrinks this can report
                // more elements than exist until a clipping operation runs.
                return EndIndex - StartIndex + 1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly
        {
            get
            {
                return list.IsReadOnly;
            }
        }
        #endregion

        #region IList Members
        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The index of the object</returns>
        public int IndexOf (T item)
        {
            ClipIndexes();
            // j counts from 0, so the result is an index within the slice and not within the
            // underlying list.
            for (int i = StartIndex, j = 0; i <= EndIndex; ++i, ++j)
            {
                if (object.Equals (list [i], item))
                    return j;
            }
            return -1;
        }
        
        /// <summary>
        /// Inserts the specified item.
        /// The item is inserted into the underlying list, which grows accordingly.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="index">The index.</param>
        public void Insert (int index, T item)
        {
            ClipIndexes();
            // Slice indexes are offset by StartIndex; e.g. StartIndex 3 and index 1 insert at
            // underlying position 4.
            list.Insert (StartIndex + index, item);
            ++EndIndex;
        }

        /// <summary>
        /// Removes the slice element at at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt (int index)
        {
            ClipIndexes();
            list.RemoveAt (StartIndex + index);
            --EndIndex;
        }

        /// <summary>
        /// Gets or sets the object at the specified index.
        /// </summary>
        /// <value>The object at the specified index.</value>
        public T this [int index]
        {
            get { return list[StartIndex + index]; }
            set { list[StartIndex + index] = value; }
        }
        #endregion 

        #region ICollection Members
        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(Array array, int arrayIndex)
        {
            ClipIndexes();
            for (int i = StartIndex, j = arrayIndex; i <= EndIndex; ++i, ++j)
                array.SetValue (list [i], j);
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the collection.
        /// </summary>
        /// <value>The sync root.</value>
        public object SyncRoot
        {
            // The slice itself is the lock object, not the underlying list, so locking it does not
            // serialise other users of that list.
            get { return this; }
        }

        /// <summary>
        /// Gets a value indicating whether access to the collection is synchronized (thread safe).
        /// </summary>
        /// <returns>true if access to the collection is synchronized (thread safe); otherwise, false.</returns>
        public bool IsSynchronized
        {
            get { return false; }
        }
        #endregion ICollection Members
     }
}
