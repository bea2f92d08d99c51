using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    /// <summary>
    /// represents a progress that notifys changes only if it reaches a certain threashold
    /// </summary>
    public class MinimumDifferenceProgressReporter : CancellableTaskImpl
    {
        /// <summary>
        /// 2 percent is default minimum
        /// </summary>
        private const int DEFAULT_MIN_PROGRESS = 2;

        /// <summary>
        /// report progress every 125 milliseconds at most
        /// </summary>
        private const long DEFAULT_REPORT_DELAY_MILLIS = 125;

        /// <summary>
        /// progress status object
        /// </summary>
        private readonly ICancellableTask status;

        /// <summary>
        /// minimum difference to report happeing
        /// </summary>
        private readonly int minProgressDifference;
        /// <summary>
        /// timestamp since last report
        /// </summary>
        private readonly Stopwatch watch;

        /// <summary>
        /// the delay between reported progress notifictaions
        /// </summary>
        private readonly long reportDelayMillis;

        /// <summary>
        /// cached progres information to track difference
        /// </summary>
        private ProgressInfo lastProgress;

        /// <summary>
        /// creates a new minimum difference progress reporter
        /// </summary>
        /// <param name="status">the status object to hold the progress</param>
        /// <param name="reportDelayMillis">minimum time between progress report</param>
        /// <param name="minProgressDifference">minimum differnce percentage to report progress</param>
        public MinimumDifferenceProgressReporter([NotNull] ICancellableTask status, long reportDelayMillis = DEFAULT_REPORT_DELAY_MILLIS, int minProgressDifference = DEFAULT_MIN_PROGRESS)
        {
            this.status = status;
            // A negative delay falls back to the 125 ms default. Zero is kept and turns the time
            // check off.
            this.reportDelayMillis = reportDelayMillis >= 0 ? reportDelayMillis : DEFAULT_REPORT_DELAY_MILLIS;
            // A negative difference falls back to 2 percent. Zero lets any change through once the
            // delay has passed.
            this.minProgressDifference = minProgressDifference >= 0 ? minProgressDifference : DEFAULT_MIN_PROGRESS;
            watch = new Stopwatch();
        }

        /// <inheritdoc />
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            // Cancellation state lives on the wrapped status; this object keeps none of its own.
            return status.IsCancelled();
        }

        /// <inheritdoc />
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            return status.Cancel();
        }

        /// <inheritdoc />
        public override ProgressInfo Progress
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] get
            {
                // Reads the wrapped status, so callers see the last value that got through, not
                // every value that was set.
                return status.Progress;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] set
            {
                // A value at or past its maximum is always forwarded, so the final report is never
                // held back. Otherwise a value is forwarded only when the delay has passed and the
                // percentage gap is large enough. With defaults, going from 40% to 41% after 200
                // ms is dropped, 43% after 100 ms is dropped, and 43% after 200 ms is forwarded.
                if (value.Progress >= value.Maximum)
                {
                    // With the watch stopped, the next value takes the start branch, which
                    // forwards it at once and restarts timing.
                    watch.Stop();
                }
                else if (watch.IsRunning)
                {
                    // dont update when running out of delay
                    if (watch.ElapsedMilliseconds < reportDelayMillis) return;

                    // dont update when running out of progress delta
                    if (lastProgress != null
                        && value.ProgressPercentage - lastProgress.ProgressPercentage < minProgressDifference)
                        return;

                    // reset delay watch
                    watch.Restart();
                }
                else
                {
                    // running should be false here
                    watch.Start();
                }

                // cache where we are now
                lastProgress = new ProgressInfo(value.Progress, value.Maximum);

                // report to originating status object
                status.Progress = value;
            }
        }
    }
}
