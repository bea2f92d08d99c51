using System;
using System.Collections.Generic;
using Qualara.Db;

namespace Qualara.Threading.Job
{
    public enum JobStatus
    {
        Pending,
        Running,
        Complete,
        Failed,
        Cancelled
    }

    /// <summary>
    /// Runs jobs in the background and keeps the finished ones for a while; jobs are known by the
    /// id that scheduling gives them.
    /// </summary>
    public interface IJobManager : IDisposable
    {
        NumId ScheduleJob(Job job);
        bool CancelJob(NumId jobId);
        Job GetJobInfo(NumId jobId);
        IList<Job> ListJobs();
    }
}
