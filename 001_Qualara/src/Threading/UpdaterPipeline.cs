using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Qualara.Common;
using Qualara.IO;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    /// <summary>
    /// Pipeline processor by multiple threads which have three steps:
    ///   1. Input items are loaded by a single thread.
    ///   2. Loaded items are optionally computed by multiple threads.
    ///   3. Computed items (or loaded items, when there is no compute step) are passed to the update threads.
    /// </summary>
    /// <typeparam name="TArg">Parameter provided to start pipeline</typeparam>
    /// <typeparam name="TLoaded">Loaded item type</typeparam>
    /// <typeparam name="TComputed">Computed item type</typeparam>
    public class UpdaterPipeline<TArg, TLoaded, TComputed>
    {
        /// <summary>
        /// Each queue element is a whole batch, so the QueueCount bound limits batches in flight,
        /// not single items.
        /// </summary>
        private BlockingCollection<IList<TLoaded>> computeQueue;
        private BlockingCollection<IList<TComputed>> updateQueue;

        // Number of compute threads; default to processor count minus one
        public int ComputeThreadCount { get; set; }

        // Number of update threads; defaults to a single updater to avoid conflicts
        public virtual int UpdateThreadCount { get; set; }

        public delegate IEnumerable<TLoaded> LoadHandler(TArg arg);

        [NotNull]
        protected LoadHandler loadHandler;

        public delegate TComputed ComputeHandler(TLoaded item);

        protected ComputeHandler computeHandler;

        public delegate void UpdateHandler(TComputed item);

        [NotNull]
        protected UpdateHandler updateHandler;

        // Number of items to put in a batch; default 400
        public int BatchCount { get; set; }

        // Approximate number of estimated bytes to put in a batch; default 100MB
        public long BatchSizeBytes { get; set; }

        // Allowed queue counts
        public int QueueCount { get; set; }

        private IList<Thread> computeThreads;
        private IList<Thread> updateThreads;

        // Error logging
        [CanBeNull]
        public IErrorLogger ErrorLogger { get; set; }

        // Abort pipeline on errors
        public bool AbortOnError { get; set; }

        // First error that aborted the pipeline; Run throws it once every thread has ended
        private volatile Exception abortError;

        protected UpdaterPipeline()
        {
            // Leaves one core for the loading thread; the Math.Max keeps at least one compute
            // thread on a single-core machine.
            ComputeThreadCount = Math.Max(Environment.ProcessorCount - 1, 1);
            UpdateThreadCount = 1;
            BatchCount = 400;
            QueueCount = 10;
            BatchSizeBytes = 100*1024*1024;

            // Default is to log errors to console
            ErrorLogger = new ConsoleErrorLogger();
            AbortOnError = true;
        }

        public UpdaterPipeline([NotNull] LoadHandler loadHandler, 
                               [CanBeNull] ComputeHandler computeHandler, 
                               [NotNull] UpdateHandler updateHandler) : this()
        {
            this.loadHandler = loadHandler;
            this.computeHandler = computeHandler;
            this.updateHandler = updateHandler;
        }

        public virtual void Run(TArg arg)
        {
            abortError = null;

            // First create the queues and threads
            if (computeHandler != null)
            {
                // Bounded by QueueCount, so Add blocks the loader when compute threads fall
                // behind, which caps memory to about QueueCount batches.
                computeQueue = new BlockingCollection<IList<TLoaded>>(new ConcurrentQueue<IList<TLoaded>>(), QueueCount);
                computeThreads = new Thread[ComputeThreadCount];
                for (var i = 0; i < computeThreads.Count; ++i)
                    computeThreads[i] = new Thread(ComputeWork);
            }
            
            updateQueue = new BlockingCollection<IList<TComputed>>(new ConcurrentQueue<IList<TComputed>>(), QueueCount);
            updateThreads = new Thread[UpdateThreadCount];
            for (var i = 0; i < updateThreads.Count; ++i)
                updateThreads[i] = new Thread(UpdateWork);

            // Then run the threads
            foreach (var thread in updateThreads)
                thread.Start();

            // computeThreads is null only when no compute handler was given on the first run; the
            // loaded batches then go straight to the update queue.
            if (computeThreads != null)
                foreach (var thread in computeThreads)
                    thread.Start();

            // Finally, run the load handler until pipeline ends, wait for update threads to finish
            LoadWork(arg);

            // All compute threads must finish before the update queue is completed, since each one
            // may still add a final partial batch in its finally block.
            if (computeThreads != null)
                foreach (var thread in computeThreads)
                    thread.Join();
            
            // Only the loader completes the update queue when there is no compute step; with a
            // compute step it is completed here, after the compute threads have joined.
            updateQueue.CompleteAdding();

            foreach (var thread in updateThreads)
                thread.Join();

            // Safe to dispose here only because every thread that touches the queues has been
            // joined.
            updateQueue.Dispose();
            computeQueue?.Dispose();

            if (abortError != null)
                throw new AggregateException(abortError.Message, abortError);
        }

        private void LoadWork(TArg arg)
        {
            IEnumerable<TLoaded> loaded = null;
            try
            {
                loaded = loadHandler(arg);
            }
            catch (Exception ex)
            {
                ErrorLogger?.LogError("Error starting pipeline", ex);
                // Rethrown after the queues are completed, so the started threads leave Take
                // and finish.
                CompleteQueues();
                throw;
            }

            try
            {
                using (var iter = loaded.GetEnumerator())
                {
                    // Current batch being prepared
                    long batchSizeBytes = 0;
                    List<TLoaded> batch = new List<TLoaded>();

                    while(abortError == null && iter.MoveNext())
                    {
                        var current = iter.Current;

                        // Items that don't implement ISizeAware add nothing to the byte estimate,
                        // so only BatchCount closes their batch.
                        if (current is ISizeAware sizeAware)
                            batchSizeBytes += sizeAware.EstimatedSizeBytes;

                        batch.Add(current);

                        // Consider this batch ready and start a new one
                        if (batchSizeBytes >= BatchSizeBytes || batch.Count >= BatchCount)
                        {
                            if (computeQueue != null)
                                computeQueue.Add(batch);
                            else
                                updateQueue.Add((IList<TComputed>) batch); // Skip compute

                            batchSizeBytes = 0;
                            // A new list is needed because the old one is now owned by a consumer
                            // thread.
                            batch = new List<TLoaded>();
                        }
                    }

                    // If there are any items left from last batch, put it on the queue
                    if (batch.Count > 0)
                    {
                        if (computeQueue != null)
                            computeQueue.Add(batch);
                        else
                            updateQueue.Add((IList<TComputed>) batch); // Skip compute
                    }

                    // No more items, inform compute/update threads so they terminate after processing on the queues
                    if (computeQueue != null)
                        computeQueue.CompleteAdding();
                    else
                        updateQueue.CompleteAdding();
                }
            }
            catch (Exception ex)
            {
                // The queues are completed here so the consumer threads do not keep waiting in Take.
                ErrorLogger?.LogError("Error starting pipeline", ex);
                CompleteQueues();
                throw;
            }
            finally
            {
                (loaded as IDisposable)?.Dispose();
            }
        }

        private void CompleteQueues()
        {
            computeQueue?.CompleteAdding();
            if (computeThreads != null)
                foreach (var thread in computeThreads)
                    thread.Join();
            updateQueue.CompleteAdding();
        }

        protected virtual void ComputeWork()
        {
            // The output batch lives across input batches, so partial results from several loaded
            // batches are merged before the flush.
            List<TComputed> batch = new List<TComputed>();

            try
            {
                while (true)
                {
                    IList<TLoaded> computeList;
                    try
                    {
                        // Take throws InvalidOperationException once the queue is marked complete
                        // and empty; that is the normal exit signal.
                        computeList = computeQueue.Take(); // Could throw at completion
                    }
                    catch (InvalidOperationException)
                    {
                        // Completion
                        break;
                    }

                    // Current update batch size being prepared
                    long updateBatchSize = 0;

                    foreach (var loaded in computeList)
                    {
                        // After an abort the batches left are only taken off the queue, so the
                        // loader is not blocked
                        if (abortError != null)
                            break;

                        TComputed computed;
                        try
                        {
                            computed = computeHandler(loaded);

                            // add to batch
                            batch.Add(computed);

                            if (computed is ISizeAware sizeAware)
                            {
                                updateBatchSize += sizeAware.EstimatedSizeBytes;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger?.LogError($"Error handling loaded item " + loaded, ex);
                            if (AbortOnError)
                            {
                                abortError = abortError ?? ex;
                                break;
                            }
                            continue;
                        }

                        // At max batch size, add compute batch to update queue
                        if (updateBatchSize >= BatchSizeBytes || batch.Count >= BatchCount)
                        {
                            // Blocks when the update queue holds QueueCount batches, which in turn
                            // slows the compute threads.
                            updateQueue.Add(batch);

                            updateBatchSize = 0;
                            batch = new List<TComputed>();
                        }
                    }
                }         
            }

            finally
            {
                // If there are any items left from last batch, put it on the queue
                if (batch.Count > 0)
                    updateQueue.Add(batch);
            }
        }

        protected virtual void UpdateWork()
        { 
            while (true)
            {
                IList<TComputed> updateList;
                try
                {
                    updateList = updateQueue.Take();  // Could throw at completion
                }
                catch (InvalidOperationException)
                {
                    // Completion
                    break;
                }

                foreach (var computed in updateList)
                {
                    if (abortError != null)
                        break;

                    try
                    {
                        updateHandler(computed);
                    }
                    catch (Exception ex)
                    {
                        ErrorLogger?.LogError($"Error updating computed item " + computed, ex);
                        // As with compute, this aborts the pipeline: no further items are updated
                        // and Run throws the error.
                        if (AbortOnError)
                        {
                            abortError = abortError ?? ex;
                            break;
                        }
                    }
                }
            }
        }
    }
}
