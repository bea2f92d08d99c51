using Qualara;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Db;
using Qualara.Threading;
using LandaNor.Balloon;
using LandaNor.Balloon.BalloonContainer;
using LandaNor.EngineLib;
using Garvanor.Tracks;

namespace Garvanor.Elements.TrackPanels
{
    /// <summary>
    /// Element that hosts a plate's track list; position, hit testing and painting are delegated to
    /// the controller.
    /// </summary>
    public class TrackPanelShim : BaseElement, ITrackPanelShim
    {
        #region Members
        /// <summary>
        /// This is the plate that created this track panel.
        /// </summary>
        private readonly Plate plate;

        /// <summary>
        /// A track panel can be either horizontal or vertical.  By default it's horizontal.
        /// </summary>
        private bool isVertical = false;

        /// <summary>
        /// Adapter for whatever renders the pulsated rendering.
        /// </summary>
        public ITrackPanelController Controller { get; }

        /// <summary>
        /// Balloon manaaging aspect for this object.
        /// </summary>
        public BalloonHostHelper BalloonHelper { get; }

        /// <summary>
        /// Object will use this to get the list of tracks that are displayed.
        /// </summary>
        private readonly ICanShowHideTracks showHideTracksAdapter;

        /// <summary>
        /// We shouldn't need this (see Invalidate() below) but if we're notified of a change
        /// to pulsation state, and the track panel location hasn't changed, in order to avoid
        /// missing invalidating the pulsation sliver, we keep track of the pulse rectangle and
        /// hit rectangles and invalidate the last plus the current every time.
        /// </summary>
        private Rectangle pulseRectangle = Rectangle.Empty, lastInvalidRect;
        #endregion

        #region Constructor
        public TrackPanelShim(Plate plate)
        {
            this.plate = plate;
            IsHighlightAllowed = true;
            showHideTracksAdapter = plate.ShowHideAdapter;
            BalloonHelper = new BalloonHostHelper { DrawingControl = MainForm.MapStage };
            // A plate without a model is treated as unable to have sequence.
            Controller = new TrackPanelController(BalloonHelper, plate.Model?.CanHaveSequence ?? false);
            // Must follow the controller's creation because it sets HeaderWidth and Style on it.
            SetTrackPanelOrientation(TrackPanelUtils.GetDefaultStyle());
            Controller.TrackStateChanged += Controller_TrackStateChanged;
            Controller.DirtyRectangleChanged += Controller_DirtyRectChanged;
            Controller.HighlightedTrackChanged += plate.OnHighlightedTracksChanged;
            plate.SizeChanged += ResizeTrackPanelController;

            MouseLeaves += (s, e) => Controller.MouseOut(e);
            MouseOvers += (s, e) => Controller.MouseMove(e);
            LeftClick += (s, e) => Controller.MouseUp(e);
        }
        #endregion

        #region Container Event Handlers
        public override bool AlwaysOnTop => Controller.AnyNodesHighlighted;

        #endregion

        #region Controller Event Handlers

        /// <summary>
        /// BaseGenomeTrack visibility changed.
        /// </summary>
        private void Controller_TrackStateChanged(object sender, TrackStateChangedEventArgs e)
        {
            if (showHideTracksAdapter == null) return;
            var changedTracks = e.ChangedTracks;
            // A null or empty list is skipped without calling the adapter.
            if (changedTracks is { Count: > 0 }) // this should always be true.
                foreach (TrackVisibilityInfo trackInfo in changedTracks)
                    showHideTracksAdapter.ShowHideTrack(trackInfo.TrackName, trackInfo.TrackId ?? NumId.INVALID_ID,
                                                        trackInfo.NewVisibility);
        }

        /// <summary>
        /// The controller reports an area that needs to be redrawn.
        /// </summary>
        private void Controller_DirtyRectChanged(object sender, DirtyRectangleChangedEventArgs e)
        {
            Invalidate(e.DirtyRectangle);
        }

        /// <summary>
        /// The reason we need to implement this here is that the associated plate may need to be disposed
        /// and recreated.  The track panel controller for the old plate is also recreated and there will
        /// be nobody catching the SizeChanged event and calling GenePanel.HeaderWidth = in the real
        /// controller to get the real controller to recalc and redraw itself.
        /// </summary>
        private void ResizeTrackPanelController(object sender, EventArgs e)
        {
            // Calculates window width for horizontal style header area.
            // It should not be overlapping with the handle area or cross over border edge
            if (isVertical && Controller.HeaderWidth != TopTrackPanelWidth)
                Controller.HeaderWidth = TopTrackPanelWidth;
        }

        /// <summary>
        /// Plate width less 15 for the on/off switch and 3 for right padding, matching the header's
        /// layout.
        /// </summary>
        private int TopTrackPanelWidth => (int)plate.Width - 15 - 3;

        private void SetLocationFromPlate(PointF location)
        {
            // Both styles sit 25 pixels above the plate, clamped at 0; top style shifts right by
            // 15, the other shifts down by 15.
            Controller.Location = isVertical
                                      ? new Point((int)location.X + 15, Math.Max((int)location.Y - 25, 0))
                                      : new Point((int)location.X, Math.Max((int)location.Y - 25, 0) + 15);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Invalidate and let the controller calculate the dirty rect.
        /// </summary>
        public override void Invalidate()
        {
            Invalidate(Controller.ScreenRect);
        }

        /// <summary>
        /// Decrepit logic, can be improved by invalidating the true screenrect.
        /// Since we could control the size of the panel within the limit of the plate,
        /// I don't see how this could affect the performance since we only invalidate once.
        /// </summary>
        public void Invalidate(Rectangle dirtyRect)
        {
            if (DrawingControl == null) return;
            // The previous dirty rect is unioned in so an area whose content moved or vanished is
            // also repainted.
            DrawingControl.OnUiThread(() =>
                DrawingControl.Invalidate(Rectangle.Union(dirtyRect, lastInvalidRect)));
            // we shouldn't have to do this, but if pulsation state changed (no other changes),
            // we want to make sure we invalidate the area where pulsation used to be as well
            // since hit rects don't invalidate the parent.  As mentioned above, we do.
            lastInvalidRect = dirtyRect;
        }

        /// <summary>
        /// Update location within plate coordinate
        /// </summary>
        public override void SetParentOffset(PointF offset)
        {
            base.SetParentOffset(offset);
            SetLocationFromPlate(offset);
        }

        /// <summary>
        /// Combine the old and new rect
        /// </summary>
        public void InvalidateOnPulse(Rectangle rectangle)
        {
            // Accumulates; an empty rectangle is replaced rather than unioned, since a union with
            // Empty would reach to the origin.
            pulseRectangle = pulseRectangle.IsEmpty ? rectangle : Rectangle.Union(pulseRectangle, rectangle);
        }

        public override bool IsChildHit(Point p, AbstractBaseElement.ChildHitArgs args)
        {
            if (!IsHit(p)) return false;
            // Only hit, left-click and scroll tests claim this element as the hit child.
            if ((args.HitType & (AbstractBaseElement.HitTypes.MouseOver |
                                 AbstractBaseElement.HitTypes.LeftClick |
                                 AbstractBaseElement.HitTypes.MouseWheel)) == 0) return false;
            args.HitChild = this;
            return true;
        }

        public override bool IsHit(Point p)
        {
            return Controller != null && Controller.Contains(p);
        }

        public override void Render(PaintEventArgs args)
        {
            Controller?.Render(args.Graphics);
            BalloonHelper.Balloon?.Render(args);
        }

        public override void Dispose()
        {
            // Detached from the plate first so a recreated plate does not call into a disposed
            // controller.
            plate.SizeChanged -= ResizeTrackPanelController;
            Controller.HighlightedTrackChanged -= plate.OnHighlightedTracksChanged;
            Controller.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Set track panel orientation, either horizonal or vertical.
        /// </summary>
        public void SetTrackPanelOrientation(TrackPanelStyle style)
        {
            isVertical = style == TrackPanelStyle.Top;
            if (isVertical) Controller.HeaderWidth = TopTrackPanelWidth;
            Rectangle sr = plate.ScreenRect;
            // Calls the base directly; the controller's location is recomputed after the style is set.
            base.SetParentOffset(new PointF(sr.X, sr.Y)); // sr is fetched from plate
            // Style is set after HeaderWidth, for the new orientation.
            Controller.Style = style;
            SetLocationFromPlate(new PointF(sr.X, sr.Y));
        }
        #endregion

        #region Track Maintenance
        /// <summary>
        /// Just re-create a whole new list of nodes with the update track models 
        /// </summary>
        public void AddTracks(IList<TrackModel> newTrackModels)
        {
            // Visibility is taken from each model's IsShown, so the new node list keeps the
            // models' shown state.
            IList<string> checkedTrackNames = newTrackModels.Where(model => model.IsShown)
                                                            .Select(model => model.Name)
                                                            .ToList();
            IList<TrackPanelNodeInfo> trackInfoList = TrackPanelUtils.CreateTrackPanelNodeInfoList(
                newTrackModels, plate.Groups, checkedTrackNames);
            Controller.AddNodes(trackInfoList);
        }
        #endregion
    }
}
