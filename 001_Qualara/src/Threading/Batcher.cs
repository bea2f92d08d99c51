/*
 * Collects items added from any thread and hands them in groups to a callback on one background
 * thread. Add appends to a shared list under a lock and signals the loop. The loop waits until
 * something is queued, then waits a little longer so more items can gather, swaps the list out and
 * calls the handler outside the lock. A group goes out early once the list reaches the batch size
 * or Flush is called, and Dispose stops intake and ends the loop.
 */
using System.Collections.Generic;
using System.Threading;
using System;
namespace Qualara.Threading
{
    public class Batcher<T> : IDisposable
        {
            /// <summary>
            /// Replaced with a fresh list on every swap, so the list given to the handler is never
            /// written to by Add again.
            /// </summary>
            private IList<T> requests;
            private readonly object SyncRoot = new object();
            private readonly int batchSize;
            public long BatchLifespanMillis { get; set; }

            private readonly Thread updateThread;
            /// <summary>
            /// Ends the lifespan wait early. As an AutoResetEvent, a Set made while the loop is not
            /// waiting stays pending and ends the next wait at once.
            /// </summary>
            private readonly AutoResetEvent updateGate;
            /// <summary>
            /// Set on every Add; many Sets made before the loop waits collapse into one wake-up.
            /// </summary>
            private readonly AutoResetEvent notEmptyGate;
            private bool isRunning;

            private readonly Action<ICollection<T>> batchHandler;

            public readonly string Name;

            public Batcher(Action<ICollection<T>> batchHandler, int batchSize, 
                long batchLifespanMillis = 50, string name = null)
            {
                this.isRunning = true;
                this.batchSize = batchSize;
                this.BatchLifespanMillis = batchLifespanMillis;
                this.batchHandler = batchHandler;
                this.requests = new List<T>();
                this.Name = name;
                this.updateGate = new AutoResetEvent(false);
                this.notEmptyGate = new AutoResetEvent(false);
                this.updateThread = new Thread(UpdateLoop)
                {
                    IsBackground = true,
                    Name = name ?? $"{nameof(Batcher<T>)}.{nameof(UpdateLoop)}"
                };
                this.updateThread.Start();
            }

            private void UpdateLoop()
            {
                while (true)
                {
                    try
                    {
                        this.notEmptyGate.WaitOne();
                        // Timeout and signal are treated alike. Example: with batchSize 3 and
                        // lifespan 50 ms, the first Add wakes the loop, and the batch goes out
                        // after 50 ms or as soon as the third Add arrives.
                        this.updateGate.WaitOne(TimeSpan.FromMilliseconds(this.BatchLifespanMillis));
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    IList<T> batch;
                    lock (this.SyncRoot)
                    {
                        // Once Dispose has cleared the flag, items still queued here are not
                        // passed to the handler.
                        if (!this.isRunning)
                        {
                            break;
                        }
                        batch = this.requests;
                        this.requests = new List<T>();
                    }

                    if ((batch != null) && (batch.Count > 0))
                    {
                        this.batchHandler(batch);
                    }
                }
            }

            public void Add(T item)
            {
                lock (this.SyncRoot)
                {
                    if (!this.isRunning)
                    {
                        return;
                    }
                    this.requests.Add(item);
                    this.notEmptyGate.Set();
                    if (this.requests.Count >= this.batchSize)
                    {
                        this.updateGate.Set();
                    }
                }
            }

            public void Flush()
            {
                this.updateGate.Set();
            }

            public void Dispose()
            {
                lock (this.SyncRoot)
                {
                    this.isRunning = false;
                }
                // Both gates are set because the loop may be blocked in either wait.
                this.updateGate.Set();
                this.notEmptyGate.Set();
                this.updateThread.Join(TimeSpan.FromMilliseconds(this.BatchLifespanMillis * 2));
                this.updateGate.Dispose();
                this.notEmptyGate.Dispose();
            }

        }  // public class Batcher<T>
}
