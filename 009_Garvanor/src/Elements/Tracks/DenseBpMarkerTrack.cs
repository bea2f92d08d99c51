/*
 * Draws a dense marker track in two modes, chosen by zoom: individual marker bars with connector
 * lines and labels when zoomed in, or a prebuilt density bitmap when zoomed out. A vertical marker
 * element builder owns element layout, hit testing, highlighting, selection and balloons; the
 * mouse, click and selection overrides pass their work to it. A bitmap renderer produces the
 * zoomed-out image when the track joins a loaded plate or RefineHighRes runs. A tile viewport
 * follows the builder's visible nucleotide range while elements are shown; it is dropped when the
 * track is hidden or the plate closes, and recreated when the track is shown again. Markers listed
 * as duplicates in the model get separate colours when that option is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using NorveRel.CommonModels;
using NorveRel.Tracks;
using Qualara.Common;
using Qualara.GUI;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Controls;
using Garvanor.Controls.Collapse;
using Garvanor.Forms;
using Garvanor.Tiles;
using Garvanor.Tracks;
using Garvanor.Tracks.Marker;
using DisplayMode = NorveRel.CommonModels.DisplayMode;

namespace Garvanor.Elements.Tracks
{
    using Balloon = LandaNor.Balloon.Balloon;
    /// <summary>
    /// Heat map is the only supported display mode.
    /// </summary>
    [DefaultWidth(DEFAULT_TRACK_WIDTH)]
    [NorveRel.Tracks.TrackType(NorveRel.CommonModels.Maps.TrackType.DENSE_BP_MARKER_TRACK)]
    [SupportedDisplayModes(DisplayMode.HEAT_MAP)]
    public class DenseBpMarkerTrack : ScrollableTrack
    {
        public const int DEFAULT_TRACK_WIDTH = 100;
        /// <summary>
        /// X offset of the vertical axis line from the track's left edge; the bitmap starts one
        /// pixel to the right of it.
        /// </summary>
        internal const int AXIS_SHIFT = 2;
        private const int CONTENT_WIDTH = 150;
        private readonly MarkerElementBuilder helper;

        private const int BITMAP_WIDTH = 20;
        private const int BITMAP_HEIGHT = 1000;
        private const int BITMAP_HEIGHT_HIGH = 8000;

        /// <summary>
        /// Zoomed-out density image, 20 by 8000 pixels, built with the high-resolution histogram
        /// bin size.
        /// </summary>
        private readonly BitmapRenderer highResRenderer;

        private ITileViewPort tileViewPort;
        private ITrackFeature ElementUnderMouse { get; set; }

        public DenseBpMarkerTrack(RectangleF rect,
            [NotNull] DenseBpMarkerTrackModel model, [NotNull] MapModel mapModel)
            : base(rect)
        {
            // Mouse handlers are attached before the builder is created, which is why each of them
            // checks helper for null.
            helper = null;
            if (model.MapModel == null)
            {
                // A model without a map model takes the one passed in, which RefineHighRes needs.
                model.MapModel = mapModel;
            }

            Model = model;
            ContentWidth = CONTENT_WIDTH;
            MouseOvers += this_MouseOver;
            MouseLeaves += this_MouseOut;
            LeftClick += ThisLeftClick;
            TrackLoadUtils.ApplyTrackStyle(this);
            Name = model.Name;
            tileViewPort = model.TileProvider.CreateViewPort();
            helper = new VerticalMarkerElementBuilder(this);
            helper.ElementClick += this_markerElementClick;
            // Highlighting is shared through the highlight manager resolved from the container.
            helper.ItemHighlightManager = IoC.Hades.Get<IItemHighlightManager>();
            helper.ZoomedOut = true;
            highResRenderer = new BitmapRenderer(this, BITMAP_WIDTH, BITMAP_HEIGHT_HIGH, NorveRel.Plate.DenseBpMarkerTrackData.HISTOGRAM_BIN_SIZE_HIGH, true);
            duplicateColorAssets = new DuplicateMarkerColorAssets();
            SetLabelWidth();
        }

        #region Mouse-related methods

        public override void Dispose()
        {
            base.Dispose();
            duplicateColorAssets.Dispose();
        }

        private void this_MouseOver(object sender, MouseEventArgs e)
        {
            if (helper != null)
            {
                helper.MouseMove(e);
            }
        }


        private void this_MouseOut(object sender, System.EventArgs e)
        {
            if (helper != null)
            {
                helper.MouseOut();
            }
        }

        private void ThisLeftClick(object sender, MouseEventArgs e)
        {
            if (helper != null)
            {
                helper.MouseClick(e);
            }
        }

        private void this_markerElementClick(object sender, ElementEventArgs<MarkerScreenElement, LightMarkerIntervalModel> e)
        {
            // Details open only when the track is on a plate with a map item, whose map id goes
            // into the form with the marker's ids, position and name.
            Plate plate = Parent as Plate;
            if (plate == null)
            {
                return;
            }

            var mapItem = plate.MapItem;
            if (mapItem == null)
            {
                return;
            }

            var m = e.Element.Model;
            MarkerDetailsForm.ShowForm(new MarkerDetails
            {
                MarkerId = m.MarkerId,
                MappingId = m.MappingId,
                StartPos = m.Left,
                EndPos = m.Right,
                PrimaryName = m.Name,
                MapId = mapItem.MapId
            },
                mapItem, DrawingControl as MapStage, DrawingControl);
        }

        protected override object GetElementUnderMouse()
        {
            return helper?.ElementUnderMouse;
        }

        public override void CreateLowResElements()
        {
        }

        /// <summary>
        /// Builds the density bitmap only when the model has a map model, and reports whether it
        /// did.
        /// </summary>
        public override bool RefineHighRes(Plate parentPlate)
        {
            var model = Model as DenseBpMarkerTrackModel;
            if (model?.MapModel == null)
            {
                return false;
            }

            highResRenderer.Render();
            return true;
        }
        #endregion
        #region Draw methods

        /// <summary>
        /// Left screen edge of the track, recorded on every paint.
        /// </summary>
        internal int ElementOffsetX;
        protected override void RenderContents(PaintEventArgs args)
        {
            Rectangle _screenRect = ScreenRect;
            Rectangle _sr = _screenRect.SafeRectV();
            Rectangle _bitmapRect = new Rectangle(_sr.X + AXIS_SHIFT + 1, _sr.Y, BITMAP_WIDTH, _sr.Height);
            Graphics g = args.Graphics;

            // Fills the whole clip area, using white when no background brush is set.
            g.FillRectangle(BackBrush ?? Brushes.White, g.ClipBounds);
            g.DrawLine(Globals.AXIS_PEN, _sr.X + AXIS_SHIFT, _sr.Y, _sr.X + AXIS_SHIFT, _sr.Bottom);
            ElementOffsetX = _screenRect.X;

            // Falls back to a height of 2000 when the track is not on a control; it bounds the
            // zoom message's centre.
            int screenHeight = DrawingControl != null ? DrawingControl.Height: 2000;
            if (CanRenderMarkerElements())
            {
                if (!helper.Rebuild(args, _screenRect, screenHeight)) // Needed for proper Selected element rendering
                {
                    // A placeholder is drawn when the builder cannot rebuild, and the elements are
                    // still rendered afterwards.
                    g.FillConstructionRectangle(_bitmapRect);
                }

                // The tile viewport follows only the nucleotides the builder currently shows.
                tileViewPort.NucRange = helper.VisibleNucRange;
                RenderElements(g, _screenRect);
            }
            else
            {
                // Zoomed out, the builder's elements are cleared and only the density bitmap or
                // placeholder is drawn.
                helper.Clear(true);
                RenderLowResBitmap(g, _bitmapRect, _screenRect);
            }

            DrawZoomMessage(g, _sr, screenHeight);
            RenderLabel(g, BackgroundColor);
        }

        private void DrawZoomMessage(Graphics g, Rectangle ssr, int screenHeight)
        {
            string middleMessage = helper.GetZoomMessage();
            if (!string.IsNullOrEmpty(middleMessage))
            {
                // Centred between the visible top and bottom of the track; with Top -200, Bottom
                // 3000 and a 1000-pixel screen, the centre is 500.
                g.DrawVerticalStringCentered(middleMessage,
                    Globals.FontLabel, Globals.FADED_BRUSH,
                    ssr.X + BITMAP_WIDTH + AXIS_SHIFT, (Math.Max(0, ssr.Top) + Math.Min(screenHeight, ssr.Bottom)) / 2);
            }
        }

        private void RenderLowResBitmap(Graphics gr, Rectangle _constructionRect, Rectangle sr)
        {
            Bitmap lowResBmp = highResRenderer.Bitmap;
            if (lowResBmp != null)
            {
                // The bitmap is stretched over the full track height.
                gr.DrawImage(lowResBmp,
                    new Rectangle(sr.X + AXIS_SHIFT + 1, sr.Y, BITMAP_WIDTH, sr.Height));
                return;
            }

            {
                gr.FillConstructionRectangle(_constructionRect);
            }
        }

        private readonly DuplicateMarkerColorAssets duplicateColorAssets;

        private void RenderElements(Graphics gr, Rectangle sr)
        {
            bool labelsVisible = helper.LabelsVisible;
            foreach (var element in helper.GetElements())
            {
                Rectangle e = element.ScreenRect.SafeRectV();
                Rectangle l = element.LabelScreenRect;
                bool isHighlighted = helper.IsHighlighted(element);
                bool isSelected = helper.IsSelected(element);
                Brush fillBrush = null;
                Pen bumperPen = null;
                Brush labelBrush = null;
                // Duplicate colours apply only when enabled and the marker id is in the model's
                // duplicate set; a null set counts as no match.
                if (duplicateColorAssets.Enabled)
                {
                    if (Model.DuplicateMarkerIds?.Contains(element.Model.MarkerId) == true)
                    {
                        fillBrush = duplicateColorAssets.FillerBrush;
                        bumperPen = duplicateColorAssets.DarkPen;
                        labelBrush = duplicateColorAssets.Brush;
                    }

                }

                GuiGraphicsExtensions.RenderMarkerBar(gr, e, fillBrush ?? this.BrushElementFill, bumperPen ?? this.PenElementEdge, fillBrush ?? this.HighlightBrush,
                    isHighlighted, isSelected);

                // Bars 1 pixel high or less get a horizontal line so they stay visible.
                if (e.Height <= 1)
                {
                    gr.DrawLine(bumperPen ?? PenElementEdge, e.X, e.Y, e.Right, e.Y);
                }

                // Labels are drawn only when their top is within 7 pixels above the track top and
                // above its bottom; a connector runs from the bar's right middle to the label's
                // mid-height.
                if (labelsVisible && l.Y >= sr.Top - 7 && l.Y < sr.Bottom)
                {
                    gr.DrawLine(bumperPen ?? (isHighlighted ? Globals.MARKER_LINE_PEN_HIGHLIGHTED : isSelected ? Globals.MARKER_LINE_PEN_SELECTED : Globals.MARKER_LINE_PEN), e.Right, (e.Top + e.Bottom) / 2, l.X,
                        (int)(l.Y + LabelElement.FontHeight / 2 + 1));
                    Brush lb = labelBrush ?? (isHighlighted ? Globals.LABEL_BRUSH_HIGHLIGHTED : Globals.LABEL_BRUSH);
                    // Highlight wins over selection: a highlighted label gets only an outline, and
                    // a selected one gets a filled background and outline.
                    if (isHighlighted | isSelected)
                    {
                        Rectangle labelRect = new Rectangle(l.X, l.Y, l.Width + 4, l.Height);
                        if (isHighlighted)
                        {
                            gr.DrawRectangle(bumperPen ?? Globals.LABEL_PEN_HIGHLIGHTED, labelRect);
                        }
                        else
                        {
                            gr.FillRectangle(Globals.LABEL_BRUSH_SELECTED_BG, labelRect);
                            gr.DrawRectangle(Globals.MARKER_LINE_PEN_SELECTED, labelRect);
                        }
                        
                    }
                    gr.DrawString(element.Model.Name, Globals.FontLabel, lb, l.X + 1, l.Y);
                }
            }
        }

        bool CanRenderMarkerElements()
        {
            // Elements are drawn once the combined vertical scale reaches 1500; below that the
            // density bitmap is used.
            return ParentScaleY*ScaleY >= 1500;
        }

        protected override void InvertElements()
        {
            // Both the bitmap and the builder's elements are flipped so the two modes stay
            // consistent.
            highResRenderer.Invert();
            helper?.InvertElements();
        }

        #endregion
        #region Parent methods

        public override void AfterAddedToPlate(Plate parent)
        {
            base.AfterAddedToPlate(parent);
            if (helper != null)
            {
                // The builder gets the track's control once the track is on a plate.
                helper.DrawingControl = DrawingControl;
            }

            // A model that is already loaded gets its elements and bitmap built straight away.
            if (Model != null && Model.IsLoaded)
            {
                CreateLowResElements();
                RefineHighRes(parent);
            }
        }

        protected internal override void AfterPlateClosed(Plate parentPlate)
        {
            highResRenderer.Dispose();
            tileViewPort?.Dispose();
            tileViewPort = null;
        }

        public override bool IsVisible
        {
            get { return base.IsVisible; }
            set
            {
                base.IsVisible = value;
                // Hiding releases the tile viewport; showing the track creates a new one if none
                // exists.
                if (!value)
                {
                    tileViewPort?.Dispose();
                    tileViewPort = null;
                }
                else if (tileViewPort == null && Model is DenseBpMarkerTrackModel trackModel)
                {
                    tileViewPort = trackModel.TileProvider.CreateViewPort();
                }
            }
        }
        #endregion

        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
        {
            if (helper == null)
            {
                return base.CreateBalloon(mouseLocation, balloon);

            }

            return helper.CreateBalloon(mouseLocation, balloon);
        }

        protected override IList GetSelectableItems(IEnumerable<NorveRel.Highlight.IItemHighlight> itemsToHighlight)
        {
            return helper.SelectItems(itemsToHighlight);
        }

        protected override IntervalD BuildSelectedZoomRegion(IEnumerable newlySelectedItems)
        {
            return helper.BuildSelectedZoomRegion(newlySelectedItems);
        }

        public override void ClearSelectedItems()
        {
            helper.SelectedItems = null;
        }

        public override void RenderSelectedRegions(PlatePaintRequest e)
        {
            // Only marker items with a valid location produce selection intervals.
            GuiUtils.RenderPlateSelectionIntervals(e, Globals.MARKER_SELECTION_BRUSH, this, SelectedItems.OfType<NorveRel.Highlight.MarkerInfo>().Where(mi =>
                        mi.Location != null && mi.Location.IsValid)
                    .Select(mi => new GuiUtils.IntervalInfo(mi.Location))
                );
        }

    } // end class DenseBpMarkerTrack
}
