/*
 * Plain holder of a task queue, bucket and synchronization target, set through the constructor or
 * the properties; the parameterless constructor leaves all three null.
 */
using System.ComponentModel;

namespace Qualara.Threading
{
    public class QueueAware : IQueueAware
    {
        public ITaskQueue Queue { get; set; }
        public IBucket Bucket { get; set; }
        public ISynchronizeInvoke SyncContext { get; set; }

        public QueueAware(ITaskQueue queue, IBucket bucket, ISynchronizeInvoke syncContext)
        {
            Queue = queue;
            Bucket = bucket;
            SyncContext = syncContext;
        }

        public QueueAware()
        {
        }
    }
}
