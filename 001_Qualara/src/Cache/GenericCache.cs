/*
 * Keeps objects by string key in a ConcurrentDictionary, so single calls may come from several
 * threads. Reads are typed, and a value stored under another type reads as missing.
 */
using System.Collections.Concurrent;
using Qualara.Cache.Object;

namespace Qualara.Cache
{
    /// <summary>
    /// In-memory keyed object cache; a Set replaces the value held under its key.
    /// </summary>
    public class GenericCache : IObjectCache
    {
        private readonly ConcurrentDictionary<string, object> items = new ConcurrentDictionary<string, object>();

        public int Count { get { return items.Count; } }

        public bool Set<T>(string key, T value)
        {
            // Overwrites any value already under the key, so Set always returns true.
            items[key] = value;
            return true;
        }

        public T Get<T>(string key)
        {
            T value;
            return TryGet(key, out value) ? value : default(T);
        }

        public bool TryGet<T>(string key, out T value)
        {
            object found;
            // A stored null fails the type test and so reads as missing, and Get then returns
            // default(T).
            if (items.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }

        public bool Remove<T>(string key)
        {
            object removed;
            // T plays no part here: the key is removed whatever type its value has.
            return items.TryRemove(key, out removed);
        }

        public void FlushAll()
        {
            items.Clear();
        }
    }
}
