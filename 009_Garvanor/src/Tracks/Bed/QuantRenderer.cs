/*
 * Draws quantitative data in a map strip as bars, heat-map cells or a connected XY line. A caller
 * assigns ResPositive, ResNegative and the brushes and pens, then calls Render with a
 * BarRenderInfo and a resolution option. SetRenderInfo copies the map info, chooses the nucleotide
 * offset and construction look, and configures the shared RangedQuantData that turns rectangles
 * into screen bars or points. Render then dispatches on the display mode. Before each bar or
 * segment is painted, currentBar and CurPixHeight are updated and QuantRendering is raised so a
 * listener can read them. Dispose releases the brushes, pens and heat brushes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Common.Axis;
using Qualara.GUI;
using NorveRel.CommonModels;
using NorveRel.QuantModels;
using Garvanor.Controls.Collapse;

namespace Garvanor.Tracks.Bed
{
    public class QuantRenderer : IDisposable
    {
        /// <summary>
        /// Raised for each in-view bar of nonzero size and each non-degenerate XY segment, before
        /// it is painted. Handlers read GetCurrentBar and CurPixHeight during the call.
        /// </summary>
        public delegate void QuantRenderingHandler(object sender);
        public event QuantRenderingHandler QuantRendering;

        /// <summary>
        /// Used by Render whenever the track model's display mode is AUTO (the menus' "Default")
        /// or DEFAULT; if it is left as one of those itself, Render draws nothing.
        /// </summary>
        public static DisplayMode DefaultDisplayMode;

        /// <summary>
        /// The heat map's transparent base colour, used when its brushes are built and picked.
        /// </summary>
        private static readonly Color TRANSPARENT_COLOR = Color.White;

        /// <summary>
        /// Passed to GetXY as the skip count; it drops to 0 only at one or more pixels per
        /// nucleotide in high quality.
        /// </summary>
        private const int SKIPS_XY = 4;
        /// <summary>
        /// XY values within one pixel of DrawWidth are pulled inward. With DrawWidth 40, any |y| of
        /// 39 or more is drawn at ±37.
        /// </summary>
        private const int HEIGHT_EDGE = 3;
        /// <summary>
        /// Below 0.001 pixels per nucleotide, XY points are always compressed, whatever the
        /// quality.
        /// </summary>
        private const double PIX_PER_NUC_MERGE = 1e-3;
        /// <summary>
        /// Above 0.5 pixels per nucleotide, both sides go to GetXY in one pass. At or below it,
        /// each side is drawn alone.
        /// </summary>
        private const double PIX_PER_NUC_ENVELOPE = 0.5;
        private const double PIX_PER_NUC_SKIP = 1.0;               // one nucleotide per pixel

        /// <summary>
        /// Replaced on each SetRenderInfo. The HighResTileNotReady path also narrows its ClipRegion
        /// and clears high quality.
        /// </summary>
        private MapRenderInfo renderInfo;
        private readonly TrackModel trackModel;
        /// <summary>
        /// One RangedQuantData is reused for every render. Its scale, inversion, display region and
        /// offset are reset in SetRenderInfo, and its height scale is set in Render.
        /// </summary>
        private readonly RangedQuantData regionBars;
        /// <summary>
        /// Set from the bar info on every render; the tile-relative options subtract it from the
        /// base offset.
        /// </summary>
        public int NucStart;

        private FatBar currentBar;

        public IEnumerable<IQuantRectangle> ResPositive { get; set; }
        public IEnumerable<IQuantRectangle> ResNegative { get; set; }
        public double NucOffset { get { return regionBars.NucOffset; } }
        public bool IsVertical { get { return renderInfo.IsVertical; } }

        /// <summary>
        /// The pixel coordinate on the value axis of the current bar's far edge or of the XY
        /// segment's end point.
        /// </summary>
        public int CurPixHeight { get; private set; }

        private bool isInConstruction;
        /// <summary>
        /// The setter copies the current brushes into the active fields. SetRenderInfo sets it on
        /// every path past its null check, so brushes assigned after construction take effect at
        /// the next render.
        /// </summary>
        public bool IsInConstruction
        {
            get { return isInConstruction; }
            set
            {
                isInConstruction = value;
                if (isInConstruction)
                {
                    brushDrawingPositive = BrushPositiveConstruction;
                    brushDrawingNegative = BrushNegativeConstruction;
                    penDrawingDefault = PenFaded;
                }
                else
                {
                    brushDrawingPositive = BrushPositive;
                    brushDrawingNegative = BrushNegative;
                    penDrawingDefault = PenDefault;
                }
            }
        }

        #region heat map

        private Color transparentColor;

        /// <summary>
        /// Built once in the constructor from the gradient and an empty rectangle; DrawBars fetches
        /// brushes by colour index from 1 to 255.
        /// </summary>
        private HeatBrushes heatBrushes;
        private TwoToneGradient heatMapGradient;

        #endregion

        #region brushes

        /// <summary>
        /// The brushes and pen in use, taken from the normal or construction set by
        /// IsInConstruction.
        /// </summary>
        private Brush brushDrawingPositive;
        private Brush brushDrawingNegative;
        private Pen penDrawingDefault;

        public Brush BrushPositive { get; set; }
        public Brush BrushNegative { get; set; }

        public Brush BrushPositiveConstruction { get; set; }
        public Brush BrushNegativeConstruction { get; set; }

        public Pen PenDefault { get; set; }
        public Pen PenFaded { get; set; }

        #endregion

        public QuantRenderer(TrackModel model)
        {
            trackModel = model;
            // Placeholder state; SetRenderInfo sets the view state, inversion, display region and
            // offset before any drawing.
            regionBars = new RangedQuantData(new Interval(0, 1), 1, 4L);

            BrushPositive = null;
            BrushNegative = null;

            BrushPositiveConstruction = null;
            BrushNegativeConstruction = null;

            // Copies the still-null brushes into the active fields.
            IsInConstruction = false;

            transparentColor = TRANSPARENT_COLOR;

            heatMapGradient = new TwoToneGradient();
            heatBrushes = new HeatBrushes(transparentColor);
            heatBrushes.BuildBrushes(heatMapGradient, transparentColor, Rectangle.Empty);
        }

        /// <summary>
        /// Prepares shared state for one render. It returns false when either data set is missing
        /// or the narrowed clip is empty, and true once regionBars is configured.
        /// </summary>
        private bool SetRenderInfo(BarRenderInfo barInfo, QuantRenderResolutionOptions option)
        {
            renderInfo = barInfo.MapRenderInfo;
            NucStart = barInfo.NucStart;

            // Only renderInfo and NucStart are updated before this early exit.
            if (ResPositive == null || ResNegative == null)
            {
                return false;
            }

            var nucOffset = renderInfo.BaseOffset;

            // Ready high-res tiles and middle-res tiles use a tile-relative offset. Middle-res
            // tiles still waiting for high-res data are drawn with construction brushes.
            if (option == QuantRenderResolutionOptions.HighResTileReady)
            {
                nucOffset = renderInfo.BaseOffset - NucStart;
                IsInConstruction = false;
            }
            else if (option == QuantRenderResolutionOptions.MiddleResTilePresent)
            {
                nucOffset = renderInfo.BaseOffset - NucStart;
                IsInConstruction = false;
            }
            else if (option == QuantRenderResolutionOptions.MiddleResTilePresentNeedHighRes)
            {
                nucOffset = renderInfo.BaseOffset - NucStart;
                IsInConstruction = true;
            }
            else if (option == QuantRenderResolutionOptions.HighResTileNotReady)
            {
                // Maps the requested range to screen, clamped to the clip. NucRange 1001..2000,
                // offset 1000, 0.5 pixels per nucleotide and clip 0..800 give 0..499.
                int nucsStartScreen = Math.Max(NucsToScreen(
                    renderInfo.NucRange.Start - 1, nucOffset, barInfo.MapRenderInfo.PixPerNuc),
                    barInfo.MapRenderInfo.ClipRegion.Left);
                int nucsEndScreen = Math.Min(NucsToScreen(
                    renderInfo.NucRange.End - 1, nucOffset, barInfo.MapRenderInfo.PixPerNuc),
                    barInfo.MapRenderInfo.ClipRegion.Right);
                // Mirrors the span about the clip's right edge. The example above becomes
                // 302..801.
                if (barInfo.MapRenderInfo.IsInverted)
                {
                    var prevNucsStartScreen = nucsStartScreen;
                    nucsStartScreen = barInfo.MapRenderInfo.ClipRegion.Right - nucsEndScreen + 1;
                    nucsEndScreen = barInfo.MapRenderInfo.ClipRegion.Right - prevNucsStartScreen + 1;
                }

                if (nucsEndScreen < nucsStartScreen)
                {
                    return false;
                }

                renderInfo.ClipRegion = new Interval(nucsStartScreen, nucsEndScreen);
                renderInfo.IsDrawingInHighQuality = false;
                IsInConstruction = true;
            }
            else
            {
                nucOffset = renderInfo.BaseOffset;
                IsInConstruction = false;
            }

            // The pixel offset is the nucleotide offset times the scale, rounded. An offset of
            // 1000.4 at 0.5 gives 500.
            regionBars.SetState(new ModelAxis.ViewState(barInfo.MapRenderInfo.PixPerNuc,
                (long)Math.Round(nucOffset * barInfo.MapRenderInfo.PixPerNuc)));
            regionBars.SetInverted(barInfo.MapRenderInfo.IsInverted);

            // When inverted, the display region is the clip's width counted from zero; otherwise
            // it is the clip region itself.
            regionBars.DisplayRegion = regionBars.IsInverted
                ? new Interval(0, renderInfo.ClipRegion.Right - renderInfo.ClipRegion.Left)
                : renderInfo.ClipRegion;
            regionBars.NucOffset = nucOffset;

            return true;
        }

        public FatBar GetCurrentBar()
        {
            return currentBar;
        }

        /// <summary>
        /// Returns false when SetRenderInfo fails or the resolved mode is not XY, BARS or HEAT_MAP.
        /// AUTO and DEFAULT are replaced by the static DefaultDisplayMode.
        /// </summary>
        public bool Render(Graphics graphics, BarRenderInfo barInfo,
            QuantRenderResolutionOptions option)
        {
            if (!SetRenderInfo(barInfo, option)) return false;

            var displayMode = trackModel.DisplayMode;
            if (displayMode == DisplayMode.AUTO || displayMode == DisplayMode.DEFAULT)
            {
                displayMode = DefaultDisplayMode;
            }

            switch (displayMode)
            {
                case DisplayMode.XY:
                // The peak value spans the full draw width. With DrawWidth 80 and a peak of 20,
                // one unit is 4 pixels.
                regionBars.SetHeightScale(barInfo.MapRenderInfo.DrawWidth / barInfo.MaxPeakValue);
                    RenderXY(graphics, ResPositive, ResNegative);
                    break;

                case DisplayMode.BARS:
                    regionBars.SetHeightScale(barInfo.MapRenderInfo.DrawWidth / barInfo.MaxPeakValue);
                    RenderBars(graphics, ResPositive, ResNegative, false);
                    break;

                case DisplayMode.HEAT_MAP:
                    // The peak value maps to colour index 255.
                    regionBars.SetHeightScale(255d / barInfo.MaxPeakValue);

                    RenderBars(graphics, ResPositive, ResNegative, true);
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Draws each side in its own pass, so DrawBars receives one side at a time and gets a
        /// fixed brush for it.
        /// </summary>
        private void RenderBars(Graphics graphics, IEnumerable<IQuantRectangle> dataPositive,
            IEnumerable<IQuantRectangle> dataNegative, bool displayHeatMap)
        {
            if (dataPositive != null)
            {
                DrawBars(graphics, dataPositive, null, displayHeatMap);
            }

            if (dataNegative != null)
            {
                DrawBars(graphics, null, dataNegative, displayHeatMap);
            }
        }

        /// <summary>
        /// Converts each bar to a screen rectangle, clips it along the position axis, raises
        /// QuantRendering and fills it. If both sides are given, the brush is chosen per bar by
        /// sign; a heat map uses a brush per colour index.
        /// </summary>
        private void DrawBars(Graphics graphics, IEnumerable<IQuantRectangle> dataPositive,
            IEnumerable<IQuantRectangle> dataNegative, bool displayHeatMap)
        {
            if (dataPositive == null && dataNegative == null) return;

            Brush brush = null;
            Brush brushNeg = null;
            if (!displayHeatMap)
            {
                if (dataPositive != null && dataNegative == null)
                {
                    brushNeg = brushDrawingPositive;
                }
                else if (dataPositive == null && dataNegative != null)
                {
                    brushNeg = brushDrawingNegative;
                }
                brush = brushNeg;
            }

            // Clip region is the visible region in screen coordinates
            Interval bound = renderInfo.ClipRegion;  // rectangle to clip
            // In a heat map, every cell is half the draw width wide; otherwise this is replaced by
            // each bar's |Size|.
            int halfWidth = renderInfo.DrawWidth / 2;

            foreach (FatBar curBar in regionBars.GetBars(dataPositive, dataNegative, false, false))
            {
                // When true, the bar runs outward from Mid + 1; otherwise it ends at the axis.
                // With Mid 50 and Size -12 drawn vertically, fixedCoord is 38 and the bar covers
                // 38..49.
                bool orientation = curBar.Size > 0 == renderInfo.IsVertical;
                if (!displayHeatMap)
                {
                    halfWidth = Math.Abs(curBar.Size);
                }
                int fixedCoord = orientation ? renderInfo.Mid + 1 : renderInfo.Mid - halfWidth;
                // start holds the bar's extent along the position axis, at least 1 pixel, and end
                // holds its leading coordinate.
                int start = Math.Max(curBar.Span, 1);
                int end;
                if (regionBars.IsInverted)
                {
                    // Mirrors from the clip's right edge. Start 10, extent 5 and bound.Right 800
                    // give end 785.
                    end = bound.Right - curBar.Start - start;
                }
                else
                {
                    end = curBar.Start;
                }

                // A bar starting before the clip is trimmed. end 90, extent 30 and bound.Left 100
                // become end 100, extent 20.
                if (end < bound.Left)
                {
                    var diff = bound.Left - end;
                    end = bound.Left;
                    start -= diff;
                }

                if (end + start > bound.Right)
                {
                    start = bound.Right - end;
                }

                // Listeners are told only about bars of nonzero size that overlap the display
                // region.
                if (regionBars.DisplayRegion.Right >= end
                    && regionBars.DisplayRegion.Left <= end + start)
                {
                    if (curBar.Size != 0)
                    {
                        currentBar = curBar;
                        CurPixHeight = orientation ? fixedCoord + Math.Abs(curBar.Size) : fixedCoord;

                        if (QuantRendering != null)
                        {
                            QuantRendering(this);
                        }
                    }
                }

                if (displayHeatMap)
                {
                    // Heights are clamped to colour indexes 1..255, so a zero-height bar still
                    // gets index 1.
                    var colorIndex = Math.Min(255, Math.Max(1, Math.Abs(curBar.Size)));
                    if (colorIndex > 0)
                    {
                        var curBrush = heatBrushes.GetBrush(heatMapGradient,
                            transparentColor, colorIndex);
                        graphics.FillRectangle(curBrush, renderInfo.IsVertical
                            ? new Rectangle(fixedCoord, end, halfWidth, start)
                            : new Rectangle(end, fixedCoord, start, halfWidth));
                    }
                }
                else
                {
                    if (brushNeg == null)
                    {
                        brush = curBar.Size > 0 ? brushDrawingPositive : brushDrawingNegative;
                    }
                    graphics.FillRectangle(brush, renderInfo.IsVertical
                        ? new Rectangle(fixedCoord, end, halfWidth, start)
                        : new Rectangle(end, fixedCoord, start, halfWidth));
                }
            }
        }

        /// <summary>
        /// Chooses between one GetXY pass over both sides and one pass per side, by comparing
        /// pixels per nucleotide with PIX_PER_NUC_ENVELOPE.
        /// </summary>
        private void RenderXY(Graphics graphics, IEnumerable<IQuantRectangle> dataPositive,
            IEnumerable<IQuantRectangle> dataNegative)
        {
            var curScale = regionBars.PixPerUnit;  // pixel per nucleotide rate

            if (curScale > PIX_PER_NUC_ENVELOPE)
            {
                DrawXY(graphics, dataPositive, dataNegative);
            }
            else
            {
                if (dataPositive != null)
                {
                    DrawXY(graphics, dataPositive, null);
                }

                if (dataNegative != null)
                {
                    DrawXY(graphics, null, dataNegative);
                }
            }
        }

        /// <summary>
        /// Below 0.001 pixels per nucleotide it compresses with skip 4. From there up to 1 it
        /// compresses only when not drawing in high quality. At 1 or more in high quality it uses
        /// neither.
        /// </summary>
        private void DrawXY(Graphics graphics, IEnumerable<IQuantRectangle> dataPositive,
            IEnumerable<IQuantRectangle> dataNegative)
        {
            if (dataPositive == null && dataNegative == null) return;

            var curScale = regionBars.PixPerUnit;  // pixel per nucleotide rate

            var smoothingMode = renderInfo.IsDrawingInHighQuality
                    ? SmoothingMode.HighQuality : SmoothingMode.Default;

            int skipsXY = SKIPS_XY;

            var needCompress = true;

            if (curScale >= PIX_PER_NUC_MERGE)
            {
                needCompress = !renderInfo.IsDrawingInHighQuality;

                if (curScale >= PIX_PER_NUC_SKIP && renderInfo.IsDrawingInHighQuality)
                {
                    skipsXY = 0;
                }
            }

            // Clip region is the visible region in screen coordinates
            Interval bound = renderInfo.ClipRegion;  // rectangle to clip
            int x1, y1, x2, y2;

            using (graphics.TemporarilySwitchTo(smoothingMode))
            {
                var prevPoint = new Point(0, 0);
                var prevVirtual = false;
                var first = true;

                // y1 is the y coordinate of the previous value
                // y2 is the y coordinate of the current value
                // We need to only connect consecutive dots.
                // Thus y1 of the current value is equal to the y2
                // of the previous value
                foreach (DoublePoint curPt in regionBars.GetXY(
                    dataPositive, dataNegative, needCompress, skipsXY))
                {
                    var curY = curPt.CurPoint.Y;

                    // Values at the edge are pulled in by HEIGHT_EDGE so the line stays inside the
                    // draw width.
                    if (Math.Abs(curY) >= renderInfo.DrawWidth - 1)
                    {
                        curY = curY > 0
                            ? renderInfo.DrawWidth - HEIGHT_EDGE:-renderInfo.DrawWidth + HEIGHT_EDGE;
                    }

                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        // A virtual point that steps backward gets no segment, but it still
                        // becomes prevPoint below.
                        if (curPt.VirtualPoint && curPt.CurPoint.X < prevPoint.X)
                        {
                            // We do not render the segment connecting the last point before
                            // the screen and the first point for the next in case
                            // XYLastPrev = false
                        }
                        else
                        {
                            // Only segments that reach into the display region are drawn.
                            if (curPt.CurPoint.X > regionBars.DisplayRegion.Left &&
                                prevPoint.X < regionBars.DisplayRegion.Right)
                            {
                                var curX1 = regionBars.IsInverted
                                    ? bound.Right - prevPoint.X : prevPoint.X;
                                var curX2 = regionBars.IsInverted
                                    ? bound.Right - curPt.CurPoint.X : curPt.CurPoint.X;

                                // A segment touching a virtual point at either end is drawn faded.
                                var curPen = (curPt.VirtualPoint || prevVirtual)
                                    ? PenFaded : penDrawingDefault;

                                // In vertical mode the value runs right from Mid and the position
                                // runs down; in horizontal mode the value runs up from Mid.
                                if (renderInfo.IsVertical)
                                {
                                    x1 = renderInfo.Mid + prevPoint.Y; y1 = curX1;
                                    x2 = renderInfo.Mid + curY; y2 = curX2;
                                }
                                else
                                {
                                    x1 = curX1; y1 = renderInfo.Mid - prevPoint.Y;
                                    x2 = curX2; y2 = renderInfo.Mid - curY;
                                }

                                currentBar = curPt.CurBar;
                                CurPixHeight = renderInfo.IsVertical ? x2 : y2;

                                // Zero-length segments are skipped and raise no event.
                                if (x1 != x2 || y1 != y2)
                                {
                                    if (QuantRendering != null)
                                    {
                                        QuantRendering(this);
                                    }

                                    // Clipping happens after the event, so CurPixHeight holds the
                                    // unclipped end point.
                                    GetImageInBounds(bound, renderInfo.IsVertical, 
                                        ref x1, ref y1, ref x2, ref y2);

                                    graphics.DrawLine(curPen, x1, y1, x2, y2);
                                }
                            }
                        }
                    }

                    // The clamped value is stored, so the next segment starts where this one drew.
                    prevPoint.X = curPt.CurPoint.X;
                    prevPoint.Y = curY;
                    prevVirtual = curPt.VirtualPoint;
                }
            }
        }

        /// <summary>
        /// Clips a segment to bound along the position axis by linear interpolation and leaves the
        /// value axis unclipped. In vertical mode, (10,-20)–(30,20) with bound.Left 0 becomes
        /// (20,0)–(30,20). The points may be swapped so the first has the smaller position.
        /// </summary>
        private void GetImageInBounds(Interval bound, bool alignY, 
            ref int x1, ref int y1, ref int x2, ref int y2)
        {
            int curX, curY;

            if (alignY)
            {
                if (y1 == y2)
                {
                    return;
                }

                if (y1 > y2)
                {
                    RangedQuantData.Swap(ref x1, ref x2);
                    RangedQuantData.Swap(ref y1, ref y2);
                }

                if (y1 < bound.Left)
                {
                    curY = bound.Left;
                    curX = (int)(1f * (x2 - x1) / (y2 - y1) * (curY - y1)) + x1;

                    y1 = curY;
                    x1 = curX;
                }

                if (y2 > bound.Right)
                {
                    curY = bound.Right;
                    curX = (int)(1f * (x2 - x1) / (y2 - y1) * (curY - y1)) + x1;

                    y2 = curY;
                    x2 = curX;
                }
            }
            else
            {
                if (x1 == x2)
                {
                    return;
                }

                if (x1 > x2)
                {
                    RangedQuantData.Swap(ref x1, ref x2);
                    RangedQuantData.Swap(ref y1, ref y2);
                }

                if (x1 < bound.Left)
                {
                    curX = bound.Left;
                    curY = (int)(1f * (y2 - y1) / (x2 - x1) * (curX - x1)) + y1;

                    x1 = curX;
                    y1 = curY;
                }

                if (x2 > bound.Right)
                {
                    curX = bound.Right;
                    curY = (int)(1f * (y2 - y1) / (x2 - x1) * (curX - x1)) + y1;

                    x2 = curX;
                    y2 = curY;
                }
            }
        }

        /// <summary>
        /// Disposes the property-assigned brushes and pens as well as the heat brushes, skipping
        /// nulls.
        /// </summary>
        public void Dispose()
        {
            var allDisposable = new IDisposable[]
            {
                BrushPositive, BrushNegative,
                BrushPositiveConstruction, BrushNegativeConstruction,
                PenDefault, PenFaded, heatBrushes
            };

            foreach (var obj in allDisposable)
            {
                if (obj != null)
                {
                    obj.Dispose();
                }
            }
        }

        /// <summary>
        /// Truncates toward zero. Nucleotide 1999 with offset 1000 at 0.5 pixels per nucleotide
        /// gives 499.
        /// </summary>
        private static int NucsToScreen(int nuc, double localNucOffSet, double pixPerNuc)
        {
            return (int)((nuc - localNucOffSet) * pixPerNuc);
        }
    }
}
