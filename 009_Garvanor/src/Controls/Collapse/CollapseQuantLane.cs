/*
 * Draws one band of quant data inside a Collapse panel, either as bars rising from a baseline
 * (RenderContents) or as a heat-map strip whose bar intensity sets brush alpha (RenderHeatMap). It
 * also draws the lane label, a vertical min/max ruler and a busy-range texture. Subclasses supply
 * the bars, samples and heat-map text. The value range comes from the parent CollapseQuantPanel's
 * LocalPeakScale, and drawing returns early while that scale is null or empty. Brushes are rebuilt
 * whenever Alpha or Height is set, and they stay unset until Height is positive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.GUI;
using NorveRel.QuantModels;
using JetBrains.Annotations;
using Garvanor.Elements;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles.Quant;
using Garvanor.Tracks.Quant;

namespace Garvanor.Controls.Collapse
{
	/// <summary>
	/// Represents one band of quant data in a Collapse panel.
	/// </summary>
	public abstract class CollapseQuantLane : CollapseLane
	{
		/// <summary>
		/// Marks a lane without a model color; CreateBrushes and RenderHeatMapLabel compare against
		/// it to pick neutral gray and black brushes.
		/// </summary>
		public static readonly Color TRANSPARENT_COLOR = Color.White;
		public static readonly Brush SELECTION_BRUSH = new SolidBrush(Color.FromArgb(128, Color.Yellow));
		public const int DEFAULT_LABEL_WIDTH = 100;
		public const int DEFAULT_LABEL_HEIGHT = 7;
		public const int LABEL_PADDING_H = 10;
		public const int VERTICAL_RULER_MARGIN = 5;
		public static readonly PointF HEAT_MAP_LABEL_OFFSET = new PointF(5, -5);
		public const int MIN_LABEL_ALPHA = 128;
		public static readonly Brush LABEL_HIGHLIGHT_BRUSH = new SolidBrush(Color.FromArgb(30, Color.Gray));
		public static readonly Brush LABEL_BACK_BRUSH = new SolidBrush(Color.FromArgb(200, Color.White));

		/// <summary>
		/// Filled only by CreateBrushes; rulerBrush stays null for an uncolored lane, which makes
		/// RenderAxis draw nothing.
		/// </summary>
		private Brush brush, labelBrush, fadedLabelBrush, rulerBrush, hairBrush;
		private int alpha = 255;

		protected abstract string GetHeatMapLabel(ColPanelPaintRequest e);
		protected abstract IEnumerable<Bar> GetBars(PaintRequest req, double pixPerNuc, Interval clipRange, double nucOffset, float min, float max, int maxBarHeight);
		protected abstract IEnumerable<KeyValuePair<int, double>> GetSamples(PaintRequest req, double pixPerNuc, Interval pixRegion, double nucOffset);

		public abstract void PrepareNucRange(Interval nucRange);

		/// <summary>
		/// Our color, as a Color struct.
		/// </summary>
		public Color Color
		{
			get
			{
				if (Model.Color != null) return Model.Color.Value;
				return TRANSPARENT_COLOR;
			}
		}

		public TwoToneGradient HeatMapGradient { get; set; }

		public int Alpha
		{
			get { return alpha; }
			// Every brush built in CreateBrushes embeds this alpha, so changing it rebuilds them
			// all.
			set
			{
				alpha = value;
				CreateBrushes();
			}
		}

		public bool IsHighlighted { get; internal set; }

		public int TargetAlpha { get; set; }

		public Font LabelFont { get; set; }

		public Font HeatMapLabelFont { get; set; }

		public SizeF LabelSize { get; internal set; }

		private SizeF labelMargin;

		public SizeF LabelMargin
		{
			get { return labelMargin; }
			internal set
			{
				labelMargin = value;
				CalcLabelRect();
			}
		}

		public Rectangle LabelScreenRect { get; internal set; }

		public override int Height
		{
			get { return base.Height; }
			// The bar gradient spans twice the lane height, so a new height needs new brushes.
			internal set
			{
				base.Height = value;
				CreateBrushes();
			}
		}

		/// <summary>
		/// Bottom row of the lane, from which bars grow upward; e.g. Height 40 and ScreenOffset.Y
		/// 100 give 140.
		/// </summary>
		internal int ZeroLine { get { return Height + ScreenOffset.Y; } }

		/// <summary>
		/// Identifies us to users, etc.
		/// </summary>
		public string Label { get; set; }

		/// <summary>
		/// The name of this track.
		/// </summary>
		public override string Name { get { return Label; } }

		public bool IsFront { get; internal set; }
		public bool IsRear { get; internal set; }

		public IQuantLaneModel Model { get; private set; }

		public override Point ScreenOffset
		{
			get { return base.ScreenOffset; }
			// Clears the backing field directly, bypassing the LabelMargin setter, so
			// LabelScreenRect is not recomputed. GetRightEdge and RenderAxis read the zero margin
			// until LabelMargin is set again.
			internal set
			{
				base.ScreenOffset = value;
				labelMargin = SizeF.Empty;
			}
		}

		/// <summary>
		/// Throws InvalidCastException if the parent panel is not a CollapseQuantPanel.
		/// </summary>
		protected internal NormScale LocalPeakScale
		{
			get { return ((CollapseQuantPanel)ParentPanel).LocalPeakScale; }
		}

		protected CollapseQuantLane(IQuantLaneModel model, [NotNull] CollapseContainerControl parentContainer, string label)
			: base(new Point(0, 0), parentContainer)
		{
			TargetAlpha = 255;
			IsFront = false;
			Label = label;
			Model = model;
			LabelSize = new SizeF(DEFAULT_LABEL_WIDTH, DEFAULT_LABEL_HEIGHT);
			LabelFont = new Font(FontFamily.GenericSansSerif, 6, FontStyle.Bold);
			HeatMapLabelFont = new Font("Verdana", 9, FontStyle.Bold);
		}

		/// <summary>
		/// Right-aligns the label inside the margin with its bottom on the zero line; e.g. Width
		/// 500, margin 100, ScreenOffset.X 0, ZeroLine 140 and size 100x7 give (400, 133, 100, 7).
		/// </summary>
		internal void CalcLabelRect()
		{
			if (ParentContainer == null)
				return;
			LabelScreenRect = new Rectangle((int)(Width - LabelMargin.Width + ScreenOffset.X), (int)(ZeroLine - LabelSize.Height), (int)LabelSize.Width, (int)LabelSize.Height);
		}

		private void CreateBrushes()
		{
			// With no height there is nothing to size the gradient to, so the brushes keep their
			// previous values.
			if (Height <= 0)
				return;

			var col = Color;
			if (TRANSPARENT_COLOR.Equals(col))
			{
				brush = Brushes.LightGray;
				labelBrush = fadedLabelBrush = Brushes.Black;
				rulerBrush = null;
			}
			else
			{
				var baseColor = Color.FromArgb(Alpha, col);
				// The gradient runs from the lane top toward white over 2×Height. Inside the lane
				// the color only fades halfway, so taller bars reach the stronger color.
				brush = new LinearGradientBrush(
					new Rectangle(ScreenOffset.X, ScreenOffset.Y, 1, Height * 2),
					baseColor,
					Color.FromArgb(Alpha, Color.White),
					LinearGradientMode.Vertical);
				labelBrush = new SolidBrush(baseColor);
				// Keeps labels readable on faded lanes; e.g. Alpha 40 still draws the label at
				// alpha 128.
				fadedLabelBrush = Alpha >= MIN_LABEL_ALPHA ? labelBrush : new SolidBrush(Color.FromArgb(MIN_LABEL_ALPHA, col));
				rulerBrush = new SolidBrush(Color.FromArgb(Alpha, Color.SameHueColor(0.9f)));
			}
			// Scales the hairline overlay with lane alpha: Alpha 255 gives 192, Alpha 128 gives
			// 96.
			var hairColor = Color.FromArgb(192 * Alpha / 255, Color.White);
			hairBrush = new SolidBrush(hairColor);
		}

		/// <summary>
		/// Prefers the panel's cached heat brushes. Otherwise it creates a new SolidBrush on each
		/// call.
		/// </summary>
		private Brush GetBrush(TwoToneGradient gradient, Color color, int brushAlpha)
		{
			var panel = ParentPanel as CollapseQuantPanel;
			if (panel != null)
				return panel.HeatBrushes.GetBrush(gradient, color, brushAlpha);
			return new SolidBrush(Color.FromArgb(brushAlpha, color));
		}

		public int NucToScreenX(int nuc) { return ParentContainer.FromModelToLocalX(nuc) + ScreenOffset.X; }

		public void RenderHeatMap(ColPanelPaintRequest e, Point offset, int height, bool faded)
		{
			var scale = LocalPeakScale;
			if (scale == null || scale.IsEmpty)
				return; // Nothing to render.

			var g = e.Graphics;
			long scrollX = ParentContainer.ScrollOffsetX;
			Rectangle r = ScreenRect;
			// Works in unscrolled coordinates and returns when the dirty area starts at or past
			// the lane's right edge.
			long clipMin = ParentPanel.UnTranslateScreenPoint(e.DirtyRectangle.Left) - scrollX - 1;
			long clipMax = r.Left - scrollX + r.Width;
			if (clipMin >= clipMax) return; // empty clip set

			var gClip = e.Graphics.ClipBounds;
			Interval pixRegion = new Interval((int)gClip.Left, (int)gClip.Right);
			double pixPerNuc = e.PixPerNuc;
			// Converts the clip's left pixel to a nucleotide position; e.g. clip left 250, scroll
			// 50, 2 px per nuc and NucOffset 1000 give 1100.
			double clipNucOffset = (gClip.Left - e.ScrollOffsetX) / pixPerNuc + e.NucOffset;
			var panel = ParentPanel as CollapseQuantPanel;
			if (panel != null)
			{
				// A faded strip gets a 2-px-wide fader rectangle twice the strip height. The cache
				// must be built before GetBrush reads from it below.
				var faderRect = faded ? new Rectangle(ScreenRect.Left, ScreenRect.Top, 2, height * 2) : Rectangle.Empty;
				panel.HeatBrushes.BuildBrushes(HeatMapGradient, Color, faderRect);
			}
			// Passing 255 as the maximum bar height makes each bar's Size an alpha value.
			var bars = GetBars(e, pixPerNuc, pixRegion, clipNucOffset, scale.Min, scale.Max, 255);
			foreach (var bar in bars)
			{
				int x = bar.Start + offset.X;
				// Clamps intensity to 1..255, so a zero-size bar is still drawn faintly.
				int b = Math.Min(255, Math.Max(1, bar.Size));
				if (b > 0)
				{
					var barBrush = GetBrush(HeatMapGradient, Color, b);
					g.FillRectangle(barBrush, x, offset.Y, bar.Span, height);
				}
			}
		}

		/// <summary>
		/// Draws the heat-map text in a rounded box at the right edge. When the hairline is at or
		/// right of that position, the box moves to x = 9 so it doesn't hide the hairline.
		/// </summary>
		public void RenderHeatMapLabel(ColPanelPaintRequest e, Point offset, int height)
		{
			String label = GetHeatMapLabel(e);
			var g = e.Graphics;
			SizeF size = g.MeasureString(label, HeatMapLabelFont);
			int labelX = Width + offset.X - (int)(size.Width) - LABEL_PADDING_H;
			float labelHeight = size.Height + 4;
			// Centres on the lane's own Height, not on the height passed in.
			int labelY = offset.Y + Height / 2;
			SizeF labelSize = new SizeF(size.Width + 4, labelHeight);
			PointF labelLocation;
			if (e.HairLinePoint.X >= labelX)
			{
				labelLocation = new PointF(9, labelY - labelHeight / 2);
			}
			else
			{
				labelLocation = new PointF(labelX, labelY - labelHeight / 2);
			}
			var labelRect = new RectangleF(labelLocation, labelSize);
			e.Graphics.FillRoundRectangle(LABEL_BACK_BRUSH, Pens.LightGray, labelRect, size.Height / 2);
			// Shrinks the box and nudges it down one pixel so the text sits inside the border.
			labelRect.Inflate(-1, -1);
			labelRect.Offset(0, 1);
			var labelColor = Color;
			using (Brush textBackground = new SolidBrush(TRANSPARENT_COLOR.Equals(labelColor) ? Color.Black : labelColor))
				g.DrawString(label, HeatMapLabelFont, textBackground, labelRect);
		}

		/// <summary>
		/// Paint order matters. A rear lane first lays down the selection and hairline, then the
		/// axis and label are drawn, and finally the bars with selection and hairline overlays.
		/// </summary>
		public override void RenderContents(ColPanelPaintRequest e)
		{
			NormScale scale = LocalPeakScale;
			if (scale == null || scale.IsEmpty) return; // Nothing to render.
			if (ParentContainer == null) return;

			double pixPerNuc = e.PixPerNuc;
			int hair = e.HairLinePoint.X + ScreenOffset.X;
			Interval hairSpanPix = GetHairLineSpanPix(e);
			Graphics g = e.Graphics;
			int zeroLine = ZeroLine;
			long clipMin, clipMax;
			Interval clipRange = CalcClipInterval(e, out clipMin, out clipMax);

			long scrollX = e.ScrollOffsetX + ScreenOffset.X;
			Interval selectedSpanPix = null;
			if (e.SelectedSpanNucs != null && e.SelectedSpanNucs.IsValid)
			{
				var left = (int)(e.SelectedSpanNucs.Left * e.PixPerNuc + scrollX);
				// The right end covers the last nucleotide's full width; e.g. span 10..12 at 4 px
				// per nuc with scroll 0 gives pixels 40..51. Max keeps the end from falling before
				// the start.
				selectedSpanPix = new Interval(left, Math.Max(left, (int)(e.SelectedSpanNucs.Right * e.PixPerNuc + scrollX + pixPerNuc) - 1));
			}

			// Render background stuff first.
			if (IsRear)
			{
				if (selectedSpanPix != null)
				{
					var r = GraphicsExtension.SafeRectH(new Rectangle(selectedSpanPix.Left, ScreenOffset.Y, selectedSpanPix.Length, Height - 1));
					g.FillRectangle(CollapseContainerControl.SELECTION_BRUSH, r);
				}
				g.DrawLine(e.HairPen, hair, ScreenOffset.Y, hair, ZeroLine - 1);
			}

			RenderAxis(g, clipRange, zeroLine);
			RenderLabel(e, zeroLine);
			RectangleF gClip = e.Graphics.ClipBounds;
			Interval pixRegion = new Interval((int)gClip.Left, (int)gClip.Right);
			double clipNucOffset = (gClip.Left - e.ScrollOffsetX) / e.PixPerNuc + e.NucOffset;
			if (clipMin < clipMax && clipRange != null)
			{
				var bars = GetBars(e, pixPerNuc, pixRegion, clipNucOffset, scale.Min, scale.Max, Height);
				var rightBoundPix = GetRightEdge();
				foreach (var bar in bars)
				{
					int x = bar.Start + ScreenOffset.X;
					// A bar of zero span or size still gets one pixel.
					int span = Math.Max(1, bar.Span);
					int rx = x + span - 1;
					int barHeight = Math.Max(1, bar.Size);
					int h = zeroLine - barHeight;
					// Trims the bar at the label area; e.g. right edge 389, x 385 and span 10 give
					// width 5.
					g.FillRectangle(brush, x, h, rx > rightBoundPix ? rightBoundPix - x + 1 : span, barHeight);
					if (selectedSpanPix != null)
						DrawClippedBar(g, SELECTION_BRUSH, selectedSpanPix, x, h, rx, barHeight);
					DrawClippedBar(g, hairBrush, hairSpanPix, x, h, rx, barHeight);
				}
			}
		}

		/// <summary>
		/// Maps the hairline pixel to a nucleotide and back. The interval then extends by PixPerNuc
		/// to cover that nucleotide's width, which is used for overlays and heat-map sampling.
		/// </summary>
		protected internal Interval GetHairLineSpanPix(ColPanelPaintRequest e)
		{
			var hairX = e.HairLinePoint.X + ScreenOffset.X;
			var hairSpanNucs = PixToNuc(e, hairX);
			var hairPixSpaning = NucToPix(e, hairSpanNucs);
			return new Interval(hairPixSpaning, (int)(hairPixSpaning + e.PixPerNuc));
		}

		/// <summary>
		/// Last pixel column usable by bars, left of the label margin and padding.
		/// </summary>
		private int GetRightEdge()
		{
			return Width + ScreenOffset.X - (int)labelMargin.Width - LABEL_PADDING_H;
		}

		/// <summary>
		/// Fills only the overlap between bar columns x..barEnd and the span, with a width of at
		/// least one pixel.
		/// </summary>
		private void DrawClippedBar(Graphics g, Brush barBrush, Interval spanPix, int x, int y, int barEnd, int h)
		{
			if (Touches(spanPix, x, barEnd))
			{
				int left = Math.Max(spanPix.Left, x);
				int right = Math.Min(spanPix.Right, barEnd);
				g.FillRectangle(barBrush, left, y, Math.Max(1, right - left + 1), h);
			}
		}

		private static bool Touches(Interval iv, int left, int right)
		{
			// A bar ending exactly on iv.Left while starting left of it counts as not touching;
			// e.g. for [10, 20], bar 5..10 is false and 5..11 is true.
			return !(left > iv.Right || (left < iv.Left && right <= iv.Left));
		}

		public override void RenderBusyRange(Graphics g, Interval busyRange)
		{
			Rectangle r = ScreenRect;
			var left = NucToScreenX(busyRange.Left);
			var right = NucToScreenX(busyRange.Right);

			var panel = ParentPanel as CollapseQuantPanel;
			// Outside heat-map mode the texture stops before the label area.
			if (panel != null && !panel.HeatMapMode)
			{
				right = Math.Min(right, GetRightEdge());
			}
			if (right > left)
			{
				using (TextureBrush br = GuiUtils.CreateConstructionBrush())
				{
					// Anchors the texture pattern to the lane origin.
					br.TranslateTransform(ScreenOffset.X, ScreenOffset.Y);
					g.FillRectangle(br, new Rectangle(left, r.Top, right - left + 1, r.Height - 1));
				}
			}
		}

		/// <summary>
		/// clipMax is the lane's right edge minus the label offset. The result is null when the
		/// dirty area starts at or past clipMax, and clipRight is clamped to clipLeft..clipMax.
		/// </summary>
		private Interval CalcClipInterval(ColPanelPaintRequest e, out long clipLeft, out long clipMax)
		{
			Interval clipRange = null;
			var labelOffset = (int)LabelMargin.Width + LABEL_PADDING_H;
			var r = ScreenRect;
			clipMax = (r.Left - e.ScrollOffsetX) + (r.Width - labelOffset) - ScreenOffset.X;
			clipLeft = ParentPanel.UnTranslateScreenPoint(e.DirtyRectangle.Left) - e.ScrollOffsetX;
			long clipRight = Math.Max(clipLeft, Math.Min(clipMax, ParentPanel.UnTranslateScreenPoint(e.DirtyRectangle.Right) - e.ScrollOffsetX - ScreenOffset.X));
			if (clipLeft < clipMax)
				clipRange = new Interval((int)clipLeft, (int)clipRight);
			return clipRange;
		}

		private void RenderAxis(Graphics g, Interval clipRange, int zeroLine)
		{
			if (rulerBrush != null)
				g.FillRectangle(rulerBrush, ScreenOffset.X, zeroLine - 1, Width - 5 - LabelMargin.Width, 1);
		}

		/// <summary>
		/// Without a model name no label is drawn. When highlighted, a rounded backdrop one pixel
		/// larger sits behind the text.
		/// </summary>
		private void RenderLabel(PaintEventArgs e, int zeroLine)
		{
			if (Model == null || Model.Name == null)
				return;
			Graphics g = e.Graphics;
			if (IsHighlighted)
			{
				Rectangle r = LabelScreenRect;
				r.Inflate(1, 1);
				e.Graphics.FillRoundRectangle(LABEL_HIGHLIGHT_BRUSH, Pens.LightGray, r, LabelSize.Height / 2);
			}
			g.DrawString(Model.Name, LabelFont, fadedLabelBrush, LabelScreenRect.Left, LabelScreenRect.Top);
		}

		internal void RenderVerticalRuler(PaintEventArgs e)
		{
			var scale = LocalPeakScale;
			if (scale == null || scale.IsEmpty)
				return; // Nothing to render.
			// labelBrush stays null until CreateBrushes has run with a positive height.
			if (labelBrush == null)
				return; // Brushes not initialized yet
			Graphics g = e.Graphics;
			int left = ScreenOffset.X + VERTICAL_RULER_MARGIN;
			int y = ScreenOffset.Y;
			int h = Height;
			// Draws a bracket: top tick, vertical bar and bottom tick, each three pixels wide or
			// one high.
			g.FillRectangle(labelBrush, left, y, 3, 1);
			g.FillRectangle(labelBrush, left, y, 1, h);
			g.FillRectangle(labelBrush, left, y + h - 1, 3, 1);
			g.DrawString(Model.FormatMagnitude((byte)scale.Max), LabelFont, labelBrush, left + 8, y);
			// The minimum is labelled only when nonzero, at the bottom of the bracket.
			if ((byte)scale.Min != 0)
				g.DrawString(Model.FormatMagnitude((byte)scale.Min), LabelFont, labelBrush, left + 8, y + h - LABEL_PADDING_H);
		}
	}
}
