using System.Collections.Concurrent;
using System.Collections.Generic;
using Qualara.Cache;
using Qualara.Common;
using JetBrains.Annotations;

namespace EvtaTo.Cache
{
    /// <summary>
    /// Statistics for cache keys.
    /// </summary>
	public interface ICacheStatsClient
	{
	    /// <summary>
	    /// The collection of keys for which statistics are stored.
	    /// </summary>
		ICollection<string> Keys { get; }

		/// <summary>
		/// The number of cache keys represented by these statistics.
		/// </summary>
		int KeyCount { get; }

		/// <summary>
		/// Retrieve statistics for all keys.
		/// </summary>
		/// <returns>Keys and statistics; if key has no statistics, null is returned for that key's value.</returns>
		IList<CacheKeyStats> GetAllKeyStats();

		/// <summary>
		/// Retrieve statistics for a given cache key. If key is not known, a default set of statistics is given.
		/// </summary>
		/// <param name="key">The cache key for which statistics are desired.</param>
		/// <returns>The cache key statistics. If key is not found, return default set of statistics.</returns>
		CacheKeyStats GetKeyStats(string key);

		/// <summary>
		/// Flush all cache key statistics.
		/// </summary>
		void FlushAllStats();
	}
}
