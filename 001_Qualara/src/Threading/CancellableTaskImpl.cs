/*
 * Base for cancellable tasks that routes Report and CanContinue through the abstract Progress
 * setter, so subclasses supply only the cancellation state and what a progress assignment does.
 */
using System.Runtime.CompilerServices;

namespace Qualara.Threading
{
    public abstract class CancellableTaskImpl : ICancellableTask
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual void Report(ProgressInfo value)
        {
            Progress = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual bool CanContinue(ProgressInfo progress)
        {
            // Cancellation is checked before storing, so a cancelled task doesn't publish the
            // value; null progress only polls.
            if (IsCancelled())
            {
                return false;
            }

            if (progress != null)
                Progress = progress;

            return true;
        }

        public abstract bool IsCancelled();

        public abstract bool Cancel();

        public abstract ProgressInfo Progress { get; set; }
    }
}
