/*
 * Serves substrings of one genome DNA sequence from an in-memory window and calls the subclass's
 * ReloadCache to refill it when a request falls outside. A refill starts at the requested start
 * and spans at least MIN_BUFFER_SIZE, clipped to the last base, so later nearby requests are
 * served from the cache.
 */
using Qualara.Common;
using Qualara.Db;
using System;

namespace NorveRel.Export
{
    public abstract class BaseExportSequenceFetcher : IExportSequenceFetcher
    {
        protected readonly NumId genomeDnaId;
        protected readonly int genomeDnaLength;

        protected int cachedStartPosition;
        protected int cachedEndPosition;
        protected string cachedSequence;

        private static readonly int MIN_BUFFER_SIZE = 8 * 1024 * 1024;

        protected BaseExportSequenceFetcher(NumId genomeDnaId, int genomeDnaLength)
        {
            this.genomeDnaId = genomeDnaId;
            this.genomeDnaLength = genomeDnaLength;
        }

        public string FetchSequence(int fetchStart, int fetchEnd)
        {
            var requestInterval = new Interval(fetchStart, fetchEnd);
            if (fetchEnd > genomeDnaLength - 1) fetchEnd = genomeDnaLength - 1;
            // A request is a hit only when it lies wholly inside the cached span, because its
            // intersection with that span must equal the request itself.
            if (cachedSequence == null || !new Interval(cachedStartPosition, cachedEndPosition).Intersection(requestInterval).Equals(requestInterval))
            {
                // reload the cache (using at least the minimum buffer size instead of just the requested length)
                var bufferEnd = fetchStart + Math.Max(requestInterval.Length, MIN_BUFFER_SIZE);
                if (bufferEnd > genomeDnaLength - 1) bufferEnd = genomeDnaLength - 1;
                ReloadCache(fetchStart, bufferEnd);
            }

            // Offsets are relative to the cache start and the end is inclusive: with a cache from
            // 1000, a request for 1010..1019 gives Substring(10, 10).
            var fetchFrom = fetchStart - cachedStartPosition;
            var fetchTo = fetchEnd - cachedStartPosition;
            return cachedSequence.Substring(fetchFrom, fetchTo - fetchFrom + 1);
        }

        protected abstract void ReloadCache(int fetchStart, int fetchEnd);
    }
}
