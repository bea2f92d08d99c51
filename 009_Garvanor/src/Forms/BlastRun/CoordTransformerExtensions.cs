/*
 * Converts a model interval to screen pixels, swapping the two ends whenever the transform puts
 * the screen end before the screen start.
 */
using Qualara.Common;

namespace Garvanor.Forms.BlastRun
{
	public static class CoordTransformerExtensions
	{
		public static Interval ModelToScreen(this ICoordTransformer c, Interval model)
		{
			var s = c.ModelToScreen(model.Start);
			var e = c.ModelToScreen(model.End);
			if (s < e)
			{
				return new Interval(s, e);
			}
			else
			{
				return new Interval(e, s);
			}
		}
	}
}
