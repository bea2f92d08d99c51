using Qualara.Exceptions;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Qualara.Threading
{
    public class UiTaskExecutor :
        IProgress<ProgressInfo>
    {
        public TaskScheduler TaskScheduler { get; private set; }

        public event EventHandler<TaskProgressEventArgs> ProgressReported;

        public UiTaskExecutor()
        {
            try
            {
                // This throws when the current thread has no synchronization context. In that case
                // callbacks run on thread-pool threads instead of the UI thread.
                TaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            }
            catch (InvalidOperationException e)
            {
                System.Diagnostics.Trace.TraceError(e.Message);
                TaskScheduler = TaskScheduler.Default;
            }
        }

        public UiTaskExecutor(TaskScheduler taskScheduler)
        {
            TaskScheduler = taskScheduler;
        }

        public UiTaskExecutor(Control parentControl)
        {
            Func<TaskScheduler> tst = TaskScheduler.FromCurrentSynchronizationContext;
            // The scheduler is captured on the control's UI thread, so this constructor can be
            // called from any thread once the control's handle exists.
            TaskScheduler = (TaskScheduler)parentControl.Invoke(tst);
        }

        public Task BeginInvoke(Action action)
        {
            return Task.Factory.StartNew(action,
                CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler);
        }

        public Task<TR> BeginInvoke<TR>(Func<TR> action)
        {
            return Task.Factory.StartNew(action,
                CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler);
        }

        public void Invoke(Action action)
        {
            // Calling this on the scheduler's own UI thread while that thread is blocked waits
            // forever, because the queued action can never run.
            using (var t = this.BeginInvoke(action))
            {
                try
                {
                    t.Wait();
                }
                catch (AggregateException ex)
                {
                    // A cancellation is not reported as an error, and the generic overload returns
                    // default(TR) for it.
                    if (ex.InnerExceptions.OfType<TaskCanceledException>().Any())
                        return; // cancel simply ends
                    // otherwise re-throw exceptions
                    if (ex.InnerExceptions.Count == 1)
                    {
                        var e = ex.InnerExceptions.First();
                        throw new QualaraException(e.Message, e);
                    }
                    throw new QualaraException(
                        "Multiple exceptions occurred during execution of a background task",
                        ex);
                }
            }
        }

        public TR Invoke<TR>(Func<TR> action)
        {
            using (var t = this.BeginInvoke(action))
            {
                try
                {
                    t.Wait();
                    return t.Result;
                }
                catch (AggregateException ex)
                {
                    if (ex.InnerExceptions.OfType<TaskCanceledException>().Any())
                        return default(TR); // cancel simply ends
                    // otherwise re-throw exceptions
                    if (ex.InnerExceptions.Count == 1)
                    {
                        var e = ex.InnerExceptions.First();
                        throw new QualaraException(e.Message, e);
                    }
                    throw new QualaraException(
                        "Multiple exceptions occurred during execution of a background task",
                        ex);
                }
            }
        }

        /// <summary>
        /// Execute the background operation on a background thread
        /// and any continuations (onCompletion, etc) on the thread
        /// initiating the background operation.  Uses TaskScheduler.Default.
        /// See http://stackoverflow.com/questions/5418824/taskscheduler-currentsynchronizationcontext-on-background-task
        /// </summary>
        /// <typeparam name="TA">The type of the input argumnent</typeparam>
        /// <typeparam name="TR">The result type of the background operation</typeparam>
        /// <param name="backgroundOperation">The potentially-long-running operation to execute</param>
        /// <param name="onComplete">Optional method, executes when when the background operation completes</param>
        /// <param name="onBusy">Optional method, executes twice.  Once with a true value at the beginning of the 
        /// backgroundOperation, once with a false value when the background operation completes</param>
        /// <param name="onError">Optional method, executed if an unhandled exception occurs in the background operation</param> 
        /// <param name="token">An optional cancellation token</param>
        /// <param name="arg">The input argument for the background operation</param>
        /// <returns>The task that is tracking the background opeation</returns>
        public Task ExecuteAsync<TA, TR>(
            Func<TA, TR> backgroundOperation,
            Action<TA, TR> onComplete,
            Action<bool> onBusy,
            Action<TA, Exception> onError,
            CancellationToken token,
            TA arg)
        {
            if (onBusy != null)
            {
                // Queued without waiting, so onBusy(true) runs on the scheduler's thread, possibly
                // after the work has already started.
                BeginInvoke(() =>
                {
                    onBusy(true);
                });
            }

            var t = Task.Factory.StartNew(
                (a) => backgroundOperation((TA)a),
                arg,
                token,
                TaskCreationOptions.DenyChildAttach,
                TaskScheduler.Default);

            Task s = t;

            if (onComplete != null)
            {
                // Every continuation depends on t, not on the one before it, so they are not
                // ordered relative to each other. Only the last one created is returned.
                s = t.ContinueWith(task => { onComplete(arg, task.Result); },
                        token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler);
            }

            if (onBusy != null)
            {
                // Runs whether t succeeds, fails or is cancelled, including when token is cancelled.
                s = t.ContinueWith(task => { onBusy(false); },
                    CancellationToken.None, TaskContinuationOptions.None, TaskScheduler);
            }

            if (onError != null)
            {
                // task.Exception is an AggregateException that wraps the original error.
                s = t.ContinueWith(task => { if (task.IsFaulted) onError(arg, task.Exception); },
                        token, TaskContinuationOptions.None, TaskScheduler);
            }
            return s;
        }

        public Task ExecuteAsync<TA, TR>(
            Func<TA, TR> backgroundOperation,
            Action<TA, TR> onComplete,
            Action<bool> onBusy,
            Action<TA, Exception> onError,
            TA arg)
        {
            return ExecuteAsync(backgroundOperation, onComplete, onBusy, onError,
                CancellationToken.None, arg);
        }

        public Task ExecuteAsync<TA, TR>(
            Func<TA, TR> backgroundOperation,
            Action<TA, TR> onComplete,
            Action<TA, Exception> onError,
            TA arg)
        {
            return ExecuteAsync(backgroundOperation, onComplete, null, onError,
                CancellationToken.None, arg);
        }

        public void ReportProgressAsync(Task task, ProgressInfo progress)
        {
            BeginInvoke(() =>
            {
                OnProgressReported(new TaskProgressEventArgs(task, progress));
            });
        }

        public void Report(ProgressInfo value)
        {
            // A null task marks progress reported through IProgress rather than for a particular
            // task.
            ReportProgressAsync(null, value);
        }

        protected virtual void OnProgressReported(TaskProgressEventArgs e)
        {
            // The handler list is copied once, so an unsubscribe on another thread cannot cause a
            // null reference here.
            ProgressReported?.Invoke(this, e);
        }
    }

    public class TaskProgressEventArgs : EventArgs
    {
        public readonly Task Task;
        public readonly ProgressInfo Progress;
        public TaskProgressEventArgs(Task task, ProgressInfo progress)
        {
            Task = task;
            Progress = progress;
        }
    }
}
