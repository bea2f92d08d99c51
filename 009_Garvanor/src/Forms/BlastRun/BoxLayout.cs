using System.Drawing;
using Qualara.Common;

namespace Garvanor.Forms.BlastRun
{
	/// <summary>
	/// Binary layout of a rectangle that is bounded on one axis. The other axis can grow without bounds.
	/// </summary>
	public class BoxLayout
	{
		public double AxisPosition { get; set; }
		public double AxisThickness { get; set; }
		public int MaxAxisThicknessPix { get; set; }
		public double Margin { get; set; }
		public int MaxMarginPix { get; set; }

		/// <summary>
		/// Generates a rectangle suitable for drawing a single box.
		/// </summary>
		/// <param name="flip">Determines the orientation of the box. Horizontal boxes (flip = false) are wider than they are tall. Vertical boxes are taller than they are wide.</param>
		public Rectangle LayOut(int lengthBudget, int thicknessBudget, bool flip)
		{
			// AxisPosition and AxisThickness are fractions of the thickness budget; the box is
			// centred on fluxPos. For example, budget 100, position 0.5, thickness 0.3 and a 20
			// pixel cap give width 20 at pos 40.
			var fluxPos = thicknessBudget * AxisPosition;
			var fluxWidth = System.Math.Min(MaxAxisThicknessPix, AxisThickness * thicknessBudget);
			// The margin is a fraction of the length, capped at MaxMarginPix and never negative.
			var marginWidth = (int)System.Math.Max(0, System.Math.Min(MaxMarginPix, lengthBudget * Margin));

			int pos = (int)System.Math.Max(0, fluxPos - fluxWidth / 2);
			// Length and width are clamped to at least 1 so a tiny budget still yields a visible
			// box.
			int length = System.Math.Max(1, lengthBudget - marginWidth * 2);
			var width = (int)System.Math.Max(1, System.Math.Min(fluxWidth, thicknessBudget - pos));

			// When flipped, the thickness axis runs from the far edge, so pos is measured from the
			// right rather than the left.
			Bounds = flip
				? new Rectangle(thicknessBudget - pos - width, marginWidth, width, length)
				: new Rectangle(marginWidth, pos, length, width);
			
			return Bounds;
		}

		/// <summary>
		/// Returns the bounds of the last layed out rectangle, or a rectangle with all-zero dimensions if LayOut has not been called yet.
		/// </summary>
		public Rectangle Bounds { get; private set; }

		/// <summary>
		/// Returns the length-wise extents of the last layed out rectangle.
		/// </summary>
		public Interval GetExtents(bool flip)
		{
			// Uses the stored Bounds, so the flip argument must match the one passed to the last
			// LayOut call.
			return flip
				? new Interval(Bounds.Top, Bounds.Bottom)
				: new Interval(Bounds.Left, Bounds.Right);
		}
	}
}
