using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Qualara.Threading
{
    /// <summary>
    /// Class to manage busy indicators where several sub-processes can be responsible for showing the busy state.
    /// </summary>
    /// <typeparam name="TKey">Type of key to use. This can be an enum constant for example.</typeparam>
    /// <example>
    /// enum BusyKeys { Web, Disk }
    /// 
    /// static void main(string[] args)
    /// {
    ///    var indicator = new BusyCounter<BusyKeys>();
    ///    indicator.BusyChanged += (sender, evnt) => { Console.WriteLine("  Busy " + string.Join(",", evnt.Keys.Select(k => k.ToString()).ToArray()) + " => " + evnt.IsBusy); };
    ///    DownloadData(indicator);
    /// }
    ///
    /// static void DownloadData(BusyCounter<BusyKeys> indicator)
    /// {
    ///    Console.WriteLine("Downloading data...");
    ///    using (indicator.SetBusy(BusyKeys.Web))
    ///    {
    ///       Console.WriteLine("  Downloading headers");
    ///       using (indicator.SetBusy(BusyKeys.Web))
    ///       {
    ///          // Download headers
    ///       }
    ///       Console.WriteLine("  Downloading content");
    ///       Thread.Sleep(100); // Simulate busy operations
    ///   }
    /// }
    /// </example>
    public class BusyCounter<TKey>
    {
        /// <summary>
        /// Event raised when the state of any key changes.
        /// </summary>
        public event EventHandler<BusyChangedEventArgs<TKey>> BusyChanged;

        /// <summary>
        /// Per-key nesting depth, also used as the lock object for every read and write. Keys that
        /// drop back to 0 keep their entry with value 0.
        /// </summary>
        private readonly IDictionary<TKey, int> counts;

        /// <summary>
        /// Constructor
        /// </summary>
        public BusyCounter()
        {
            counts = new Dictionary<TKey, int>();
        }

        /// <summary>
        /// Returns all keys that are currently marked as busy.
        /// </summary>
        public ICollection<TKey> AllBusyKeys { 
            get { 
                lock (counts) 
                    return counts.Where(kvp => kvp.Value > 0).Select(kvp => kvp.Key).ToList(); 
            } 
        }

        /// <summary>
        /// Registers a busy state for one or more keys.
        /// </summary>
        /// <param name="keys">The keys to apply the busy state to.</param>
        /// <returns>An object that should be disposed of after the busy state has finished to clear the busy state.</returns>
        public IDisposable SetBusy(params TKey[] keys)
        {
            // Collects only the keys that go from idle to busy in this call, so the event reports
            // each of them once.
            var wasNotBusy = new HashSet<TKey>();
            lock (counts)
            {
                foreach (var key in keys)
                {
                    int count;
                    // A missing key leaves count at 0, so the increment below stores 1. A
                    // duplicate key in the same call, e.g. SetBusy(Web, Web), raises Web by 2 but
                    // is added to the set once.
                    if (!counts.TryGetValue(key, out count) || count < 1)
                        wasNotBusy.Add(key);
                    count += 1;
                    counts[key] = count;
                }
            }
            // Raised after the lock is released, so handlers run without holding it and can query
            // this counter.
            if (wasNotBusy.Count > 0)
                OnBusyChanged(wasNotBusy, true); // Fire only once and only with the keys that weren't busy yet !
            // The disposable keeps the same keys array, so Dispose decrements each occurrence
            // once, duplicates included.
            return new CountsDisposable(this, keys);
        }

        /// <summary>
        /// Returns whether the key is currenly busy.
        /// </summary>
        /// <param name="key">The key to query</param>
        /// <returns>True whether the key is busy, false otherwise.</returns>
        public bool IsBusy(TKey key)
        {
            lock (counts)
            {
                int count;
                return counts.TryGetValue(key, out count) && count > 0;
            }
        }

        /// <summary>
        /// Returns whether any of the given keys is currently busy.
        /// </summary>
        /// <param name="keys">The keys to query</param>
        /// <returns>True if at least one key is busy, false otherwise.</returns>
        public bool AnyBusy(IEnumerable<TKey> keys)
        {
            // A null key list counts as nothing busy.
            if (keys == null)
                return false;
            lock (counts)
            {
                foreach (var key in keys)
                {
                    int count;
                    if (counts.TryGetValue(key, out count) && count > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reached only through CountsDisposable.Dispose. Only keys that reach 0 are reported, e.g.
        /// nested SetBusy(Web) twice: the inner dispose goes 2 to 1 with no event, the outer goes 1
        /// to 0 and raises BusyChanged(false).
        /// </summary>
        private void ClearBusy(IEnumerable<TKey> keys)
        {
            if (keys == null)
                return;
            var wasBusy = new HashSet<TKey>();
            lock (counts)
            {
                foreach (var key in keys)
                {
                    int count;
                    // A key that is already at 0 is traced and skipped, so counts never go
                    // negative.
                    if (!counts.TryGetValue(key, out count) || count == 0)
                    {
                        Trace.TraceError("Disposed of busy status for key {0}, but busy count was already 0 !", key);
                        continue;
                    }
                    count -= 1;
                    counts[key] = count;
                    if (count < 1)
                        wasBusy.Add(key);
                }
            }
            if (wasBusy.Count > 0)
                OnBusyChanged(wasBusy, false); // Fire only once and only with the keys that were actually busy!
        }

        /// <summary>
        /// Raises the BusyChanged event.
        /// </summary>
        /// <param name="keys">The key of the item that (is no longer) busy.</param>
        /// <param name="busy">True when the keys were busy, false if they are no longer busy.</param>
        protected virtual void OnBusyChanged(ICollection<TKey> keys, bool busy)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // a null delegate.
            var hndlr = BusyChanged;
            if (hndlr != null)
                hndlr(this, new BusyChangedEventArgs<TKey>(keys, busy));
        }

        /// <summary>
        /// Handle returned by SetBusy. Only its first Dispose releases the keys.
        /// </summary>
        private class CountsDisposable : IDisposable
        {
            private readonly BusyCounter<TKey> parent;
            private readonly TKey[] keys;
            private bool disposed;

            public CountsDisposable(BusyCounter<TKey> parent, TKey[] keys)
            {
                this.parent = parent;
                this.keys = keys;
                disposed = false;
            }

            public void Dispose()
            {
                // Repeated Dispose calls are no-ops, so the counts are not decremented twice.
                if (disposed)
                    return;
                parent.ClearBusy(keys);
                disposed = true;
            }
        }
    }

    /// <summary>
    /// Event arguments used to report a change to the busy state of a BusyCounter<TKey> class.
    /// </summary>
    /// <typeparam name="TKey">The type of the key used to identify the busy object.</typeparam>
    public class BusyChangedEventArgs<TKey> : EventArgs
    {
        /// <summary>
        /// The keys whose busy state changed
        /// </summary>
        public readonly ICollection<TKey> Keys;
        /// <summary>
        /// True if the keys are busy (but were not before), false if the keys are no longer busy (but were before).
        /// </summary>
        public readonly bool IsBusy;

        /// <summary>
        /// Returns the first key in the list of keys whose busy state changed.
        /// </summary>
        public TKey Key
        {
            get
            {
                // Returns default(TKey) when the key collection is null or empty.
                if (Keys != null && Keys.Count > 0)
                    return Keys.First();
                return default(TKey);
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="keys">The busy keys whose state changed.</param>
        /// <param name="isBusy">True if they became busy, false if they are no longer busy.</param>
        public BusyChangedEventArgs(ICollection<TKey> keys, bool isBusy)
        {
            Keys = keys;
            IsBusy = isBusy;
        }
    }
}
