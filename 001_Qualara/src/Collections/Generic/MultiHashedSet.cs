using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Qualara.OGNL;

namespace Qualara.Collections.Generic
{
    /// <summary>
    /// A hashed based set of objects that allows fast lookup by user-defined properties 
    /// </summary>
    /// <typeparam name="T">The type of the set's elements</typeparam>
    public class MultiHashedSet<T> : ICollection<T>
    {
        /// <summary>
        /// The array of dictionaries. The element at index i maps from the value of the i-th lookup property to a list of all objects having that value.
        /// </summary>
        List<Dictionary<object, IList<T>>> dictList;
        /// <summary>
        /// The array of OGNL property paths that refer to the lookup properties
        /// </summary>
        IList<OgnlExpression> extractors;
        /// <summary>
        /// The main list of elements
        /// </summary>
        IList<T> elementList;

        /// <summary>
        /// Gets or sets the key paths.
        /// </summary>
        public IList<string> KeyPaths
        {
            // Throws when no key paths have been set, because extractors is null then.
            get { return extractors.Select (ognl => ognl.PropertyPath).ToList(); }
            set 
            {
                // The current elements are copied into a plain list first, so they survive the
                // indexes being replaced.
                if (extractors != null)
                    BuildElementList(); 
                if (value == null)
                {
                    extractors = null;
                    dictList = null;
                }
                else
                {
                    extractors = value.Select (e => new OgnlExpression ((typeof (T)), e, true)).ToList();
                    dictList = new List<Dictionary<object, IList<T>>>();
                    for (int i = 0; i < extractors.Count; ++i)
                        dictList.Add (new Dictionary<object, IList<T>>());
                    // Elements kept from before are re-added under the new paths; Count is reset
                    // so AddRange can count them again.
                    if (elementList != null)
                    {
                        Count = 0;
                        AddRange (elementList);
                        // With indexes in place the plain list is no longer used, so it is
                        // dropped.
                        elementList = null;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the element list used for simple enumeration.
        /// </summary>
        void BuildElementList()
        {
            if (dictList == null)
                return;
            // Copies by enumerating this set, which walks the first index.
            elementList = new List<T> (this);
            if (elementList == null)
                elementList = new List<T>();
        }

        /// <summary>
        /// Gets the number of elements.
        /// </summary>
        /// <value>The number of elements.</value>
        public int Count { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Copy constructor for shallow copy
        /// </summary>
        /// <param name="prototype">The prototype.</param>
        public MultiHashedSet (MultiHashedSet<T> prototype)
        {
            // Shallow copy: both sets share the same indexes and lists but keep separate Count
            // values, which can then drift apart.
            dictList = prototype.dictList;
            elementList = prototype.elementList;
            extractors = prototype.extractors;
            Count = prototype.Count;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiHashedSet{T}"/> class.
        /// </summary>
        public MultiHashedSet()
        {
            // Until key paths are set the elements are kept in a plain list.
            elementList = new List<T>();
            Count = 0;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiHashedSet{T}"/> class.
        /// </summary>
        public MultiHashedSet (IEnumerable<T> elements) : this()
        {
            AddRange (elements);
        }

        /// <summary>
        /// Adds a range of elements.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <returns>The number of elements which were successfully added.</returns>
        public int AddRange (IEnumerable<T> elements)
        {
            // Count with Add as predicate calls Add for every element and counts those that were
            // new.
            return elements.Count (Add);
        }

        #region ICollection Members
        /// <summary>
        /// Adds the specified element.
        /// If the element already exists in this collection, nothing is done.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns><c>true</c> The element was added</returns>
        public bool Add (T element)
        {
            // Without key paths the plain list accepts duplicates, unlike the indexed mode.
            if (dictList == null)
            {
                if (elementList == null)
                    return false;
                elementList.Add (element);
                ++Count;
                return true;
            }
            
            IList<T> objs;
            // Uniqueness is checked only within the first index's bucket, so the first key path
            // decides where duplicates are detected.
            if (dictList[0].TryGetValue (extractors [0].Getter (element), out objs))
            {
                if (objs.Contains (element))
                    return false;
            }
            else
            {
                objs = new List<T>();
                dictList[0].Add (extractors[0].Getter (element), objs);
            }
            objs.Add (element);
            
            // Index 0 was handled above; the remaining indexes only record the element.
            for (int i = 1; i < extractors.Count; ++i)
            {
                IList<T> objs2;
                if (!dictList[i].TryGetValue (extractors[i].Getter (element), out objs2))
                {
                    objs2 = new List<T>();
                    dictList[i].Add (extractors[i].Getter (element), objs2);
                }
                objs2.Add (element);
            }
            ++Count;
            return true;
        }

        void ICollection<T>.Add (T item)
        {
            Add (item);
        }

        /// <summary>
        /// Clears this collection.
        /// </summary>
        public void Clear()
        {
            Count = 0;
            // With indexes, only the index buckets are emptied and the index dictionaries
            // themselves are kept.
            if (dictList != null)
            {
                foreach (Dictionary<object, IList<T>> dict in dictList)
                    dict.Clear();
            }
            else
                elementList.Clear();
        }

        /// <summary>
        /// Determines whether this collection contains the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns><c>true</c> if this collection contains the specified element; otherwise, <c>false</c>.</returns>
        public bool Contains (T element)
        {
            if (dictList == null)
            {
                if (elementList == null)
                    return false;
                return elementList.Contains (element);
            }

            IList<T> objs;
            // Looks up only the bucket for the element's first key, then compares within that
            // bucket.
            return dictList[0].TryGetValue (extractors[0].Getter (element), out objs) && objs.Contains (element);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo (T[] array, int arrayIndex)
        {
            foreach (T obj in this)
                array [arrayIndex++] = obj;
        }

        /// <summary>
        /// Determines whether the internal mapping for the specified key and key index contains the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="keyIndex">Index of the auxiliary key within the key path list.</param>
        /// <returns>The number of situations where the key was found</returns>
        public int ContainsKey (object key, int keyIndex)
        {
            if (dictList == null)
                return 0;
            IList<T> objs;
            if (dictList[keyIndex].TryGetValue (key, out objs))
                return objs.Count;
            return 0;
        }

        /// <summary>
        /// Tries to get the value by key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="keyIndex">Index of the key.</param>
        /// <param name="elements">The list of elements.</param>
        /// <returns><c>true</c> If the key was found and the elements were retrieved, otherwise <c>false</c>.</returns>
        public bool TryGetByKey (object key, int keyIndex, out IList<T> elements)
        {
            if (dictList == null)
            {
                elements = null;
                return false;
            }
            return dictList[keyIndex].TryGetValue (key, out elements);
        }

        /// <summary>
        /// Removes the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns><c>true</c> The element was removed.</returns>
        public bool Remove (T element)
        {
            if (dictList == null)
            {
                if (elementList == null || !elementList.Remove (element))
                    return false;
                --Count;
                return true;
            }
            IList<T> objs;
            object key = extractors[0].Getter (element);
            // The first index is authoritative; if the element is absent there, the other indexes
            // are not touched.
            if (dictList[0].TryGetValue (key, out objs) && objs.Remove (element))
            {
                --Count;
                if (objs.Count == 0)
                    dictList[0].Remove (key);
                
                for (int i = 1; i < extractors.Count; ++i)
                {
                    var hashKey = extractors[i].Getter (element);
                    // The element must be present in every other index, because Add puts it in all
                    // of them; otherwise the lookup throws.
                    IList<T> objs2 = dictList[i][hashKey];
                    objs2.Remove (element);
                    if (objs2.Count == 0)
                        dictList[i].Remove (hashKey);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes all elements which match the given key and key index.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="keyIndex">Index of the key.</param>
        /// <returns>The number of objects which were matched and removed</returns>
        public int RemoveByKey (object key, int keyIndex)
        {
            IList<T> matchingObjs;
            if (dictList[keyIndex].TryGetValue (key, out matchingObjs))
            {
                foreach (T obj in matchingObjs)
                {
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
                        IList<T> objs = dictList[i][extractors [i].Getter (obj)];
                        objs.Remove (obj);
                        if (objs.Count == 0)
                            dictList[i].Remove (extractors[i].Getter (obj));
                    }
                }
                dictList[keyIndex].Remove (key);
                // Count drops by the bucket size, since every element in it was removed.
                Count -= matchingObjs.Count;
                return matchingObjs.Count;
            }
            else
                return 0;
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration walks the buckets of the first index, which hold every element exactly
            // once.
            if (dictList != null)
                return new MultiHashedSetEnumerator<T> (dictList[0]);
            else 
                return elementList.GetEnumerator();
        }
        #endregion ICollection Members

        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion IEnumerable Members
    }
}
