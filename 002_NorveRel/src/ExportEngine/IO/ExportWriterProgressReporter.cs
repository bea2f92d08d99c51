/*
 * Wraps a cancellable task status and passes progress updates through to it at most about once per
 * REPORT_DELAY_MILLIS, while always passing an update that has reached its maximum.
 */
using System.Diagnostics;
using Qualara.Threading;


namespace NorveRel.ExportEngine.IO
{
    internal class ExportWriterProgressReporter
    {
        internal const int PROGRESS_REPORT_RECORDS = 50;
        private const int REPORT_DELAY_MILLIS = 1000;

        private readonly Stopwatch watch;
        private readonly ICancellableTask status;

        public ExportWriterProgressReporter(ICancellableTask status)
        {
            this.status = status;
            this.watch = new Stopwatch();
        }

        public bool IsCancelled()
        {
            return status.IsCancelled();
        }

        public bool Cancel()
        {
            return status.Cancel();
        }

        public ProgressInfo Progress
        {
            get => status.Progress;
            // Trace: updates at 0, 500 and 1200 ms are passed, dropped and passed. The one at 1200
            // ms resets and stops the stopwatch, so the next update is passed at once and starts
            // it again.
            set
            {
                if (value.Progress >= value.Maximum)
                {
                    watch.Stop();
                }
                else
                {
                    if (watch.IsRunning)
                    {
                        if (watch.ElapsedMilliseconds < REPORT_DELAY_MILLIS)
                            return;
                        watch.Reset();
                    }
                    else
                    {
                        watch.Start();
                    }
                }
                status.Progress = value;
            }
        }

        public void Report(ProgressInfo value)
        {
            Progress = value;
        }
    }
}
