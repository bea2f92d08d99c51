/*
 * Extension helpers over sequences and collections: pivoting dictionary rows into one dictionary
 * per row key, splitting sequences into fixed-size chunks, comparing collections by content,
 * hashing sequences, and inserting, removing or de-duplicating items. The general Pivot does the
 * grouping and uses Collect to fold each row's value into its pivot column, while the key-based
 * Pivot supplies its accessors. The IEnumerable form of SplitSequence walks one shared source
 * enumerator through the private SubSequenceEnumerable and skips whatever a chunk's consumer left
 * unread. The ICollection form of RemoveWhere hands off to the more specific overloads where it
 * can, and the IComparable overloads of Insert pass CompareTo to the Comparison overloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Qualara.Common;
using JetBrains.Annotations;

namespace Qualara.Collections.Generic {
    /// <seealso href="http://tinyurl.com/e2pbqs"/>
    public static class QualaraLinqExtensions {
        /// <summary>
        /// Returned by every hash helper below when the sequence or array is null, so a null input
        /// hashes the same as a sequence whose hash works out to -1.
        /// </summary>
        public const int NULL_HASH_CODE = -1;

        /// <summary>
        /// Groups rows by rowKeyAccessor and produces one dictionary per group, which holds
        /// rowKeyName mapped to the group key plus one entry per pivot value. Each row's value is
        /// folded into its pivot column with aggregator(old, new), where old is null the first time
        /// that column is seen.
        /// </summary>
        public static IEnumerable<Dictionary<string,object>> Pivot<TV>(this IQueryable<IDictionary<string, TV>> source, 
            string rowKeyName, 
            Func<IDictionary<string, TV>, String> rowKeyAccessor,
            Func<IDictionary<string, TV>, String> pivotAccessor, 
            Func<IDictionary<string, TV>, TV> valueAccessor, 
            Func<object, object, object> aggregator) where TV : class {
	        // Example with row key Region, pivot Month and value Sales: the rows {N,Jan,5} and
	        // {N,Feb,7} become {Region:N, Jan:5, Feb:7}. A pivot value equal to rowKeyName is
	        // written over the row key entry through Collect.
	        return
		        source
                    .GroupBy(r => rowKeyAccessor.Invoke(r)) 
                    .Select(g =>
                        g.Aggregate(
                            new Dictionary<string, object> { { rowKeyName, g.Key } },
                            (d, gr) => Collect(d, pivotAccessor.Invoke(gr), valueAccessor.Invoke(gr), aggregator),
			    /* ^^^ NOTE: cannot extract lambda expression to method ^^^ - causes expression to loose closure.
				    See: http://code.logos.com/blog/2009/08/datacontext_rows.html */
                            d => d)
                    );
        }

        /// <remarks>
        /// Extension method.  May be more convienent to use this one when rowKey, pivotKey have a one-to-one mapping with their respective accessors
        /// </remarks>
        public static IEnumerable<Dictionary<string, object>> Pivot<TV>(this IQueryable<IDictionary<string, TV>> source,
            String rowKey,
            String pivotKey,
            String valueKey) where TV : class {
            // The row and pivot keys are read with SafeToString, so rows that lack the key or hold
            // null group under the empty string. The value is read by indexer, and the aggregator
            // keeps the newer value, so with two rows for (N, Jan) the later one wins.
            return Pivot(source,
                         rowKey,
                         (row => SafeToString(row, rowKey)),
                         (row => SafeToString(row, pivotKey)),
                         (row => row[valueKey]),
                         ((oldValue, newValue) => newValue));
        }

        //==============================================================================
        // Helper Methods for above:

        private static string SafeToString<TV>(IDictionary<string,TV> row, string key) where TV : class {
            // TryGetValue sets value whether or not the key is found, so this initial null only
            // satisfies definite assignment.
            TV value = null;
            if (row.TryGetValue(key, out value) && value != null)
                return value.ToString();
            return String.Empty;
        }

        /// <summary>Calls ToString on value if not null.</summary>
        public static string SafeToString<TV>(TV value) where TV : class {
            if (value != null)
                return value.ToString();
            return String.Empty;
        }

        /// <summary>
        /// Reads the current value, which is default(TV) when the key is absent, replaces it with
        /// aggregator(old, value) and returns the same dictionary, so it can serve as the step
        /// function of Aggregate.
        /// </summary>
        public static Dictionary<string,TV> Collect<TV>(Dictionary<string,TV> d, string key, TV value, Func<TV, TV, TV> aggregator) {
            TV oldValue;
            d.TryGetValue(key, out oldValue);
            d[key] = aggregator.Invoke(oldValue, value);
            return d;
        }

        #region Split Sequence
        /// <summary>
        /// Yields consecutive chunks of at most chunkSize items while reading the source only once.
        /// With buffer set, each chunk is copied to a List. Without it, the same
        /// SubSequenceEnumerable instance is yielded each time and reads straight from the shared
        /// enumerator, so it has to be consumed before the outer loop moves on.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> SplitSequence<T>(this IEnumerable<T> sequence, int chunkSize, bool buffer = true) {
            if (chunkSize < 1) throw new ArgumentException("Chunksize must be >= 1", "chunkSize");

            // The source enumerator is disposed when the outer enumeration finishes or is
            // abandoned, and not per chunk.
            using (var sourceIter = sequence.GetEnumerator()) {
            var subseq = new SubSequenceEnumerable<T>(sourceIter, chunkSize);

            // Any reads ahead one element to decide whether another chunk exists. SkipToNext then
            // advances past whatever the caller left unread, so the next chunk starts at the right
            // element. Example: [1,2,3,4,5] with size 2 gives [1,2], [3,4], [5].
            while (subseq.Any) {
                IEnumerable<T> item = buffer ? subseq.ToList() : subseq;
                yield return item;
                subseq.SkipToNext();
            }
            }
        }

        /// <summary>
        /// For a List&lt;T&gt;, each chunk is a copy made by GetRange, so later changes to the list
        /// do not show up in chunks already yielded.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> SplitSequence<T>(this List<T> sequence, int chunkSize) {
            if (chunkSize < 1) throw new ArgumentException("Chunksize must be >= 1", "chunkSize");

            int start = 0;
            while (start < sequence.Count) {
                // Example with Count 5 and size 2: the ranges are (0,2), (2,2) and (4,1), with
                // Math.Min trimming the last one.
                yield return sequence.GetRange(start, Math.Min(chunkSize, sequence.Count - start));
                start += chunkSize;
            }
        }

        /// <summary>
        /// Each chunk is a lazy view over the list, and its end is clamped against list.Count only
        /// when the chunk is enumerated.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> SplitSequence<T>(this IList<T> list, int chunkSize) {
            if (chunkSize < 1) throw new ArgumentException("Chunksize must be >= 1", "chunkSize");

            for (int start = 0; start < list.Count; start = start + chunkSize) {
                int next = start + chunkSize;
                yield return GetListSubSeq(list, start, next);
            }
        }

        private static IEnumerable<T> GetListSubSeq<T>(IList<T> list, int start, int next) {
            // Clamping lets the last chunk run short. With Count 5, start 4 and next 6, only index
            // 4 is yielded.
            int end = Math.Min(list.Count, next);
            for (var i = start; i < end; i++) {
                yield return list[i];
            }
        }

        /// <summary>
        /// Acts as both the enumerable and its own enumerator over one chunk of a shared source
        /// enumerator, so GetEnumerator returns this and Reset is not supported.
        /// </summary>
        private class SubSequenceEnumerable<T> : IEnumerable<T>, IEnumerator<T> {
            private readonly IEnumerator<T> iter;
            private readonly int chunkSize;
            /// <summary>
            /// Number of MoveNext calls made in the current chunk. SkipToNext sets it back to zero.
            /// </summary>
            private int count;
            /// <summary>
            /// Element fetched ahead by Any, held so the first element of a chunk is not lost.
            /// </summary>
            private T current;
            private bool done;
            /// <summary>
            /// False while Any has already advanced the source and the next MoveNext must not
            /// advance it again.
            /// </summary>
            private bool advance;

            public SubSequenceEnumerable(IEnumerator<T> originalIter, int chunkSize) {
                iter = originalIter;
                this.chunkSize = chunkSize;
                this.count = 0;
                this.done = false;
                this.advance = true;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }

            public IEnumerator<T> GetEnumerator() {
                return this;
            }

            public void Dispose() {
                
            }

            /// <summary>
            /// Stops once chunkSize elements have been returned. The first call after Any uses the
            /// element already fetched instead of advancing the source.
            /// </summary>
            public bool MoveNext() {
                if (done) return false;
                if (++count > chunkSize) return false;

                if (advance) {
                    if (!iter.MoveNext()) {
                        done = false;
                        return false;
                    }
                }
                else
                    advance = true;
                return true;
            }

            public void Reset() {
                throw new NotSupportedException();
            }

            object System.Collections.IEnumerator.Current {
                get { return Current; }
            }

            /// <summary>
            /// Returns the cached element when the read-ahead by Any has not yet been consumed, and
            /// otherwise reads the source's current element.
            /// </summary>
            public T Current {
                get { 
                    if (!advance) {
                        advance = true;
                        return current;
                    }
                    return iter.Current;
                }
            }
           
            /// <summary>
            /// Advances the source only when no read-ahead is pending, so calling it twice in a row
            /// does not skip an element. It sets done once the source is exhausted.
            /// </summary>
            public bool Any {
                get { 
                    if (done) return false;
                    if (advance) {
                        advance = false;
                        if (!iter.MoveNext()) { 
                            done = true;
                            return false;
                        }
                        current = iter.Current;
                    }
                    return true;
                }
            }

            /// <summary>
            /// Moves the source past the rest of the current chunk, using up a pending read-ahead
            /// first, and then starts a fresh count. Example with size 2 and an untouched chunk:
            /// count 0 consumes the read-ahead, count 1 advances once, and the next Any then
            /// fetches the third element.
            /// </summary>
            public bool SkipToNext() {
                if (done) return false;

                for (; count < chunkSize; ++count) {
                    if (advance) {
                        if (!iter.MoveNext())
                            return false;
                    }
                    else
                        advance = true;
                }
                count = 0;
                return true;
            }
        } //===============================================================================
        #endregion

        #region Concat
        //NOTE: see: http://www.infoq.com/presentations/LINQ-Expressions
        public static IEnumerable<T> ConcatSequences<T>(IEnumerable<IEnumerable<T>> seqs) {
            // Flattens the inner sequences lazily in order, so no inner sequence is enumerated
            // before the result is.
            return seqs.SelectMany(seq => seq);
        }
        #endregion
        //===============================================================================

        #region CollectionPointers
        public static void AddRange<T>(this ICollection<T> to, IEnumerable<T> from) {
            QualaraUtil.AddRange(to, from);
        }

        /// <summary>
        /// A null source is treated as nothing to add, while the target itself still has to be
        /// non-null.
        /// </summary>
        public static void AddRangeSafe<T>(this ICollection<T> to, [CanBeNull] IEnumerable<T> from) {
            if (from != null)
                QualaraUtil.AddRange(to, from);
        }

        public static void AddRange<T>(this ICollection<T> to, IEnumerable from) {
            QualaraUtil.AddRange(to, from);
        }

        public static void RemoveRange<T>(this ICollection<T> from, IEnumerable<T> items) {
            QualaraUtil.RemoveRange(from, items);
        }

        public static void RemoveRange<T>(this ICollection<T> from, IEnumerable items) {
            QualaraUtil.RemoveRange(from, items);
        }

        public static IEnumerable<T> FastReverse<T>(this IEnumerable<T> e) {
            return QualaraUtil.FastReverse(e);
        }
        #endregion
        //===============================================================================

        #region Find
        public static int IndexOf<T>(this IList<T> list, Func<T,bool> equalityPredicate) {
            // Returns the index of the first element that matches the predicate, or -1 when there
            // is none or the list is null.
            if (list == null) return -1;

            for (int i = 0; i < list.Count; i++) {
                if (equalityPredicate.Invoke(list[i]))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Counts positions while enumerating, so it works on any sequence. There is no null check,
        /// so foreach fails on a null items.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> equalityPredicate) {
            int i = 0;
            foreach(T item in items) {
                if (equalityPredicate.Invoke(item))
                    return i;
                i++;
            }
            return -1;
        }
        #endregion


        #region Min / Max

#pragma warning disable 618
        /// <summary>
        /// These attributes make the debugger step over this method instead of into it.
        /// </summary>
        [DebuggerStepThrough]
        [DebuggerHidden]
        [DebuggerNonUserCode]
        public static T MaxOrDefault<T>(this IEnumerable<T> enumerable, T defaultValue) {
            // The default is used only when the sequence is empty and is not compared against real
            // elements: [] with 10 gives 10, and [3,7] with 10 gives 7.
            return enumerable.DefaultIfEmpty(defaultValue).Max();
        }

        [DebuggerNonUserCode]
        public static T MinOrDefault<T>(this IEnumerable<T> enumerable, T defaultValue) {
            return enumerable.DefaultIfEmpty(defaultValue).Min();
        }

        public static T MaxOrDefault<TElement, T>(this IEnumerable<TElement> enumerable, Func<TElement, T> selector, T defaultValue) {
            try {
                // An empty collection returns at once. For other sequences, the
                // InvalidOperationException that Max raises for an empty value-type sequence is
                // caught below, as is any such exception from the selector.
                if (enumerable is ICollection<TElement> && ((ICollection<TElement>)enumerable).Count == 0)
                    return defaultValue;
                return enumerable.Select(selector).Max();
            }
            catch (InvalidOperationException operationEx) {
                return defaultValue;
            }
        }

        public static T MinOrDefault<TElement, T>(this IEnumerable<TElement> enumerable, Func<TElement, T> selector, T defaultValue) {
            try {
                if (enumerable is ICollection<TElement> && ((ICollection<TElement>)enumerable).Count == 0)
                    return defaultValue;
                return enumerable.Select(selector).Min();
            }
            catch (InvalidOperationException operationEx) {
                return defaultValue;
            }
        }
#pragma warning restore 618
        #endregion

        //===============================================================================
        #region SequenceEqual

        public static bool ContainsSameElementsFast<T>(this ICollection<T> collA, ICollection<T> collB) {
            // Compares counts, then checks membership using a set-typed side for lookups where
            // possible. Only counts and membership are checked, so duplicates are not matched one
            // to one: the set {1,2} against the list [1,1] gives true.
            if (collA == null) throw new ArgumentNullException("collA");
            if (collB == null) throw new ArgumentNullException("collB");

            if (collA.Count != collB.Count)
                return false;

            // LinkedSet is tried before HashSet and collA before collB, so the first match decides
            // which Contains is used.
            var lsetT = collA as LinkedSet<T>;
            if (lsetT != null)
                return collB.All(lsetT.Contains);
            var lsetTB = collB as LinkedSet<T>;
            if (lsetTB != null)
                return collA.All(lsetTB.Contains);

            var hSetT = collA as HashSet<T>;
            if (hSetT != null)
                return collB.All(hSetT.Contains);
            var hSetB = collB as HashSet<T>;
            if (hSetB != null)
                return collA.All(hSetB.Contains);

            // Neither side is a set, so collA goes through QualaraUtil.CastLinkedSet and each
            // element of collB is checked with its Contains.
            lsetT = QualaraUtil.CastLinkedSet(collA);
            return collB.All(lsetT.Contains);
        }

        public static bool ContainsSameElementsFast<T>(this ICollection<T> collA, IEnumerable iterB) {
            if (collA == null) throw new ArgumentNullException("collA");
            if (iterB == null) throw new ArgumentNullException("iterB");

            // A generic collection of T goes to the overload above. A collection of objects is
            // compared by count first and then element by element, where any element that is not
            // null and not a T gives false.
            var collT = iterB as ICollection<T>;
            if (collT != null) return ContainsSameElementsFast(collA, collT);

            var _collT = iterB as ICollection<object>;
            if (_collT != null) {  //<-- perform a soft cast 
                if (_collT.Count != collA.Count) 
                    return false;
                foreach (object item in iterB) {
                    if (!(item == null || item is T) || !collA.Contains((T)item))
                        return false;
                }
                return true;
            }

            // For a plain sequence the count is taken during the walk, so a mismatching element
            // ends it early, and the totals are compared only at the end.
            var count = 0;
            foreach (object item in iterB) {
                count ++;
                if (!(item == null || item is T) || !collA.Contains((T)item))
                    return false;
            }
            return count == collA.Count;
        }

        public static bool ContainsSameElements<T>(this ICollection<T> collA, ICollection<T> collB) {
            // Unlike the Fast variant, a null on either side gives false, so two nulls are not
            // equal here.
            if (collA == null || collB == null)
                return false;

            if (collA.Count != collB.Count)
                return false;
            // Each element of collA is looked up with collB.Contains, so the lookup cost depends
            // on collB's type.
            return collA.All(collB.Contains);
        }

        public static bool ContainsSameElements<T>(this ICollection<T> collA, ICollection<T> collB, IEqualityComparer<T> comparer) {
            if (collA == null || collB == null)
                return false;

            if (collA.Count != collB.Count)
                return false;
            // Each element of collA scans collB with the comparer, which costs one comparison for
            // every pair of elements in the worst case.
            return collA.All(item1 => collB.Any(item2 => comparer.Equals(item1, item2)));
        }

        /// <summary>
        /// Checks sequence equality element by element, treating two null sequences as equal.  
        /// </summary>
        /// <param name="equalityComparer">Optional.  If not specified the objects equality operator will be used; otherwise the supplied function will be used.</param>
        /// <returns>True if both <paramref name="a"/> and <paramref name="b"/> contain the same elements; False, otherwise</returns>
        public static bool SafeSequenceEqual<T>(this IEnumerable<T> a, 
                                                IEnumerable<T> b, 
                                                Func<T, T, bool> equalityComparer = null) {

            // Two nulls are equal, and exactly one null is not.
            if (a == null)
                return b == null;
            if (b == null)
                return false; 
            
            // Counts are compared only when both sides are generic collections or both are
            // non-generic ICollection; otherwise the walk below finds any length difference.
            var collA = a as ICollection<T>;
            var collB = b as ICollection<T>;
            if (collA != null && collB != null) {
                if (collA.Count != collB.Count)
                    return false;
            }
            else {
                var _collA = a as ICollection;
                var _collB = b as ICollection;
                if (_collA != null && _collB != null) {
                    if (_collA.Count != _collB.Count)
                        return false;
                }
            }

            // Each element of a must pair with the element at the same position in b. The default
            // test is the static Equals, which accepts null elements.
            using (IEnumerator<T> iterA = a.GetEnumerator()) { 
            using (IEnumerator<T> iterB = b.GetEnumerator()) {
                if (equalityComparer == null) {
                    while (iterA.MoveNext()) {
                        if (!iterB.MoveNext())
                            return false;
                        if (!Equals(iterA.Current, iterB.Current))
                            return false;
                    }
                }
                else {
                    while (iterA.MoveNext()) { 
                        if (!iterB.MoveNext()) 
                            return false;
                        if (!equalityComparer.Invoke(iterA.Current, iterB.Current))
                            return false;
                    }
                }
                // After a runs out, b must be exhausted too: [1,2] against [1,2,3] passes the
                // loop, but this gives false.
                return !iterB.MoveNext();
            }}
        }
        #endregion
        //===============================================================================
        #region GetHashCode
        //http://www.senture.com/techblog/2007/06/link-sequence-equality-and-sequence-hash-code/
        public static int GetUnorderedHashCode<T>(this IEnumerable<T> items) {
            // Adds up the element hashes, so order does not matter: int lists [1,2] and [2,1] both
            // give 3. Null elements add 0, and the sum wraps on overflow in the default unchecked
            // context.
            if (items == null) return NULL_HASH_CODE;

            int hash = 0;
            foreach (T item in items)
                hash += Equals(default(T), item) ? 0 : item.GetHashCode();
            return hash;
        }

        public static int GetUnorderedHashCode<T>(this IEnumerable<T> items, Func<T,int> hashFunction) {
            if (items == null) return NULL_HASH_CODE;

            int hash = 0;
            foreach (T item in items)
                hash += hashFunction.Invoke(item);
            return hash;
        }

        public static int GetOrderedHashCode<T>(this IEnumerable<T> items) {
            if (items == null) return NULL_HASH_CODE;

            int hash = 0;
            // Multiplying by 31 before each add makes order count: [1,2] gives 1*31+2 = 33, while
            // [2,1] gives 2*31+1 = 63.
            foreach (T item in items)
                hash = hash * 31 + (Equals(item, default(T)) ? 0 : item.GetHashCode());
            return hash;
        }

        public static int GetOrderedHashCode<T>(this IEnumerable<T> items, Func<T,int> hashFunction) {
            if (items == null) return NULL_HASH_CODE;

            int hash = 0;
            foreach (T item in items)
                hash = hash * 31 + hashFunction.Invoke(item);
            return hash;
        }

        /// <summary>
        /// Hashes array[pos] to array[pos+length-1] with FNV-1a steps, where each byte is XORed in
        /// and the result is multiplied by the prime. A negative length is replaced by
        /// array.Length.
        /// </summary>
        public static int GetOrderedHashCode(this byte[] array, int pos = 0, int length = -1) {
            if (array == null) return NULL_HASH_CODE;

            const int FNV_BASIS_32 = unchecked((int)2166136261);
            const int FNV_PRIME_32 = 16777619;

            int hashN = FNV_BASIS_32;
            if (length < 0)
                length = array.Length;

            for (int i = pos; i < (pos + length); i++)
                hashN = (hashN ^ array[i]) * FNV_PRIME_32;

            // These shift, add and XOR steps mix the bits of the FNV result before it is returned,
            // and they also run when the range is empty.
            hashN += hashN << 13;
            hashN ^= hashN >> 7;
            hashN += hashN << 3;
            hashN ^= hashN >> 17;
            hashN += hashN << 5;
            return hashN;
        }
        #endregion

        //===============================================================================
        #region ForEach

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action) {
            // A List<T> goes to List.ForEach, while other sequences use foreach. A null items does
            // nothing.
            var list = items as List<T>;
            if (list != null)
                list.ForEach(action);
            else if (items != null) {
                foreach (T item in items)
                    action(item);
            }
        }

        /// <summary>
        /// This is not an extension method. Non-List sequences are filtered with OfType, so null
        /// elements and elements that are not a T are skipped, while the List&lt;T&gt; path passes
        /// them through.
        /// </summary>
        public static void ForEach<T>(IEnumerable items, Action<T> action) {
            var list = items as List<T>;
            if (list != null)
                list.ForEach(action);
            else if (items != null) {
                foreach (T item in items.OfType<T>())
                    action(item);
            }
        }
        #endregion


        #region Remove

        /// <summary>
        /// Returns how many nodes were removed. An empty or null list gives 0.
        /// </summary>
        public static int RemoveWhere<T>(this LinkedList<T> list, Func<T, bool> predicate) {
            if (list == null || list.Count == 0)
                return 0;

            var cnt = 0;
            var lnode = list.First;
            while (lnode != null) {
                var item = lnode.Value;
                // Next is saved before the node is removed, so the walk continues from the right
                // node.
                var lnext = lnode.Next;
                if (predicate(item)) {
                    list.Remove(lnode);
                    cnt++;
                }
                lnode = lnext;
            }

            return cnt;
        }

        public static int RemoveWhere<T>(this IList<T> list, Func<T, bool> predicate) {
            if (list == null)
                return 0;

            // A List<T> uses RemoveAll. Other lists are walked from the end so that RemoveAt
            // shifts only indexes already visited: in [a,b,c], removing b at index 1 leaves a
            // still at index 0.
            var _list = list as List<T>;
            if (_list != null)
                return _list.RemoveAll(obj => predicate(obj));

            var cnt = 0;
            for (int i = list.Count - 1; i >= 0; i--) {
                if (predicate(list[i])) {
                    list.RemoveAt(i);
                    cnt ++;
                }
            }
            return cnt;
        }

        public static int RemoveWhere<T>(this ICollection<T> items, Func<T, bool> predicate) {
            if (items == null)
                return 0;

            // Tries the more specific removal overloads first: LinkedSet, then IList.
            var lset = items as LinkedSet<T>;
            if (lset != null)
                return RemoveWhere(lset, predicate);

            var list = items as IList<T>;
            if (list != null)
                return list.RemoveWhere(predicate);

            // Matches are copied to a list before anything is removed, so the collection is not
            // changed while Where is still enumerating it.
            var itemsToRemove = items.Where(predicate).ToList();
            if (itemsToRemove.Count == 0)
                return 0;
            items.RemoveRange(itemsToRemove);
            return itemsToRemove.Count;
        }
        #endregion   //===============================================================================

        #region Range
        /// <summary>
        /// Lazily yields the index of every element that matches, and yields nothing for a null
        /// list.
        /// </summary>
        public static IEnumerable<int> IndexesWhere<T>(this IList<T> list, Func<T, bool> predicate) {
            if (list == null) yield break;

            for (int i = 0; i < list.Count; i++) {
                if (predicate(list[i]))
                    yield return i;
            }
        }
       
        /// <summary>
        /// Clamps to the list instead of throwing. With Count 5, start 3 and count 10 it yields
        /// indexes 3 and 4; with start -2 and count 3 the end is 1, so only index 0 comes out, and
        /// a count of 0 or less yields nothing. On a List&lt;T&gt; variable the compiler picks the
        /// instance List.GetRange instead.
        /// </summary>
        public static IEnumerable<T> GetRange<T>(this IList<T> list, int start, int count) {
            if (count > 0) {
                int end = Math.Min(start + count, list.Count);
                for (int i = Math.Max(start, 0); i < end; i++) {
                    yield return list[i];
                }
            }
        }
        #endregion

        //===============================================================================
        #region InsertUsing CompareTo

        /// <summary>Inserts an item into a first>>last sorted list while preserving the sort order.</summary>
        /// <returns>index where the item was inserted</returns>
        public static int Insert<T>(this LinkedList<T> sortedList, T item, Comparison<T> comparison) {
            // The list is expected to be sorted ascending already. The scan starts at the tail and
            // inserts after the last node that is not greater than the item, so equal items go
            // after existing equal ones. Example: inserting 4 into [1,3,5] skips 5, stops at 3
            // with index 1, and returns 2. If no node qualifies the item goes first and 0 is
            // returned.
            if (sortedList == null) return -1;

            int index = sortedList.Count - 1;
            var lnode = sortedList.Last;
            while (lnode != null) {
                if (comparison(lnode.Value, item) <= 0) {
                    sortedList.AddAfter(lnode, item);
                    return index + 1;
                }
                lnode = lnode.Previous;
                index--;
            }
            sortedList.AddFirst(item);
            return 0;
        }

        public static int Insert<T>(this LinkedList<T> sortedList, T item) where T : IComparable<T> {
            return Insert(sortedList, item, (a,b) => a.CompareTo(b));
        }

        /// <summary>Inserts an item into a first>>last sorted list while preserving the sort order.</summary>
        /// <returns>index where the item was inserted</returns>
        public static int Insert<T>(this IList<T> sortedList, T item, Comparison<T> comparison) {
            // The same backward scan as the LinkedList form. Example: inserting 6 into [1,3,5]
            // matches at index 2, moves to 3, which equals Count, so Add is used and 3 is
            // returned. A null list gives -1.
            if (sortedList == null) return -1;

            for (int i = sortedList.Count - 1; i >= 0; i--) {
                if (comparison(sortedList[i], item) <= 0) {
                    if (++i >= sortedList.Count)
                        sortedList.Add(item);
                    else
                        sortedList.Insert(i, item);
                    return i;
                }
            }

            sortedList.Insert(0, item);
            return 0;
        }

        public static int Insert<T>(this IList<T> sortedList, T item) where T : IComparable<T> {
            return Insert(sortedList, item, (a,b) => a.CompareTo(b));
        }
        #endregion

        //===============================================================================
        #region Sort
        public static void SortRev<T>(this IList<T> list) where T: IComparable, IComparable<T> {
            // The comparison compares y to x, so a sort that orders ascending by the comparison
            // puts the largest elements first.
            CollectionsExtension.Sort(list, (x, y) => y.CompareTo(x));
        }
        #endregion   //===============================================================================

        #region Ordered Distinct

        /// <summary>
        /// Drops only adjacent duplicates, so the input should be grouped or sorted: [1,1,2,2,1]
        /// gives 1,2,1. Each element is compared with the last element yielded rather than the raw
        /// previous element, which matters when equalityTest is not transitive. An empty input
        /// yields nothing.
        /// </summary>
        public static IEnumerable<T> OrderedDistinct<T>(this IEnumerable<T> orderedItems, Func<T, T, bool> equalityTest) {
            using (var iter = orderedItems.GetEnumerator()) {
                if (!iter.MoveNext())
                    yield break;

                var prev = iter.Current;
                yield return prev;

                while (iter.MoveNext()) {
                    var cur = iter.Current;
                    if (!equalityTest(cur, prev)) {
                        prev = cur;
                        yield return cur;
                    }
                }
            }
        }

        /// <summary>Performs Equals(x,y) comparison using the default EqualityComparer{T} for T.</summary>
        /// <param name="orderedItems">The ordered items.</param>
        /// <seealso cref="EqualityComparer{T}"/>
        public static IEnumerable<T> OrderedDistinct<T>(this IEnumerable<T> orderedItems) {
            // The lambda calls the static Equals, so null elements compare without throwing and
            // value types are boxed.
            return OrderedDistinct(orderedItems, (x,y) => Equals(x, y));
        }
        #endregion
    }
}
