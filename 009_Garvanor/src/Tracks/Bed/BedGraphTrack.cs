/*
 * Draws a vertical quantitative track and keeps its repaints narrow. The constructor connects
 * display-mode changes, settings changes, tile batch readiness and mouse movement to targeted
 * invalidations. RenderContents places the axis and the drawing half-width from the inner
 * rectangle and the side that holds data. It sets the tile viewport range, then passes a
 * MapRenderInfo to the helper, which draws. RenderOverBoundaries asks the helper for the values
 * under the cursor to draw the selection triangles and to refresh the balloon values that
 * CreateBalloon set up. Mouse handlers, painting and CreateBalloon share cursorLocation,
 * mousedOver, pixPerNuc and balloonValues, and Dispose removes every subscription before disposing
 * the viewport.
 */
using LandaNor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.QuantModels;
using NorveRel.Tracks;
using TorleNex.Menu;
using LandaNor.Balloon;
using JetBrains.Annotations;
using Garvanor.Controls;
using Garvanor.Controls.Collapse;
using Garvanor.Elements;
using Garvanor.Elements.Tracks;
using Garvanor.Properties;
using Garvanor.Tiles;
using Garvanor.Tiles.Bed;

namespace Garvanor.Tracks.Bed
{
    /// <summary>
    /// Sets the default width and the display modes offered for this track; the context menu built
    /// in GetMenuItems adds its own bedGraph display-mode dropdown.
    /// </summary>
    [DefaultWidth(DEFAULT_TRACK_WIDTH)]
    [SupportedDisplayModes(DisplayMode.DEFAULT,
        DisplayMode.BARS, DisplayMode.XY)]
    [TrackType(TrackType.Unknown)]
    [UsedImplicitly]
    public class BedGraphTrack : ResizableTrack
    {
        public const int DEFAULT_TRACK_WIDTH = 27;
        public const int SELECTION_TRIANGLE_SIZE = 4;

        /// <summary>
        /// Fraction of the inner width given to the one populated side. With a width of 100 and
        /// only positive data, the axis sits at Left + 10 and the half-width is 88 before the label
        /// width is taken off.
        /// </summary>
        public const double WIDTH_ONE_SIDE_DATA_MODE = 0.9;

        private readonly BedGraphTrackModel bedGraphTrackModel;

        private readonly BedGraphTileProvider tileProvider;
        private readonly ITileViewPort tileViewPort;

        /// <summary>
        /// Recomputed on every RenderContents call. CreateBalloon reuses the last value, so it
        /// stays zero until the first loaded paint.
        /// </summary>
        private double pixPerNuc;

        /// <summary>
        /// Written by the MouseOvers handler and read by the band, selection, triangle and balloon
        /// code; it keeps its last value after the mouse leaves.
        /// </summary>
        private Point cursorLocation;
        private bool mousedOver;

        /// <summary>
        /// This is static, so all bedGraph tracks share it, and each new track overwrites it from
        /// the application settings.
        /// </summary>
        public static bool DynamicallyScaleBedGraphValues { get; set; }

        private readonly BedGraphTrackHelper helper;

        /// <summary>
        /// Invalidation region of next drawing (or empty if not mousing over the track.)
        /// </summary>
        private Rectangle dirtyMouseRectangle;

        /// <summary>
        /// Invalidation region of previous drawing (or empty if no longer mousing over the track.)
        /// </summary>
        private Rectangle lastDirtyMouseRect;

        /// <summary>
        /// Half the height of the horizontal band repainted around the cursor: 14 rows above, 14
        /// below and the cursor row, 29 rows in all.
        /// </summary>
        private const int DEFAULT_DIRTY_RECT_MARGIN = 14;

        /// <summary>
        /// Created by CreateBalloon and handed to the balloon dto. RenderOverBoundaries then
        /// rewrites its Min and Max in place on each paint, and sets them to NaN once the mouse has
        /// left.
        /// </summary>
        private QuantRectangle balloonValues;

        public BedGraphTrack([NotNull] RectangleF rectInParent, [NotNull] BedGraphTrackModel trackModel)
            : base(rectInParent)
        {
            // The check runs before any member of the model is read, so a null model fails here
            // and not partway through wiring.
            if (trackModel == null) throw new ArgumentNullException("trackModel");

            dirtyMouseRectangle = Rectangle.Empty;
            lastDirtyMouseRect = Rectangle.Empty;

            Model = trackModel;
            Model.DisplayModeChanged += model_DisplayModeChanged;

            bedGraphTrackModel = trackModel;
            tileProvider = trackModel.TileProvider;
            // Painting sets the viewport's NucRange, and tileProvider_AnyBatchReady reads it to
            // decide whether a finished batch is visible.
            tileViewPort = tileProvider.CreateViewPort();

            Name = trackModel.Name;

            helper = new BedGraphTrackHelper(bedGraphTrackModel);
            // This and the settings subscription are the two handlers that would keep the track
            // alive, so Dispose removes both.
            tileProvider.AnyBatchReady += tileProvider_AnyBatchReady;

            TrackLoadUtils.ApplyTrackStyle(this);
            Settings.Default.PropertyChanged += SettingsPropertyChanged;

            // Each move stores the cursor, builds the new band and invalidates the union of the
            // old and new bands, so stale triangles are erased as fresh ones are drawn.
            MouseOvers += delegate(object s, MouseEventArgs e)
            {
                cursorLocation = e.Location;
                mousedOver = true;
                UpdateDirtyMouseRectangle();
                InvalidateMouseRectangle();
            };

            // The band is not rebuilt here. After the last move dirtyMouseRectangle is empty and
            // lastDirtyMouseRect holds the old band, so only that band is repainted and then
            // cleared.
            MouseLeaves += delegate(object s, EventArgs e)
            {
                mousedOver = false;
                MainForm.SetStatusText(null);
                InvalidateMouseRectangle();
            };

            DynamicallyScaleBedGraphValues = Settings.Default.DynamicallyScaleBedGraphValues;

            SetLabelWidth();
        }

        private void model_DisplayModeChanged(object sender, EventArgs e)
        {
            HandleDisplayModeChanged();
        }

        /// <summary>
        /// Repaints the old band, the new band or their union, then moves the new band into
        /// lastDirtyMouseRect. When both are empty, or nothing hosts the track, it does nothing.
        /// </summary>
        private void InvalidateMouseRectangle()
        {
            if (DrawingControl == null)
            {
                return;
            }

            if (lastDirtyMouseRect.IsEmpty && dirtyMouseRectangle.IsEmpty)
            {
                return;
            }

            Rectangle invalidationRegion;
            if (lastDirtyMouseRect.IsEmpty)
            {
                invalidationRegion = dirtyMouseRectangle;
            }
            else if (dirtyMouseRectangle.IsEmpty)
            {
                invalidationRegion = lastDirtyMouseRect;
            }
            else
            {
                invalidationRegion = Rectangle.Union(lastDirtyMouseRect, dirtyMouseRectangle);
            }

            DrawingControl.Invalidate(invalidationRegion);
            // Shifting the bands here is what lets the next call erase what this call caused to be
            // drawn.
            lastDirtyMouseRect = dirtyMouseRectangle;
            dirtyMouseRectangle = Rectangle.Empty;
        }

        /// <summary>
        /// Builds the band around the cursor. With an inner rectangle at Left 100, Width 20 and the
        /// cursor at Y 50, it yields (95, 36, 30, 29). That reaches 5 pixels past each side, one
        /// more than SELECTION_TRIANGLE_SIZE.
        /// </summary>
        private void UpdateDirtyMouseRectangle()
        {
            // Falls back to the whole screen rectangle when the inner rectangle has no area.
            var screenRect = InnerRect;
            if (screenRect.IsEmpty)
                screenRect = ScreenRect;

            var width = screenRect.Width + 8 + 2;
            var left = screenRect.Left - 4 - 1;

            dirtyMouseRectangle = new Rectangle(left, cursorLocation.Y - DEFAULT_DIRTY_RECT_MARGIN,
                width,
                DEFAULT_DIRTY_RECT_MARGIN * 2 + 1);
        }

        /// <summary>
        /// Repaints only the rows of a finished batch that overlaps the viewport range. A null
        /// range, set when the track is hidden or zoomed far out, suppresses this. If e.Start maps
        /// to 200 and e.End to 240, top is 199 and height is 44.
        /// </summary>
        public void tileProvider_AnyBatchReady(object sender, BatchReadyEventArgs e)
        {
            if (tileViewPort.NucRange != null
                && e.Start <= tileViewPort.NucRange.End
                && e.End >= tileViewPort.NucRange.Start)
            {
                var scr = ScreenRect;
                var top = (int)FromModelToScreenY(e.Start) - 1;
                var height = (int)FromModelToScreenY(e.End) - top + 3;
                DrawingControl.Invalidate(new Rectangle(scr.X, top, scr.Width, height));
            }
        }

        /// <summary>
        /// Reacts only to changes of the QuantTrackStyle setting and ignores all others.
        /// </summary>
        private void SettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Equals(e.PropertyName, "QuantTrackStyle"))
            {
                return;
            }

            HandleDisplayModeChanged();
        }

        private void HandleDisplayModeChanged()
        {
            Invalidate();
        }

        public override void CreateLowResElements()
        {
        }

        /// <summary>
        /// Left empty; inversion reaches the drawing through the IsInverted flag in MapRenderInfo.
        /// </summary>
        protected override void InvertElements()
        {
        }

        protected override void RenderContents(PaintEventArgs args)
        {
            var g = args.Graphics;
            // Brushes are built lazily from the model style on the first paint.
            if (helper.PositiveBrush == null)
            {
                helper.CreateBrushes(bedGraphTrackModel.Style);
            }

            var scr = ScreenRect;
            var clipRectangle = GraphicsExtension.SafeRectV(scr);
            var visibleNucRange = TrackLoadUtils.GetVisibleNucRange(this, tileProvider.TileSize);

            using (g.TemporarilySwitchTo(SmoothingMode.HighSpeed))
            {
                // While the model is loading, the track shows a construction fill and its label
                // and leaves the viewport range untouched.
                if (!bedGraphTrackModel.IsLoaded)
                {
                    g.FillConstructionRectangle(clipRectangle);
                    RenderLabel(g);
                    return;
                }

                var clippedModelNucRange = GetClippedModelNucRange(g);
                // Both sides hold data by default, so the axis sits at the centre. With Left 0 and
                // Right 100, mid is 50 and halfWidth is 48.
                int mid = (InnerRect.Left + InnerRect.Right) / 2;

                int halfWidth = InnerRect.Right - mid - 2;
                var width = InnerRect.Right - InnerRect.Left;
                if (bedGraphTrackModel.DataSidePresent
                    == BedGraphTrackDataSidePresent.POSITIVE_SIDE_DATA_PRESENT)
                {
                    mid = InnerRect.Left + (int)(width * (1 - WIDTH_ONE_SIDE_DATA_MODE));
                    halfWidth = (int)(width * WIDTH_ONE_SIDE_DATA_MODE) - 2;
                }
                else if (bedGraphTrackModel.DataSidePresent
                         == BedGraphTrackDataSidePresent.NEGATIVE_SIDE_DATA_PRESENT)
                {
                    // For negative-only data the axis moves right. With width 100, mid becomes
                    // Left + 90 and halfWidth becomes 88.
                    mid = InnerRect.Left + (int)(width * WIDTH_ONE_SIDE_DATA_MODE);
                    halfWidth = (int)(width * WIDTH_ONE_SIDE_DATA_MODE) - 2;
                }

                // The label takes space on the left, so the axis moves right by LabelWidth and the
                // half-width shrinks by the same amount.
                mid += LabelWidth;
                halfWidth -= LabelWidth;

                // Draws the axis as a one-pixel black line over the full clip height.
                g.FillRectangle(Brushes.Black, new Rectangle(mid, clipRectangle.Y, 1, clipRectangle.Height));

                // A 1000-pixel track over coordinates 1..100000 gives 0.01 pixels per nucleotide.
                pixPerNuc = scr.Height / (Model.MapModel.MaxCoord - Model.MapModel.MinCoord + 1d);

                helper.ResetSelectionRectangle(mid);

                // 1 / pixPerNuc is nucleotides per pixel. At 100 pixels for 1,000,000 nucleotides
                // that is 10000, so the range is cleared, which also stops batch-ready repaints.
                if (1 / pixPerNuc < 8000d)
                {
                    tileViewPort.NucRange = visibleNucRange;
                }
                else
                {
                    tileViewPort.NucRange = null;
                }

                var nucOffset = CalculateBaseOffSet(g.ClipBounds);

                // Rows where the paint clip and the track overlap; the helper draws only within
                // them.
                var renderRange =
                    new Interval(
                        Math.Max((int)g.ClipBounds.Top, scr.Top), Math.Min((int)g.ClipBounds.Bottom, scr.Bottom));

                // The cursor row as a degenerate interval in screen pixels, passed as the
                // selection.
                var clipRangeInModel = new Interval(cursorLocation.Y, cursorLocation.Y);

                // High quality is dropped while the stage animates.
                var renderMapInfo = new MapRenderInfo
                {
                    PixPerNuc = pixPerNuc,
                    NucRange = clippedModelNucRange,
                    VisibleNucRange = TrackLoadUtils.GetVisibleNucRange(this, 0),
                    ClipRegion = renderRange,
                    BaseOffset = nucOffset,
                    Selection = clipRangeInModel,
                    DrawWidth = halfWidth,
                    Mid = mid,
                    MapMinCoord = (int)bedGraphTrackModel.MapModel.MinCoord,
                    ChromosomeScale = bedGraphTrackModel.ChromosomeScale,
                    IsVertical = true,
                    IsInverted = IsInverted,
                    IsDrawingInHighQuality = !StageControl.InAnimation,
                    DynamicallyScale = DynamicallyScaleBedGraphValues
                };

                helper.RenderMap(g, renderMapInfo);
            }

            RenderLabel(g);
        }

        protected override void RenderOverBoundaries(PaintEventArgs args)
        {
            using (args.Graphics.TemporarilySwitchTo(SmoothingMode.HighSpeed))
            {
                // Off the track there is no selection, so the shared balloon values are reset to
                // NaN and no triangles are drawn.
                if (mousedOver == false)
                {
                    if (balloonValues != null)
                    {
                        balloonValues.MaxValue = double.NaN;
                        balloonValues.MinValue = double.NaN;
                    }

                    return;
                }

                // These values come from the helper's last map render.
                var values = helper.GetValuesUnderMouse();
                if (balloonValues != null)
                {
                    balloonValues.MaxValue = values.MaxValue;
                    balloonValues.MinValue = values.MinValue;
                }

                if (!values.IsEmpty)
                {
                    DrawSelection(args.Graphics, values);
                }
            }
        }

        /// <summary>
        /// Converts 5.5 pixels on either side of the cursor into a nucleotide range, stores the
        /// values under the mouse for later paints, and lets the model build or reuse the balloon.
        /// </summary>
        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
        {
            balloonValues = helper.GetValuesUnderMouse();

            const double NUCS_RANGE_SINGLE_PIXEL = 5.5;

            var curNucs = new Interval(
                (int)FromScreenToModelY(cursorLocation.Y - NUCS_RANGE_SINGLE_PIXEL),
                (int)FromScreenToModelY(cursorLocation.Y + NUCS_RANGE_SINGLE_PIXEL));

            // The range is re-centred on Right to span one below it to one above it.
            if (curNucs.Length < 3)
            {
                // make the nucsRange size at least 3 to not lead to bugs where values are not displayed when
                // selecting a very small portion of the bedGraph track with a size of zero.
                int middle = curNucs.Right;
                curNucs.Start = middle - 1;
                curNucs.End = middle + 1;
            }

            var dto = new QuantitativeBalloonDto
            {
                Title = Name,
                Values = balloonValues,
                MessageBrush = helper.PositiveBrush,
                AltMessageBrush = helper.NegativeBrush,
                IsInverted = IsInverted,
                NucRange = curNucs,
                PixPerNuc = pixPerNuc,
                IsVertical = true,
                DrawingControl = DrawingControl,
                StatusControl = DrawingControl as MapStage
            };

            return bedGraphTrackModel.CreateBalloon(mouseLocation, dto, balloon);
        }

        private void DrawSelection(Graphics gr, QuantRectangle values)
        {
            // MinValue holds the magnitude of the negative values (NaN when there are none), so the
            // negative triangle is shown when it is set.
            if (values.MinValue >= 0)
            {
                gr.FillTriangle(helper.NegativeBrush,
                    new Point(InnerRect.Left, cursorLocation.Y),
                    SELECTION_TRIANGLE_SIZE, DockStyle.Right);
            }

            // The positive triangle sits on the right edge. A NaN value fails both comparisons, so
            // no triangle is drawn for a side without data.
            if (values.MaxValue >= 0)
            {
                gr.FillTriangle(helper.PositiveBrush,
                    new Point(InnerRect.Right, cursorLocation.Y),
                    SELECTION_TRIANGLE_SIZE, DockStyle.Left);
            }
        }

        /// <summary>
        /// Returns the model coordinate at the first drawn pixel. Non-inverted tracks derive it
        /// from the parent offset and ignore the clip. Inverted tracks count back from MaxCoord
        /// using the lower edge of the clip.
        /// </summary>
        private double CalculateBaseOffSet(RectangleF clipRectangle)
        {
            var screenRect = ScreenRect;

            if (IsInverted)
            {
                // distance in pixels from the end of the map.
                var dy1 = Math.Min(clipRectangle.Bottom, screenRect.Bottom) - parentOffset.Y;

                // distance in pixels from the beginning of the element.
                var dy2 = dy1 / (double)(ScaleY * ParentScaleY);

                // offset in nucs counted back from the end of the map.
                // divide by logicalScaleY to get real scale.
                return Model.MapModel.MaxCoord - (dy2 - RectInParent.Y) / logicalScaleY;
            }
            else
            {
                // Converts the parent's pixel offset into logical units using both this track's
                // scale and its parent's scale.
                var dy1 = -parentOffset.Y / (double)(ScaleY * ParentScaleY);

                // distance in nucs from the beginning of the element.
                var dy2 = (dy1 - RectInParent.Y) / logicalScaleY;

                // the real offset in nucs calculating the real scale.
                // divide by logicalScaleY to get real scale.
                return Model.MapModel.MinCoord + dy2;
            }
        }

        /// <summary>
        /// Returns the base items, plus the bedGraph display-mode dropdown when the parent is a
        /// Plate with a context menu; base null becomes an empty list.
        /// </summary>
        public override IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint)
        {
            var items = base.GetMenuItems(mouseScreenPoint).CastList<ICrsMenuItem>() ??
                        new List<ICrsMenuItem>();
            var plate = Parent as Plate;

            if (plate != null && plate.CrsContextMenu != null)
            {
                items.AddRange(plate.CrsContextMenu.CreateDisplayModeDropdownMenu(
                    Model, DisplayModeUtils.BEDGRAPH_DISPLAY_MODES));
            }

            return items;
        }

        public override void Dispose()
        {
            Settings.Default.PropertyChanged -= SettingsPropertyChanged;
            if (Model != null)
            {
                Model.DisplayModeChanged -= model_DisplayModeChanged;
            }

            tileProvider.AnyBatchReady -= tileProvider_AnyBatchReady;
            // The middle-resolution cache is saved while the model and track are still intact,
            // before base disposal.
            bedGraphTrackModel.MiddleResProvider.SaveDataToCache();

            base.Dispose();

            // The viewport is disposed last.
            tileViewPort.Dispose();
        }

        public override bool IsVisible
        {
            get => base.IsVisible;
            set
            {
                base.IsVisible = value;

                // Hiding the track clears its viewport range; the next paint sets it again.
                if (!value)
                {
                    tileViewPort.NucRange = null;
                }
            }
        }
    }
}
