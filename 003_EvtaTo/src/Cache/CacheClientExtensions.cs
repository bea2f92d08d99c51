/*
 * Adds TryGet to any ICacheClient. A WebCacheClient reports presence itself; for any other client,
 * a default(T) value such as 0 or null counts as a miss.
 */
using ServiceStack.Caching;

namespace EvtaTo.Cache
{
    public static class CacheClientExtensions
    {
        public static bool TryGet<T>(this ICacheClient cache, string key, out T value)
        {
            if (cache is WebCacheClient wcc)
                return wcc.TryGet(key, out value);

            value = cache.Get<T>(key);
            return !Equals(default(T), value);
        }
    }
}
