using System.ComponentModel;

namespace Qualara.Threading
{
    /// <summary>
    /// Something that queues its work on a task queue, in a bucket, reporting on a sync context.
    /// </summary>
    public interface IQueueAware
    {
        ITaskQueue Queue { get; }
        IBucket Bucket { get; }
        ISynchronizeInvoke SyncContext { get; }
    }
}
