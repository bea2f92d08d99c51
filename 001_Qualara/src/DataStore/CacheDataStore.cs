/*
 * Stores and fetches values through an IObjectCache, offering three families of Get, TryGetValue,
 * Set, Remove and RemoveAll overloads that differ only in key type. String keys pass straight to
 * the cache, NumId keys pass as their ToString text, and generic keys are first turned into text
 * by KeyToString. Only the generic family catches exceptions, routing them through ThrowIfNeeded
 * so that the Lenient flag decides between rethrowing and logging. Cache must be assigned, by
 * constructor or property, before any operation or Count is used.
 */
#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;

#endregion

namespace Qualara.DataStore
{
    /// <summary>
    /// This data store implementation delegates all operations to it's 
    /// internal object-cache.
    /// </summary>
    public class CacheDataStore : IDataStore, ICountable
    {
        /// <summary>
        /// Read by ThrowIfNeeded on each caught failure in the generic-key methods; false, set by
        /// the constructors, rethrows, while true logs and lets the method return a default result.
        /// It has no effect on the string and NumId overloads, which catch nothing.
        /// </summary>
        public bool Lenient;

        public IObjectCache Cache { get; set; }

        public LineBuffer LineBuffer { get; set; }

        public int Count
        {
            get { return Cache.Count; }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so Lenient is set to false before the
        /// cache is stored.
        /// </summary>
        public CacheDataStore(IObjectCache cache)
            : this()
        {
            Cache = cache;
        }

        public CacheDataStore()
        {
            Lenient = false;
        }

        #region key = string

        public TValue Get<TValue>(string key)
        {
            return Cache.Get<TValue>(key);
        }

        public bool TryGetValue<TValue>(string key, out TValue value)
        {
            return Cache.TryGet(key, out value);
        }

        public bool Set<TValue>(string key, TValue value)
        {
            return Cache.Set(key, value);
        }

        public bool Remove<TValue>(string key)
        {
            return Cache.Remove<TValue>(key);
        }


        /// <summary>
        /// Tries every key even after a failure and returns only the keys the cache refused, so an
        /// empty result means all removals succeeded; exceptions from the cache propagate
        /// unchanged.
        /// </summary>
        public IEnumerable<string> RemoveAll<TValue>(IEnumerable<string> keys)
        {
            var errorList = new List<string>();
            foreach (string key in keys)
            {
                if (!Cache.Remove<TValue>(key))
                {
                    errorList.Add(key);
                }
            }
            return errorList;
        }

        #endregion

        #region key = NumId

        /// <summary>
        /// NumId keys become their ToString text, the same text KeyToString produces for a NumId,
        /// so this overload and the generic one given a NumId reach the same cache entry.
        /// </summary>
        public TValue Get<TValue>(NumId key)
        {
            return Cache.Get<TValue>(key.ToString());
        }

        public bool TryGetValue<TValue>(NumId key, out TValue value)
        {
            return Cache.TryGet(key.ToString(), out value);
        }

        public bool Set<TValue>(NumId key, TValue value)
        {
            return Cache.Set(key.ToString(), value);
        }

        public bool Remove<TValue>(NumId key)
        {
            return (Cache.Remove<TValue>(key.ToString()));
        }


        public IEnumerable<NumId> RemoveAll<TValue>(IEnumerable<NumId> keys)
        {
            var errorList = new List<NumId>();
            foreach (var key in keys)
            {
                if (!Cache.Remove<TValue>(key.ToString()))
                {
                    errorList.Add(key);
                }
            }
            return errorList;
        }

        #endregion

        #region key = generic

        /// <summary>
        /// Retrieves a value from the data-store given a key. The key must
        /// be a primitive, a NumId, a string or an IItemKey.
        /// </summary>
        public TValue Get<TKey, TValue>(TKey key)
        {
            try
            {
                return Cache.Get<TValue>(KeyToString(key));
            }
            catch (Exception ex)
            {
                ThrowIfNeeded(new QualaraException(ex.Message, ex));
            }
            // Reached only in lenient mode after a logged failure, so the caller gets
            // default(TValue) and cannot tell the failure from a stored default.
            return default(TValue);
        }

        public bool TryGetValue<TKey, TValue>(TKey key, out TValue value)
        {
            try
            {
                return Cache.TryGet(KeyToString(key), out value);
            }
            catch (Exception ex)
            {
                ThrowIfNeeded(new QualaraException(ex.Message, ex));
            }
            value = default(TValue);
            return false;
        }

        public bool Set<TKey, TValue>(TKey key, TValue value)
        {
            try
            {
                return Cache.Set(KeyToString(key), value);
            }
            catch (Exception ex)
            {
                ThrowIfNeeded(new QualaraException(ex.Message, ex));
            }

            return false;
        }

        public bool Remove<TKey, TValue>(TKey key)
        {
            try
            {
                return Cache.Remove<TValue>(KeyToString(key));
            }
            catch (Exception ex)
            {
                ThrowIfNeeded(new QualaraException(ex.Message, ex));
            }

            return false;
        }

        public IEnumerable<TKey> RemoveAll<TKey, TValue>(IEnumerable<TKey> keys)
        {
            try
            {
                var errorList = new List<TKey>();
                foreach (TKey key in keys)
                {
                    if (!Cache.Remove<TValue>(KeyToString(key)))
                    {
                        errorList.Add(key);
                    }
                }
                return errorList;
            }
            catch (Exception ex)
            {
                ThrowIfNeeded(new QualaraException(ex.Message, ex));
            }

            // In lenient mode a failure returns the whole input sequence, reporting every key as
            // not removed even if some were removed before the exception.
            return keys;
        }

        #endregion

        #region other methods

        public void FlushAll()
        {
            Cache.FlushAll();
        }

        #region Static utility methods

        /// <summary>
        /// Maps a key to the cache's string key; the static type TKey decides the branch unless it
        /// is object, in which case the runtime type does. Because strings pass through unchanged
        /// and primitives become invariant text, the string key "42" and the int key 42 address the
        /// same entry.
        /// </summary>
        public static string KeyToString<TKey>(TKey key)
        {
            var t = typeof (TKey);
            if(t == typeof(object)) t = key.GetType();

            // Invariant culture keeps the text independent of the current culture: the double 1.5
            // becomes "1.5", not "1,5".
            if (t.IsPrimitive)
            {
                return Convert.ToString(key, CultureInfo.InvariantCulture);
            }

            if (t == typeof(NumId))
            {
                var id = (NumId)(object)key;
                return id.ToString();
            }

            if (t == typeof(string))
            {
                return (string)(object)key;
            }

            // The prefix uses t.Name, the static type unless TKey is object, so a KeyList passed
            // as KeyList yields "KeyList_..." while the same object passed as IItemKey yields
            // "IItemKey_...", two different cache entries.
            if (key is IItemKey)
            {
                var k = (IItemKey)(object)key;
                return t.Name + "_" + k.ToKeyString();
            }

            // Any other key type, including null, ends here; the generic methods turn this into a
            // QualaraException or a logged error.
            throw new UnsupportedKeyException("Key \"" + (key != null
                ? key.GetType().FullName
                : null) + "\" is not a NumId, string, " +
                    "or primitive and no method of ToKeyString " +
                    "has been implemented.");
        }
        #endregion

        #endregion

        /// <summary>
        /// In strict mode every caught failure is rethrown wrapped as QualaraException; in lenient mode
        /// it is only logged and the caller gets the default result.
        /// </summary>
        private void ThrowIfNeeded(Exception ex)
        {
            if (!Lenient)
            {
                throw new QualaraException(ex.Message, ex);
            }
            LogException(ex);
        }

        /// <summary>
        /// Virtual so a subclass can send lenient-mode failures elsewhere; this version writes the
        /// message and full stack trace through Trace.TraceError.
        /// </summary>
        protected virtual void LogException(Exception ex)
        {
            Trace.TraceError("Exception occurred during cache operation: {0}\n{1}",
                ex.Message, ex.FullStackTrace());
        }
    }
}
