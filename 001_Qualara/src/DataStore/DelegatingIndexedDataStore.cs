/*
 * Wraps a backing data store, passing every read, write and remove straight through while counting
 * misses as faults. Once more than the configured number of faults has built up, it asks every
 * index it created to drop entries whose values have been collected, then resets the count. Get
 * counts a default result as a miss, and TryGetValue and Remove count a false result. The string
 * and NumId RemoveAll overloads count a non-empty result as one fault. Indexes are created on
 * demand by name and given the backing store rather than this wrapper, and the index list and the
 * fault counter share one lock.
 */
using Qualara.Common;
using Qualara.Db;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.DataStore {
    /// <summary>
    /// This data store delegates all set/get operations to a backing data store.  It also counts
    /// faults based on get/remove misses.  When the faults exceed indexCleanCount, it cleans every index
    /// of the references that are no longer alive.
    /// </summary>
    public class DelegatingIndexedDataStore : IIndexedDataStore {
        public const int DEFAULT_INDEX_CLEAR_COUNT = 100;
        IDataStore dataStore;
        IList<IDataStoreIndex> indexes;
        private readonly object SyncRoot = new object();
        /// <summary>
        /// The threshold is exceeded only when faultCount goes above it, so the default of 100
        /// triggers a clean on the 101st fault.
        /// </summary>
        int maxFaultCount;
        /// <summary>
        /// Holds the number of faults since the last clean or FlushAll; it is written only under
        /// SyncRoot.
        /// </summary>
        int faultCount;

        public DelegatingIndexedDataStore(IDataStore dataStore, int indexCleanCount = DEFAULT_INDEX_CLEAR_COUNT)
        {
            this.dataStore = dataStore;
            this.indexes = new List<IDataStoreIndex>();
            this.maxFaultCount = indexCleanCount;
            faultCount = 0;
        }

        public IDataStoreIndex CreateIndex(String name)
        {
            IDataStoreIndex dsi;
            // On this fast path an existing index with the name is returned without taking the
            // creation path.
            lock (SyncRoot) { dsi = this.indexes.FirstOrDefault(idx => idx.Name == name); }
            if (dsi != null) {
                return dsi;
            }

            // Handle the race condition and create some locking scheme
            lock (SyncRoot) {
                // The name is looked up again inside the lock, so two callers racing on a new name
                // end up sharing one index instead of creating two.
                dsi = this.indexes.FirstOrDefault(idx => idx.Name == name);
                if (dsi != null) {
                    return dsi;
                }
                // The index gets the backing store as its parent, so items it stores or removes do
                // not go through this wrapper's fault counting.
                dsi = new WeakReferenceIndex(name, dataStore);
                this.indexes.Add(dsi);

                return dsi;
            }
        }

        /// <summary>
        /// Indexes keyed by type use the type's full name, so they share one registry with
        /// name-based indexes.
        /// </summary>
        public IDataStoreIndex CreateIndex(Type parentItemType) => CreateIndex(parentItemType.FullName);

        public Int32 Count => dataStore.Count;

        public TValue Get<TValue>(String key)
        {
            TValue value = dataStore.Get<TValue>(key);
            // A stored value equal to default(TValue), such as 0 or null, counts as a fault just
            // like a missing key.
            this.CheckFaults(Object.Equals(value, default(TValue)));
            return value;
        }
        /// <summary>
        /// The double negation keeps the store's result. A miss passes true to CheckFaults, which
        /// returns true, so the method returns false; a hit passes false and the method returns
        /// true.
        /// </summary>
        public Boolean TryGetValue<TValue>(String key, out TValue value) => !CheckFaults(!dataStore.TryGetValue<TValue>(key, out value));
        public bool Set<TValue>(String key, TValue value) => dataStore.Set<TValue>(key, value);
        public bool Remove<TValue>(String key) => !CheckFaults(!dataStore.Remove<TValue>(key));

        /// <summary>
        /// A non-empty returned key list counts as a single fault, however many keys it holds.
        /// </summary>
        public IEnumerable<String> RemoveAll<TValue>(IEnumerable<String> keys) => CheckFaults(dataStore.RemoveAll<TValue>(keys));

        public TValue Get<TValue>(NumId key)
        {
            TValue value = dataStore.Get<TValue>(key);
            this.CheckFaults(Object.Equals(value, default(TValue)));
            return value;
        }
        public Boolean TryGetValue<TValue>(NumId key, out TValue value) => !CheckFaults(!dataStore.TryGetValue<TValue>(key, out value));
        public bool Set<TValue>(NumId key, TValue value) => dataStore.Set<TValue>(key, value);
        public bool Remove<TValue>(NumId key) => !CheckFaults(!dataStore.Remove<TValue>(key));

        public IEnumerable<NumId> RemoveAll<TValue>(IEnumerable<NumId> keys) => CheckFaults(dataStore.RemoveAll<TValue>(keys));

        public TValue Get<TKey, TValue>(TKey key)
        {
            TValue value = dataStore.Get<TKey, TValue>(key);
            this.CheckFaults(Object.Equals(value, default(TValue)));
            return value;
        }
        public Boolean TryGetValue<TKey, TValue>(TKey key, out TValue value) => !CheckFaults(!dataStore.TryGetValue(key, out value));
        public bool Set<TKey, TValue>(TKey key, TValue value) => dataStore.Set(key, value);
        public bool Remove<TKey, TValue>(TKey key) => !CheckFaults(!dataStore.Remove<TKey, TValue>(key));

		#region IDataStoreIndex Cleaning
		/// <summary>
		/// <para>Counts a fault and cleans the indexes once too many faults have accumulated.</para>
		/// </summary>
		/// <param name="fault"></param>
		private bool CheckFaults(bool fault) {
            // A non-fault returns false at once, so callers that negate the result get back the
            // store's original success value.
            if (!fault) { return false; }
            CleanIndexesIfNeeed();
            return fault;
        }

        private IEnumerable<T> CheckFaults<T>(IEnumerable<T> flushedKeys) {
            if (flushedKeys != null && flushedKeys.Any()) { CleanIndexesIfNeeed(); }
            return flushedKeys;
        }

        /// <summary>
        /// If the count is already over the limit, it cleans without counting again. Otherwise it
        /// counts this fault under the lock and cleans once the new count passes the limit. With a
        /// limit of 100, faults 1 to 100 are only counted and the 101st triggers a clean.
        /// </summary>
        private void CleanIndexesIfNeeed() {
            if (this.faultCount > this.maxFaultCount) {
                lock (SyncRoot) {
                    // The count is checked again under the lock because another thread may have
                    // cleaned between the unlocked read and acquiring the lock.
                    if (this.faultCount > this.maxFaultCount) {
                        CleanIndexes();
                    }
                }
            } else {
                lock (SyncRoot) {
                    this.faultCount++;
                    if (this.faultCount > this.maxFaultCount)
                        CleanIndexes();
                }
            }
        }

        /// <summary>
        /// This runs only while CleanIndexesIfNeeed holds SyncRoot.
        /// </summary>
        private void CleanIndexes()
        {
            // Nothing terribly special here, we just call each index's clean method and zero the faultCount.
            foreach (IDataStoreIndex index in this.indexes) {
                index.Clean();
                this.faultCount = 0;
            }
        }
        #endregion

		#region bulk operations
        public IEnumerable<TKey> RemoveAll<TKey, TValue>(IEnumerable<TKey> keys) => dataStore.RemoveAll<TKey,TValue>(keys);
        #endregion

		public void FlushAll()
        {
            // The backing store is flushed first, then every index is reset and the fault count
            // restarts at zero under the lock.
            dataStore.FlushAll();
            lock (SyncRoot)
            {
                foreach (IDataStoreIndex dsi in this.indexes)
                {
                    dsi.Reset();
                }
                faultCount = 0;
            }
        }

    }
}
