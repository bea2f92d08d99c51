/*
 * Scales position-sorted, valued intervals inside from..to into pixel rectangles and merges
 * neighbours that are closer than one pixel. A current run (resInterval*) absorbs each interval
 * that ends within one pixel of the run's start. When an interval does not fit, the run moves to a
 * pending slot (*Plus1). The pending run absorbs it too if both the gap and the value differ by
 * under a pixel; otherwise the pending run is emitted through GetBedRectanglesByZoom.
 */
using System;
using System.Collections.Generic;
using NorveRel.Bed;

namespace Garvanor.Common
{
	public static class BedRectanleUtils
	{
		private static BedRectangleInt GetBedRectanglesByZoom(int startNuc, int endNuc, double value, double zoomFactorNuc, double zoomFactorValue)
		{
			// The start is truncated and the width is kept at one pixel or more; for example
			// 10..25 at zoom 0.2 gives start 2 and width 3, so the rectangle covers pixels 2..4.
			var start = (int)(startNuc * zoomFactorNuc);
			var width = Math.Max((int)((endNuc - startNuc) * zoomFactorNuc), 1);
			return new BedRectangleInt(start, start + width - 1, value * zoomFactorValue);
		}

		public static IEnumerable<BedRectangleInt> TransformBedRectanglesByZoom(
			IList<BedRectangleInt> bedRectangles, int from, int to, double zoomFactorNuc, double zoomFactorValue)
		{
			// A non-positive zoom, an empty window or a null list yields nothing.
			if (zoomFactorNuc <= 0) yield break;
			if (zoomFactorValue <= 0) yield break;
			if (to - from <= 0) yield break;
			if (bedRectangles == null) yield break;

			double minDistanceBetweenResIntervals = 1 / zoomFactorNuc;
			double valueFor1Pixel = 1 / zoomFactorValue;
			// A start and end that are equal, both -1, mark a buffer as empty.
			var resIntervalStart = -1;
			var resIntervalEnd = -1;
			var resValue = -1.0;
			var startPlus1 = -1;
			var endPlus1 = -1;
			var valuePlus1 = -1.0;
			var count = bedRectangles.Count;
			var i = 0;
			// Adaptive search for the 1st element: 1st: not too much BedRectangleInt-s before from, 2nd: nominal BedRectangleInt-s passes
			// Multiplication is done before division to prevent deterioration of the accuracy.
			if (count > 1000)
			{
				var length = bedRectangles[count - 1].EndNuc - bedRectangles[0].StartNuc;
				// Guesses the index from proportional position and uses long to avoid overflow;
				// 2000 items spanning 0..1,000,000 with from 500,000 give index 1000.
				i = (int)((long)(from - bedRectangles[0].StartNuc) * count / length);
				if (i >= count)
					i = count - 1;
				if (i < 0)
					i = 0;

				//here, i is an upper estimated guess for the lower bound
				while (i > 0 && bedRectangles[i].EndNuc > from)
					--i;
			}

			for (; i < count; i++)
			{
				var bre = bedRectangles[i];
				var end = bre.EndNuc + 1;// +1 to have the exclusive end index
				if (end <= from)
					continue;
				var start = bre.StartNuc;
				// This relies on sorted starts, so no later item can reach the window.
				if (start > to)
					break;

				if (resIntervalStart == resIntervalEnd)
				{
					// A run that opens in an empty buffer is clipped to from.
					resIntervalStart = Math.Max(start, from);
					resIntervalEnd = end;
					resValue = bre.Value;
				}
				else if (end - resIntervalStart <= minDistanceBetweenResIntervals)
				{
					// The whole run still spans one pixel at most, so it keeps the highest value.
					resIntervalEnd = end;
					if (resValue < bre.Value) resValue = bre.Value;
				}
				else
				{
					if (startPlus1 == endPlus1)
					{
						startPlus1 = resIntervalStart;
						endPlus1 = resIntervalEnd;
						valuePlus1 = resValue;
					}
					else if (resIntervalStart - endPlus1 < minDistanceBetweenResIntervals && Math.Abs(valuePlus1 - resValue) < valueFor1Pixel)
					{
						endPlus1 = resIntervalEnd;
						if (valuePlus1 < resValue) valuePlus1 = resValue;
					}
					else
					{
						yield return GetBedRectanglesByZoom(startPlus1, endPlus1, valuePlus1, zoomFactorNuc, zoomFactorValue);
						startPlus1 = resIntervalStart;
						endPlus1 = resIntervalEnd;
						valuePlus1 = resValue;
					}

					resIntervalEnd = end;
					resIntervalStart = start;
					resValue = bre.Value;
				}
			}
			if (startPlus1 != endPlus1)
			{
				// At the end, a pending run close to the current one is joined to it and emitted
				// alone; yield break stops the current run from being emitted a second time.
				if (resIntervalEnd - endPlus1 < minDistanceBetweenResIntervals && Math.Abs(valuePlus1 - resValue) < valueFor1Pixel)
				{
					endPlus1 = resIntervalEnd;
					if (valuePlus1 < resValue) valuePlus1 = resValue;
					yield return GetBedRectanglesByZoom(startPlus1, endPlus1, valuePlus1, zoomFactorNuc, zoomFactorValue);
					yield break;
				}
				else
				{
					yield return GetBedRectanglesByZoom(startPlus1, endPlus1, valuePlus1, zoomFactorNuc, zoomFactorValue);
				}
			}
			if (resIntervalStart != resIntervalEnd)
				yield return GetBedRectanglesByZoom(resIntervalStart, resIntervalEnd, resValue, zoomFactorNuc, zoomFactorValue);

		}
	}
}
