/*
 * Static Graphics helpers that draw widgets for a GUI: rounded rectangles, signal-strength bars,
 * marker bars and pins, plate selection strips, QTL interval glyphs, slanted arrow bars and
 * aligned sequence residues. Each method draws straight onto the caller's Graphics and keeps
 * nothing between calls beyond constants and shared stock brushes. TemporarilyClipTo is the one
 * stateful helper: the object it returns must be disposed to restore the saved graphics state.
 * RenderQtl turns the model's start, peak, end and extension span into fractions of the bounds,
 * then into pixels, and returns the points it placed. RenderAlignedSequence walks the sequence and
 * its alignment array in step, and advances the drawing column only for non-insertion entries.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using Qualara;
using Qualara.Blast;
using Qualara.GUI;
using Qualara.Common;
using NorveRel.QtlModels;

namespace Garvanor {
    public static class GuiGraphicsExtensions {
        #region Constants
        // Used when highlighting a selected or highlighted marker
        public const int MARKER_HIGHLIGHT_BORDER = 3;
        #endregion // Constants

        #region Fields

        /// <summary>
        /// Limits on the warning mark's height in RenderSignalBars. When the free space is under
        /// the minimum, the mark is still drawn at the minimum height and is pinned to the top.
        /// </summary>
        private const int BARS_WARNING_ICON_MIN_HEIGHT = 8;
        private const int BARS_WARNING_ICON_MAX_HEIGHT = 14;

        private static readonly Brush BARS_WARNING_BRUSH = Brushes.Red;
        private static readonly Brush HIGHLIGHT_BRUSH = Brushes.Goldenrod;
        public const int PIN_DIAMOND_WIDTH = 6;
        /// <summary>
        /// RenderPlateSelectionRectangle grows any thinner strip to this height, keeping it centred
        /// on where it was.
        /// </summary>
        public const int MIN_PLATE_SELECTION_HEIGHT = 4;

        #endregion // Fields

        /// <summary>
        /// Clips drawing to the rectangle (within the clip already set) until the result is
        /// disposed, which puts the previous clip back.
        /// </summary>
        public static IDisposable TemporarilyClipTo(this Graphics g, Rectangle rect) {
            // Save captures the whole graphics state, not just the clip. Intersect means the new
            // clip never reaches beyond the clip already in force.
            GraphicsState state = g.Save();
            g.SetClip(rect, CombineMode.Intersect);
            return new ClipRestorer(g, state);
        }

        /// <summary>
        /// Restoring an older state also throws away any state saved after it, so nested clips
        /// should be disposed in reverse order of creation.
        /// </summary>
        private sealed class ClipRestorer : IDisposable {
            private Graphics graphics;
            private readonly GraphicsState state;

            public ClipRestorer(Graphics graphics, GraphicsState state) {
                this.graphics = graphics;
                this.state = state;
            }

            public void Dispose() {
                graphics?.Restore(state);
                // Clearing the reference makes a second Dispose call do nothing.
                graphics = null;
            }
        }

        public static void FillConstructionRectangle(this Graphics g, Rectangle rect) {
            g.FillRectangle(GuiUtils.DEFAULT_CONSTRUCTION_BRUSH, rect);
        }


        public static void FillRoundedRectangle(this Graphics gr, Brush fillBrush,
            float x, float y, float width, float height, float horizontalPadding, float verticalPadding) {
            // The casts truncate toward zero, so for example 10.7 becomes 10 and -0.5 becomes 0.
            gr.FillRoundedRectangle(fillBrush, (int)x, (int)y, (int)width, (int)height, (int)horizontalPadding, (int)verticalPadding);
        }

        /// <summary>
        /// width and height are the inner size and the paddings are the corner radii, so the shape
        /// covers width + 2*horizontalPadding by height + 2*verticalPadding. Example:
        /// (0,0,20,10,4,3) fills a middle band (0,3,28,10), top and bottom strips (4,0,20,3) and
        /// (4,13,20,3), and four 8x6 quarter pies at (0,0), (0,10), (20,10) and (20,0).
        /// </summary>
        public static void FillRoundedRectangle(this Graphics gr, Brush fillBrush,
            int x, int y, int width, int height, int horizontalPadding, int verticalPadding)
        {
            gr.FillRectangle(fillBrush, x, y + verticalPadding, width + 2 * horizontalPadding, height);
            gr.FillRectangle(fillBrush, x + horizontalPadding, y, width, verticalPadding);
            gr.FillRectangle(fillBrush, x + horizontalPadding, y + height + verticalPadding, width, verticalPadding);

            // GDI+ angles run clockwise from the positive x axis, so 180-270 is the top-left
            // corner, 90-180 bottom-left, 0-90 bottom-right and 270-360 top-right.
            gr.FillPie(fillBrush, x, y, 2 * horizontalPadding, 2 * verticalPadding, 180, 90);
            gr.FillPie(fillBrush, x, y + height, 2 * horizontalPadding, 2 * verticalPadding, 90, 90);
            gr.FillPie(fillBrush, x + width, y + height, 2 * horizontalPadding, 2 * verticalPadding, 0, 90);
            gr.FillPie(fillBrush, x + width, y, 2 * horizontalPadding, 2 * verticalPadding, 270, 90);
        }


        public static void DrawRoundedRectangle(this Graphics gr, Pen outlinePen,
            float x, float y, float width, float height, float horizontalPadding, float verticalPadding)
        {
            gr.DrawRoundedRectangle(outlinePen, (int)x, (int)y, (int)width, (int)height, (int)horizontalPadding, (int)verticalPadding);
        }


        /// <summary>
        /// Uses the same geometry as FillRoundedRectangle. The straight sides lie on the outer
        /// edge: vertical lines at x and at x + width + 2*horizontalPadding, horizontal lines at y
        /// and at y + height + 2*verticalPadding. The quarter arcs use the same corner boxes as the
        /// fill's pies.
        /// </summary>
        public static void DrawRoundedRectangle(this Graphics gr, Pen outlinePen,
            int x, int y, int width, int height, int horizontalPadding, int verticalPadding)
        {
            gr.DrawLine(outlinePen, x, y + verticalPadding, x, y + height + verticalPadding);
            gr.DrawLine(outlinePen, x + width + 2 * horizontalPadding, y + verticalPadding, x + width + 2 * horizontalPadding, y + height + verticalPadding);
            gr.DrawLine(outlinePen, x + horizontalPadding, y, x + width + horizontalPadding, y);
            gr.DrawLine(outlinePen, x + horizontalPadding, y + height + 2 * verticalPadding, x + width + horizontalPadding, y + height + 2 * verticalPadding);

            gr.DrawArc(outlinePen, x, y, 2 * horizontalPadding, 2 * verticalPadding, 180, 90);
            gr.DrawArc(outlinePen, x, y + height, 2 * horizontalPadding, 2 * verticalPadding, 90, 90);
            gr.DrawArc(outlinePen, x + width, y + height, 2 * horizontalPadding, 2 * verticalPadding, 0, 90);
            gr.DrawArc(outlinePen, x + width, y, 2 * horizontalPadding, 2 * verticalPadding, 270, 90);
        }

        public static void RenderSignalBars(this Graphics g, Rectangle rect, int totalBars, int fullBars, int barGap = 2, bool warningIcon = false) {
            // Leaving early when totalBars is zero or negative also guards the divisions by
            // totalBars below.
            if ((rect.IsEmpty) || (totalBars < 1))
                return;

            Color color;

            // Colour comes from how many bars are full. With totalBars = 4: 0 gives gray, 1 red, 2
            // dark goldenrod (2 <= 4/2) and 3 or 4 green. With 5 bars, integer halving makes only
            // 2 goldenrod.
            if (fullBars < 1) {
                color = Color.Gray;
            } else if (fullBars == 1) {
                color = Color.Red;
            } else if (fullBars <= totalBars/2) {
                color = Color.DarkGoldenrod;
            } else {
                color = Color.Green;
            }

            // Example: width 20, four bars, gap 2 gives (20 - 6)/4 = 3 pixels per bar. The 1-pixel
            // floor keeps bars visible in narrow rectangles.
            int barWidth = Math.Max(1, (rect.Width - barGap * (totalBars - 1))/totalBars);

            using (var brush = new SolidBrush(color)) {
                using (var pen = new Pen(color)) {

                    for (int i = 1; i <= totalBars; i++) {

                        // Bars grow in steps and sit on the bottom edge. Left edges are spread by
                        // width*(i-1)/totalBars rather than by barWidth plus gap. Height 12 with 4
                        // bars gives heights 3, 6, 9, 12; width 20 gives lefts at +0, +5, +10,
                        // +15.
                        var barHeight = rect.Height*i/totalBars;
                        var barRect = new Rectangle(rect.Left + rect.Width*(i - 1)/totalBars, rect.Bottom - barHeight,
                            barWidth, barHeight);

                        if (fullBars >= i) {
                            g.FillRectangle(brush, barRect);
                        } else {
                            // DrawRectangle strokes one pixel past Height. Moving the top down by
                            // one and shrinking the height by two keeps an empty bar's outline
                            // inside the rows a full bar would fill.
                            barRect.Inflate(0, -1);
                            g.DrawRectangle(pen, barRect);
                        }
                    }
                }
            }

            // With no full bars, a thick gray diagonal runs from the bottom-left corner to
            // mid-height at the right edge, over the empty outlines.
            if (fullBars < 1) {
                using (var ssp = new SmoothingPreserver(g, SmoothingMode.HighQuality)) {
                    using (var pen = new Pen(Color.Gray, 2)) {
                        g.DrawLine(pen, rect.Left, rect.Bottom, rect.Right, (rect.Top + rect.Bottom) / 2);
                    }
                }
            }

            if (warningIcon) {
                // The mark is 3 pixels wide and ends one pixel right of the first bar's right
                // edge, clamped so it never starts left of x = 0.
                var iLeft = Math.Max(0, rect.Left + barWidth - 3 - 1);
                // The free space is the full height minus one pixel more than the shortest bar.
                // The mark is capped at the maximum and centred in that space. Example: height 30
                // with 5 bars gives barHeight 7 and space 23, so the mark is 14 high at Top + 4.
                var barHeight = rect.Height / totalBars + 1;
                var iHeightAll = rect.Height - barHeight;
                var iHeight = Math.Min(BARS_WARNING_ICON_MAX_HEIGHT, iHeightAll);
                int top;
                if (iHeight < BARS_WARNING_ICON_MIN_HEIGHT) {
                    top = rect.Top;
                    iHeight = BARS_WARNING_ICON_MIN_HEIGHT;
                }
                else {
                    top = rect.Top + ((iHeightAll - iHeight) >> 1);
                }

                // A vertical stroke of iHeight - 4 pixels sits above a 3x3 square. The middle
                // column runs the full stroke length and touches the square; the two side columns
                // stop one pixel short.
                int iHeighSquareSize = iHeight - 4;
                g.FillRectangle(BARS_WARNING_BRUSH, iLeft, top + iHeighSquareSize, 3, 3);
                g.FillRectangle(BARS_WARNING_BRUSH, iLeft, top, 1, iHeighSquareSize -1);
                g.FillRectangle(BARS_WARNING_BRUSH, iLeft+1, top, 1, iHeighSquareSize);
                g.FillRectangle(BARS_WARNING_BRUSH, iLeft+2, top, 1, iHeighSquareSize -1 );
            }
        }

        #region Marker Bar Rendering

        public static void RenderMarkerBar(this Graphics gr, Rectangle sr, Brush fillBrush, Pen outlinePen,  Brush highlightBrush, bool isHighlighted = false, bool isSelected = false) {
            Brush rr_brush = fillBrush;
            // The frame rectangle reaches MARKER_HIGHLIGHT_BORDER pixels past every side, so
            // (10,20,30,5) becomes (7,17,36,11). When both flags are set, light green is painted
            // after yellow and covers it.
            if(isHighlighted | isSelected)
            {
                rr_brush = highlightBrush;
                Rectangle hb = new Rectangle(sr.X - MARKER_HIGHLIGHT_BORDER, sr.Y - MARKER_HIGHLIGHT_BORDER,
                                sr.Width + (2 * MARKER_HIGHLIGHT_BORDER), sr.Height + (2 * MARKER_HIGHLIGHT_BORDER));
                if(isHighlighted){
                    gr.FillRectangle(Brushes.Yellow, hb);
                }
                if(isSelected){
                    gr.FillRectangle(Brushes.LightGreen, hb);
                }
            }
            // Bars one pixel high or less get no body or outline, although the frame above is
            // still drawn for them.
            if (sr.Height > 1){
                gr.FillRectangle(rr_brush, sr);
                gr.DrawRectangle(outlinePen, sr);
            }
        }

        public static void RenderMarkerPin(this Graphics gr, Rectangle sr,Point pinPosition, bool highlighted, Brush customBrush = null) {
            // The stem runs from the diamond's bottom tip at sr.Y + 6 to the pin position. It is
            // drawn first so the diamond covers its upper end.
            gr.DrawLine(Pens.Gray, pinPosition.X, sr.Y + 6, pinPosition.X, pinPosition.Y);
            var points = new[] {
                    new Point(pinPosition.X, sr.Y),
                    new Point(pinPosition.X + 3, sr.Y + 3),
                    new Point(pinPosition.X, sr.Y + 6),
                    new Point(pinPosition.X - 3, sr.Y + 3)
            };
            // The diamond is 6 pixels tall and wide, centred on pinPosition.X with its top at
            // sr.Y. customBrush replaces only the fill colour; the outline still follows
            // highlighted.
            gr.FillPolygon(customBrush ?? (highlighted ? Brushes.Yellow : Brushes.LightGreen), points);
            gr.DrawPolygon(highlighted ? Globals.LABEL_PEN_HIGHLIGHTED : Pens.Black, points);
        }

        public static void RenderPlateSelectionRectangle(this Graphics g, Brush brush, Rectangle psr, float y, float height) {
            // Example: height 1 at y = 10 becomes height 4 at y = 8.5, so the strip stays centred
            // on the original line.
            if (height < MIN_PLATE_SELECTION_HEIGHT) {
                y -= (MIN_PLATE_SELECTION_HEIGHT - height)/2f;
                height = MIN_PLATE_SELECTION_HEIGHT;
            }
            // psr supplies only the horizontal extent, inset 15 pixels on the left and 3 on the
            // right. The vertical position comes from y and height.
            g.FillRectangle(brush, psr.X + 15, y, psr.Width - 15 - 3, height);
        }
        #endregion // Marker Bar Rendering

        #region QTL Rendering
        public const int QTL_MIN_SIZE = 3;
        public const int QTL_PIP_SIZE = 2;
        public const int QTL_PEAK_WIDTH = 6;
        public const int QTL_PIGTAIL_LENGTH = 2;


        /// <summary>
        /// Returns null when the bounds are too short to hold the interval shape, and a plain box
        /// is drawn instead. Otherwise it returns the start, peak and end points, with null for any
        /// that is not known. With spansLastBase (a bp map) the bounds run one base past the end, to
        /// the far edge of its last base, where the end bar ends. The bounds are the whole QTL's, however
        /// far off screen (the marks are placed over them); outerBounds is the drawable part.
        /// </summary>
        public static Tuple<Point?, Point?, Point?> RenderQtl(this Graphics g, Rectangle bounds, Rectangle outerBounds, bool isVertical, bool isInverted, QtlMappingModel qtlMappingModel, Brush brush, Pen pen, bool isHighlighted, bool spansLastBase = false) {
            if(isHighlighted){
                // The highlight fills one pixel past every side of outerBounds and is painted
                // before the glyph so it shows as a border.
                g.FillRectangle(HIGHLIGHT_BRUSH, new Rectangle(outerBounds.X-1,outerBounds.Y-1,outerBounds.Width+2,outerBounds.Height+2));
            }

            int totalLength = isVertical ? bounds.Height : bounds.Width;
            // The length along the drawing axis decides the shape. At 3 pixels or fewer only a
            // filled box over outerBounds is drawn.
            if (totalLength <= QTL_MIN_SIZE) {
                g.DrawFilledRectangle(pen, brush, outerBounds);
                return null;
            }
            int peakWidth = (totalLength > 12) ? QTL_PEAK_WIDTH: QTL_MIN_SIZE;
            // End bars span the whole cross-axis thickness of the bounds and are QTL_PIP_SIZE
            // pixels long along the axis.
            int strokeThickness = (isVertical) ? (bounds.Width) : QTL_PIP_SIZE;
            int strokeRunLength = (isVertical) ? QTL_PIP_SIZE : (bounds.Height);

            // The three out values are used in order as start, peak and end. The second feeds the
            // peak dot and the third the end bar; any of them may be null.
            qtlMappingModel.GetPositionsDependingOnOpenEndType(out var originalQtlStart, out var originalQtlEnd, out var hasNoQtlEnd);

            // Span from end to start, falling back to the peak for a missing side and to 0 when
            // all three are null. Example: start 100, end 150 gives 50; only peak 120 and end 150
            // gives 30; only a start gives 0.
            double originalWidth = (hasNoQtlEnd ?? originalQtlEnd ?? originalQtlStart) - (originalQtlStart ?? originalQtlEnd ?? hasNoQtlEnd) ?? 0;
            double lastBase = spansLastBase ? 1 : 0;
            double extendedFirst = 0;
            double extendedSecond = 0;
            // Extensions are the distances from the start back to the span's start and from the
            // end on to the span's end. Each is counted only when that side is known and the span
            // marks it valid.
            if (originalQtlStart != null) {
                if (qtlMappingModel.ExtensionSpan?.IsStartValid ?? false) {
                    extendedFirst = originalQtlStart.Value - qtlMappingModel.ExtensionSpan.Start;
                }
            }
            if (hasNoQtlEnd != null) {
                if (qtlMappingModel.ExtensionSpan?.IsEndValid ?? false) {
                   extendedSecond = qtlMappingModel.ExtensionSpan.End - hasNoQtlEnd.Value;
                }
            }

            double divider = 0;
            // All positions become fractions of the extended length. Example: span 80..170, start
            // 100, peak 120, end 150 gives a total of 20 + 50 + 20 = 90 and fractions 20/90, 40/90
            // and 70/90. When every length is zero the divider stays 0 and totalLength is zeroed.
            if ((!QualaraUtil.DoublesEqual(originalWidth + lastBase, 0) || !QualaraUtil.DoublesEqual(extendedFirst, 0) || !QualaraUtil.DoublesEqual(extendedSecond, 0))) {
                divider = 1.0 / (originalWidth + extendedFirst + extendedSecond + lastBase);
            }
            else totalLength = 0;
            double? firstPosition = originalQtlStart == null ? null : extendedFirst * divider;
            double? secondPosition =
                originalQtlEnd == null
                    ? null
                    : (
                        (extendedFirst + (originalQtlEnd.Value - (originalQtlStart ?? originalQtlEnd).Value)) * divider);
            double? thirdPosition = hasNoQtlEnd == null ? null : (extendedFirst + originalWidth + lastBase) * divider;

            // Inverting mirrors each fraction with 1 - x and swaps start with end, so the start's
            // bar is drawn at the far edge.
            if (isInverted) {
                var previousFirstPosition = firstPosition;
                firstPosition = thirdPosition == null ? null : 1 - thirdPosition;
                secondPosition = secondPosition == null ? null : 1 - secondPosition;
                thirdPosition = previousFirstPosition == null ? null : 1 - previousFirstPosition;
            }
            // An unknown end reserves room at that edge: 2 pixels plus the peak width if the peak
            // is known, else plus 2. With a known peak and peakWidth 6 that is 8 pixels. A known
            // end reserves nothing.
            var firstLength =
                firstPosition == null ? (firstPosition != null ? 0 : 2f + (secondPosition != null ? peakWidth : 2f)) : 0;
            var lastLength =
                thirdPosition == null ? (thirdPosition != null ? 0 : 2f + (secondPosition != null ? peakWidth : 2f)) : 0;
            // In the degenerate zero-length case the axis is only as long as the reserved ends.
            if (totalLength == 0)
                totalLength += (int)firstLength + (int)lastLength;
            // Offsets are shifted by the leading reserve and scaled by the bar that remains, then
            // truncated. Example: 200 pixels with no reserves turns 20/90, 40/90 and 70/90 into
            // 44, 88 and 155.
            int barLength = Math.Max(0, totalLength - (int)firstLength - (int)lastLength);

            var first = firstPosition == null
                ? (int?)null
                : (int)firstLength + (int)(firstPosition.Value * barLength);
            var second = secondPosition == null
                ? (int?)null
                : (int)firstLength + (int)(secondPosition.Value * barLength);
            var third = thirdPosition == null
                ? (int?)null
                : (int)firstLength + (int)(thirdPosition.Value * barLength);

            var centerCoordinate = (isVertical) ? bounds.CenterX() : bounds.CenterY();
            // Start and end points move half a stroke inward, so their bars sit inside the
            // interval rather than centred on its edges. The peak point is not shifted.
            var firstPoint = first == null ? (Point?)null :
                (isVertical ? new Point(centerCoordinate, bounds.Top + first.Value + strokeRunLength / 2) : new
                    Point(bounds.Left + first.Value + strokeThickness / 2, centerCoordinate));
            var secondPoint = second == null ? (Point?)null :
                (isVertical
                    ? new Point(centerCoordinate, bounds.Top + second.Value)
                    : new Point(bounds.Left + second.Value, centerCoordinate));
            var lastPoint = third == null ? (Point?)null :
                (isVertical ?
                    new Point(centerCoordinate, bounds.Top + third.Value - strokeRunLength / 2)
                    :
                    new Point(bounds.Left + third.Value - strokeThickness / 2, centerCoordinate));

            // The axis line is clamped to the truncated clip bounds and runs over the whole
            // length, extensions and reserved ends included.
            var cr = Rectangle.Truncate(g.ClipBounds);
            if (isVertical)
                g.DrawLine(pen, centerCoordinate, Math.Max(cr.Y, bounds.Y), centerCoordinate, Math.Min(cr.Bottom, bounds.Y + totalLength));
            else
                g.DrawLine(pen, Math.Max(cr.X, bounds.X), centerCoordinate, Math.Min(cr.Right, bounds.X + totalLength), centerCoordinate);
            // marks far off the clip are left out, as GDI+ fails on coordinates far outside the screen
            var near = Rectangle.Inflate(cr, peakWidth, peakWidth);
            //If left end of the bar is bounded, create a bar for it
            if (firstPoint != null && near.Contains(firstPoint.Value))
                g.DrawFilledRectangle(pen, brush, new Rectangle(firstPoint.Value.X - strokeThickness / 2,
                    firstPoint.Value.Y - strokeRunLength / 2,
                    strokeThickness,
                    strokeRunLength));
            //If the peak is known, draw a dot for it
            if (secondPoint != null && near.Contains(secondPoint.Value))
                g.DrawFilledEllipse(pen, brush,
                    new Rectangle(secondPoint.Value.X - peakWidth / 2, secondPoint.Value.Y - peakWidth / 2, peakWidth,
                        peakWidth));

            if (lastPoint != null && near.Contains(lastPoint.Value)) {
                g.DrawFilledRectangle(pen, brush, new Rectangle(lastPoint.Value.X - strokeThickness / 2,
                    lastPoint.Value.Y - strokeRunLength / 2,
                    strokeThickness,
                    strokeRunLength));
            }
            // Swapping back keeps the returned points in model order (start, peak, end) whether or
            // not the drawing was inverted.
            if (isInverted)
                return new Tuple<Point?, Point?, Point?>(lastPoint, secondPoint, firstPoint);
            return new Tuple<Point?, Point?, Point?>(firstPoint, secondPoint, lastPoint);
        }
        #endregion // QTL Rendering

        #region Renderers
        public static void RenderVerticalArrowBar(this Graphics g, Brush brush, Pen pen, Rectangle sr, bool isDir)
        {
            // Below 7 pixels high there is no room for the slant, so a plain rectangle is drawn. A
            // null pen skips the outline here and for the polygon.
            if (sr.Height < 7)
            {
                g.FillRectangle(brush, sr);
                if(pen!=null)
                    g.DrawRectangle(pen, sr);
            }
            else
            {
                #region Arrow bars
                int left = sr.Left;
                int top = sr.Top;
                int right = sr.Right;
                int bottom = sr.Bottom - 1;

                Point[] points;
                // In the isDir case the right side stops VERTICAL_ARROWBAR_WIDTH pixels above the
                // bottom, slanting the bottom edge. Otherwise the top-right corner drops by that
                // amount, slanting the top edge. The last point repeats the first to close the
                // outline.
                if (isDir)
                {
                    points = new[]
                        {
                            new Point(left, top),
                            new Point(right, top),
                            new Point(right, bottom - VERTICAL_ARROWBAR_WIDTH),
                            new Point(left, bottom),
                            new Point(left, top)
                        };
                }
                else
                {
                    points = new[]
                        {
                            new Point(left, top),
                            new Point(right, top + VERTICAL_ARROWBAR_WIDTH),
                            new Point(right, bottom),
                            new Point(left, bottom),
                            new Point(left, top)
                        };
                }
                g.FillPolygon(brush, points);
                if(pen!=null)
                    g.DrawPolygon(pen, points);
                #endregion // Arrow bars
            }
        }

        public static void RenderHorizontalArrowBar(this Graphics g, Brush brush, Pen pen, Rectangle sr, bool isDir)
        {
            if (sr.IsEmpty)
                return;

            // A negative width that passes the IsEmpty test is raised to 1 pixel so the plain
            // rectangle is still visible.
            if (sr.Width < 1)
                sr.Width = 1;

            if (sr.Width < 9)
            {
                g.FillRectangle(brush, sr);
                if(pen!=null)
                    g.DrawRectangle(pen, sr);
            }
            else
            {
                #region Arrow bars
                // The ends are clamped near the visible area. The left edge never goes below -7,
                // and the right edge never goes past the clip's right edge plus 11. A clamped
                // end's slant stays out of view: -7 + 6 is still left of x = 0, and clip right +
                // 11 - 6 is still right of the clip.
                int left = Math.Max(-7, sr.X);
                int right = Math.Min(sr.Right - 1, ((int)g.ClipBounds.Right) + HORIZONTAL_ARROWBAR_WIDTH + VERTICAL_ARROWBAR_WIDTH);
                int bottom = sr.Bottom;

                Point[] points;
                // isDir moves the bottom-right corner left by HORIZONTAL_ARROWBAR_WIDTH, slanting
                // the right end. Otherwise the bottom-left corner moves right, slanting the left
                // end.
                if (isDir)
                {
                    points = new[]
                        {
                            new Point(left, sr.Y),
                            new Point(right, sr.Y),
                            new Point(right - HORIZONTAL_ARROWBAR_WIDTH, bottom),
                            new Point(left, bottom),
                            new Point(left, sr.Y)
                        };
                }
                else
                {
                    points = new[]
                        {
                            new Point(left, sr.Y),
                            new Point(right, sr.Y),
                            new Point(right, bottom),
                            new Point(left + HORIZONTAL_ARROWBAR_WIDTH, bottom),
                            new Point(left, sr.Y)
                        };
                }

                g.FillPolygon(brush, points);
                if(pen!=null)
                    g.DrawPolygon(pen, points);
                #endregion // Arrow bars
            }
        }
        public const int VERTICAL_ARROWBAR_WIDTH = 5;
        public const int HORIZONTAL_ARROWBAR_WIDTH = 6;
        #endregion // Renderers

        #region Alignment Utils

        /// <summary>
        /// alignment is read at every sequence offset, so it must be at least as long as sequence.
        /// Columns are placed from the unclipped left edge, so clipping never shifts the residues.
        /// </summary>
        public static void RenderAlignedSequence(Graphics gr, Rectangle renderRect, string sequence, AlignType[] alignment, double pixPerChar, Font font, SequenceRenderOptions renderOptions = null)
        {
            if (renderOptions == null) {
                renderOptions = new SequenceRenderOptions();
            }

            int charCounter = 0;          // Continuous readable glyph horizontal position
            int x = renderRect.X;         // First char's left coordinate within canvas
            //Prepare clipping
            renderRect = Rectangle.Intersect(renderRect, Rectangle.Round(gr.VisibleClipBounds));
            // Text is drawn only when a font is given and more than half the font height is
            // visible. Backgrounds and insertion marks are still drawn without text.
            var bRenderText = font !=  null && renderRect.Height > font.Height / 2  && renderRect.Width > 0;
            var right = renderRect.Right;
            for (var alignmentContextOffset = 0; alignmentContextOffset < sequence.Length; alignmentContextOffset++)
            {
                var seqChar = sequence[alignmentContextOffset];

                // Calculate render left coordinates. Use floating-point coordinates.
                // Do not throw away fraction part when rendering, but rather keep precision.
                var actualTextX = x + (int)Math.Round(pixPerChar * charCounter);
                // Positions never decrease along the sequence, so the first entry past the right
                // edge ends the loop.
                if (actualTextX > right)                   // Out of clipping region (to the right)
                {
                    break;
                }

                var isIns = alignment[alignmentContextOffset] == AlignType.Ins;
                if (!isIns)
                    charCounter++;

                // Check if x-coord of the glyph at least partially lies within the render rectangle
                if (actualTextX + pixPerChar >= renderRect.X)
                {
                    var atype = alignment[alignmentContextOffset];

                    if (isIns)          // Handle inserted
                    {
                        // An insertion is drawn as a vertical line across the row, with small
                        // V-shaped ticks two pixels beyond the top and bottom.
                        gr.DrawLine(renderOptions.InsertionLinePen, actualTextX - 2, renderRect.Top - 2, actualTextX, renderRect.Top);
                        gr.DrawLine(renderOptions.InsertionLinePen, actualTextX + 2, renderRect.Top - 2, actualTextX, renderRect.Top);
                        gr.DrawLine(renderOptions.InsertionLinePen, actualTextX, renderRect.Top, actualTextX, renderRect.Bottom);
                        gr.DrawLine(renderOptions.InsertionLinePen, actualTextX - 2, renderRect.Bottom + 2, actualTextX, renderRect.Bottom);
                        gr.DrawLine(renderOptions.InsertionLinePen, actualTextX + 2, renderRect.Bottom + 2, actualTextX, renderRect.Bottom);
                    }
                    else
                        if (atype != AlignType.Jump)        // Handle NO MATCH
                    {
                        var isMatch = atype == AlignType.Match;
                        if (!isMatch)
                            gr.FillRectangle(renderOptions.NoMatchBgBrush, actualTextX, renderRect.Top, (float)pixPerChar, renderRect.Height);

                        if (bRenderText){   // Render residue char, if it lies vertically within the visible area
                            gr.DrawString(seqChar.ToString(), font, (isMatch) ? renderOptions.MatchTextBrush : renderOptions.NoMatchTextBrush,
                            actualTextX, renderRect.Y + renderOptions.TextVerticalOffset);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Defaults are black text on matches, white text on a red background for mismatches, and
        /// red insertion lines. TextVerticalOffset defaults to 0 and is added to the row top when
        /// placing text.
        /// </summary>
        public class SequenceRenderOptions {
            public SequenceRenderOptions() {
                MatchTextBrush = Brushes.Black;
                NoMatchTextBrush = Brushes.White;
                NoMatchBgBrush = Brushes.Red;
                InsertionLinePen = Pens.Red;
            }

            public int TextVerticalOffset { get; set; }
            public Brush MatchTextBrush { get; set; }
            public Brush NoMatchTextBrush { get; set; }
            public Brush NoMatchBgBrush { get; set; }
            public Pen InsertionLinePen { get; set; }
        }
    }
}
