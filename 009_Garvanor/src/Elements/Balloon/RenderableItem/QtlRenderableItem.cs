/*
 * Draws a QTL as a bar with its start, peak and end marker names as labelled ticks beside it.
 * GetMeasurements sizes the item from the bar thickness, which is derived from the average LOD,
 * and from the widest marker label, measuring in vertical layout and swapping the axes otherwise.
 * Render draws the bar through RenderQtl and uses the marker positions it returns to place the
 * leader lines and labels. Label spacing carries the previous label's coordinate from one draw
 * call to the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Qualara.GUI;
using NorveRel.QtlModels;
using EvtaTo;
using LandaNor.Balloon;
using LandaNor.Balloon.RenderableItem;
using JetBrains.Annotations;

namespace Garvanor.Elements.Balloon.RenderableItem
{
    public class QtlRenderableItem : IRenderable
    {
        private const int MARKER_FONT_SIZE = 8;
        /// <summary>
        /// Minimum gap between the starts of two consecutive labels: 8 + 4 = 12 pixels.
        /// </summary>
        private const int MIN_DIST_BETWEEN_MARKERS = MARKER_FONT_SIZE + 4;
        /// <summary>
        /// Moves each label back by one font size (8) from its tick along the bar's axis.
        /// </summary>
        private const int MARKER_Y_OFFSET = -MARKER_FONT_SIZE;
        private const int LINE_LENGTH = 12;
        private const int PADDING_LEFT = 3;
        private const int PADDING_TOP = 12;
        private const int DEFAULT_QTL_LENGTH = 80;

        private static readonly Font MARKER_NAME_FONT = new Font("Verdana", MARKER_FONT_SIZE);

        [NotNull]
        public readonly QtlMappingModel QtlMappingModel;

        /// <summary>
        /// Width and Height truncate the size stored by the last GetMeasurements call and read 0
        /// until it has run.
        /// </summary>
        public int Width => (int)measurements.Width;
        public int Height => (int)measurements.Height;

        public Pen Pen { get; set; }
        public Brush Brush { get; set; }

        public string StartMarkerName => QtlMappingModel.Qtl.LeftMarkerName;
        public string EndMarkerName => QtlMappingModel.Qtl.RightMarkerName;
        public string PeakMarkerName => QtlMappingModel.Qtl.PeakMarkerName;

        public bool IsVertical { get; set; }
        public bool IsInverted { get; set; }

        private SizeF measurements;

        public QtlRenderableItem([NotNull] QtlMappingModel qtlMappingModel)
        {
            QtlMappingModel = qtlMappingModel;
        }

        public void GetMeasurements(Graphics graphics)
        {
            var startMarkerName = !String.IsNullOrEmpty(StartMarkerName);
            var endMarkerName = !String.IsNullOrEmpty(EndMarkerName);
            var peakMarkerName = !String.IsNullOrEmpty(PeakMarkerName);

            // Fallback size with no graphics or no names: width is 3 + thickness + 3 and height is
            // 12 + 80 + 12 = 104. For example, a thickness of 4 gives 10 × 104.
            if (graphics == null || (!startMarkerName && !endMarkerName && !peakMarkerName)) {
                measurements = new SizeF(PADDING_LEFT + GetQtlThickness() + PADDING_LEFT, LINE_LENGTH + DEFAULT_QTL_LENGTH + PADDING_TOP);
            }
            else {
                var markerWSize1 = startMarkerName ? LandaNor.Balloon.Balloon.MeasureString(graphics, StartMarkerName, MARKER_NAME_FONT) : SizeF.Empty;
                var markerWSize2 = endMarkerName ? LandaNor.Balloon.Balloon.MeasureString(graphics, EndMarkerName, MARKER_NAME_FONT) : SizeF.Empty;
                var markerWSize3 = peakMarkerName ? LandaNor.Balloon.Balloon.MeasureString(graphics, PeakMarkerName, MARKER_NAME_FONT) : SizeF.Empty;

                // Missing names measure as SizeF.Empty, so they add 0 to the widest label.
                var maxMarkerWidth = Math.Max(markerWSize1.Width, Math.Max(markerWSize2.Width, markerWSize3.Width));

                // Extra width holds the 12-pixel tick plus the widest label to the right of the
                // bar.
                measurements = new SizeF(PADDING_LEFT + GetQtlThickness() + PADDING_LEFT + LINE_LENGTH + maxMarkerWidth, LINE_LENGTH + DEFAULT_QTL_LENGTH + PADDING_TOP);
            }
            // Sizes are computed for vertical layout, so horizontal layout swaps width and height.
            if (!IsVertical) {
                measurements = new SizeF(measurements.Height, measurements.Width);
            }
        }

        private int GetQtlThickness()
        {
            return QtlElement.CalculateElementThicknessFromLod(QtlMappingModel.Qtl.AvgLod);
        }

        public void Render(Graphics graphics, int updatedWidth)
        {
            var startX = PADDING_LEFT;
            var startY = PADDING_TOP;
            var qtlThickness = GetQtlThickness();
            var defaultQtlLength = DEFAULT_QTL_LENGTH;

            // Horizontal layout swaps the coordinates, so the bar starts at (12, 3) with length 80
            // and the thickness as its height.
            Rectangle qtlRect = new Rectangle(IsVertical ? startX : startY, IsVertical ? startY : startX, IsVertical ? qtlThickness : defaultQtlLength, IsVertical ? defaultQtlLength : qtlThickness);
            Rectangle borderRect = qtlRect;
            // The border grows by the same paddings, with their axes swapped to match the
            // orientation.
            borderRect.Inflate(IsVertical ? PADDING_LEFT : PADDING_TOP, IsVertical ? PADDING_TOP : PADDING_LEFT);

            // RenderQtl returns a nullable position for each marker. A null position means no tick
            // or label is drawn for that marker.
            var (startMarkerPos, peakMarkerPos, endMarkerPos) = graphics.RenderQtl(qtlRect, borderRect, isVertical: IsVertical, isInverted: IsInverted, qtlMappingModel: QtlMappingModel, brush: Brush, pen: Pen, isHighlighted: false);

            var list = new List<Tuple<string, Point?>> {
                new Tuple<string, Point?>(StartMarkerName, startMarkerPos),
                new Tuple<string, Point?>(PeakMarkerName, peakMarkerPos),
                new Tuple<string, Point?>(EndMarkerName, endMarkerPos),
            };
            // Only later labels are pushed forward on a collision, so reversing the list changes
            // which label moves.
            if (IsInverted) {
                list.Reverse();
            }

            // int.MinValue marks that no label has been placed yet, which turns off the spacing
            // check.
            var prevLabelVerticalPos = int.MinValue;
            foreach (var (markerName, markerPos) in list) {
                // Skipped markers leave the previous label position unchanged.
                if (String.IsNullOrEmpty(markerName) || !markerPos.HasValue) {
                    continue;
                }

                if (IsVertical) {
                    prevLabelVerticalPos = DrawLineAndMarkerHorizontally(graphics, qtlRect.Right, markerPos.Value.Y, markerName, prevLabelVerticalPos);
                }
                else {
                    prevLabelVerticalPos = DrawLineAndMarkerVertically(graphics, markerPos.Value.X, qtlRect.Bottom, markerName, prevLabelVerticalPos);
                }
            }
        }

        /// <summary>
        /// Returns the label's y. For example, a tick at y 50 puts the label at 42; if the previous
        /// label was at 35, the gap of 7 is under 12, so the label moves to 47.
        /// </summary>
        private static int DrawLineAndMarkerHorizontally(Graphics gr, int startX, int startY, string markerName, int prevLabelY = int.MinValue)
        {
            gr.DrawLine(Pens.Black, startX, startY, startX + LINE_LENGTH, startY);
            var ystart = startY + MARKER_Y_OFFSET;

            if (prevLabelY != int.MinValue && ystart - prevLabelY < MIN_DIST_BETWEEN_MARKERS) {
                ystart = prevLabelY + MIN_DIST_BETWEEN_MARKERS;
            }

            gr.DrawString(markerName, MARKER_NAME_FONT, Brushes.Black, startX + LINE_LENGTH, ystart);

            return ystart;
        }

        /// <summary>
        /// Mirrors the horizontal case along x. The rotated label sits below the tick, and the
        /// method returns its x for the next call.
        /// </summary>
        private static int DrawLineAndMarkerVertically(Graphics gr, int startX, int startY, string markerName, int prevLabelX = int.MinValue)
        {
            gr.DrawLine(Pens.Black, startX, startY, startX, startY + LINE_LENGTH);
            var xstart = startX + MARKER_Y_OFFSET;

            if (prevLabelX != int.MinValue && xstart - prevLabelX < MIN_DIST_BETWEEN_MARKERS) {
                xstart = prevLabelX + MIN_DIST_BETWEEN_MARKERS;
            }

            gr.DrawVerticalString(markerName, MARKER_NAME_FONT, Brushes.Black, xstart, startY + LINE_LENGTH, true);

            return xstart;
        }

        /// <summary>
        /// Nothing to release here, because the marker font is static and shared by all instances.
        /// </summary>
        public void Dispose()
        {
        }

        public override bool Equals(object other)
        {
            if (other is null) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Only objects of exactly the same runtime type can be equal, not subclasses.
            if (other.GetType() != GetType()) {
                return false;
            }
            return Equals((QtlRenderableItem)other);
        }

        /// <summary>
        /// Routes through the object overload so the null and type checks apply.
        /// </summary>
        public bool Equals(IRenderable other)
        {
            return Equals((object)other);
        }

        /// <summary>
        /// Dereferences other, so it expects a non-null argument; the object overload filters out
        /// null first.
        /// </summary>
        public bool Equals(QtlRenderableItem other)
        {
            return QtlMappingModel.DefaultQtlMappingModelEqualityComparer.Equals(QtlMappingModel, other.QtlMappingModel);
        }

        /// <summary>
        /// Uses the same comparer as Equals, so equal items produce equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return QtlMappingModel.DefaultQtlMappingModelEqualityComparer.GetHashCode(QtlMappingModel);
        }
    }
}
