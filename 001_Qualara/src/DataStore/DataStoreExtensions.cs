/*
 * Adds batch operations to an IDataStore by looping over single-key calls. SetMany overloads pull
 * a key, and for wrapper inputs also a value, out of each element and store it; GetMany and
 * TryGetMany look up each key with TryGetValue and collect what is found, into a list or into a
 * dictionary keyed by the requested key. The string and NumId overloads bind to the store's
 * matching overloads, while the unconstrained TKey overloads bind to its generic-key members. Each
 * element is one separate store call made in input order, with nothing grouped or undone.
 */
#region using

using System;
using System.Collections.Generic;

using Qualara.Db;

#endregion

namespace Qualara.DataStore
{
    /// <summary>
    /// Extension methods for the data-store interface.
    /// </summary>
    public static class DataStoreExtensions
    {
        /// <summary>
        /// The bool returned by each Set is not checked, so an element the store refuses is passed
        /// over silently; with a CacheDataStore the key goes through KeyToString, so TKey must be a
        /// primitive, NumId, string or IItemKey, otherwise the store throws or, when lenient, logs
        /// and stores nothing.
        /// </summary>
        public static void SetMany<TKey, TValue>(
            this IDataStore dataStore, 
            IEnumerable<TValue> values, Func<TValue, TKey> keyAccessor)
        {
            foreach(TValue val in values)
            {
                var key = keyAccessor(val);
                dataStore.Set(key, val);
            }
        }

        public static void SetMany<TValue>(
            this IDataStore dataStore, 
            IEnumerable<TValue> values, Func<TValue, String> keyAccessor)
        {
            foreach (TValue val in values)
            {
                var key = keyAccessor(val);
                dataStore.Set(key, val);
            }
        }

        public static void SetMany<TValue>(
            this IDataStore dataStore,
            IEnumerable<TValue> values, Func<TValue, NumId> keyAccessor)
        {
            foreach (TValue val in values)
            {
                var key = keyAccessor(val);
                dataStore.Set(key, val);
            }
        }

        /// <summary>
        /// For each wrapper the value accessor runs before the key accessor, and both run before
        /// the store call, so an accessor that throws stops the loop with earlier elements already
        /// stored.
        /// </summary>
        public static void SetMany<TKey, TValue, TWrapper>(
            this IDataStore dataStore,
            IEnumerable<TWrapper> wrappers,
            Func<TWrapper, TValue> valueAccessor,
            Func<TWrapper, TKey> keyAccessor)
        {
            foreach(TWrapper wrapper in wrappers)
            {
                var val = valueAccessor(wrapper);
                var key = keyAccessor(wrapper);
                dataStore.Set(key, val);
            }
        }

        public static void SetMany<TValue, TWrapper>(
            this IDataStore dataStore,
            IEnumerable<TWrapper> wrappers,
            Func<TWrapper, TValue> valueAccessor,
            Func<TWrapper, String> keyAccessor)
        {
            foreach (TWrapper wrapper in wrappers)
            {
                var val = valueAccessor(wrapper);
                var key = keyAccessor(wrapper);
                dataStore.Set(key, val);
            }
        }

        public static void SetMany<TValue, TWrapper>(
            this IDataStore dataStore,
            IEnumerable<TWrapper> wrappers,
            Func<TWrapper, TValue> valueAccessor,
            Func<TWrapper, NumId> keyAccessor)
        {
            foreach (TWrapper wrapper in wrappers)
            {
                var val = valueAccessor(wrapper);
                var key = keyAccessor(wrapper);
                dataStore.Set(key, val);
            }
        }

        /// <summary>
        /// Keys that are not found are dropped, so the result can be shorter than keys and its
        /// positions no longer line up with them: keys a, b, c with b missing give the values of a
        /// and c only.
        /// </summary>
        public static IList<TValue> GetMany<TKey, TValue>(
            this IDataStore dataStore, IEnumerable<TKey> keys)
        {
            var results = new List<TValue>();
            foreach(TKey key in keys)
            {
                TValue value;
                if(dataStore.TryGetValue(key, out value))
                {
                    results.Add(value);
                }
            }
            return results;
        }

        public static IList<TValue> GetMany<TValue>(
            this IDataStore dataStore, IEnumerable<NumId> keys)
        {
            var results = new List<TValue>();
            foreach (NumId key in keys)
            {
                TValue value;
                if (dataStore.TryGetValue(key, out value))
                {
                    results.Add(value);
                }
            }
            return results;
        }

        public static IList<TValue> GetMany<TValue>(
            this IDataStore dataStore, IEnumerable<string> keys)
        {
            var results = new List<TValue>();
            foreach (string key in keys)
            {
                TValue value;
                if (dataStore.TryGetValue(key, out value))
                {
                    results.Add(value);
                }
            }
            return results;
        }

        /// <summary>
        /// Collects every value it can find and returns false if at least one key was missing; an
        /// empty keys sequence gives true and an empty list. With a lenient CacheDataStore a caught
        /// failure also counts as missing, because the generic TryGetValue then returns false.
        /// </summary>
        public static bool TryGetMany<TKey, TValue>(
            this IDataStore dataStore,
            IEnumerable<TKey> keys, out IList<TValue> results)
        {
            var ret = true;
            results = new List<TValue>();
            foreach (TKey key in keys)
            {
                TValue value;
                if (dataStore.TryGetValue(key, out value))
                {
                    results.Add(value);
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }


        public static bool TryGetMany<TValue>(
            this IDataStore dataStore,
            IEnumerable<NumId> keys, out IList<TValue> results)
        {
            var ret = true;
            results = new List<TValue>();
            foreach (NumId key in keys)
            {
                TValue value;
                if (dataStore.TryGetValue(key, out value))
                {
                    results.Add(value);
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }

        public static bool TryGetMany<TValue>(
            this IDataStore dataStore,
            IEnumerable<string> keys, out IList<TValue> results)
        {
            var ret = true;
            results = new List<TValue>();
            foreach (string key in keys)
            {
                TValue value;
                if (dataStore.TryGetValue(key, out value))
                {
                    results.Add(value);
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Keys must be distinct: if a key appears twice and is found both times, Dictionary.Add
        /// throws ArgumentException on the second.
        /// </summary>
        public static bool TryGetMany<TKey, TValue>(
            this IDataStore dataStore,
            IEnumerable<TKey> keys, out IDictionary<TKey, TValue> results)
        {
            var ret = true;
            results = new Dictionary<TKey, TValue>();
            foreach (TKey key in keys)
            {
                TValue value;
                if (dataStore.TryGetValue(key, out value))
                {
                    results.Add(key, value);
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }

        public static bool TryGetMany<TValue>(
            this IDataStore dataStore,
            IEnumerable<NumId> keys, out IDictionary<NumId, TValue> results)
        {
            var ret = true;
            results = new Dictionary<NumId, TValue>();
            // Unlike the other overloads, a null keys sequence is accepted here and treated as
            // empty, giving true and an empty dictionary.
            if(keys == null) return true;
            foreach (NumId key in keys)
            {
                TValue value;
                if (dataStore.TryGetValue(key, out value))
                {
                    results.Add(key, value);
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }

        public static bool TryGetMany<TValue>(
            this IDataStore dataStore,
            IEnumerable<string> keys, out IDictionary<string, TValue> results)
        {
            var ret = true;
            results = new Dictionary<string, TValue>();
            foreach (string key in keys)
            {
                TValue value;
                if (dataStore.TryGetValue(key, out value))
                {
                    results.Add(key, value);
                }
                else
                {
                    ret = false;
                }
            }
            return ret;
        }
    }
}
