using System;

namespace Qualara.Threading
{
    /// <summary>
    /// The work of a background task: gets its argument and the task itself, for progress and
    /// cancellation.
    /// </summary>
    public delegate TR BackgroundWorkHandler<in TA, out TR>(TA arg, ICancellableTask status);

    public enum BackgroundTaskStatus
    {
        Pending,
        Running,
        Completed,
        Failed,
        Cancelled
    }

    /// <summary>
    /// Work started on its own thread, with its status, its result and the error it failed with.
    /// </summary>
    public interface IBackgroundTask<out TR> : ICancellableTask
    {
        TR Result { get; }
        BackgroundTaskStatus TaskStatus { get; }
        Exception Error { get; }
        bool Wait(int timeoutMillis = 0);
    }

    /// <summary>
    /// Called when a call made with a timeout did not finish in time.
    /// </summary>
    public interface ITimeoutEnabled
    {
        void HandleTimeout();
    }

    /// <summary>
    /// Thrown by work that finds its task cancelled.
    /// </summary>
    public class TaskCancelledException : Exception
    {
        public TaskCancelledException() : base("The task was cancelled")
        {
        }
    }
}
