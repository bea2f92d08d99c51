/*
 * Base for pollable items: subclasses supply IsOnline and Poll, while RecordLatency stores the
 * value that LatencyMillis returns.
 */
namespace Qualara.Threading
{
    public abstract class PollableImpl : IPollable
    {
        public abstract bool IsOnline { get; }
        public virtual long LatencyMillis { get; internal set; }

        protected PollableImpl()
        {
        }

        public abstract long Poll();

        public virtual void RecordLatency(long latencyMillis)
        {
            LatencyMillis = latencyMillis;
        }
    }
}
