/*
 * Batches key lookups from many callers into background loads and hands the results back on the UI
 * thread. LoadAsync answers what it can from the cache, queues a listener holding the missing
 * keys, and starts a queued task if none is running. load_Work then repeatedly merges the keys of
 * all queued listeners, loads what is still uncached, caches it, gives each listener its own items
 * and removes the listeners it served. The listener list, isRunning and the id counter are shared
 * by caller threads and the worker, and are guarded by SyncRoot. Queue, Bucket and SyncContext
 * must be set before LoadAsync.
 */
using Qualara;
using Qualara.Collections.Generic;
using Qualara.DataStore;
using Qualara.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace NorveRel.DataStore
{
    public abstract class BatchedObjectLoader<TKey, TItem> : IDisposable where TKey : IEquatable<TKey>
    {
        private readonly System.Collections.Generic.LinkedList<PendingListener> pendingListeners;
        /// <summary>
        /// True while a load_Work task is queued or running, which keeps LoadAsync from enqueueing
        /// a second one.
        /// </summary>
        bool isRunning;
        /// <summary>
        /// Incremented before each use, so Ids start at 1 and are unique per loader; the removal
        /// step in load_Work matches listeners by these Ids.
        /// </summary>
        long listenerId;

        protected BatchedObjectLoader()
        {
            listenerId = 0;
            pendingListeners = new System.Collections.Generic.LinkedList<PendingListener>();
            isRunning = false;
        }

        /// <summary>
        /// Called on the worker thread with uncached keys only. A key whose item is not returned is
        /// simply absent from every handler's result.
        /// </summary>
        protected abstract System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, TItem>> LoadItems(System.Collections.Generic.ICollection<TKey> keys);

        protected virtual bool TryGetFromCache(TKey key, out TItem item)
        {
            return DataStore.TryGetValue(key, out item);
        }

        protected virtual void AddToCache(TKey key, TItem item)
        {
            DataStore.Set(key, item);
        }

        public ITaskQueue Queue { get; set; }
        public IBucket Bucket { get; set; }
        public Qualara.DataStore.IDataStore DataStore { get; set; }
        public ISynchronizeInvoke SyncContext { get; set; }

        private readonly object SyncRoot = new object();

        /// <summary>
        /// whenDone runs on the UI thread. With waitForCompletion false it can run twice, first
        /// with cached items and later with loaded ones; with true it runs once. An empty keys
        /// collection never calls it.
        /// </summary>
        public void LoadAsync(System.Collections.Generic.ICollection<TKey> keys, System.Action<System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, TItem>>> whenDone, bool waitForCompletion = true)
        {
            System.Collections.Generic.IList<TKey> missingKeys;
            var collected = CollectFromCache(keys, out missingKeys);
            bool allInCache = missingKeys.Count == 0;

            // Example: keys {1,2,3} with only 1 cached. If waitForCompletion is true, nothing is
            // sent here and the later call gets 2, 3 and 1; if false, the handler gets 1 now and
            // 2, 3 later.
            if ((collected.Count > 0) && (!waitForCompletion || allInCache))
            {
                SyncContext.OnUiThread(() =>
                {
                    whenDone(collected);
                });
            }

            if (!allInCache)
            {
                // load_Work clears isRunning under this same lock when it finds no listeners. A
                // listener added just as the worker exits therefore either is seen by that worker
                // or starts a new task.
                lock (SyncRoot)
                {
                    // Register the next consumer to be served
                    pendingListeners.AddLast(new PendingListener(++listenerId, missingKeys, whenDone, collected, waitForCompletion));
                    if (!isRunning)
                    {
                        isRunning = true;
                        // start a load from a background thread and notify on the UI thread when ready
                        Queue.EnqueueTask(load_Work, load_Complete, default(QueueKey), Bucket);
                    }
                }
            }
        }

        /// <summary>
        /// Splits keys into cached pairs, which are returned, and keys still to load. Input order
        /// is kept.
        /// </summary>
        private IList<KeyValuePair<TKey, TItem>> CollectFromCache(ICollection<TKey> keys, out IList<TKey> keysToLoad)
        {
            var collected = new List<KeyValuePair<TKey, TItem>>(keys.Count);
            keysToLoad = new List<TKey>(keys.Count);

            foreach (var key in keys)
            {
                TItem result;
                if (TryGetFromCache(key, out result))
                {
                    collected.Add(new KeyValuePair<TKey, TItem>(key, result));
                    continue;
                }
                keysToLoad.Add(key);
            }
            return collected;
        }

        /// <summary>
        /// Runs on the queue's background thread and keeps serving batches until no listener is
        /// pending or the task is cancelled.
        /// </summary>
        private object load_Work(QueueKey arg, ITaskStatus status)
        {
            try
            {
            while (true)
            {
                // Listeners still pending stay queued and are served by the next task that a
                // LoadAsync call with uncached keys starts.
                if (status.IsCancelled())
                {
                    lock (SyncRoot)
                    {
                        isRunning = false;
                    }
                    return false;
                }

                // The set merges keys asked for by several listeners, so each key is loaded once
                // per batch.
                var pendingKeys = new HashSet<TKey>();
                var workListeners = new List<PendingListener>();
                
                lock (SyncRoot)
                {
                    if (pendingListeners.Count == 0)
                    {
                        isRunning = false;
                        return false;
                    }

                    // Gather consumers, keep serving them even if they are not at the head of the
                    // list because they might be able to complete while some keys are still loading.
                    foreach (var listener in pendingListeners)
                    {
                        workListeners.Add(listener);
                        pendingKeys.AddRange(listener.Keys);
                    }
                }

                // The size of each batch relates to the number of pending keys to load and does not
                // depend on the number of pending consumers.
                IList<TKey> mustLoadKeys;
                // The cache is checked again because another batch may have stored some keys since
                // their listener was queued.
                IList<KeyValuePair<TKey, TItem>> results = CollectFromCache(pendingKeys, out mustLoadKeys);

                if (mustLoadKeys.Count > 0)
                {
                    // Retrieve the items
                    var loadedItems = LoadItems(mustLoadKeys);

                    // Entirely loaded items
                    results.AddRange(loadedItems);

                    // Cache the items
                    foreach (var newItem in loadedItems)
                    {
                        AddToCache(newItem.Key, newItem.Value);
                    }
                }

                // Notify serviced consumers on the UI thread
                foreach (var workListener in workListeners)
                {
                    // A listener that waits also gets back the cached pairs found in LoadAsync.
                    // For keys {1,2} with 1 cached, its handler receives 2 from this batch plus 1.
                    var listener = workListener;
                    // The consumer may not need all the keys from this batch, keep just those we actually requested
                    var relevantItems = new List<KeyValuePair<TKey, TItem>>(results.Where(r => listener.Keys.Contains(r.Key)));
                    // Also wanted items can come from another batch, so keep them
                    if (workListener.WaitForCompletion)
                        relevantItems.AddRange(workListener.LoadedItems);
                    SyncContext.OnUiThread(() =>
                    {
                        listener.Handler(relevantItems);
                    });
                        }

                // Remove matching consumers, normally these consumers will also be the first consumers in the list and
                // no time will be wasted in removing them.
                lock (SyncRoot)
                {
                    // Listeners queued while this batch ran are not in workListeners, so they stay
                    // for the next loop iteration.
                    var node = pendingListeners.First;
                    while (node != null)
                    {
                        var next = node.Next;
                        if (workListeners.Any(n => object.Equals(n.Id, node.Value.Id)))
                        {
                            pendingListeners.Remove(node);
                        }
                        node = next;
                    }
                }
            }
            }
            catch
            {
                // Clearing isRunning before rethrowing lets a later LoadAsync start a new task;
                // pending listeners are kept.
                lock (SyncRoot)
                {
                    isRunning = false;
                }
                throw;
            }
        }

        private void load_Complete(QueueKey arg, object result)
        {
            
        }

        public void Dispose()
        {
            // Asks the queue to cancel tasks whose args are QueueKey, matching every one; a
            // running load_Work checks status.IsCancelled at the top of each batch.
            this.Queue.CancelByArgs<QueueKey>(key => true);
        }

        /// <summary>
        /// Holds one LoadAsync call: its missing keys, its handler, the pairs already found in the
        /// cache, and its wait flag.
        /// </summary>
        private class PendingListener
        {
            public readonly long Id;
            public readonly ICollection<TKey> Keys;
            public readonly Action<ICollection<KeyValuePair<TKey, TItem>>> Handler;
            public readonly ICollection<KeyValuePair<TKey, TItem>> LoadedItems;
            public readonly bool WaitForCompletion;

            public PendingListener(long id, ICollection<TKey> keys, Action<ICollection<KeyValuePair<TKey, TItem>>> handler, ICollection<KeyValuePair<TKey, TItem>> loadedItems, bool waitForCompletion)
            {
                this.Id = id;
                this.Keys = keys;
                this.Handler = handler;
                this.LoadedItems = loadedItems;
                this.WaitForCompletion = waitForCompletion;
            }
        }

        private struct QueueKey : IEquatable<QueueKey>
        {
            public bool Equals(QueueKey other)
            {
                return false;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;
                return obj is QueueKey && Equals((QueueKey)obj);
            }

            public override int GetHashCode()
            {
                return 0;
            }
        }
    }
}
