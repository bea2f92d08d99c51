using System;

namespace Qualara.Common
{
    /// <summary>
    /// Keeps a position within an interval.
    /// </summary>
    public static class IntervalClampExtensions
    {
        /// <summary>
        /// The value itself when it lies within the interval (ends inclusive, either strand), else
        /// the nearer end: [10,20] clamps 5 to 10, 15 to 15 and 30 to 20.
        /// </summary>
        public static int ClampValueByInterval(this Interval interval, int value)
        {
            return Math.Min(Math.Max(value, interval.Left), interval.Right);
        }
    }
}
