using Qualara.Threading;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    /// <summary>
    /// Helpers that build and queue UiTask instances on a QualaraTaskQueue.
    /// </summary>
    public static class QualaraTaskQueueExtensions
    {
        /// <summary>
        /// Enqueues a task that must run on the Ui thread.
        /// </summary>
        /// <param name="queue">The task queue to enqueue the task in.</param>
        /// <param name="workHandler">The work to perform. Parameters: Argument and Status.</param>
        /// <param name="progressHandler">Handles the progress. Parameters: Argument and ProgressInfo.</param>
        /// <param name="completeHandler">Handles the completion. Parameters: Argument and Result.</param>
        /// <param name="argument">The argument to pass to the work proceedure.</param>
        /// <param name="bucket">Bucket to put the task in, if any.</param>
        /// <param name="unique">True to only add the task if it wasn't present yet (as defined by its Equals method). 
        ///     False to add the task unconditionally.</param>
        /// <param name="inBackground">True to count the task queuing towards the ITaskManager.AreAllTasksComplete total, false to ignore it.</param>
        /// <returns>The queued task, or null if it was not added.</returns>
        public static UiTask<TArg, TResult> EnqueueUiTask<TArg, TResult>([NotNull] this QualaraTaskQueue queue,
                                                                         [NotNull] System.Func<TArg, ITaskStatus, TResult> workHandler,
                                                                         [CanBeNull] System.Action<TArg, ProgressInfo> progressHandler,
                                                                         [CanBeNull] System.Action<TArg, TResult> completeHandler, 
                                                                         TArg argument = default(TArg),
                                                                         IBucket bucket = null,
                                                                         bool unique = false,
                                                                         bool inBackground = true)
        {
            // Throws InvalidOperationException if QualaraTaskQueue.Initialize was not called.
            // Unique set here replaces the constructor default of true. No per-task error handler
            // is set, so errors reach only the queue's own error handling. DisplayName stays null,
            // so no progress is registered for the task.
            UiTask<TArg, TResult> task = new UiTask<TArg, TResult>(workHandler, progressHandler, completeHandler)
            {
                Args = argument,
                Unique = unique,
            };
            if (!queue.EnqueueTask(task, argument, inBackground, bucket))
                return null; // Not added because we specified unique=true, but the task is already in the queue !
            return task;
        }

    }
}
