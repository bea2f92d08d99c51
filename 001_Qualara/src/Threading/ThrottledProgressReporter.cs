/*
 * Decorator that forwards cancellation to an inner task and throttles progress. An update reaches
 * the inner task when no timing window is open or the delay has passed since the window opened. An
 * update whose count has reached the maximum always goes through.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    public class ThrottledProgressReporter : CancellableTaskImpl
    {
        private readonly Stopwatch watch;
        private readonly long reportDelayMillis;
        private readonly ICancellableTask status;

        public ThrottledProgressReporter(
            [NotNull] ICancellableTask status,
            long reportDelayMillis = 125)
        {
            this.status = status;
            this.reportDelayMillis = reportDelayMillis;
            this.watch = new Stopwatch();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            return status.IsCancelled();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            return status.Cancel();
        }

        public override ProgressInfo Progress
        {
            // Returns the inner task's value, so a dropped update is never visible here.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return status.Progress; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set {
                // A count at or above the maximum is always forwarded and stops the watch.
                if (value.Progress >= value.Maximum)
                {
                    watch.Stop();
                }
                else if (watch.IsRunning)
                {
                    // Reset also stops the watch, so the update after a forwarded one starts a new
                    // window and is forwarded too. For example, with the default of 125 ms,
                    // updates at 0, 50, 100, 130, 140 and 200 ms forward those at 0, 130 and 140,
                    // and drop 50, 100 and 200.
                    if (watch.ElapsedMilliseconds < reportDelayMillis)
                    {
                        return;
                    }

                    watch.Reset();
                }
                else
                {
                    // The first update after construction, completion or a reset is forwarded and
                    // starts timing.
                    watch.Start();
                }

                status.Progress = value;
            }
        }
    }
}
