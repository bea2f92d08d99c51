/*
 * Byte-array cache keyed by a string and an Interval, tagged with a data version that defaults to
 * zero. Loading answers through three callbacks: one taking an interval with its bytes, and one
 * each for the collection of missing intervals and the collection of corrupted intervals.
 */
using System;
using System.Collections.Generic;
using Qualara.Common;

namespace Qualara.Cache
{
    public interface IIntervalCache
    {
        void LoadIntervals(
            string cacheKey,
            ICollection<Interval> intervals,
            Action<ICollection<Interval>> fMissingIntervals,
            Action<Interval, byte[]> fUpdateResult,
            Action<ICollection<Interval>> fCorruptedIntervals,
            ulong dataVersion = 0);

        void SaveInterval(string cacheKey, Interval interval, byte[] data, ulong dataVersion = 0);

        void DeleteAllData();
    }
}
