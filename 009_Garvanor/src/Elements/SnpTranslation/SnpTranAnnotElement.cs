/*
 * Draws one transcript annotation row: background, intron connectors, exon boxes, a thin CDS
 * stripe, a selection arrow and the transcript name. Exon geometry arrives as pixel intervals
 * through UpdateExonPixelIntervals; until then only the background and name are drawn. Shapes from
 * x 150 on use the opaque pens and brushes, and the part left of it uses their translucent copies.
 * Selection is worked out again on every render from the model's SelectedAnnotId, while hover is
 * set by the mouse handlers, which invalidate only this element's rectangle.
 */
#region

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using EvvoLia.Annotation;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using JetBrains.Annotations;
using Math = System.Math;

#endregion

namespace Garvanor.Elements.SnpTranslation
{
	public class SnpTranAnnotElement : SnpTranBaseElement
	{
		public const int BARH = 10;
		private const int OFFSET_Y = 2;
		private const int ARROW_LENGTH = 12;
		private const int ALPHA_COLOR = 100;

		private readonly Pen pen;
		private readonly Pen selPen;
		private readonly Pen penBeforeOffset;
		private readonly Pen selPenBeforeOffset;
		private readonly TextureBrush brush;
		private readonly TextureBrush selBrush;
		private readonly TextureBrush brushBeforeOffset;
		private readonly TextureBrush selBrushBeforeOffset;
		private readonly Brush backBrush;
		private readonly Control drawingControl; //control holding SnpTranAnnotElement

		private readonly Brush highlightBrush;
		private readonly Brush selectedBrush;

		/// <summary>
		/// 0 means the name has not been measured yet; the width and any shortened name are
		/// computed once, on the first render with a nonempty name, and reused after that.
		/// </summary>
		private int toolTipWidth = 0;
		private string shortTranscriptName;
		[NotNull]
		public readonly GeneCoordsInfo Annot;
		private IList<GeneRendering.ExonPixelInterval> ExonPixelIntervals;
		private readonly SnpTranslationModel snpTranModel;

		#region Constructor

		public SnpTranAnnotElement(GeneCoordsInfo gene, SnpTranslationModel snpTranModel, Rectangle rectInParent, [NotNull] Control parent) : base()
		{
			this.Annot           = gene;
			this.snpTranModel = snpTranModel;
			RectInParent              = rectInParent;
			var col              = gene.Color;
			double hue           = 0, sat = 0, lum = 0, alpha = 0;
			// The ghost colour raises lightness to 1 - (1 - lum) / 3, e.g. lum 0.4 becomes 0.8,
			// two thirds of the way to white.
			col.ToHSLA(out hue, out sat, out lum, out alpha);
			//Make a lighter color for non-cod annots
			Color ghostColor = GraphUtil.FromHSLA(hue, sat, 1 - (1 - lum) / 3, alpha); //The lighter the less lum should be added

			pen = new Pen(ghostColor.DarkerColor());
			selPen = new Pen(col.DarkerColor());
			// ALPHA_COLOR 100 out of 255 gives the translucent pens and brushes used for the part
			// of the row left of x 150.
			penBeforeOffset = new Pen(Color.FromArgb(ALPHA_COLOR, ghostColor.DarkerColor()));
			selPenBeforeOffset = new Pen(Color.FromArgb(ALPHA_COLOR, col.DarkerColor()));

			brush = GuiUtils.CreateAnnotationOriBrush(ghostColor, BARH);
			selBrush = GuiUtils.CreateAnnotationOriBrush(col, BARH);

			brushBeforeOffset = GuiUtils.CreateAnnotationOriBrush(Color.FromArgb(ALPHA_COLOR,ghostColor), BARH);
			selBrushBeforeOffset  = GuiUtils.CreateAnnotationOriBrush(Color.FromArgb(ALPHA_COLOR,col), BARH);

			MouseEnter += SnpTranAnnotElement_MouseEnter;
			MouseLeave += SnpTranAnnotElement_MouseLeave;


			// The background, selected and highlight brushes come from the hosting form's back
			// colour and are assigned only when the parent sits on a form.
			Form f = parent.FindForm();
			if (f != null)
			{
				backBrush = new SolidBrush(f.BackColor.SameHueColor(0.9f));

				selectedBrush = new SolidBrush(f.BackColor.SameHueColor(0.95f));
				highlightBrush = new SolidBrush(f.BackColor);
			}

			this.drawingControl = parent;
		}

		private void SnpTranAnnotElement_MouseLeave(object sender, MouseEventArgs e)
		{
			IsHighlighted = false;
			drawingControl.Invalidate(ScreenRectangle);
		}

		private void SnpTranAnnotElement_MouseEnter(object sender, MouseEventArgs e)
		{
			IsHighlighted = true;
			drawingControl.Invalidate(ScreenRectangle);
		}

		#endregion // Constructor

		#region Render

		public override void Render(PaintEventArgs e)
		{
			if (!e.ClipRectangle.IntersectsWith(RectInParent))
				return;

			Graphics g = e.Graphics;
			var rect = ScreenRectangle;
			// Shrinking the rectangle by one pixel keeps the outline drawn by DrawFilledRectangle
			// inside the element's bounds.
			var rectForBackBrush = new Rectangle(rect.X,rect.Y,rect.Width-1,rect.Height-1);

			 // Object.Equals compares the gene number with the selected id without calling a
			 // method on either value, so a null id compares without throwing.
			 IsSelected = Object.Equals(Annot.Annot.GeneNo, snpTranModel.SelectedAnnotId);
			if (IsHighlighted)
			{
				g.DrawFilledRectangle(Pens.Red, highlightBrush, rectForBackBrush);
			}
			else
			{
				g.FillRectangle(IsSelected ?  selectedBrush : backBrush, rectForBackBrush);
			}

			int y = rect.Y + OFFSET_Y;

			// Connectors join consecutive exon intervals: on the forward strand from the previous
			// interval's right edge to the next one's left edge, and on the reverse strand from
			// left edge to right edge, since those intervals run right to left.
			if (ExonPixelIntervals != null && ExonPixelIntervals.Count > 0)
			{
				int p;
				if (!Annot.Span.IsDir)
				{
					p = (int)ExonPixelIntervals[0].PixelInterval.Left;
				}
				else
				{
					p = (int) ExonPixelIntervals[0].PixelInterval.Right;
				}
				for (int i = 1; i < ExonPixelIntervals.Count; i++)
				{
					int pn;
					if (!Annot.Span.IsDir)
					{
						pn = (int) ExonPixelIntervals[i].PixelInterval.Right;
					}
					else
					{
						pn = (int) ExonPixelIntervals[i].PixelInterval.Left;
					}

					// A trimmed intron is drawn as the slashed line from
					// ProducePointsToRenderSlashedLine; other introns get a straight line at the
					// bar's mid height.
					if (ExonPixelIntervals[i].PreviousIntronIsTrimmed)
					{
						var points = GeneRendering.ProducePointsToRenderSlashedLine(p, pn, y+BARH/2, 7).ToArray();
						DrawLines(g, IsSelected ? selPen : pen, points);
					}
					else
					{
						g.DrawLine(IsSelected ? selPen : pen, p, y + BARH/2, pn, y + BARH/2);
					}

					if (!Annot.Span.IsDir)
					{
						p = (int) ExonPixelIntervals[i].PixelInterval.Left;
					}
					else
					{
						p = (int) ExonPixelIntervals[i].PixelInterval.Right;
					}
				}
			}

			TextureBrush leftBrush, rightBrush;
			Pen leftPen, rightPen;

			if (IsSelected)
			{
				leftBrush = selBrush;
				leftPen = selPen;
				rightBrush = selBrushBeforeOffset;
				rightPen = selPenBeforeOffset;
			}
			else
			{
				leftBrush = brush;
				leftPen = pen;
				rightBrush = brushBeforeOffset;
				rightPen = penBeforeOffset;
			}

			// Resetting and then translating to y lines the texture up with this row's bar top,
			// whatever the brush's offset was from the last row drawn.
			leftBrush.ResetTransform();
			leftBrush.TranslateTransform(0, y);

			rightBrush.ResetTransform();
			rightBrush.TranslateTransform(0, y);
			if (ExonPixelIntervals != null && ExonPixelIntervals.Count > 0)
			{
				for (int i = 0; i < ExonPixelIntervals.Count; i++)
				{
					int exLeft = 0;
					// The part of an exon from x 150 on is drawn opaque, and an exon starting left
					// of 150 also gets a translucent rectangle from max(0, left) whose width is
					// capped at 150; e.g. left 100 and w 120 give an opaque box from 150 to 220.
					int left = Math.Max(exLeft, (int)ExonPixelIntervals[i].PixelInterval.Left);
					int w = (int)ExonPixelIntervals[i].PixelInterval.Right - left;
					if (left + w >= 150)
					{
						int leftMax = Math.Max(150, left);
						g.DrawFilledRectangle(leftPen, leftBrush, new Rectangle(leftMax, y, left + w - leftMax, BARH));
					}
					if (left + w > 0 && left <150)
					{
						int leftMin = Math.Max(0, left);
						g.DrawFilledRectangle(rightPen, rightBrush, new Rectangle(leftMin, y, Math.Min(150, left + w - leftMin), BARH));
					}
				}
			}

			//CDS positions
			if (ExonPixelIntervals != null && ExonPixelIntervals.Count > 0 && Annot.Annot.CdsSpan != null && Annot.Annot.CdsSpan.IsValid)
			{
				for (int i = 0; i < ExonPixelIntervals.Count; i++)
				{
					var nucInterv = ExonPixelIntervals[i].NucInterval;
					var exSpan = new Interval(nucInterv.Start, nucInterv.End);
					var exScreenInterv = ExonPixelIntervals[i].PixelInterval;
					var cap = Annot.Annot.CdsSpan.Intersection(exSpan);
					if (cap.IsValid)
					{
						int cl = Math.Max(cap.Left, exSpan.Left);
						int cr = Math.Min(cap.Right, exSpan.Right);
						int left = (int)exScreenInterv.Left;
						if (cl != exSpan.Left)
						{
							// Example: an exon spanning nucleotides 1000 to 1100 drawn at pixels
							// 200 to 400, with the CDS starting at 1050, gives left = 200 + 50 *
							// 200 / 100 = 300.
							left = (int)exScreenInterv.Left + (int)((double)(cl - exSpan.Left) * ((int)exScreenInterv.Right - (int)exScreenInterv.Left) / (exSpan.Right - exSpan.Left));
						}
						int right = (int)exScreenInterv.Right;
						if (cr != exSpan.Right)
						{
							right = (int)exScreenInterv.Left + (int)((double)(cr - exSpan.Left) * ((int)exScreenInterv.Right - (int)exScreenInterv.Left) / (exSpan.Right - exSpan.Left));
						}
						int w = right - left;
						if (!Annot.Span.IsDir)
						{
							// On the reverse strand the stripe is mirrored inside the exon; with
							// exon pixels 200 to 400 and right 400, left becomes 200 + 400 - 400 =
							// 200.
							left = (int) exScreenInterv.Left + (int) exScreenInterv.Right - right;
						}

						if (left + w >= 150)
						{
							int leftMax = Math.Max(150, left);
							g.DrawFilledRectangle(Pens.Black, Brushes.DarkSlateGray, new Rectangle(leftMax, y, left + w - leftMax, 3));
						}
						if (left + w > 0 && left < 150)
						{
							int leftMin = Math.Max(0, left);
							g.DrawFilledRectangle(new Pen(Color.FromArgb(ALPHA_COLOR, Color.Black)), new SolidBrush(Color.FromArgb(ALPHA_COLOR, Color.DarkSlateGray)),  new Rectangle(leftMin, y, Math.Min(150, left + w - leftMin), 3));
						}
					}
				}
			}

			// The selection arrow sits right-aligned 2 pixels before x 150, and the name is
			// shortened to fit left of it.
			int arrx = rect.X + 150 - ARROW_LENGTH-2;
			if (IsSelected)
				g.DrawArrow(Pens.Brown, Brushes.Yellow, arrx, rect.Y+1, ARROW_LENGTH, BARH, 2);

			string fullName = Annot.Span.Name;
			// Shortens the name one character at a time, starting from length - 1, measuring after
			// each step until it fits in arrx; a name that already fits leaves shortTranscriptName
			// null.
			if (toolTipWidth == 0 && !string.IsNullOrEmpty(fullName))
			{
				toolTipWidth = (int)g.MeasureString(fullName, Globals.FontLabel).Width;
				if (toolTipWidth > arrx)
				{
					int cropPos = fullName.Length - 1;
					float width;
					do
					{
						shortTranscriptName = fullName.TrimWithEllipsisInTheMiddle(cropPos);
						width = g.MeasureString(shortTranscriptName, Globals.FontLabel).Width;
						cropPos--;
					} while (width > arrx);
				}


			}

			if (!string.IsNullOrEmpty(fullName))
			{
				// When hovered and the name was shortened, the full name is drawn over a rounded
				// bisque box that is toolTipWidth wide, acting as a tooltip.
				if (IsHighlighted && !string.IsNullOrEmpty(shortTranscriptName))
				{
					g.DrawFilledRoundRectWithShadow(Pens.DimGray, Brushes.Bisque,
						new Rectangle(rectForBackBrush.X, rectForBackBrush.Y, toolTipWidth, rectForBackBrush.Height - 1), 3);
					g.DrawString(Annot.Span.Name, Globals.FontLabel, Brushes.Black, rectForBackBrush.X, rectForBackBrush.Y-1);
				}
				else
				{
					if (!string.IsNullOrEmpty(shortTranscriptName))
					{
						fullName = shortTranscriptName;
					}
					g.DrawString(fullName, Globals.FontLabel, Brushes.Black, rectForBackBrush.X, rectForBackBrush.Y);
				}

			}
		}

		/// <summary>
		/// Takes the points in pairs as separate segments (0-1, 2-3, and so on); an odd last point
		/// is ignored.
		/// </summary>
		private static void DrawLines(Graphics gr, Pen pen, PointF[] points)
		{
			for (int i = 0; i < points.Length / 2; i++)
			{
				gr.DrawLine(pen, points[i * 2].X, points[i * 2].Y, points[i * 2 + 1].X, points[i * 2 + 1].Y);
			}
		}

		#endregion // Render
		/// <summary>
		/// Only stores the reference; the new geometry shows on the next Render.
		/// </summary>
		public void UpdateExonPixelIntervals(IList<GeneRendering.ExonPixelInterval> exonPixelIntervals)
		{
			ExonPixelIntervals = exonPixelIntervals;
		}
	}
}
