/*
 * Yields items of T from a subclass's Parse override, in one of two modes. Without background
 * mode, GetItems runs Parse lazily on the caller's thread. After RunInBackground, a worker thread
 * pushes the items into a concurrent queue, and GetItems spins on that queue until the worker has
 * finished and the queue is empty. The flags are int fields written through Interlocked.Exchange
 * so that both threads see the changes. Worker exceptions are kept and only surface through
 * ThrowExceptionIfNeeded. Cancel, and so Dispose, stops further enqueuing and drains the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Qualara.Exceptions;

namespace NorveRel.DataParsers
{
    public class BackgroundStreamParser<T> : IDisposable
    {
        protected Stream stream;
        private ConcurrentQueue<T> queue;

        private int canceled;
        /// <summary>
        /// Starts at 1, so a parser that has never run in the background counts as finished.
        /// </summary>
        private int finished = 1;
        private int multithreading;

        protected bool QueueIsEmpty => queue.IsEmpty;

        private bool IsCanceled
        {
            get => canceled == 1;
            set => Interlocked.Exchange(ref canceled, value ? 1 : 0);
        }

        private bool IsFinished
        {
            // Both parts are needed: items the worker queued before it finished are still handed
            // out before GetItems stops.
            get => finished == 1 && queue.IsEmpty;
            set => Interlocked.Exchange(ref finished, value ? 1 : 0);
        }

        private bool IsMultithreading
        {
            get => multithreading == 1;
            set => Interlocked.Exchange(ref multithreading, value ? 1 : 0);
        }

        private bool IsExceptionCaught => ReturnedException != null;
        public Exception ReturnedException;

        public BackgroundStreamParser(Stream stream = null)
        {
            this.stream = stream;
            queue = new ConcurrentQueue<T>();
            IsCanceled = false;
            IsFinished = true;
            IsMultithreading = false;
        }

        public IEnumerable<T> GetItems()
        {
            if (IsMultithreading)
            {
                while (!IsFinished)
                {
                    if (queue.TryDequeue(out var item))
                        yield return item;
                }
            }
            else
            {
                if (stream == null)
                    throw new QualaraProgrammerException("Stream should exist for parsing in the main thread");
                // In this mode Parse runs lazily on the caller's thread, one step per item the
                // caller pulls.
                foreach (var crsItem in Parse())
                {
                    yield return crsItem;
                }
            }
        }

        public void RunInBackground()
        {
            // These flags are set before the thread starts. A GetItems call made right after this
            // then uses queue mode and does not stop at once as already finished.
            IsFinished = false;
            IsMultithreading = true;
            Thread backThread = new Thread(() => ParseInBackground());
            backThread.Start();
        }

        protected virtual IEnumerable<T> Parse()
        {
            return Enumerable.Empty<T>();
        }

        private void ParseInBackground()
        {
            try
            {
                foreach (var crsItem in Parse())
                {
                    // Add returns false once Cancel has run, and that ends the worker loop early.
                    if (!Add(crsItem))
                        break;
                }
            }
            catch (Exception e)
            {
                // Catching here keeps an unhandled exception off the worker thread, which in .NET
                // would end the process. Finish below still runs, so a consumer waiting in
                // GetItems stops.
                ReturnedException = e;
            }
            Finish();
        }
        
        protected virtual bool Add(T result)
        {
            if (IsCanceled)
                return false;
            // Outside background mode nothing is queued, because the item reaches the caller
            // directly through Parse's enumeration.
            if (IsMultithreading)
                queue.Enqueue(result);
            return true;
        }

        public void ThrowExceptionIfNeeded()
        {
            if (IsExceptionCaught)
                throw ReturnedException;
        }

        private void Finish()
        {
            IsFinished = true;
        }

        private void ClearQueue()
        {
            // Loops until the queue is empty and the finished flag is set. Cancel sets that flag
            // just before it calls this.
            while (queue.TryDequeue(out _) || !IsFinished) { }
        }
        
        public void Cancel()
        {
            IsCanceled = true;
            IsFinished = true;
            ClearQueue();
        }

        public void Dispose()
        {
            Cancel();
        }
    }
}
