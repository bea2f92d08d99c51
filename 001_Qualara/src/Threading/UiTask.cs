using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    /// <summary>
    /// Helper class to schedule a task that runs on the UI thread.
    /// </summary>
    /// <typeparam name="TArg">Type of the argument accepted as task parameter.</typeparam>
    /// <typeparam name="TResult">Type of the result returned by the task.</typeparam>
    /// <remarks>
    /// This class ensures that UI tasks use a SyncContext even if no explicit context was given. 
    /// 
    /// You still need to provide a (WinForms/WPF) form/control to work with, since we can't reliably determine what's the 
    /// 'main' UI control to invoke, and the task can run regardless of the context.
    /// </remarks>
    public class UiTask<TArg, TResult> : WorkTaskInfo<TArg, TResult>
    {
        /// <summary>
        /// Called in the constructor's base call, so a UiTask cannot be constructed before
        /// QualaraTaskQueue.Initialize. Without it, construction throws InvalidOperationException.
        /// </summary>
        private static ISynchronizeInvoke GetSyncContext()
        {
            if (QualaraTaskQueue.SyncContext == null)
                throw new InvalidOperationException("You must call QualaraTaskQueue.Initialize(mainForm) before scheduling a UiTask");

            return QualaraTaskQueue.SyncContext;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workHandler">The work to perform. Parameters: Argument and Status.</param>
        /// <param name="progressHandler">Handles the progress. Parameters: Argument and ProgressInfo.</param>
        /// <param name="completeHandler">Handles the completion. Parameters: Argument and Result.</param>
        /// <param name="errorHandler">Handles processing error. Parameters: Argument and Error.</param>
        public UiTask([NotNull] Func<TArg, ITaskStatus, TResult> workHandler,
                      Action<TArg, ProgressInfo> progressHandler = null,
                      Action<TArg, TResult> completeHandler = null,
                      Action<TArg, Exception> errorHandler = null
            )
            : base(workHandler, progressHandler, completeHandler, errorHandler, GetSyncContext())
        {
        }
    }
}
