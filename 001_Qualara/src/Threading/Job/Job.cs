using System;
using Qualara.Db;
using JetBrains.Annotations;

namespace Qualara.Threading.Job
{
    /// <summary>
    /// Job representation for a managed thread job through <see cref="IJobManager" />.
    /// Once scheduled, Job becomes immutable as JobManager will not alter Job.
    /// However, all members are read-write public, and can be used freely before scheduling and/or construction,
    /// in a single threaded environment.
    /// </summary>
    public class Job : ICloneable
    {
        /// <summary>
        /// Unique identifier for the job, assigned by the JobManager when it is scheduled.
        /// Can be used to cancel or look up job by the IJobManager.
        /// </summary>
        public NumId JobId { get; internal set; }

        /// <summary>
        /// Set only by the constructor or a subclass; the parameterless constructor used for JSON
        /// leaves it null until deserialization fills it.
        /// </summary>
        [NotNull]
        public string DisplayName { get; protected set; }

        [CanBeNull]
        public string Comment { get; set; }

        /// <summary>
        /// Current status message being displayed for the job.
        /// It is more convenient to include the status message here,
        /// rather than expecting the client to query the progress structure.
        /// </summary>
        [CanBeNull]
        public string Message { get; set; }

        /// <summary>
        /// Current job status; managed internally by the JobManager.
        /// </summary>
        public JobStatus Status { get; internal set; }

        /// <summary>
        /// Current progress, updated and managed by the Handler.
        /// In order to ensure thread safety, the JobManager does not modify the progress.
        /// </summary>
        [CanBeNull]
        public ProgressInfo Progress { get; internal set; }

        /// <summary>
        /// Username of the user that started the job through machine login.
        /// </summary>
        [CanBeNull]
        public string Username { get; internal set; }


        /// <summary>
        /// If the Handler resulted in an Exception, saved here by the JobManager/JobItem.
        /// </summary>
        [CanBeNull]
        public Exception Error { get; internal set; }

        /// <summary>
        /// Various time information automatically maintained by the JobManager.
        /// The creation time of the job.
        /// </summary>
        [CanBeNull]
        public DateTime? CreationTime { get; internal set; }

        /// <summary>
        /// Start time at the moment the job starts running.
        /// </summary>
        [CanBeNull]
        public DateTime? StartTime { get; internal set; }

        /// <summary>
        /// End time at the moment the job ends.
        /// </summary>
        [CanBeNull]
        public DateTime? EndTime { get; internal set; }

        /// <summary>
        /// Updated to current time when the Handler reports progress.
        /// </summary>
        [CanBeNull]
        public DateTime? PingTime { get; internal set; }


        /// <summary>
        /// Handler function to run the job.  
        /// </summary>
        [NotNull]
        public Action<ICancellableTask> Handler { get; internal set; }

        /// <summary>
        /// Shallow copy: the Progress, Error and Handler references are shared with the clone.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        public Job(string displayName, Action<ICancellableTask> handler, string comment = null)
        {
            DisplayName = displayName;
            Comment = comment;
            Handler = handler;
            Status = JobStatus.Pending;
        }

        // For Json
        public Job()
        {
        }

        // Exclude Handler and Error from serialization
        [UsedImplicitly]
        public bool? ShouldSerialize(string fieldName)
        {
            // Returning false excludes the field from serialization; Handler is a delegate and
            // Error an exception, which don't round-trip.
            return !string.Equals(fieldName, nameof(Handler)) && !string.Equals(fieldName, nameof(Error));
        }
    }

    public static class JobExtensions
    {
        // Is the job already finished executing?
        public static bool IsFinished(this Job job)
        {
            // Any status other than Running or Pending counts as finished, so new terminal
            // statuses are covered automatically.
            return job.Status != JobStatus.Running && job.Status != JobStatus.Pending;
        }
    }
}
