/*
 * A scheduled unit of work whose state, arguments, result and progress are guarded by one
 * ReaderWriterLock using the scheduler's timeout. Start hands a Created task to the scheduler, or
 * parks it as Blocked while the blocked flag is set; UnsafeUnblock clears the flag and starts it
 * again. Progress is posted through the AsyncOperation to raise ProgressReported. WhenDone,
 * WhenCancelled and WhenFailed subscribe a handler, or post it at once if that state is already
 * reached. Cancel changes the state and raises TaskCancelled without touching the running
 * delegate.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;

namespace Qualara.Threading
{
    public class QualaraTask : IQualaraTask
    {
        /// <summary>
        /// Not set by the constructor; the Progress setter and CanContinue post through it, so it
        /// must be assigned before progress is reported.
        /// </summary>
        internal AsyncOperation AsyncOperation { get; set; }

        /// <summary>
        /// Writer acquisitions nest on the same thread, and a reader request while holding the
        /// writer succeeds, which lets CanContinue read State and WhenDone read Result under the
        /// writer lock. A timeout throws ApplicationException.
        /// </summary>
        internal readonly ReaderWriterLock RwLock;
        internal readonly QualaraTaskScheduler scheduler;

        internal readonly IDictionary Dependencies;
        /// <summary>
        /// Cleared only by UnsafeUnblock; while set, Start parks the task in Blocked instead of
        /// scheduling it.
        /// </summary>
        private bool isBlocked;

        private TaskState state;
        private object args;
        private object result;

        //==== IProgress<>, ICancellableTask ====
        private ProgressInfo progressInfo;
        public TaskState State
        {
            get
            {
                RwLock.AcquireReaderLock(scheduler.Timeout);
                try
                {
                    return state;
                }
                finally
                {
                    RwLock.ReleaseReaderLock();
                }
            }
            set
            {
                RwLock.AcquireWriterLock(scheduler.Timeout);
                try
                {
                    state = value;
                }
                finally
                {
                    RwLock.ReleaseWriterLock();
                }
            }
        }
        public void Start()
        {
            RwLock.AcquireWriterLock(scheduler.Timeout);
            try
            {
                // Only a Created task starts, so a repeated Start, or a Start after cancellation,
                // does nothing.
                if (!TaskState.Created.Equals(state))
                {
                    return;
                }

                if (isBlocked)
                {
                    // UnsafeUnblock later resets this to Created and calls Start again.
                    state = TaskState.Blocked;
                    return;
                }

                // Runs under the writer lock, so other threads can't read or change this task's
                // fields until the scheduler call returns.
                scheduler.StartTask(this);
            }
            finally
            {
                RwLock.ReleaseWriterLock();
            }
        }

        public object Args
        {
            get
            {
                RwLock.AcquireReaderLock(scheduler.Timeout);
                try
                {
                    return args;
                }
                finally
                {
                    RwLock.ReleaseReaderLock();
                }
            }
            set
            {
                RwLock.AcquireWriterLock(scheduler.Timeout);
                try
                {
                    args = value;
                }
                finally
                {
                    RwLock.ReleaseWriterLock();
                }
            }
        }
        internal object Result
        {
            get
            {
                RwLock.AcquireReaderLock(scheduler.Timeout);
                try
                {
                    return result;
                }
                finally
                {
                    RwLock.ReleaseReaderLock();
                }
            }
            set
            {
                RwLock.AcquireWriterLock(scheduler.Timeout);
                try
                {
                    result = value;
                }
                finally
                {
                    RwLock.ReleaseWriterLock();
                }
            }
        }

        public bool IsCancelled()
        {
            // Goes through State, so it takes the reader lock.
            return State == TaskState.Cancelled;
        }

        public bool TryGetResult(out object value)
        {
            RwLock.AcquireReaderLock(scheduler.Timeout);
            try
            {
                // Reads the field directly because the reader lock is already held; a false return
                // leaves value null, including for Failed and Cancelled tasks.
                if (state != TaskState.Done)
                {
                    value = null;
                    return false;
                }
                value = result;
            }
            finally
            {
                RwLock.ReleaseReaderLock();
            }
            return true;
        }

        public bool Cancel()
        {
            RwLock.AcquireWriterLock(scheduler.Timeout);
            try
            {
                // Terminal states return false, so cancelling twice returns true and then false.
                switch (state)
                {
                    case TaskState.Cancelled:
                    case TaskState.Done:
                    case TaskState.Failed:
                        return false;

                    case TaskState.Created:
                    case TaskState.Blocked:
                    case TaskState.Running:
                        state = TaskState.Cancelled;
                        break;

                    default:
                        throw new InvalidOperationException("Unknown task state: "+state);
                }
            }
            finally
            {
                RwLock.ReleaseWriterLock();
            }
            // Handlers run synchronously on the cancelling thread after the lock is released, so
            // other threads aren't kept waiting on the lock while they run.
            OnTaskCancelled();
            return true;
        }

        public ProgressInfo Progress
        {
            get
            {
                RwLock.AcquireReaderLock(scheduler.Timeout);
                try
                {
                    return progressInfo;
                }
                finally
                {
                    RwLock.ReleaseReaderLock();
                }
            }
            set
            {
                RwLock.AcquireWriterLock(scheduler.Timeout);
                try
                {
                    progressInfo = value;
                    // The handler runs through the operation's synchronization context: on a UI
                    // context it runs later on that thread, and with the default context it runs
                    // on a thread-pool thread.
                    AsyncOperation.Post(x => OnProgressReported((ProgressInfo) x), value);
                }
                finally
                {
                    RwLock.ReleaseWriterLock();
                }
            }
        }

        public void SetProgress(int percent)
        {
            // Uses the default maximum of 100, so percent serves as both count and percentage.
            Progress = new ProgressInfo(percent);
        }

        public bool CanContinue(ProgressInfo progress)
        {
            if (progress == null)
            {
                // Null only polls cancellation, reading State under the reader lock, and posts
                // nothing.
                return State != TaskState.Cancelled;
            }
            RwLock.AcquireWriterLock(scheduler.Timeout);
            try
            {
                if (State == TaskState.Cancelled)
                {
                    return false;
                }

                // Written to the field rather than through Progress, so the value is posted once
                // below, after the lock is released.
                progressInfo = progress;
            }
            finally
            {
                RwLock.ReleaseWriterLock();
            }

            // The lambda captures progress, so the posted state argument is null and unused.
            AsyncOperation.Post(x => OnProgressReported(progress), null);
            return true;
        }

        public Exception Exception { get; internal set; }

        public DoWorkHandler DoWork { get { return doWork; } }
        private readonly DoWorkHandler doWork;
        #region Events
        protected event WorkCompletedHandler WorkCompleted;
        protected event TaskCancelledHandler TaskCancelled;
        protected event WorkFailedHandler WorkFailed;
        public event ProgressReportedHandler ProgressReported;

        #endregion

        #region Actions

        public IQualaraTask WhenDone(WorkCompletedHandler completedHandler)
        {
            RwLock.AcquireWriterLock(scheduler.Timeout);
            try
            {
                // Already Done: the handler is posted at once with the stored result instead of
                // being subscribed.
                if (TaskState.Done.Equals(state))
                {
                    // Reading Result here takes the reader lock while the writer lock is held,
                    // which ReaderWriterLock allows on the same thread.
                    AsyncOperationManager.CreateOperation(this)
                        .PostOperationCompleted(r => completedHandler(this, r), Result);
                    return this;
                }

                WorkCompleted += completedHandler;
                return this;
            }
            finally
            {
                RwLock.ReleaseWriterLock();
            }
        }

        public IQualaraTask WhenCancelled(TaskCancelledHandler cancelledHandler)
        {
            RwLock.AcquireWriterLock(scheduler.Timeout);
            try
            {
                if (TaskState.Cancelled.Equals(state))
                {
                    // Already Cancelled: the handler is posted at once instead of being
                    // subscribed.
                    AsyncOperationManager.CreateOperation(this).PostOperationCompleted(o => cancelledHandler(this), null);
                    return this;
                }

                TaskCancelled += cancelledHandler;
                return this;
            }
            finally
            {
                RwLock.ReleaseWriterLock();
            }
        }

        public IQualaraTask WhenFailed(WorkFailedHandler failedHandler)
        {
            RwLock.AcquireWriterLock(scheduler.Timeout);
            try
            {
                if (TaskState.Failed.Equals(state))
                {
                    // Already Failed: the stored Exception becomes the completion state and is
                    // handed to the handler.
                    AsyncOperationManager.CreateOperation(this).PostOperationCompleted(e => failedHandler(this, (Exception) e),Exception);
                    return this;
                }

                WorkFailed += failedHandler;
                return this;
            }
            finally
            {
                RwLock.ReleaseWriterLock();
            }
        }

        public void OnTaskCancelled()
        {
            var handler = TaskCancelled;
            // Copies the delegate first, so a concurrent unsubscribe can't clear it between the
            // check and the call.
            if (handler != null) handler(this);
        }

        public void OnWorkCompleted(object result)
        {
            var handler = WorkCompleted;
            if (handler != null) handler(this, result);
        }

        public void OnWorkFailed(Exception exception)
        {
            var handler = WorkFailed;
            if (handler != null) handler(this, exception);
        }

        public void OnProgressReported(ProgressInfo progressinfo)
        {
            var handler = ProgressReported;
            if (handler != null)
            {
                handler(this, progressinfo);
            }
        }


        #endregion
        /// <summary>
        /// Neither state nor AsyncOperation is set here; Dependencies starts empty.
        /// </summary>
        internal QualaraTask(QualaraTaskScheduler scheduler, DoWorkHandler doWork, object args, bool isBlocked)
        {
            this.scheduler = scheduler;
            this.args = args;
            this.doWork = doWork;
            this.isBlocked = isBlocked;
            RwLock = new ReaderWriterLock();
            Dependencies = new System.Collections.Generic.Dictionary<object, object>();
        }

        internal void UnsafeUnblock()
        {
            // Takes no lock itself; Start below takes the writer lock. The flag is cleared even
            // when the task isn't Blocked, so a task unblocked before its first Start is scheduled
            // normally.
            isBlocked = false;
            if (!TaskState.Blocked.Equals(state))
            {
                return;
            }
            // Reset to Created first, because Start ignores every other state.
            state = TaskState.Created;
            Start();
        }

        public void Report(ProgressInfo value)
        {
            Progress = value;
        }
    }
}
