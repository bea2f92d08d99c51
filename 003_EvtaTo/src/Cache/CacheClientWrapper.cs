/*
 * Adapts an injected ServiceStack ICacheClient to IObjectCache by prefixing every key with the
 * full name of the value type. The same key stored under two different types therefore maps to two
 * separate entries.
 */
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Exceptions;
using JetBrains.Annotations;
using ServiceStack.Caching;
using System.Web;

namespace EvtaTo.Cache
{
    public class CacheClientWrapper : IObjectCache
    {
        #region StateCacheClient

        public ICacheClient CacheClient { get; set; }
        public LineBuffer LineBuffer { get; set; }

        /// <summary>
        /// Temporarily fix for bad infrastructure of Project access (mostly via Remote/CRSWS).
        /// Don't rely on the return value (as it is -1 for <see cref="CacheClientWrapper"/>).
        /// </summary>
        public int Count => -1;

        public bool Set<V>(string key, V value)
        {
            var valueType = typeof(V);
            // When V is object, the runtime type is used instead, so the entry gets the same
            // prefix a typed Get or Remove would build. A null value throws on GetType here.
            if (valueType == typeof(object)) valueType = value.GetType();
            return CacheClient.Set(ToCacheKey(key, valueType), value);
        }

        [CanBeNull]
        public V Get<V>(string key) =>
            CacheClient.Get<V>(ToCacheKey(key, typeof(V)));

        public bool TryGet<V>(string key, out V value) =>
            CacheClientExtensions.TryGet(CacheClient, ToCacheKey(key, typeof(V)), out value);

        public bool Remove<V>(string key) =>
            CacheClient.Remove(ToCacheKey(key, typeof(V)));

        /// <summary>
        /// Example: key "a" with System.String becomes "System.String:a".
        /// </summary>
        private static string ToCacheKey(string key, System.Type valueType) => valueType.FullName + ":" + key;

        public void FlushAll()
        {
            CacheClient.FlushAll();
        }
        #endregion
    }
}
