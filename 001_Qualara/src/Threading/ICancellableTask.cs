using System;

namespace Qualara.Threading
{
    /// <summary>
    /// Handle that work receives to report progress and to learn whether it was cancelled.
    /// </summary>
    public interface ICancellableTask : IProgress<ProgressInfo>
    {
        ProgressInfo Progress { get; set; }

        bool IsCancelled();

        /// <summary>
        /// Returns true when the cancellation took effect.
        /// </summary>
        bool Cancel();

        /// <summary>
        /// False when the work was cancelled and should stop; a non-null progress is reported.
        /// </summary>
        bool CanContinue(ProgressInfo progress);
    }
}
