/*
 * Splits a batch of rectangles or points across a fixed set of RectWorker threads and gathers
 * their triangle results. Each call hands every worker a slice. The calling thread then joins the
 * shared barrier and waits on a countdown sized to the worker count before reading each worker's
 * Result. Dispose tells each worker to shut down, passes the barrier once more, and then disposes
 * the workers and the barrier.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using SharpDX.Direct2D1;

namespace TorleNex.GraphicsDX
{
	class RectWorkerPool : IDisposable
	{
		private readonly RectWorker[] workers;
		private readonly Barrier barrier;

		public RectWorkerPool(int threadCount)
		{
			// One extra participant is added for the calling thread, so its SignalAndWait returns
			// only after every worker has also signalled.
			this.barrier = new Barrier(threadCount + 1);
			this.workers = new RectWorker[threadCount];

			for(int n = 0; n < threadCount; n++)
			{
				this.workers[n] = new RectWorker(this.barrier, n);
			}
		}

		public IList<BuildTrianglesResult> BuildTriangles(Rectangle[] rects, int rectsCount, bool scissorTest, float width, float height, bool fill, bool outline)
		{
			return DoBuildTriangles(rects, null, rectsCount, 0, scissorTest, width, height, fill, outline);
		}

		public IList<BuildTrianglesResult> BuildTriangles(Point[] points, int radius, bool scissorTest, float width, float height)
		{
			return DoBuildTriangles(null, points, points.Length, radius, scissorTest, width, height, true, false);
		}

		private IList<BuildTrianglesResult> DoBuildTriangles(Rectangle[] rects, Point[] points, int totalCount, int radius, bool scissorTest, float width, float height, bool fill, bool outline)
		{
			BuildTrianglesResult[] results = new BuildTrianglesResult[this.workers.Length];
			int resultCount = 0;

			// A negative count means the whole array is used, whichever of rects or points was
			// given.
			if (totalCount < 0)
			{
				totalCount = (rects != null ? rects.Length : points.Length);
			}

			using (CountdownEvent pendingCount = new CountdownEvent(this.workers.Length))
			{
				// Slices are equal in size and hold at least one item. For example, 10 items over
				// 4 workers gives count 2 and starts 0, 2, 4 and 6, and the last worker takes
				// max(2, 10 - 6) = 4 items.
				int count = Math.Max(1, totalCount / this.workers.Length);

				int start = 0;

				foreach (RectWorker worker in this.workers)
				{
					// The last worker also takes any items left over after the even slices.
					int workerCount = (worker == this.workers[this.workers.Length - 1] ? Math.Max(count, totalCount - start) : count);

					worker.BeginWork(new RectWorkerArgs(rects, points, radius, start, workerCount, pendingCount, scissorTest, width, height, fill, outline));

					start += count;
				}

				this.barrier.SignalAndWait();

				// Results are read only after the countdown reaches zero, one signal per worker.
				pendingCount.Wait();

				foreach (RectWorker worker in this.workers)
				{
					if (!worker.Result.IsEmpty)
					{
						results[resultCount++] = worker.Result;
					}
				}

				// Workers that produced nothing are dropped, so the returned list can be shorter
				// than the worker count.
				Array.Resize<BuildTrianglesResult>(ref results, resultCount);
			}

			return results;
		}

		public void Dispose()
		{
			foreach (RectWorker worker in this.workers)
			{
				worker.Shutdown();
			}

			this.barrier.SignalAndWait();

			foreach (RectWorker worker in this.workers)
			{
				worker.Dispose();
			}

			this.barrier?.Dispose();
		}
	}
}
