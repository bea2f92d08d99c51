/*
 * Shows one chromosome's SNP data as a scrollable track of side-by-side lanes. Each lane is a
 * child element paired with a genotype label and is stored in a dictionary keyed by DnaLibId. The
 * ILaneManager members let callers add, remove, order, refresh and invalidate lanes. Hover
 * highlighting goes through ChromModel: entering a lane sets the highlighted id, leaving clears
 * it, and the model's change event re-flags the lanes and repaints the old and new ones. Painting
 * fetches tiles from the track model's tile provider, draws the child elements, then asks the
 * controller to render the lanes named in the paint request.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using LandaNor.Balloon;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Controls.Collapse;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks;
using Garvanor.Tracks.Snp;
using Qualara.Db;

namespace Garvanor.Elements.Tracks
{
    using Balloon = LandaNor.Balloon.Balloon;
    [DefaultWidth("GetDefaultWidth")]
    [TrackType(TrackType.Unknown, ModelClass = typeof(SnpTrackModel))]
    [SupportedDisplayModes(DisplayMode.FLAT)]
    internal class SnpTrack : ScrollableTrack, ISnpChromView, ILaneManager
    {
        /// <summary>
        /// Key under which the paint request may carry a HashSet of lane ids; RenderContents passes
        /// a non-empty set to Controller.RenderFirst after the child elements are drawn.
        /// </summary>
        internal const string LANES_TO_RENDER = "stLtR";

        public object Key => ((SnpTrackModel)Model).Key;

        public SnpController Controller { get; set; }

        public SnpChromModel ChromModel { get; private set; }

        public SnpRenderOptions SnpRenderOptions { get; set; }

        protected internal MapModel MapModel;
        public const int DEFAULT_WIDTH = 100;
        public const string TOOLTIP_TEXT = @"Hold SPACEBAR to see genotypes";

        /// <summary>
        /// Lanes keyed by DnaLibId. ArrangeLanes sets X positions in this dictionary's enumeration
        /// order after TrackLoadUtils.ArrangeLanes has been given it.
        /// </summary>
        private readonly IDictionary<NumId, SnpTrackLane> lanes;

        /// <summary>
        /// Set only by the highlight-change handler; while non-null, CreateBalloon shows this
        /// lane's name instead of the base balloon.
        /// </summary>
        internal SnpChromLaneModel LaneModelUnderMouse;

        public ILaneManager SnpLaneManager { get { return this; } }

        public ILaneManager CoverageLaneManager { get { return null; } }
        public ILaneManager AssociationLaneManager { get { return null; } }
        public bool AlwaysActive
        {
            get { return true; }
        }

        private readonly SnpTrackModel snpTrackModel;
        private readonly ITileViewPort tileViewPort;

        public SnpTrack(RectangleF rect, [NotNull] SnpTrackModel model, [NotNull] MapModel mapModel)
            : base(rect)
        {
            // Model must be assigned before SetLabelWidth runs, because SetLabelWidth subscribes
            // to Model.LabelChanged.
            Model = snpTrackModel = model;
            Name = model.Name;
            ChromModel = snpTrackModel.SnpChromModel;
            Controller = snpTrackModel.Controller;
            MapModel = mapModel;
            lanes = new Dictionary<NumId, SnpTrackLane>();

            // These two subscriptions, and the plate's TracksChanged one, are removed in
            // AfterPlateClosed.
            ChromModel.HighlightedTrackChanged += chromModel_HighlightedTrackChanged;
            snpTrackModel.TileProvider.AnyTileReady += tileProvider_anyTileReady;
            // The viewport is created once here; RenderContents updates its NucRange on each paint
            // that has tile args.
            tileViewPort = snpTrackModel.TileProvider.CreateViewPort(null);

            // Attaches as a view straight away; plate_tracksChanged later attaches or detaches by
            // visibility, and Dispose and AfterPlateClosed detach.
            Controller.AttachView(this);
            SetLabelWidth();
        }

        /// <summary>
        /// Subscribes to label changes first, then lets the base class compute the width; Dispose
        /// removes the subscription.
        /// </summary>
        private void SetLabelWidth()
        {
            Model.LabelChanged += OnLabelChanged;
            base.SetLabelWidth();
        }

        private void OnLabelChanged(object sender, EventArgs e)
        {
            UpdateLabelTrackWidth();
            // The label width is updated before the controller reconfigures the view, so the
            // reconfiguration sees the new width.
            Controller?.ReconfigureView(this);
            RefreshView();
        }

        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null)
        {
            if (LaneModelUnderMouse != null)
            {
                var dto = new MessageBalloonDto { Title = Name, Message = LaneModelUnderMouse.Name };
                return mouseLocation.CreateMessageBalloon(dto, balloon);
            }

            return base.CreateBalloon(mouseLocation, balloon);
        }

        public override void CreateLowResElements()
        {
        }

        /// <summary>
        /// The old lane is repainted and LaneModelUnderMouse reset before scanning. If no lane has
        /// the new id, as when the highlight is cleared, the balloon falls back to the base one.
        /// </summary>
        private void chromModel_HighlightedTrackChanged(object sender, TrackChangedEventArgs e)
        {
            RefreshLane(e.OldDnaLibId);
            LaneModelUnderMouse = null;

            foreach (var lane in zList.OfType<SnpTrackLane>())
            {
                lane.IsHighlighted = lane.LaneModel.DnaLibId == e.NewDnaLibId;
                if (lane.IsHighlighted)
                {
                    LaneModelUnderMouse = lane.LaneModel;
                }
            }
            RefreshLane(e.NewDnaLibId);
        }

        private void tileProvider_anyTileReady(object sender, TileReadyEventArgs e)
        {
            Invalidate();
            // Update on the drawing control forces an immediate repaint, so a newly ready tile
            // shows without waiting for the next paint message.
            DrawingControl.Update();
        }

        public void AddLane(SnpChromLaneModel laneModel)
        {
            // A duplicate DnaLibId is ignored; the lane already stored stays.
            if (lanes.ContainsKey(laneModel.DnaLibId))
            {
                return;
            }

            // Every lane starts at X 0, 15 wide and track height; ArrangeLanes moves it later. The
            // 15 matches the per-lane width in GetContentWidth.
            var lane = new SnpTrackLane(new RectangleF(0, 0, 15, Height), laneModel, false);
            AddChild(lane, 0);

            var label = new GenotypeLabelElement(laneModel.Name, lane);
            lane.LabelElement = label;
            AddChild(label, 1);
            // These handlers turn hover into ChromModel highlighting; RemoveLane unhooks them.
            lane.MouseEnters += lane_MouseEnters;
            lane.MouseLeaves += lane_MouseLeaves;
            lanes[laneModel.DnaLibId] = lane;
        }

        private void lane_MouseEnters(object s, EventArgs e)
        {
            var lane = (SnpTrackLane)s;
            var laneId = lane.LaneModel.DnaLibId;
            ChromModel.HighlightedDnaLibId = laneId;
        }

        private void lane_MouseLeaves(object s, EventArgs e)
        {
            var lane = (SnpTrackLane)s;
            var laneId = lane.LaneModel.DnaLibId;
            ChromModel.ClearHighlightedTrack(laneId);
        }

        public void RemoveLane(NumId laneId)
        {
            SnpTrackLane lane;
            // An unknown id is a no-op. Otherwise the handlers are unhooked, and the lane leaves
            // the dictionary and the children, together with its label, before it is disposed.
            if (!lanes.TryGetValue(laneId, out lane))
            {
                return;
            }

            lane.MouseEnters -= lane_MouseEnters;
            lane.MouseLeaves -= lane_MouseLeaves;
            lanes.Remove(laneId);
            RemoveChild(lane);
            RemoveChild(lane.LabelElement);
            lane.Dispose();
        }

        public void ArrangeLanes(IList<NumId> orderedLaneIds)
        {
            // Lays lanes out left to right in the dictionary's order once TrackLoadUtils has been
            // given the requested order.
            TrackLoadUtils.ArrangeLanes(lanes, orderedLaneIds);
            // Each lane sits directly to the right of the previous lane. With lanes 15 wide,
            // lanes start at 0, 15 and 30.
            float offsetX = 0;

            foreach (var lane in lanes)
            {
                lane.Value.X = offsetX;
                offsetX += lane.Value.Width;
            }

            // Content width comes from ChromModel's lane count, not from the laid-out lanes: 3
            // lanes give 3*15+1 = 46. The thumb is adjusted only once the scroll bar has a drawing
            // control.
            ContentWidth = GetContentWidth(ChromModel);
            if (ScrollBar.DrawingControl != null)
            {
                AdjustThumbPosition();
            }
        }

        public void RefreshView()
        {
            Invalidate();
        }

        public IEnumerable<NumId> LaneIds()
        {
            return lanes.Keys.ToList();   //Returns a copy for thread safety
        }

        /// <summary>
        /// A missing id is ignored here and in RefreshLane; GetLaneBitmapStack returns null for
        /// one.
        /// </summary>
        public void InvalidateLaneBitmap(NumId laneId)
        {
            SnpTrackLane lane;
            if (lanes.TryGetValue(laneId, out lane))
            {
                lane.DiscardBitmap();
            }
        }

        public Garvanor.Elements.Bitmaps.BitmapStack GetLaneBitmapStack(NumId laneId)
        {
            SnpTrackLane lane;
            return lanes.TryGetValue(laneId, out lane) ? lane.BitmapStack : null;
        }

        public void RefreshLane(NumId laneId)
        {
            SnpTrackLane lane;
            if (lanes.TryGetValue(laneId, out lane))
            {
                lane.Invalidate();
            }
        }

        public void Clear()
        {
        }

        public void UnselectAllLanes()
        {
            foreach (var lane in zList.OfType<SnpTrackLane>())
            {
                lane.IsSelected = false;
                lane.LabelElement.IsSelected = false;
            }
        }

        protected override void RenderContents(PaintEventArgs args)
        {
            // The request carries the tile args under "tA" and the lane set under LANES_TO_RENDER.
            var paintRequest = (PlatePaintRequest)args;
            var tileProvider = ((SnpTrackModel)Model).TileProvider;

            // Tiles are fetched only when single SNPs can be drawn; otherwise only the child
            // elements and the controller render.
            if (SnpTrackLane.CanDrawSingleSnps(this))
            {
                var tArgs = TrackLoadUtils.CreateTileRenderArgs(paintRequest, this, tileProvider);
                if (tArgs != null)
                {
                    paintRequest["tA"] = tArgs;
                    TrackLoadUtils.PopulateTiles(tArgs, this, tileProvider);
                    
                    tileViewPort.NucRange = tArgs.NucRange;
                    if (tArgs.AllTilesReady)
                    {
                        // Tile size is converted to pixels as tile nucleotides times track pixel
                        // height over chromosome length: 10000*500/1000000 = 5. The long cast
                        // keeps the product from overflowing int. CanRenderAllTiles can then turn
                        // AllTilesReady back to false.
                        var rect = ScreenRect;
                        var minAllowableTileSize = ((SnpTrackModel)Model).TileProvider.TileSize * (long)rect.Height / ChromModel.Length;
                        tArgs.AllTilesReady = SnpRenderUtils.CanRenderAllTiles(lanes.Keys, tArgs.ReadyTilesInRange.Select(t => (SnpTrackTile)t.Tile), (int)minAllowableTileSize, 2f);
                    }

                    // Every tile in range, ready or not, gets its unclipped pixel span by mapping
                    // its nucleotide start and end to screen Y.
                    foreach (var tileInfo in tArgs.TilesInRange)
                    {
                        tileInfo.UnClippedPixRange = new Qualara.Common.Interval((int)FromModelToScreenY(tileInfo.Tile.NucRange.Start), (int)FromModelToScreenY(tileInfo.Tile.NucRange.End));
                    }
                }
            }

            RenderElementsInContentArea(args);
            if (Controller != null)
            {
                // This local shadows the lanes field; it holds the ids requested by the paint
                // request.
                var lanes = paintRequest[LANES_TO_RENDER] as HashSet<NumId>;
                if (lanes != null && lanes.Count > 0)
                {
                    Controller.RenderFirst(this, lanes);
                }
            }
        }

        protected override void InvertElements()
        {
            foreach (var lane in zList.OfType<SnpTrackLane>())
            {
                lane.Invert();
            }
        }

        public override void AfterAddedToPlate(Plate parent)
        {
            base.AfterAddedToPlate(parent);
            // Unsubscribed in AfterPlateClosed.
            parent.TracksChanged += plate_tracksChanged;
        }

        private void plate_tracksChanged(Plate plate, Track track)
        {
            // Events for other tracks are ignored, and so is everything when there is no
            // controller.
            if (track != this || Controller == null)
            {
                return;
            }

            if (IsVisible)
            {
                Controller.AttachView(this);
            }
            else
            {
                Controller.DetachView(this);
            }
        }

        protected internal override void AfterPlateClosed(Plate parentPlate)
        {
            var trackModel = (SnpTrackModel)Model;
            ChromModel.HighlightedTrackChanged -= chromModel_HighlightedTrackChanged;
            parentPlate.TracksChanged -= plate_tracksChanged;
            trackModel.TileProvider.AnyTileReady -= tileProvider_anyTileReady;
            
            // Disposes every IDisposable child, lanes included, before detaching from the
            // controller.
            foreach (var disposableElement in zList.OfType<IDisposable>())
            {
                disposableElement.Dispose();
            }

            if (Controller != null)
            {
                Controller.DetachView(this);
            }

            // Removes this track and its model from the plate, then redistributes the remaining
            // tracks; base runs last.
            parentPlate.RemoveTrackAndModel(this, false);
            parentPlate.DistributeTracks(false);

            base.AfterPlateClosed(parentPlate);
        }

        /// <summary>
        /// Tracks that share the same SnpChromModel share this key.
        /// </summary>
        public override object ScrollLinkKey => ((SnpTrackModel)Model)?.SnpChromModel;

        /// <summary>
        /// Only detaches from the controller and unhooks the label event; it does not call the base
        /// Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (Controller != null)
            {
                Controller.DetachView(this);
            }

            if (Model != null)
            {
                Model.LabelChanged -= OnLabelChanged;
            }
        }

        private static int GetContentWidth(SnpChromModel snpModel)
        {
            // 15 pixels per lane plus 1: 4 lanes give 61.
            return snpModel.Lanes.Count * 15 + 1;
        }

        /// <summary>
        /// Capped at DEFAULT_WIDTH: 4 lanes give 61, 10 lanes give 151 and so 100. A model that is
        /// not a SnpTrackModel gets 100.
        /// </summary>
        public static int GetDefaultWidth(TrackModel trackModel, Plate plate)
        {
            var snpModel = trackModel as SnpTrackModel;
            return snpModel == null ? DEFAULT_WIDTH : Math.Min(DEFAULT_WIDTH, GetContentWidth(snpModel.SnpChromModel));
        }
    }
}
