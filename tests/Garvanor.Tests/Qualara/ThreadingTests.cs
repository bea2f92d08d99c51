using System.Threading;
using System.Windows.Forms;
using Qualara;
using Qualara.Threading;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// Work handed to the background: a control's single task, and the task queue's jobs.
    /// </summary>
    public class ThreadingTests
    {
        /// <summary>A control's single task runs the operation of each call, not only the first's.</summary>
        [Fact]
        public void EachSingleTaskOfAControlRunsItsOwnOperation()
        {
            using (var control = new Control())
            using (var first = new ManualResetEventSlim())
            using (var second = new ManualResetEventSlim())
            {
                control.SingleTaskAsync(() => first.Set(), null, null);
                Assert.True(first.Wait(10000));
                control.SingleTaskAsync(() => second.Set(), null, null);
                Assert.True(second.Wait(10000), "the second operation did not run");
            }
        }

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
