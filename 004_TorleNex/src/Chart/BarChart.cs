/*
 * Draws a vertical bar chart of a ChartModelNormalized onto a GraphicsDX surface from a host
 * Control, and highlights the bar under the mouse. Attach hooks the host's size and mouse events.
 * For a GraphicsDXControl it also sets the Render callback, which calls Paint with the host's full
 * client rectangle. Paint lays out the axes and tick labels and passes the bar area to PaintBars,
 * which records each bar's rectangle in barRectangles. MouseMove hit-tests those rectangles from
 * the last paint; a highlight change raises BarUnderMouseChanged and calls Refresh to repaint.
 * Dispose undoes Attach and releases the cached pens, brushes and the style's fonts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.Animation;
using Qualara.Threading;
using TorleNex.GraphicsDX;
using JetBrains.Annotations;
using GdxPen = TorleNex.GraphicsDX.IPenDX;
using GdxBrush = TorleNex.GraphicsDX.IBrushDX;

namespace TorleNex.Chart
{
	using GraphicsDX = TorleNex.GraphicsDX.GraphicsDX;

	public class BarChart : IDisposable
	{
		/// <summary>
		/// Releases the pens, brushes and the style's fonts, then removes every handler Attach
		/// added and clears the host, so a later Attach to another control is allowed.
		/// </summary>
		public void Dispose()
		{
			assets?.Dispose();
			_style.Dispose();
			if (parentControl != null)
			{
				if (parentControl is GraphicsDXControl gdxControl)
				{
					gdxControl.Render = null;
				}
				parentControl.SizeChanged -= host_SizeChanged;
				parentControl.MouseMove -= host_MouseMove;
				parentControl.MouseLeave -= host_MouseLeave;
				parentControl = null;
			}
		}

		public ChartModelNormalized Model
		{
			get { return _model; }
			set
			{
				_model = value;
				Refresh();
			}
		}

		public event EventHandler<BarHighlightEventArgs> BarUnderMouseChanged;

		/// <summary>
		/// The chart owns its style: assigning a different instance disposes the old one's fonts,
		/// and null becomes a fresh default style. Existing pens and brushes are not rebuilt here;
		/// GdxAssets reads style colors only when Paint creates it.
		/// </summary>
		public ChartStyle Style
		{
			get { return _style; }
			set
			{
				if (!ReferenceEquals(_style, value))
				{
					_style.Dispose();
				}
				_style = value ?? new ChartStyle();
			}
		}

		/// <summary>
		/// The parent control must be Invalidate()-d after painting is moved.
		/// </summary>
		public void Paint(GraphicsDX g, Rectangle screenRect)
		{
			if (Model == null)
			{
				return;
			}

			lastRenderRect = screenRect;

			// Pens and brushes belong to one GraphicsDX, so they are rebuilt from the current
			// Style whenever a different graphics instance is passed in.
			if (assets == null || !ReferenceEquals(assets.Graphics, g))
			{
				assets?.Dispose();
				assets = new GdxAssets(g, this);
			}
			g.ScissorTest = false;

			float min = Model.NormalizedValueMin;
			float max = Model.NormalizedValueMax;

			string numberFormat = AxisLabelStringFormat;

			int valueMinWidth = (int)g.MeasureString(Model.ValueMin.ToString(numberFormat), Style.AxisLabelFont).Width;
			int valueMaxWidth = (int)g.MeasureString(Model.ValueMax.ToString(numberFormat), Style.AxisLabelFont).Width;

			int labelHeight = (int)g.MeasureString("", Style.LabelFont).Height;

			// The vertical axis sits right of the wider of the formatted min and max values,
			// leaving room for tick labels between the outer gap and the axis.
			int axisX =
				screenRect.X +
				Style.BarHorizontalGap +
				Math.Max(valueMinWidth, valueMaxWidth) +
				Style.LabelHorizontalAxisGap;

			// Height reserves one label line plus LabelVerticalBarGap at the top and again at the
			// bottom, so labels on either side of the bars stay inside screenRect.
			var barArea = new Rectangle(
				axisX + Style.BarsAndAxisGap,
				screenRect.Y + Style.BarVerticalGap + Style.LabelVerticalBarGap + labelHeight,
				screenRect.Width - axisX - Style.BarsAndAxisGap - Style.BarHorizontalGap,
				screenRect.Height - Style.BarVerticalGap - (Style.LabelVerticalBarGap + labelHeight) * 2);

			// size is the normalized span to show: from the lower of 0 and min up to max, or from
			// min up to 0 when nothing is positive. Example: min -0.5 and max 1 give size 1.5;
			// with a 300 px bar area maxBarH is 300*1/1.5 = 200 and axisY lands 200 px below the
			// top, so -0.5 reaches the bottom edge.
			float size = max > 0
				? max - Math.Min(0, min)
				: -min;
			int maxBarH = (int)(barArea.Height * Math.Max(Math.Abs(min), Math.Abs(max)) / size);

			int axisY;
			if (max > 0)
			{
				axisY = barArea.Y + (int)((max / size) * barArea.Height);
			}
			else
			{
				axisY = barArea.Y;
			}

			// Screen Y grows downward, so positive normalized values map above the zero axis and
			// negative ones below it, maxBarH pixels per unit.
			Func<float, int> normalizedValueToPixel = nv => axisY - (int)(nv * maxBarH);

			PaintBars(g, barArea, axisY, normalizedValueToPixel);

			g.Pen = assets.AxisPen;
			g.DrawLine(axisX, axisY, barArea.Right, axisY);
			g.DrawLine(axisX, barArea.Top, axisX, barArea.Bottom);

			var rightAligned = new GraphicsDX.StringRenderOptions()
			{
				HorizontalAlignment = StringAlignment.Far,
				VerticalAlignment = StringAlignment.Center
			};

			// visible axis labels
			var drawnRectsVert = new List<Tuple<string, int>>();
			// One candidate tick is requested per VerticalAxisStepPx pixels of bar height; the
			// list arrives in no set order, hence the sort below.
			IList<float> rulerSuggestedValues = Model.RulerSuggestedValuesList(barArea.Height / Style.VerticalAxisStepPx,
				Style.VerticalAxisValueShowAsInt);

			// minimum y position on render area from top
			// where it's allowed to show labels
			int allowedBandTopYPos = int.MinValue;
			// Descending order makes the first loop walk zero and the negative ticks downward from
			// the axis and the second walk positive ticks upward; a tick closer than
			// VerticalAxisStepPx to the previous kept one is dropped.
			rulerSuggestedValues.Sort((x, y) => x < y ? 1 : x == y ? 0 : -1);
			int lastDrawnVertTickPos = int.MinValue;
			foreach (float f in rulerSuggestedValues)
			{
				if (f > 0)
				{
					continue;
				}
				int posY = normalizedValueToPixel(Model.OriginalValueToNormalized(f));

				if (posY < barArea.Top || posY > barArea.Bottom)
				{
					continue;
				}

				if (Math.Abs(posY - lastDrawnVertTickPos) < Style.VerticalAxisStepPx)
				{
					continue;
				}

				drawnRectsVert.Add(new Tuple<string, int>(f.ToString(numberFormat), posY));
				lastDrawnVertTickPos = posY;
				// The first tick kept is the topmost non-positive one, normally zero; positive
				// ticks too close to it are skipped below so they cannot crowd out its label.
				if (allowedBandTopYPos == int.MinValue)
				{
					allowedBandTopYPos = posY;
				}
			}

			foreach (float f in rulerSuggestedValues.Reverse())
			{
				if (f <= 0)
				{
					continue;
				}
				int posY = normalizedValueToPixel(Model.OriginalValueToNormalized(f));

				if (posY < barArea.Top || posY > barArea.Bottom)
				{
					continue;
				}

				if (Math.Abs(posY - lastDrawnVertTickPos) < Style.VerticalAxisStepPx)
				{
					continue;
				}

				if (Math.Abs(posY - allowedBandTopYPos) < Style.VerticalAxisStepPx)
				{
					continue;
				}

				drawnRectsVert.Add(new Tuple<string, int>(f.ToString(numberFormat), posY));
				lastDrawnVertTickPos = posY;
			}

			// Each kept tick gets a mark half the label gap long ending at the axis, and its text
			// right-aligned left of that gap, centered on the tick.
			foreach (Tuple<string, int> tuple in drawnRectsVert)
			{
				int posY = tuple.Item2;
				g.DrawLine(axisX - Style.LabelHorizontalAxisGap / 2, posY, axisX, posY);
				g.DrawString(tuple.Item1, Style.AxisLabelFont, Style.AxisLabelColor,
					axisX - Style.LabelHorizontalAxisGap, posY, rightAligned);
			}
		}
		/// <summary>
		/// Draws the bars and their labels inside barArea and refills barRectangles, which
		/// MouseMove uses for hit-testing; an override that skips this loses highlighting.
		/// </summary>
		protected virtual void PaintBars(GraphicsDX g, Rectangle barArea, int zeroAxisY, Func<float, int> normalizedValueToPixel)
		{
			// Cleared before the empty-model return, so an emptied model leaves nothing to hover.
			barRectangles.Clear();
			if (Model.Items == null || Model.Items.Count == 0)
			{
				return;
			}
			var normalizedItemsAndRects = new List<KeyValuePair<ChartModelValueNormalized, Rectangle>>();

			// bars
			int barX = barArea.X;
			// Each item gets an equal slot of the width, at least 1 px, and its bar fills
			// BarWidthPercent of the slot, centered. Example: 500 px and 10 items give 50 px slots
			// and a 47 px bar starting 1 px into the slot, drawn 46 px wide.
			int barWidthGap = Math.Max(1, barArea.Width / Model.Items.Count);
			foreach (ChartModelValueNormalized nv in Model.Items)
			{
				bool mouseHighlights = mouseHighlightedItemId == nv.Id;

				g.Pen = mouseHighlights ? assets.BarHighlightPen : assets.BarPen;
				g.Brush = mouseHighlights ? assets.BarHighlightBrush : assets.BarBrush;

				int barWidth = barWidthGap * Style.BarWidthPercent / 100;

				int valueTop = normalizedValueToPixel(nv.NormalizedValue);
				int valueAbs = Math.Abs(zeroAxisY - valueTop);

				// 1px hack: a non-zero value always gets a visible bar
				if (valueAbs < 1 && Math.Abs(nv.NormalizedValue) > float.Epsilon)
				{
					valueTop = zeroAxisY + (nv.NormalizedValue > 0 ? -1 : 1);
					valueAbs = 1;
				}

				int barY = valueTop < zeroAxisY ? valueTop : zeroAxisY;

				var barRect = new Rectangle(
					barX + (barWidthGap - barWidth) / 2,
					barY,
					barWidth - 1,
					valueAbs);

				// A zero value gives a zero-height rectangle that is not drawn and, since
				// Rectangle.Contains never matches zero height, cannot be hovered, though it is
				// still stored.
				if (valueAbs > 0)
				{
					g.FillRectangle(barRect);
					g.DrawRectangle(barRect);
				}

				var normalizedItemWithRect = new KeyValuePair<ChartModelValueNormalized, Rectangle>(nv, barRect);

				// The highlighted item goes first so its value label is reserved in allRects
				// before any item label is tested; it also comes first in barRectangles.
				if (mouseHighlights)
				{
					normalizedItemsAndRects.Insert(0, normalizedItemWithRect);
				}
				else
				{
					normalizedItemsAndRects.Add(normalizedItemWithRect);
				}

				barX += barWidthGap;
			}

			var allRects = normalizedItemsAndRects
				.Select(item => item.Value)
				.Where(r => r.Height > 0)
				.ToList();

			// labels
			foreach (KeyValuePair<ChartModelValueNormalized, Rectangle> tuple in normalizedItemsAndRects)
			{
				ChartModelValueNormalized modelValue = tuple.Key;
				Rectangle barRect = tuple.Value;
				bool mouseHighlights = mouseHighlightedItemId == modelValue.Id;
				bool isAboveZero = tuple.Key.NormalizedValue >= 0;

				// paint value label for bar under mouse cursor

				if (mouseHighlights)
				{
					// The value label is centered on the bar, just above a non-negative bar's top
					// or just below a negative bar's bottom.
					string valueString = modelValue.Value.ToString(AxisLabelStringFormat);
					SizeF valueStringSize = g.MeasureString(valueString, Style.LabelFont);
					var valueStringRect = new Rectangle(
						barRect.CenterX() - (int)valueStringSize.Width / 2,
						isAboveZero ? barRect.Y - Style.LabelVerticalBarGap - (int)valueStringSize.Height : barRect.Bottom + Style.LabelVerticalBarGap,
						(int)valueStringSize.Width,
						(int)valueStringSize.Height);
					g.DrawString(valueString, Style.LabelFont, Style.LabelHighlightColor,
						valueStringRect.X, valueStringRect.Y);
					// Drawn label rectangles grow by half the font size on each side before being
					// recorded, so later labels keep that clearance.
					valueStringRect.Inflate((int)Style.LabelFont.Size / 2, (int)Style.LabelFont.Size / 2);
					allRects.Add(valueStringRect);
				}

				// paint item labels

				if (!string.IsNullOrEmpty(modelValue.Label))
				{
					SizeF labelSize = g.MeasureString(modelValue.Label, Style.LabelFont);
					// Item labels go on the opposite side of the zero axis from the bar: below it
					// for non-negative values, above it for negative ones.
					var labelRect = new Rectangle(
						barRect.CenterX() - (int)labelSize.Width / 2,
						isAboveZero ? zeroAxisY + Style.LabelVerticalBarGap : zeroAxisY - Style.LabelVerticalBarGap - (int)labelSize.Height,
						(int)labelSize.Width,
						(int)labelSize.Height);

					bool canDrawLabel = true;
					// With SkipOverlappingLabels a label touching any bar or earlier label is left
					// out, but the highlighted bar's label is always drawn.
					if (Style.SkipOverlappingLabels && !mouseHighlights) 
					{
						canDrawLabel = allRects.All(r => r.IntersectsWith(labelRect) == false);
					}

					if (canDrawLabel)
					{
						g.DrawString(modelValue.Label, Style.LabelFont, Style.LabelColor,
							labelRect.X, labelRect.Y);
						labelRect.Inflate((int)Style.LabelFont.Size / 2, (int)Style.LabelFont.Size / 2);
						allRects.Add(labelRect);
					}
				}
			}

			barRectangles.AddRange(normalizedItemsAndRects.Select(item =>
				new KeyValuePair<NumId, Rectangle>(item.Key.Id, item.Value)));
		}

		
		/// <summary>
		/// Attaching to the same host again does nothing, while a different host throws until
		/// Dispose detaches. Only a GraphicsDXControl gets the Render callback; any other host must
		/// call Paint itself.
		/// </summary>
		public void Attach([NotNull] Control host)
		{
			if (parentControl != null)
			{
				if (parentControl == host)
					
					return;
				throw new ArgumentException("BarChart is already attached to " + parentControl);
			}

			parentControl = host;
			{
				if (parentControl is GraphicsDXControl gdxControl)
				{
					gdxControl.Render = parentControl_Render;
				}
			}
			host.SizeChanged += host_SizeChanged;
			host.MouseMove += host_MouseMove;
			host.MouseLeave += host_MouseLeave;
		}

		/// <summary>
		/// Repaints through the host's UIThread call, preferring RefreshIfNeeded when the host
		/// implements IRefreshCapable; with no host it does nothing.
		/// </summary>
		public void Refresh()
		{
			Control parent = parentControl;
			if (parent == null)
				return;
			parent.UIThread(() =>
			{
				if (parentControl is IRefreshCapable rc)
				{
					rc.RefreshIfNeeded();
				}
				else
				{
					parentControl.Refresh();
				}
			});
		}

		#region private

		private ChartStyle _style = new ChartStyle();
		private ChartModelNormalized _model;
		
		private Rectangle lastRenderRect = Rectangle.Empty; // to use in MouseMove/MouseLeave outside window render

		private GdxAssets assets;
		// can be changed only combined with this.Refresh()
		private NumId mouseHighlightedItemId = NumId.INVALID_ID;
		private readonly IList<KeyValuePair<NumId, Rectangle>> barRectangles = new List<KeyValuePair<NumId, Rectangle>>();
		/// <summary>
		/// "N0" shows no decimal places; "N" uses the culture's default decimals.
		/// </summary>
		private string AxisLabelStringFormat => Style.VerticalAxisValueShowAsInt ? "N0" : "N";

		/// <summary>
		/// The first recorded bar containing the pointer wins, and the event and repaint fire only
		/// when the highlighted id changes. Outside the last painted area or every bar, control
		/// falls through to MouseLeave.
		/// </summary>
		public void MouseMove(MouseEventArgs e)
		{
			if (lastRenderRect.Contains(e.Location))
			{
				foreach (KeyValuePair<NumId, Rectangle> barKeyValue in barRectangles)
				{
					if (barKeyValue.Value.Contains(e.Location))
					{
						if (mouseHighlightedItemId != barKeyValue.Key)
						{
							mouseHighlightedItemId = barKeyValue.Key;
							BarUnderMouseChanged?.Invoke(this, new BarHighlightEventArgs(barKeyValue.Key, e.Location, barKeyValue.Value));
							Refresh();
						}
						return;
					}
				}
			}

			MouseLeave(null);
		}

		/// <summary>
		/// Fires only when something was highlighted; the event carries INVALID_ID with an empty
		/// point and rectangle to mean no bar.
		/// </summary>
		public void MouseLeave(EventArgs e)
		{
			if (mouseHighlightedItemId != NumId.INVALID_ID)
			{
				mouseHighlightedItemId = NumId.INVALID_ID;
				BarUnderMouseChanged?.Invoke(this, new BarHighlightEventArgs(
					NumId.INVALID_ID, Point.Empty, Rectangle.Empty));
				Refresh();
			}
		}

		private void host_SizeChanged(object sender, EventArgs e)
		{
			(sender as Control)?.Invalidate();
		}
		private void host_MouseMove(object sender, MouseEventArgs e)
		{
			MouseMove(e);
		}
		private void host_MouseLeave(object sender, EventArgs e)
		{
			MouseLeave(e);
		}

		private void parentControl_Render(object sender, GraphicsDX g)
		{
			Paint(g, new Rectangle(0, 0, parentControl.Bounds.Width, parentControl.Bounds.Height));
		}

		[CanBeNull] private Control parentControl;

		#region nested classes

		/// <summary>
		/// ItemId is INVALID_ID when the pointer left every bar; BarRectangle is the bar's
		/// rectangle from the last paint.
		/// </summary>
		public struct BarHighlightEventArgs
		{
			public readonly NumId ItemId;
			public readonly Point MouseLocation;
			public readonly Rectangle BarRectangle;

			public BarHighlightEventArgs(NumId id, Point mouseLocation, Rectangle barRect)
			{
				ItemId = id;
				MouseLocation = mouseLocation;
				BarRectangle = barRect;
			}
		}

		/// <summary>
		/// Read on every Paint, except colors and widths that GdxAssets copies into pens and
		/// brushes. Dispose releases both fonts, so fonts assigned here become owned by the style.
		/// </summary>
		public class ChartStyle : IDisposable
		{
			public void Dispose()
			{
				AxisLabelFont.Dispose();
				LabelFont.Dispose();
			}

			public bool VerticalAxisValueShowAsInt;

			/// <summary>
			/// Minimum pixel distance between drawn ticks, and the divisor for how many candidate
			/// ticks are requested.
			/// </summary>
			public int VerticalAxisStepPx = 20;
			public int AxisWidth = 1;
			public Color AxisColor = Color.Black;
			public Color AxisLabelColor = Color.Black;
			public Font AxisLabelFont = new Font("Consolas", 10);

			public int BarVerticalGap = 5;
			public int BarHorizontalGap = 5;

			public Color LabelColor = Color.Black;
			public Color LabelHighlightColor = Color.Blue; // color when the bar under mouse pointer
			public Font LabelFont = new Font("Consolas", 11);
			public bool SkipOverlappingLabels = true;

			public int LabelHorizontalAxisGap = 8;
			public int LabelVerticalBarGap = 4;
			public int BarsAndAxisGap = 4;

			public int BarBorderWidth = 1;
			public Color BarColor = Color.FromArgb(10, 200, 255);
			public Color BarBorderColor = Color.FromArgb(60, 120, 200);
			public Color BarHighlightBorderColor = Color.FromArgb(20, 80, 180);
			public Color BarHighlightColor = Color.FromArgb(100, 150, 180);
			public int BarWidthPercent = 95;
		}

		/// <summary>
		/// Pens and brushes made on one GraphicsDX from the parent's Style; Graphics is kept so
		/// Paint can detect a new surface and rebuild them.
		/// </summary>
		private class GdxAssets : IDisposable
		{
			public readonly GraphicsDX Graphics;

			public readonly GdxPen AxisPen;

			public readonly GdxPen BarPen;
			public readonly GdxBrush BarBrush;

			public readonly GdxPen BarHighlightPen;
			public readonly GdxBrush BarHighlightBrush;

			public GdxAssets(GraphicsDX g, BarChart parent)
			{
				Graphics = g;
				AxisPen = g.CreatePen(parent.Style.AxisColor, parent.Style.AxisWidth);

				BarPen = g.CreatePen(parent.Style.BarBorderColor, parent.Style.BarBorderWidth);
				BarBrush = g.CreateBrush(parent.Style.BarColor);

				BarHighlightPen = g.CreatePen(parent.Style.BarHighlightBorderColor, parent.Style.BarBorderWidth);
				BarHighlightBrush = g.CreateBrush(parent.Style.BarHighlightColor);
			}

			public void Dispose()
			{
				AxisPen.Dispose();
				BarPen.Dispose();
				BarBrush.Dispose();
				BarHighlightPen.Dispose();
				BarHighlightBrush.Dispose();
			}
		}

		#endregion

		#endregion
	}
}
