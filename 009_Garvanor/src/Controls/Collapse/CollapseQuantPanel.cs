/*
 * Draws a collapsible panel of stacked quantitative lanes and keeps their highlighting, layout and
 * tile loading in step with the container. CreateLanes builds an optional combo lane at index 0
 * from ComboModel, then one lane per model in a caller-given id order, and RearrangeLanes
 * positions them. In expanded mode the lanes fan out diagonally; in heat-map mode they stack as
 * thin strips. Highlighting sets a target alpha per lane, and a timer steps the real alphas toward
 * those targets. RenderContents computes the visible lane range and requests tiles once per paint,
 * storing both in the paint request so the later render steps can read them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using EvvoLia;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.QuantModels;
using JetBrains.Annotations;
using Garvanor.Elements;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles;
using Garvanor.Tracks;
using Garvanor.Tracks.Quant;

namespace Garvanor.Controls.Collapse
{
    public abstract class CollapseQuantPanel : CollapseLanePanel<CollapseQuantLane>
    {
        /// <summary>
        /// Palette for auto-colored lanes, indexed by i % 4 in CreateLane: lane 1 gets Green, 2
        /// Blue, 3 Orange, 4 wraps to Red, while index 0 always gets the transparent color instead.
        /// </summary>
        private readonly IList<Color> laneColors = new List<Color>
            {Color.Red, Color.Green, Color.Blue, Color.Orange};

        /// <summary>
        /// Key under which RenderContents stores the index of the first on-screen lane in the paint
        /// request.
        /// </summary>
        internal const string FIRST_LANE_INDEX = "fLI";

        /// <summary>
        /// Key under which RenderContents stores the index of the last on-screen lane in the paint
        /// request.
        /// </summary>
        internal const string LAST_LANE_INDEX = "lLI";

        /// <summary>
        /// Expanded-mode lane height; with each later lane shifted by H_OFFSET and V_OFFSET, a
        /// stack of n lanes is 64 + 8(n - 1) pixels tall.
        /// </summary>
        public const int LANE_HEIGHT = 64;
        public const int HEAT_LANE_HEIGHT = 5;
        public const int H_OFFSET = -2;
        public const int V_OFFSET = 8;
        // Alpha fade constants
        private const int ALPHA_SPEED = 8;
        /// <summary>
        /// Tick interval of alphaTimer, and also the divisor that turns elapsed milliseconds into
        /// an alpha step.
        /// </summary>
        private const int ALPHA_INTERVAL_MS = 35;
        /// <summary>
        /// Alpha given to every non-highlighted lane from index 1 up while some lane is
        /// highlighted.
        /// </summary>
        private const int MIN_ALPHA = 16;
        private const int MAX_ALPHA = 255;


        /// <summary>
        /// Times the gap since the last alpha step, so the step grows when ticks arrive late.
        /// </summary>
        private readonly Stopwatch fadeStopwatch;

        /// <summary>
        /// Not started in the constructor; the HighlightedLane setter starts it and alphaTimer_Tick
        /// stops it once all lanes reach their target.
        /// </summary>
        private readonly Timer alphaTimer;

        /// <summary>
        /// Widest label plus its lane's x offset, and tallest label height; stays empty until
        /// RenderContents first calls MeasureLabels.
        /// </summary>
        protected internal SizeF LabelMargin;

        protected internal readonly HeatBrushes HeatBrushes;

        private bool heatMapMode = false;

        private TwoToneGradient heatMapGradient;

        /// <summary>
        /// Interval last returned by RetainTilesAroundNuc; visible nucleotides outside it are drawn
        /// as busy.
        /// </summary>
        protected internal Interval TileRequestRange;

        /// <summary>
        /// Nucleotide span, 128,000, handed to RetainTilesAroundNuc around the current position.
        /// </summary>
        protected int MaxTileNucSpan = 128 * 1000;

        /// <summary>
        /// Created from the tile provider in the constructor; null when there is no provider, and
        /// set to null again in Dispose.
        /// </summary>
        protected ITileViewPort TileViewPort;

        /// <summary>
        /// Model for the summary lane at index 0; when null, no combo lane is created.
        /// </summary>
        protected abstract IQuantLaneModel ComboModel { get; }

        /// <summary>
        /// Pool of models looked up by LaneId; lane order comes from the ids passed to CreateLanes,
        /// not from this sequence.
        /// </summary>
        protected abstract IEnumerable<IQuantLaneModel> LaneModels { get; }

        /// <summary>
        /// Builds the concrete lane; called by the int-indexed CreateLane after the model's color
        /// has been settled.
        /// </summary>
        protected abstract CollapseQuantLane CreateLane(
            IQuantLaneModel laneModel,
            [NotNull] CollapseContainerControl parentContainer,
            string label);

        public override bool IsStrandAgnostic => true;

        public event EventHandler<LaneChangedEventArgs<CollapseQuantLane>>
            HighlightedLaneChanged;

        /// <summary>
        /// Changing the mode recomputes lane offsets and heights at once; assigning the current
        /// value does nothing.
        /// </summary>
        public bool HeatMapMode
        {
            get => heatMapMode;

            set
            {
                if (heatMapMode != value)
                {
                    heatMapMode = value;
                    RearrangeLanes();
                }
            }
        }

        private CollapseQuantLane highlightedLane;

        /// <summary>
        /// Assigning pushes the gradient to every existing lane, lane 0 included, replacing its
        /// summary gradient; CreateLanes reapplies it to new lanes when it is not null.
        /// </summary>
        public TwoToneGradient HeatMapGradient
        {
            get => heatMapGradient;

            set
            {
                heatMapGradient = value;
                if (Lanes != null)
                {
                    foreach (CollapseQuantLane lane in Lanes)
                    {
                        lane.HeatMapGradient = value;
                    }
                }
            }
        }

        /// <summary>
        /// The setter, under SyncRoot, gives lanes from index 1 full alpha when nothing is
        /// highlighted, or full alpha to the chosen lane and MIN_ALPHA to the rest; the timer then
        /// fades them. Lane 0 keeps its alpha.
        /// </summary>
        public override CollapseQuantLane HighlightedLane
        {
            get => highlightedLane;

            set
            {
                CollapseQuantLane oldHighlight;

                lock (SyncRoot)
                {
                    oldHighlight = highlightedLane;
                    if (oldHighlight == value)
                    {
                        return;
                    }

                    highlightedLane = value;

                    for (var i = 1; i < Lanes.Count; i++)
                    {
                        CollapseQuantLane lane = Lanes[i];
                        lane.TargetAlpha = (value == null || lane == value) ? MAX_ALPHA : MIN_ALPHA;
                    }

                    if (!alphaTimer.Enabled)
                    {
                        alphaTimer.Start();
                    }

                    if (!fadeStopwatch.IsRunning)
                    {
                        fadeStopwatch.Start();
                    }
                }

                // Mouse leave and enter are raised after the lock is released; their handlers flip
                // IsHighlighted and invalidate the container.
                oldHighlight?.RaiseMouseLeave();

                value?.RaiseMouseEnter();

                OnHighlightedLaneChanged(new LaneChangedEventArgs<CollapseQuantLane>(
                    oldHighlight,
                    value));
            }
        }

        /// <summary>
        /// Reads BioConstants.UNKNOWN_ID when no lane is highlighted or the highlighted lane has no
        /// model.
        /// </summary>
        public NumId HighlightedLaneDnaLibId
        {
            get
            {
                lock (SyncRoot)
                {
                    CollapseQuantLane lane = HighlightedLane;
                    return lane == null || lane.Model == null
                        ? BioConstants.UNKNOWN_ID
                        : lane.Model.LaneId;
                }
            }
            // Searches lanes from index 1 for a model with the given LaneId; the first match wins,
            // and an id with no match clears the highlight.
            set
            {
                CollapseQuantLane selectedLane = null;
                lock (SyncRoot)
                {
                    for (var i = 1; i < Lanes.Count; i++)
                    {
                        CollapseQuantLane lane = Lanes[i];
                        if (lane.Model != null && lane.Model.LaneId == value)
                        {
                            selectedLane = lane;
                            break;
                        }
                    }
                }

                // Assigned outside the lock; the HighlightedLane setter takes SyncRoot itself and
                // raises events afterwards.
                HighlightedLane = selectedLane;
            }
        }

        /// <summary>
        /// When true, CreateLane overwrites every model color, even one already set.
        /// </summary>
        public bool AutoColors { get; private set; }

        private TwoToneGradient summaryHeatMapGradient;

        /// <summary>
        /// With lanes present, the getter reads lane 0's gradient, falling back to one built from
        /// lane 0's color; without lanes it returns the stored field, which CreateLanes later gives
        /// to the combo lane.
        /// </summary>
        public TwoToneGradient SummaryHeatMapGradient
        {
            get => Lanes.Count > 0
                ? Lanes[0].HeatMapGradient
                  ?? new TwoToneGradient(Lanes[0].Color)
                : summaryHeatMapGradient;

            set
            {
                summaryHeatMapGradient = value;
                if (Lanes.Count > 0)
                {
                    Lanes[0].HeatMapGradient = value;
                }
            }
        }

        public NormScale LocalPeakScale { get; protected internal set; }

        public IQuantTileProvider TileProvider { get; private set; }

        /// <summary>
        /// Name falls back to the model's name, then to "Coverage"; the position handler is
        /// attached only when both a container and a tile provider are given.
        /// </summary>
        protected CollapseQuantPanel([NotNull] TrackModel model, [CanBeNull] string name, CollapseContainerControl containerControl,
            [CanBeNull] IQuantTileProvider tileProvider, bool autoColors = true)
            : base(model, containerControl)
        {
            Name = name ?? ((model != null) ? model.Name : "Coverage");
            highlightedLane = null;
            AutoColors = autoColors;
            TileProvider = tileProvider;
            TileViewPort = tileProvider?.CreateViewPort();

            fadeStopwatch = new Stopwatch();
            alphaTimer = new Timer { Interval = ALPHA_INTERVAL_MS};
            alphaTimer.Tick += alphaTimer_Tick;

            if (containerControl != null)
            {
                // On container resize each lane recomputes its label rectangle.
                containerControl.SizeChanged += (s, e) =>
                    {
                        foreach (CollapseQuantLane lane in Lanes)
                        {
                            lane.CalcLabelRect();
                        }
                    };

                if (TileProvider != null)
                {
                    containerControl.PositionChanged += containerControl_PositionChanged;
                }
            }

            HeatBrushes = new HeatBrushes(CollapseQuantLane.TRANSPARENT_COLOR);
        }

        private void containerControl_PositionChanged(object sender, PositionEventArgs e)
        {
            // Each container position change re-centers the retained tile range on the new global
            // position.
            RetainTiles(e.GlobalPosition);
        }

        /// <summary>
        /// Detaches the position handler, drops the viewport and disposes the heat brushes before
        /// the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            ParentContainer.PositionChanged -= containerControl_PositionChanged;
            TileViewPort = null;
            HeatBrushes.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Example: models A, B, C with order [C, X, A] give lanes combo, C (index 1), A (index 2);
        /// X has no model and B is not listed, so both are left out. An id listed twice gives two
        /// lanes.
        /// </summary>
        protected virtual void CreateLanes(
            IEnumerable<NumId> orderedLaneIds)
        {
            var i = 0;
            IQuantLaneModel comboModel = ComboModel;
            if (comboModel != null)
            {
                // The combo lane gets the summary gradient, which the loop below replaces when
                // heatMapGradient is set.
                CreateLane(comboModel, ParentContainer, i).HeatMapGradient = summaryHeatMapGradient;
            }

            // Create model lanes
            IEnumerable<IQuantLaneModel> models = LaneModels;
            // With no model pool, only the combo lane exists and the method returns before the
            // rear/front flags and RearrangeLanes.
            if (models == null)
            {
                return;
            }
            var labelLaneMap = new Dictionary<NumId, IQuantLaneModel>();
            foreach (IQuantLaneModel model in models)
            {
                // A later model with the same LaneId replaces the earlier one.
                labelLaneMap[model.LaneId] = model;
            }
            foreach (NumId laneId in orderedLaneIds)
            {
                if (!labelLaneMap.TryGetValue(laneId, out IQuantLaneModel model))
                {
                    continue;
                }
                // i counts only lanes actually created, so palette colors follow the created
                // order.
                i++;
                CreateLane(model, ParentContainer, i);
            }

            if (Lanes.Count > 0)
            {
                // The first lane is marked rear and the last front, matching the expanded stacking
                // order.
                Lanes[0].IsRear = true;
                Lanes[Lanes.Count - 1].IsFront = true;
            }

            if (heatMapGradient != null)
            {
                foreach (CollapseQuantLane lane in Lanes)
                {
                    lane.HeatMapGradient = heatMapGradient;
                }
            }

            RearrangeLanes();
        }

        /// <summary>
        /// Heat mode: n lanes at y = 0, 5, 10, ... give 5n pixels. Expanded: lane k sits at (-2k,
        /// 8k), so 4 lanes give 64 + 32 - 8 = 88. The result is never below 25, so 3 heat lanes
        /// (15) yield 25.
        /// </summary>
        protected internal void RearrangeLanes()
        {
            var xOffset = 0;
            var yOffset = 0;
            int expandedHeight;

            if (heatMapMode)
            {
                foreach (CollapseQuantLane lane in Lanes)
                {
                    lane.ScreenOffset = new Point(0, yOffset);
                    lane.Height = HEAT_LANE_HEIGHT;
                    yOffset += HEAT_LANE_HEIGHT;
                }

                expandedHeight = HEAT_LANE_HEIGHT * Lanes.Count;
            }
            else
            {
                foreach (CollapseQuantLane lane in Lanes)
                {
                    lane.ScreenOffset = new Point(xOffset, yOffset);
                    lane.Height = LANE_HEIGHT;
                    xOffset += H_OFFSET;
                    yOffset += V_OFFSET;
                }

                expandedHeight = LANE_HEIGHT + Lanes.Count * V_OFFSET - V_OFFSET;
            }

            ExpandedHeight = Math.Max(25, expandedHeight);
        }

        /// <summary>
        /// Lanes are cleared and recreated under SyncRoot; the container relayout happens after the
        /// lock is released.
        /// </summary>
        public virtual void RebuildLanes(IEnumerable<NumId> orderedLaneIds)
        {
            lock (SyncRoot)
            {
                Lanes.Clear();
                CreateLanes(orderedLaneIds);
            }
            ParentContainer.Rearrange();
        }

        /// <summary>
        /// Lane index 0 gets the transparent color when coloring applies, others the palette; the
        /// model's color is written back onto the model itself.
        /// </summary>
        protected virtual CollapseQuantLane CreateLane(IQuantLaneModel laneModel,
            CollapseContainerControl containerControl,
            int i)
        {
            if (!laneModel.Color.HasValue || AutoColors)
            {
                Color color = i == 0
                    ? CollapseQuantLane.TRANSPARENT_COLOR
                    : laneColors[i % laneColors.Count];
                laneModel.Color = color;
            }
            CollapseQuantLane lane = CreateLane(laneModel, containerControl, laneModel.Name);

            // listen to loaded nuc range changes on the model
            laneModel.LoadedNucRangeChanged += (s, e) =>
                lane.PrepareNucRange(laneModel.LoadedNucRange);

            lane.Height = LANE_HEIGHT;
            lane.ParentPanel = this;

            // The lane is added to Lanes before its first PrepareNucRange call.
            Lanes.Add(lane);
            lane.MouseLeave += lane_MouseLeave;
            lane.MouseEnter += lane_MouseEnter;
            lane.PrepareNucRange(laneModel.LoadedNucRange);
            return lane;
        }

        private void lane_MouseLeave(object sender, EventArgs e)
        {
            ((CollapseQuantLane)sender).IsHighlighted = false;
            if (ParentContainer != null)
            {
                ParentContainer.Invalidate();
            }
        }

        private void lane_MouseEnter(object sender, EventArgs e)
        {
            ((CollapseQuantLane)sender).IsHighlighted = true;
            if (ParentContainer != null)
            {
                ParentContainer.Invalidate();
            }
        }

        /// <summary>
        /// Heat mode hits the whole lane strip, expanded mode only the label rectangle; lane 0 is
        /// never hit, and a miss clears the highlight.
        /// </summary>
        protected override void LaneMouseOver(object sender, MouseEventArgs e)
        {
            CollapseQuantLane selectedLane = null;
            if (HeatMapMode)
            {
                for (var i = 1; i < Lanes.Count; i++)
                {
                    if (Lanes[i].ScreenRect.Contains(e.Location))
                    {
                        selectedLane = Lanes[i];
                        break;
                    }
                }
            }
            else
            {
                for (var i = 1; i < Lanes.Count; i++)
                {
                    if (Lanes[i].LabelScreenRect.Contains(e.Location))
                    {
                        selectedLane = Lanes[i];
                        break;
                    }
                }
            }

            HighlightedLane = selectedLane;
        }

        /// <summary>
        /// Draws the selection strip, a diagonal hairline along the lane bottoms and a vertical one
        /// over the first lane, then the visible lanes, lane 0's ruler and busy ranges.
        /// HairLinePoint is saved and put back at the end.
        /// </summary>
        public virtual void RenderContentsExpanded(ColPanelPaintRequest e)
        {
            Graphics gfx = e.Graphics;

            var laneCount = Lanes.Count;
            Point seamLine = e.HairLinePoint;
            if (laneCount > 0)
            {
                int leftHairLineX = e.HairLinePoint.X;
                int leftHairLineY = e.HairLinePoint.Y;
                double pixPerNuc = e.PixPerNuc;

                // Draw selection spans if available (all lanes)
                if (e.SelectedSpanNucs != null && e.SelectedSpanNucs.IsValid)
                {
                    long posX = ParentContainer.ScrollOffsetX;
                    // Example: Left 1000, pixPerNuc 0.5, scroll offset -200 gives x 300; a
                    // 3-nucleotide span is 1.5 pixels, rounded to 2, and never under 1.
                    var left = (int)(e.SelectedSpanNucs.Left * pixPerNuc + posX);
                    int width = Math.Max(1, (int) Math.Round(pixPerNuc * e.SelectedSpanNucs.Length));
                    RenderDiagonalStrip(gfx, CollapseContainerControl.SELECTION_BRUSH,
                        CollapseContainerControl.SELECTION_PEN,
                        left, width);
                }

                // Runs from (x, 64) to (x - 2(n - 1), 64 + 8(n - 1)), tracing the bottom edge of
                // each lane in turn.
                gfx.DrawLine(
                    e.HairPen,
                    leftHairLineX, LANE_HEIGHT,
                    leftHairLineX + (laneCount - 1) * H_OFFSET, LANE_HEIGHT + (laneCount - 1) * V_OFFSET
                    );
                gfx.DrawLine(
                    e.HairPen,
                    leftHairLineX, leftHairLineY,
                    leftHairLineX, leftHairLineY + LANE_HEIGHT);
            }

            GetOnScreenLaneIndices(e.VerticalPixelSpan, out int firstLane, out int lastLane);
            for (var i = firstLane; i <= lastLane; i++)
            {
                Lanes[i].RenderContents(e);
            }

            // The vertical ruler is drawn only when lane 0 is among the on-screen lanes.
            if (laneCount > 0 && firstLane == 0)
            {
                Lanes[0].RenderVerticalRuler(e);
            }

            RenderBusyRange(e, firstLane, lastLane);

            e.HairLinePoint = seamLine;
        }

        /// <summary>
        /// Expanded mode draws its own hairlines in RenderContentsExpanded, so the base hairline
        /// appears only when collapsed or in heat mode.
        /// </summary>
        protected override void RenderHairLine(ColPanelPaintRequest e)
        {
            if (IsCollapsed || HeatMapMode)
            {
                base.RenderHairLine(e);
            }
        }

        public override void RenderBusyRange(ColPanelPaintRequest e)
        {
            // do nothing; expressed to handle lane models loaded more
            // narrowly than LoadedNucRange
        }

        /// <summary>
        /// Without a provider, busy means the panel's SeqRange minus each lane's loaded range. With
        /// a provider, missing tile args mark the whole container range busy; otherwise unready
        /// tiles and visible nucleotides outside TileRequestRange are busy.
        /// </summary>
        protected virtual void RenderBusyRange(
            ColPanelPaintRequest e,
            int firstLane,
            int lastLane)
        {
            Graphics gfx = e.Graphics;

            if (TileProvider == null)
            {
                Interval loadingRange = SeqRange;
                for (var i = firstLane; i <= lastLane; i++)
                {
                    CollapseQuantLane lane = Lanes[i];
                    IEnumerable<Interval> busyRanges = loadingRange.Minus(lane.Model.LoadedNucRange);

                    foreach (Interval range in busyRanges)
                    {
                        lane.RenderBusyRange(gfx, range);
                    }
                }
            }
            else
            {
                // render where we're waiting for tiles
                var tileArgs = (TileRenderArgs)e["tA"];
                {
                    // An empty or null TileRequestRange adds no extra busy intervals.
                    List<Interval> loadingRange = Interval.IsNullOrEmpty(TileRequestRange)
                        ? new List<Interval>()
                        : new Interval(e.FirstVisibleNuc, e.LastVisibleNuc).Minus(
                            TileRequestRange).ToList();

                    for (var i = firstLane; i <= lastLane; i++)
                    {
                        CollapseQuantLane lane = Lanes[i];

                        if (tileArgs == null)
                        {
                            lane.RenderBusyRange(gfx, ParentContainer.SeqRange);
                        }
                        else
                        {
                            // Only tiles still loading are shaded.
                            foreach (TileInfo tile in tileArgs.TilesInRange.Where(t => !t.Tile.IsReady))
                            {
                                lane.RenderBusyRange(gfx, tile.Tile.NucRange);
                            }

                            foreach (Interval loadingInterval in loadingRange)
                            {
                                lane.RenderBusyRange(gfx, loadingInterval);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Does nothing without a provider; otherwise keeps tiles within MaxTileNucSpan of the
        /// position, clipped to the container's SeqRange.
        /// </summary>
        protected virtual void RetainTiles(int globalPosition)
        {
            if (TileProvider == null)
            {
                return;
            }

            TileRequestRange = TileViewPort.RetainTilesAroundNuc(
                globalPosition,
                MaxTileNucSpan,
                ParentContainer.SeqRange);
        }

        /// <summary>
        /// Draws every lane from index 1 as a heat strip, then the highlighted lane's label on top;
        /// lane 0 is not drawn here.
        /// </summary>
        public virtual void RenderContentsHeatMap(ColPanelPaintRequest e)
        {
            var firstLane = 0;
            var lastLane = 0;

            for (var i = 1; i < Lanes.Count; i++)
            {
                CollapseQuantLane lane = Lanes[i];
                // Runs before each strip is drawn, so a lane's scale can be set on the first paint
                // where all its tiles are ready.
                UpdateExpressionLocalScaleIfNeeded(e, lane);

                lane.RenderHeatMap(e, lane.ScreenOffset, HEAT_LANE_HEIGHT, false);
            }
            if (HighlightedLane != null)
            {
                HighlightedLane.RenderHeatMapLabel(e, HighlightedLane.ScreenOffset, HEAT_LANE_HEIGHT);
            }
            GetOnScreenLaneIndices(e.VerticalPixelSpan, out firstLane, out lastLane);
            RenderBusyRange(e, firstLane, lastLane);
        }

        /// <summary>
        /// The visible range is worked out from the expanded geometry, V_OFFSET and LANE_HEIGHT, in
        /// every mode.
        /// </summary>
        protected virtual void GetOnScreenLaneIndices(Interval vBounds, out int firstLane, out int lastLane)
        {
            GetOnScreenLaneIndices(vBounds, V_OFFSET, LANE_HEIGHT, out firstLane, out lastLane);
        }

        /// <summary>
        /// Visible indices and tile args go into the request first, because RenderBusyRange and the
        /// local-scale check read "tA" later in the same paint.
        /// </summary>
        public override void RenderContents(ColPanelPaintRequest e)
        {
            GetOnScreenLaneIndices(e.VerticalPixelSpan, out int firstLaneIndex, out int lastLaneIndex);
            e[FIRST_LANE_INDEX] = firstLaneIndex;
            e[LAST_LANE_INDEX] = lastLaneIndex;
            e["tA"] = RequestTiles(e, firstLaneIndex, lastLaneIndex);
            // Labels are measured once; LabelMargin stays set afterwards.
            if (LabelMargin.IsEmpty)
            {
                MeasureLabels(e.Graphics);
            }
            RenderName(e.Graphics);

            TextRenderingHint oldHint = e.Graphics.TextRenderingHint;
            // ClearType hinting applies only while this panel draws; the old hint is restored at
            // the end.
            e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            if (!IsCollapsed)
            {
                if (heatMapMode)
                {
                    RenderContentsHeatMap(e);
                }
                else
                {
                    RenderContentsExpanded(e);
                }
            }
            else
            {
                // Example: CollapsedHeight 20 gives a 10-pixel summary strip starting at y 5,
                // centered in the collapsed row; height is at least 1.
                int height = Math.Max(CollapsedHeight / 2, 1);
                int yOffset = CollapsedHeight / 4;
                if (Lanes.Count > 0)
                {
                    UpdateExpressionLocalScaleIfNeeded(e, Lanes[0]);
                    Lanes[0].RenderHeatMap(e, new Point(0, yOffset), height, true);
                }
            }

            e.Graphics.TextRenderingHint = oldHint;
        }

        /// <summary>
        /// Hands the current retained range and container range to TrackLoadUtils; the result is
        /// stored under "tA".
        /// </summary>
        protected virtual TileRenderArgs RequestTiles(
            ColPanelPaintRequest e,
            int firstLaneIndex,
            int lastLaneIndex)
        {
            return TrackLoadUtils.RequestTiles(
                this, TileProvider, TileRequestRange,
                ParentContainer.SeqRange,
                e, firstLaneIndex, lastLaneIndex);
        }

        /// <summary>
        /// Fills a parallelogram from lane 0's bottom edge to the last lane's bottom edge; it is
        /// skipped when it starts at or past lane 0's label or ends left of x 0, and a width of 1
        /// draws only a line.
        /// </summary>
        private void RenderDiagonalStrip(Graphics g, Brush brush, Pen pen, int startPix, int width)
        {
            int right = startPix + width;
            // The last lane's x offset is negative in expanded mode, so the strip leans left with
            // the stack.
            var endPix = startPix + Lanes[Lanes.Count - 1].ScreenOffset.X;
            if (startPix >= Lanes[0].LabelScreenRect.Left || right < 0)
            {
                return;
            }

            int startY = Lanes[0].ScreenOffset.Y + LANE_HEIGHT;
            int endY = Lanes[Lanes.Count - 1].ScreenOffset.Y + LANE_HEIGHT;

            if (width > 1)
            {
                Point[] pts =
                {
                    new Point(startPix, startY),
                    new Point(endPix, endY),
                    new Point(endPix + width, endY),
                    new Point(right, startY)
                };
                g.FillPolygon(brush, pts);
            }
            else
            {
                g.DrawLine(pen, startPix, startY, endPix, endY);
            }
        }

        /// <summary>
        /// Lanes without a model name are skipped; each width includes the lane's x offset, and the
        /// shared margin is copied to every lane.
        /// </summary>
        protected internal void MeasureLabels(Graphics g)
        {
            float maxWidth = 0;
            var maxHeight = 0F;

            foreach (CollapseQuantLane lane in Lanes)
            {
                string name = lane.Model?.Name;
                if (name == null) continue;

                lane.LabelSize = g.MeasureString(name, lane.LabelFont);
                maxWidth = Math.Max(lane.LabelSize.Width + lane.ScreenOffset.X, maxWidth);
                maxHeight = Math.Max(lane.LabelSize.Height, maxHeight);
            }
            LabelMargin = new SizeF(maxWidth, maxHeight);

            foreach (CollapseQuantLane lane in Lanes)
            {
                lane.LabelMargin = LabelMargin;
            }
        }

        /// <summary>
        /// The step is elapsed ms × 8 / 35, at least 1: a tick after 35 ms moves 8, one after 100
        /// ms moves 22. Fading from 255 to 16 takes about 30 on-time ticks.
        /// </summary>
        private void alphaTimer_Tick(object sender, EventArgs e)
        {
            var updated = false;
            var step = (int)Math.Max(1,
                fadeStopwatch.ElapsedMilliseconds * ALPHA_SPEED / ALPHA_INTERVAL_MS);
            foreach (CollapseQuantLane lane in Lanes)
            {
                if (lane.TargetAlpha == lane.Alpha)
                {
                    continue;
                }
                updated = true;
                lane.Alpha = lane.TargetAlpha > lane.Alpha
                    ? Math.Min(lane.Alpha + step, lane.TargetAlpha)
                    : Math.Max(lane.Alpha - step, lane.TargetAlpha);
            }
            // While any lane moved, the stopwatch restarts; once none did, timer and stopwatch
            // both stop. The container is refreshed either way.
            if (updated)
            {
                fadeStopwatch.Reset();
                fadeStopwatch.Start();
            }
            else
            {
                alphaTimer.Stop();
                fadeStopwatch.Stop();
            }
            if (ParentContainer != null)
            {
                ParentContainer.Refresh();
            }
        }

        /// <summary>
        /// True only in expanded mode, where RenderDiagonalStrip draws the selection.
        /// </summary>
        public override bool RenderCustomSelection(PaintEventArgs e)
        {
            return !IsCollapsed && !HeatMapMode;
        }

        /// <summary>
        /// Returns null when collapsed, with no lanes, or with no visible lanes; otherwise covers
        /// the hairline span plus the last visible lane's skew, padded by one rounded-up
        /// pixel-per-nucleotide on each side.
        /// </summary>
        protected internal override Rectangle? GetDirtyRectangle(
            int leftHairLineX,
            int rightHairLineX,
            Interval vBounds)
        {
            if (IsCollapsed || Lanes.Count < 1)
            {
                return null;
            }

            Rectangle rect = ScreenRect;
            GetOnScreenLaneIndices(vBounds, out int firstLaneIndex, out int lastLaneIndex);
            if (lastLaneIndex < firstLaneIndex)
            {
                return null;
            }

            // Example: a last visible lane at x -6 gives pixelXOffset 6 and selectionWidth 12, so
            // the rectangle starts at leftHairLineX - 6 - ceil(PixPerNuc).
            int pixelXOffset = -Lanes[lastLaneIndex].ScreenOffset.X;
            int labelWidth = rightHairLineX - leftHairLineX + 1;
            int selectionWidth = Math.Abs(Lanes[lastLaneIndex].ScreenOffset.X - pixelXOffset);

            var pixPerNuc = (int) Math.Ceiling(ParentContainer.PixPerNuc);
            var dirtyRect = new Rectangle(leftHairLineX - pixelXOffset - pixPerNuc,
                rect.Y,
                labelWidth + selectionWidth + (pixPerNuc * 2),
                rect.Height);

            Point margin = GetMargin();
            dirtyRect.Offset(-margin.X, -margin.Y);

            return dirtyRect;
        }

        /// <summary>
        /// In expanded mode the name is drawn in gray near the bottom left of lane 0; other modes
        /// use the base rendering.
        /// </summary>
        protected override void RenderName(Graphics g)
        {
            if (string.IsNullOrEmpty(Name))
            {
                return;
            }
            if (IsCollapsed
                || HeatMapMode
                || Lanes == null
                || Lanes.Count == 0)
            {
                base.RenderName(g);
                return;
            }
            Point location = Lanes[0].ScreenOffset;
            g.DrawString(
                Name,
                Globals.FontRuler,
                Brushes.Gray,
                location.X + 7,
                location.Y + Lanes[0].Height - 10);
        }

        protected virtual void OnHighlightedLaneChanged(LaneChangedEventArgs<CollapseQuantLane> e)
        {
            HighlightedLaneChanged?.Invoke(this, e);
        }

        public override void SequenceChangedHandler(object sender, EventArgs e)
        {
            // do nothing
        }

        public override void SeqRangeChangedHandler(object sender, EventArgs e)
        {
            // do nothing
        }

        /// <summary>
        /// Null or empty scales are ignored.
        /// </summary>
        protected internal virtual void UpdateLocalScale(NormScale scale)
        {
            if (scale == null || scale.IsEmpty)
            {
                return;
            }

            // first update only applies when this panel is built from scratch (e.g. on connect);
            // after that we have to update the peak scale using the Update method, as the
            // individual lanes hold reference to the instance we update
            if (LocalPeakScale == null || LocalPeakScale.IsEmpty)
            {
                LocalPeakScale = scale;
                return;
            }

            LocalPeakScale.Update(scale.Max);
        }

        /// <summary>
        /// Returns when the lane already has a scale or any tile in "tA" is still loading; an empty
        /// tile list counts as all ready. Only a CollapseExpressionPanel then recomputes its scale.
        /// </summary>
        private void UpdateExpressionLocalScaleIfNeeded(ColPanelPaintRequest e,
            CollapseQuantLane lane)
        {
            // if this is the first tile render of this lane, calculate the local max
            // instead of be calculating it as we scroll to tiles being rendered

            if (lane.LocalPeakScale != null)
            {
                return;
            }

            if (!((TileRenderArgs)e["tA"]).TilesInRange.All(t => t.Tile.IsReady))
            {
                return;
            }

            (this as CollapseExpressionPanel)?.UpdateLocalScale();
        }
    }

    /// <summary>
    /// Carries the previous and new highlighted lane for HighlightedLaneChanged; the constructor is
    /// internal.
    /// </summary>
    public class LaneChangedEventArgs<T> : EventArgs
        where T : CollapseQuantLane
    {
        /// <summary>
        /// Can be null when passed through HighlightedLaneChanged up in the hierarchy,
        /// when the user highlights a lane, because to reset the happens elsewhere.
        /// </summary>
        [CanBeNull]
        public readonly T LaneLosingFocus;

        /// <summary>
        /// Can be null when passed through HighlightedLaneChanged up in the hierarchy,
        /// when the user de-highlights a lane, because to reset the happens elsewhere.
        /// </summary>
        [CanBeNull]
        public readonly T LaneGainingFocus;

        internal LaneChangedEventArgs(T laneLosingFocus, T laneGainingFocus)
        {
            LaneLosingFocus = laneLosingFocus;
            LaneGainingFocus = laneGainingFocus;
        }
    }
}
