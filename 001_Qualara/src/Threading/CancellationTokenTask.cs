/*
 * Wraps a CancellationToken as a cancellable task. Cancellation is read from the token, Cancel
 * can't trigger it, and Report forwards the raw count to an optional IProgress<int> before storing
 * the value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Qualara.Threading
{
    public class CancellationTokenTask : CancellableTaskImpl
    {
        private readonly IProgress<int> progress;

        /// <summary>
        /// Auto-property, so assigning it directly, as the base CanContinue does, stores the value
        /// without reaching the IProgress sink; only Report forwards.
        /// </summary>
        public override ProgressInfo Progress { get; set; }

        public CancellationToken CancellationToken { get; }

        public CancellationTokenTask(
            CancellationToken cancellationToken,
            IProgress<int> progress, int maximum = 100)
        {
            this.progress = progress;
            this.Progress = new ProgressInfo(0, maximum);
            CancellationToken = cancellationToken;
        }

        public CancellationTokenTask(CancellationToken cancellationToken) : this(cancellationToken, null)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            return CancellationToken.IsCancellationRequested;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            // A token can only observe cancellation, not request it, so this always returns false.
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void Report(ProgressInfo value)
        {
            if (progress != null)
            {
                // Sends the raw count, not the percentage: 30 of 60 reports 30.
                progress.Report(value.Progress);
            }
            Progress = value;
        }
    }
}
