using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;

namespace Qualara.Threading
{
    /// <summary>
    /// QualaraTimer is a timer that will periodically raise an event after a defined interval. 'Raise' means being invoked on in a background thread.
    /// </summary>
    /// <remarks>
    /// Differences with System.Timers.Timer:
    ///   - Permits very short intervals without running out of threadpool threads.
    ///   - Entire class is contained in single file, no hierarchy.
    /// 
    /// Similarities with System.Timers.Timer:
    ///   - Method & Event names still the same.
    ///   - Interval property is still Interval, in milliseconds.
    ///   - Enabled functions still the same.
    /// </remarks>
    public class QualaraTimer : IDisposable
    {
        /// <summary>
        /// Interval in milliseconds
        /// </summary>
        public long Interval { get; set; }
        /// <summary>
        /// When false, the timer thread raises Elapsed once, exits and leaves Enabled false.
        /// </summary>
        public bool AutoReset { get; set; }

        public readonly string Name;

        public bool Enabled
        {
            get
            {
                lock (syncRoot)
                    return enabled;
            }
            set
            {
                // Unlocked pre-check, repeated under the lock below. A null exitGate means the
                // timer was disposed, after which Enabled can no longer change.
                if (enabled == value || exitGate == null)
                    return;
                lock (syncRoot)
                {
                    if (enabled == value || exitGate == null)
                        return;
                    enabled = value;
                    if (enabled)
                    {
                        //
                        // A thread that is still alive here was signaled to exit by Stop. The new thread takes a
                        // new generation, so the old one exits without clearing enabled.
                        //
                        // Reset before the thread starts. A gate left signaled by Stop would
                        // otherwise make the new thread exit on its first wait.
                        exitGate.Reset();
                        thread = CreateNewThread();
                        thread.IsBackground = true;
                        thread.Start();
                    }
                    else
                        exitGate.Set(); // Signal thread to exit, Enabled property is already reflecting the correct state.
                }
            }
        }
        [TimersDescription("TimerIntervalElapsed")]
        public event EventHandler<ElapsedEventArgs> Elapsed;

        public event EventHandler Disposed;

        // Timer thread
        private Thread thread;
        private ManualResetEvent exitGate;

        private readonly object syncRoot = new object();
        private bool enabled;
        // Incremented under syncRoot for each new timer thread; older threads exit when it no longer matches.
        private int generation;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the timer, for debugging/diagnostics purposes.</param>
        public QualaraTimer(string name = null)
        {
            // The default name uses the interval at this point, 100, also when the other
            // constructor sets a different interval afterwards.
            Interval = 100;
            Name = name ?? "QualaraTimer(" + Interval + ")";
            AutoReset = true;
            // Created unsignaled. It stays for the timer's lifetime and is only nulled by Dispose.
            exitGate = new ManualResetEvent(false);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="interval">The desired interval.</param>
        /// <param name="name">Name of the timer, for debugging/diagnostics purposes.</param>
        public QualaraTimer(long interval, string name = null) : this(name)
        {
            Interval = interval;
        }

        /// <summary>
        /// Start the timer.
        /// </summary>
        public void Start()
        {
            Enabled = true; // Go through property for synchronization
        }

        /// <summary>
        /// Stop the timer.
        /// </summary>
        public void Stop()
        {
            Enabled = false; // Go through property for synchronization
        }

        /// <summary>
        /// Reset the timer.
        /// </summary>
        public void Reset()
        {
            // Restarts timing from zero with a fresh thread and stopwatch. It also starts a
            // stopped timer, since enabled is forced to true.
            lock (syncRoot)
            {
                if (exitGate == null)
                    return; // Disposed already

                // Kill off running thread
                exitGate.Set();

                // Switch flags for new thread that we will start
                enabled = true;
                // Create new thread, new timer instance
                thread = CreateNewThread();
                thread.IsBackground = true;
                exitGate.Reset(); // Do this AFTER creating the new thread
                thread.Start();
            }
        }

        /// <summary>
        /// Disposes the timer.
        /// </summary>
        public void Dispose()
        {
            System.EventHandler disposedHandler;
            lock (syncRoot)
            {
                // The gate is nulled under the lock before Set and Dispose. The timer thread reads
                // it under the same lock, so it either sees null and exits, or holds a reference
                // whose WaitOne returns on Set or throws ObjectDisposedException, which is caught.
                ManualResetEvent g = exitGate;
                if (g != null)
                {
                    exitGate = null;
                    g.Set();
                    g.Dispose();
                }
                // Read under the lock and invoked outside it. Disposed is raised on every call,
                // repeated ones included.
                disposedHandler = Disposed;
            }
            if (disposedHandler != null)
                disposedHandler(this, new EventArgs());
        }

        private Thread CreateNewThread()
        {
            // Called under syncRoot.
            int myGeneration = ++generation;
            return new Thread(() =>
            {
                // Ticks are aligned to multiples of Interval counted from this thread's start, not
                // from the end of the previous handler.
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                do
                {
                    // Read each cycle, so a changed Interval applies from the next wait. Interval
                    // must be at least 1; 0 makes the modulo below throw on the timer thread.
                    long millisInt = Interval;
                    long millis = stopWatch.ElapsedMilliseconds;
                    // Interval 100, elapsed 250: wait 50, waking at 300. Elapsed 360 after a slow
                    // handler: 100 - 60 = 40, raised to the 50 floor, so waits are never shorter
                    // than half an interval.
                    long waitFor = Math.Max(millisInt >> 1, millisInt - (millis % millisInt)); // After expiry if busy, check again in half an interval
                    ManualResetEvent gate;
                    lock (syncRoot)
                        if ((gate = exitGate) == null || myGeneration != generation)
                            break;
                    try
                    {
                        if (gate.WaitOne(TimeSpan.FromMilliseconds(waitFor)))
                            break; // Exit gate was signaled, killing the thread.
                    }
                    catch (ObjectDisposedException) // Gate was signalled externally and disposed of. 
                    {
                        break;
                    }
                    lock (syncRoot)
                        if (myGeneration != generation)
                            break;
                    // Runs on the timer thread; a slow handler delays the next tick. millis was
                    // read before the wait, so it is the total at the start of this wait, about 0
                    // on the first tick.
                    OnTimerElapsed(millis);
                } while (AutoReset);
                stopWatch.Stop();
                // Cleared when the current thread exits, so Enabled reads false after a one-shot, a Stop
                // or a Dispose.
                lock (syncRoot)
                    if (myGeneration == generation)
                        enabled = false;
            });
        }

        /// <summary>
        /// This allows to invoke on the 'event thread'
        /// </summary>
        /// <param name="elapsedMillis">The total number of milliseconds that passed. This does not necessarily equal the specified Interval.</param>
        protected virtual void OnTimerElapsed(long elapsedMillis)
        {
            EventHandler<ElapsedEventArgs> hndlr = Elapsed;
            if (hndlr != null)
                hndlr(this, new ElapsedEventArgs(elapsedMillis));
        }

        /// <summary>
        /// Returns the name of this timer instance.
        /// </summary>
        /// <returns>The Name field value.</returns>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    ///   Provides data for the <see cref='QualaraTimer.Elapsed'/> event.
    /// </summary>
    public class ElapsedEventArgs : EventArgs
    {
        /// <summary>
        /// The number of milliseconds that elapsed.
        /// </summary>
        public readonly long ElapsedMilliseconds;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="elapsedMilliseconds">The number of milliseconds that elapsed.</param>
        public ElapsedEventArgs(long elapsedMilliseconds)
        {
            ElapsedMilliseconds = elapsedMilliseconds;
        }
    }
}
