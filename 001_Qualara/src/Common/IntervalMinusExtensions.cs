using System.Collections.Generic;

namespace Qualara.Common
{
    /// <summary>
    /// The part of an interval that another does not cover.
    /// </summary>
    public static class IntervalMinusExtensions
    {
        /// <summary>
        /// Yields the positions of <paramref name="interval"/> outside <paramref name="other"/>, left
        /// piece first: none, one or two intervals, e.g. [0,99] minus [20,49] gives [0,19] and
        /// [50,99]. A missing or invalid other removes nothing; a missing or invalid interval yields
        /// nothing. Ends are inclusive and strands are ignored.
        /// </summary>
        public static IEnumerable<Interval> Minus(this Interval interval, Interval other)
        {
            if (interval == null || !interval.IsValid) yield break;
            if (other == null || !other.IsValid || other.Right < interval.Left || other.Left > interval.Right)
            {
                yield return new Interval(interval.Left, interval.Right);
                yield break;
            }
            if (interval.Left < other.Left) yield return new Interval(interval.Left, other.Left - 1);
            if (other.Right < interval.Right) yield return new Interval(other.Right + 1, interval.Right);
        }
    }
}
