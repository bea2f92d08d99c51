using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Exceptions;

namespace Qualara.Common
{
    public static class IntervalUtils
    {
        /// <summary>
        /// Shifts an interval into a span.
        /// </summary>
        /// <param name="interval">The interval to shift.</param>
        /// <param name="span">The span to shift into.</param>
        /// <returns>A new interval based at 0.</returns>
        public static Interval TranslateInterval(Interval interval, Interval span)
        {
            // For an opposite-strand span, coordinates are mirrored around span.Start, so Left and
            // Right swap roles; e.g. span.Start 100, interval [90,95] gives [5,10].
            if (!span.IsDir) {
                    return new Interval(span.Start - interval.Right, span.Start - interval.Left);
                }
            else
                return new Interval(interval.Left-span.Start, interval.Right-span.Start);
        }

        /// <summary>
        /// Intersects all intervals (sets of coordinate ranges, one for each chromosome).
        /// </summary>
        /// <param name="intervals">The intervals to intersect.</param>
        public static IInterval<T> IntersectIntervals<T>(IEnumerable<IInterval<T>> intervals) where T : IEquatable<T>, IComparable, IComparable<T>
        {
            using (var ivEnum = intervals.GetEnumerator())
            {
                // An empty input yields null rather than an empty interval.
                if (!ivEnum.MoveNext()) return null;
                IInterval<T> result = ivEnum.Current;
                while (ivEnum.MoveNext())
                {
                    // Stops at the first empty intersection; later items are not enumerated.
                    result = result.Intersect(ivEnum.Current);
                    if (result == null) return null;
                }
                return result;
            }
        }

        /// <summary>
        /// Intersects a single sequence fragment with a collections of intervals to produce a trimmed subset of fragments.
        /// </summary>
        /// <param name="sequenceFragment">Sequence data.</param>
        /// <param name="intervals">Intervals to intersect with.</param>
        public static KeyValuePair<Interval, string> IntersectFragments(KeyValuePair<Interval, string> sequenceFragment, ICollection<Interval> intervals)
        {
            if (intervals == null) throw new ArgumentNullException("intervals");
            // Key length and payload length must match, because the substring offsets below index
            // the payload by coordinate.
            if (sequenceFragment.Key.Length != sequenceFragment.Value.Length) throw new ArgumentException(
                string.Format("intervalFragment has an interval of length {0}, ", sequenceFragment.Key.Length) +
                string.Format("but the length of its payload is {0}", sequenceFragment.Value.Length));
            // With no intervals to intersect with, the fragment comes back unchanged rather than
            // emptied.
            if (intervals.Count == 0) return sequenceFragment;
            var intersection = (Interval) sequenceFragment.Key.Clone();
            foreach (var otherInterval in intervals)
            {
                // ReSharper disable once PossibleNullReferenceException
                // ReSharper disable once PossibleInvalidOperationException
                intersection = intersection.Intersection(otherInterval);
                // An empty or invalid intersection returns default, a pair whose Key and Value are
                // both null, not an exception.
                if (intersection == null || !intersection.IsValid)
                {
                    return default(KeyValuePair<Interval, string>);
                }
            }

            // The offset is relative to the fragment's own Left; e.g. fragment [10,19] cut to
            // [13,15] takes Substring(3, 3).
            return new KeyValuePair<Interval, string>(
                intersection,
                sequenceFragment.Value.Substring(intersection.Left - sequenceFragment.Key.Left, intersection.Length));
        }
        
        /// <summary>
        /// Intersects a single sequence fragment with a single interval to produce a trimmed subset of fragments.
        /// </summary>
        /// <param name="intervalFragment">Sequence data.</param>
        /// <param name="interval">Interval to intersect with.</param>
        public static KeyValuePair<Interval, string> IntersectFragments(KeyValuePair<Interval, string> intervalFragment, Interval interval)
        {
            return IntersectFragments(intervalFragment, new[] {interval});
        }

        /// <summary>
        /// Given a set of intervals, sorts them by their left coordinate and merges overlapping intervals.
        /// </summary>
        /// <param name="intervals">The intervals to concatenate.</param>
        public static IEnumerable<Interval> ConcatenateIntervals(IEnumerable<Interval> intervals)
        {
            // Sorting by Left lets a single forward pass merge, because each next interval can
            // only overlap the current result.
            using (var ivEnum = intervals.OrderBy(i => i.Left).GetEnumerator())
            {
                // can't return empty enumerables, so we first check if there should be something at all
                if (!ivEnum.MoveNext()) yield break;
                Interval result = ivEnum.Current;

                // extend result if the next interval overlaps. Else return result and keep the next one (store it in result)
                // repeat process for the next intervals.
                while (ivEnum.MoveNext())
                {
                    Interval next = ivEnum.Current;
                    var mergeResult = false;
                    // overlap is between other.Left and extension.Right
                    if (next.Left.CompareTo(result.Right) <= 0) // overlap
                    {
                        mergeResult = true;
                    }
                    if (mergeResult)
                    {
                        result = result.Union(next);
                    }
                    else
                    {
                        yield return result;
                        result = next;
                    }
                }

                yield return result;
            }
        }

        public static IEnumerable<IInterval<T>> ConcatenateIntervals<T>(IEnumerable<IInterval<T>> intervals) where T : IEquatable<T>, IComparable, IComparable<T>{
                            
            // The sort key is the smaller of Start and End, so reversed intervals sort by their
            // low end.
            var lambdaSort = new Func<IInterval<T>, T>(i =>
            {
                if (i.Start.CompareTo(i.End) > 0) return i.End;
                return i.Start;
            });

            // The larger of Start and End, used as the current merged result's upper bound.
            var lambdaMax = new Func<IInterval<T>, T>(i =>
            {
                if (i.Start.CompareTo(i.End) > 0) return i.Start;
                return i.End;
            });

            using (var ivEnum = intervals.OrderBy(lambdaSort).GetEnumerator())
            {
                // can't return empty enumerables, so we first check if there should be something at all
                if (!ivEnum.MoveNext()) yield break;
                IInterval<T> result = ivEnum.Current;

                // extend result if the next interval overlaps. Else return result and keep the next one (store it in result)
                // repeat process for the next intervals.
                while (ivEnum.MoveNext())
                {
                    IInterval<T> next = ivEnum.Current;

                bool mergeResult = false;

                    // overlap is between other.Left and extension.Right

                    if (lambdaSort(next).CompareTo(lambdaMax(result)) <= 0) // overlap
                    {
                        mergeResult = true;
                    }

                    if (mergeResult)
                    {
                        result = result.Union(next);
                    }
                    else
                    {
                        yield return result;
                        result = next;
                    }
                }

                yield return result;
            }
        }
        
        /// <summary>
        /// Given a set of intervals, concatenates intervals and their corresponding payloads.
        /// The intervals need to be sorted by their starting coordinate.
        /// </summary>
        public static IEnumerable<KeyValuePair<TI, TV>> ConcatenateFragments<TI, TV>(ICollection<KeyValuePair<TI, TV>> fragments, Func<TV, TV, TV> mergePayloads, Func<int, int, TI> buildInterval, bool allowOverlaps = true) where TI : IInterval
        {
            // Sorting here means callers need not pre-sort, despite the summary. The enumerator is
            // never disposed.
            var iter = fragments.OrderBy(kvp1 => kvp1.Key.Left).GetEnumerator();
            if (!iter.MoveNext()) yield break;

            var result = iter.Current;
            // The merged key is tracked separately, so overlap tests compare against the whole run
            // built so far.
            var nm = result.Key;

            while (iter.MoveNext())
            {
                var next = iter.Current;
                var interval = next.Key;
                bool concatenateAndReiterate = false;

                // Neighbouring or overlapping
                if (interval.Left <= nm.Right)
                {
                    if (!allowOverlaps) throw new ArgumentException($"Interval {interval} overlaps with other intervals, but allowOverlaps is false");
                    concatenateAndReiterate = true;
                }
                else if (interval.Left == nm.Right + 1)
                {
                    concatenateAndReiterate = true;
                }

                if (concatenateAndReiterate)
                {
                    // requireOverlap is false because adjacent intervals do not overlap but must
                    // still join.
                    nm = Union(nm, interval, buildInterval, false);
                    result = new KeyValuePair<TI, TV>(nm, mergePayloads(result.Value, next.Value));
                }
                else
                {
                    yield return result;
                    result = next;
                    nm = result.Key;
                }
            }

            yield return result;
        }

        public static IEnumerable<KeyValuePair<Interval, TV>> ConcatenateFragments<TV>(ICollection<KeyValuePair<Interval, TV>> fragments, Func<TV, TV, TV> mergePayloads, bool allowOverlaps = true)
        {
            return ConcatenateFragments(fragments, mergePayloads, (start, end) => new Interval(start, end), allowOverlaps);
        }

        public static IEnumerable<KeyValuePair<Interval, string>> ConcatenateFragments(ICollection<KeyValuePair<Interval, string>> fragments)
        {
            return ConcatenateFragments<Interval, string>(
                fragments,
                (leftSeq, rightSeq) => leftSeq + rightSeq,
                (start, end) => new Interval(start, end),
                false);
        }

        /// <summary>
        /// Joins two fragments only when next starts right after previous ends; otherwise it
        /// returns previous and false.
        /// </summary>
        private static bool MergeFragments<TI, TV>(
        KeyValuePair<TI, TV> previous, KeyValuePair<TI, TV> next, Func<TV, TV, TV> mergePayloads, Func<int, int, TI> buildInterval, bool allowOverlap,
        out KeyValuePair<TI, TV> result) where TI :IInterval
        {
            int start = next.Key.Left;
                // if there are no gaps
            if (previous.Key.Right == start - 1)
                {
                    result = new KeyValuePair<TI, TV>(
                        Union(previous.Key, next.Key, buildInterval, false),
                        mergePayloads(previous.Value, next.Value));
                    return true;
                }
                // if there are gaps
                else
                {
                    result = previous;
                    return false;
                }
        }

        /// <summary>
        /// Union combines two intervals into a single span.
        /// The resulting May not contain any subsequence that is not in at least
        /// one of the given intervals. 
        /// </summary>
        internal static TI Union<TI>(TI iv1, TI iv2, Func<int, int, TI> buildInterval, bool requireOverlap = true) where TI : IInterval
        {
            if (iv1 == null)
                return iv2;
            if (iv2 == null)
                return iv1;
            // An interval with no orientation takes the other's; the result's direction decides
            // how Start and End combine.
            var ivOri = (iv1.Ori == ORI.NO ? iv2.Ori : iv1.Ori);
            if (ivOri == ORI.DIR)
            {
                if (iv1.Ori == ORI.OPP || iv2.Ori == ORI.OPP)
                    throw new ArgumentException("Intervals may not have conflicting ORIs");
                if (requireOverlap && !TouchesDir(iv1, iv2.Left, iv2.Right))
                    throw new ArgumentException("Intervals do not overlap");
                // Forward intervals: the result spans the smallest Start to the largest End.
                return buildInterval(Math.Min(iv1.Start, iv2.Start), Math.Max(iv1.End, iv2.End));
            }

            // opposites combine differently
            if (iv1.Ori == ORI.DIR || iv2.Ori == ORI.DIR)
                throw new ArgumentException("Intervals may not have conflicting ORIs");
            if (requireOverlap && !TouchesOpp(iv1, iv2.Left, iv2.Right))
                throw new ArgumentException("Intervals do not overlap");
            // Opposite intervals have Start above End, so the outer bounds are the largest Start
            // and the smallest End.
            return buildInterval(Math.Max(iv1.Start, iv2.Start), Math.Min(iv1.End, iv2.End));
        }

        /// <summary>
        /// Check whether the two intervals overlap at all
        /// </summary>
        public static bool Touches(this IInterval iv1, IInterval iv2)
        {
            // Anything that is not DIR, including NO, is tested with the opposite-strand rule.
            return iv1.Ori != ORI.DIR ? TouchesOpp(iv1, iv2.Left, iv2.Right) : TouchesDir(iv1, iv2.Left, iv2.Right);
        }
        
        internal static bool TouchesDir(this IInterval iv1, int left, int right)
        {
            if (right < left)
                throw new QualaraException("Touches: incoming right<left");
            // If the range starts inside or after iv1, it touches only when it begins no later
            // than iv1.End; inclusive at both ends.
            if (left >= iv1.Start)
                return left <= iv1.End;
            return (iv1.Start >= left) && (iv1.Start <= right);
        }
        
        internal static bool TouchesOpp(this IInterval iv1, int left, int right)
        {
            if (right < left)
                throw new QualaraException("Touches: incoming right<left");
            // Mirror of TouchesDir for opposite intervals, where End is the low coordinate and
            // Start the high one.
            if (left >= iv1.End)
                return left <= iv1.Start;
            return (iv1.End >= left) && (iv1.End <= right);
        }

        /// <summary>
        /// Returns the index of the first item whose interval contains the position, 0 if the
        /// position lies before the first item, the last index if nothing matches, and -1 for an
        /// empty list.
        /// </summary>
        public static int GetListSearchStartIndex<T, TIntervalD>(IList<T> list, Func<T, TIntervalD> intervalExtractor, double intervalStartPosition) where TIntervalD : IntervalD
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            if (intervalExtractor == null)
            {
                throw new ArgumentNullException(nameof(intervalExtractor));
            }

            if (list.Count == 0)
            {
                return -1;
            }

            var result = 0;
            var firstIv = intervalExtractor(list[result]);
            // A position before the first interval still starts the search at 0.
            if (intervalStartPosition < firstIv.Left || (firstIv.Left <= intervalStartPosition && firstIv.Right >= intervalStartPosition))
            {
                return result;
            }

            result++;
            for (; result < list.Count; result++)
            {
                var iv = intervalExtractor(list[result]);
                if (iv.Left <= intervalStartPosition && iv.Right >= intervalStartPosition)
                {
                    break;
                }
            }

            return result < list.Count ? result : list.Count - 1;
        }

        /// <summary>
        /// Mirror of the start search, scanning backwards; it falls back to 0 when no interval
        /// contains the position.
        /// </summary>
        public static int GetListSearchEndIndex<T, TIntervalD>(IList<T> list, Func<T, TIntervalD> intervalExtractor, double intervalEndPosition) where TIntervalD : IntervalD
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            if (intervalExtractor == null)
            {
                throw new ArgumentNullException(nameof(intervalExtractor));
            }

            if (list.Count == 0)
            {
                return -1;
            }

            var result = list.Count - 1;
            var lastIv = intervalExtractor(list[result]);
            // A position past the last interval's End returns the last index.
            if (lastIv.End < intervalEndPosition || (lastIv.Left <= intervalEndPosition && lastIv.Right >= intervalEndPosition))
            {
                return result;
            }

            result--;
            for (; result >= 0; result--)
            {
                var iv = intervalExtractor(list[result]);
                if (iv.Left <= intervalEndPosition && iv.Right >= intervalEndPosition)
                {
                    break;
                }
            }

            return result >= 0 ? result : 0;
        }
    }
}
