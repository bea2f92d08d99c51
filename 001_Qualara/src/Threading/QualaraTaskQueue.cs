/*
 * Extends the task queue with a process-wide UI synchronization target, an ordered list of task
 * errors and optional progress tracking. Initialize stores the target once, and UiTask
 * construction reads it and throws while it is null. Errors from the TaskError event are appended
 * under a reader-writer lock with rising order numbers, which callers pass to RemoveError. Tasks
 * with a DisplayName are registered with ProgressTracker when queued and removed on completion,
 * cancellation or error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Qualara.Threading
{
    public class QualaraTaskQueue : TaskQueue
    {
        private static readonly object SyncLock = new object();

        private readonly IList<ErrorInfo> errors;
        private long errorOrderNo;
        private readonly ReaderWriterLockSlim errorLock;

        public ProgressTracker ProgressTracker { get; set; }

        public static void Initialize(ISynchronizeInvoke mainForm)
        {
            lock (SyncLock)
            {
                // Repeating Initialize with the same target does nothing, while a different target
                // after the first one throws.
                if (SyncContext == mainForm)
                    return;
                if (SyncContext != null)
                    throw new InvalidOperationException("Main form was already set !");
                SyncContext = mainForm;
            }
        }

        public static ISynchronizeInvoke SyncContext { get; set; }

        public QualaraTaskQueue(int threadCount = -1)
            : base(threadCount)
        {
            errors = new List<ErrorInfo>();
            errorOrderNo = 0;
            errorLock = new ReaderWriterLockSlim();
            // Routes the queue's TaskError event into the error list kept below.
            TaskError += OnTaskError;
        }

        private void OnTaskError(object args, Exception ex)
        {
            using (errorLock.AcquireWrite("QualaraTaskQueue.HandleTaskError"))
            {
                try
                {
                    // Order numbers start at 1 and keep rising across RemoveError and ClearErrors,
                    // so each one stays unique.
                    errorOrderNo++;
                    errors.Add(new ErrorInfo
                    {
                        OrderNo = errorOrderNo,
                        ArgsType = args == null ? null : args.GetType(),
                        ArgsString = args == null ? null : args.ToString(),
                        ErrorMessage = ex == null ? null : ex.Message,
                        Exception = ex
                    });
                }
                    // ReSharper disable EmptyGeneralCatchClause
                catch { }
                // ReSharper restore EmptyGeneralCatchClause
            }
        }

        public IList<ErrorInfo> GetTaskErrors()
        {
            // Returns a copy taken under the read lock, so callers can enumerate it while new
            // errors are added.
            using (errorLock.AcquireRead("QualaraTaskQueue.GetTaskErrors"))
                return errors.ToList();
        }

        public bool RemoveError(long orderNo)
        {
            using (errorLock.AcquireWrite("QualaraTaskQueue.RemoveError"))
            {
                // Order numbers are unique, so at most one entry matches; false means it was
                // already removed or never existed.
                for (int i = errors.Count - 1; i >= 0; i--)
                    if (errors[i].OrderNo == orderNo)
                    {
                        errors.RemoveAt(i);
                        return true;
                    }
                return false;
            }
        }

        public void ClearErrors()
        {
            using (errorLock.AcquireWrite("QualaraTaskQueue.ClearErrors"))
                errors.Clear();
        }

        protected override void OnTaskQueued(IWorkTaskInfo task, object argument)
        {
            // Only tasks with a non-empty DisplayName get a progress entry, and RemoveProgress
            // applies the same test.
            if (ProgressTracker != null && task != null && !string.IsNullOrEmpty(task.DisplayName))
                ProgressTracker.RegisterTask(task, task.DisplayName, 100);
        }

        protected override void OnTaskComplete(IWorkTaskInfo task, object argument)
        {
            // The base handler runs before the progress entry is removed; the cancel and error
            // overrides follow the same order.
            base.OnTaskComplete(task, argument);
            RemoveProgress(task);
        }

        protected override void OnTaskCancelled(IWorkTaskInfo task, object argument)
        {
            base.OnTaskCancelled(task, argument);
            RemoveProgress(task);
        }

        protected override void OnTaskError(IWorkTaskInfo task, object argument, Exception exception)
        {
            base.OnTaskError(task, argument, exception);
            RemoveProgress(task);
        }

        private void RemoveProgress(IWorkTaskInfo task)
        {
            if (ProgressTracker != null && task != null && !string.IsNullOrEmpty(task.DisplayName))
                ProgressTracker.RemoveTask(task);
        }
    }
}
