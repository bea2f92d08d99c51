using System;
using System.ComponentModel;
using Qualara.Common;
using Qualara.DataStore;

namespace Qualara.Threading
{
    /// <summary>
    /// Something whose connection is checked now and then: whether it is online, and how long its
    /// last check took (long.MaxValue when offline, Timeout.Infinite when not known yet).
    /// </summary>
    public interface IPollable
    {
        bool IsOnline { get; }
        long LatencyMillis { get; }

        /// <summary>
        /// Checks the connection and returns the time it took, in milliseconds.
        /// </summary>
        long Poll();

        void RecordLatency(long latencyMillis);
    }

    /// <summary>
    /// A task on a queue: whether it runs in the background, its result, and whether it was
    /// cancelled.
    /// </summary>
    public interface IQueuedTask
    {
        bool IsBackground { get; set; }
        object Result { get; set; }
        bool Cancelled { get; set; }
    }

    /// <summary>
    /// Receives the ticks of a timer that holds it only weakly.
    /// </summary>
    public interface ITimerEventHost
    {
        void OnTimerElapsed(object sender, ElapsedEventArgs e);
    }

    /// <summary>
    /// A task kept by key in a task map, run on a background worker, whose result may be cached
    /// in the data store.
    /// </summary>
    internal interface IStoredTask
    {
        IDataStore DataStore { get; set; }
        object Args { get; }
        bool Reentrant { get; set; }
        bool UseCache { get; set; }
        bool TrackPerformance { get; set; }
        string PerformanceOperation { get; set; }
        object PerformanceUserText { get; set; }
        bool IsDone { get; set; }
        BackgroundWorker Worker { get; set; }
        PerformanceTracker PerformanceTracker { get; set; }
        bool CanPreRun { get; }

        /// <summary>
        /// False when the pre-run check says the task is not to run.
        /// </summary>
        bool OnPreRun();

        void OnTaskComplete();
        void CreateWorker();
        bool TryGetCachedResult();
        void ClearResult();
    }
}
