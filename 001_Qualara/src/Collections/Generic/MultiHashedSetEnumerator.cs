using System.Collections;
using System.Collections.Generic;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// An enumerator for the <see cref="MultiHashedSet{T}"/> that dereferences the dictionary and enumerates a items in the internal lists of items per hash value.
    /// </summary>
    /// <typeparam name="T">The type of the set's elements</typeparam>
    public class MultiHashedSetEnumerator<T> : IEnumerator<T>
    {
        /// <summary>
        /// Holds the dictionary's enumerator as non-generic IDictionaryEnumerator, so Current must
        /// be cast back to the key-value pair.
        /// </summary>
        readonly IDictionaryEnumerator dictEnum;
        /// <summary>
        /// Set once in the constructor and never updated, so it stays false only for a dictionary
        /// that was empty at creation.
        /// </summary>
        readonly bool movedNext;

        /// <summary>
        /// Gets or sets the current internal dictionary.
        /// </summary>
        /// <value>The dict.</value>
        Dictionary<object, IList <T>> Dict { get; set; }

        /// <summary>
        /// The current iteration position within the list of the current dictionary entry
        /// </summary>
        int position = -1;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiHashedSetEnumerator{T}"/> class.
        /// </summary>
        /// <param name="dict">The dictionary over which to enumerate.</param>
        public MultiHashedSetEnumerator (Dictionary<object, IList <T>> dict)
        {
            Dict = dict;
            dictEnum = dict.GetEnumerator();
            // The enumerator is advanced to the first bucket right away, so MoveNext only needs to
            // step within and between buckets.
            movedNext = dictEnum.MoveNext();
        }

        #region IEnumerator Members
        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        /// <returns>
        /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
        /// </returns>
        /// <exception cref="T:System.InvalidOperationException">
        /// The collection was modified after the enumerator was created.
        /// </exception>
        public bool MoveNext()
        {
            if (!movedNext)
                return false;
            ++position;
            // When the current bucket is exhausted, move to the next bucket and restart at its
            // first element; this relies on no bucket being empty.
            if (position == ((KeyValuePair<object, IList<T>>)dictEnum.Current).Value.Count)
            {
                if (!dictEnum.MoveNext())
                    return false;
                position = 0;
            }
            return true;
        }

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException">
        /// The collection was modified after the enumerator was created.
        /// </exception>
        public void Reset()
        {
            // Reset does not step to the first bucket the way the constructor does.
            dictEnum.Reset();
            position = -1;
        }

        T IEnumerator<T>.Current
        {
            get { return (T) Current; }
        }

        /// <summary>
        /// Gets the current element in the collection.
        /// </summary>
        /// <returns>
        /// The current element in the collection.
        /// </returns>
        /// <exception cref="T:System.InvalidOperationException">
        /// The enumerator is positioned before the first element of the collection or after the last element.
        /// </exception>
        public object Current
        {
            get 
            {
                try
                {
                    KeyValuePair<object, IList<T>> kvp = (KeyValuePair<object, IList<T>>) dictEnum.Current;
                    // An index past the bucket end throws ArgumentOutOfRangeException from a List,
                    // which is not the type caught below.
                    return kvp.Value [position];
                }
                catch (System.IndexOutOfRangeException)
                {
                    throw new System.InvalidOperationException();
                }
            }
        }
        #endregion
        
        #region IDisposable Members
        /// <summary>
        /// Implements the dispose method of <see cref="System.IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion	
    }
}
