namespace EvtaTo.Search.SolrSearch
{
    using System.Collections.Concurrent;

    using Qualara.IO;

    /// <summary>
    /// Wrapper for IEnumerable parameter passed to threaded sorl search methods.
    /// Waits until qualifiersItems.MoveNext() will return all items from origin collection.
    /// </summary>
    /// <remarks>
    /// Maximal count of items in memory... 100000 is in about 200MB of RAM.
    /// Bigger the number => more RAM memory...
    /// Smaller the number => more operations in add to collection thread.
    /// </remarks>
    class QueueThread<T> : System.IDisposable
    {
        /// <summary>
        /// Upper bound on items held in the queue at once; when it is full, the producer thread
        /// blocks in Add until GetItems takes an item.
        /// </summary>
        const int ITEMS_IN_MEMORY_COUNT = 100000;

        private BlockingCollection<T> Queue { get; set; }
        public IMessageLogger Logger { get; set; }
        private bool IsDisposed = false;
        private System.Threading.Thread qualItemsThread;
        private System.Collections.Generic.IEnumerable<T> qualifiersItems;

        /// <summary>
        /// Starts a foreground producer thread immediately, so enumeration of qualifiers begins
        /// before GetItems is called; Dispose must be called or the process can stay alive while
        /// the thread runs.
        /// </summary>
        public QueueThread(System.Collections.Generic.IEnumerable<T> qualifiers, int itemsInMemory = ITEMS_IN_MEMORY_COUNT)
        {
            this.qualifiersItems = qualifiers;
            this.Queue = new BlockingCollection<T>(new ConcurrentQueue<T>(), itemsInMemory);
            this.qualItemsThread = new System.Threading.Thread(() =>
            {
                try
                {
                    foreach (T i in this.qualifiersItems)
                    {
                        // Checked once per item, so a producer blocked in Add on a full queue does
                        // not see this until space frees up or Add throws.
                        if (this.IsDisposed) return;
                        this.Queue.Add(i);
                    }
                }
                catch (System.InvalidOperationException)
                {
                    // Add throws once Dispose has completed or disposed the queue.
                    if (this.IsDisposed == false) throw;
                }
                finally
                {
                    // Skipped after Dispose because Dispose itself completes and then disposes the
                    // queue; calling CompleteAdding on a disposed collection would throw here.
                    if (this.IsDisposed == false) this.Queue.CompleteAdding();
                }
            })
            { IsBackground = false };
            this.qualItemsThread.Start();
        }

        /// <summary>
        /// Get items for thread from queue that is filled by thread in constructor.
        /// </summary>
        public System.Collections.Generic.IEnumerable<T> GetItems()
        {
            // Single consumer loop; ends when the producer has completed and the queue is drained,
            // or when the queue was completed or disposed underneath it.
            while (true)
            {
                if (this.IsDisposed) break;
                T item;
                try
                {
                    // IsCompleted is true only after CompleteAdding and once the queue is empty,
                    // so remaining items are still yielded after the producer finishes.
                    if (this.Queue.IsCompleted) break;
                    else if (this.Queue.TryTake(out item, System.Threading.Timeout.Infinite) == false) break;
                }
                catch (System.InvalidOperationException) { break; }
                catch (System.OperationCanceledException) { break; }
                // Yield sits outside the try because C# does not allow yield return inside a try
                // block that has catch clauses.
                yield return item;
            }
        }

        public void Dispose()
        {
            if (this.IsDisposed) return;
            this.IsDisposed = true;
            bool canBeDisposed = false;
            if (this.qualItemsThread != null)
            {
                // Completes adding so a producer blocked in Add is released, then waits up to 5 seconds
                // for it; if it is still enumerating, the source enumerable is not disposed.
                this.Queue.CompleteAdding();
                if (this.qualItemsThread.Join(5000)) canBeDisposed = true;
                else this.Logger?.WriteLine(MessageType.Error, "Thread with collecting qualifiers can not be stopped correctly.");
                this.qualItemsThread = null;
            }
            else canBeDisposed = true;
            if (canBeDisposed)
            {
                this.Queue.CompleteAdding();
                (this.qualifiersItems as System.IDisposable)?.Dispose();
            }
            // Disposed even when the producer did not stop, so that thread may later fail on Add
            // against a disposed queue.
            this.Queue.Dispose();
        }

    }
}
