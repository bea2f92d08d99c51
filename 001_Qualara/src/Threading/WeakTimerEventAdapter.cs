using System;
using System.Timers;

namespace Qualara.Threading
{
    /// <summary>
    /// Forwards timer events to a weakly referenced host, so that the
    /// timer does not keep the host alive.
    /// </summary>
    public class WeakTimerEventAdapter : IDisposable
    {
        /// <summary>
        /// Set to null once the adapter is detached, so later events are ignored.
        /// </summary>
        QualaraTimer timer;
        // Weak ref to the parent, NOT the timer!  This is important because we set up
        // a strong event handler to Timer_Elapsed(), which means that the Timer will
        // keep *us* alive until it gets disposed
        private readonly WeakReference parent;

        public WeakTimerEventAdapter(QualaraTimer timer, ITimerEventHost parent)
        {
            this.timer = timer;
            this.parent = new WeakReference(parent);
            Subscribe();
        }

        public void Subscribe()
        {
            // Removing the handler before adding it stops repeated calls from adding it twice and
            // firing the parent twice per tick.
            timer.Elapsed -= this.Timer_Elapsed;
            timer.Elapsed += Timer_Elapsed;
        }

        public void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (timer == null)
                return;

            // The parent can still be collected after this check, which would make Target null in
            // the call below.
            if (!parent.IsAlive)
            {
                // The timer's reference to this adapter is dropped once the parent is gone, so the
                // adapter can be collected as well.
                timer.Elapsed -= this.Timer_Elapsed;
                timer = null;
                return;
            }
            ((ITimerEventHost)parent.Target).OnTimerElapsed(sender, e);
        }

        public void Dispose()
        {
            if (timer != null)
            {
                timer.Elapsed -= this.Timer_Elapsed;
                timer = null;
            }
        }
    }
}
