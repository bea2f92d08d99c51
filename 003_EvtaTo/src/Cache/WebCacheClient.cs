/*
 * ICacheClient over an ASP.NET System.Web.Caching.Cache, by default HttpRuntime.Cache, with every
 * cache access wrapped in a ReaderWriterLockSlim. Keys are used exactly as given, with no type
 * prefix, and entries set without an expiry carry none. Expiring writes go through CacheSet, which
 * inserts with an absolute expiry time; the TimeSpan overloads turn the span into that time with
 * the Clock. Counters are stored as boxed long values and updated under the write lock.
 */
using ServiceStack.Caching;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Caching;

// Code copied from ServiceStack.MemoryCacheClient
namespace EvtaTo.Cache
{
    public class WebCacheClient : ICacheClient, ICacheStatsClient
    {
        /// <summary>
        /// Read only by the TimeSpan overloads; replacing it controls what "now" means when they
        /// compute expiry times.
        /// </summary>
        public Qualara.Common.IClock Clock { get; set; } = new Qualara.Common.SystemClock();
        private readonly System.Web.Caching.Cache _cache;
        /// <summary>
        /// One lock per client instance; it orders calls made through this object only, not other
        /// code that touches the same underlying cache.
        /// </summary>
        private readonly ReaderWriterLockSlim _memoryCacheLock = new ReaderWriterLockSlim();

        public WebCacheClient(System.Web.Caching.Cache cache) => _cache = cache;
        public WebCacheClient() : this(HttpRuntime.Cache) { }

        public void Dispose() { }

        /// <summary>
        /// Cache.Remove returns the removed object, so true means an entry was present.
        /// </summary>
        public bool Remove(string key)
        {
            _memoryCacheLock.EnterWriteLock();

            try
            {
                var oldValue = _cache.Remove(key);
                return oldValue != null;
            }
            finally
            {
                _memoryCacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The type argument is ignored, because keys carry no type.
        /// </summary>
        public bool Remove<T>(string key) => Remove(key);
        
        public void RemoveAll(IEnumerable<string> keys)
        {
            _memoryCacheLock.EnterWriteLock();

            try
            {
                foreach (var key in keys)
                    _cache.Remove(key);
            }
            finally
            {
                _memoryCacheLock.ExitWriteLock();
            }
        }

        public T Get<T>(string key)
        {
            _memoryCacheLock.EnterReadLock();

            try
            {
                var o = _cache.Get(key);
                // A missing key gives default(T); a stored value of another type makes the cast
                // throw InvalidCastException.
                return o != null ? (T) o : default(T);
            }
            finally
            {
                _memoryCacheLock.ExitReadLock();
            }
        }

        public bool TryGet<T>(string key, out T value)
        {
            _memoryCacheLock.EnterReadLock();
            try
            {
                var o = _cache.Get(key);
                value = o != null ? (T)o : default(T);
                // A hit means any non-null entry, so a stored 0 or false still returns true;
                // CacheClientExtensions.TryGet relies on this for this client.
                return o != null;
            }
            finally
            {
                _memoryCacheLock.ExitReadLock();
            }
        }

        public bool TryGetValue<T>(string key, out T value) => TryGet(key, out value);

        public long Increment(string key, uint amount)
        {
            _memoryCacheLock.EnterWriteLock();

            try
            {
                return UpdateCounter(key, amount);
            }
            finally
            {
                _memoryCacheLock.ExitWriteLock();
            }
        }

        public long Decrement(string key, uint amount)
        {
            _memoryCacheLock.EnterWriteLock();

            try
            {
                // The amount is widened to long before it is negated, so a large uint does not
                // wrap; for example, 4000000000 becomes -4000000000.
                return UpdateCounter(key, -(long)amount);
            }
            finally
            {
                _memoryCacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Called only while the write lock is held. A missing key starts at the amount itself, so
        /// Decrement("c", 3) on an empty key stores and returns -3. An existing value must be a
        /// boxed long, or the cast throws.
        /// </summary>
        private long UpdateCounter(string key, long amount)
        {
            var current = _cache.Get(key);
            if (current == null)
            {
                _cache[key] = amount;
                return amount;
            }

            var currentVal = (long)current;
            var val = currentVal + amount;
            _cache[key] = val;
            return val;
        }

        public bool Add<T>(string key, T value)
        {
            // Returns false when the key already holds a value. Otherwise it stores the value
            // through Set, which takes the write lock after this read lock has been released.
            _memoryCacheLock.EnterReadLock();

            try
            {
                if (_cache.Get(key) != null)
                    return false;
            }
            finally
            {
                _memoryCacheLock.ExitReadLock();
            }

            return Set(key, value);
        }

        public bool Set<T>(string key, T value)
        {
            _memoryCacheLock.EnterWriteLock();

            try
            {
                // Assigning through the indexer stores the value with no expiry.
                _cache[key] = value;
                return true;
            }
            finally
            {
                _memoryCacheLock.ExitWriteLock();    
            }
        }

        /// <summary>
        /// Stores the value even when the key is absent, exactly like Set.
        /// </summary>
        public bool Replace<T>(string key, T value) => Set(key, value);
        
        private void CacheSet(string key, object value, DateTime expiresAt)
        {
            _memoryCacheLock.EnterWriteLock();

            try
            {
                // Cache.Insert overwrites an existing entry, so Set and Replace with an expiry
                // store the new value for a present key.
                _cache.Insert(key, value, null, expiresAt, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
            }
            finally
            {
                _memoryCacheLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Same presence check as the Add without an expiry, then writes with an absolute expiry.
        /// </summary>
        public bool Add<T>(string key, T value, DateTime expiresAt)
        {
            _memoryCacheLock.EnterReadLock();

            try
            {
                if (_cache.Get(key) != null)
                    return false;
            }
            finally
            {
                _memoryCacheLock.ExitReadLock();
            }

            CacheSet(key, value, expiresAt);
            return true;
        }

        public bool Set<T>(string key, T value, DateTime expiresAt)
        {
            CacheSet(key, value, expiresAt);
            return true;
        }

        /// <summary>
        /// Like Set, this writes whether or not the key exists.
        /// </summary>
        public bool Replace<T>(string key, T value, DateTime expiresAt)
        {
            CacheSet(key, value, expiresAt);
            return true;
        }

        /// <summary>
        /// Example: with Clock.UtcNow at 12:00 UTC and expiresIn of 30 minutes, the entry expires
        /// at 12:30 UTC.
        /// </summary>
        public bool Add<T>(string key, T value, TimeSpan expiresIn) => Add(key, value, Clock.UtcNow.Add(expiresIn));

        public bool Set<T>(string key, T value, TimeSpan expiresIn) => Set(key, value, Clock.UtcNow.Add(expiresIn));

        public bool Replace<T>(string key, T value, TimeSpan expiresIn) =>
            Replace(key, value, Clock.UtcNow.Add(expiresIn));

        /// <summary>
        /// Keys are copied into a list first, so no entry is removed while the cache enumerator is
        /// still in use.
        /// </summary>
        public void FlushAll()
        {
            _memoryCacheLock.EnterWriteLock();
            try
            {
                var keys = new List<string>();
                var cacheEnum = _cache.GetEnumerator();
                while (cacheEnum.MoveNext())
                {
                    keys.Add(cacheEnum.Key.ToString());
                }
                foreach (var key in keys)
                {
                    _cache.Remove(key);
                }
            }
            finally
            {
                _memoryCacheLock.ExitWriteLock();    
            }
        }

        /// <summary>
        /// Get takes and releases the read lock separately for each key; missing keys still appear
        /// in the result with default(T).
        /// </summary>
        public IDictionary<string, T> GetAll<T>(IEnumerable<string> keys)
        {
            var map = new Dictionary<string, T>();
            foreach (var key in keys)
            {
                var value = Get<T>(key);
                map[key] = value;
            }

            return map;
        }

        public void SetAll<T>(IDictionary<string, T> values)
        {
            foreach (var entry in values)
            {
                Set(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Returns a list of the keys taken under the read lock; changes made after the call don't
        /// show in it.
        /// </summary>
        public ICollection<string> Keys
        {
            get
            {
                _memoryCacheLock.EnterReadLock();
                try
                {
                    var keys = new List<string>();
                    var cacheEnum = _cache.GetEnumerator();
                    while (cacheEnum.MoveNext())
                    {
                        keys.Add(cacheEnum.Key.ToString());
                    }

                    return keys;
                }
                finally
                {
                    _memoryCacheLock.ExitReadLock();
                }
            }
        }

        public int KeyCount
        {
            get
            {
                _memoryCacheLock.EnterReadLock();
                try
                {
                    return _cache.Count;
                }
                finally
                {
                    _memoryCacheLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// No statistics are gathered: the dictionary starts empty, so the sorted result is always
        /// an empty list.
        /// </summary>
        public IList<CacheKeyStats> GetAllKeyStats()
        {
            var stats = new Dictionary<string, CacheKeyStats>();
            var keyStatsSorted = stats.Values.ToList();
            keyStatsSorted.Sort(KEY_COMPARER);
            return keyStatsSorted;
        }

        public CacheKeyStats GetKeyStats(string key) => null;

        public void FlushAllStats()
        {
        }

        /// <summary>
        /// Orders stats by key using an ordinal comparison that ignores case.
        /// </summary>
        private static readonly IComparer<CacheKeyStats> KEY_COMPARER = new KeyStatsComparer();

        private class KeyStatsComparer : IComparer<CacheKeyStats>
        {
            public int Compare(CacheKeyStats x, CacheKeyStats y) =>
                string.Compare(x.Key, y.Key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
