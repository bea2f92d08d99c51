using Qualara.Threading;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// Work handed to the background: the task queue's jobs.
    /// </summary>
    public class ThreadingTests
    {
        /// <summary>
        /// The queue takes a job with the same argument as a waiting one when its work is other
        /// work.
        /// </summary>
        [Fact]
        public void AJobWithOtherWorkOnTheSameArgumentIsQueued()
        {
            using (var queue = new TaskQueue(1))
            {
                queue.Suspend();
                Assert.True(queue.EnqueueTask(new WorkTaskInfo<string, int>((a, s) => 1, unique: false), "chr1", true, null));
                Assert.True(queue.EnqueueTask(new WorkTaskInfo<string, int>((a, s) => 2, unique: false), "chr1", true, null));
            }
        }
    }
}
