/*
 * Object cache over System.Runtime.Caching.MemoryCache that also implements ServiceStack's
 * ICacheClient. Typed calls store each value under the readable name of T, a ':::' separator and
 * the key, so one key can hold a value per type. The untyped Remove, RemoveAll and GetAll work on
 * raw stored keys instead. Writes without an expiry share one policy whose sliding expiration
 * defaults to 365 days.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Caching;
using System.Web;
using Qualara.Cache.Object;
using Qualara.Common;
using JetBrains.Annotations;
using ServiceStack.Caching;

namespace EvtaTo.Cache
{
    public class MemoryObjectCache : IObjectCache, ICacheClient, ICacheStatsClient
    {
        /// <summary>
        /// Only FlushAll takes this lock; the other members use the cache field without locking.
        /// </summary>
        private readonly object flushLock = new object();

        private MemoryCache cache;
        private CacheItemPolicy policy;

        public TimeSpan ItemLifeTime
        {
            get { return policy.SlidingExpiration; }
            set
            {
                // Copying first leaves unchanged the policy object that earlier writes were given;
                // only writes made after this use the new lifetime.
                policy = CopyPolicy(policy);
                policy.SlidingExpiration = value;
            }
        }

        private const string TYPE_SEPARATOR = ":::";

        internal const string CACHE_MEMORY_LIMIT_MB = "cacheMemoryLimitMegabytes";
        internal const string PHYSICAL_MEMORY_LIMIT_PERCENTAGE = "physicalMemoryLimitPercentage";
        internal const string POLLING_INTERVAL = "pollingInterval";

        public MemoryObjectCache() : this(new MemoryCache("cache", null))
        {
        }

        public MemoryObjectCache(MemoryCache cache)
        {
            this.cache = cache;
            policy = new CacheItemPolicy {SlidingExpiration = TimeSpan.FromDays(365)};
        }

        public MemoryObjectCache(string name, long cacheMemoryLimitMb, long physicalMemoryLimitPercent,
            TimeSpan pollingInterval) : this(new MemoryCache(name, CreateCacheOptions(cacheMemoryLimitMb,
            physicalMemoryLimitPercent, pollingInterval)))
        {
        }

        // useful for extending (e.g. for notifying an update)
        private static CacheItemPolicy CopyPolicy(CacheItemPolicy oldPolicy) => new CacheItemPolicy
        {
            SlidingExpiration = oldPolicy.SlidingExpiration,
            AbsoluteExpiration = oldPolicy.AbsoluteExpiration,
            RemovedCallback = oldPolicy.RemovedCallback,
            UpdateCallback = oldPolicy.UpdateCallback,
            Priority = oldPolicy.Priority
        };

        /// <summary>
        /// Example: Set&lt;int&gt;("k", 1) stores under the readable name of System.Int32 followed
        /// by ":::k", so Get&lt;string&gt;("k") builds a different key and misses.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string Disambiguate<V>(string key) =>
            ReflectionUtils.ToReadableTypeName(typeof(V).FullName) + TYPE_SEPARATOR + key;

        /// <summary>
        /// Temporarily fix for bad infrastructure of Project access (mostly via Remote/CRSWS).
        /// </summary>
        public int Count => (int)cache.GetCount();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Set<T>(string key, T value)
        {
            cache.Set(Disambiguate<T>(key), value, policy);
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CanBeNull]
        public T Get<T>(string key)
        {
            var o = cache.Get(Disambiguate<T>(key));
            // A missing entry, or an entry of another type, yields default(T) rather than an
            // exception.
            return o == null ? default(T) : (o is T ? (T)o : default(T));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGet<T>(string key, out T value)
        {
            var o = cache.Get(Disambiguate<T>(key));
            // Unlike CacheClientExtensions.TryGet, a stored value equal to default(T), such as a
            // boxed 0, still counts as a hit.
            if (o == null || !(o is T))
            {
                value = default(T);
                return false;
            }

            value = (T)o;
            return true;
        }

        /// <summary>
        /// MemoryCache.Remove returns the removed value, so false means no entry existed under the
        /// typed key.
        /// </summary>
        public bool Remove<T>(string key) => cache.Remove(Disambiguate<T>(key)) != null;

        /// <summary>
        /// Numbers are written as plain strings, and the polling interval uses the invariant "c"
        /// format, so 2 minutes becomes 00:02:00.
        /// </summary>
        private static NameValueCollection CreateCacheOptions(long cacheMemoryLimitMb,
            long physicalMemoryLimitPercent,
            TimeSpan pollingInterval) =>
            new NameValueCollection
            {
                { CACHE_MEMORY_LIMIT_MB, cacheMemoryLimitMb.ToString() },
                { PHYSICAL_MEMORY_LIMIT_PERCENTAGE, physicalMemoryLimitPercent.ToString() },
                {
                    POLLING_INTERVAL,
                    pollingInterval.ToString("c")
                }
            };

        public void FlushAll()
        {
            lock (flushLock)
            {
                // Trim(100) asks the cache to evict all of its entries. The instance is then
                // replaced by a new one with the same name and limits, and the old one is
                // disposed.
                cache.Trim(100);
                if (cache.GetCount() > -1)
                {
                    // CacheMemoryLimit is in bytes, so dividing by 1048576 gives megabytes again;
                    // for example, 104857600 bytes gives 100.
                    var opts = new NameValueCollection
                    {
                        { CACHE_MEMORY_LIMIT_MB, (cache.CacheMemoryLimit / 1048576).ToString() },
                        { PHYSICAL_MEMORY_LIMIT_PERCENTAGE, cache.PhysicalMemoryLimit.ToString() },
                        { POLLING_INTERVAL, cache.PollingInterval.ToString() }
                    };

                    var oldCache = cache;
                    cache =
                        new MemoryCache(oldCache.Name, opts);
                    oldCache.Dispose();
                }
            }
        }

        /// <summary>
        /// A second call does nothing, because the field is already null.
        /// </summary>
        public void Dispose()
        {
            cache?.Dispose();
            cache = null;
        }

        /// <summary>
        /// Removes items containing <paramref name="key "/> because the key doesn't contain the type.
        /// </summary>
        public bool Remove(string key)
        {
            // Matching is by substring on stored keys, so "a" also removes "ab" entries under
            // every type, and any type name containing "a". The method returns true when at least
            // one entry was removed.
            bool removed = false;
            foreach (var item in FilterKeys(k => k.Contains(key)))
            {
                cache.Remove(item);
                removed = true;
            }

            return removed;
        }

        public void RemoveAll(IEnumerable<string> keys)
        {
            // Keys are compared exactly with the full stored keys, so callers pass keys that
            // already carry the type prefix. Each match then goes through the substring Remove
            // above.
            var keysToRemove = keys.CastSet<string>();
            foreach (var key in FilterKeys(k => keysToRemove.Contains(k)))
            {
                Remove(key);
            }
        }

        private IEnumerable<string> FilterKeys(Func<string, bool> predicate) =>
            cache.Where(kvp => predicate(kvp.Key)).Select(kvp => kvp.Key);

        #region ICacheClient

        public long Increment(string key, uint amount) { throw new System.NotSupportedException(); }

        public long Decrement(string key, uint amount) { throw new System.NotSupportedException(); }

        /// <summary>
        /// Returns false and keeps the old value when the typed key already exists; the shared
        /// sliding policy applies.
        /// </summary>
        public bool Add<T>(string key, T value) => cache.Add(new CacheItem(Disambiguate<T>(key), value), policy);

        public bool Replace<T>(string key, T value) => Set(key, value);

        /// <summary>
        /// expiresAt is converted to UTC first, so a local time and a UTC time naming the same
        /// instant give the same expiry. The shared sliding policy is not used.
        /// </summary>
        public bool Add<T>(string key, T value, DateTime expiresAt) =>
            cache.Add(new CacheItem(Disambiguate<T>(key), value),
                new CacheItemPolicy {AbsoluteExpiration = new DateTimeOffset(expiresAt.ToUniversalTime())});

        public bool Set<T>(string key, T value, DateTime expiresAt)
        {
            cache.Set(new CacheItem(Disambiguate<T>(key), value),
                new CacheItemPolicy { AbsoluteExpiration = new DateTimeOffset(expiresAt.ToUniversalTime()) });
            return true;
        }

        /// <summary>
        /// Writes only when the typed key already exists; the existence check and the write are two
        /// separate calls.
        /// </summary>
        public bool Replace<T>(string key, T value, DateTime expiresAt) =>
            cache.Contains(Disambiguate<T>(key)) && Set(key, value, expiresAt);

        /// <summary>
        /// The expiry is the current UTC time plus expiresIn; for example, 10 minutes means ten
        /// minutes after this call.
        /// </summary>
        public bool Add<T>(string key, T value, TimeSpan expiresIn) =>
            cache.Add(new CacheItem(Disambiguate<T>(key), value),
                new CacheItemPolicy {AbsoluteExpiration = new DateTimeOffset(DateTime.UtcNow, expiresIn)});

        public bool Set<T>(string key, T value, TimeSpan expiresIn)
        {
            cache.Set(new CacheItem(Disambiguate<T>(key), value),
                new CacheItemPolicy { AbsoluteExpiration = new DateTimeOffset(DateTime.UtcNow, expiresIn) });
            return true;
        }

        public bool Replace<T>(string key, T value, TimeSpan expiresIn) =>
            cache.Contains(Disambiguate<T>(key)) && Set(key, value, expiresIn);

        /// <summary>
        /// Keys are looked up as passed, without a type prefix, so entries written by the typed
        /// methods match only if the caller supplies the prefixed key. Values that are not of type
        /// T are left out of the result.
        /// </summary>
        public IDictionary<string, T> GetAll<T>(IEnumerable<string> keys)
        {
            var validObjects = cache.GetValues(keys);
            var result = new Dictionary<string, T>();
            foreach (var pair in validObjects)
            {
                if (pair.Value is T)
                    result[pair.Key] = (T) pair.Value;
            }

            return result;
        }

        /// <summary>
        /// Each pair goes through the typed Set, so every key gets the T prefix and the shared
        /// policy.
        /// </summary>
        public void SetAll<T>(IDictionary<string, T> values)
        {
            foreach (var pair in values)
            {
                Set(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Keys are not listed: this returns null, while KeyCount gives the number of entries.
        /// </summary>
        public ICollection<string> Keys => null;

        public int KeyCount => (int)cache.GetCount();

        #endregion

        #region ICacheStatsClient

        public IList<CacheKeyStats> GetAllKeyStats() { return null; }
        public CacheKeyStats GetKeyStats(string key) { return null; }
        public void FlushAllStats() { }

        #endregion
    }
}
