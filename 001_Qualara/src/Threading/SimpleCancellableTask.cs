/*
 * Provides a child task that keeps its own progress and cancel flag and announces changed progress
 * through ProgressReported, plus a helper that sums several children into one progress value.
 */
using System;
using System.Collections.Generic;

namespace Qualara.Threading
{
    /// <summary>
    /// simple cancellable task is a child of an aggregate task 
    /// and has individual progess reports and cancellation states
    /// </summary>
    public class SimpleCancellableTask : CancellableTaskImpl
    {
        public event EventHandler<ProgressInfoEventArgs> ProgressReported;

        private bool isCancelled;
        private ProgressInfo progress;

        public override ProgressInfo Progress
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get
            {
                return progress;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            set
            {
                // object.Equals skips the event when the same instance or an equal value is set
                // again, so subscribers see only changes
                if (Equals(progress, value)) return;

                progress = value;
                ProgressReported?.Invoke(this, new ProgressInfoEventArgs(progress));
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            // the flag is never cleared; always returns true
            return isCancelled = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            return isCancelled;
        }
    }

    public static class AggregateTaskUtils
    {
        /// <summary>
        /// each entry counts as 100 steps and a null entry as 0 of 100: 50%, null and 100% give
        /// 150/300; an empty sequence gives 0/0
        /// </summary>
        public static ProgressInfo CalculateProgress(IEnumerable<ProgressInfo> progressInfos)
        {
            var value = 0;
            var maximum = 0;

            foreach (var progressInfo in progressInfos)
            {
                value += progressInfo?.ProgressPercentage ?? 0;
                maximum += 100;
            }

            return new ProgressInfo(value, maximum);
        }
    }
}
