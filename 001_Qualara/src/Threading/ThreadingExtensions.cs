/*
 * Offers reader-writer lock helpers that return Locker objects, a background task running on its
 * own thread with status, progress and cooperative cancellation, an in-place parallel quicksort, a
 * parallel map over a collection, and timed execution on a separate thread. In
 * QualaraBackgroundTask, Start moves Pending to Running and launches a thread running DoWork,
 * which stores the result or the error under SyncRoot. Cancel only sets a status the worker must
 * poll through IsCancelled or CanContinue. Wait and Result join the thread and rethrow any stored
 * error.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Qualara.Threading
{
    /// <summary>
    /// Utility methods for multithreading. A few other useful methods from other languages.
    /// </summary>
    public static class ThreadingExtensions
    {
        internal const bool DEBUG = false;
        internal static readonly log4net.ILog LOG;

        static ThreadingExtensions()
        {
            // Reads the log4net settings from the application configuration; the static
            // constructor runs once, before the first use of any static member of this class.
            log4net.Config.XmlConfigurator.Configure();
            LOG = log4net.LogManager.GetLogger(typeof(ThreadingExtensions));
        }

        public static Locker AcquireRead(this ReaderWriterLockSlim rwLock, string lockName)
        {
            // EnterReadLock blocks until the lock is held; the Locker then receives the lock, its
            // mode and the name.
            rwLock.EnterReadLock();
            return new Locker(rwLock, Locker.Mode.READ, lockName);
        }

        public static Locker AcquireWrite(this ReaderWriterLockSlim rwLock, string lockName)
        {
            rwLock.EnterWriteLock();
            return new Locker(rwLock, Locker.Mode.WRITE, lockName);
        }

        public static Locker AcquireUpgradeableRead(this ReaderWriterLockSlim rwLock, string lockName)
        {
            rwLock.EnterUpgradeableReadLock();
            return new Locker(rwLock, Locker.Mode.UPGRADE, lockName);
        }

        public class QualaraBackgroundTask<TA, TR>
            : IBackgroundTask<TR>, ICancellableTask, IProgress<ProgressInfo>
        {
            /// <summary>
            /// Report and CanContinue write this property, not the progress field below.
            /// </summary>
            public ProgressInfo Progress { get; set; }

            /// <summary>
            /// Guards status, result, error and thread across the worker thread and callers.
            /// </summary>
            private readonly object SyncRoot = new object();
            private Thread thread;
            private readonly BackgroundWorkHandler<TA, TR> func;
            Exception error;
            private readonly TA arg;
            TR result;
            ProgressInfo progress;
            private BackgroundTaskStatus status;

            public QualaraBackgroundTask(BackgroundWorkHandler<TA, TR> func, TA arg)
            {
                this.func = func;
                this.arg = arg;
                this.result = default(TR);
                this.thread = new Thread(DoWork);
                // A background thread does not keep the process alive at exit.
                this.thread.IsBackground = true;
                this.progress = null;
                this.status = BackgroundTaskStatus.Pending;
            }

            public void Start()
            {
                lock (SyncRoot)
                {
                    // Status is set before the thread starts so that DoWork's Completed check sees
                    // Running.
                    status = BackgroundTaskStatus.Running;
                    thread.Start();
                }
            }

            void DoWork()
            {
                try
                {
                    // The task passes itself as the progress and cancellation handle, so func can
                    // poll IsCancelled or CanContinue.
                    var v = func(arg, this);
                    lock (SyncRoot)
                    {
                        // The result is stored even after a cancel; e.g. Cancel during func leaves
                        // status Cancelled while Result still returns v.
                        result = v;

                        // do not change the status if extra
                        // information has been added
                        if (status == BackgroundTaskStatus.Running)
                            status = BackgroundTaskStatus.Completed;
                    }
                }
                catch (Exception e)
                {
                    lock (SyncRoot)
                    {
                        this.error = e;
                        // Failed replaces any earlier status, including Cancelled.
                        status = BackgroundTaskStatus.Failed;
                    }
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Report(ProgressInfo value)
            {
                Progress = value;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool IsCancelled()
            {
                return status == BackgroundTaskStatus.Cancelled;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Cancel()
            {
                lock (SyncRoot)
                {
                    // Completed, Failed or already Cancelled tasks return false; success only
                    // changes status and does not stop the thread.
                    if (status == BackgroundTaskStatus.Running ||
                        status == BackgroundTaskStatus.Pending )
                    {
                        status = BackgroundTaskStatus.Cancelled;
                        return true;
                    }
                    return false;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool CanContinue(ProgressInfo p)
            {
                // For worker loops: false once cancelled, otherwise records a non-null progress
                // and returns true.
                if (status == BackgroundTaskStatus.Cancelled)
                    return false;
                if (p != null)
                    Progress = p;
                return true;
            }

            public TR Result
            {
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get
                {
                    // Blocks until the worker ends; a stored failure surfaces here as
                    // AggregateException.
                    Wait();
                    return result;
                }
            }

            public BackgroundTaskStatus TaskStatus => status;
            public Exception Error => error;

            /// <summary>
            /// A timeout of 0 or less waits without limit; false means the thread is still running.
            /// The join runs outside the lock so Cancel and DoWork are not blocked meanwhile.
            /// </summary>
            public bool Wait(int timeoutMillis = 0)
            {
                Thread t;
                lock (SyncRoot)
                {
                    // A null thread means an earlier Wait already joined it, so this returns at
                    // once but still rethrows the recorded error on every call.
                    if (thread == null)
                    {
                        if (error != null)
                        {
                            throw new AggregateException(error.Message, error);
                        }
                        return true;
                    }
                    t = thread;
                }
                if (timeoutMillis > 0)
                {
                    if (!t.Join(timeoutMillis))
                        return false;
                }
                else
                {
                    t.Join();
                }
                lock (SyncRoot)
                {
                    thread = null;
                    if (error != null)
                    {
                        throw new AggregateException(error.Message, error);
                    }
                }
                return true;
            }
        }

        public static void ParallelSort<T>(this T[] array) where T : IComparable<T>
        {
            // For an empty array right is -1, so the right > left test makes this a no-op.
            QuicksortParallel(array, 0, array.Length - 1);
        }

        public const int SEQUENTIAL_THRESHOLD = 2048;

        private static void QuicksortSequential<T>(T[] arr, int left, int right) where T : IComparable<T>
        {
            if (right > left)
            {
                var pivot = Partition(arr, left, right);
                QuicksortSequential(arr, left, pivot - 1);
                QuicksortSequential(arr, pivot + 1, right);
            }
        }

        private static void QuicksortParallel<T>(T[] arr, int left, int right) where T : IComparable<T>
        {
            if (right > left)
            {
                // E.g. left 0, right 2047 gives 2047 < 2048 and a sequential sort; right 2048 goes
                // parallel.
                if (right - left < SEQUENTIAL_THRESHOLD)
                {
                    QuicksortSequential(arr, left, right);
                }
                else
                {
                    var pivot = Partition(arr, left, right);
                    // Both halves exclude the pivot and never overlap, so they are sorted
                    // concurrently without locks.
                    Parallel.Invoke(
                        () => QuicksortParallel(arr, left, pivot - 1),
                        () => QuicksortParallel(arr, pivot + 1, right));
                }
            }
        }

        private static void Swap<T>(T[] arr, int i, int j)
        {
            var temp = arr[i];
            arr[i] = arr[j];
            arr[j] = temp;
        }

        private static int Partition<T>(T[] arr, int low, int high) where T : IComparable<T>
        {
            var middle = (high + low) / 2;
            var pivot = arr[middle];
            // The middle element is the pivot and is parked at low, so the loop scans low+1..high
            // and wallIndex marks the last slot holding items placed left.
            Swap(arr, low, middle);
            int wallIndex = low;
            bool sendEqualLeft = false;
            for (int i = low + 1; i <= high; i++)
            {
                // Items less than the pivot move left of the wall; items equal to it alternate
                // between the two sides.
                int cmp = arr[i].CompareTo(pivot);
                // Short-circuiting toggles sendEqualLeft only for equal items, so with pivot 5 and
                // items 5,5,5 the first goes left, the second stays right and the third goes left,
                // spreading duplicates over both sides.
                if (cmp < 0 || (cmp == 0 && (sendEqualLeft = !sendEqualLeft)))
                {
                    wallIndex++;
                    Swap(arr, i, wallIndex);
                }
            }
            // Moving the pivot to the wall leaves smaller or equal items before it and larger or
            // equal ones after; its index is returned.
            Swap(arr, low, wallIndex);
            return wallIndex;
        }

        /// <summary>
        /// Parallelized function execution of all elements in 
        /// a collection and return the results in a list.
        /// </summary>
        /// <typeparam name="TA">The type of input arguments</typeparam>
        /// <typeparam name="TR">The result type of the operation</typeparam>
        /// <param name="arguments">Collection of arguments to process</param>
        /// <param name="body">Function to call for each element</param>
        /// <param name="status">Cancellable task handler (for progress/cancellation)</param>
        /// <returns>A list of results for each input</returns>
        public static ICollection<TR> ParallelExecute<TA, TR>(
            this ICollection<TA> arguments,
            Func<TA, ICancellableTask, TR> body,
            ICancellableTask status = null,
            int maxDegreeOfParallelism = -1)
        {
            if (arguments == null)
                return null;

            // E.g. 8 processors give 7 workers; 1 processor gives 1, never 0.
            if (maxDegreeOfParallelism <= 0)
                maxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1);

            var results = new ConcurrentBag<ICollection<TR>>();

            if (arguments.Count > 0)
            {
                // With thread-local state each worker appends to its own list without locking and
                // hands it to the concurrent bag when finished.
                Parallel.ForEach(arguments,
                    new ParallelOptions { MaxDegreeOfParallelism = maxDegreeOfParallelism },
                    () => new List<TR>(), // each worker thread has its own list
                    (args, loopState, list) =>
                    {
                        // Cancellation is checked before each item; Stop prevents new iterations
                        // but keeps finished results, so a cancelled run returns a partial list.
                        if (status != null && status.IsCancelled())
                        {
                            loopState.Stop();
                            return list;
                        }

                        if (loopState.IsStopped)
                            return list;
                        list.Add(body.Invoke(args, status));
                        return list;
                    },
                    list => results.Add(list)); // add the result of worker thread
            }

            // The order of the flattened results is not tied to the order of arguments; an empty
            // input gives an empty list.
            return results
                .SelectMany(l => l)
                .ToList();
        }

        /// <summary>
        /// Execute a method with a given timeout.  An exception is thrown
        /// if the timeout expires.
        /// </summary>
        /// <typeparam name="T">The return type of the method to invoke</typeparam>
        /// <param name="func">The method to invoke</param>
        /// <param name="timeoutMillis">How long to wait for a result</param>
        /// <returns></returns>
        public static T ExecuteWithTimeout<T>(this Func<T> func, int timeoutMillis)
        {
            // func runs on a new, non-background thread; on timeout that thread is not stopped and
            // keeps running. Passing Timeout.Infinite (-1) to Join waits without limit.
            var wrapped = new TimeoutWorker<T>(func);
            var thread = new Thread(wrapped.Work);
            thread.Start();
            if (thread.Join(timeoutMillis))
            {
                // An exception from func is wrapped in TargetInvocationException, with the
                // original as inner exception.
                if (wrapped.InnerException != null)
                    throw new TargetInvocationException(
                        wrapped.InnerException.Message,
                        wrapped.InnerException);
                return wrapped.ReturnValue;
            }

            throw new TimeoutException(
                "Timed out waiting for " + timeoutMillis + " ms");
        }

        public static void ExecuteWithTimeout(this Action action, int timeoutMillis)
        {
            // The Action is wrapped in a Func<bool> so that the generic overload does the work.
            ExecuteWithTimeout(() => { action(); return true; }, timeoutMillis);
        }

        private class TimeoutWorker<T>
        {
            public Exception InnerException { get; private set; }
            public T ReturnValue { get; private set; }

            public readonly Func<T> func;
            public TimeoutWorker(Func<T> func)
            {
                this.func = func;
                this.InnerException = null;
            }

            public void Work()
            {
                try
                {
                    // These properties are written on the worker thread and read by the caller
                    // only after Join has returned.
                    ReturnValue = func();
                }
                catch (Exception ex)
                {
                    InnerException = ex;
                }
            }
        }

        /// <summary>
        /// Execute a method with a timeout, and run a fallback method if the timeout expires
        /// </summary>
        /// <typeparam name="T">The return type of the method to invoke</typeparam>
        /// <param name="func">The method to invoke</param>
        /// <param name="timeoutMillis">How long to wait for a result</param>
        /// <param name="timeoutEnabled">A fallback method, executed if
        /// the timeout elapses</param>
        /// <returns></returns>
        public static T ExecuteWithTimeout<T>(
            this Func<T> func,
            int timeoutMillis,
            ITimeoutEnabled timeoutEnabled)
        {
            try
            {
                // Only TimeoutException is caught; on timeout HandleTimeout runs and default(T) is
                // returned, e.g. null or 0, while other exceptions propagate.
                return func.ExecuteWithTimeout(timeoutMillis);
            }
            catch (TimeoutException)
            {
                timeoutEnabled.HandleTimeout();
                return default(T);
            }
        }

        public static IBackgroundTask<TR> ExecuteInBackground<TA, TR>(
            BackgroundWorkHandler<TA, TR> func, TA arg)
        {
            var task = new QualaraBackgroundTask<TA, TR>(func, arg);
            // The task is started before it is returned, so callers receive it already Running.
            task.Start();
            return task;
        }
    }
}
