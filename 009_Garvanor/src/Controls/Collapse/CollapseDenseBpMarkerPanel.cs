/*
 * Draws a dense base-pair marker track: markers longer than one base appear as bars, single-base
 * markers as pins, and rotated labels can appear beside them. HorizontalMarkerElementBuilder reads
 * marker tiles from the model's tile provider and turns each marker into a
 * HorizontalMarkerScreenElement that holds its bar rectangle and label rectangle. On each paint
 * the panel asks the builder to rebuild when zoomed in enough, then draws the elements or a
 * placeholder. When any tile becomes ready, the builder clears itself and invalidates the panel,
 * so the next paint rebuilds. Mouse events go through the builder, and its element-click event
 * opens the marker details form. The tallest label measured feeds into the panel height through
 * AdjustSize.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using Garvanor.Elements;
using Garvanor.Elements.Collapse;
using Garvanor.Elements.Tracks;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Tiles;
using Garvanor.Tracks;
using Garvanor.Tracks.Marker;

namespace Garvanor.Controls.Collapse
{
    [SupportedDisplayModes(DisplayMode.FLAT, DisplayMode.STACKED_CONDENSED, DisplayMode.STACKED)]
    [HasOverlay(true)]
    [TrackType(TrackType.DENSE_BP_MARKER_TRACK)]
    public class CollapseDenseBpMarkerPanel : CollapsePanel
    {
        #region Member Variables

        public override bool IsStrandAgnostic => true;
        /// <summary>
        /// A viewport on the model's tiles; after each render its NucRange is set to the builder's
        /// visible range, and the panel disposes it.
        /// </summary>
        readonly ITileViewPort tileViewPort;
        readonly HorizontalMarkerElementBuilder helper;
        /// <summary>
        /// Supplies the default fill brush, outline pen and highlight brush for bars.
        /// </summary>
        Garvanor.Elements.TrackRenderInfo trackRenderInfo;
        /// <summary>
        /// Alternate colours for markers listed in the model's DuplicateMarkerIds; they are applied
        /// only while Enabled is set.
        /// </summary>
        DuplicateMarkerColorAssets duplicateColorAssets;

        /// <summary>
        /// 0.002 pixels per nucleotide means 500 nucleotides per pixel; at that zoom or further
        /// out, no elements are built.
        /// </summary>
        private const double ELEMENTS_MIN_ZOOM_PIX_PER_NUC = 0.002;

        #endregion // Member variables

        #region Constructor
        public CollapseDenseBpMarkerPanel(DenseBpMarkerTrackModel model, CollapseContainerControl parentContainer)
            : base(model, parentContainer)
        {
            Name = model.Name;

            tileViewPort = model.TileProvider.CreateViewPort(null);
            trackRenderInfo = TrackLoadUtils.GetTrackRenderInfo(Model);
            // The highlight manager is resolved for this parent container, and drawing goes
            // through the container.
            helper = new HorizontalMarkerElementBuilder(this)
            {
                ItemHighlightManager = IoC.Hades.Get<IItemHighlightManager>(parentContainer),
                DrawingControl = parentContainer,
            };
            duplicateColorAssets = new DuplicateMarkerColorAssets();

            // The panel's mouse events are forwarded to the builder, which finds the element
            // involved and raises ElementClick for clicks.
            MouseOver += (s, e) => helper.MouseMove(e);
            MouseOut += (s, e) => helper.MouseOut();
            MouseClick += (s, e) => helper.MouseClick(e);
            helper.ElementClick += marker_MouseClick;

            model.UpdateNucRange(ParentContainer.SeqRange);
        }

        void marker_MouseClick(object sender, ElementEventArgs<MarkerScreenElement, LightMarkerIntervalModel> e)
        {
            IMapItem mapModel = ParentContainer.MapModel.MapItem;
            // Without a map item on the container, no details form is opened.
            if (mapModel == null)
                return;

            LightMarkerIntervalModel model = e.Element.Model;
            MarkerDetailsForm.ShowForm(new MarkerDetails
            {
                MarkerId = model.MarkerId,
                MappingId = model.MappingId,
                StartPos = model.Left,
                EndPos = model.Right,
                PrimaryName = model.Name,
                MapId = mapModel.MapId
            }, mapModel, MainForm.MapStage, ParentContainer);
        }
        #endregion // Constructor

        /// <summary>
        /// This field is static, so every panel of this type shares it; RenderContents resets it at
        /// the start of each paint.
        /// </summary>
        static Point lastRenderMarkerPinPos = Point.Empty;
        /// <summary>
        /// The last bar rectangle drawn in this pass, so a bar with identical bounds is not drawn
        /// twice in a row.
        /// </summary>
        Rectangle lastRenderRectangle = Rectangle.Empty;

        protected override void AdjustSize(ArrangeElementsResult result)
        {
            // For example, a 60-pixel label, the 10-pixel margin and a display height of 30 give
            // an ExpandedHeight of 100.
            ExpandedHeight = helper.MaxLabelHeight + 10 + result.DisplayHeight;
            // the original code did not appear to have this little bit, which seems to be needed to 
            //make sure the command buttons in the panel show up properly
            if (ParentContainer != null)
                ParentContainer.Rearrange();
        }

        public override void RenderContents(ColPanelPaintRequest e)
        {
            var graphics = e.Graphics;

            RenderName(graphics);

            var width = ParentContainer.Width - 44;
            var y = ScreenRect.Y;
            // The rebuild area starts at the negated horizontal scroll offset, uses the container
            // width less 44 pixels, and takes the panel's Y and height.
            var sr = new Rectangle(
                (int)-ParentContainer.ScrollOffsetX,
                y,
                width,
                ScreenRect.Height);
            // Both duplicate-skip markers are reset, so skipping only compares elements within one
            // paint pass.
            lastRenderRectangle = Rectangle.Empty;
            lastRenderMarkerPinPos = Point.Empty;

            if (CanRenderMarkerElements())
                using (graphics.TemporarilySwitchTo(SmoothingMode.AntiAlias))
                {
                    // When Rebuild reports failure, an 11-pixel placeholder strip is drawn across
                    // the width instead of the elements.
                    if (helper.Rebuild(e, sr, ParentContainer.Width))
                        RenderElements(graphics);
                    else
                        graphics.FillConstructionRectangle(new Rectangle(0, 0, ParentContainer.Width, 11));

                    // The viewport's range follows the builder's visible range whether or not the
                    // rebuild succeeded.
                    tileViewPort.NucRange = helper.VisibleNucRange;
                }
            else
                helper.Clear(true);

            // The zoom message is drawn after the elements, at any zoom level.
            DrawZoomMessage(graphics, ScreenRect);
        }

        private void RenderElements(Graphics g)
        {
            foreach(HorizontalMarkerScreenElement element in helper.GetElements())
            {
                bool isHighlighted = helper.IsHighlighted(element);
                Point pinPosition = element.PinPosition;

                Brush fillBrushOverride = null;
                Pen outlinePenOverride = null;
                Brush highlightBrushOverride = null;

                if (duplicateColorAssets.Enabled)
                {
                    // A null DuplicateMarkerIds compares as not true, so such markers keep the
                    // default colours.
                    if (Model.DuplicateMarkerIds?.Contains(element.Model.MarkerId) == true)
                    {
                        fillBrushOverride = duplicateColorAssets.FillerBrush;
                        outlinePenOverride = duplicateColorAssets.DarkPen;
                        highlightBrushOverride = duplicateColorAssets.Brush;
                    }
                }

                // When the marker is not a duplicate, both overrides are null and the label uses
                // its default line and brush.
                if (helper.LabelsVisible)
                    ColLabelElement.RenderLabel(g, pinPosition, element.LabelScreenRect,
                        element.Model.Name, isHighlighted,
                        ScreenRect: new Rectangle(0, 0, ParentContainer.Width, ParentContainer.Height),
                        customLinePen: outlinePenOverride,
                        customLabelBrush: outlinePenOverride?.Brush);

                var sr = element.ScreenRect.SafeRectH();
                // Markers longer than one base become bars; for example, two markers that map to
                // the same pixels at low zoom are drawn once.
                if (element.Model.Length > 1)
                {
                    if (!lastRenderRectangle.Equals(sr))
                    {
                        g.RenderMarkerBar(
                            new Rectangle(sr.Left, sr.Top + 1, sr.Width, sr.Height - 1),
                            fillBrushOverride ?? trackRenderInfo.FillBrush,
                            outlinePenOverride ?? trackRenderInfo.OutlinePen,
                            fillBrushOverride ?? trackRenderInfo.HighlightBrush,
                            isHighlighted,
                            false);
                        lastRenderRectangle = sr;
                    }
                }
                else if (!lastRenderMarkerPinPos.Equals(pinPosition) || isHighlighted)
                {
                    g.RenderMarkerPin(sr, pinPosition, isHighlighted, fillBrushOverride);
                    lastRenderMarkerPinPos = pinPosition;
                }
            }
        }

        private bool CanRenderMarkerElements()
        {
            // The comparison is strict, so exactly 0.002 pixels per nucleotide still counts as too
            // far out.
            return ParentContainer.PixPerNuc > ELEMENTS_MIN_ZOOM_PIX_PER_NUC;
        }

        private void DrawZoomMessage(Graphics g, Rectangle sr)
        {
            // An empty message draws nothing; otherwise the text sits one font height down, plus
            // 11 pixels when the builder is not zoomed out.
            string message = helper.GetZoomMessage();
            if (!string.IsNullOrEmpty(message))
                g.DrawString(
                    message,
                    Globals.FontLabel,
                    Globals.FADED_BRUSH,
                    2,
                    Globals.FontLabel.Height + (helper.ZoomedOut ? 0 : 11));
        }

        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
        {
            // The builder's balloon is used only when an element is under the mouse; otherwise the
            // base balloon is used.
            return GetElementUnderMouse() == null
                ? base.CreateBalloon(mouseLocation, balloon)
                : helper.CreateBalloon(mouseLocation, balloon);
        }

        protected override object GetElementUnderMouse()
        {
            // Returns null while helper is not yet assigned.
            return helper?.ElementUnderMouse;
        }

        public override void SequenceChangedHandler(object sender, EventArgs e)
        {
        }

        public override void SeqRangeChangedHandler(object sender, EventArgs e)
        {
            // This only requests the new range; tiles that arrive later raise AnyTileReady, which
            // makes the builder clear and repaint.
            Model.UpdateNucRange(ParentContainer.SeqRange);
        }

        public override void Dispose()
        {
            // Disposing the builder first removes its tile handler before the viewport and colour
            // assets are released.
            helper.Dispose();
            tileViewPort.Dispose();
            duplicateColorAssets.Dispose();
            base.Dispose();
        }
    }

    public class HorizontalMarkerScreenElement : MarkerScreenElement
    {
        public HorizontalMarkerScreenElement(LightMarkerIntervalModel model) : base(model)
        {
        }

        /// <summary>
        /// The label's X coordinate acts as its position; setting it moves the rectangle sideways
        /// and keeps Y and size, truncating the float, so 12.7 becomes 12.
        /// </summary>
        public override float LabelPosition
        {
            get { return LabelScreenRect.X; }
            set { LabelScreenRect = new Rectangle((int)value, LabelScreenRect.Y, LabelScreenRect.Width, LabelScreenRect.Height); }
        }

        /// <summary>
        /// The pin position is derived from ScreenRect each time it is read.
        /// </summary>
        public Point PinPosition => ColGenericElement.GetPinPosition(ScreenRect);
    }

    public class HorizontalMarkerElementBuilder : MarkerElementBuilder, IDisposable
    {
        readonly CollapseDenseBpMarkerPanel parentPanel;

        /// <summary>
        /// The height of every marker rectangle produced by ComputeScreenRect.
        /// </summary>
        public const int ELEMENT_HEIGHT = 11;
        /// <summary>
        /// Starts at 1 and only grows as labels are measured; AdjustSize adds it to the panel
        /// height.
        /// </summary>
        public int MaxLabelHeight { get; private set; } = 1;
        /// <summary>
        /// These static widths are shared by all builders, so measuring in any builder sets them
        /// for the others.
        /// </summary>
        static int _fontWidth;
        static int _halfFontWidth;

        public int FontWidth { get { return _fontWidth; } }

        public HorizontalMarkerElementBuilder(CollapseDenseBpMarkerPanel parentPanel)
            : base((DenseBpMarkerTrackModel)parentPanel.Model)
        {
            this.parentPanel = parentPanel;
            ((DenseBpMarkerTrackModel)parentPanel.Model).TileProvider.AnyTileReady += tileProvider_AnyTileReady;
            _fontWidth = TextRenderer.MeasureText("X", Globals.FontLabel).Height; // since the marker labels are rotated 90 degrees (horizontal markers)
            _halfFontWidth = _fontWidth / 2;
        }

        void tileProvider_AnyTileReady(object sender, TileReadyEventArgs e)
        {
            // Clearing makes the next Rebuild regenerate the elements from the tiles, and the
            // invalidate triggers that paint.
            Clear();
            parentPanel.Invalidate();
        }

        /// <summary>
        /// Creates an element model, and determines what to render (in the case of normal rendering,
        /// it will either be the screen rect, or the pin point and the label).
        /// </summary>
        /// <param name="g"></param>
        /// <param name="model">The element data model.</param>
        /// <returns>A model which determines what to render.</returns>
        protected override MarkerScreenElement CreateElement(Graphics g, LightMarkerIntervalModel model)
        {
            Rectangle elementScreenRect = ComputeScreenRect(model, IsInverted);

            // Label visibility is worked out again for every element created and needs a positive
            // ScreenSize.
            LabelsVisible = ScreenSize > 0 && CanShowLabels(ScreenSize);
            //calc the item label, and retrieve its screen rect, etc.
            Rectangle labelScreenRect = LabelsVisible ?
                ComputeLabelScreenRect(g, elementScreenRect, model) :
                Rectangle.Empty;

            return new HorizontalMarkerScreenElement(model)
            {
                ScreenRect = elementScreenRect,
                LabelScreenRect = labelScreenRect,
            };
        }

        protected override Garvanor.Elements.Tiles.TileRenderArgs GetTiles(PaintEventArgs e)
        {
            // Any paint request that is not a ColPanelPaintRequest yields no tile arguments.
            var data = e as ColPanelPaintRequest;
            if (data == null)
                return null;

            var args = new Garvanor.Elements.Tiles.TileRenderArgs();
            args.NucRange = new Interval(data.FirstVisibleNuc, data.LastVisibleNuc);
            // The flag starts true and drops to false as soon as any tile in range is not ready;
            // tiles that are not ready are left out of TilesInRange.
            args.AllTilesReady = true;

            var tiles = new System.Collections.Generic.List<Garvanor.Elements.Tiles.TileInfo>();
            foreach (Garvanor.Tiles.Marker.MarkerTrackTile t in TrackModel.TileProvider.GetTiles(args.NucRange))
            {
                // Each tile is locked while its readiness and range are read.
                lock (t.SyncRoot)
                {
                    if (!t.IsReady)
                    {
                        args.AllTilesReady = false;
                        continue;
                    }

                    // The tile's nucleotide bounds are converted to panel screen coordinates.
                    var uiRange = new Interval(parentPanel.FromModelToScreen(t.NucRange.Left), parentPanel.FromModelToScreen(t.NucRange.Right));
                    var tileInfo = new Garvanor.Elements.Tiles.TileInfo(t, uiRange, 0);

                    tiles.Add(tileInfo);
                }
            }
            args.TilesInRange = tiles;

            return args;
        }

        /// <summary>
        /// Calculate the element's screen rect.
        /// </summary>
        /// <param name="model">The element to calculate.</param>
        /// <param name="inverted"></param>
        /// <returns>The element's screen rect.</returns>
        protected override Rectangle ComputeScreenRect(LightMarkerIntervalModel model, bool inverted)
        {
            // Bars are at least 2 pixels wide and pins 6: a 100-base marker at 0.01 pixels per
            // nucleotide scales to 1 pixel and is widened to 2, while a single-base marker is
            // always 6 wide.
            int width = model.Length > 1 ? 2 : 6;
            return new Rectangle(
                parentPanel.FromModelToScreen(model.Left),
                0,
                (int)Math.Max(width, model.Length * parentPanel.ParentContainer.PixPerNuc),
                ELEMENT_HEIGHT);
        }

        /// <summary>
        /// Calculate Item's LabelRectangle (as stored in its ScreenRectangle struct)
        /// See also ComputeScreenRectangle
        /// </summary>
        /// <param name="g"></param>
        /// <param name="elementScreenRect"> the MarkerRectangle point</param>
        /// <param name="model"> the markerRange data model</param>
        /// <returns>ScreenRectangle.LabelRectangle</returns>
        protected override Rectangle ComputeLabelScreenRect(Graphics g, Rectangle elementScreenRect, LightMarkerIntervalModel model)
        {
            // If the static width was never measured, it is measured here before any label is
            // placed.
            if (_fontWidth < 1)
            {
                _fontWidth = TextRenderer.MeasureText("X", Globals.FontLabel).Height;
                _halfFontWidth = _fontWidth / 2;
            }

            // The label is centred on the pin: with a font width of 14 and the pin at X 100, it
            // starts at 93, at a fixed Y of 21, and its height is the measured text width.
            Point pinPosition = ColGenericElement.GetPinPosition(elementScreenRect);
            int h = TextRenderer.MeasureText(model.Name, Globals.FontLabel).Width;
            // The tallest label seen so far is kept for the panel's height.
            if (h > MaxLabelHeight)
                MaxLabelHeight = h;

            return new Rectangle(
                pinPosition.X - _halfFontWidth,
                21,
                _fontWidth,
                h);
        }

        protected override bool CanShowLabels(int screenSize)
        {
            // No labels are shown when the panel is collapsed or the font width is unknown.
            if (parentPanel.IsCollapsed || _fontWidth < 1)
                return false;

            // With a font width of 14 and a screen size of 700, labels show only while there are
            // fewer than 150 elements.
            return CountElements() * _fontWidth < screenSize * 3;
        }

        protected override void InvalidateParent(MarkerScreenElement element)
        {
            // A null element causes the whole panel to be invalidated.
            if (element == null)
            {
                parentPanel.Invalidate();
                return;
            }

            Rectangle r = element.ScreenRect;
            // When labels are shown, the repaint area covers both rectangles, widened by 5 pixels
            // on every side.
            if (LabelsVisible)
            {
                r = Rectangle.Union(r, element.LabelScreenRect);
                r.Inflate(5, 5);
            }
            parentPanel.Invalidate(r);
        }

        /// <summary>
        /// Removes the tile-ready handler so the tile provider stops calling into this builder.
        /// </summary>
        public void Dispose()
        {
            ((DenseBpMarkerTrackModel)parentPanel.Model).TileProvider.AnyTileReady -= tileProvider_AnyTileReady;
        }
    }
}
