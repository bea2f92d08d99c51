/*
 * Debounces an action. Each Run call restarts a stopwatch and counts a request, and one background
 * helper thread waits until no Run has come for DelayIntervalMillis, then invokes the action once.
 * With RunImmediatelyWhenIdle set, a Run that arrives after a quiet interval invokes the action at
 * once on the caller's thread. Run and the helper share the stopwatch, the request count and the
 * shutdown flag under SyncRoot. Dispose sets the flag and an exit gate so the helper leaves its
 * waits.
 */
using System;
using System.Diagnostics;
using System.Threading;
using JetBrains.Annotations;

namespace Qualara.Threading
{
    public class DelayTimer : IDisposable
    {
        public int DelayIntervalMillis { get; set; }
        public bool RunImmediatelyWhenIdle { get; set; }

        private readonly object SyncRoot = new object();

        private readonly Stopwatch watch;
        private Thread delayThread;
        private Action action;
        private ManualResetEvent exitGate;
        private int startCount;
        private bool shutdown;

        public DelayTimer([NotNull] Action action, int delayIntervalMillis = 100)
        {
            this.action = action;
            DelayIntervalMillis = delayIntervalMillis;
            RunImmediatelyWhenIdle = false;
            watch = new Stopwatch();
            exitGate = new ManualResetEvent(false);
            startCount = 0;
            shutdown = false;
        }

        public void Run()
        {
            bool runNow = false;
            lock (SyncRoot)
            {
                if (shutdown)
                    return;
                // Idle means no Run or action has restarted the stopwatch within the interval.
                // Only then, and only with RunImmediatelyWhenIdle, is the helper bypassed.
                if ((!watch.IsRunning || watch.ElapsedMilliseconds >= DelayIntervalMillis) && RunImmediatelyWhenIdle)
                {
                    // The delayed action is not running yet
                    runNow = true;
                }
                else if (delayThread == null) // Start helper thread if not running already
                {
                    delayThread = new Thread(DoDelay) { IsBackground = true };
                    delayThread.Start();
                }
                // A run made here at once leaves the helper nothing to run again.
                if (!runNow)
                    startCount++;
                // The helper measures its remaining wait from this restart, so every Run pushes
                // the delayed action back.
                watch.Restart(); // Set flag that the next auto-invoke should be delayed until it is truly idle for the interval
                Monitor.PulseAll(SyncRoot);
            }
            if (runNow)
                action?.Invoke();
        }

        public void Dispose()
        {
            lock (SyncRoot)
            {
                // Set shutdown flags
                shutdown = true;
                // Makes the helper's wait condition false, so it reaches a shutdown check instead
                // of waiting for more requests.
                startCount++;
                // disable exit gate
                exitGate.Set();

                // release thread lock (if any)
                Monitor.PulseAll(SyncRoot);
            }
            // Wait for start thread to exit, if any
            delayThread?.Join(DelayIntervalMillis);
            // and release all resources
            action = null;
            delayThread = null;
            // A helper still in WaitOne after the join timeout ends through the
            // ObjectDisposedException handler.
            exitGate?.Dispose();
            watch.Stop();
        }

        private void DoDelay()
        {
            try
            {
                while (true)
                {
                    int millis;

                    Thread.MemoryBarrier();
                    if (shutdown)
                        return;

                    lock (SyncRoot)
                    {
                        while (startCount <= 0)
                        {
                            Monitor.Wait(SyncRoot);
                            Thread.MemoryBarrier();
                            if (shutdown)
                                return;
                        }
                        startCount = 0;
                        // With a 100 ms interval and Runs at t=0 and t=60, the helper first
                        // computes about 100 ms and wakes at t=100. It sees only 40 ms elapsed and
                        // loops, waits the remaining 60 ms, and runs the action at t=160.
                        millis = (int)(DelayIntervalMillis - watch.ElapsedMilliseconds);
                    }
                    if (millis > 0)
                    {
                        try
                        {
                            if (exitGate.WaitOne(millis))
                                return; // Interrupted
                        }
                        catch (ObjectDisposedException)
                        {
                            return;
                        }
                    }
                    lock (SyncRoot)
                    {
                        if (shutdown)
                            return;
                        if (watch.ElapsedMilliseconds < DelayIntervalMillis) // More time passed while the thread is running !
                            continue;
                    }

                    // Run.
                    action?.Invoke();

                    // Restarting here means a Run within one interval after the action is still
                    // delayed rather than run at once.
                    lock (SyncRoot)
                        watch.Restart();
                }
            }
            finally
            {
                // Cleared however DoDelay ends, so Run's null check can start a fresh helper.
                lock (SyncRoot)
                    delayThread = null;
            }
        }
    }
}
