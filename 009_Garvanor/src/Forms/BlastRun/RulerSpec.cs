using System;
using System.Drawing;
using Qualara.Common;
using Qualara.GUI;

namespace Garvanor.Forms.BlastRun
{
	/// <summary>
	/// The tick layout of a ruler drawn along an axis line: a round step chosen from the scale, a
	/// tick at each multiple of it across the visible model range (plus ExtraTickCount more beyond
	/// each end, so labels reaching in from outside still show), and a label beside each tick on
	/// the side that LabelsAboveAxis names (above, or left when vertical).
	/// </summary>
	public class RulerSpec
	{
		private const int TICK_LENGTH = 5;
		private const int LABEL_GAP = 1;
		/// <summary>
		/// Ticks stand about this many pixels apart along a horizontal ruler; a vertical one uses
		/// five label heights.
		/// </summary>
		private const int HORIZONTAL_TICK_PITCH = 100;

		private readonly Func<double, string> formatLabel;
		private readonly Pen tickPen;
		private readonly bool drawTicks;
		private readonly bool drawLabels;

		/// <param name="modelToScreen">the pixel along the axis of a model coordinate</param>
		/// <param name="formatLabel">the label of a tick, or null for the step's own number format</param>
		/// <param name="tickPen">the pen of the tick marks, or null for one of Brush</param>
		public RulerSpec(Func<double, double> modelToScreen, Func<double, string> formatLabel, Pen tickPen, bool drawTicks, bool drawLabels)
		{
			ModelToScreen = modelToScreen;
			this.formatLabel = formatLabel;
			this.tickPen = tickPen;
			this.drawTicks = drawTicks;
			this.drawLabels = drawLabels;
		}

		public Func<double, double> ModelToScreen { get; set; }
		public Font Font { get; set; }
		public Brush Brush { get; set; } = Brushes.Black;
		public bool IsHorizontal { get; set; }
		/// <summary>
		/// Base-pair rulers step by whole bases and label positions 1-based: a tick labelled 1000
		/// stands at the 0-based position 999.
		/// </summary>
		public bool IsBpUnits { get; set; }
		public bool LabelsAboveAxis { get; set; }
		public int ExtraTickCount { get; set; }
		/// <summary>
		/// If false, a label that would overlap the one drawn before it is left out.
		/// </summary>
		public bool Verbose { get; set; }

		/// <summary>
		/// Draws the ticks of modelBounds (in either order) from the axis edge at singleLineWidth,
		/// away from the axis on the label side.
		/// </summary>
		public void RenderRulerTickMarks(Graphics g, IntervalD modelBounds, double pixPerUnit, int singleLineWidth)
		{
			if (ModelToScreen == null || pixPerUnit <= 0 || modelBounds == null) return;
			var font = Font ?? SystemFonts.DefaultFont;
			var lo = Math.Min(modelBounds.Left, modelBounds.Right);
			var hi = Math.Max(modelBounds.Left, modelBounds.Right);
			var pitch = IsHorizontal ? HORIZONTAL_TICK_PITCH : font.Height * 5;
			var step = GraphUtil.ClosestHumanNumber(pitch / pixPerUnit);
			if (IsBpUnits) step = Math.Max(1, step);
			if (step <= 0 || double.IsNaN(step)) return;
			var format = formatLabel ?? GraphUtil.GetTickMarkFormatter(step, IsBpUnits);
			// Positions are 1-based on a bp ruler, so the label values are the multiples of step.
			var offset = IsBpUnits ? 1 : 0;
			var first = (Math.Floor((lo + offset) / step) - ExtraTickCount) * step;
			var last = hi + offset + ExtraTickCount * step;
			var dir = LabelsAboveAxis ? -1 : 1;
			var tickEnd = singleLineWidth + dir * TICK_LENGTH;
			var pen = tickPen ?? new Pen(Brush ?? Brushes.Black);
			try
			{
				var lastLabelEnd = double.NegativeInfinity;
				for (var value = first; value <= last; value += step)
				{
					var pix = (float)ModelToScreen(value - offset);
					if (drawTicks)
					{
						if (IsHorizontal) g.DrawLine(pen, pix, singleLineWidth, pix, tickEnd);
						else g.DrawLine(pen, singleLineWidth, pix, tickEnd, pix);
					}
					if (!drawLabels) continue;
					var label = format(value);
					var size = g.MeasureString(label, font);
					var along = IsHorizontal ? size.Width : size.Height;
					var labelStart = pix - along / 2;
					if (!Verbose && labelStart < lastLabelEnd) continue;
					lastLabelEnd = labelStart + along;
					float x, y;
					if (IsHorizontal)
					{
						x = labelStart;
						y = dir < 0 ? tickEnd - LABEL_GAP - size.Height : tickEnd + LABEL_GAP;
					}
					else
					{
						y = labelStart;
						x = dir < 0 ? tickEnd - LABEL_GAP - size.Width : tickEnd + LABEL_GAP;
					}
					g.DrawString(label, font, Brush ?? Brushes.Black, x, y);
				}
			}
			finally
			{
				if (tickPen == null) pen.Dispose();
			}
		}
	}
}
