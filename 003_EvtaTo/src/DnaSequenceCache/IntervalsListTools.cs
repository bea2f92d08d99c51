/*
 * Static helpers for integer intervals with inclusive Start and End, where Start greater than End
 * means empty. They cover intersection, merging of touching or overlapping intervals (optionally
 * carrying strings aligned to positions), removal of inverted or negative intervals, and
 * subtraction that returns the remaining gaps. Several methods sort the lists passed in or change
 * their Interval objects instead of working on copies, so callers see those changes.
 */
using System;
using System.Collections.Generic;

using Qualara.Common;

namespace EvtaTo.DnaSequenceCache
{
    public class IntervalsListTools
    {
        // получить пересечение двух интервалов
        public static Interval GetCollectiveArea(Interval interval1, Interval interval2)
        {
            // Intersection is the larger start to the smaller end. For example, 5..10 and 8..20
            // give 8..10, while 0..3 and 6..9 give 6..3, which is empty.
            Interval resInterval = new Interval();
            resInterval.Set(Math.Max(interval1.Start, interval2.Start), Math.Min(interval1.End, interval2.End));

            if (resInterval.Start > resInterval.End)
            {
                // Every empty result is turned into 0..-1, so callers only need to test Start >
                // End.
                resInterval.Start = 0;
                resInterval.End = -1;
            }
            return resInterval;
        }

        /// <summary>
        /// Sorts by End, then walks backwards and folds each interval into its successor when they
        /// overlap or touch (End+1 &gt;= next Start). For example, 1..4, 5..9, 12..15 become 1..9,
        /// 12..15. The list and its Interval objects are changed in place.
        /// </summary>
        public static void JoinJointIntervals(List<Interval> intervals)
        {
            if (intervals.Count > 1)
            {
                intervals.Sort((x, y) => x.End - y.End);

                for (int i = intervals.Count - 2; i >= 0; i--)
                {
                    if ((intervals[i].End + 1) >= intervals[i + 1].Start)
                    {
                        // If the successor already starts earlier, it contains this interval,
                        // because this one ends no later; its Start is kept.
                        if (intervals[i + 1].Start > intervals[i].Start)
                        {
                            intervals[i + 1].Start = intervals[i].Start;
                        }
                        intervals.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Same merge, but each interval carries a string with one character per position. Example:
        /// 0..4 "ABCDE" and 3..7 "DEFGH" drop the 2 overlapping characters from the second string,
        /// giving 0..7 "ABCDEFGH". Returns true when any merge happened.
        /// </summary>
        public static bool JoinJointIntervals(List<KeyValuePair<Interval, string>> intervals)
        {
            bool rslt = false;
            if (intervals.Count > 1)
            {
                intervals.Sort((x, y) => x.Key.End - y.Key.End);

                for (int i = intervals.Count - 2; i >= 0; i--)
                {
                    if ((intervals[i].Key.End + 1) >= intervals[i + 1].Key.Start)
                    {
                        if (intervals[i + 1].Key.Start > intervals[i].Key.Start)
                        {
                            // Adjacent intervals concatenate their strings whole. Overlapping ones
                            // remove End+1-Start leading characters from the later string first.
                            String tmp = intervals[i].Value + (intervals[i + 1].Key.Start == intervals[i].Key.End + 1 ? intervals[i + 1].Value : intervals[i + 1].Value.Remove(0, intervals[i].Key.End + 1 - intervals[i + 1].Key.Start));
                            // The pair is replaced with a cloned key before Start is moved, and
                            // the move is applied to that clone.
                            intervals[i + 1] = new KeyValuePair<Interval, string>((Interval)intervals[i + 1].Key.Clone(), tmp);
                            intervals[i + 1].Key.Start = intervals[i].Key.Start;
                        }
                        intervals.RemoveAt(i);
                        rslt = true;
                    }
                }
            }
            return rslt;
        }

        /// <summary>
        /// Copies the list, drops intervals that are inverted or lie wholly below 0, and clamps a
        /// negative Start to 0. Only the list is copied, so clamping changes the caller's Interval
        /// objects.
        /// </summary>
        public static List<Interval> GetNormalizedList(ICollection<Interval> intervals)
        {
            List<Interval> resList = new List<Interval>(intervals);
            if(resList.Count > 0)
            {
                for (int i = intervals.Count - 1; i >= 0; i--)
                {
                    bool isError = false;
                    if (resList[i].Start > resList[i].End)
                    {
                        isError = true;
                    } else if (resList[i].End < 0)
                    {
                        isError = true;
                    }
                    else if (resList[i].Start < 0)
                    {
                        resList[i].Start = 0;
                    }

                    if (isError)
                    {
                        resList.RemoveAt(i);
                    }
                }
            }

            return resList;
        }

        // функция, возвращающая список пробелов в интервалах
        public static List<Interval> IntervalsListsMinusIntervalsLists(List<Interval> fromIntervals, List<Interval> subIntervals)
        {
            // Returns the parts of fromIntervals not covered by subIntervals. It merges
            // fromIntervals and sorts subIntervals in place. Example: from 0..99 minus 10..19 and
            // 40..59 gives 0..9, 20..39, 60..99.
            List<Interval> resList = new List<Interval>();

            JoinJointIntervals(fromIntervals);

            subIntervals.Sort((x, y) => x.Start - y.Start);

            foreach (Interval fromInterval in fromIntervals)
            {
                // startPos is the first position not yet classified as gap or covered; it moves
                // right past each gap and each covered interval.
                int startPos = fromInterval.Start;

                foreach (Interval subInterval in subIntervals)
                {
                    if (startPos < subInterval.Start)
                    {
                        // The gap ends just before the next covered interval, capped at the end of
                        // the current from-interval.
                        int endPos = (subInterval.Start < fromInterval.End + 1 ? subInterval.Start : fromInterval.End + 1);
                        Interval tmp = new Interval();
                        tmp.Set(startPos, endPos - 1);
                        resList.Add(tmp);
                        startPos = endPos;
                    }
                    if (startPos <= subInterval.End)
                    {
                        startPos = subInterval.End + 1;
                    }
                    if (startPos > fromInterval.End)
                    {
                        break;
                    }
                }
                // Whatever remains after the last covered interval is a trailing gap.
                if (startPos <= fromInterval.End)
                {
                    Interval tmp = new Interval();
                    tmp.Set(startPos, fromInterval.End);
                    resList.Add(tmp);
                }
            }

            return resList;
        }

        // функция, возвращающая список пробелов в интервалах
        public static List<Interval> IntervalsListsMinusInterval(List<Interval> fromIntervals, Interval interval)
        {
            // Removes one interval from each merged from-interval, keeping the part left of it and
            // the part right of it. Example: 0..99 minus 30..49 gives 0..29 and 50..99, while
            // 60..70 is kept whole.
            List<Interval> resList = new List<Interval>();

            JoinJointIntervals(fromIntervals);

            foreach (Interval fromInterval in fromIntervals)
            {
                if (fromInterval.Start < interval.Start)
                {
                    int endPos = interval.Start <= fromInterval.End ? interval.Start - 1 : fromInterval.End;
                    Interval tmp = new Interval();
                    tmp.Set(fromInterval.Start, endPos);
                    resList.Add(tmp);
                }
                if (fromInterval.End > interval.End)
                {
                    int startPos = interval.End + 1 < fromInterval.Start ? fromInterval.Start : interval.End + 1;
                    Interval tmp = new Interval();
                    tmp.Set(startPos, fromInterval.End);
                    resList.Add(tmp);
                }

            }

            return resList;
        }

         // функция, возвращающая список пробелов в интервалах
         public static List<Interval> IntervalMinusIntervalsLists(Interval fromInterval, List<Interval> subIntervals)
        {
            // Single-range form of the list subtraction, with the same sweep. subIntervals is
            // sorted in place.
            List<Interval> resList = new List<Interval>();

            subIntervals.Sort((x, y) => x.Start - y.Start);

            int startPos = fromInterval.Start;
            foreach (Interval subInterval in subIntervals)
            {
                if (startPos < subInterval.Start)
                {
                    int endPos = (Math.Min(subInterval.Start, (fromInterval.End + 1)) );
                    // Skips zero-length gaps when the next covered interval starts exactly at
                    // startPos.
                    if (endPos != startPos)
                    {
                        Interval tmp = new Interval();
                        tmp.Set(startPos, endPos - 1);
                        resList.Add(tmp);
                        startPos = endPos;
                    }
                }
                if (startPos <= subInterval.End)
                {
                    startPos = subInterval.End + 1;
                }
                if (startPos > fromInterval.End)
                {
                    break;
                }
            }
            if (startPos <= fromInterval.End)
            {
                Interval tmp = new Interval();
                tmp.Set(startPos, fromInterval.End);
                resList.Add(tmp);
            }

            return resList;
        }
    }
}
