using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Qualara.DataStore;
using Qualara.GUI;
using JetBrains.Annotations;

namespace Qualara.Threading {
    /// <summary>
    /// A handy task executor, which can run only a single task of this type at any given time.
    /// 
    /// Note that it uses a variation on the WeakDelegate Pattern
    /// to allow using an anonymous method or lambda as a callback (since we don't actually handle any events),
    /// while still keeping track of this object's lifetime.
    /// </summary>
    /// <typeparam name="TA">Type of the single argument to the task's function</typeparam>
    /// <typeparam name="TR">Type of the result of the task's function</typeparam>
    public class SingleTaskExecutor<TA, TR> : ICancellableTask, IProgress<ProgressInfo>, IDisposable {
        /// <summary>
        /// Takes a single argument and returns a single result. This is the background operation
        /// that will be performed by this task executor.
        /// </summary>
        private readonly Func<TA, TR> backgroundOperation;

        /// <summary>
        /// Action to execute after a result is received by this task.
        /// </summary>
        private readonly Action<TA, TR> completionHandler;

        /// <summary>
        /// Action to execute if there was an error executing this task.
        /// </summary>
        private Action<TA, Exception> errorHandler;
        
        /// <summary>
        /// Action to execute when the busy state changes
        /// </summary>
        private readonly Action<bool> busyStateHandler;

        private readonly WeakReference<IComponent> parentControl;

        private readonly object SyncRoot = new object();
        
        private CancellationTokenSource tokenSource;

        private Task task;
        
        private TA currentArgument;

        private UiTaskExecutor uiTaskExecutor;

        private Control _syncContext;

        /// <summary>
        /// Constructor - initializes the task with the handlers that provide task's functionality.
        /// </summary>
        public SingleTaskExecutor([NotNull] Func<TA, TR> backgroundOperation, [CanBeNull] Action<TA, TR> completionHandler, [CanBeNull] Action<TA, Exception> errorHandler, Action<bool> busyStateHandler, [CanBeNull] IComponent parentControl = null, IDataStore dataStore = null) {
            this.backgroundOperation = backgroundOperation;
            this.completionHandler = completionHandler;
            this.errorHandler = errorHandler;
            this.busyStateHandler = busyStateHandler;
            this.DataStore = dataStore;

            tokenSource = null;
            task = null;

            AlwaysExecute = false;

            if (parentControl != null) {
                this.parentControl = new WeakReference<IComponent>(parentControl);
                // The disposer holds only a weak reference, so the parent control's Disposed
                // subscription does not keep this executor alive.
                parentControl.Disposed += new WeakHandleDisposer(this).ParentControl_Disposed;
            }
        }


        /// <summary>
        /// Constructor - initializes the task with the handlers that provide task's functionality.
        /// </summary>
        public SingleTaskExecutor([NotNull] Func<TA, TR> backgroundOperation, [CanBeNull] Action<TA, TR> completionHandler, Action<bool> busyStateHandler, [CanBeNull] IComponent parentControl = null, IDataStore dataStore = null)
            : this(backgroundOperation, completionHandler, null, busyStateHandler, parentControl, dataStore) {
        }

        /// <summary>
        /// Constructor - initializes the task with the handlers that provide task's functionality.
        /// </summary>
        public SingleTaskExecutor([NotNull] Func<TA, TR> backgroundOperation, [CanBeNull] Action<TA, TR> completionHandler, Control spinner, [CanBeNull] IComponent parentControl = null, IDataStore dataStore = null)
            : this(backgroundOperation, completionHandler, null, v => spinner.Visible = v, parentControl, dataStore) {
        }

        /// <summary>
        /// Constructor - initializes the task with the handlers that provide task's functionality.
        /// Automatically shows/hides the spinner while the task is running.
        /// </summary>
        public SingleTaskExecutor([NotNull] Func<TA, TR> backgroundOperation, [CanBeNull] Action<TA, TR> completionHandler, TransparentSpinnerOverlay spinner, [CanBeNull] IComponent parentControl = null, IDataStore dataStore = null)
            : this(backgroundOperation, completionHandler, null, v => spinner.Visible = v, parentControl, dataStore) {
        }

        /// <summary>
        /// Constructor - initializes the task with minimal information
        /// </summary>
        public SingleTaskExecutor([NotNull] Func<TA, TR> backgroundOperation, [CanBeNull] Action<TA, TR> completionHandler, [CanBeNull] IComponent parentControl = null, IDataStore dataStore = null)
            : this(backgroundOperation, completionHandler, null, null, parentControl, dataStore) {
        }

        /// <summary>
        /// If a task is currently running, cancels it
        /// </summary>
        public bool Cancel() {
            var cancelled = false;
            // this must be set 1st, since if we're progress tracking, we would
            // end up getting the default value in OnCancelled(arg), which would
            // be the wrong task to remove from the tracker.
            var arg = default(TA);
            // The tracker and argument are captured inside the lock so the removal and the
            // Cancelled event, which run outside it, refer to the task that was actually
            // cancelled.
            ProgressTracker tracker = null;

            lock (this.SyncRoot) {
                if (task != null && !task.IsCanceled && tokenSource != null && !tokenSource.IsCancellationRequested) {
                    tokenSource.Cancel();
                    arg = currentArgument;
                    tracker = this.ProgressTracker;
                    cancelled = true;
                    // clean-up
                    currentArgument = default(TA);
                    // Clearing the argument means a later Execute with the same argument is no
                    // longer treated as a repeat and will run again.
                    task = null;
                }
            }

            if (cancelled) {
                // The tracker and event are called outside the lock so their handlers can call
                // back into this executor without deadlocking.
                tracker?.RemoveTask(arg);
                OnCancelled(arg);
            }

            return cancelled;
        }

        /// <summary>
        /// If another task is not currently running, spawns the new task.
        /// </summary>
        public void Execute(TA arg, bool useCache = false, Control syncContext = null) {
            // An explicit syncContext wins; otherwise the parent is used, but only if it is still
            // alive and is a Control.
            if (syncContext == null && parentControl != null && parentControl.TryGetTarget(out var parent))
                syncContext = parent as Control;

            UiTaskExecutor executor;
            Task newTask;

            lock (this.SyncRoot) {
                // A stored context differing from the supplied one rebuilds the UI executor. While
                // SyncContext is still null it is never assigned, so the executor is only created
                // once, without a control.
                if (SyncContext != null && SyncContext != syncContext) {
                    SyncContext = syncContext;
                    SetSyncContext(SyncContext);
                }
                else if (uiTaskExecutor == null) {
                    SetSyncContext(SyncContext);
                }

                // A repeat of the running argument is ignored unless AlwaysExecute is set or the
                // argument equals default(TA), which always runs.
                if (AlwaysExecute || !Equals(arg, currentArgument) || Equals(arg, default(TA))) {
                    // cancel task in progress
                    if (task != null && tokenSource != null && !tokenSource.Token.IsCancellationRequested) {
                        tokenSource.Cancel();
                        if (ProgressTracker != null)
                            ProgressTracker.RemoveTask(currentArgument);
                    }

                    // if we're asked to use cache, the cache is valid,
                    // and the result is cached, bypass everything else
                    if (useCache && DataStore != null) {
                        TR result;
                        // On a cache hit, the task in progress has already been cancelled and no
                        // new task starts, and busyStateHandler is not called.
                        if (DataStore.TryGetValue(arg, out result)) {
                            // UI-thread invocation of the completion handler
                            syncContext.OnUiThread(() => { completionHandler?.Invoke(arg, result); });
                            return;
                        }
                    }

                    currentArgument = arg;
                    // Each run gets its own token, so cancelling an older run does not affect the
                    // new one.
                    tokenSource = new CancellationTokenSource();
                    var ct = tokenSource.Token;

                    executor = uiTaskExecutor;

                    newTask = task = executor.ExecuteAsync(a => {
                        // Cancellation is checked before and after the operation; the operation
                        // itself is not interrupted, so a cancelled run still computes its result,
                        // and the second check keeps that result out of the cache and away from
                        // the completion handler.
                        ct.ThrowIfCancellationRequested();
                        var result = backgroundOperation(a);
                        ct.ThrowIfCancellationRequested();
                        if (useCache)
                            DataStore?.Set(a, result);
                        return result;
                    }, (a, r) => {
                        lock (this.SyncRoot) {
                            task = null;
                        }
                        // The outer arg is passed, the same value that was handed to ExecuteAsync
                        // as a.
                        completionHandler?.Invoke(arg, r);
                    }, b => {
                        // Busy is reported only while IsBusy is still true, so a cancelled or
                        // finished run shows as idle; a run cancelled for a newer one that is still
                        // busy leaves the busy state to that run.
                        if (busyStateHandler != null && (b || !ct.IsCancellationRequested || !IsBusy))
                            busyStateHandler(b && IsBusy);
                    }, (a, ex) => {
                        Action<TA, Exception> handler;

                        lock (this.SyncRoot) {
                            task = null;
                            handler = errorHandler;
                        }

                        handler?.Invoke(a, ex);

                    }, ct, arg);
                }
                else {
                    newTask = null;
                    executor = null;
                }
            }

            // Registration happens outside the lock using values captured inside it, so the
            // tracker gets the task and executor of this run.
            if (ProgressTracker != null && newTask != null)
                ProgressTracker.RegisterTask(arg, DisplayName, newTask, executor);
        }

        /// <summary>
        /// Whether the task has been cancelled
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsCancelled() {
            lock (SyncRoot) {
                return DoIsCancelled();
            }
        }

        /// <summary>
        /// Whether the task has been cancelled (no sync overhead)
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool DoIsCancelled() {
            return (task != null && task.IsCanceled) || (tokenSource != null && tokenSource.IsCancellationRequested);
        }

        public ProgressInfo Progress {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return new ProgressInfo(0, 100); }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set {
                Task t;
                lock(SyncRoot) {
                    t = task;
                }
                // Progress from a finished or cancelled task is dropped.
                if (t != null && !t.IsCanceled) {
                    uiTaskExecutor.ReportProgressAsync(t, value);
                }
            }
        }

        public event EventHandler<TA> Cancelled;

        public event EventHandler<ProgressInfoEventArgs> ProgressReported;

        /// <summary>
        /// A progress tracker that currently holds all running tasks of this type
        /// </summary>
        public ProgressTracker ProgressTracker { get; set; }

        /// <summary>
        /// Name used to display this task in UI
        /// </summary>
        public string DisplayName { get; set; }

        public IDataStore DataStore { get; set; }
        
        /// <summary>
        /// Whether the task is currently running on a background thread
        /// </summary>
        public bool IsBusy {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get {
                lock (SyncRoot) {
                    // a task is only busy when it's not null, is not cancelled,
                    // and there is no token requesting cancellation
                    return task != null && !task.IsCanceled && (tokenSource == null || !tokenSource.IsCancellationRequested);
                }
            }
        }

        /// <summary>
        /// Always execute on invocation, even if the argument is the same as before
        /// </summary>
        public bool AlwaysExecute { get; set; }

        /// <summary>
        /// The control with which the result handler is invoked.
        /// If the supplied control is in a different thread, a new context switch will
        /// be performed before the completionHandler is invoked.
        /// If null, the handler is invoked in the background thread.
        /// </summary>
        public Control SyncContext {
            get {
                lock (SyncRoot) {
                    return _syncContext;
                }
            }
            set {
                lock (SyncRoot) {
                    _syncContext = value;
                }
            }
        }

        public Action<TA, Exception> ErrorHandler {
            get {
                lock (SyncRoot) {
                    return errorHandler;
                }
            }
            set {
                lock (SyncRoot) {
                    errorHandler = value;
                }
            }
        }

        /// <summary>
        /// Report the state of the task's progress; essentially does the same thing "set" of the Progress property does.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Report(ProgressInfo value) {
            Progress = value;
        }

        /// <summary>
        /// Whether the task can continue
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool CanContinue(ProgressInfo progress) {
            Task t;
            lock (SyncRoot) {
                // Once cancellation is requested this returns false and reports nothing, so a loop
                // calling it can stop early.
                if (DoIsCancelled())
                    return false;
                t = task;
            }
            if (progress != null && t != null && !t.IsCanceled) {
                uiTaskExecutor.ReportProgressAsync(t, progress);
            }
            return true;
        }

        private void SetSyncContext([CanBeNull] Control value) {
            if (uiTaskExecutor != null) uiTaskExecutor.ProgressReported -= uiTaskExecutor_ProgressReported;
            // create a new instance before overwriting the old one 
            var tmp = value != null ? new UiTaskExecutor(value) : new UiTaskExecutor();
            uiTaskExecutor = tmp;
            uiTaskExecutor.ProgressReported += uiTaskExecutor_ProgressReported;
        }

        private void uiTaskExecutor_ProgressReported(object sender, TaskProgressEventArgs e) {
            OnProgressReported(new ProgressInfoEventArgs(e.Progress));
        }

        private UiTaskExecutor GetTaskExecutor() {
            return uiTaskExecutor ?? (uiTaskExecutor = new UiTaskExecutor());
        }

        public class WeakHandleDisposer {
            private readonly WeakReference executor;

            public WeakHandleDisposer(SingleTaskExecutor<TA, TR> singleTaskExecutor) {
                this.executor = new WeakReference(singleTaskExecutor);
            }

            public void ParentControl_Disposed(object sender, EventArgs e) {
                // IsAlive and Target are separate reads; the executor may be collected between
                // them.
                if (executor.IsAlive)
                    ((SingleTaskExecutor<TA, TR>) executor.Target).Cancel();
            }
        }

        /// <summary>
        /// Raises the <code>Cancelled</code> event
        /// </summary>
        protected virtual void OnCancelled(TA arg) {
            this.Cancelled?.Invoke(this, arg);
        }

        /// <summary>
        /// Raises the <code>ProgressReported</code> event
        /// </summary>
        protected virtual void OnProgressReported(ProgressInfoEventArgs e) {
            this.ProgressReported?.Invoke(this, e);
        }

        public void Dispose() {
            Cancel();
        }
    }
}
