using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Common
{
    /// <summary>
    /// Provides a Least-Recently-Used caching mechanism.
    /// Every time an item is added to the cache, it causes the entire cache
    /// to reevaluate which of its least-recently-used items to remove,
    /// after crossing a threshold. Retrieving an item marks it as recently used.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class ObjectCache<TKey, TValue> : IFlushable
    {
        /// <summary>
        /// The maximum amount of items contained in this cache.
        /// </summary>
        private int maxItems;

        /// <summary>
        /// The cache name.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The maximum amount of items allowed in the lookup.
        /// More than this amount in the cache causes the removal of the
        /// least-recently used item.
        /// The maximum no of items contained in this cache
        /// </summary>
        public int MaxItems
        {
            get
            {
                lock (SyncRoot)
                {
                    return this.maxItems;
                }
            }

            set
            {
                lock (SyncRoot)
                {
                    if (this.maxItems == value)
                    {
                        return;
                    }

                    this.maxItems = value;
                    // Shrinking the limit evicts entries immediately, while the lock is held.
                    this.DeleteUnUsedIfNecessary();
                }
            }
        }

        public readonly object SyncRoot = new object();

        private readonly IDictionary<TKey, CachedItem> cache;
        private List<KeyValuePair<TKey, CachedItem>> cacheList;

        private class CachedItem
        {
            public DateTime Usage;
            public readonly TValue Value;

            public CachedItem(TValue value, DateTime usage)
            {
                this.Value = value;
                this.Usage = usage;
            }
        }

        /// <summary>
        /// Constructs an instance of a caching object.
        /// </summary>
        /// <param name="name">The cache name.</param>
        /// <param name="maxItems">
        /// The maximum amount of key-value pairs that could reside in the cache.
        /// </param>
        public ObjectCache([JetBrains.Annotations.NotNull] string name, int maxItems = 4)
        {
            this.cache = new Dictionary<TKey, CachedItem>();
            this.cacheList = null;

            this.Name = name;
            this.maxItems = maxItems;
        }

        /// <summary>
        /// The cache itself. If the operations are successful (e.g. TryGetValue returns true,
        /// the usage time is set and the object is marked as most recently used)
        /// </summary>
        [JetBrains.Annotations.NotNull]
        public virtual TValue this[TKey ind]
        {
            get
            {
                lock (SyncRoot)
                {
                    CachedItem item;
                    if (this.cache.TryGetValue(ind, out item))
                    {
                        item.Usage = DateTime.UtcNow;
                        return item.Value;
                    }

                    // A missing key returns default(TValue) even though the member is annotated
                    // NotNull.
                    return default(TValue);
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    // Room is made before inserting: eviction continues until Count + 1 fits.
                    // Overwriting an existing key can still evict another entry.
                    this.DeleteUnUsedIfNecessary();
                    var item = new CachedItem(value, DateTime.UtcNow);
                    this.cache[ind] = item;
                    // Any insert invalidates the sorted snapshot so that the next eviction
                    // rebuilds it from the dictionary.
                    cacheList = null;
                }
            }
        }

        /// <summary>
        /// Removes the least-recently used items until
        /// the cache reaches the desired size.
        /// <seealso cref="maxItems" />.
        /// </summary>
        private void DeleteUnUsedIfNecessary()
        {
            // This is read through MaxItems, which locks SyncRoot again. That is possible because
            // Monitor locks are re-entrant on the same thread.
            if(this.MaxItems == 0)
            {
                // In the special case of zero maximum, we always clear everything immediately
                this.cache.Clear();
                this.cacheList = null;
            }
            else if(this.cache.Count + 1 > this.MaxItems) 
            {
                if(this.cacheList == null)
                {
                    this.cacheList = this.cache.ToList();
                }
                // The list is sorted newest first, so the least recently used entries are removed
                // from the tail. Usage refreshed by reads is picked up because the items are
                // shared references.
                this.cacheList.Sort((a, b)=>b.Value.Usage.CompareTo(a.Value.Usage)); // sorting in descending order for usages.
                // The limit leaves one free slot for the coming insert, so after PutAll the cache
                // holds at most MaxItems - 1 items.
                while(this.cache.Count + 1 > this.MaxItems)
                {
                    var item = this.cacheList[this.cacheList.Count-1];
                    this.cache.Remove(item.Key);
                    this.cacheList.RemoveAt(this.cacheList.Count - 1);
                }
            }

            GC.Collect();
        }


        /// <summary>
        /// Retrieves the value corresponding to the given
        /// <c>key</c> whenever the key exists,
        /// and marks it as most recently used.
        /// </summary>
        /// <param name="key">The key to match.</param>
        /// <param name="value">The value to return.</param>
        /// <returns>
        /// <c>true</c> when the key is in the cache.
        /// </returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (SyncRoot)
            {
                CachedItem item;
                if (cache.TryGetValue(key, out item))
                {
                    item.Usage = DateTime.UtcNow;
                    value      = item.Value;
                    return true;
                }

                value = default(TValue);
                return false;
            }
        }

        public void PutAll(IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            // Local time is used here while the other paths use UtcNow, so in usage order these
            // entries can appear older or newer than they really are.
            DateTime dt = DateTime.Now;
            lock (SyncRoot)
            {
                // NOTE: This will take only the first MaxItems, not more. To enforce this limit,
                // make MaxItems much higher than the actual amount of objects to hold. This prevents
                // insertion of a large batch of items and trying to shrink the cache set.
                foreach (var item in items.Take(MaxItems))
                {
                    this.cache[item.Key] = new CachedItem(item.Value, dt);
                }

                cacheList = null;
                DeleteUnUsedIfNecessary();
            }
        }

        public IList<TValue> GetValues()
        {
            lock (SyncRoot)
            {
                return this.cache.Values.Select(item => item.Value).ToList();
            }
        }

        /// <summary>
        /// Returns the amount of items in the cache.
        /// </summary>
        public int Count
        {
            get
            {
                lock (SyncRoot)
                {
                    return this.cache.Count;
                }
            }
        }

        /// <summary>
        /// Removes the value for the corresponding key.
        /// </summary>
        /// <param name="key">Key identifying which value to remove.</param>
        /// <returns><c>true</c> if successful.</returns>
        public bool Remove(TKey key)
        {
            lock (SyncRoot)
            {
                return this.cache.Remove(key);
            }
        }

        /// <summary>
        /// Removes all data in the cache.
        /// </summary>
        public void Flush()
        {
            lock (SyncRoot)
            {
                // cacheList is not cleared here. A later eviction that reuses it could remove keys
                // that are no longer present, which is harmless for Remove.
                this.cache.Clear();
            }
        }
    }
}
