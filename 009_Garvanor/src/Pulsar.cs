using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Garvanor
{
    /// <summary>
    /// The shape of a pulse: a waveform sampled every SamplingDelayMillis over PeriodMillis, given
    /// the elapsed time within the period and the period, both in milliseconds. A periodic wave
    /// repeats until stopped; any other ends after one period.
    /// </summary>
    public class WaveSpec
    {
        public bool IsPeriodic { get; set; }
        public long PeriodMillis { get; set; }
        public int SamplingDelayMillis { get; set; }
        public Func<long, long, object> Waveform { get; set; }
    }

    /// <summary>
    /// One running wave of a Pulsar. Its handler gets each sampled amplitude on a timer thread.
    /// </summary>
    public sealed class Pulse : IDisposable
    {
        private readonly WaveSpec spec;
        private readonly Action<object> handler;
        private readonly EventHandler done;
        private readonly Stopwatch watch = new Stopwatch();
        private Timer timer;
        private int running;
        private int sampling;

        internal Pulse(Pulsar pulsar, WaveSpec spec, Action<object> handler, EventHandler done)
        {
            Pulsar = pulsar;
            this.spec = spec;
            this.handler = handler;
            this.done = done;
        }

        public Pulsar Pulsar { get; }

        public bool IsRunning => Volatile.Read(ref running) == 1;

        internal void Start()
        {
            running = 1;
            watch.Start();
            timer = new Timer(Sample, null, 0, Math.Max(1, spec.SamplingDelayMillis));
        }

        private void Sample(object state)
        {
            // A slow handler must not be re-entered by the next tick.
            if (!IsRunning || Interlocked.CompareExchange(ref sampling, 1, 0) != 0) return;
            try
            {
                long period = Math.Max(1, spec.PeriodMillis);
                long elapsed = watch.ElapsedMilliseconds;
                bool finished = !spec.IsPeriodic && elapsed >= period;
                long time = spec.IsPeriodic ? elapsed % period : Math.Min(elapsed, period);
                handler?.Invoke(spec.Waveform(time, period));
                if (finished)
                {
                    Pulsar.Stop(this);
                }
            }
            finally
            {
                Volatile.Write(ref sampling, 0);
            }
        }

        /// <summary>Stops the timer; true when the pulse was still running.</summary>
        internal bool Halt()
        {
            if (Interlocked.Exchange(ref running, 0) == 0) return false;
            timer?.Dispose();
            watch.Stop();
            return true;
        }

        internal void OnDone()
        {
            done?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Stops the pulse without calling its done callback.</summary>
        public void Dispose()
        {
            Halt();
        }
    }

    /// <summary>
    /// Drives timed waves (fades, pulses) for animations. Stopping a pulse, or its end, calls its
    /// done callback once.
    /// </summary>
    public class Pulsar : IDisposable
    {
        private readonly HashSet<Pulse> pulses = new HashSet<Pulse>();

        public Pulse Start(WaveSpec spec, Action<object> handler, EventHandler done)
        {
            if (spec == null) throw new ArgumentNullException(nameof(spec));
            var pulse = new Pulse(this, spec, handler, done);
            lock (pulses)
            {
                pulses.Add(pulse);
            }
            pulse.Start();
            return pulse;
        }

        /// <summary>One period of a sine going from 1 down to 0 and back to 1, as a double.</summary>
        public Pulse StartSine(Action<object> handler, int samplingDelayMillis, long periodMillis, EventHandler done)
        {
            return Start(new WaveSpec
            {
                IsPeriodic = false,
                PeriodMillis = periodMillis,
                SamplingDelayMillis = samplingDelayMillis,
                Waveform = (elapsed, period) => (1 + Math.Cos(2 * Math.PI * elapsed / period)) / 2
            }, handler, done);
        }

        /// <summary>A straight rise from 0 to 1 over the period, as a double.</summary>
        public Pulse LinearFade(Action<object> handler, int samplingDelayMillis, long periodMillis, EventHandler done)
        {
            return Start(new WaveSpec
            {
                IsPeriodic = false,
                PeriodMillis = periodMillis,
                SamplingDelayMillis = samplingDelayMillis,
                Waveform = (elapsed, period) => (double)elapsed / period
            }, handler, done);
        }

        public void Stop(Pulse pulse)
        {
            if (pulse == null) return;
            lock (pulses)
            {
                pulses.Remove(pulse);
            }
            if (pulse.Halt())
            {
                pulse.OnDone();
            }
        }

        public void Dispose()
        {
            List<Pulse> running;
            lock (pulses)
            {
                running = new List<Pulse>(pulses);
                pulses.Clear();
            }
            foreach (var pulse in running)
            {
                pulse.Dispose();
            }
        }
    }
}
