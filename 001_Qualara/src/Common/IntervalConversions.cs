namespace Qualara.Common
{
    public static class IntervalConversions
    {
        /// <summary>
        /// The same span in double coordinates; null stays null.
        /// </summary>
        public static IntervalD ToIntervalD(this Interval interval)
        {
            return interval == null ? null : new IntervalD(interval);
        }
    }
}
