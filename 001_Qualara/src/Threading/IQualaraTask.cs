using System;
using System.Collections;

namespace Qualara.Threading
{
    public enum TaskState
    {
        Created,
        Blocked,
        Running,
        Done,
        Failed,
        Cancelled
    }

    /// <summary>
    /// The work of a scheduled task: gets the task, its arguments and the results of the tasks it
    /// depends on, by their keys, and returns its result.
    /// </summary>
    public delegate object DoWorkHandler(IQualaraTask task, object args, IDictionary dependencies);

    public delegate void WorkCompletedHandler(IQualaraTask task, object result);

    public delegate void TaskCancelledHandler(IQualaraTask task);

    public delegate void WorkFailedHandler(IQualaraTask task, Exception exception);

    public delegate void ProgressReportedHandler(IQualaraTask task, ProgressInfo progress);

    /// <summary>
    /// A task run by a task scheduler, that may wait on others; the When methods register what
    /// runs on the starting thread when it ends, and return the task for chaining.
    /// </summary>
    public interface IQualaraTask : ICancellableTask
    {
        TaskState State { get; }
        object Args { get; }
        Exception Exception { get; }
        DoWorkHandler DoWork { get; }

        event ProgressReportedHandler ProgressReported;

        void Start();
        bool TryGetResult(out object value);
        IQualaraTask WhenDone(WorkCompletedHandler completedHandler);
        IQualaraTask WhenCancelled(TaskCancelledHandler cancelledHandler);
        IQualaraTask WhenFailed(WorkFailedHandler failedHandler);
    }

    /// <summary>
    /// Creates tasks; one created with dependencies starts when all of them are done.
    /// </summary>
    public interface IQualaraTaskScheduler<out T> where T : IQualaraTask
    {
        T CreateTask(DoWorkHandler workHandler, object args = null);
        T CreateTask<TKey>(DoWorkHandler workHandler, object args, System.Collections.Generic.IDictionary<TKey, IQualaraTask> dependencies);
    }
}
