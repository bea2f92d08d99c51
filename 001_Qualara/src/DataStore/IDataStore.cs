using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

namespace Qualara.DataStore
{
	/// <summary>
	/// Typed key/value store with string, NumId and generic keys. The bool results report success,
	/// and a Get or Remove needs the same TValue the entry was stored with.
	/// </summary>
	public interface IDataStore : ICountable
    {
        TValue Get<TValue>(string key);
        bool TryGetValue<TValue>(string key, out TValue value);
        bool Set<TValue>(string key, TValue value);
        bool Remove<TValue>(string key);
		// returns back the list of keys that have not been removed due to some error
        IEnumerable<string> RemoveAll<TValue>(IEnumerable<string> keys);

        TValue Get<TValue>(NumId key);
        bool TryGetValue<TValue>(NumId key, out TValue value);
        bool Set<TValue>(NumId key, TValue value);
        bool Remove<TValue>(NumId key);
		// returns back the list of keys that have not been removed due to some error
        IEnumerable<NumId> RemoveAll<TValue>(IEnumerable<NumId> keys);
      
        TValue Get<TKey, TValue>(TKey key);
        bool TryGetValue<TKey, TValue>(TKey key, out TValue value);
        bool Set<TKey, TValue>(TKey key, TValue value);
        bool Remove<TKey, TValue>(TKey key);
		// returns back the list of keys that have not been removed due to some error
        IEnumerable<TKey> RemoveAll<TKey, TValue>(IEnumerable<TKey> keys);

        /// <summary>
        /// Flushes every entry in the store.
        /// </summary>
        void FlushAll();
    }
}
