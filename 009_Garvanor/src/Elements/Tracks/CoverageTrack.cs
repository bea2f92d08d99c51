/*
 * Shows per-lane read coverage as a heat-map track, with one vertical lane per DNA library that
 * the SNP controller adds, removes and orders through the lane-manager calls. The constructor
 * subscribes to the SNP chromosome model's highlight changes and the tile provider's tile-ready
 * event, and attaches the track to the controller as a view. On each paint, RenderContents
 * prepares tile render arguments and stores them in the paint request under a fixed key, so each
 * lane's Render can find them. When too many tiles cover the screen or no global scale exists, the
 * arguments are not usable and the lanes fall back to their cached bitmaps. Lane mouse events feed
 * both the chromosome model's highlighted library and the balloon shown for the lane under the
 * mouse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorveRel;
using NorveRel.Highlight;
using NorveRel.QuantModels;
using NorveRel.Tracks;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Controls.Collapse;
using Garvanor.Elements.Bitmaps;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles;
using Garvanor.Tiles.Quant;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks;
using Garvanor.Tracks.Quant;
using Garvanor.Tracks.Snp;

namespace Garvanor.Elements.Tracks
{
    using Balloon = LandaNor.Balloon.Balloon;
    /// <summary>
    /// Declared as a quant track built from a CoverageTrackModel and drawn only as a heat map; the
    /// constructor and most members cast Model to CoverageTrackModel and rely on that model class.
    /// </summary>
    [TrackType(NorveRel.CommonModels.Maps.TrackType.QUANT_TRACK, ModelClass = typeof(CoverageTrackModel))]
    [SupportedDisplayModes(NorveRel.CommonModels.DisplayMode.HEAT_MAP)]
    public class CoverageTrack : QuantTrack, ISnpChromView, ILaneManager
    {
        /// <summary>
        /// Upper bound on tiles covering the visible nucleotide range; above it RenderContents does
        /// not store tile arguments, so lanes draw their bitmap-stack images instead of tile bars.
        /// </summary>
        public const int MAX_TILES = 14;
        // The paint request key under which the lanes find the tile arguments.
        private const string TILE_ARGS = "tA";
        /// <summary>
        /// Lanes keyed by lane id (the DNA library id); filled only by AddLane, since CreateLanes
        /// is left empty.
        /// </summary>
        private readonly IDictionary<NumId, CoverageTrackLane> lanes;

        // ReSharper disable once NotNullMemberIsNotInitialized
        public CoverageTrack(RectangleF rect, [NotNull] QuantTrackModel model) : base(rect, model)
        {
            // The model is also kept in quantTrackModel, which RenderContents and CreateBalloon
            // use to reach the tile provider and build balloons.
            Model = quantTrackModel = model;
            Name = Model.Name;
            lanes = new Dictionary<NumId, CoverageTrackLane>();

            var m = (CoverageTrackModel)Model;
            ChromModel = m.SnpChromModel;
            Controller = m.Controller;

            // These subscriptions are removed again in Dispose and AfterPlateClosed.
            ChromModel.HighlightedTrackChanged += chromModel_HighlightedTrackChanged;
            m.TileProvider.AnyTileReady += tileProvider_anyTileReady;
            tileViewPort = m.TileProvider.CreateViewPort();

            // Attaching the view lets the controller call AddLane, RemoveLane and ArrangeLanes on
            // this track.
            Controller.AttachView(this);

            SetLabelWidth();
        }

        private void SetLabelWidth()
        {
            // Label edits recompute the label width and reconfigure the controller view, because
            // ArrangeLanes shifts every lane right by LabelWidth.
            Model.LabelChanged += OnLabelChanged;
            base.SetLabelWidth();
        }

        private void OnLabelChanged(object sender, System.EventArgs e)
        {
            UpdateLabelTrackWidth();
            if (Controller != null)
            {
                Controller.ReconfigureView(this);
            }

            RefreshView();
        }

        private void chromModel_HighlightedTrackChanged(object sender, TrackChangedEventArgs e)
        {
            // Both the old and the new lane are repainted, so the old loses its highlight and the
            // new one gains it; every other lane just has its flag reset.
            RefreshLane(e.OldDnaLibId);
            foreach (var cl in lanes.Values)
            {
                cl.IsHighlighted = cl.LaneModel.LaneId == e.NewDnaLibId;
            }

            RefreshLane(e.NewDnaLibId);
        }

        public override void Dispose()
        {
            base.Dispose();
            tileViewPort.Dispose();
            if (ChromModel != null)
            {
                ChromModel.HighlightedTrackChanged -= chromModel_HighlightedTrackChanged;
            }

            if (Model != null)
            {
                Model.LabelChanged -= OnLabelChanged;
                ((CoverageTrackModel)Model).TileProvider.AnyTileReady -= tileProvider_anyTileReady;
            }
        }

        /// <summary>
        /// A finished tile can complete a pending paint, so the track is invalidated and its
        /// control updated straight away.
        /// </summary>
        private void tileProvider_anyTileReady(object sender, TileReadyEventArgs e)
        {
            Invalidate();
            DrawingControl.Update();
        }

        protected override QuantTrackLane CreateLane(QuantTrackModel trackModel, IQuantLaneModel laneModel,
            RectangleF rectInParent, bool gray)
        {
            var lane = new CoverageTrackLane(rectInParent, laneModel, trackModel, gray);
            var snpModel = ((CoverageTrackModel)trackModel).SnpChromModel;
            // Hovering a lane makes its library the highlighted one in the chromosome model, which
            // raises HighlightedTrackChanged, and records the lane for CreateBalloon.
            lane.MouseEnters += new MouseEventHandler((s, e) =>
            {
                snpModel.HighlightedDnaLibId = lane.LaneModel.LaneId;
                LaneUnderMouse = lane.LaneModel;
            });

            // Leaving clears the highlight only for this lane's id and drops the balloon's lane.
            lane.MouseLeaves += new System.EventHandler((s, e) =>
            {
                NumId laneId = lane.LaneModel.LaneId;
                snpModel.ClearHighlightedTrack(laneId);
                LaneUnderMouse = null;
            });

            return lane;
        }

        private readonly ITileViewPort tileViewPort;
        private readonly QuantTrackModel quantTrackModel;

        /// <summary>
        /// Identifies the view by the coverage model's key.
        /// </summary>
        public object Key
        {
            get { return ((CoverageTrackModel)Model).Key; }
        }

        public SnpController Controller { get; set; }
        public SnpChromModel ChromModel { get; private set; }
        public SnpRenderOptions SnpRenderOptions { get; set; }

        /// <summary>
        /// This view manages coverage lanes only; the SNP and association lane managers are null.
        /// </summary>
        public ILaneManager SnpLaneManager
        {
            get { return null; }
        }

        public ILaneManager CoverageLaneManager
        {
            get { return this; }
        }

        public ILaneManager AssociationLaneManager
        {
            get { return null; }
        }

        public bool AlwaysActive
        {
            get { return true; }
        }

        /// <summary>
        /// Ids unknown to the track model are logged and skipped, and an id that already has a lane
        /// is ignored, so repeated calls add at most one lane per library.
        /// </summary>
        public void AddLane(SnpChromLaneModel laneModel)
        {
            var id = laneModel.DnaLibId;
            var trackModel = (CoverageTrackModel)Model;
            var qLaneModel = trackModel.GetLaneOrNull(id);
            if (qLaneModel == null)
            {
                Trace.TraceError("Could not find coverage lane " + id);
                return;
            }

            if (lanes.ContainsKey(id))
            {
                return;
            }

            // Created at the origin, 15 pixels wide and as tall as the track; ArrangeLanes adjusts
            // the X positions later.
            var lane = (CoverageTrackLane)CreateLane(trackModel, qLaneModel, new RectangleF(0, 0, 15, Height), false);
            lanes[id] = lane;
            AddChild(lane);
        }

        public void RemoveLane(NumId laneId)
        {
            CoverageTrackLane lane;
            // Unknown ids are ignored; a removed lane is detached from the child list before it is
            // disposed.
            if (lanes.TryGetValue(laneId, out lane))
            {
                lanes.Remove(laneId);
                RemoveChild(lane);
                lane.Dispose();
            }
        }

        public void ArrangeLanes(IList<NumId> orderedLaneIds)
        {
            // After TrackLoadUtils places the lanes in the given order, each is shifted right by
            // LabelWidth so the label column stays clear; content width is then recomputed, and
            // the scroll thumb is adjusted only when the scroll bar is on a control.
            TrackLoadUtils.ArrangeLanes(lanes, orderedLaneIds);
            foreach (var kvp in lanes)
            {
                var lane = kvp.Value;
                lane.X = lane.X + LabelWidth;
            }
            ContentWidth = GetContentWidth((CoverageTrackModel)Model);
            if (ScrollBar.DrawingControl != null)
            {
                AdjustThumbPosition();
            }
        }

        /// <summary>
        /// Set and cleared by the lane mouse handlers in CreateLane; a non-null value makes
        /// CreateBalloon build a coverage balloon for that lane.
        /// </summary>
        internal IQuantLaneModel LaneUnderMouse;
        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
        {
            if (quantTrackModel != null && LaneUnderMouse != null)
            {
                var toReturn = quantTrackModel.CreateBalloon(mouseLocation, new CoverageBalloonDto
                {
                    Title = Name,
                    QuantLaneModel = LaneUnderMouse,
                }, balloon);

                return toReturn;
            }

            return base.CreateBalloon(mouseLocation, balloon);
        }

        /// <summary>
        /// Left empty because lanes come from the controller through AddLane, not from the model
        /// when the base class builds the track.
        /// </summary>
        protected override void CreateLanes(QuantTrackModel model)
        {
        }

        public void RefreshView()
        {
            Invalidate();
        }

        public IEnumerable<NumId> LaneIds()
        {
            // Returns a copy of the keys, so callers can remove lanes while going through the
            // result.
            return lanes.Keys.ToList();
        }

        public void InvalidateLaneBitmap(NumId laneId)
        {
            CoverageTrackLane cLane;
            if (lanes.TryGetValue(laneId, out cLane))
            {
                // Drops the lane's cached bitmaps so that they are rendered again.
                cLane.DiscardBitmap();
            }
        }

        public BitmapStack GetLaneBitmapStack(NumId laneId)
        {
            CoverageTrackLane cLane;
            return lanes.TryGetValue(laneId, out cLane) ? cLane.BitmapStack : null;
        }

        public void RefreshLane(NumId laneId)
        {
            CoverageTrackLane cLane;
            if (lanes.TryGetValue(laneId, out cLane))
            {
                cLane.Invalidate();
            }
        }

        public void Clear()
        {
        }

        public override object ScrollLinkKey
        {
            get
            {
                // Tracks that share the same SNP chromosome model are linked for scrolling.
                return Model == null ? null : ((CoverageTrackModel)Model).SnpChromModel;
            }
        }

        public double PixPerNuc
        {
            get
            {
                // Pixels per nucleotide are the product of the track's own, parent and logical
                // vertical scales.
                return (double)ScaleY * ParentScaleY * logicalScaleY;
            }
        }

        protected override void RenderContents(PaintEventArgs args)
        {
            PlatePaintRequest e = (PlatePaintRequest)args;

            var cTileProvider = (CoverageTileProvider)quantTrackModel.TileProvider;
            var range = this.GetNucsOnScreen();
            // Tile arguments are used only when they exist and at most MAX_TILES tiles cover the
            // visible range.
            TileRenderArgs tileRenderArgs = TrackLoadUtils.CreateTileRenderArgs(e, this, cTileProvider);
            if (tileRenderArgs != null && cTileProvider.CountTiles(range) <= MAX_TILES)
            {
                NormScale globalScale = cTileProvider.GetGlobalPeakScale();

                if (globalScale != null && !globalScale.IsEmpty)
                {
                    // Stored under TILE_ARGS before base.RenderContents, so the lanes read them
                    // from the same paint request; the viewport gets a range padded by one tile on
                    // each side.
                    e[TILE_ARGS] = tileRenderArgs;
                    tileViewPort.NucRange = AddPadding(range, cTileProvider.TileSize);
                    tileRenderArgs.ChromosomeScale = globalScale;
                    TrackLoadUtils.PopulateTiles(tileRenderArgs, this, cTileProvider);
                }
                else // No track data
                {
                    // Without a peak scale the arguments are not stored, and marking them not
                    // ready has no effect on the lanes.
                    tileRenderArgs.AllTilesReady = false;
                }
            }

            base.RenderContents(e);
            GuiUtils.RenderPlateHairLine(args, ScreenRect);
            RenderLabel(e.Graphics, BackgroundColor);
        }

        /// <summary>
        /// Widens the range by padding on both sides and clamps it to the chromosome; for example
        /// [100, 500] with padding 1000 on a 50000-nucleotide map gives [0, 1500].
        /// </summary>
        private Interval AddPadding(Interval nucRange, int padding)
        {
            return new Interval(
                Math.Max(0, nucRange.Left - padding),
                Math.Min((int)Model.MapModel.Length, nucRange.Right + padding));
        }

        public override void AfterAddedToPlate(Plate parent)
        {
            base.AfterAddedToPlate(parent);
            parent.TracksChanged += plate_tracksChanged;
        }

        private void plate_tracksChanged(Plate plate, Track track)
        {
            // Only changes to this track matter: a visible track is attached to the controller and
            // a hidden one is detached.
            if (track == this && Controller != null)
            {
                if (IsVisible)
                {
                    Controller.AttachView(this);
                }
                else
                {
                    Controller.DetachView(this);
                }
            }
        }

        protected internal override void AfterPlateClosed(Plate parentPlate)
        {
            ((CoverageTrackModel)Model).TileProvider.AnyTileReady -= tileProvider_anyTileReady;
            parentPlate.TracksChanged -= plate_tracksChanged;
            // Disposes every disposable child element before the track leaves the plate.
            foreach (var o in zList.OfType<System.IDisposable>().Where((el) => el != null))
            {
                o.Dispose();
            }

            if (Controller != null)
            {
                Controller.DetachView(this);
            }

            // Removes the track from the closing plate before the base class runs its own close
            // handling.
            parentPlate.RemoveTrack(this);
            base.AfterPlateClosed(parentPlate);
        }
    } // end CoverageTrack
}
