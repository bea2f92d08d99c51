using System;

using Qualara.Common;
using System.Drawing;

namespace Garvanor.Forms.BlastRun
{
	/// <summary>
	/// A coordinate transformer that draws boxes along a horizontal line
	/// with optional inversion along the Y axis at the horizontal line.
	/// </summary>
	public class HvBoxTransformer: ZoomCoordTransformer
	{
		#region vertical values
		/// <summary>
		/// The pixel coordinate of the horizontal line from which the boxes are drawn up and down
		/// </summary>
		public int ZeroLinePix { get; set; }

		/// <summary>
		/// The maximum vertical size of a box in pixels
		/// </summary>
		public int MaxBarSizePix { get; set; }
		#endregion 

		/// <summary>
		/// Turns a reversed x range or a negative MaxBarSizePix into a rectangle with positive
		/// width and height.
		/// </summary>
		public Rectangle ScreenBounds
		{
			get
			{
				int xPos, yPos, width, height;
				if (ScreenStartPix <= ScreenEndPix)
				{
					xPos = ScreenStartPix;
					width = (ScreenEndPix - ScreenStartPix) + 1;
				}
				else
				{
					xPos = ScreenEndPix;
					width = (ScreenStartPix - ScreenEndPix) + 1;
				}
				if (MaxBarSizePix > 0)
				{
					yPos = ZeroLinePix;
					height = MaxBarSizePix;
				}
				else
				{
					yPos = ZeroLinePix + MaxBarSizePix;
					height = -MaxBarSizePix;
				}
				return new Rectangle(xPos, yPos, width, height);
			}
			set
			{
				ScreenStartPix = value.X;
				ScreenEndPix = value.Right;
				ZeroLinePix = value.Y;
				MaxBarSizePix = value.Height;
			}
		}

		public HvBoxTransformer()
		{ }

		/// <summary>
		/// Calculates a rectangle to draw on the screen to represent a given model interval and magnitude
		/// </summary>
		/// <param name="modelInterval">the model interval (X values)</param>
		/// <param name="mag">the normalized magnitude (-1 to 1) (Y magnitude)</param>
		/// <returns>the screen rectangle in pixels</returns>
		public virtual Rectangle CalcScreenRect(Interval modelInterval, double mag)
		{
			// Uses the ordering extension, so inverted views still give a left-to-right pixel
			// interval.
			var x = this.ModelToScreen(modelInterval);
			// A negative magnitude puts the bar on the opposite side of the zero line.
			var y = new Interval(ZeroLinePix, ZeroLinePix + (int)(mag * MaxBarSizePix));
			// At least 1 pixel each way, so empty intervals and zero magnitudes still draw.
			return new Rectangle(x.Left, y.Left, Math.Max(1, x.Length), Math.Max(1, y.Length));
		}
	}
}
