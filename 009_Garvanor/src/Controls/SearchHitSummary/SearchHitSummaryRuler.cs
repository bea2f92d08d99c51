using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Qualara.Common;

namespace Garvanor.Controls.SearchHitSummary
{
	/// <summary>
	/// The vertical scale beside the hit summary's map columns. Its display interval runs from 0
	/// to the map set's largest position rounded up to a whole number of round steps (1, 2 or 5
	/// times a power of ten), one step between each of NumberOfTicks ticks, so that the map columns
	/// scaled to it line up with the labelled ticks. Labels stand right-aligned left of the line.
	/// </summary>
	public class SearchHitSummaryRuler
	{
		private const int TICK_LENGTH = 4;
		private IntervalD mapSetInterval;
		private IntervalD displayInterval;
		private double step;

		public int Left { get; set; }
		public int Top { get; set; }
		public int Height { get; set; }
		public Font Font { get; set; }
		public int NumberOfTicks { get; set; } = 2;
		public int MarkingTextWidth { get; set; }
		public int MarkingTextHeight { get; set; }
		public int RulerLineBoxWidth { get; set; }

		/// <summary>The labels' box and the line's box side by side.</summary>
		public int Width => MarkingTextWidth + RulerLineBoxWidth;

		/// <summary>
		/// The positions of the shown map set; null or invalid leaves the ruler blank.
		/// </summary>
		public IntervalD MapSetInterval
		{
			get => mapSetInterval;
			set
			{
				mapSetInterval = value;
				CalculateDisplayInterval();
			}
		}

		/// <summary>
		/// From 0 to the rounded top of the map set, or null while there is no valid map set
		/// interval.
		/// </summary>
		public IntervalD MapSetDisplayInterval => displayInterval;

		private void CalculateDisplayInterval()
		{
			displayInterval = null;
			if (mapSetInterval == null || !mapSetInterval.IsValid)
				return;
			var max = Math.Max(mapSetInterval.Start, mapSetInterval.End);
			var steps = Math.Max(1, NumberOfTicks - 1);
			step = RoundStep(max / steps);
			displayInterval = new IntervalD(0, step * steps);
		}

		/// <summary>
		/// The smallest of 1, 2 and 5 times a power of ten that is at least the given step; 1 for
		/// a step of 0 or less.
		/// </summary>
		private static double RoundStep(double rawStep)
		{
			if (rawStep <= 0 || double.IsNaN(rawStep) || double.IsInfinity(rawStep))
				return 1;
			var power = Math.Pow(10, Math.Floor(Math.Log10(rawStep)));
			foreach (var factor in new[] { 1.0, 2.0, 5.0, 10.0 })
			{
				if (factor * power >= rawStep * (1 - 1e-9))
					return factor * power;
			}
			return 10 * power;
		}

		public void Render(PaintEventArgs args)
		{
			if (displayInterval == null || Height <= 0)
				return;
			var g = args.Graphics;
			var font = Font ?? Control.DefaultFont;
			var lineX = Left + MarkingTextWidth + RulerLineBoxWidth / 2;
			g.DrawLine(Pens.Black, lineX, Top, lineX, Top + Height);
			var steps = Math.Max(1, NumberOfTicks - 1);
			using (var format = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
			{
				for (int i = 0; i <= steps; i++)
				{
					var y = Top + (int)Math.Round((double)Height * i / steps);
					g.DrawLine(Pens.Black, lineX - TICK_LENGTH, y, lineX, y);
					var label = (step * i).ToString("#,0.##", CultureInfo.CurrentCulture);
					var box = new RectangleF(Left, y - MarkingTextHeight / 2f, MarkingTextWidth, MarkingTextHeight);
					g.DrawString(label, font, Brushes.Black, box, format);
				}
			}
		}
	}
}
