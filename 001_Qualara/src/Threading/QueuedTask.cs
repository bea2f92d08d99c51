using System;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    /// <summary>
    /// Base class for queueable delegate tasks
    /// </summary>
    public class QueuedTask : IQueuedTask
    {
        /// <summary>
        /// Get/set whether the task is processed in the background.
        /// </summary>
        public bool IsBackground { get; set; }

        /// <summary>
        /// Set by the queue when the task completes. 
        /// If previous task returned a task, then this equals the result accumulatively.
        /// </summary>
        public object Result { get; set; }

        /// <summary>
        /// Plain backing field. Setting Cancelled does not by itself stop work already running.
        /// </summary>
        private bool cancelled;

        /// <summary>
        /// Set to true to stop the task from continuing with the next steps.
        /// </summary>
        public bool Cancelled
        {
            get { return cancelled; }
            set { cancelled = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isBackground">Whether the task processing is to work on the background.</param>
        public QueuedTask(bool isBackground)
        {
            IsBackground = isBackground;
            // Starts as null until the queue sets it.
            Result = null;
        }
    }

    /// <summary>
    /// A QueuedTask that refers to a delegate instead of handling the work inside itself. 
    /// This is useful to quickly execute work in the background when you don't need the extra complexity of the WorkTaskInfo class.
    /// 
    /// Example:
    /// <example>
    ///  foreach(string file in Directory.GetFiles(strDir))
    ///  { 
    ///   string file2 = file; 
    ///   queue.EnqueueTask(
    ///    new DelegateQueuedTask(true, t =>
    ///    { 
    ///      DoWork(file2); 
    ///      return null; 
    ///    }));
    ///  } 
    /// </example> 
    /// </summary>
    public class DelegateQueuedTask : QueuedTask
    {
        /// <summary>
        /// The work to perform. Return the result to be passed to the next task, if any.
        /// </summary>
        public Func<DelegateQueuedTask, object> TaskHandler { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isBackground">Whether to perform the work on the background.</param>
        /// <param name="taskHandler">The work to perform.</param>
        public DelegateQueuedTask(bool isBackground, [NotNull] Func<DelegateQueuedTask, object> taskHandler) : base(isBackground)
        {
            // Fixed after construction, since the setter is private. The handler receives this
            // task, so it can read Result and set Cancelled.
            TaskHandler = taskHandler;
        }
    }
}
