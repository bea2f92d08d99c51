/*
 * Draws a magnified bedgraph preview for a balloon. It shows a square plot of the current
 * nucleotide range with a gray selection band and a dashed midline, plus a text banner with the
 * maximum and minimum values. Tile data comes from the track model's tile provider; when a batch
 * finishes loading, the part of the plot it overlaps is invalidated on the drawing control so that
 * it repaints. NucRange should be set before Render, GetMeasurements sizes the banner, and Dispose
 * unhooks the provider event and frees the viewport. With the ShowQuantitativePreview setting off,
 * only DefaultValues are drawn as text and no plot is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using LandaNor.Balloon.RenderableItem;
using Qualara.Common;
using Qualara.GUI;
using Garvanor.Tiles;
using Garvanor.Tiles.Bed;
using Garvanor.Tracks.Bed;
using System.Windows.Forms;

namespace Garvanor.Elements.Balloon.RenderableItem {
    class BedGraphRenderableItem : IRenderable, IDisposable
    {
        /// <summary>
        /// Used in the scaling PixPerNuc * WIDTH / ZOOM_MAGNIFICATION; for example, PixPerNuc 0.5
        /// gives 0.5 * 121 / 11 = 5.5.
        /// </summary>
        public const double ZOOM_MAGNIFICATION = 11;
        public static readonly Font DEFAULT_TEXT_FONT = Globals.FixedFontLabel;

        public const int TEXT_HEIGHT = 20;
        /// <summary>
        /// 120 + 20 + 1 = 141 pixels tall.
        /// </summary>
        public const int HEIGHT = 120+ TEXT_HEIGHT + 1;
        public const int WIDTH = 121;

        /// <summary>
        /// A pixel band from 55 to 65, filled light gray behind the plot and passed to the renderer
        /// as its selection.
        /// </summary>
        static readonly Interval SELECTION = new Interval(56-1, 66-1);
        static readonly Interval CLIP_REGION = new Interval(0, WIDTH-1);
        static readonly Pen DASHED_BLACK_PEN = new Pen(Brushes.Black, 1) { DashPattern = new float[] { 5, 3 } };

        /// <summary>
        /// The width the balloon currently gives the item. The plot is centered in it with offset
        /// (width - WIDTH) / 2, so a width of 161 gives 20.
        /// </summary>
        int width = WIDTH;

        private readonly BedGraphTileProvider tileProvider;
        private readonly ITileViewPort tileViewPort;
        private readonly BedGraphTrackHelper helper;

        /// <summary>
        /// Only X and Y are updated from the cursor; they are the origin used when invalidating
        /// loaded areas.
        /// </summary>
        Rectangle dirtyValueRect = new Rectangle(0, 0, WIDTH, 151);
        private Size size = new Size(WIDTH, HEIGHT);
        public readonly object SyncRoot = new object();
        public readonly BedGraphTrackModel BedGraphTrackModel;

        const int DRAW_WIDTH = 60;
        /// <summary>
        /// Midline coordinate 61, where the dashed line is drawn and passed on as the plot's
        /// middle.
        /// </summary>
        const int MID = DRAW_WIDTH + 1;
        const int PERP_COORD = 1;

        public bool IsVertical { get; set; }
        public bool IsInverted { get; set; }

        // length of image pixel in bpairs at current dpi
        public double PixPerNuc { get; set; }

        public double ScrollOffSetNucs { get; set; }

        public Controls.IHasStatusText StatusControl { get; set; }

        Point cursorLocation;
        public Point CursorLocation {
            get { return cursorLocation; }
            set {
                // Moves the invalidation origin past the text bands: a cursor at (100, 50) gives
                // (120, 90).
                dirtyValueRect.X = value.X + TEXT_HEIGHT;
                dirtyValueRect.Y = value.Y + TEXT_HEIGHT + TEXT_HEIGHT;
                cursorLocation = value;
            }
        }

        public BedGraphRenderableItem(BedGraphTrackModel model) {
            BedGraphTrackModel = model;

            // Subscribes to batch loads. Dispose must be called to unsubscribe, or the provider
            // keeps a reference to this item.
            tileProvider = BedGraphTrackModel.TileProvider;
            helper = new BedGraphTrackHelper(model);
            tileViewPort = tileProvider.CreateViewPort();
            tileProvider.AnyBatchReady += tileProvider_AnyBatchReady;
        }

        // similiar to Wig, for BedGraph the nucRange in tileViewPort is set separately
        // to allow drawing in full res, before it's been loaded
        private Interval nextNucRange;
        public Interval NucRange {
            // Returns a clone, so callers cannot change the stored range.
            get { return (Interval)nextNucRange.Clone(); }
            set {
                lock (SyncRoot) {
                    nextNucRange = value;
                    // The viewport follows the range only while the preview setting is on.
                    if (Garvanor.Properties.Settings.Default.ShowQuantitativePreview) {
                        tileViewPort.NucRange = nextNucRange;
                    }
                }
            }
        }

        public override bool Equals(object other) {
            var otherRenderableItem = other as BedGraphRenderableItem;
            if (otherRenderableItem == null) { return false; }

            return Equals(otherRenderableItem);
        }

        public bool Equals(IRenderable other) {
            var otherRenderableItem = other as BedGraphRenderableItem;
            if (otherRenderableItem == null) { return false; }
            return Equals(otherRenderableItem);
        }

        /// <summary>
        /// Instances compare equal when they draw the same bedgraph track model, so at most one per
        /// track can sit in an equality-based collection.
        /// </summary>
        public bool Equals(BedGraphRenderableItem other) {
            return other != null && ReferenceEquals(BedGraphTrackModel, other.BedGraphTrackModel);
        }

        /// <summary>
        /// Uses the model's hash, so equal items, which share one model, hash alike.
        /// </summary>
        public override int GetHashCode() {
            return BedGraphTrackModel != null ? BedGraphTrackModel.GetHashCode() : 0;
        }

        public Control DrawingControl { get; set; }

        void tileProvider_AnyBatchReady(object sender, BatchReadyEventArgs e) {
            // Nothing can be invalidated until a control is attached.
            if (DrawingControl == null) { return; }

            var nucRange = nextNucRange;
            // Takes the overlap of the loaded batch with the current range; no overlap means
            // return without repainting.
            var min = Math.Max(nucRange.Start, e.Start);
            var max = Math.Min(nucRange.End, e.End);

            // bail out early if nothing relevant was loaded
            if (min > nucRange.End || max < nucRange.Start) { return; }

            // paint a 'ribbon track' wide enough to encompass the track as well as its value rectangles
            var start = (min - nucRange.Start) / nucRange.Length * WIDTH + (width - WIDTH) / 2;
            var stop = (max - min + 1) / nucRange.Length * WIDTH + 2;
            // A vertical item places the band along Y and a horizontal one along X, each WIDTH
            // pixels across and shifted below the text band.
            Rectangle rect = IsVertical ?
                new Rectangle(dirtyValueRect.X, dirtyValueRect.Y + start + TEXT_HEIGHT, WIDTH, stop) :
                new Rectangle(dirtyValueRect.X + start, dirtyValueRect.Y + TEXT_HEIGHT, stop, WIDTH);

            DrawingControl.Invalidate(rect);
        }

        public int Width { get { return size.Width; } }
        public int Height { get { return size.Height; } }
        public QuantRectangle DefaultValues { get; set; }

        public void GetMeasurements(Graphics graphics)
        {
            // size (.Width, .Height) is the size of the information/value banner (not image).
            // this in turn will determine the control's 'MinimumSize',
            // and therefore does not include the image's width.

            if (Garvanor.Properties.Settings.Default.ShowQuantitativePreview || graphics == null)
            {
                size.Height = HEIGHT; //graphics is null while in StartUp
                size.Width = WIDTH;
                return;
            }

            int height = 0;
            int width = 0;
            // NaN values are skipped; when both are NaN the banner measures 0 by 0. Heights add up
            // and the wider string sets the width.
            if (!double.IsNaN(DefaultValues.MaxValue))
            {
                // use largest format (5 chars) to determine size of banner
                var str = GetFormatedValueString(DefaultValues.MaxValue, ' ');
                var sz = graphics.MeasureString(str, Globals.FixedFontLabel);
                height = (int)sz.Height;
                width = (int)sz.Width;
            }
            if (!double.IsNaN(DefaultValues.MinValue))
            {
                var str = GetFormatedValueString(DefaultValues.MinValue, ' ');
                var sz = graphics.MeasureString(str, Globals.FixedFontLabel);
                height += (int)sz.Height;
                width = Math.Max((int)sz.Width, width);
            }
            size.Height = height;
            size.Width = width;
        }

        public void Render(Graphics graphics, int updatedWidth) {
            width = updatedWidth;
            Render(graphics);
        }
        void Render(Graphics graphics) {
            // Brushes are created from the model style the first time the item renders.
            if (helper.PositiveBrush == null) {
                helper.CreateBrushes(BedGraphTrackModel.Style);
            }
            if (Garvanor.Properties.Settings.Default.ShowQuantitativePreview)
            {
                Interval nucRange;
                // Copies the range under the lock so that a concurrent NucRange set cannot change
                // it in the middle of a render.
                lock (SyncRoot) { nucRange = nextNucRange; }
                var localPixPerNuc = PixPerNuc * WIDTH/ZOOM_MAGNIFICATION;
                using (graphics.TemporarilySwitchTo(SmoothingMode.HighSpeed)) {
                    var offsetX = (width - WIDTH) / 2;
                    // The plot is centered horizontally and drawn below the text band.
                    // RenderValues runs after this translation ends, so the values are drawn from
                    // the top-left corner.
                    using (graphics.TemporarirlyTranslateTo(offsetX, TEXT_HEIGHT))
                    {
                        RenderBackGround(graphics, MID);
                        helper.ResetSelectionRectangle(MID);
                        RenderTiles(graphics, localPixPerNuc, nucRange);
                    }
                    RenderValues(graphics);
                }
            }
            else
            {
                RenderValues(graphics, DefaultValues);
            }
        }

        void RenderBackGround(Graphics graphics, int mid) {
            var sel = IsVertical ?
                new Rectangle(PERP_COORD, SELECTION.Left, WIDTH, SELECTION.Right - SELECTION.Left) :
                new Rectangle(SELECTION.Left, PERP_COORD, SELECTION.Right - SELECTION.Left, WIDTH);
            // Beige plot background, 120 pixels wide starting at x = 1 and 121 pixels tall.
            graphics.FillRectangle(Brushes.Beige, 1, 0, WIDTH - 1, WIDTH);
            graphics.FillRectangle(Brushes.LightGray, sel);
            if (IsVertical) {
                graphics.DrawLine(DASHED_BLACK_PEN, mid, 0, mid, WIDTH);
            }
            else {
                graphics.DrawLine(DASHED_BLACK_PEN, 0, mid, WIDTH, mid);
            }
        }

        private MapRenderInfo PrepareMapRenderInfo(double localPixPerNuc, Interval nucRange)
        {
            double baseOffset = nucRange.Left;
            // A scroll offset above 1e-8 replaces the range's left edge as the base offset; zero
            // or a negative value keeps nucRange.Left.
            if(ScrollOffSetNucs > 1e-8) { baseOffset = ScrollOffSetNucs; }

            var renderInfo   = new MapRenderInfo {
                PixPerNuc = localPixPerNuc,
                NucRange = nucRange,
                ClipRegion = CLIP_REGION,
                BaseOffset = baseOffset,
                Selection = SELECTION,
                DrawWidth = DRAW_WIDTH,
                Mid = MID,
                MapMinCoord = (int)BedGraphTrackModel.MapModel.MinCoord,
                ChromosomeScale = BedGraphTrackModel.ChromosomeScale,
                IsVertical = IsVertical,
                IsInverted = IsInverted,
                IsDrawingInHighQuality = true,
                DynamicallyScale = true
            };
            return renderInfo;
        }

        void RenderTiles(Graphics graphics, double localPixPerNuc, Interval nucRange) {
            helper.RenderMap(graphics, PrepareMapRenderInfo(localPixPerNuc, nucRange));
        }

        void RenderValues(Graphics graphics) {
            var values = helper.GetValuesUnderMouse();
            RenderValues(graphics, values);
        }

        void RenderValues(Graphics graphics, QuantRectangle values) {
            // When values are empty, nothing is drawn and the status text is left unchanged.
            if (values.IsEmpty) {
                return;
            }
            int height = 0;
            if (!double.IsNaN(values.MaxValue))
            {
                var str = GetFormatedValueString(values.MaxValue, ' ');
                // The maximum is drawn at the top in the positive brush; the minimum goes below it
                // in the negative brush with a '-' prefix.
                graphics.DrawString(str, Globals.FixedFontLabel, helper.PositiveBrush, 0, height);
                height += (int)graphics.MeasureString(str, Globals.FixedFontLabel).Height;
            }
            if (!double.IsNaN(values.MinValue))
            {
                var str = GetFormatedValueString(values.MinValue, '-');
                graphics.DrawString(str, Globals.FixedFontLabel, helper.NegativeBrush, 0, height);
            }
            // StatusControl must be set before values are rendered.
            StatusControl.SetStatusText(values.ToStatusText(BedGraphTrackModel.MapModel.MinCoord, false));
        }

        private string GetFormatedValueString(double value, char first)
        {
            // Three significant digits after the prefix character: 12.345 with '-' gives -12.3,
            // and 1234.5 with ' ' gives 1.23E+03 with a leading space.
            return first.ToString() + value.ToString("G3", CultureInfo.CurrentCulture);
        }

        public void Dispose() {
            // Unhooks the event first, so no batch callback reaches this item after its viewport
            // has been disposed.
            tileProvider.AnyBatchReady -= tileProvider_AnyBatchReady;
            tileViewPort.Dispose();
        }
    }
}
