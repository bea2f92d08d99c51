/*
 * Cancellable task that hands every progress assignment to a caller-supplied callback and keeps
 * cancellation as a local flag set by Cancel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    public class CustomProgressCancellableTask : CancellableTaskImpl
    {
        /// <summary>
        /// Null until the first assignment, since the constructor sets no initial value.
        /// </summary>
        private ProgressInfo progress;
        private readonly Action<ProgressInfo> reportProgress;
        private bool cancelled;

        public CustomProgressCancellableTask([NotNull] Action<ProgressInfo> reportProgress)
        {
            this.reportProgress = reportProgress;
            cancelled = false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool IsCancelled()
        {
            return cancelled;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Cancel()
        {
            cancelled = true;
            return true;
        }

        public override ProgressInfo Progress
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return progress; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                progress = value;
                // The callback runs synchronously on the reporting thread after the field is
                // updated, so it sees the same value Progress returns; a null value is passed
                // through as well.
                reportProgress(value);
            }
        }
    }
}
