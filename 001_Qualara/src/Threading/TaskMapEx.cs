/*
 * Keeps a keyed set of background jobs whose results are computed once and then reused, raising
 * their callbacks on the thread of a Windows Forms control when one is given. RegisterTask wraps
 * each typed StoredTaskEx in an untyped StoredTaskItem whose lambdas cast object back to TArg and
 * TResult. ExecuteAsync either replays a finished or cached result, or starts a long-running Task
 * that runs OnTaskWork followed by OnTaskComplete or OnTaskError. The tasks dictionary is also the
 * lock for every item flag. Clear, CancelAll and Dispose reset items by replacing their
 * cancellation sources, which lets running work notice that it was cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.IO;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    public class TaskMapEx : IDisposable
    {
        // Basically, dummy struct:
        public struct CachedResult
        {
            /// <summary>
            /// When false, Result is null, as built on a cache miss or when no DataStore is passed.
            /// </summary>
            public readonly bool Success;
            public readonly object Result; // only if Success == true
            public CachedResult(bool success, object result)
            {
                Success = success;
                Result = result;

            }
        }

        /// <summary>
        /// HandleTaskError calls this only for items without their own ErrorHandler, passing the
        /// item's key, the argument resolved for that run and the unwrapped exception.
        /// </summary>
        public delegate void TaskErrorHandlerDelegate(object key, object argument, Exception ex);

        /// <summary>
        /// Done, IsRunning, Result, PerformanceTracker and CancellationTokenSource are written only
        /// while holding lock(tasks).
        /// </summary>
        private class StoredTaskItem
        {
            public Func<object, bool> PreRunHandler { get; set; }
            public Func<object, object> WorkHandler { get; set; }
            public object Argument { get; set; }
            public object Key { get; private set; }
            public object Result { get; set; }
            /// <summary>
            /// Once true, ExecuteAsync no longer runs work for this key, and only re-raises
            /// completion when AlwaysRunCompletionHandler is set; DoCancelTask sets it back to
            /// false.
            /// </summary>
            public bool Done { get; set; }
            /// <summary>
            /// Set just before the Task is created; while it is true, ExecuteAsync for this key
            /// returns false instead of starting a second run.
            /// </summary>
            public bool IsRunning { get; set; }
            public Action<object, object> CompletionHandler { get; set; }
            public Action<object, Exception> ErrorHandler { get; set; }
            public Func<object> ArgumentHandler { get; set; }
            // Using IDataStore methods directly - this validates type T; Action<object, object> - error, while Action<IDataStore, ...> - success
            public bool CanCacheReuslt
            {
                // True only when RegisterTask built both cache delegates, which it does only for a
                // StoredTaskEx whose CanCacheReuslt was true.
                get { return TrySetCachedResult != null && TryGetCachedResult != null; }
            }
            public Action<IDataStore, object, object> TrySetCachedResult { get; set; }
            public Func<IDataStore, CachedResult> TryGetCachedResult { get; set; }
            public Action<IDataStore, object> ClearCachedResult { get; set; }
            public bool AlwaysRunCompletionHandler { get; set; }
            public PerformanceTracker PerformanceTracker { get; set; }
            public string PerformanceOperation { get; set; } // Usually Constants.PerformanceOperation.*
            public object PerformanceUserText { get; set; } // Should implement .ToString()
            /// <summary>
            /// DoCancelTask cancels this source and replaces it, and OnTaskWork compares the
            /// reference to tell whether the item was cleared during its run.
            /// </summary>
            public CancellationTokenSource CancellationTokenSource { get; set; }

            public StoredTaskItem(object key)
            {
                Key = key;
                Done = false;
                CancellationTokenSource = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// When null, ExecuteAsync skips the cache lookup and OnTaskWork skips storing, while the
        /// clear lambda simply ignores the null store.
        /// </summary>
        public IDataStore DataStore { get; set; }
        public IPerformanceTrackerFactory PerformanceTrackerFactory { get; set; }
        public IErrorLogger ErrorLogger { get; set; }
        public TaskErrorHandlerDelegate TaskErrorHandler { get; set; }
        /// <summary>
        /// When non-null and InvokeRequired is true, pre-run runs through Invoke (blocking) and
        /// completion and error through BeginInvoke (posted); Dispose sets it to null so later
        /// callbacks run on whatever thread reaches them.
        /// </summary>
        public ISynchronizeInvoke ParentControl { get; private set; }

        readonly IDictionary<object, StoredTaskItem> tasks;
        /// <summary>
        /// Shared by the whole map and cancelled only in Dispose; after that, ExecuteAsync returns
        /// false for every key.
        /// </summary>
        readonly CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Both checks throw before anything is added, so a rejected call leaves the map unchanged.
        /// </summary>
        public void RegisterTask<TArg, TResult>([NotNull] object key, StoredTaskEx<TArg, TResult> task)
        {
            lock (tasks)
            {
                if (tasks.ContainsKey(key))
                    throw new ArgumentException(string.Format("Key {0} already exists", key), "key");

                if (task.WorkHandler == null)
                    throw new ArgumentNullException("task", "task.WorkHandler may not be null");

                // The wrappers call the StoredTaskEx handler properties at call time, but Argument
                // is copied now; with Argument 42 and no PerformanceUserText, the tracker text
                // becomes "42".
                var t = new StoredTaskItem(key)
                {
                    PreRunHandler = task.PreRunHandler == null ? null : a => task.PreRunHandler((TArg)a),
                    WorkHandler = o => task.WorkHandler((TArg)o),
                    Argument = task.Argument,
                    ArgumentHandler = task.ArgumentHandler == null ? null : () => task.ArgumentHandler(),
                    CompletionHandler = task.CompletionHandler == null ? null : (a, r) => task.CompletionHandler((TArg)a, (TResult)r),
                    ErrorHandler = task.ErrorHandler == null ? null : (arg, ex) => task.ErrorHandler((TArg)arg, ex),
                    TrySetCachedResult = task.CanCacheReuslt ? (ds, k, v) => { if (ds != null) ds.Set<TArg, TResult>((TArg)k, (TResult)v); } : null,
                    TryGetCachedResult = task.CanCacheReuslt ? ds => 
                    {
                        TResult r;
                        // A null DataStore or a missing entry yields Success false with a null
                        // Result, so ExecuteAsync then runs the work.
                        return ds != null && ds.TryGetValue(task.Argument, out r) ? new TaskMapEx.CachedResult(true, r) : new TaskMapEx.CachedResult(false, null);
                    } : null,
                    ClearCachedResult = task.CanCacheReuslt ? (ds, a) => { if (ds != null) ds.Remove<TArg, TResult>((TArg)a); } : null,
                    AlwaysRunCompletionHandler = task.AlwaysRunCompletionHandler,
                    PerformanceOperation = task.PerformanceOperation,
                    PerformanceUserText = task.PerformanceUserText ?? (task.Argument == null ? null : task.Argument.ToString()),
                };
                tasks.Add(key, t);
            }
        } // RegisterTask

        /// <summary>
        /// If the key already exists, nothing happens and the earlier registration is kept.
        /// </summary>
        public void RegisterTaskIfNotExist<TArg, TResult>([NotNull] object key, StoredTaskEx<TArg, TResult> task)
        {
            if(!tasks.ContainsKey(key))
                RegisterTask<TArg, TResult>(key, task);
        }

        // Return false if neither execution not attempted nor completion took place (for instance, already running); return true if either execution scheduled or completion happened
        public bool ExecuteAsync(object key)
        {
            // After Dispose, nothing is scheduled and no handler is called.
            if (cancellationTokenSource.IsCancellationRequested)
                return false;

            // Decided under the lock: a never-finished item sets doGoRun; a finished item with
            // AlwaysRunCompletionHandler and a CompletionHandler sets only doComplete; a finished
            // item without the flag returns false at once.
            bool doGoRun = false, doComplete = false;
            bool providePreRun = false;
            StoredTaskItem taskItem;
            DynamicTaskArgs dynamicArgs = new DynamicTaskArgs(null, null);

            lock (tasks)
            {
                if (!tasks.TryGetValue(key, out taskItem)) return false;

                if (taskItem.IsRunning) return false;

                if (!taskItem.Done)
                {
                    providePreRun = taskItem.PreRunHandler != null;
                    doGoRun = true;
                }
                else
                {
                    if (!taskItem.AlwaysRunCompletionHandler) return false;

                    // A finished item with the flag but no CompletionHandler leaves both flags
                    // false and ends with a return of false.
                    doComplete = taskItem.CompletionHandler != null;
                }
            } // lock

            // Set before ArgumentHandler runs, so if it throws, HandleTaskError still has the item
            // for its key and ErrorHandler, with a null argument.
            dynamicArgs = new DynamicTaskArgs(null, taskItem);
            try
            {
                // ArgumentHandler takes precedence over the stored Argument and runs again on
                // every call, on the calling thread and outside the lock.
                var arg = taskItem.ArgumentHandler != null ? taskItem.ArgumentHandler() : taskItem.Argument;
                dynamicArgs = new DynamicTaskArgs(arg, taskItem);

                // PreRunHandler returning false leaves doGoRun false, and because doComplete is
                // false for an unfinished item, ExecuteAsync returns false.
                if (providePreRun)
                    doGoRun = ParentControl == null || !ParentControl.InvokeRequired ?
                        taskItem.PreRunHandler(arg) :
                        (bool)ParentControl.Invoke(taskItem.PreRunHandler, new [] {arg});

                object outcome = null;
                if (doGoRun)
                {
                    // On a cache hit, the item is marked done with the cached value, and
                    // completion is raised right away without starting a Task or performance
                    // tracking.
                    if (DataStore != null && taskItem.TryGetCachedResult != null)
                    {
                        var result = taskItem.TryGetCachedResult(DataStore);
                        if (result.Success)
                        {
                            // Cached result is already calculated - show it without running Task
                            doGoRun = false;
                            doComplete = true;
                            outcome = result.Result;

                            lock (tasks)
                            {
                                taskItem.Result = outcome;
                                taskItem.IsRunning = false;
                                taskItem.Done = true;
                            }
                        }
                    }

                    if (doGoRun) // No cached result
                    {
                        // Marking the item as running and beginning the tracker happen under one
                        // lock, so OnTaskComplete later sees the same tracker.
                        lock (tasks)
                        {
                            taskItem.IsRunning = true;

                            if (PerformanceTrackerFactory != null && taskItem.PerformanceOperation != null)
                                taskItem.PerformanceTracker = PerformanceTrackerFactory.BeginTrack(taskItem.PerformanceOperation, taskItem.PerformanceUserText);
                        } // lock
                        // Combine tokens
                        var combinedTs = CancellationTokenSource.CreateLinkedTokenSource(cancellationTokenSource.Token,
                                                                                         taskItem.CancellationTokenSource.Token);
                        if (combinedTs.IsCancellationRequested) return false;
                        
                        // Created with the linked token, so if the map or the item is cancelled
                        // before the Task starts, it ends Canceled and neither continuation runs.
                        var t = new Task<DynamicTaskArgs>(OnTaskWork, dynamicArgs, combinedTs.Token, TaskCreationOptions.LongRunning);
                        // Runs only when the work returned normally and neither token is
                        // cancelled; it is scheduled on the scheduler that was current when
                        // ExecuteAsync was called.
                        t.ContinueWith(OnTaskComplete, dynamicArgs, combinedTs.Token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Current);
                        // Linked only to the map-wide token, so a failure is still reported after
                        // a per-item Clear but not after Dispose.
                        t.ContinueWith(OnTaskError, dynamicArgs, cancellationTokenSource.Token, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Current);
                        
                        // Started only after both continuations are attached.
                        t.Start();
                        return true;
                    }
                } // if (doGoRun)

                if (doComplete)
                {
                    // The handler gets the cached value, or null when it replays a finished item
                    // because outcome was never set on that path.
                    InvokeCompletionHandler(dynamicArgs, outcome);
                    return true;
                }
            }
            catch(Exception ex)
            {
                // Failures from ArgumentHandler, PreRunHandler, Invoke or the cache lookup end
                // here, and ExecuteAsync then returns false.
                HandleTaskError(dynamicArgs, ex);
            }

            return false;
        } // ExecuteAsync

        /// <summary>
        /// An unknown key is ignored; a known one is reset so that the next ExecuteAsync
        /// recalculates.
        /// </summary>
        public void Clear(object key)
        {
            lock (tasks)
            {
                StoredTaskItem taskItem;
                if (tasks.TryGetValue(key, out taskItem))
                    DoCancelTask(taskItem);
            } // lock
        } // Clear()

        public void CancelAll()
        {
            lock (tasks)
            {
                DoCancelAll();
            } // lock
        } // CancelAll()

        void DoCancelAll()
        {
            foreach (var taskItem in tasks.Values)
                DoCancelTask(taskItem);
        }

        /// <summary>
        /// Callers must hold lock(tasks); cached data is removed using the stored Argument, not a
        /// value from ArgumentHandler.
        /// </summary>
        void DoCancelTask(StoredTaskItem taskItem)
        {
            // We need to handle destroyed control during task execution, do nothing after cancel
            taskItem.CancellationTokenSource.Cancel();
            taskItem.CancellationTokenSource.Dispose();
            // The fresh source differs from the one OnTaskWork captured, which is how a clear made
            // during work is detected.
            taskItem.CancellationTokenSource = new CancellationTokenSource();

            taskItem.Result = null;
            taskItem.IsRunning = false;
            taskItem.Done = false;
            if (taskItem.ClearCachedResult != null)
                taskItem.ClearCachedResult(DataStore, taskItem.Argument);
        }

        /// <summary>
        /// Runs on the Task's thread; it captures the item's current source first so it can compare
        /// it after the work.
        /// </summary>
        DynamicTaskArgs OnTaskWork(object arg)
        {
            var daa = (DynamicTaskArgs)arg;
            var taskItem = daa.TaskItem;
            var argument = daa.Argument;
            CancellationTokenSource runSource;
            lock (tasks)
            {
                runSource = taskItem.CancellationTokenSource;
            }
            // Runs outside the lock so long work does not block other keys; an exception here
            // faults the Task and leads to OnTaskError, and a null result is kept in Result but
            // never written to DataStore.
            var result = taskItem.WorkHandler(argument);

            lock (tasks)
            {
                // A job cleared while working leaves the item and the stored result alone.
                if (runSource != taskItem.CancellationTokenSource)
                    return daa;
                taskItem.Result = result;
                taskItem.IsRunning = false;
                taskItem.Done = true;
            }

            // No need to invoke handler in worker thread
            if (taskItem.TrySetCachedResult != null && DataStore != null && result != null)
                taskItem.TrySetCachedResult(DataStore, argument, result);

            // This value becomes tsk.Result in OnTaskComplete.
            return daa;
        }

        /// <summary>
        /// Reads the outcome back from the item and ends performance tracking after the completion
        /// handler has been called or posted.
        /// </summary>
        void OnTaskComplete(Task<DynamicTaskArgs> tsk, object state)
        {
            var daa = tsk.Result;
            var taskItem = daa.TaskItem;
            var result = taskItem.Result;

            InvokeCompletionHandler(daa, result);

            lock (tasks)
            {
                if (taskItem.PerformanceTracker != null && PerformanceTrackerFactory != null)
                {
                    PerformanceTrackerFactory.EndTrack(taskItem.PerformanceTracker);
                    taskItem.PerformanceTracker = null;
                }
            } // lock
        }

        /// <summary>
        /// Runs synchronously when there is no ParentControl or the caller is already on its
        /// thread; otherwise it is posted, so handler exceptions then surface on the control's
        /// thread and not here.
        /// </summary>
        void InvokeCompletionHandler(DynamicTaskArgs args, object result)
        {
            var taskItem = args.TaskItem;
            if (taskItem.CompletionHandler != null)
            {
                if (ParentControl == null || !ParentControl.InvokeRequired)
                    taskItem.CompletionHandler(args.Argument, result);
                else
                    ParentControl.BeginInvoke(taskItem.CompletionHandler, new[] { args.Argument, result });
            }
        }

        // Exceptions in work tasks MOSTLY produce tsk.Exception - AggregateException with only one exception. However, exceptions are not always captured: for example, System.AccessViolationException or "stack overflow" may crash the program regardless.
        void OnTaskError(Task<DynamicTaskArgs> tsk, object state)
        {            
            // State is the same DynamicTaskArgs passed to ContinueWith, carrying the argument of
            // the failed run.
            var daa = (DynamicTaskArgs)state;
            var taskItem = daa.TaskItem;
            lock (tasks)
            {
                // Done stays false, so the next ExecuteAsync runs the work again.
                taskItem.IsRunning = false;
            }
            HandleTaskError(daa, tsk.Exception);
        } // OnTaskError()

        /// <summary>
        /// For example, an AggregateException with a single InvalidOperationException inside
        /// reaches handlers as that InvalidOperationException; with two inner exceptions it is
        /// passed on unchanged.
        /// </summary>
        void HandleTaskError(DynamicTaskArgs args, Exception ex)
        {
            var taskItem = args.TaskItem;
            var aex = ex as AggregateException;
            if (aex != null && aex.InnerExceptions.Count == 1)
                ex = aex.InnerExceptions[0];

            try
            {
                Action<object, Exception> errorHandler = null;

                // Figure out who should issue notification about error
                if (taskItem.ErrorHandler != null)
                    errorHandler = taskItem.ErrorHandler;
                else
                {
                    // TaskErrorHandler may have been set to null, in which case logging is used;
                    // the wrapper adds the item key that item-level handlers do not receive.
                    var targetHandler = TaskErrorHandler ?? LogTaskError;
                    errorHandler = (arg, e) => targetHandler(taskItem.Key, arg, e);
                }

                if (errorHandler != null)
                {
                    // Only synchronous handler failures or BeginInvoke failures reach the catch
                    // below; a posted handler that throws does so on the control's thread.
                    if (ParentControl == null || !ParentControl.InvokeRequired)
                        errorHandler(args.Argument, ex);
                    else
                        ParentControl.BeginInvoke(errorHandler, new[] { args.Argument, ex });
                }
            }
            catch (Exception handlerException)
            {
                // Exception in OnTaskError is always logged because no OnTaskError can happen after TaskErrorHandler has been called
                LogTaskError(taskItem.Key, args.Argument, new AggregateException(ex, handlerException));
            }
        } // HandleTaskError()

        /// <summary>
        /// When the target is a Control, its Disposed event disposes this map, so pending
        /// completions are suppressed and ParentControl is dropped.
        /// </summary>
        public TaskMapEx(ISynchronizeInvoke parentControl)
        {
            ParentControl = parentControl;
            tasks = new Dictionary<object, StoredTaskItem>();
            TaskErrorHandler = LogTaskError;

            var control = parentControl as Control;
            if (control != null)
                control.Disposed += control_Disposed;

            cancellationTokenSource = new CancellationTokenSource();
        }

        // It seems, tasks may still be completing while the Form is already disposed. Completion handlers should be aware of this.
        void control_Disposed(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Pairs the argument resolved for one run with its item, so continuations use that run's
        /// argument even if ArgumentHandler later returns another.
        /// </summary>
        struct DynamicTaskArgs
        {
            public readonly object Argument;
            public readonly StoredTaskItem TaskItem;
            public DynamicTaskArgs(object argument, StoredTaskItem taskItem)
            {
                Argument = argument;
                TaskItem = taskItem;
            }
        }

        /// <summary>
        /// Does nothing without an ErrorLogger; key "load" with argument 7 is logged as "Error
        /// executing task load argument 7".
        /// </summary>
        void LogTaskError(object key, object argument, Exception ex)
        {
            if (ErrorLogger != null)
                ErrorLogger.LogError(string.Format("Error executing task {0} argument {1}", key, argument), ex);
        }

        /// <summary>
        /// Everything happens under the lock, so no ExecuteAsync can mark an item running in
        /// between; all items are reset and their cached results are removed.
        /// </summary>
        public void Dispose()
        {
            lock (tasks)
            {
                var control = ParentControl as Control;
                if (control != null)
                    control.Disposed -= control_Disposed;

                // Later completion and error handlers then run directly on the thread that reaches
                // them.
                ParentControl = null; // Implies no BeginInvoke

                if (!cancellationTokenSource.IsCancellationRequested)
                    cancellationTokenSource.Cancel();
                DoCancelAll();

                cancellationTokenSource.Dispose();
            } // lock
        }
    } // TaskMapEx
} // Qualara.Threading
