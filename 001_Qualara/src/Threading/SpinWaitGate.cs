/*
 * Blocks waiters until Release has been called Count times; an optional task is polled so that
 * waiting can end early on cancellation.
 */
using System.Threading;

namespace Qualara.Threading
{
    public class SpinWaitGate
    {
        private int completed;
        private readonly ManualResetEvent gate;
        private readonly int Count;

        public SpinWaitGate(int count)
        {
            completed = 0;
            Count = count;
            gate = new ManualResetEvent(false);
        }

        public void Release()
        {
            // calls beyond Count keep the gate open
            if (Interlocked.Increment(ref completed) >= Count)
            {
                gate.Set();
            }
        }

        /// <summary>
        /// returns false only when status was cancelled; without status it waits with no timeout
        /// </summary>
        public bool Wait(ICancellableTask status = null, int pollDelayMillis = 250)
        {
            if (status == null) return gate.WaitOne();

            do
            {
                if (status.IsCancelled()) return false;
            } while (!gate.WaitOne(pollDelayMillis));

            return true;
        }
    }
}
