/*
 * Extension methods on ISequenceDao fetch sequence text for arbitrary intervals. Requested
 * intervals are copied, sorted and merged. When an overhead budget is given, they are also joined
 * across small gaps, so the store is asked for fewer and larger fragments. Each requested interval
 * is then cut back out of those fragments. The result has one entry per request, in request order,
 * with an empty interval and empty string where nothing was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoLia.Sequence;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Sequence
{
    public class SequenceDaoFactory : Storage.StorageHandlerFactory<ISequenceDao>
    {
    }

    public static class SequenceDaoExtensions
    {
        public static ICollection<KeyValuePair<Interval, string>> GetSequenceFragments(this ISequenceDao dao,
            NumId genomeDnaId, ICollection<Interval> intervals, int overhead = 0)
        {
            var initIntervals = PrepareItervals(intervals, overhead);

            // get direct fragments, straight from the source
            var directFragments = dao.GetDirectSequenceFragments(genomeDnaId, initIntervals);

            // map direct fragments to into the original interval list
            var result = MapFragments(directFragments, intervals);

            return result;
        }

        public static string GetSequenceFragment(this ISequenceDao dao, NumId genomeDnaId, Interval interval)
        {
            var intervals = new[] { interval };
            var fragments = GetSequenceFragments(dao, genomeDnaId, intervals);
            var fragment = fragments.FirstOrDefault();
            // MapFragments returns one entry per input interval, so this is the single interval's
            // text, or an empty string when no fragment touches it.
            return fragment.Value;
        }

        public static string GetSequenceFragment(this ISequenceDao dao, NumId genomeDnaId, int start, int length)
        {
            // The end is inclusive: start 10 with length 5 gives 10..14.
            var interval = new Interval(start, start + length - 1, ORI.DIR);
            return GetSequenceFragment(dao, genomeDnaId, interval);
        }

        private static ICollection<Interval> PrepareItervals(ICollection<Interval> intervals, int overhead)
        {
            // Intervals are rebuilt from Left and Right, so orientation plays no part in what is
            // fetched; MapFragments restores it afterwards.
            var workingIntervals = intervals.Select(i => new Interval(i.Left, i.Right)).ToList();
            
            // we need sorted list
            workingIntervals.Sort((x, y) => x.Start - y.Start);

            // and merged list
            // NOTE: This also REDUCES OVERHEAD in total triggering MERGE when possible.
            workingIntervals = MergeSortedIntervals(workingIntervals);

            // overhead processing should we do the rest
            if (overhead == 0 || workingIntervals.Count <= 1)
                return workingIntervals;

            var gaps = new List<KeyValuePair<int, int>>();
            for (var i = 0; i < workingIntervals.Count - 1; ++i)
            {
                // Each gap is stored with the index of the interval before it; after merging,
                // every gap is at least 2, because overlapping or adjacent intervals were already
                // joined.
                gaps.Add(new KeyValuePair<int, int>(i, workingIntervals[i + 1].Start - workingIntervals[i].End));
            }

            gaps.Sort((x, y) => x.Value - y.Value);

            // This caps any single bridged gap at twice the average budget per gap, and the
            // smallest gaps are bridged first. Example: overhead 100 with [0..9], [20..29],
            // [200..209] gives gaps 11 and 171 and a cap of 100. Gap 11 extends the first interval
            // to end at 20, leaving 89. Gap 171 then stops the loop.
            var maxGap = 2 * overhead / gaps.Count;

            foreach (var gap in gaps)
            {
                if (gap.Value > overhead)
                    break;
                if (gap.Value > maxGap)
                    break;

                overhead -= gap.Value;
                // Extending End to the next Start makes the pair adjacent, so the merge below
                // joins them; the stored indices stay valid because the list is not reshaped until
                // then.
                workingIntervals[gap.Key].End += gap.Value;
            }

            workingIntervals = MergeSortedIntervals(workingIntervals);

            return workingIntervals;
        }

        private static List<Interval> MergeSortedIntervals(List<Interval> intervals)
        {
            var result = new List<Interval>();
            if (intervals.Count == 0)
                return result;

            result.Add(intervals[0]);
            for (var i = 1; i < intervals.Count; i++)
            {
                var index = result.Count - 1;
                // Joins overlapping and directly adjacent intervals, so [1..5] and [6..8] become
                // [1..8]; the input must already be sorted by Start.
                if (result[index].End + 1 >= intervals[i].Start)
                {
                    result[index] = new Interval(result[index].Start,
                        Math.Max(intervals[i].End, result[index].End));
                }
                else
                {
                    result.Add(intervals[i]);
                }
            }

            return result;
        }

        private static ICollection<KeyValuePair<Interval, string>> MapFragments(
            ICollection<KeyValuePair<Interval, string>> directFragments, ICollection<Interval> anyIntervals)
        {
            var result = new List<KeyValuePair<Interval, string>>(anyIntervals.Count);
            foreach (var anyInterval in anyIntervals)
            {
                Interval fragInt = null;
                string sequence = null;

                if (anyInterval.IsValid)
                {
                    foreach (var directFrag in directFragments)
                    {
                        var fragmentInterval = directFrag.Key;
                        var fragmentSequence = directFrag.Value;
                        // The first touching fragment wins, and only its overlap with the
                        // requested interval is cut out.
                        if (anyInterval.Touches(fragmentInterval))
                        {
                            var commonStart = Math.Max(anyInterval.Left, fragmentInterval.Left);
                            var commonEnd = Math.Min(anyInterval.Right, fragmentInterval.Right);

                            if (anyInterval.IsDir)
                                fragInt = new Interval(commonStart, commonEnd);
                            else
                                fragInt = new Interval(commonEnd, commonStart);

                            sequence = fragmentSequence.Substring(fragInt.Left - fragmentInterval.Left,
                                fragInt.Length);

                            // Opposite-orientation requests were built with reversed bounds, and
                            // their text is passed through Dna.Complement.
                            if (fragInt.Ori == ORI.OPP)
                                sequence = Dna.Complement(sequence);

                            break;
                        }
                    }
                }

                if (fragInt == null)
                {
                    fragInt = new Interval();
                    sequence = string.Empty;
                }

                result.Add(new KeyValuePair<Interval, string>(fragInt, sequence));
            }

            return result;
        }
    }
}
