using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    /// <summary>
    /// Generic task implementation that encapsulates the work, progress, completion, error and cancel handlers of a task.
    /// </summary>
    /// <typeparam name="TArg">work input type</typeparam>
    /// <typeparam name="TResult">work output type</typeparam>
    public class WorkTaskInfo<TArg, TResult> : IWorkTaskInfo
    {
        /// <summary>
        /// Object-typed wrappers exposed only through the explicit IWorkTaskInfo members. The typed
        /// originals live in the public properties.
        /// </summary>
        private readonly Func<object, ITaskStatus, object> _workHandler;
        private readonly Action<object, ProgressInfo> _progressHandler;
        private readonly Action<object, object> _completeHandler;
        public readonly Action<object, Exception> _errorHandler;
        public readonly Action<object> _cancelHandler;

        /// <summary>
        /// The handler that does the work in the task. 
        /// </summary>
        public Func<TArg, ITaskStatus, TResult> WorkHandler { get; private set; }
        Func<object, ITaskStatus, object> IWorkTaskInfo.WorkHandler => _workHandler;

        /// <summary>
        /// The handler to report progress
        /// </summary>
        public Action<TArg, ProgressInfo> ProgressHandler { get; private set; }
        Action<object, ProgressInfo> IWorkTaskInfo.ProgressHandler => _progressHandler;

        /// <summary>
        /// The handler that is invoked when the task has been completed
        /// </summary>
        public Action<TArg, TResult> CompleteHandler { get; private set; }
        Action<object, object> IWorkTaskInfo.CompleteHandler => _completeHandler;

        /// <summary>
        /// The handler that is invoked when an error occurred while processing the task.
        /// </summary>
        public Action<TArg, Exception> ErrorHandler { get; private set; }
        Action<object, Exception> IWorkTaskInfo.ErrorHandler => _errorHandler;

        /// <summary>
        /// The handler that is invoked when the task was cancelled before it was completed.
        /// </summary>
        public Action<TArg> CancelHandler { get; private set; }
        Action<object> IWorkTaskInfo.CancelHandler => _cancelHandler;

        /// <summary>
        /// The typed originals, since the wrappers share their methods with every task of these
        /// type arguments.
        /// </summary>
        Delegate[] IWorkTaskInfo.Handlers => new Delegate[] { WorkHandler, ProgressHandler, CompleteHandler, ErrorHandler, CancelHandler };

        /// <summary>
        /// The work argument passed in by the caller.
        /// </summary>
        public TArg Args { get; internal set; }

        /// <summary>
        /// THe context used to invoke progress/complete/error handlers on.
        /// </summary>
        public virtual ISynchronizeInvoke SyncContext { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workHandler">Handles the actual work itself. Parameters: The original argument, and a status object.</param>
        /// <param name="progressHandler">Handles progress updates. Parameters: The original argument, and the progress information.</param>
        /// <param name="completeHandler">Handles completion of the work. Parameters: The original argument, and the result.</param>
        /// <param name="errorHandler">Handles errors ocurring during processing of the task. Parameters: The original argument, and the exception thrown.</param>
        /// <param name="syncContext">Optional context to use when invoking the callback handlers.</param>
        /// <param name="unique">True if the task should only be added to the queue if an equal task was not queued yet, False to queue unconditionally.</param>
        /// <param name="cancelHandler">Handler that is called if the work is cancelled.</param>
        public WorkTaskInfo([NotNull] Func<TArg, ITaskStatus, TResult> workHandler, 
                            Action<TArg, ProgressInfo> progressHandler = null,
                            Action<TArg, TResult> completeHandler = null, 
                            Action<TArg, Exception> errorHandler = null, 
                            ISynchronizeInvoke syncContext = null,
                            bool unique = true,
                            Action<TArg> cancelHandler = null)
        {
            // Defaults to true here. The extension methods either keep the default or override it.
            Unique = unique;
            WorkHandler = workHandler;
            // Always non-null, even when workHandler is null. A null handler only fails when the
            // queue invokes the wrapper.
            _workHandler = WorkWrapper;
            ProgressHandler = progressHandler;
            // Wrappers stay null when the handler is null, so the queue sees the absence of a
            // handler. The casts throw InvalidCastException for an argument of another type, and
            // NullReferenceException when unboxing null to a value-type TArg.
            _progressHandler = progressHandler == null ? null : (o, p) => ProgressHandler((TArg)o, p);
            CompleteHandler = completeHandler;
            _completeHandler = completeHandler == null ? null : (o, r) => CompleteHandler((TArg)o, (TResult)r);
            ErrorHandler = errorHandler;
            _errorHandler = errorHandler == null ? null : (o, e) => ErrorHandler((TArg)o, e);
            CancelHandler = cancelHandler;
            _cancelHandler = cancelHandler == null ? null : o => CancelHandler((TArg)o);
            SyncContext = syncContext;
        }

        private object WorkWrapper(object arg, ITaskStatus status)
        {
            // For a reference-type TArg, a null argument reaches the handler as null.
            return WorkHandler((TArg)arg, status);
        }

        /// <summary>
        /// Used internally to determines whether the task is truely unique.
        /// </summary>
        public bool Unique { get; protected internal set; }

        /// <summary>
        /// The name of the task is used to report on task status. Can be set to null.
        /// </summary>
        public string DisplayName { get; set; }
    }
}
