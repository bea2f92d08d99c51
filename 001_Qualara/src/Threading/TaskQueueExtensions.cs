using System;
using System.Threading;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    /// <summary>
    /// Shorthand overloads over ITaskQueue.EnqueueTask, plus a blocking enqueue-and-wait.
    /// </summary>
    public static class TaskQueueExtensions
    {
        /// <summary>
        /// Queues a preconfigured work task. Shorter syntax than when passing all enqueue arguments manually.
        /// </summary>
        /// <param name="queue">The task queue to enqueue the task in.</param>
        /// <param name="task">The preconfigured work task.</param>
        /// <param name="argument">The arguments to pass to the progress and complete handlers.</param>
        /// <param name="bucket">Optional bucket to queue the task in.</param>
        /// <returns>True if the task was enqueued, false otherwise.</returns>
        public static bool EnqueueTask([NotNull] this ITaskQueue queue,
                                       [NotNull] IWorkTaskInfo task,
                                       object argument = null,
                                       IBucket bucket = null)
        {
            // Always passes true for the third argument, the same default the UiTask overload
            // uses.
            return queue.EnqueueTask(task, argument, true, bucket);
        }

        /// <summary>
        /// Queues a work task with a work and complete handler. Shorter syntax than when providing a WorkTaskInfo manually.
        /// </summary>
        /// <param name="queue">The task queue to enqueue the task in.</param>
        /// <param name="workHandler">The work to perform.</param>
        /// <param name="completeHandler">The code to execute when the work has been completed.</param>
        /// <param name="argument">The input arguments to pass to the worker, progress and reporting delegates.</param>
        /// <param name="bucket">Optional bucket to queue the task in.</param>
        /// <returns>The configured work task info object.</returns>
        public static WorkTaskInfo<TArg, TResult> EnqueueTask<TArg, TResult>([NotNull] this ITaskQueue queue, 
                                                                             [NotNull] Func<TArg, ITaskStatus, TResult> workHandler, 
                                                                             Action<TArg, TResult> completeHandler, 
                                                                             TArg argument = default(TArg),
                                                                             IBucket bucket = null)
        {
            // The EnqueueTask result is not returned. With the default unique=true, an equal task
            // already queued means this one is not added, and the caller still gets it back.
            WorkTaskInfo<TArg, TResult> task = new WorkTaskInfo<TArg, TResult>(workHandler, null, completeHandler)
            {
                Args = argument,
            };
            queue.EnqueueTask(task, argument, true, bucket);
            return task;
        }

        /// <summary>
        /// Creates a 'bucket' of controlled work. Pass a bucket to the enqueue methods to limit the concurrency of those queued calls.
        /// </summary>
        /// <param name="queue">The task queue to create the bucket in.</param>
        /// <param name="maxThreads">Maximum number of concurrent threads that can work from the bucket.</param>
        /// <param name="name">Optional name to assign to the bucket.</param>
        /// <param name="createUserData">Optional function to call to create bucket-attached user data.</param>
        /// <returns>Configured bucket object</returns>
        public static IBucket CreateBucket(this ITaskQueue queue, int maxThreads, string name = null, [CanBeNull] Func<object> createUserData = null)
        {
            return queue.CreateBucket(maxThreads, name, createUserData);
        }

        /// <summary>
        /// Enqueues a task just like EnqueueTask, but waits for it to complete.
        /// </summary>
        /// <typeparam name="TArg">The type of the input argument.</typeparam>
        /// <typeparam name="TResult">The type of result returned by the task.</typeparam>
        /// <param name="queue">The task queue to enqueue the task in.</param>
        /// <param name="task">Delegate that does the acutal work.</param>
        /// <param name="argument">Argument to pass into the task.</param>
        /// <param name="timeoutMillis">Timeout in milliseconds to indicate how long to wait at most for the task to complete before throwing a timeout exception.</param>
        /// <param name="bucket">Optional bucket to queue the task in.</param>
        /// <returns>True when the task was completed or false when the task could not be enqueued because it is not unique.</returns>
        public static bool EnqueueAndWait<TArg, TResult>(
            this ITaskQueue queue,
            WorkTaskInfo<TArg, TResult> task,
            TArg argument,
            int timeoutMillis,
            IBucket bucket = null)
        {
            // The gate exists only for this call and is disposed on return, timeout included.
            using (var gate = new ManualResetEvent(false))
            {
                // The queue receives this copy, not the caller's task, so uniqueness is judged on
                // the copy. DisplayName is not copied, so QualaraTaskQueue registers no progress
                // for it.
                WorkTaskInfo<TArg, TResult> waitTask = new WorkTaskInfo<TArg, TResult>(
                    task.WorkHandler, 
                    task.ProgressHandler, 
                    (a, r) =>
                    {
                        // Set in finally so the waiting thread is released even if the caller's
                        // handler throws; that exception still propagates to whoever invoked the
                        // handler.
                        try
                        {
                            task.CompleteHandler?.Invoke(a, r);
                        }
                        finally
                        {
                            SignalGate(gate); // Signal complete in any case
                        }
                    },
                    (a, e) =>
                    {
                        try
                        {
                            task.ErrorHandler?.Invoke(a, e);
                        }
                        finally
                        {
                            SignalGate(gate); // Signal complete in any case
                        }
                    },
                    task.SyncContext,
                    task.Unique,
                    a =>
                    {
                        try
                        {
                            task.CancelHandler?.Invoke(a);
                        }
                        finally
                        {
                            SignalGate(gate); // Signal complete in any case
                        }
                    }
                );
                if (queue.EnqueueTask(waitTask, argument, true, bucket))
                {
                    // Timeout.Infinite (-1) waits forever; other negative values make WaitOne
                    // throw ArgumentOutOfRangeException. Throwing does not remove or cancel the
                    // queued task.
                    if (!gate.WaitOne(timeoutMillis))
                        throw new TimeoutException("Timeout of " + timeoutMillis + "ms expired while waiting for the task" + task + " to execute.");
                    return true;
                }
                return false;
            }
        }

        private static void SignalGate(ManualResetEvent gate)
        {
            try
            {
                gate.Set();
            }
            catch (ObjectDisposedException)
            {
                // The waiting call has already returned and disposed the gate.
            }
        }
    }
}
