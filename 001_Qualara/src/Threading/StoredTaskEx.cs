using System;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    /// <summary>
    /// Settings for one job, copied into an untyped item by TaskMapEx.RegisterTask; later changes
    /// to this object are not seen.
    /// </summary>
    public class StoredTaskEx<TArg, TResult>
    {
        [CanBeNull]
        public Func<TArg, bool> PreRunHandler { get; set; } // PreRunHandler is called before WorkHandler. Returns true (go ahead) or false (cancel).
        [NotNull]
        public Func<TArg, TResult> WorkHandler { get; set; } // WorkHandler outcome is then cached
        [CanBeNull]
        public TArg Argument { get; set; }
        [CanBeNull]
        public Func<TArg> ArgumentHandler { get; set; } // SEE Argument;
        [CanBeNull]
        public Action<TArg, TResult> CompletionHandler { get; set; }
        [CanBeNull]
        public Action<TArg, Exception> ErrorHandler { get; set; } // Caller-specific (local) error handler; if null, global TaskErrorHandler (or its default version LogTaskError) is issued instead.
        /// <summary>
        /// Storing also needs TaskMapEx.DataStore to be set; results are keyed by TArg, so two jobs
        /// with equal arguments and types share them.
        /// </summary>
        public bool CanCacheReuslt { get; set; }
        public bool AlwaysRunCompletionHandler { get; set; } // If true, Task will be issuing completion event after ExecuteAsync even if task has already completed in a past. Use is tightly coupled to Clear(), which results in recalculation, with normally will lead to recalculation.
        [CanBeNull]
        public string PerformanceOperation { get; set; }
        [CanBeNull]
        public object PerformanceUserText { get; set; } // if null, Argument.ToString() is used // object since Performancetracker.UserText is object

        public StoredTaskEx()
        {
            CanCacheReuslt = false;
            PerformanceOperation = null;
        }
    }
}
