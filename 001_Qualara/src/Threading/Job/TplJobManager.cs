/*
 * Runs submitted jobs in-process on TPL tasks, at most ThreadCount at a time, and keeps a bounded
 * history of them for lookup. ScheduleJob copies each job, gives it an ID and wraps it in a
 * JobItem, which is both the tracked record and the cancellable task passed to the Handler. The
 * task body and its continuations end each job through EndJob, which also trims old finished jobs.
 * Job state and both collections change only while SyncRoot is held, and callers receive clones,
 * not the tracked instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Qualara.Common;
using Qualara.Db;

namespace Qualara.Threading.Job
{
    // A simple in-process Job manager that uses TPL
    public class TplJobManager : IJobManager
    {
        /// <summary>
        /// Shared with JobItem so that progress updates from handlers are serialized with the
        /// status changes made here.
        /// </summary>
        internal readonly object SyncRoot = new object();

        // How many jobs to run in parallel? Default is only one
        public int ThreadCount { get; set; }

        // How many finished jobs to retain?
        public int MaxFinishedJobs { get; set; }

        // For testing
        public IClock Clock { get; set; }

        /// <summary>
        /// Created on the first ScheduleJob, so ThreadCount must be set before then; later changes
        /// have no effect.
        /// </summary>
        private TaskScheduler TaskScheduler;

        // All jobs since we started
        private readonly LinkedList<JobItem> jobs;
        /// <summary>
        /// Holds the same items as the jobs list, keyed by ID; every add, removal and clear touches
        /// both.
        /// </summary>
        private readonly IDictionary<NumId, JobItem> jobsMap;

        // Job IDs to assign
        private long idSeq;

        public TplJobManager()
        {
            idSeq = 0;
            jobs = new LinkedList<JobItem>();
            jobsMap = new Dictionary<NumId, JobItem>();
            ThreadCount = 1;
            MaxFinishedJobs = 500;
            Clock = new SystemClock();
        }

        public NumId ScheduleJob(Job job)
        {
            if (job == null)
                throw new ArgumentNullException(nameof(job));

            lock (SyncRoot)
            {
                // Lazy initialization of task scheduler
                if (TaskScheduler == null)
                {
                    TaskScheduler = new LimitedConcurrencyTaskScheduler(Math.Max(1, ThreadCount));
                }

                // Allocate new job id. idSeq is protected by the sync root above.
                idSeq++;
                var jobId = new NumId(idSeq);
                // After the ID long.MaxValue - 1 is issued the counter resets, so the next job
                // gets ID 1.
                if (idSeq >= long.MaxValue - 1)
                    idSeq = 0;  // wrap around

                // The copy is what gets tracked and updated, so the caller's object does not
                // receive the ID, times or status.
                job = (Job) job.Clone();
                job.JobId = jobId;
                job.CreationTime = Clock.UtcNow;
                job.Username = Environment.UserName;

                var item = new JobItem(this, job);

                // Add as pending
                jobs.AddLast(item);
                jobsMap[jobId] = item;  // Add to lookup

                // The JobItem is the task state and its token is the task's token, so a cancel
                // signalled before the task starts makes TPL skip the body.
                Task task = new Task(o =>   // we refer to variables on-demand, so don't pass it
                {
                    var jobItem = (JobItem) o;

                    lock (SyncRoot)
                    {
                        jobItem.Job.StartTime = Clock.UtcNow;
                        jobItem.Job.Status = JobStatus.Running;
                    }

                    if (jobItem.Token.IsCancellationRequested)
                        lock (SyncRoot)
                        {
                            EndJob(jobItem.Job, JobStatus.Cancelled);
                        }
                    
                    try
                    {
                        // The handler runs outside the lock and gets the JobItem, through which it
                        // checks cancellation and reports progress.
                        jobItem.Job.Handler(jobItem);

                        // A cancel requested while the handler ran ends the job as Cancelled even
                        // though the handler returned normally.
                        if (jobItem.Token.IsCancellationRequested)
                        {
                            lock (SyncRoot)
                            {
                                EndJob(jobItem.Job, JobStatus.Cancelled);
                            }
                        }
                        else
                        {
                            lock (SyncRoot)
                            {
                                EndJob(jobItem.Job, JobStatus.Complete);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        lock (SyncRoot)
                        {
                            jobItem.Job.Error = ex;
                            EndJob(jobItem.Job, JobStatus.Failed);
                        }
                    }
                }, item, item.TokenSource.Token, TaskCreationOptions.LongRunning | TaskCreationOptions.HideScheduler);
 

                // Cancel directly if not already running by task scheduler if cancellation is requested
                task.ContinueWith((t, o) =>
                {
                    // Runs only when the task ended Canceled, which happens when its token was
                    // signalled before the body started, so the job is ended here instead.
                    var jobItem = (JobItem) o;

                    lock (SyncRoot)
                    {
                        EndJob(jobItem.Job, JobStatus.Cancelled);
                    }
                }, item, CancellationToken.None,
                    TaskContinuationOptions.NotOnRanToCompletion
                    | TaskContinuationOptions.NotOnFaulted
                    | TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler);

                // Fault if faulted
                task.ContinueWith((t, o) =>
                    {
                        // Runs only when the task itself faulted; the stored error is the task's
                        // AggregateException.
                        var jobItem = (JobItem) o;

                        lock (SyncRoot)
                        {
                            jobItem.Job.Error = t.Exception;
                            EndJob(jobItem.Job, JobStatus.Failed);
                        }
                    }, item, CancellationToken.None,
                    TaskContinuationOptions.NotOnRanToCompletion
                    | TaskContinuationOptions.NotOnCanceled
                    | TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler);

                // Schedule the task
                task.Start(TaskScheduler);

                return jobId;
            }
        }

        public bool CancelJob(NumId jobId)
        {
            lock (SyncRoot)
            {
                JobItem item;
                if (jobsMap.TryGetValue(jobId, out item))
                {
                    // Unknown jobs, jobs removed by cleanup and finished jobs fall through and
                    // return false.
                    if (!item.Job.IsFinished())
                    {
                        // The status is set before the token is signalled, so readers see
                        // Cancelled at once.
                        EndJob(item.Job, JobStatus.Cancelled);

                        // Cancel it
                        item.Cancel();
                        return true;
                    }
                }
            }

            return false;
        }

        public Job GetJobInfo(NumId jobId)
        {
            lock (SyncRoot)
            {
                if (jobsMap.TryGetValue(jobId, out var item))
                    return (Job) item.Job.Clone();
            }

            return null;
        }

        public IList<Job> ListJobs()
        {
            lock (SyncRoot)
            {
                return jobs.Select(item => (Job) item.Job.Clone()).ToList();
            }
        }

        public void Dispose()
        {
            lock (SyncRoot)
            {
                // Cancel all jobs
                var iter = jobs.ToList();

                // Both collections are emptied first; unfinished jobs are only signalled to cancel
                // and are no longer reported.
                jobs.Clear();
                jobsMap.Clear();

                foreach (var item in iter)
                {
                    if (!item.Job.IsFinished())
                        item.Cancel();
                }
            }
        }

        /// <summary>
        /// Every call site holds SyncRoot, so status, end time and the collections change together.
        /// </summary>
        private void EndJob(Job job, JobStatus status)
        {
            // Finish job marking
            job.Status = status;
            // A job can be ended more than once, for example by CancelJob and again when its task
            // finishes; the first call sets EndTime and the last status wins.
            if (job.EndTime == null)
                job.EndTime = Clock.UtcNow;

            // Clean up when appropriate
            CleanupFinishedJobs();
        }

        /// <summary>
        /// The limit counts every tracked job, pending and running included, but only finished ones
        /// are removed, oldest first. With MaxFinishedJobs 500 and 501 jobs where the oldest is
        /// running, the oldest finished one is removed and the walk stops at 500; with too few
        /// finished jobs the list stays over the limit.
        /// </summary>
        private void CleanupFinishedJobs()
        {
            // Clean finished jobs
            if (jobs.Count > 0 && jobs.Count > MaxFinishedJobs)
            {
                // Remove from beginning
                var node = jobs.First;
                while (node != null)
                {
                    var next = node.Next;

                    if (node.Value.Job.IsFinished())
                    {
                        jobs.Remove(node);
                        jobsMap.Remove(node.Value.Job.JobId);

                        if (jobs.Count <= MaxFinishedJobs)
                            break;
                    }

                    node = next;
                }
            }
        }
    }

    // Internal job item representation in parallel task lists
    internal class JobItem : CancellableTaskImpl
    {
        private readonly TplJobManager manager;

        internal readonly Job Job;
        internal readonly CancellationTokenSource TokenSource;
        internal readonly CancellationToken Token;

        public JobItem(TplJobManager manager, Job job)
        {
            this.manager = manager;
            Job = job;

            // One token source per job; its token is given to the TPL task and read by
            // IsCancelled.
            TokenSource = new CancellationTokenSource();
            Token = TokenSource.Token;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            return Token.IsCancellationRequested;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            // Only signals the token; the job's status is changed by CancelJob or by the task, and
            // the result is always true.
            TokenSource.Cancel();
            return true;
        }

        public override ProgressInfo Progress
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Job.Progress;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // Setting progress under the manager's lock also updates PingTime and, when
                // UserObject is a string, copies it into Message; the getter reads without
                // locking.
                lock (manager.SyncRoot)
                {
                    Job.Progress = value;
                    Job.PingTime = manager.Clock.UtcNow; // Record last ping time

                    // Automatically convert UserObject to status
                    // Can be overwritten later by Handler
                    if (value?.UserObject is string userStr)
                        Job.Message = userStr;
                }
            }
        }
    }
}
