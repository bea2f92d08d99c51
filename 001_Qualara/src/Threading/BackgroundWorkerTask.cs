/*
 * Adapts a BackgroundWorker to the cancellable-task contract. Cancellation checks read the
 * worker's CancellationPending flag, and Cancel forwards to CancelAsync only when the worker
 * allows cancellation. Every assignment to Progress is stored and then forwarded through
 * ReportProgress, with the user object when one is set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Qualara.Threading
{
    public class BackgroundWorkerTask : CancellableTaskImpl
    {
        private readonly BackgroundWorker worker;
        private ProgressInfo currentProgress;

        public BackgroundWorkerTask(BackgroundWorker worker)
        {
            this.worker = worker;
            // Starts at 0 of the default maximum of 100, so the getter has a value before the
            // first report.
            this.currentProgress = new ProgressInfo(0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            return worker.CancellationPending;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            // BackgroundWorker.CancelAsync throws InvalidOperationException when
            // WorkerSupportsCancellation is false, so this returns false instead of calling it.
            if (!worker.WorkerSupportsCancellation)
            {
                return false;
            }

            worker.CancelAsync();
            return true;
        }

        public override ProgressInfo Progress
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return currentProgress; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set {
                currentProgress = value;

                if (currentProgress.UserObject != null)
                {
                    // ReportProgress takes a percentage, so count and maximum collapse to
                    // ProgressPercentage; for example, 30 of 60 is sent as 50.
                    worker.ReportProgress(currentProgress.ProgressPercentage, currentProgress.UserObject);
                }
                else
                {
                    worker.ReportProgress(currentProgress.ProgressPercentage);
                }
            }
        }
    }
}
