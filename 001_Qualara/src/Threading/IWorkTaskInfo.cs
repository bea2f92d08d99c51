using System;
using System.ComponentModel;

namespace Qualara.Threading
{
    /// <summary>
    /// The handlers of a job as the task queue calls them, with arguments and results as objects.
    /// </summary>
    public interface IWorkTaskInfo
    {
        Func<object, ITaskStatus, object> WorkHandler { get; }
        Action<object, ProgressInfo> ProgressHandler { get; }
        Action<object, object> CompleteHandler { get; }
        Action<object, Exception> ErrorHandler { get; }
        Action<object> CancelHandler { get; }
        /// <summary>
        /// The handlers as the job was given them, in the order work, progress, complete, error,
        /// cancel; the queue tells jobs apart by their methods.
        /// </summary>
        Delegate[] Handlers { get; }
        ISynchronizeInvoke SyncContext { get; }
        bool Unique { get; }
        string DisplayName { get; }
    }
}
