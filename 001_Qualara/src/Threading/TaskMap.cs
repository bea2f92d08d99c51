using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.DataStore;

namespace Qualara.Threading
{
    /// <summary>
    /// task map to track when tasks are done
    /// </summary>
    public class TaskMap
    {
        /// <summary>
        /// The dictionary is also the lock for the map and the factory. Each task is locked on its
        /// own object. Where both are held, tasks is taken first.
        /// </summary>
        private readonly IDictionary<object, IStoredTask> tasks;

        public IDataStore DataStore { get; set; }

        private IPerformanceTrackerFactory performanceTrackerFactory;

        public IPerformanceTrackerFactory PerformanceTrackerFactory
        {
            get
            {
                lock (tasks)
                {
                    return performanceTrackerFactory;
                }
            }

            set
            {
                lock (tasks)
                {
                    performanceTrackerFactory = value;
                }
            }
        }

        /// <summary>
        /// the task keys
        /// </summary>
        public IEnumerable<object> TaskKeys {
            get
            {
                lock (tasks)
                {
                    // Returns a copy, so callers can enumerate it without holding the lock.
                    return tasks.Keys.ToList();
                }
            }
        }

        /// <summary>
        /// create atask map
        /// </summary>
        public TaskMap()
        {
            tasks = new Dictionary<object, IStoredTask>();
        }

        /// <summary>
        /// register a task that is only run when the pre-run condition is met.
        /// </summary>
        /// <typeparam name="TKey">type of key</typeparam>
        /// <typeparam name="TValue">type of Result</typeparam>
        /// <param name="key">identifier for the task</param>
        /// <param name="preRunHandler">delegate that is called before the task is run</param>
        /// <param name="handler">delegate takes argument and returns a the result</param>
        /// <param name="completionHandler">delegate that is called when the task is done</param>
        /// <param name="args">supplied to the Handler and preRun delegates</param>
        /// <param name="useCache">use data store to cache results</param>
        /// <remarks>The pre-run condition is primarily useful to avoid overwriting existing 
        /// data with synthetic/temporary data, such as when the user does EMR data entry 
        /// while it is being loaded.</remarks>
        public void RegisterConditionalTask<TKey, TValue>(object key,
            Func<object, bool> preRunHandler,
            Func<TKey, TValue> handler,
            Action<TValue> completionHandler,
            TKey args,
            bool reentrant = false,
            bool useCache = false)
        {
            StoredTask<TKey, TValue> task;

            lock (tasks)
            {
                IStoredTask storedTask;
                if (!tasks.TryGetValue(key, out storedTask))
                {
                    // DataStore is captured when the task is created. Later changes to the
                    // property do not reach tasks that already exist.
                    task = new StoredTask<TKey, TValue>(preRunHandler, handler, completionHandler, args)
                    {
                        Reentrant = reentrant,
                        DataStore = DataStore,
                        UseCache = useCache
                    };

                    // A new task gets completionHandler through its constructor; the removal
                    // below keeps it to a single subscription.
                    tasks[key] = task;
                }
                else
                {
                    // Reusing a key with different TKey or TValue types throws
                    // InvalidCastException here.
                    task = (StoredTask<TKey, TValue>)storedTask;
                }
            }

            lock (task)
            {
                // The handler is not called here. It runs only on a later Execute of a reentrant
                // task, or after Clear and a new run.
                if (task.IsDone)
                {
                    // if the task has already been run, just attach the new completion handler

                    task.TaskComplete -= completionHandler;
                    // Removing the handler first keeps a single subscription when the same
                    // delegate is registered again.
                    task.TaskComplete += completionHandler;
                }
                else if (task.Worker != null)
                {
                    // if the task is currently running, just attach the new completion handler

                    task.TaskComplete -= completionHandler;
                    task.TaskComplete += completionHandler;
                }
                else
                {
                    // otherwise create a new worker to run the task

                    task.TaskComplete -= completionHandler;
                    task.TaskComplete += completionHandler;
                    task.CreateWorker();
                }
            }
        }

        /// <summary>
        /// register a conditional task where the pre-run and handler takes in a dummy thing as the args
        /// can be used to await a task
        /// </summary>
        public void RegisterConditionalTask<TValue>(
            object key,
            Func<object, bool> preRunHandler,
            Func<object, TValue> handler,
            Action<TValue> completionHandler)
            => RegisterConditionalTask(key, preRunHandler, handler, completionHandler, new object(), false, false);

        /// <summary>
        /// register an always run task that will take in an key as the arg
        /// usefule for a task map operation
        /// </summary>
        /// <typeparam name="TKey">the task arg and pre run param type</typeparam>
        /// <typeparam name="TValue">the completion handler param type</typeparam>
        public void RegisterTask<TKey, TValue>(object key,
            Action<object> preRunHandler,
            Func<TKey, TValue> handler,
            Action<TValue> completionHandler,
            TKey args,
            bool reentrant = false,
            bool useCache = false)
            => RegisterConditionalTask(key, a => { preRunHandler(args); return true; }, handler, completionHandler, args, reentrant, useCache);

        /// <summary>
        /// register an always run task that will take in an dummy flag as the arg
        /// used to await a task
        /// </summary>
        /// <typeparam name="TValue">the completion handler param type</typeparam>
        public void RegisterTask<TValue>(object key,
            Action<object> preRunHandler,
            Func<object, TValue> handler,
            Action<TValue> completionHandler)
            => RegisterConditionalTask(key, a => { preRunHandler(new object()); return true; }, handler, completionHandler, new object());

        public void TrackPerformance(object key, string operation, object userText = null)
        {
            lock (tasks)
            {
                IStoredTask task;
                // Unknown keys throw. These settings take effect on the next Execute that starts
                // the worker.
                if (!tasks.TryGetValue(key, out task) || task == null) throw new ArgumentException("Key " + key + " not found", nameof(key));

                lock (task)
                {
                    task.TrackPerformance = true;
                    task.PerformanceOperation = operation;
                    task.PerformanceUserText = userText;
                }
            }
        }

        /// <summary>
        /// execute a task and return true on success
        /// </summary>
        public bool Execute(object key)
        {
            IStoredTask storedTask;

            var preRun = false;
            var complete = false;
            var run = false;

            lock (tasks)
            {
                // False only for an unknown key. Every other path returns true, even when nothing
                // runs because the task is busy, done and not reentrant, or declined by pre-run.
                if (!tasks.TryGetValue(key, out storedTask))
                    return false;
            }

            var task = storedTask;
            lock (task)
            {
                // A done, reentrant task runs its completion handlers again with the stored
                // Result, without starting the worker.
                if (storedTask.IsDone)
                {
                    // reenterant will allow multiple executions
                    // of a task that is already complete without
                    // recalling the worker task
                    if (storedTask.Reentrant)
                    {
                        complete = true;
                    }
                }
                else if (storedTask.Worker != null && !storedTask.Worker.IsBusy)
                {
                    run = true;
                    // The flags are taken under the lock, but handlers are called after it is
                    // released, so they can call back into this map.
                    preRun = storedTask.CanPreRun;
                }
            }

            if (complete)
            {
                storedTask.OnTaskComplete();
            }
            else if (run)
            {
                if (preRun)
                {
                    // A declined pre-run leaves the task not done with its worker idle, so a later
                    // Execute asks again.
                    if (!storedTask.OnPreRun()) return true;
                }

                // On a cache hit, handlers get the cached Result, but IsDone stays false and the
                // worker is not started. The next Execute reads the cache again.
                if (storedTask.TryGetCachedResult())
                {
                    storedTask.OnTaskComplete();
                    return true;
                }

                if (storedTask.TrackPerformance)
                {
                    // The factory is read once. Without one, no tracker is started even when
                    // tracking is enabled.
                    var factory = PerformanceTrackerFactory;
                    if (factory != null)
                    {
                        storedTask.PerformanceTracker = factory.BeginTrack(storedTask.PerformanceOperation, storedTask.PerformanceUserText);
                    }
                }

                // The task itself is the worker argument; DoWork casts it back.
                storedTask.Worker.RunWorkerAsync(storedTask);
            }

            return true;
        }

        /// <summary>
        /// clear is done status of a task
        /// </summary>
        public void Clear(object key)
        {
            IStoredTask storedTask;

            lock (tasks)
            {
                if (!tasks.TryGetValue(key, out storedTask))
                    return;
            }

            var task = storedTask;

            lock (task)
            {
                // cancel current task if its running
                if (storedTask.Worker != null && storedTask.Worker.IsBusy)
                {
                    // CancelAsync only requests a stop. The old worker's completion is then
                    // ignored, because CancellationPending is set and the worker is replaced
                    // below.
                    storedTask.Worker.CancelAsync();
                }

                storedTask.IsDone = false;
                storedTask.ClearResult();
                // A fresh worker lets the next Execute run even while the old one is still
                // finishing.
                storedTask.CreateWorker();
            }
        }

        /// <summary>
        /// check done status of a specific task
        /// </summary>
        public bool IsTaskDone(object key)
        {
            IStoredTask storedTask;

            lock (tasks)
            {
                if (!tasks.TryGetValue(key, out storedTask))
                    return false;
            }

            lock (storedTask)
            {
                return storedTask.IsDone;
            }
        }

        /// <summary>
        /// cancel all tasks
        /// </summary>
        public void Cancel()
        {
            lock (tasks)
            {
                foreach (var storedTask in tasks.Values)
                {
                    lock (storedTask)
                    {
                        if (storedTask.Worker != null && storedTask.Worker.IsBusy)
                        {
                            storedTask.Worker.CancelAsync();
                            // Clearing Worker makes a later RegisterConditionalTask create a new
                            // worker for this key.
                            storedTask.Worker = null;
                        }
                    }
                }
            }
        }

        protected virtual TValue GetCachedResult<TKey, TValue>(TKey key)
        {
            return default(TValue);
        }

        protected virtual void StoreCachedResult<TKey, TValue>(TKey key, TValue value)
        {
        }

    }

    /// <summary>
    /// stored task is a bgw a key value and arg 
    /// used to track task a map
    /// </summary>
    internal class StoredTask<TKey, TValue> : IStoredTask
    {
        public IDataStore DataStore { get; set; }

        internal TValue Result;

        public object Args { get; private set; }

        internal readonly Func<object, bool> PreRunHandler;
        internal readonly Func<TKey, TValue> TaskHandler;
        internal event Action<TValue> TaskComplete;

        public bool Reentrant { get; set; }

        public bool UseCache { get; set; }

        public bool TrackPerformance { get; set; }

        public string PerformanceOperation { get; set; }

        public object PerformanceUserText { get; set; }

        public bool IsDone { get; set; }
        public BackgroundWorker Worker { get; set; }
        public PerformanceTracker PerformanceTracker { get; set; }

        public bool CanPreRun => PreRunHandler != null;

        /// <summary>
        /// NumId keys are passed to the data store as NumId; all other keys are passed as TKey.
        /// </summary>
        readonly bool _isNumIdKey = typeof(NumId).Equals(typeof(TKey));

        public StoredTask(Func<object, bool> preRunHandler,
            Func<TKey, TValue> taskHandler,
            Action<TValue> completionHandler,
            object args = null,
            bool reentrant = false,
            bool useCache = false,
            IDataStore dataStore = null)
        {
            Args = args;
            PreRunHandler = preRunHandler;
            TaskHandler = taskHandler;
            // A null completion handler adds nothing.
            TaskComplete += completionHandler;
            IsDone = false;
            Worker = null;
            Result = default(TValue);
            PerformanceTracker = null;
            TrackPerformance = false;
            Reentrant = reentrant;

            DataStore = dataStore;

            UseCache = useCache;
        }

        public bool OnPreRun()
        {
            // With no pre-run handler, the task always runs.
            if (PreRunHandler == null) return true;
            return PreRunHandler(Args);
        }

        public void OnTaskComplete()
        {
            // Passes the current Result, which is default(TValue) if the task never ran or was
            // cleared.
            TaskComplete?.Invoke(Result);
        }

        public void CreateWorker()
        {
            // create a new bgw for it
            Worker = new BackgroundWorker() { WorkerSupportsCancellation = true };
            // Cancellation support is needed because Clear and Cancel call CancelAsync, which
            // throws without it. Each new worker gets its own handlers.
            Worker.DoWork += worker_DoWork;
            Worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        protected internal void worker_DoWork(object s, DoWorkEventArgs e)
        {
            // Cancellation is checked only before the handler starts. Once started, the handler
            // runs to the end.
            if (((BackgroundWorker)s).CancellationPending)
                return;

            // just run the handler
            var storedTask = (StoredTask<TKey, TValue>)e.Argument;

            var result = storedTask.TaskHandler((TKey)storedTask.Args);
            // Result is written under the task lock, as TryGetCachedResult also does.
            lock (storedTask)
            {
                storedTask.Result = result;
            }
            // Carries the task to RunWorkerCompleted. After the early return above, this stays
            // null.
            e.Result = storedTask;
        }

        protected internal void worker_RunWorkerCompleted(object s, RunWorkerCompletedEventArgs e)
        {
            // task maybe disposed
            var t = ((BackgroundWorker)s);
            // These checks must come before reading e.Result, which throws when the run was
            // cancelled or failed.
            if (t.CancellationPending || e.Cancelled)
                return;

            if (e.Error != null)
                throw new Exceptions.QualaraException("Error: " + e.Error.Message, e.Error);

            var storedTask = (StoredTask<TKey, TValue>)e.Result;

            // just in case the task got removed
            if (storedTask == null)
                return;

            // Results from a worker that has since been replaced by Clear or CreateWorker are
            // dropped here.
            lock (storedTask)
            {
                // worker state changed
                if (storedTask.Worker != t)
                    return;

                storedTask.IsDone = true;
                storedTask.Worker = null;
            }

            // Handlers run outside the lock, so they can call back into the task map.
            storedTask.OnTaskComplete();
            
            // The cache is written after the handlers run, keyed by Args.
            if (UseCache && DataStore != null)
            {
                if (_isNumIdKey)
                {
                    DataStore.Set((NumId)Args, Result);
                }
                else
                {
                    DataStore.Set((TKey)Args, Result);
                }
            }

            if (storedTask.PerformanceTracker != null)
            {
                // Tracking ends only when the tracker carries a factory.
                var factory = storedTask.PerformanceTracker.Factory;
                factory?.EndTrack(storedTask.PerformanceTracker);
            }
        }

        public bool TryGetCachedResult()
        {
            // Uses the same NumId or TKey choice as the store in worker_RunWorkerCompleted.
            if (UseCache && DataStore != null)
            {
                TValue result;
                if (_isNumIdKey)
                {
                    if (DataStore.TryGetValue((NumId)Args, out result))
                    {
                        lock (this)
                        {
                            Result = result;
                        }

                        return true;
                    }
                }
                else if (DataStore.TryGetValue((TKey)Args, out result))
                {
                    lock (this)
                    {
                        Result = result;
                    }

                    return true;
                }
            }

            return false;
        }

        public void ClearResult()
        {
            Result = default(TValue);
        }

    }
}
