/*
 * Keeps an integer span that widens to cover every position passed to Grow; an end not yet valid
 * in the underlying Interval simply takes the first value given.
 */
using System;

namespace Qualara.Common
{
	public class AutoSpan
	{
		public int Start
		{
			get { return intrv.Start; }
			set { intrv.Start = value; }
		}

		public int End
		{
			get { return intrv.End; }
			set { intrv.End = value; }
		}

		public int Length
		{
			// Counts both ends and ignores direction, so Start 3 with End 7 gives 5.
			get { return Math.Abs (End - Start) + 1; }
		}

		public void GrowStart (int newStart)
		{
			if (intrv.IsStartValid)
			{
				intrv.Start = Math.Min (newStart, intrv.Start);
			} else
			{
				intrv.Start = newStart;
			}
		}

		public void GrowEnd (int newEnd)
		{
			if (intrv.IsEndValid)
			{
				intrv.End = Math.Max (newEnd, intrv.End);
			} else
			{
				intrv.End = newEnd;
			}
		}

		public void Grow (int pos)
		{
			GrowEnd (pos);
			GrowStart (pos);
		}

		Interval intrv = new Interval ();
	}
}
