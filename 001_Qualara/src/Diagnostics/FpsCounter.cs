/*
 * Keeps a sliding window of the last WindowSize frame times in milliseconds, and derives frames
 * per second and seconds per frame from their running sum. Callers wrap each frame in a using
 * block over Measure(). Disposing the returned object stops its stopwatch and records the elapsed
 * time.
 */
using System;
using System.Diagnostics;

namespace Qualara.Diagnostics
{
	public class FpsCounter
	{
		public const int DEFAULT_WINDOW_SIZE = 120;
		public readonly int WindowSize;
		private int count;
		private int next;
		private long sum;
		private readonly long[] timings;

		/// <summary>
		/// Example: 120 frames totalling 2000 ms give 60 FpS and about 0.0167 SpF. Both are NaN
		/// before the first sample.
		/// </summary>
		public double FpS => count > 0 ? 1000.0 * count / sum : double.NaN;

		public double SpF => count > 0 ? sum / (1000.0 * count) : double.NaN;

		public int Count => count;

		public FpsCounter(int windowSize)
		{
			WindowSize = windowSize;
			count = 0;
			next = 0;
			timings = new long[WindowSize];
			sum = 0;
		}

		public FpsCounter() : this(DEFAULT_WINDOW_SIZE)
		{
		}

		private void AddTiming(long millis)
		{
			// The index advances before writing, so the first sample lands in slot 1. Once the
			// window is full, the slot about to be overwritten holds the oldest sample, and its
			// value is subtracted from the sum first.
			if (++next >= WindowSize) next = 0;
			if (count < WindowSize)
			{
				count++;
			}
			else
			{
				sum -= timings[next];
			}
			sum += timings[next] = millis;
		}

		public IDisposable Measure()
		{
			return new FpsMeasure(this);
		}

		internal class FpsMeasure : IDisposable
		{
			private readonly Stopwatch sw;
			private readonly FpsCounter counter;

			public FpsMeasure(FpsCounter counter)
			{
				this.counter = counter;
				sw = new Stopwatch();
				sw.Start();
			}

			public void Dispose()
			{
				sw.Stop();
				counter.AddTiming(sw.ElapsedMilliseconds);
			}
		}
	}
}
