using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tree;
using LandaNor;
using LandaNor.EngineLib;
using Garvanor.Common.Menu;
using Garvanor.Controls;
using Garvanor.Controls.Stage;
using Garvanor.Elements.Connector;
using Garvanor.Forms;
using Garvanor.Elements.TrackPanels;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;
using TorleNex.Menu;

namespace Garvanor.Elements
{
    public delegate void PlateTracksChangedHandler(Plate plate, Track track);

    /// <summary>
    /// What the map stage shows for one map: a header, the track panel and the map's tracks side
    /// by side. The plate zooms through its ScaleY (its tracks inherit it as ParentScaleY) and
    /// scrolls through its Y; model coordinates are read through its ruler track.
    /// </summary>
    public class Plate : DraggableElement, ICanShowHideTracks
    {
        public static readonly Color HAIRLINE_COLOR = Color.FromArgb(160, Color.Red);

        /// <summary>
        /// Title colours, indexed by the map's DistanceUnitTypes: bp, cM, unknown.
        /// </summary>
        public static readonly Color[] TITLE_COLORS = { Color.FromArgb(70, 90, 140), Color.FromArgb(60, 120, 80), Color.DimGray };

        private const int PLATE_HEADER_HEIGHT = 15;
        private const int TRACK_GAP = 3;
        private const int TRACK_Z_LEVEL = 10;
        private const int PANEL_Z_LEVEL = 20;
        private const int HEADER_Z_LEVEL = 30;

        private static readonly Brush[] TITLE_BRUSHES = TITLE_COLORS.Select(c => (Brush)new SolidBrush(c)).ToArray();

        private const int CONNECTOR_Z_LEVEL = 5;

        private GarvanorContextMenu contextMenu;

        /// <summary>
        /// The lines from markers to the scaffolds that hold them, by the scaffold's mapping id;
        /// hidden until their scaffold is pointed at.
        /// </summary>
        private readonly Dictionary<NumId, List<ScaffoldConnectorElement>> scaffoldConnectors = new Dictionary<NumId, List<ScaffoldConnectorElement>>();

        public Plate(RectangleF rect, NumId mapId, MapType? mapType, IMapItem mapItem) : base(rect)
        {
            MapId = mapId;
            MapType = mapType;
            MapItem = mapItem;
            AddChild(header = new PlateHeader(this), HEADER_Z_LEVEL);
            // the close button in the square left of the header, at its level above the plate
            AddChild(closeButton = new CloseButtonElement { RectInParent = new RectangleF(0, -24, 15, 15) }, HEADER_Z_LEVEL);
            // The stage hands a click to the plate it pressed; the element under it takes it on.
            LeftClick += (s, e) =>
            {
                var hit = new ChildHitArgs(HitTypes.LeftClick, true);
                if (IsChildHit(e.Location, hit) && hit.HitChild != this)
                    hit.HitChild.RaiseLeftClicks(s, e);
            };
            // and the mouse over it to the tracks under it, as the root hands it to the plates (a
            // marker track finds its marker under the mouse so)
            MouseOvers += Root_MouseOver;
            // A double-click zooms in about the point by the double-click increment (Settings), as the
            // wheel zooms by its own.
            MouseDoubleClick += (s, e) =>
            {
                PerformZoomStep(e.Y, 1, 1, DClickZoomIncrement);
                DrawingControl.Invalidate();
            };
            // A press on the ruler with Ctrl held, or in the horizontal view's selection mode,
            // selects a region of the map (the ruler's balloon says so) instead of moving the plate,
            // in whole bases as the ruler's sequence region takes it, its size on the status bar.
            MouseDown += (s, e) =>
            {
                selectionStart = RulerTrack != null && RulerTrack.ScreenRect.Contains(e.Location) && !RulerTrack.SelectionRect.Contains(e.Location)
                    && ((Control.ModifierKeys & Keys.Control) != 0 || (DrawingControl as MapStage)?.HorizontalViewSelectionMode == true)
                    ? (int)RulerTrack.FromScreenToModelYd(e.Y) : null;
                IsDragAllowed = selectionStart == null;
            };
            ElementMoves += (s, e) =>
            {
                if (selectionStart != null && StageControl.IsMouseDown)
                {
                    double at = (int)RulerTrack.FromScreenToModelYd(e.Y);
                    RulerTrack.SetSelectedRegion(new IntervalD(Math.Min(at, selectionStart.Value), Math.Max(at, selectionStart.Value)));
                    RulerTrack.SetSelectedSeqRegion(RulerTrack.SelectedSeqRegion);
                }
            };
            MouseUp += (s, e) =>
            {
                selectionStart = null;
                IsDragAllowed = true;
            };
            SizeChanged += (s, e) =>
            {
                foreach (Track track in GetTracks().ToList())
                {
                    track.AfterPlateResized(this);
                }
            };
        }

        /// <summary>
        /// Where on the map the region being selected on the ruler began; null while none is.
        /// </summary>
        private double? selectionStart;

        private readonly CloseButtonElement closeButton;

        private readonly PlateHeader header;

        /// <summary>
        /// The close button and the header (the plate's handle) stand above the plate; a press on
        /// them is the plate's, so that the plate's click reaches the button and a drag of its
        /// header moves the plate.
        /// </summary>
        public override bool ContainsPoint(Point p) => base.ContainsPoint(p) || closeButton.ScreenRect.Contains(p) || header.ScreenRect.Contains(p);

        public event PlateTracksChangedHandler TracksChanged;

        public event EventHandler PlateClosed;

        public NumId MapId { get; }

        public NumId PlateId => MapId;

        public MapType? MapType { get; }

        public IMapItem MapItem { get; private set; }

        public string MapSetName => MapItem?.MapSetName;

        /// <summary>
        /// The map set and map, as a person reads them.
        /// </summary>
        public string FullName => MapItem == null ? MapId.ToString() : $"{MapItem.MapSetName} / {MapItem.MapName}";

        /// <summary>
        /// The shift-dragged selection on the plate, in screen coordinates; empty when there is none.
        /// </summary>
        public Rectangle RectShiftSelect { get; set; }

        public MapModel Model { get; private set; }

        public bool IsLoaded { get; set; }

        /// <summary>
        /// Groups of the map's tracks, keyed by group id; set by the plate loader.
        /// </summary>
        public IDictionary<NumId, GroupInfo> Groups { get; set; }

        /// <summary>
        /// The part of the plate (in its own coordinates) that the last zoom showed; empty until
        /// the plate is zoomed to a region.
        /// </summary>
        public RectangleF ZoomRegion { get; private set; }

        public RulerTrack RulerTrack { get; private set; }

        /// <summary>
        /// The tracks' local units per map unit, as the ruler has it.
        /// </summary>
        public double LogicalScaleY => RulerTrack?.LogicalScaleY ?? 1;

        public TrackPanelShim TrackPanelShim { get; private set; }

        public ITrackPanelController TrackPanelController => TrackPanelShim?.Controller;

        public ICanShowHideTracks ShowHideAdapter => this;

        public DistanceUnitTypes DistanceUnit => Model?.DistanceUnitType ?? DistanceUnitTypes.UNKNOWN_DU;

        public Brush HandleBrush => TITLE_BRUSHES[(int)DistanceUnit];

        public GarvanorContextMenu CrsContextMenu
        {
            get
            {
                if (contextMenu == null && DrawingControl is ICrsContextMenuHost host)
                {
                    contextMenu = new GarvanorContextMenu(DrawingControl, host, TrackPanelController, Model);
                }
                return contextMenu;
            }
        }

        public GarvanorContextMenu QualaraContextMenu => CrsContextMenu;

        /// <summary>
        /// The tracks, left to right.
        /// </summary>
        public IList<Track> TrackList => GetTracks().OrderBy(t => t.X).ToList();

        /// <summary>
        /// Inverting the plate inverts every track, so position 1 moves to the bottom.
        /// </summary>
        public override bool IsInverted
        {
            get => base.IsInverted;
            set
            {
                base.IsInverted = value;
                foreach (Track track in GetTracks())
                {
                    track.IsInverted = value;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// The tracks paint with the plate's request (the plate and its screen rectangle, no hairline).
        /// </summary>
        public override void Render(PaintEventArgs args)
        {
            base.Render(new PlatePaintRequest(args.Graphics, args.ClipRectangle) { Plate = this, PlateScreenRect = ScreenRect });
        }

        public IEnumerable<Track> GetTracks()
        {
            return GetElementListCopy().OfType<Track>();
        }

        public Track GetTrack(TrackModel model)
        {
            return GetTracks().FirstOrDefault(t => t.Model == model);
        }

        public T GetFirstTrackOfType<T>() where T : Track
        {
            return TrackList.OfType<T>().FirstOrDefault();
        }

        public T GetFirstVisibleTrackOfType<T>() where T : Track
        {
            return TrackList.OfType<T>().FirstOrDefault(t => t.IsVisible);
        }

        public int GetPlateHeaderHeight() => PLATE_HEADER_HEIGHT;

        public void CreateMapModel(IMapItem mapItem)
        {
            MapItem = mapItem;
            Model = TrackLoadUtils.CreateEmptyMapModel(mapItem);
            Model.MapItem = mapItem;
        }

        public void CreateTrackPanel()
        {
            if (TrackPanelShim != null)
            {
                return;
            }
            TrackPanelShim = new TrackPanelShim(this);
            AddChild(TrackPanelShim, PANEL_Z_LEVEL);
        }

        public void AddRulerTrack()
        {
            if (RulerTrack != null)
            {
                return;
            }
            var rulerModel = new RulerTrackModel(RulerTrackModel.GetTrackInfo(), Model);
            RulerTrack = (RulerTrack)TrackLoadUtils.CreateTrack(this, rulerModel);
            AddTrack(RulerTrack);
        }

        /// <summary>
        /// Adds a track on the right of the others.
        /// </summary>
        public void AddTrack(Track track)
        {
            track.BeforeAddedToPlate(this);
            track.X = Width;
            track.Y = PLATE_HEADER_HEIGHT;
            track.IsInverted = IsInverted;
            AddChild(track, TRACK_Z_LEVEL);
            track.SetParentScaleY(ScaleY * ParentScaleY);
            track.AfterAddedToPlate(this);
            // the track panel lists it by its name (its node shows and hides it)
            if (track != RulerTrack && track.Model?.Name != null)
                TrackPanelShim?.AddTracks(new[] { track.Model });
            DistributeTracks(false);
            TracksChanged?.Invoke(this, track);
        }

        /// <summary>
        /// Replaces every track but the ruler with tracks made for the given models.
        /// </summary>
        public void ReplaceAllTracks(IList<TrackModel> trackModels)
        {
            foreach (Track old in GetTracks().Where(t => t != RulerTrack).ToList())
            {
                RemoveTrack(old);
                old.Dispose();
            }
            if (trackModels == null)
            {
                return;
            }
            foreach (TrackModel trackModel in trackModels)
            {
                trackModel.MapModel = Model;
                Track track = TrackLoadUtils.CreateTrack(this, trackModel);
                if (track != null)
                {
                    AddTrack(track);
                }
            }
        }

        public void RemoveTrack(Track track)
        {
            if (track == null || track.Parent != this)
            {
                return;
            }
            RemoveChild(track);
            if (track == RulerTrack)
            {
                RulerTrack = null;
            }
            DistributeTracks(false);
            TracksChanged?.Invoke(this, track);
        }

        /// <summary>
        /// The map model's track model of the given type and name, or null.
        /// </summary>
        public TrackModel FindModel(Type modelType, string name)
        {
            if (Model == null)
                return null;
            lock (Model.SyncRoot)
            {
                return Model.TrackModels.FirstOrDefault(m => m.Matches(modelType, name));
            }
        }

        /// <summary>
        /// Removes the track from the plate and its model from the map model; the track is
        /// disposed unless the caller disposes it itself.
        /// </summary>
        public void RemoveTrackAndModel(Track track, bool disposeTrack = true)
        {
            RemoveTrack(track);
            if (Model != null && track.Model != null)
            {
                lock (Model.SyncRoot)
                {
                    Model.TrackModels.Remove(track.Model);
                }
            }
            if (disposeTrack)
                track.Dispose();
        }

        public void RemoveHeatMap()
        {
            foreach (HeatMapTrack heatTrack in GetTracks().OfType<HeatMapTrack>().ToList())
            {
                RemoveTrackAndModel(heatTrack);
            }
        }

        /// <summary>
        /// Lays the visible tracks out left to right below the header and fits the plate's width
        /// to them. Hidden tracks keep their place out of the row.
        /// </summary>
        public void DistributeTracks(bool silently)
        {
            float x = TRACK_GAP;
            foreach (Track track in TrackList.Where(t => t.IsVisible).OrderBy(t => t == RulerTrack ? 0 : 1).ThenBy(t => t.OrderNo ?? int.MaxValue))
            {
                track.X = x;
                x += track.Width + TRACK_GAP;
            }
            Width = Math.Max(x, PLATE_HEADER_HEIGHT * 2);
            if (!silently)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// The map interval that is on screen: the part of the ruler inside the drawing control.
        /// </summary>
        public IntervalD GetCurrentZoomInterval()
        {
            if (Model == null)
            {
                return new IntervalD(0, 0);
            }
            if (RulerTrack == null)
            {
                return new IntervalD(Model.MinCoord, Model.MaxCoord);
            }
            RectangleF sr = RulerTrack.PrecisionScreenRect;
            double top = sr.Top;
            double bottom = sr.Bottom;
            if (DrawingControl != null)
            {
                top = Math.Max(top, 0);
                bottom = Math.Min(bottom, DrawingControl.ClientSize.Height);
            }
            double a = RulerTrack.FromScreenToModelYd(top);
            double b = RulerTrack.FromScreenToModelYd(bottom);
            return new IntervalD(Math.Max(Math.Min(a, b), Model.MinCoord), Math.Min(Math.Max(a, b), Model.MaxCoord));
        }

        /// <summary>
        /// Sets the plate's zoom to <paramref name="scaleY"/> and moves it so that the local Y
        /// <paramref name="sourceY"/> of its tracks lands on the screen Y <paramref name="targetScreenY"/>.
        /// </summary>
        public void MoveToPosition(float sourceY, double targetScreenY, double scaleY)
        {
            if (RulerTrack == null || scaleY <= 0)
            {
                return;
            }
            // where it stood is drawn again too (the stage behind it), as MoveTo does
            Invalidate();
            ScaleY = (float)scaleY;
            double current = RulerTrack.FromLocalToScreenYd(sourceY);
            Y += (float)((targetScreenY - current) / ParentScaleY);
            Invalidate();
        }

        /// <summary>
        /// Zooms so that the map interval fills the plate's unzoomed height, its start at the top.
        /// </summary>
        public void ZoomTo(IntervalD region)
        {
            if (RulerTrack == null || Model == null || region == null || !region.IsValid || region.Length <= 0)
            {
                return;
            }
            float localTop = Math.Min(RulerTrack.FromModelToLocalY((float)region.Left), RulerTrack.FromModelToLocalY((float)region.Right));
            float localBottom = Math.Max(RulerTrack.FromModelToLocalY((float)region.Left), RulerTrack.FromModelToLocalY((float)region.Right));
            if (IsInverted)
            {
                float h = RulerTrack.Height;
                float t = h - localBottom;
                localBottom = h - localTop;
                localTop = t;
            }
            double targetScreenY = Math.Max(PrecisionScreenRect.Top, 0) + PLATE_HEADER_HEIGHT * ParentScaleY;
            MoveToPosition(localTop, targetScreenY, Model.Length / region.Length);
            ZoomRegion = new RectangleF(0, RulerTrack.Y + localTop, Width, localBottom - localTop);
        }

        /// <summary>
        /// Applies what a show-map request asks of an already loaded plate: the extra tracks it
        /// has not got yet (a second file's track), the zoom region, the tracks to unhide, the
        /// region to select on the ruler and the items to select, zoomed to when it gives no zoom region.
        /// </summary>
        public void ConfigureMapOptions(ShowMapInfo info)
        {
            if (info == null)
            {
                return;
            }
            float width = Width;
            foreach (TrackModel trackModel in info.ExtraTracks?.Where(m => GetTrack(m) == null).ToList() ?? new List<TrackModel>())
            {
                lock (Model.SyncRoot)
                {
                    Model.TrackModels.Add(trackModel);
                }
                // shown with its data, as PopulatePlate shows a request's extra tracks
                trackModel.MapModel = Model;
                trackModel.IsShown = true;
                Track track = TrackLoadUtils.CreateTrack(this, trackModel);
                AddTrack(track);
                if (trackModel.IsLoaded)
                {
                    PlateController.BuildElements(this, track);
                }
            }
            if (info.TracksToUnhide != null)
            {
                foreach (Track track in GetTracks().Where(t => t.Model?.TrackId != null && info.TracksToUnhide.Contains(t.Model.TrackId.Value)))
                {
                    ShowHideTrack(track.Model, true);
                }
            }
            if (info.QtlsToShow != null)
            {
                // only the QTLs asked for (a QTL hit's, those the QTL tab shows) once a QTL track's elements are built
                foreach (QtlTrack track in GetTracks().OfType<QtlTrack>())
                {
                    track.WhenReady((t, e) => ((QtlTrack)t).ShowOnlyTheseQtls(info.QtlsToShow));
                }
            }
            // the tracks it shows now widen it: the plates right of it move out of its way, each keeping its zoom
            if (Width != width && !info.SuppressAutoArrange)
            {
                (DrawingControl as MapStage)?.MovePlatesOutOfTheWay(this);
            }
            // a range of sequence asked for (the search form's Map tab coordinates, one-based on a bp map as its
            // ruler reads them) is zoomed to as a zoom region is
            if ((info.ZoomRegion ?? info.SeqRange) != null)
            {
                ZoomTo(info.ZoomRegion ?? (DistanceUnit == DistanceUnitTypes.BP_DU ? info.SeqRange.ShiftedBy(-1) : info.SeqRange));
            }
            if (info.SelectRegion != null)
            {
                RulerTrack?.SetSelectedRegion(info.SelectRegion);
            }
            if (info.SelectedItems != null)
            {
                // a track selects among its elements, so once they are built; a request with no
                // zoom region of its own zooms to what is selected (ZoomNeeded), within the map
                foreach (Track track in GetTracks().Where(t => t.Model != null))
                {
                    track.WhenReady((t, e) =>
                    {
                        IntervalD selected = t.SelectItems(info.SelectedItems);
                        if (info.ZoomNeeded && info.ZoomRegion?.IsValid != true && selected != null && selected.IsValid)
                        {
                            selected.TrimWithin(Model.MinCoord, Model.MaxCoord);
                            ZoomTo(selected);
                        }
                    });
                }
            }
            Invalidate();
        }

        public void ShowHideTrack(string trackName, NumId trackId, bool showTrack)
        {
            Track track = GetTracks().FirstOrDefault(t => t.Model != null
                && (t.Model.TrackId != null ? t.Model.TrackId.Value == trackId : t.Model.Name == trackName));
            if (track != null)
            {
                ShowHideTrack(track.Model, showTrack);
            }
        }

        public void ShowHideTrack(TrackModel trackModel, bool showTrack)
        {
            trackModel.IsShown = showTrack;
            // the vertical view's visibility, which the Show/Hide Tracks form reads
            if (MapItem != null)
            {
                (DrawingControl as MapStage)?.UserSettingsManager?.SetTrackVisibility(MapItem, trackModel.Name, showTrack, true);
            }
            Track track = GetTrack(trackModel);
            if (track == null)
            {
                return;
            }
            track.IsVisible = showTrack;
            DistributeTracks(false);
            (DrawingControl as MapStage)?.MovePlatesOutOfTheWay(this);
            TracksChanged?.Invoke(this, track);
        }

        /// <summary>
        /// Highlights the track whose node the track panel highlights.
        /// </summary>
        public void OnHighlightedTracksChanged(object sender, HighlightedTrackChangedEventArgs e)
        {
            foreach (Track track in GetTracks())
            {
                string name = track.Model?.Name;
                if (e.OldHighlightedTrack != null && name == e.OldHighlightedTrack.TrackName)
                {
                    track.UnHighlight();
                }
                if (e.NewHighlightedTrack != null && name == e.NewHighlightedTrack.TrackName)
                {
                    track.Highlight();
                }
            }
            Invalidate();
        }

        public IEnumerable<HeatMapTrack> GetVisibleHeatMapTracks()
        {
            return TrackList.OfType<HeatMapTrack>().Where(t => t.IsVisible);
        }

        #region Track styles

        public void ChangeTrackPanelOrientation(TrackPanelStyle style)
        {
            TrackPanelShim?.SetTrackPanelOrientation(style);
            DistributeTracks(false);
        }

        public void ChangeTrackPlacementLabel(TrackLabelPlacementStyle style)
        {
            foreach (Track track in GetTracks().Where(t => t.Model != null))
            {
                track.Model.TrackLabelPlacementStyle = style;
                track.UpdateLabelTrackWidth();
            }
            DistributeTracks(false);
            (DrawingControl as MapStage)?.MovePlatesOutOfTheWay(this);
        }

        public void ChangeTrackInfoLabel(TrackLabelInfoStyle style)
        {
            foreach (Track track in GetTracks().Where(t => t.Model != null))
            {
                track.Model.TrackLabelInfoStyle = style;
            }
            Invalidate();
        }

        /// <summary>
        /// Widens or narrows the track that the stage is resizing by the mouse's move since the
        /// last event, never below the smallest resizable width.
        /// </summary>
        public void ResizingGenericTrack(MapStage stage, MouseEventArgs args)
        {
            ResizableTrack track = stage.TrackBeingResized;
            if (track == null || track.Parent != this || stage.PreviousMouseLocation == Point.Empty)
            {
                return;
            }
            float width = track.Width + (args.X - stage.PreviousMouseLocation.X);
            track.Width = Math.Max(ResizableTrack.MIN_RESIZABLE_WIDTH, width);
            DistributeTracks(false);
        }

        #endregion

        /// <summary>
        /// Lets the tracks of the plate forget a connector set that is being removed.
        /// </summary>
        public void UnsetConnectedElements(ConnectorSet connectorSet)
        {
            foreach (Track track in GetTracks())
            {
                track.RemoveConnectorSet(connectorSet);
            }
        }

        /// <summary>
        /// Repaints every scrollable track that scrolls together under the key.
        /// </summary>
        public void InvalidateScrollableTrackGroup(object scrollLinkKey)
        {
            foreach (ScrollableTrack track in GetTracks().OfType<ScrollableTrack>().Where(t => Equals(t.ScrollLinkKey, scrollLinkKey)))
            {
                track.InvalidateAll();
            }
        }

        /// <summary>
        /// Keeps the plate's map on the stage when another map is shown.
        /// </summary>
        public void PinDown()
        {
            (DrawingControl as MapStage)?.SetMapPinned(MapId, true);
        }

        /// <summary>
        /// Opens the form that makes a new track from the marker track's markers.
        /// </summary>
        public void CreateNewMarkerTrack(MarkerTrack markerTrack)
        {
            if (markerTrack?.Model == null || Model == null)
            {
                return;
            }
            List<TrackModel> trackModels;
            lock (Model.SyncRoot)
            {
                trackModels = Model.TrackModels.ToList();
            }
            using (var form = new CreateNewTrackForm(markerTrack.Model, trackModels))
            {
                if (form.ShowDialog(DrawingControl) != DialogResult.OK)
                {
                    return;
                }
                // the markers found make a new track of their own, shown beside the others
                GenericBpTrackModel trackModel = Model.GetNewTrackModel(markerTrack);
                trackModel.Name = form.TrackName;
                trackModel.MergeTrackData(new NorveRel.Plate.GenericBpTrackData { Intervals = form.Results });
                trackModel.IsLoaded = trackModel.IsShown = true;
                Track track = TrackLoadUtils.CreateTrack(this, trackModel);
                AddTrack(track);
                PlateController.BuildElements(this, track);
                (DrawingControl as MapStage)?.MovePlatesOutOfTheWay(this);
            }
        }

        #region Scaffold connectors

        /// <summary>
        /// Joins each marker of the marker track to the scaffold of the scaffold track that holds
        /// it, with lines that stay hidden until the scaffold is pointed at.
        /// </summary>
        public void AddScaffoldConnectors(MarkerTrack markerTrack, ScaffoldTrack scaffoldTrack)
        {
            RemoveScaffoldConnectors();
            if (markerTrack == null || scaffoldTrack == null)
            {
                return;
            }
            float left = Math.Min(markerTrack.X + markerTrack.Width, scaffoldTrack.X + scaffoldTrack.Width);
            float right = Math.Max(markerTrack.X, scaffoldTrack.X);
            IList<MarkerElement> markers = markerTrack.GetMarkerElements();
            foreach (ScaffoldElement scaffold in scaffoldTrack.GetScaffoldElements())
            {
                int start = Math.Min(scaffold.Mapping.GetIntStart(), scaffold.Mapping.GetIntEnd());
                int end = Math.Max(scaffold.Mapping.GetIntStart(), scaffold.Mapping.GetIntEnd());
                var connectors = new List<ScaffoldConnectorElement>();
                foreach (MarkerElement marker in markers.Where(m => m.Model.Left >= start && m.Model.Right <= end))
                {
                    float markerY = markerTrack.Y + marker.Y;
                    float scaffoldY = scaffoldTrack.Y + scaffold.Y;
                    var connector = new ScaffoldConnectorElement(new RectangleF(left, markerY, Math.Max(1, right - left), scaffoldY - markerY), marker)
                    {
                        IsVisible = false
                    };
                    AddChild(connector, CONNECTOR_Z_LEVEL);
                    connectors.Add(connector);
                }
                scaffoldConnectors[scaffold.Mapping.MappingId] = connectors;
            }
        }

        public void HideScafConnectors()
        {
            foreach (ScaffoldConnectorElement connector in scaffoldConnectors.Values.SelectMany(c => c))
            {
                connector.IsVisible = false;
            }
            Invalidate();
        }

        public void UnHideScafConnectors(NumId scaffoldMappingId)
        {
            if (scaffoldConnectors.TryGetValue(scaffoldMappingId, out List<ScaffoldConnectorElement> connectors))
            {
                foreach (ScaffoldConnectorElement connector in connectors)
                {
                    connector.IsVisible = true;
                }
                Invalidate();
            }
        }

        private void RemoveScaffoldConnectors()
        {
            foreach (ScaffoldConnectorElement connector in scaffoldConnectors.Values.SelectMany(c => c))
            {
                RemoveChild(connector);
            }
            scaffoldConnectors.Clear();
        }

        #endregion

        /// <summary>
        /// True when one plate shows a genetic map and the other a physical one, the pair whose
        /// links are drawn as heat maps.
        /// </summary>
        public static bool IsGenAnnotPlates(Plate plate1, Plate plate2)
        {
            MapType? t1 = plate1?.Model?.MapType;
            MapType? t2 = plate2?.Model?.MapType;
            return (t1 == Maps.MapType.Genetic && t2 == Maps.MapType.Physical)
                || (t1 == Maps.MapType.Physical && t2 == Maps.MapType.Genetic);
        }

        /// <summary>
        /// Closes the plate through its map stage, or on its own when it stands outside one.
        /// </summary>
        public void ClosePlate(bool animation, bool autoArrange)
        {
            if (DrawingControl is MapStage stage && MapItem != null)
            {
                stage.RemovePlate(PlateKey.KeyFromMapItem(MapItem), animation, autoArrange);
                return;
            }
            (Parent as BaseElement)?.RemoveChild(this);
            OnPlateClosed();
            Dispose();
        }

        /// <summary>
        /// Lets every track let go of the plate, then tells the listeners.
        /// </summary>
        public void OnPlateClosed()
        {
            foreach (Track track in GetTracks().ToList())
            {
                track.AfterPlateClosed(this);
            }
            PlateClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
