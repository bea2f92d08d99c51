/*
 * Hosts a vertical stack of collapsible track panels over one nucleotide range, and converts
 * between nucleotide positions and pixels using a base scale (PixPerNucUnzoomed, derived from the
 * width and SeqRange), a Zoom factor and a horizontal ScrollOffsetX. Mouse handlers drive
 * hovering, panning, panel resizing, drag-reordering, click-to-select, wheel and region zoom,
 * guide-based measuring and overlay fading. These handlers share state such as clickPoint,
 * panelUnderMouse, panelToResize and hairLineX. Paint walks the visible panels from top to bottom
 * and draws selection and zoom bands, the hairline and guides around each panel's own rendering,
 * then draws the track panel controller and the balloons on top. The Invalidate overloads record a
 * dirty rectangle per panel, which the next paint passes to each panel and then clears.
 * InitializeTracksPanel must run before painting or track-state handling, because the controller
 * and balloon helper it creates are used there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NorveRel.CommonModels;
using NorveRel.MultiMap;
using NorveRel.Tree;
using TorleNex.GraphicsDX;
using TorleNex.Menu;
using DevExpress.LookAndFeel;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using LandaNor.Balloon;
using LandaNor.Balloon.BalloonContainer;
using LandaNor.EngineLib;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using JetBrains.Annotations;
using Garvanor.Common;
using Garvanor.Common.Menu;
using Garvanor.Controls.Collapse.Overlay;
using Garvanor.Elements;
using Garvanor.Elements.Balloon.BalloonContainer;
using Garvanor.Elements.Collapse;
using Garvanor.Elements.SnpTranslation;
using Garvanor.Elements.TrackPanels;
using Garvanor.Elements.Tracks;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Properties;
using Garvanor.Tracks;
using Garvanor.Tracks.Colors;
using Garvanor.UserSettings;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Garvanor.Controls.Collapse
{
    public class CollapseContainerControl : XtraUserControl, IHasStatusText, ICrsContextMenuHost, ICrsContextMenuProvider
    {
        private const string SELECTION_GROUP_NAME = "Selection";
        /// <summary>
        /// Number of steps in the region zoom-in and zoom-out animations. Each step repaints
        /// synchronously and then sleeps 10 ms, so a full animation blocks the UI thread for at
        /// least about 160 ms.
        /// </summary>
        private const int N_ANIM_ITERATIONS = 16;
        public static readonly Brush SELECTION_BRUSH = Brushes.Yellow;
        public static readonly Brush ZOOM_REGION_BRUSH = Brushes.SkyBlue;
        public static readonly Pen ZOOM_REGION_PEN = Pens.Blue;

        public static readonly Pen SELECTION_PEN = new Pen(Color.FromArgb(0xFF, 0xDC, 0x00));

        public readonly CollapseBalloonContainer CollapseBalloonContainer;
        public readonly ColorSetGdi MarkerColorSet;
        public readonly AnnotColorSetGdi AnnotColorSet;
        private const int BETWEEN_PANELS_H = 1;
        /// <summary>
        /// Used as the X of every added panel, as a cursor threshold in MouseMove and MouseDown,
        /// and as the divisor that turns a wheel delta into zoom steps: a delta of 120 gives 4
        /// steps.
        /// </summary>
        public const int LEFT_PADDING = 30;
        private const int TOP_PADDING = 0;
        /// <summary>
        /// Upper limit for pixels per nucleotide. Wheel zoom-in stops growing once PixPerNuc
        /// reaches 15, and region zoom stops after the first step that pushes it past 15.
        /// </summary>
        private const int MAX_CHAR_SIZE = 15;
        /// <summary>
        /// Zoom multiplier for each wheel step. One notch runs 5 animation steps, so with one
        /// factor per step the zoom changes by 1.06^5, about 1.34.
        /// </summary>
        private const float ZOOM_FACTOR = 1.06f;
        /// <summary>
        /// Extra space kept below the last visible panel when Rearrange resizes the control.
        /// </summary>
        private const int BOTTOM_PADDING = 40;
        /// <summary>
        /// Horizontal padding added on both sides of the strip repainted when the hairline moves.
        /// </summary>
        public const int HAIRLINE_MARGIN = 10;
        public static readonly Color HAIRLINE_COLOR = Color.FromArgb(0x96, Color.Gray);
        private static readonly Pen hairPen = new Pen(HAIRLINE_COLOR);
        /// <summary>
        /// Panels in their vertical display order. Rearrange, Paint and hit-testing all walk this
        /// list, and drag-reordering changes the order by removing a node and inserting it again.
        /// </summary>
        private readonly LinkedList<CollapsePanel> panels;
        /// <summary>
        /// Per-panel area that needs repainting. The Invalidate overloads and
        /// UpdateHairLinePosition fill it, and Paint consumes and clears it, so a panel can be
        /// handed a dirty area larger than the clip rectangle.
        /// </summary>
        private readonly IDictionary<CollapsePanel, Rectangle> dirtyRectangles;
        /// <summary>
        /// Timer source for the overlay fade; DisposePanels disposes it.
        /// </summary>
        private readonly Pulsar pulsar;

        /// <summary>
        /// Created by InitializeTracksPanel, together with trackPanelController. Until then both
        /// are null, and the methods that null-check the controller do nothing.
        /// </summary>
        private BalloonHostHelper balloonHelper;
        private ITrackPanelController trackPanelController;
        private IContainer components;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IDictionary<NumId, GroupInfo> Groups { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal BarStaticItem StatusLabel { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UserSettingsManager UserSettingsManager { get; set; }

        /// <summary>
        /// Filtered again on every enumeration, so each Count(), First() or foreach re-walks the
        /// panel list and sees the current visibility.
        /// </summary>
        private IEnumerable<CollapsePanel> VisiblePanels => panels.Where(p => p.IsVisible);

        private Interval _seqRange;
        private int minimumHeight;
        /// <summary>
        /// Width of the dark strip on the left that holds the drag handles. Every pixel/nucleotide
        /// conversion treats x = 44 as the start of the sequence area, so local x equals global x
        /// minus 44.
        /// </summary>
        public const int SEQUENCE_AREA_X = 44;

        /// <summary>
        /// Mouse-down position in content coordinates (screen x minus ScrollOffsetX) while a button
        /// is held, and Empty otherwise. The pan, resize and resize-detection code use Empty to
        /// mean that no button is pressed.
        /// </summary>
        private Point64 clickPoint = Point64.Empty;

        /// <summary>
        /// Hairline position in control (global) pixels, which include the 44 px strip.
        /// </summary>
        private int hairLineX;

        /// <summary>
        /// Multiplier on PixPerNucUnzoomed. At 1 the whole SeqRange fits InnerWidth, and wheel
        /// zoom-out clamps the value back to 1.
        /// </summary>
        public double Zoom = 1d;
        /// <summary>
        /// While false, Rearrange returns at once. ExpandCollapsePanel clears it while it changes a
        /// panel's collapsed state.
        /// </summary>
        private bool handleRearrange = true;

        /// <summary>
        /// Setting an equal interval does nothing. Otherwise the scale is recomputed before
        /// SeqRangeChanged fires, so the panel handlers subscribed in AddPanel already see the new
        /// PixPerNucUnzoomed.
        /// </summary>
        public Interval SeqRange
        {
            get { return _seqRange; }
            set
            {
                if (Equals(_seqRange, value))
                {
                    return;
                }
                _seqRange = value;
                CalcScale();
                if (SeqRangeChanged != null)
                {
                    SeqRangeChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raising the minimum grows the control if it is shorter. Lowering it never shrinks the
        /// control, and Rearrange also keeps the height at or above this value.
        /// </summary>
        public int MinimumHeight
        {
            get
            {
                return minimumHeight;
            }
            set
            {
                if (minimumHeight == value)
                {
                    return;
                }

                minimumHeight = value;
                if (Height < minimumHeight)
                {
                    Height = minimumHeight;
                }
            }
        }

        /// <summary>
        /// Pixels available for the sequence: the control width minus the 44 px strip. A width of
        /// 1044 gives 1000.
        /// </summary>
        public int InnerWidth => Width - SEQUENCE_AREA_X;

        /// <summary>
        /// Reads and writes go straight to the selection controller, which owns both the current
        /// and the previous selection.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Interval SelectedSpan
        {
            get { return selectionController.Selection; }
            set { selectionController.Selection = value; }
        }

        [Description("The previously selected span")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Interval PreviousSelectedSpan => selectionController.PreviousSelection;

        public event EventHandler SequenceChanged;
        public event EventHandler SeqRangeChanged;
        public event EventHandler<HighlightedRangeChangedEventArgs> GrHighlightedRangeChanged;
        public event EventHandler<PositionEventArgs> PositionChanged;
        public event EventHandler<PositionEventArgs> PositionClicked;

        private string _sequence;

        /// <summary>
        /// Every set raises SequenceChanged, even when the value is the same, and drops the cached
        /// complement so DirectSequence computes it again.
        /// </summary>
        public string Sequence
        {
            get { return _sequence; }
            set
            {
                _sequence = value;
                ComplementSequence = null;
                if (SequenceChanged != null)
                {
                    SequenceChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// When true, Sequence holds the inverted strand and DirectSequence returns its complement.
        /// </summary>
        public bool IsSequenceLoadedInverted = false;
        public bool IsSequenceDaoNotAvailable { get; set; }
        public string ComplementSequence;

        /// <summary>
        /// Returns Sequence unchanged unless it was loaded inverted. In that case the complement is
        /// computed once and cached in ComplementSequence until Sequence is set again.
        /// </summary>
        public string DirectSequence
        {
            get
            {
                if (!IsSequenceLoadedInverted)
                {
                    return Sequence;
                }
                return ComplementSequence ?? (ComplementSequence = EvvoLia.Sequence.Dna.Complement(Sequence));
            }
        }

        /// <summary>
        /// Nucleotide shown at local x 0 while ScrollOffsetX is 0.
        /// </summary>
        public int NucOffset => SeqRange.Left;

        /// <summary>
        /// Pixels per nucleotide at Zoom 1, set by CalcScale. It stays 0 until a SeqRange with
        /// positive length is known.
        /// </summary>
        public double PixPerNucUnzoomed;

        public double PixPerNuc => PixPerNucUnzoomed * Zoom;

        public double NucPerPix => 1.0 / PixPerNuc;

        /// <summary>
        /// Horizontal shift of the content in pixels. LimitScrollOffsetX keeps it between -(content
        /// width - InnerWidth) and 0, so it is never positive.
        /// </summary>
        public long ScrollOffsetX { get; set; }

        /// <summary>
        /// Registered as an application message filter on MouseEnter and removed on MouseLeave, so
        /// it only sees messages while the pointer is over the control.
        /// </summary>
        private readonly ScrollMessageFilter filter;

        /// <summary>
        /// First nucleotide in view. With ScrollOffsetX -200, PixPerNuc 0.5 and NucOffset 1000 it
        /// is 200/0.5 + 1000 = 1400.
        /// </summary>
        private int VisibleStartNuc => (int) (-ScrollOffsetX/PixPerNuc + NucOffset);

        /// <summary>
        /// Last nucleotide in view. Continuing the example with InnerWidth 1000, it is 1400 +
        /// 1000*2 = 3400.
        /// </summary>
        private int VisibleLastNuc => (int) (VisibleStartNuc + (Width - SEQUENCE_AREA_X)*NucPerPix);

        public MapModel MapModel { get; internal set; }

        private bool inAnimation;

        /// <summary>
        /// Setting a new value raises AnimationStateChanged. Paint asks panels for high-quality
        /// rendering only while this is false.
        /// </summary>
        public bool InAnimation
        {
            get { return inAnimation; }
            set
            {
                if (inAnimation == value)
                {
                    return;
                }

                inAnimation = value;
                OnAnimationStateChanged();
            }
        }

        /// <summary>
        /// Nucleotide under the hairline, refreshed by CreatePositionArgument and by MoveHairline.
        /// </summary>
        public int HairlineNuc { get; private set; }

        public GarvanorContextMenu CrsContextMenu { get; private set; }

        public event EventHandler AnimationStateChanged;

        /// <summary>
        /// Wires the wheel handler, the pan/resize controller and the selection and zoom
        /// controllers. InitializeComponent attaches the remaining event handlers, and lastTop is
        /// read afterwards as the baseline for LocationChanged. The track panel controller is not
        /// created here; InitializeTracksPanel creates it.
        /// </summary>
        public CollapseContainerControl()
        {
            UserSettingsManager = Hades.Get<UserSettingsManager>();
            myToolTip = new MyToolTip();
            ContextMenu = null;
            snpTranslationGenes = null;
            snpTranslationRegion = null;
            snpCdsRegion = null;
            pulsar = new Pulsar();
            minimumHeight = 0;
            panels = new LinkedList<CollapsePanel>();
            dirtyRectangles = new Dictionary<CollapsePanel, Rectangle>();
            InitializeComponent();
            lastTop = Top;
            MouseWheel += CollapseContainerControl_MouseWheel;
            CollapseBalloonContainer = new CollapseBalloonContainer {Parent = this};
            // Overlays start fully opaque.
            overlayAlpha = 255;
            isOverlayFading = true;
            filter = new ScrollMessageFilter(this);
            // Pan and Squeeze from this controller drive horizontal panning and panel-height
            // dragging.
            panResizeController = new PanResizeController(true, 5, this);
            panResizeController.Pan += panResizeController_Pan;
            panResizeController.Squeeze += panResizeController_Squeeze;
            ContainerDefaultCursor = Cursors.Default;
            ClickCursor = Cursors.Hand;
            Guides = new List<Guide>();
            selectionController = new CollapseSelectionController(this);
            selectionController.SelectionChanged += SelectionController_SelectionChanged;
            zoomController = new CollapseZoomController(this);
            zoomController.ZoomRequested += ZoomController_ZoomRequested;
            // Repaints when a zoom-region drag starts or ends, so the blue band appears or
            // disappears.
            zoomController.IsUserDraggingChanged += (s, e) => Refresh();
            MarkerColorSet = new ColorSetGdi(512);
            AnnotColorSet = new AnnotColorSetGdi(512);
        }

        private void ZoomController_ZoomRequested(object sender, ZoomRegionEventArgs e)
        {
            DoZoom(e.ZoomRegionNucs);
        }

        /// <summary>
        /// A region with no orientation means zoom all the way out; any oriented region is zoomed
        /// into.
        /// </summary>
        private void DoZoom(Interval zoomRegion)
        {
            if (zoomRegion.Ori == ORI.NO)
            {
                ZoomOutOfRegion();
            }
            else
            {
                ZoomIntoRegion(zoomRegion);
            }
        }

        /// <summary>
        /// Forwards the new selection to listeners and rebuilds the balloon, which shows the
        /// selection length while the user drags.
        /// </summary>
        private void SelectionController_SelectionChanged(object sender, EventArgs e)
        {
            GrHighlightedRangeChanged?.Invoke(this, new HighlightedRangeChangedEventArgs(selectionController.Selection));
            RedrawBalloon();
        }

        public IEnumerable<TrackModel> GetVisibleTrackModels()
        {
            return VisiblePanels.Select(vp => vp.Model);
        }

        /// <summary>
        /// Does nothing before InitializeTracksPanel has run or when model is null. Otherwise it
        /// marks the track busy by name and repaints the controller's area.
        /// </summary>
        public void SetTrackPanelBusy(TrackModel model, bool busy)
        {
            if (trackPanelController == null || model == null)
            {
                return;
            }

            trackPanelController.SetTrackBusy(model.Name, busy);
            Invalidate(trackPanelController.ScreenRect);
        }

        #region Track resizing code
        private int lastTop;

        /// <summary>
        /// Runs while a panel edge is dragged. The new height is the height at mouse-down plus the
        /// vertical drag distance, e.g. 120 + (250 - 200) = 170. Collapsed or non-expandable panels
        /// are ignored, and Rearrange runs only when UpdateHeight reports a change.
        /// </summary>
        void panResizeController_Squeeze(object sender, MouseEventArgs e)
        {
            if (clickPoint.IsEmpty)
            {
                return;
            }

            if (panelToResize == null || !panelToResize.CanExpand || panelToResize.IsCollapsed)
            {
                return;
            }

            var newHeight = panelHbeforeResize + e.Y - clickPoint.Y;
            Cursor = Cursors.SizeNS;
            if (panelToResize.UpdateHeight((int)newHeight))
            {
                Rearrange();
            }
        }
        #endregion

        #region Left pan
        /// <summary>
        /// Pans while a button is held. clickPoint stores the press x minus the scroll offset, so
        /// setting ScrollOffsetX to e.X - clickPoint.X keeps the grabbed content under the cursor.
        /// A press at x 300 with offset -100 stores 400, and moving to 350 gives offset -50.
        /// Selection and zoom-region drags take priority over panning.
        /// </summary>
        void panResizeController_Pan(object sender, MouseEventArgs e)
        {
            if (clickPoint.IsEmpty)
            {
                return;
            }
            if (selectionController.IsUserDragging || zoomController.IsUserDragging)
            {
                return;
            }
            ScrollOffsetX = e.X - clickPoint.X;
            LimitScrollOffsetX();
            Invalidate();
        }
        #endregion

        #region IHasStatusText members
        /// <summary>
        /// Empty or null text shows "Ready"; without a status label nothing happens.
        /// </summary>
        public void SetStatusText(string text)
        {
            if (StatusLabel != null)
            {
                StatusLabel.Caption = string.IsNullOrEmpty(text) ? "Ready" : text;
            }
        }
        #endregion

        /// <summary>
        /// Returning the current display location means that focusing a child control does not
        /// change this control's scroll position.
        /// </summary>
        protected override Point ScrollToControl(Control activeControl)
        {
            return DisplayRectangle.Location;
        }

        #region TrackPanel controller
        /// <summary>
        /// Builds the track panel's node list from every panel model, marking as shown only the
        /// tracks whose panel is visible. The GC-content node is then moved ahead of all others: if
        /// its order is 5 and the smallest order is 3, it becomes 2; if it already holds the
        /// smallest order it is left as is. Only the first GC-content node is checked.
        /// </summary>
        public void CreateNodesForTrackPanel()
        {
            var tracks = panels.Select(panel => panel.Model).ToList();
            var panelNames = tracks.Where(model => panels.Any(panel => panel.Name.Equals(model.Name) && panel.IsVisible))
                .Select(model => model.Name).ToList();
            var nodes = TrackPanelUtils.CreateTrackPanelNodeInfoList(tracks, Groups, panelNames);

            var smallestSortingOrderNumber = int.MaxValue;
            foreach (var node in nodes)
            {
                if (node.OrderNo < smallestSortingOrderNumber)
                {
                    smallestSortingOrderNumber = node.OrderNo;
                }
            }

            foreach (var node in nodes)
            {
                if (node.TrackName.Equals("GC-content"))
                {
                    if (node.OrderNo == smallestSortingOrderNumber)
                    {
                        break;
                    }

                    node.OrderNo = smallestSortingOrderNumber - 1;
                    break;
                }
            }

            trackPanelController.AddNodes(nodes);
            Invalidate(trackPanelController.ScreenRect);
        }

        /// <summary>
        /// Clears the highlight on the panels of the previously highlighted track and sets it on
        /// the panels of the new one, matching panels by name. Every matching panel is repainted,
        /// even when its flag did not change.
        /// </summary>
        private void TrackPanelController_HighlightTrackChanged(object sender, HighlightedTrackChangedEventArgs e)
        {
            if (e.OldHighlightedTrack != null)
            {
                foreach (var newHighlightCandidatePanel in
                    panels.Where(p => p.Name == e.OldHighlightedTrack.TrackName))
                {
                    if (newHighlightCandidatePanel.IsHighlighted)
                    {
                        newHighlightCandidatePanel.IsHighlighted = false;
                    }

                    newHighlightCandidatePanel.Invalidate();
                }
            }

            if (e.NewHighlightedTrack != null)
            {
                foreach (var newHighlightCandidatePanel in
                    panels.Where(p => p.Name == e.NewHighlightedTrack.TrackName))
                {
                    if (!newHighlightCandidatePanel.IsHighlighted)
                    {
                        newHighlightCandidatePanel.IsHighlighted = true;
                    }

                    newHighlightCandidatePanel.Invalidate();
                }
            }
        }

        /// <summary>
        /// Only hides panels. Tracks that the user settings mark as not visible for the current map
        /// item are switched off, and the others keep their state. Panels without a name are
        /// skipped. Rearrange runs even when nothing changed.
        /// </summary>
        public void HideHiddenPanels()
        {
            foreach (var panel in panels)
            {
                if (MapModel != null && MapModel.MapItem != null && !string.IsNullOrEmpty(panel.Name) &&
                    !UserSettingsManager.IsTrackVisible(MapModel.MapItem, panel.Name, false))
                {
                    panel.IsVisible = false;
                }
            }

            Rearrange();
        }

        /// <summary>
        /// Applies visibility changes from the track panel. A panel shown for the first time is
        /// initialised with its model. The layout is then rebuilt once, and the new visibility is
        /// saved to the user settings for the current map item.
        /// </summary>
        private void TrackPanelController_TrackStateChanged(object sender, TrackStateChangedEventArgs e)
        {
            ICollection<TrackVisibilityInfo> changedTracks = e.ChangedTracks;
            if (changedTracks == null || changedTracks.Count <= 0)
            {
                return;
            }

            foreach (var track in changedTracks)
            {
                foreach (var panel in panels.Where(p => p.Name == track.TrackName))
                {
                    panel.IsVisible = track.NewVisibility;
                    if (!panel.Initialized && panel.IsVisible)
                    {
                        panel.Init(panel.Model);
                    }
                }
            }

            Rearrange();
            if (MapModel?.MapItem != null)
            {
                foreach (var track in changedTracks)
                {
                    UserSettingsManager.SetTrackVisibility(MapModel.MapItem, track.TrackName,
                        track.NewVisibility, false);
                }
            }

        }
        #endregion

        #region Mouse wheeling
        /// <summary>
        /// Shift+wheel, or the wheel over the left strip, is left to other handlers. Otherwise the
        /// event is marked handled and the zoom is animated in 5 repaint steps of 20 ms each.
        /// </summary>
        private void CollapseContainerControl_MouseWheel(object sender, MouseEventArgs e)
        {
            if ((Control.ModifierKeys & Keys.Shift) != 0 || (e.X <= SEQUENCE_AREA_X))
            {
                return;
            }

            if (e is HandledMouseEventArgs handledMouseEventArgs)
            {
                handledMouseEventArgs.Handled = true;
            }
            // In speed-sensitive mode each animation step applies |Delta/30| zoom factors. A
            // standard delta of 120 gives 4, so one notch zooms by 1.06^20, about 3.2, instead of
            // 1.06^5.
            var mouseWheelStep = 1;
            if (AbstractBaseElement.IsMouseWheelSpeedSensitive)
            {
                mouseWheelStep = Math.Abs(e.Delta/LEFT_PADDING);
            }

            InAnimation = true;
            for (var i = 0; i < 5; i++)
            {
                var oldZoom = Zoom;
                if (e.Delta > 0)
                {
                    for (var j = 0; j < mouseWheelStep; j++)
                    {
                        // Zoom-in stops growing once PixPerNuc reaches MAX_CHAR_SIZE. The break
                        // leaves only the inner loop, so the remaining outer steps still
                        // reposition and repaint.
                        if (PixPerNuc < MAX_CHAR_SIZE)
                        {
                            Zoom *= ZOOM_FACTOR;
                        }
                        else
                        {
                            InAnimation = false;
                            break;
                        }
                    }
                }
                else
                {
                    for (var j = 0; j < mouseWheelStep; j++)
                    {
                        // Zoom-out never goes below 1, where the whole SeqRange fits InnerWidth.
                        Zoom /= ZOOM_FACTOR;
                        if (Zoom <= 1.0)
                        {
                            Zoom = 1.0;
                            InAnimation = false;
                            break;
                        }
                    }
                }
                // Keeps the nucleotide under the mouse in place. With the mouse at local x 100,
                // ScrollOffsetX 0 and zoom going from 1 to 1.06, the new offset is (100*(1 - 1.06)
                // + 1.06*0)/1 = -6, so the content that was at local x 100 stays under the
                // pointer.
                ScrollOffsetX = (long) (((e.X - SEQUENCE_AREA_X)*(oldZoom - Zoom) + Zoom*ScrollOffsetX)/oldZoom);

                LimitScrollOffsetX();
                Refresh();
                // Refresh paints synchronously and the sleep paces the steps; the whole animation
                // runs on the UI thread.
                Thread.Sleep(20);
            }
            InAnimation = false;
            UpdateBalloon(panelUnderMouse, e.Location);

            // Once the zoom has settled, the GC panel's cached bitmap is invalidated and the
            // control is repainted.
            var gcPanel = panels.OfType<CollapseGcPanel>().FirstOrDefault();
            if (gcPanel != null)
            {
                gcPanel.InvalidateBitmap();
                Refresh();
            }
        }
        #endregion

        #region Panels
        /// <summary>
        /// Scales the full SeqRange to InnerWidth at zoom 1: 1000 px over 50,000 nucleotides gives
        /// 0.02 px per nucleotide. A null or empty range keeps the previous scale.
        /// </summary>
        private void CalcScale()
        {
            if (SeqRange != null && SeqRange.Length > 0)
            {
                PixPerNucUnzoomed = ((double) InnerWidth)/SeqRange.Length;
            }
        }

        /// <summary>
        /// Inserts the panel at the end, or directly after an existing panel (after must already be
        /// in the list), lays out, and subscribes the panel to sequence and range changes. The
        /// scale is computed here if it is still 0. When the panel's model reports that its
        /// external file changed, the panel is removed from the list.
        /// </summary>
        public void AddPanel(CollapsePanel panel, CollapsePanel after = null)
        {
            panel.X = LEFT_PADDING;
            panel.Width = Width;
            if (after == null)
            {
                panels.AddLast(panel);
            }
            else
            {
                var nodeAfter = panels.Find(after);
                panels.AddAfter(nodeAfter, panel);
            }
            Rearrange();
            panel.ParentContainer = this;
            SequenceChanged += panel.SequenceChangedHandler;
            SeqRangeChanged += panel.SeqRangeChangedHandler;

            if (PixPerNucUnzoomed == 0.0)
            {
                CalcScale();
            }

            // Subscribe to the events of the track model.
            if (panel.Model != null)
            {
                panel.Model.WhenExternalFileChanged(delegate { RemovePanel(panel); });
            }
        }

        /// <summary>
        /// De-couple this panel from the container.
        /// It does not dispose of the panel.
        /// </summary>
        public void RemovePanel(CollapsePanel panel)
        {
            // Only removes the list entry. The SequenceChanged and SeqRangeChanged subscriptions
            // made in AddPanel stay in place, and no Rearrange follows.
            panels.Remove(panel);
        }

        /// <summary>
        /// A width change alters InnerWidth, so the zoom-1 scale is recomputed before the panels
        /// are resized.
        /// </summary>
        private void CollapseContainerControl_SizeChanged(object sender, EventArgs e)
        {
            CalcScale();

            foreach (var panel in panels)
            {
                panel.Width = Width - LEFT_PADDING;
                panel.SizeChanged();
            }
        }
        #endregion

        #region Rearranging
        /// <summary>
        /// Stacks the visible panels from y 0 with one pixel between them: heights 50 and 30 give Y
        /// 0 and 51, and a next y of 82. While no panel is being resized, the height becomes the
        /// largest of MinimumHeight, that next y plus 40, and the track panel height. The union of
        /// the old and new bounds is invalidated, so a shrink also repaints the vacated area.
        /// </summary>
        public void Rearrange()
        {
            if (!handleRearrange)
            {
                return;
            }
            var y = 0;
            foreach (var panel in VisiblePanels)
            {
                panel.Y = y;
                y = panel.Bottom + 1;
            }

            var rect = new Rectangle(0, 0, Width, Height);
            if (panelToResize == null)
            {
                Height = Math.Max(minimumHeight, Math.Max(y + BOTTOM_PADDING, (trackPanelController == null) ? 0 : trackPanelController.ScreenRect.Height));
            }
            rect = Rectangle.Union(rect, new Rectangle(0, 0, Width, Height));
            Invalidate(rect);
        }
        #endregion

        #region Mouse events handling
        /// <summary>
        /// Picks one tooltip in priority order: display-mode icon, drag handle in the left strip,
        /// scaling overlay, then the resize edge of a panel whose height can vary; otherwise the
        /// tooltip is cleared. The old tooltip area is invalidated before it moves where needed.
        /// The balloon update comes last because balloons are hidden while a tooltip is shown.
        /// </summary>
        private void HandleTooltip(MouseEventArgs e)
        {
            if (HighlightedIcon != null)
            {
                if (myToolTip.TooltipText.Length > 0)
                {
                    Invalidate(myToolTip.GetDirtyRect());
                }

                myToolTip.TooltipText = "Display Mode: " + HighlightedIcon.Name;
                myToolTip.SetPosition(new Point(e.X, e.Y + 25));
                Invalidate(myToolTip.GetDirtyRect());
            }
            else if (panelUnderMouse != null && e.X < SEQUENCE_AREA_X)
            {
                Invalidate(myToolTip.GetDirtyRect());
                myToolTip.TooltipText = "Drag the handle to change position of the '" + panelUnderMouse.Name + "' track";
                myToolTip.SetPosition(new Point(e.X, e.Y + 25));
                Invalidate(myToolTip.GetDirtyRect());
            }
            else if (panelUnderMouse != null && panelUnderMouse.IsPanelScalingOverlayHit(e.Location) && panelUnderMouse.PanelScalingEnabled)
            {
                myToolTip.TooltipText =
                    "Drag the edge of the panel while the mouse is over this icon to change the height of the track and its elements.";
                myToolTip.SetPosition(new Point(e.X, e.Y + 25));
                Invalidate(myToolTip.GetDirtyRect());
            }
            else if (panelToResize != null && panelToResize.MinHeight != panelToResize.MaxHeight)
            {
                var text = "Drag the edge of the panel to change the track height.";
                if (panelToResize.PanelScalingEnabled)
                {
                    text += " Hold down CTRL while dragging to change the elements' height as well.";
                }
                myToolTip.TooltipText = text;
                myToolTip.SetPosition(new Point(e.X, e.Y + 25));
                Invalidate(myToolTip.GetDirtyRect());
            }
            else
            {
                if (myToolTip.TooltipText.Length > 0)
                {
                    myToolTip.TooltipText = string.Empty;
                    Invalidate(myToolTip.GetDirtyRect());
                }
            }

            UpdateBalloon(panelUnderMouse, e.Location);
        }

        /// <summary>
        /// The first call of a drag picks the panel under the mouse, wraps it in a PanelInHand that
        /// follows the pointer, and hides its track so it leaves the layout. Every call moves the
        /// floating panel, finds the panel it would drop after, and invalidates the insertion
        /// markers at the old and new places.
        /// </summary>
        private void HandlePanelDragging(Point mousePos)
        {
            if (panelInHand == null)
            {
                grabPanel = VisiblePanels.FirstOrDefault(p => p.IsHit(mousePos));
                if (grabPanel != null)
                {
                    panelInHand = new PanelInHand(grabPanel);
                    Invalidate(panelInHand.ScreenRect);
                    Cursor = Cursors.SizeNS;
                    if (grabPanel.IsVisible)
                    {
                        ShowHidePanel(grabPanel, false);
                    }
                }
            }

            // Try finding something after it
            if (panelInHand != null)
            {
                Invalidate(panelInHand.DirtyRect);
                panelInHand.Y = mousePos.Y;
                Invalidate(panelInHand.DirtyRect);
            }

            // Null means the drop would go to the top.
            var newPanelAfter = FindPlaceForTrack(mousePos.Y);

            // Did it move? Must refresh old rectangle
            if (!ReferenceEquals(newPanelAfter, panelAfter))
            {
                if (panelAfter != null)
                {
                    Invalidate(new Rectangle(0, panelAfter.Bottom - 5, Width, panelAfter.Bottom + 5));
                }
                else
                {
                    Invalidate(new Rectangle(0, 0, Width, 5));
                }
            }

            panelAfter = newPanelAfter;

            if (panelAfter == null)
            {
                // At the top
                Invalidate(new Rectangle(0, 0, Width, 5));
            }
            else
            {
                // Somewhere in the middle or at the end                
                Invalidate(new Rectangle(0, panelAfter.Bottom - 5, Width, panelAfter.Bottom + 5));
            }
        }

        /// <summary>
        /// Pushes the current shown or hidden state to every panel, including hidden ones.
        /// </summary>
        private void UpdateOverlays()
        {
            foreach (var panel in panels)
            {
                panel.UpdateOverlay(isOverlayShown);
            }
        }

        /// <summary>
        /// Clamps the offset to [-(SeqRange.Length*PixPerNuc - InnerWidth), 0]. At 0.04 px per
        /// nucleotide, 50,000 nucleotides make 2000 px of content, so with InnerWidth 1000 the
        /// offset stays between -1000 and 0. At zoom 1 it is forced to 0.
        /// </summary>
        private void LimitScrollOffsetX()
        {
            // Either show the sequence, or if it is zoomed out, show as much as possible, but do not
            // show areas outside the sequence
            if (ScrollOffsetX > 0)
            {
                ScrollOffsetX = 0;
            }
            ScrollOffsetX = Math.Max(ScrollOffsetX, (long) -(SeqRange.Length*PixPerNuc - (Width - SEQUENCE_AREA_X)));
        }

        /// <summary>
        /// Converts the hairline pixel to a nucleotide and stores it in HairlineNuc. LocalPosition
        /// is relative to SeqRange.Left. PositionLength is the truncated number of nucleotides per
        /// pixel: 50 at 0.02 px per nucleotide, and 0 once a nucleotide is wider than a pixel.
        /// </summary>
        public PositionEventArgs CreatePositionArgument(MouseButtons mouseButton = MouseButtons.None)
        {
            HairlineNuc = FromLocalXtoModel(hairLineX - SEQUENCE_AREA_X);
            return new PositionEventArgs
            {
                GlobalPosition = HairlineNuc,
                LocalPosition = HairlineNuc - NucOffset,
                PositionLength = (int) (1.0/PixPerNuc),
                MouseButton = mouseButton
            };
        }

        /// <summary>
        /// Returns the part of this control visible in a scrollable parent, as a vertical range in
        /// this control's coordinates. Returns null when the parent is not an
        /// XtraScrollableControl, in which case Paint draws every panel.
        /// </summary>
        private Interval GetVerticalScreenBounds()
        {
            if (!(Parent is XtraScrollableControl scrollableParent))
            {
                return null;
            }

            return new Interval(scrollableParent.VerticalScroll.Value,
                scrollableParent.VerticalScroll.Value + scrollableParent.Height);
        }

        /// <summary>
        /// Draws in layers. First the left strip gradient; then, for each visible panel, the
        /// selection and zoom bands, the panel itself and the hairline segment in the gap above it;
        /// then the bands and hairline below the last panel, the guides, the measure label, either
        /// the drag marker or the tooltip, and the balloons. The track panel controller is drawn
        /// last.
        /// </summary>
        private void CollapseContainerControl_Paint(object sender, PaintEventArgs e)
        {
            if (DesignMode)
            {
                return;
            }

            var graphics = e.Graphics;
            using (var brush = new LinearGradientBrush(new Point(0, 0),
                new Point(SEQUENCE_AREA_X, 0), Color.DimGray, Color.Black))
            {
                graphics.FillRectangle(brush, 0, 0, SEQUENCE_AREA_X, Height);
            }

            var zoomRegionPresent = false;
            var zoomRegionPix = new Interval();
            var zoomRegionNuc = new Interval();

            if (zoomController.IsUserDragging)
            {
                zoomRegionPresent = true;
                zoomRegionPix = zoomController.ZoomPixRegion;
                zoomRegionNuc = zoomController.ZoomNucRegion;
            }
            // x tracks the bottom of the previous panel plus one, which is where the next gap
            // starts.
            var x = 0;
            var verticalPixelSpan = GetVerticalScreenBounds();

            // Shared by every panel; only HairLinePoint and DirtyRectangle change per panel inside
            // the loop.
            var paintRequest = new ColPanelPaintRequest(graphics, e.ClipRectangle)
            {
                HairPen = hairPen,
                HairLinePoint = new Point(hairLineX, 0),
                SelectedSpanNucs = SelectedSpan,
                DirtyRectangle = e.ClipRectangle,
                VerticalPixelSpan = verticalPixelSpan,
                PixPerNuc = PixPerNuc,
                NucPerPix = NucPerPix,
                ScrollOffsetX = ScrollOffsetX,
                NucOffset = NucOffset,
                FirstVisibleNuc = VisibleStartNuc,
                LastVisibleNuc = VisibleLastNuc,
                OverlayAlpha = overlayAlpha,
                AlwaysShowOrf = Properties.Settings.Default.AlwaysShowOrf,
                HighQualityMode = !InAnimation,
                ZoomSpanNucs = zoomRegionNuc,
                ZoomSpanPix = zoomRegionPix
            };

            // Converts the selection to pixels with an exclusive right end (Right + 1), so a
            // one-nucleotide selection still has width: at 2 px per nucleotide, 100..100 spans 2
            // px. Both ends are clamped to start at the sequence area. A span wholly left of the
            // view, or starting beyond 100000 px, becomes an empty interval.
            var showSelection = SelectedSpan.IsValid;
            if (showSelection)
            {
                var spanGlobalWidthMax = 100000;
                var spanNucs = paintRequest.SelectedSpanNucs;
                var leftPixPos = FromModelToGlobalX(spanNucs.Left);
                var rightPixPos = Math.Max(SEQUENCE_AREA_X, FromModelToGlobalX(spanNucs.Right + 1));
                leftPixPos = Math.Max(SEQUENCE_AREA_X, leftPixPos);
                if (rightPixPos <= 0 || leftPixPos > spanGlobalWidthMax)
                {
                    paintRequest.SelectedSpanPix = new Interval(0, 0);
                }
                else
                {
                    paintRequest.SelectedSpanPix = new Interval(leftPixPos, rightPixPos);
                }
            }

            // In measure mode the hairline snaps to whichever edge of the element under the mouse
            // is nearer, and it is drawn red. For example, a hairline at 1040 over element
            // 1000..1100 snaps to 1000.
            if (MeasureFeaturesMode)
            {
                var ielement = ElementUndermouse;
                if (ielement != null)
                {
                    var nucPos = GetHairLinePos();
                    var distStart = Math.Abs(nucPos - ielement.NucSpan.Left);
                    var distStop = Math.Abs(nucPos - ielement.NucSpan.Right);
                    hairLineX = FromModelToLocalX(distStart < distStop ? ielement.NucSpan.Left : ielement.NucSpan.Right) + SEQUENCE_AREA_X;
                }
                paintRequest.HairPen = Pens.Red;
            }

            // Panels outside the parent's visible vertical range are skipped without painting.
            foreach (var panel in VisiblePanels)
            {
                if (verticalPixelSpan != null)
                {
                    var panelRect = panel.ScreenRect;
                    var visibleInterval = new Interval(panelRect.Top, panelRect.Bottom);
                    if (!verticalPixelSpan.Touches(visibleInterval))
                    {
                        continue;
                    }
                }

                paintRequest.HairLinePoint = new Point(hairLineX, 0);
                Rectangle dirtyRect;
                // The panel receives the union of the clip rectangle and the area recorded for it,
                // so it can redraw beyond the clip.
                if (dirtyRectangles.TryGetValue(panel, out dirtyRect))
                {
                    paintRequest.DirtyRectangle = Rectangle.Union(e.ClipRectangle, dirtyRect);
                }
                else
                {
                    paintRequest.DirtyRectangle = e.ClipRectangle;
                }

                var panelBottom = panel.Bottom + 1;
                // When the panel renders its own selection, only the gap above it is filled here.
                // Otherwise the band covers the gap and the panel and gets an outline.
                if (showSelection)
                {
                    var selection = paintRequest.SelectedSpanPix.SafeInterval();
                    if (selection == null)
                    {
                        return;
                    }

                    if (selection.Length > 0)
                    {
                        if (!panel.RenderCustomSelection(paintRequest))
                        {
                            graphics.FillRectangle(SELECTION_BRUSH, selection.Left, x,
                                selection.Length, panelBottom - x + 1);
                            graphics.DrawRectangle(SELECTION_PEN, selection.Left, x, selection.Length - 1,
                                panelBottom - x + 1);
                        }
                        else
                        {
                            graphics.FillRectangle(SELECTION_BRUSH, selection.Left, x, selection.Length, panel.Y - x + 1);
                        }
                    }
                }
                // Same layering as the selection, for the region being dragged out for a zoom.
                if (zoomRegionPresent)
                {
                    var zoomPixInterval = paintRequest.ZoomSpanPix.SafeInterval();
                    if (zoomPixInterval == null)
                    {
                        return;
                    }

                    if (zoomPixInterval.Length > 0)
                    {
                        if (!panel.RenderCustomZoomRegion(paintRequest))
                        {
                            graphics.FillRectangle(ZOOM_REGION_BRUSH, zoomPixInterval.Left, x,
                                zoomPixInterval.Length, panelBottom - x + 1);
                            graphics.DrawRectangle(ZOOM_REGION_PEN, zoomPixInterval.Left, x, zoomPixInterval.Length - 1,
                                panelBottom - x + 1);
                        }
                        else
                        {
                            graphics.FillRectangle(ZOOM_REGION_BRUSH, zoomPixInterval.Left, x,
                                zoomPixInterval.Length, panel.Y - x + 1);
                        }
                    }
                }

                panel.Render(paintRequest);
                // Here the hairline is drawn only across the gap above the panel; the panel itself
                // receives the hairline point and pen in the request.
                graphics.DrawLine(hairPen, hairLineX, x, hairLineX, panel.Y);
                x = panelBottom;
            }

            // Below the last panel, the bands and the hairline run down to the control's bottom.
            if (showSelection)
            {
                var interval = paintRequest.SelectedSpanPix.SafeInterval();
                if (interval.Length > 0)
                {
                    graphics.FillRectangle(SELECTION_BRUSH, interval.Left, x,
                        interval.Length, Height - x + 1);
                    graphics.DrawRectangle(SELECTION_PEN, interval.Left, x, interval.Length - 1,
                        Height - x + 1);
                }
            }

            if (zoomRegionPresent)
            {
                var interval = paintRequest.ZoomSpanPix.SafeInterval();
                if (interval.Length > 0)
                {
                    graphics.FillRectangle(ZOOM_REGION_BRUSH, interval.Left, x,
                        interval.Length, Height - x + 1);
                    graphics.DrawRectangle(ZOOM_REGION_PEN, interval.Left, x, interval.Length - 1,
                        Height - x + 1);
                }
            }

            graphics.DrawLine(hairPen, hairLineX, x, hairLineX, Height);

            // Guides are black vertical lines, drawn only when their nucleotide is in view.
            foreach (var guide in Guides)
            {
                if (guide.Position >= VisibleStartNuc && guide.Position <= VisibleLastNuc)
                {
                    var globalX = FromModelToGlobalX(guide.Position);
                    graphics.DrawLine(Pens.Black, new Point(globalX, 0), new Point(globalX, Height));
                }
            }
            RenderMeasure(graphics);

            // While a panel is dragged, a red line with an arrowhead at the panel padding marks
            // the insertion point (y 0 for the top), and the floating panel is drawn. The tooltip
            // is not drawn during a drag.
            if (panelInHand != null)
            {
                var gripX = LEFT_PADDING;
                var panelAfterY = 0;
                if (panelAfter != null)
                {
                    panelAfterY = panelAfter.Bottom;
                }

                using (var gripPen = new Pen(Color.Red, 3))
                {
                    graphics.DrawLine(new Pen(Color.Red, 5), gripX, panelAfterY, Width, panelAfterY);
                    graphics.DrawLine(gripPen, gripX - 5, panelAfterY - 5, gripX, panelAfterY);
                    graphics.DrawLine(gripPen, gripX - 5, panelAfterY + 5, gripX, panelAfterY);
                }

                panelInHand.Render(e.Graphics);
            }
            else
            {
                myToolTip.Render(graphics);
            }

            if (CollapseBalloonContainer.IsVisible)
            {
                CollapseBalloonContainer.Render(e);
            }

            // This paint has consumed the dirty rectangles, so later invalidations start fresh.
            dirtyRectangles.Clear();
            if (trackPanelController != null)
            {
                trackPanelController.Render(e.Graphics);
            }

            // balloonHelper is read without a null check, so InitializeTracksPanel must have run
            // before the first paint.
            if (balloonHelper.Balloon != null)
            {
                balloonHelper.Balloon.Render(e);
            }
        }

        /// <summary>
        /// Returns the visible panel whose bottom is closest to y, or null for the top position.
        /// With panels at 0..50 and 51..100, y 10 is 40 from the first bottom but 10 from the top,
        /// so the result is null; y 45 returns the first panel. With one or no visible panel the
        /// answer is always the top.
        /// </summary>
        [CanBeNull]
        private CollapsePanel FindPlaceForTrack(int y)
        {
            if (VisiblePanels.Count() <= 1)
            {
                return null;
            }

            var panelAfterPlaceHolder =
                VisiblePanels.OrderBy(p => Math.Abs(p.ScreenRect.Bottom - y)).First();

            // Abort if the moved panel is closer to the top than to the panel under the mouse.
            if (Math.Abs(y - panelAfterPlaceHolder.Bottom) >
                Math.Abs(y - VisiblePanels.First().Y))
            {
                return null;
            }

            return panelAfterPlaceHolder;
        }
        #endregion

        #region Paint helper methods
        /// <summary>
        /// Fills the busy area between the local pixels of the range ends over the element's full
        /// height; the right end is inclusive, hence the + 1.
        /// </summary>
        public void RenderBusyRange(Graphics g, IHasBusyRange element, Interval busyRange)
        {
            var rect = element.ScreenRect;

            var busyStart = FromModelToLocalX(busyRange.Left);
            var busyEnd = FromModelToLocalX(busyRange.Right);

            g.FillConstructionRectangle(new Rectangle(busyStart, 0,
                busyEnd - busyStart + 1, rect.Height));
        }

        /// <summary>
        /// Lane version: adds the lane's screen offset to both ends and starts at the lane's top,
        /// so the rectangle is placed in the lane's screen position rather than at y 0.
        /// </summary>
        public void RenderBusyRange(Graphics g, CollapseLane lane, Interval busyRange)
        {
            var rect = lane.ScreenRect;

            var busyStart = FromModelToLocalX(busyRange.Left) + lane.ScreenOffset.X;
            var busyEnd = FromModelToLocalX(busyRange.Right) + lane.ScreenOffset.X;

            g.FillConstructionRectangle(new Rectangle(busyStart, rect.Top,
                busyEnd - busyStart + 1, rect.Height));
        }
        #endregion

        #region Overlays
        /// <summary>
        /// True while the panel overlays are shown; overlayAlpha holds their opacity, 255 when
        /// fully shown and lowered during the fade.
        /// </summary>
        private bool isOverlayShown;
        private int overlayAlpha;
        public OverlayIcon HighlightedIcon;
        private readonly MyToolTip myToolTip;
        private readonly PanResizeController panResizeController;
        /// <summary>
        /// Cached result of PrepareForTranslation. ClearTranslationRegion nulls all three, which
        /// forces a rebuild on the next call.
        /// </summary>
        private IList<GeneCoordsInfo> snpTranslationGenes;
        private Interval snpTranslationRegion;
        private Interval snpCdsRegion;
        private readonly CollapseSelectionController selectionController;
        /// <summary>
        /// True while a fade may still hide the overlays; the fade handler ignores samples once it
        /// is false.
        /// </summary>
        private bool isOverlayFading;
        private bool isAttached;

        private CollapsePanel focusedPanel;

        /// <summary>
        /// Leaving the control resets all hover state (element highlights, icon, overlays,
        /// translation cache and balloon) and removes the scroll message filter added on
        /// MouseEnter.
        /// </summary>
        private void CollapseContainerControl_MouseLeave(object sender, EventArgs e)
        {
            foreach (var panel in VisiblePanels)
            {
                panel.UnhighlightElements();
            }
            HighlightedIcon = null;
            StopOverlayFade();
            HideOverlays();
            Application.RemoveMessageFilter(filter);
            ClearTranslationRegion();
            CollapseBalloonContainer.Balloon = null;
        }

        /// <summary>
        /// Shows the overlays at full opacity and cancels any running fade. When a fade is in
        /// progress and a parent form exists, a FormClosing handler is attached that stops the
        /// fade.
        /// </summary>
        private void ShowOverlays()
        {
            // hacky way of handling the x-button click focus event
            if (isOverlayFading && !isAttached && ParentForm != null)
            {
                ParentForm.FormClosing += (s, e) =>
                {
                    isOverlayFading = false;
                    StopOverlayFade();
                };
                isOverlayFading = true;
            }

            isOverlayShown = true;
            isOverlayFading = false;
            StopOverlayFade();
            overlayAlpha = 255;
            UpdateOverlays();
        }

        /// <summary>
        /// Restarts the fade. Any running pulse is stopped first. A one-shot 2500 ms wave sampled
        /// every 100 ms then drives overlayAlpha through overlayPulse_Handler, and the completion
        /// callback hides the overlays unless the fade was cancelled in the meantime.
        /// </summary>
        private void StartOverlayFade()
        {
            isOverlayFading = false;
            StopOverlayFade();
            isOverlayFading = true;

            overlayPulse = pulsar.Start(
                new WaveSpec
                {
                    IsPeriodic = false,
                    PeriodMillis = 2500,
                    SamplingDelayMillis = 100,
                    Waveform = ExponentialFade
                },
                overlayPulse_Handler,
                delegate
                {
                    if (isOverlayFading)
                    {
                        HideOverlays();
                    }
                }
            );
        }

        private void StopOverlayFade()
        {
            if (overlayPulse != null)
            {
                pulsar.Stop(overlayPulse);
                overlayPulse = null;
            }
        }

        /// <summary>
        /// Alpha falls slowly at first and steeply near the end: 255 - e^0 = 254 at the start, 255
        /// - e^2.775, about 239, half-way, and at the full period e^5.55, about 257, takes it just
        /// below 0, which the handler clamps to 0.
        /// </summary>
        private object ExponentialFade(long elapsed, long period)
        {
            return 255 - Math.Exp(elapsed*5.55/period);
        }

        /// <summary>
        /// Clamps the amplitude to 0..255 and applies it on the UI thread, using Invoke when the
        /// sample arrives from another thread.
        /// </summary>
        private void overlayPulse_Handler(object amplitude)
        {
            if (!isOverlayFading)
            {
                return;
            }

            var alpha = Math.Max(0, Math.Min(255, Convert.ToInt32(amplitude)));
            if (InvokeRequired)
            {
                Invoke((ThreadStart)(() => UpdateOverlayAlpha(alpha)));
                return;
            }

            UpdateOverlayAlpha(alpha);
        }

        /// <summary>
        /// Update paints the pending invalid areas at once, so each fade step becomes visible.
        /// </summary>
        private void UpdateOverlayAlpha(int alpha)
        {
            overlayAlpha = alpha;
            UpdateOverlays();
            Update();
        }

        private void HideOverlays()
        {
            StopOverlayFade();
            isOverlayShown = false;
            UpdateOverlays();
        }
        #endregion

        /// <summary>
        /// Repaints whatever area the track panel controller reports as changed.
        /// </summary>
        private void TrackPanelController_DirtyRectChanged(object sender, DirtyRectangleChangedEventArgs e)
        {
            Invalidate(e.DirtyRectangle);
        }

        #region Mouse Events

        /// <summary>
        /// Right-click opens the context menu only if the button was not dragged. clickPoint.X +
        /// ScrollOffsetX is the press x in control pixels, and it must lie within 3 px of the
        /// release. WinForms raises MouseClick before MouseUp, so clickPoint still holds the press
        /// here. A new GarvanorContextMenu is created whenever the WinForms ContextMenu property is
        /// null, as the constructor leaves it.
        /// </summary>
        private void CollapseContainerControl_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && (clickPoint.IsEmpty || Math.Abs(clickPoint.X + ScrollOffsetX - e.X) < 3))
            {
                if (ContextMenu == null)
                {
                    CrsContextMenu = new GarvanorContextMenu(this, this, trackPanelController, MapModel)
                    {
                        IsInHorizontalView = true,
                        MultiMapStore = Hades.Get<MultiMapStore>()
                    };
                }
                CrsContextMenu.ShowContextMenu(panelUnderMouse, this, e.Location.X, e.Location.Y);
            }
        }

        /// <summary>
        /// Panel the pointer was over at the last mouse move; menu items, key commands and balloons
        /// act on it.
        /// </summary>
        private CollapsePanel panelUnderMouse;
        /// <summary>
        /// Panel whose bottom edge or scaling overlay is under the pointer. MouseMove chooses it
        /// only while no button is held, and it is kept until MouseUp.
        /// </summary>
        private CollapsePanel panelToResize;
        /// <summary>
        /// Set on a mouse-down over a drag handle or a name plate; while it is not Empty, MouseMove
        /// drags the panel.
        /// </summary>
        private Point grabPoint = Point.Empty;
        CollapsePanel grabPanel;
        Point previousMousePos;
        private Point mouseDownPoint;
        PanelInHand panelInHand;
        Pulse overlayPulse;
        private readonly CollapseZoomController zoomController;
        /// <summary>
        /// Panel after which a dragged panel would be dropped; null means the top.
        /// </summary>
        private CollapsePanel panelAfter;
        /// <summary>
        /// Panel height captured at mouse-down, used as the base for the Squeeze height.
        /// </summary>
        int panelHbeforeResize;
        private const int DRAG_THRESHOLD = 3;

        public ColBaseElement ElementUndermouse;

        /// <summary>
        /// Suppresses click-to-select in MouseUp. A click in the sequence area while the flag is
        /// set resets it instead of selecting, so one true value blocks exactly one click.
        /// </summary>
        public bool DisableClickToHighlight = false;

        /// <summary>
        /// Runs the hover steps in order: measurement repaint, hairline, panel dragging, track
        /// panel, hit-test, resize detection, panel change, cursor, overlays, position event and
        /// tooltip. A repeated event at the same position returns at once.
        /// </summary>
        private void CollapseContainerControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (previousMousePos.Equals(e.Location))
            {
                return;
            }

            ClearTranslationRegion();

            // The measure label is drawn relative to previousMousePos, so its area is read before
            // and after the update and both areas are invalidated.
            var oldMeasureRect = GetDirtyMeasureRectangle();
            previousMousePos = e.Location;
            var newMeasureRect = GetDirtyMeasureRectangle();
            if (!oldMeasureRect.IsEmpty)
            {
                Invalidate(oldMeasureRect);
            }

            if (!newMeasureRect.IsEmpty)
            {
                Invalidate(newMeasureRect);
            }

            // In measure mode with guides placed, repaints the ruler band that the live
            // measurement crosses. The band runs from the last guide at or before the live
            // position (or from the hairline when there is none) to the next guide, or to the
            // hairline when no guide follows. A band narrower than 53 px is widened by 52 px on
            // each side so the label fits.
            if (MeasureFeaturesMode && Guides.Count > 0)
            {
                var ruler = VisiblePanels.FirstOrDefault(p => p is CollapseRulerControl);
                if (ruler != null && !ruler.IsCollapsed)
                {
                    var newGuidePos = GetNewGuidePosition();
                    var start = -1;
                    var stop = new Rectangle(-1, ruler.Y, -1, ruler.ExpandedHeight);
                    foreach (var guide in Guides)
                    {
                        if (guide.Position <= newGuidePos)
                        {
                            start = guide.Position;
                        }
                        else
                        {
                            stop.X = start != -1 ? FromModelToGlobalX(start) : hairLineX;
                            stop.Width = FromModelToGlobalX(guide.Position) - stop.X + 1;
                            break;
                        }
                    }

                    var annotStartX = FromModelToGlobalX(start);
                    if (annotStartX > stop.X) // If inside an annotation element
                    {
                        stop.X = annotStartX;
                        stop.Width = hairLineX - stop.X + 1;
                    }

                    if (stop.Width < 53)
                    {
                        stop.Inflate(52, 0);
                    }

                    Invalidate(stop);
                }
            }

            UpdateHairLinePosition(e.X);
            if (!grabPoint.IsEmpty)
            {
                HandlePanelDragging(e.Location);
            }

            // The track panel controller takes the pointer while it is over the controller, so
            // panel hover handling is skipped.
            if (trackPanelController != null)
            {
                trackPanelController.MouseMove(e);
                if (trackPanelController.Contains(e.Location))
                {
                    Cursor = Cursors.Default;
                    return;
                }
            }

            if (balloonHelper != null)
            {
                balloonHelper.Balloon = null;
            }

            var hitPanel = VisiblePanels.FirstOrDefault(p => p.IsHit(e.Location));
            focusedPanel = hitPanel;
            var changeCursorToDefault = e.X <= LEFT_PADDING;

            // Only panning is allowed unless a resize target exists; with a target the pan/resize
            // controller can also raise Squeeze.
            if (panelToResize == null)
            {
                panResizeController.PanOnly = true;
            }
            else
            {
                changeCursorToDefault = true;
            }

            // Resize targets are picked only while no button is held, so a resize drag keeps its
            // panel. A panel qualifies within 10 px of its bottom when it is expandable and
            // expanded, or when its scaling overlay is hit.
            if (clickPoint.IsEmpty)
            {
                panelToResize = null;

                if (hitPanel != null)
                {
                    if ((hitPanel.CanExpand && !hitPanel.IsCollapsed && hitPanel.IsBottomHit(e.Location, 10)) ||
                        hitPanel.IsPanelScalingOverlayHit(e.Location))
                    {
                        Cursor = Cursors.SizeNS;
                        panelToResize = hitPanel;
                        panResizeController.PanOnly = false;
                        changeCursorToDefault = false;
                    }
                }
            }

            // If moved to another panel
            if (panelUnderMouse != hitPanel)
            {
                // Tell the old panel the mouse is out
                if (panelUnderMouse != null)
                {
                    panelUnderMouse.OnMouseOut(e);
                    HighlightedIcon = null;

                    // Also unhighglight its tooltip so it fades            
                    panelUnderMouse.UnhighlightElements();
                }
                OnFocusedPanelChanged(panelUnderMouse, hitPanel);
            }

            if (hitPanel != null)
            {
                hitPanel.MouseIsOver(e);
                CheckPanelScaling();
                // Over the left strip the cursor shows a hand on the collapse button and a
                // vertical-resize arrow on the drag handle. Leaving the strip restores the default
                // cursor once.
                if (e.X <= SEQUENCE_AREA_X)
                {
                    overDragHandle = true;
                    if (hitPanel.IsCollapseButtonHit(e.Location))
                    {
                        Cursor = Cursors.Hand;
                    }
                    else
                    {
                        Cursor = Cursors.SizeNS;
                    }
                }
                else
                {
                    if (overDragHandle)
                    {
                        changeCursorToDefault = true;
                    }
                    overDragHandle = false;
                }
            }
            UpdateBalloon(hitPanel, e.Location);

            if (changeCursorToDefault)
            {
                Cursor = ContainerDefaultCursor;
            }

            panelUnderMouse = hitPanel;
            // In the sequence area, visible overlays keep full opacity while the pointer is over
            // one of them and start fading otherwise. Over the left strip they are shown.
            if (e.X >= SEQUENCE_AREA_X)
            {
                // Sets cursor to vertical resize icon when hovering over a panel's name plate.
                if (isOverlayShown)
                {
                    if (hitPanel != null && hitPanel.IsNamePlateHit(e.Location))
                    {
                        Cursor.Current = Cursors.SizeNS;
                    }
                    else if (GetPanelWithHitOverlay(e.Location) == null)
                    {
                        StartOverlayFade();
                    }
                    else
                    {
                        if (isOverlayShown)
                        {
                            overlayAlpha = 255;
                            isOverlayFading = false;
                        }
                        StopOverlayFade();
                    }
                }
            }
            else
            {
                if (!isOverlayShown)
                {
                    ShowOverlays();
                }
            }
            OnPositionChanged();
            HandleTooltip(e);
        }

        private void OnPanelResizeComplete()
        {
            CheckPanelScalingOverlayVisibility();
        }

        /// <summary>
        /// Shows the scaling overlay only on the panel being resized or, when there is none, on the
        /// panel under the pointer.
        /// </summary>
        private void CheckPanelScalingOverlayVisibility()
        {
            var scalingPanel = panelToResize ?? focusedPanel;
            foreach (var p in panels)
            {
                p.PanelScalingOverlayVisible = p == scalingPanel;
            }
        }

        private void OnFocusedPanelChanged(CollapsePanel oldFocusedPanel, CollapsePanel newFocusedPanel)
        {
            CheckPanelScalingOverlayVisibility();
        }

        /// <summary>
        /// Positions over the left strip are ignored. Otherwise the strip between the old and new
        /// x, plus 10 px on each side, is invalidated, and each visible panel is asked for its own
        /// dirty rectangle for that span. Those rectangles are shifted by the panel margin,
        /// recorded for Paint and merged into the invalidated area.
        /// </summary>
        private void UpdateHairLinePosition(int mousePosX)
        {
            if (mousePosX >= SEQUENCE_AREA_X)
            {
                var minX = Math.Min(hairLineX, mousePosX);
                var maxX = Math.Max(hairLineX, mousePosX);
                var dirtyRect = new Rectangle(minX, 0, maxX - minX, Height);
                dirtyRect.Inflate(HAIRLINE_MARGIN, 0);

                hairLineX = mousePosX;
                dirtyRectangles.Clear();
                foreach (var panel in VisiblePanels)
                {
                    var updatedDirtyRect = panel.GetDirtyRectangle(minX, maxX, GetVerticalScreenBounds());
                    if (updatedDirtyRect != null)
                    {
                        var panelDirtyRect = updatedDirtyRect.Value;
                        panelDirtyRect.Offset(panel.GetMargin().X, 0);
                        dirtyRectangles[panel] = panelDirtyRect;
                        dirtyRect = Rectangle.Union(dirtyRect, panelDirtyRect);
                    }
                }

                Invalidate(dirtyRect);
            }
        }

        #region SNP translation
        /// <summary>
        /// Dropping the cache makes the next PrepareForTranslation rebuild from the current
        /// hairline; this runs on every mouse move, enter and leave.
        /// </summary>
        public void ClearTranslationRegion()
        {
            snpTranslationGenes = null;
            snpTranslationRegion = null;
            snpCdsRegion = null;
            Invalidate();
        }
        #endregion

        /// <summary>
        /// Builds a balloon only while no tooltip is showing: the selection length while a
        /// selection is dragged, measurement info in measure mode, and otherwise the hovered
        /// panel's balloon. The previous balloon is passed to the factories. The result is limited
        /// to the visible bottom and the control width.
        /// </summary>
        private void UpdateBalloon(CollapsePanel hitPanel, Point? mouseLocation = null)
        {
            var point = mouseLocation ?? previousMousePos;
            Balloon b = null;

            if (string.IsNullOrEmpty(myToolTip.TooltipText))
            {
                if (selectionController.IsUserDragging)
                {
                    var length = SelectedSpan == null || !SelectedSpan.IsValid ? 0 : SelectedSpan.Length;
                    b = BalloonExtensions.CreateMessageBalloon(point,
                        new MessageBalloonDto { Title = SELECTION_GROUP_NAME, Message = string.Format("<--{0:N0} bp-->", length) }
                        , CollapseBalloonContainer.Balloon);
                }
                else
                {
                    if (MeasureFeaturesMode)
                    {
                        var messages = new List<BalloonMessage>();
                        var pos = GetNewGuidePosition();
                        // Positions are shown 1-based: internal position 0 displays as 1.
                        messages.Add(new BalloonMessage("pos: " + (pos + 1).ToString("N0"), Brushes.Black));
                        if (Guides.Count == 1)
                        {
                            var distance = Guides[0].GetDistance(pos);
                            messages.Add(new BalloonMessage("length: " + distance.ToString("N0"), Brushes.Black));
                        }
                        messages.Add(new BalloonMessage("Click to drop a guide.", Brushes.DimGray));
                        b = BalloonExtensions.CreateMultiLineMessageBalloon(point,
                            new MultiLineMessageBalloonDto
                            {
                                Title = "Measure Features",
                                Messages = messages
                            },
                            CollapseBalloonContainer.Balloon);
                    }
                    else if (hitPanel != null)
                    {
                        b = hitPanel.CreateBalloon(point, CollapseBalloonContainer.Balloon);
                    }
                }
            }
            if (b != null)
            {
                b.BottomExtent = GetVerticalScreenBounds().End;
                b.RightExtent = Width;
            }
            CollapseBalloonContainer.Balloon = b;
            CollapseBalloonContainer.IsVisible = string.IsNullOrEmpty(myToolTip.TooltipText);
        }

        public void RedrawBalloon(CollapsePanel hitPanel = null)
        {
            UpdateBalloon(hitPanel ?? panelUnderMouse);
        }

        #region Hairline
        /// <summary>
        /// Places the hairline at the nucleotide's global pixel and raises PositionChanged; it does
        /// not invalidate, so the caller must repaint.
        /// </summary>
        public void MoveHairline(int nuc)
        {
            hairLineX = FromModelToGlobalX(nuc);
            HairlineNuc = nuc;
            OnPositionChanged();
        }

        public void OnPositionChanged()
        {
            if (PositionChanged != null)
            {
                PositionChanged(this, CreatePositionArgument());
            }
        }
        /// <summary>
        /// Raises the same event, but the global position is replaced by the caller's value;
        /// HairlineNuc is still updated from the pixel.
        /// </summary>
        public void OnPositionChanged(int globalPos)
        {
            if (PositionChanged != null)
            {
                var positionEventArgs = CreatePositionArgument();
                positionEventArgs.GlobalPosition = globalPos;
                PositionChanged(this, positionEventArgs);
            }
        }
        #endregion

        private bool overDragHandle;

        /// <summary>
        /// Records the press in content coordinates for panning and resizing. A press between x 30
        /// and 44 with no overlay hit, or on an overlay's name plate, arms a panel drag. Otherwise,
        /// when a resize target is set, its height is saved and the panel receives the mouse-down.
        /// </summary>
        private void CollapseContainerControl_MouseDown(object sender, MouseEventArgs e)
        {
            var hitPanelWithOverlay = GetPanelWithHitOverlay(e.Location);
            if (hitPanelWithOverlay == null)
            {
                HideOverlays();
            }
            
            clickPoint = new Point64(e.X - ScrollOffsetX, e.Y);
            mouseDownPoint = e.Location;

            if ( (hitPanelWithOverlay == null && e.X > LEFT_PADDING && e.X < SEQUENCE_AREA_X)
                || (hitPanelWithOverlay != null && hitPanelWithOverlay.IsNamePlateHit(e.Location)))
            {
                Cursor = Cursors.SizeNS;
                HideOverlays();
                grabPoint = e.Location;
                if (panelUnderMouse != null)
                {
                    panelUnderMouse.IsHighlighted = true;
                    Invalidate(panelUnderMouse.ScreenRect);
                }
            }
            else if (panelToResize != null)
            {
                panelHbeforeResize = panelToResize.CurrentHeight;
                CheckPanelScaling();
                Cursor.Current = Cursors.SizeNS;
                panelToResize.MouseDown(e);
            }
        }

        /// <summary>
        /// First drops a dragged panel at its target and shows its track again. A press and release
        /// within 10 px in both directions then counts as a click: it goes to the hit panel and, in
        /// the sequence area, raises PositionClicked. Finally any resize ends, and the track panel
        /// controller receives the release.
        /// </summary>
        private void CollapseContainerControl_MouseUp(object sender, MouseEventArgs e)
        {
            selectionController.IsPanelScaling = false;
            grabPoint = Point.Empty;
            if (panelInHand != null)
            {
                // The panel is moved by removing it and adding it back after panelAfter, or at the
                // head when panelAfter is null.
                panels.Remove(panelInHand.Panel);
                if (panelAfter != null)
                {
                    var node = panels.Find(panelAfter);
                    if (node != null)
                    {
                        panels.AddAfter(node, panelInHand.Panel);
                    }
                }
                else
                {
                    panels.AddFirst(panelInHand.Panel);
                }

                var track = panelInHand.Panel.Model;

                if (track != null)
                {
                    trackPanelController.SetTrackVisible(track.Name, true);
                }

                Rearrange();
                panelInHand.Panel.IsHighlighted = true;
                Invalidate();
                panelInHand = null;
            }

            if (Math.Abs(mouseDownPoint.X - e.X) < 10 && Math.Abs(mouseDownPoint.Y - e.Y) < 10)
            {
                // Find panel
                foreach (var panel in VisiblePanels)
                {
                    if (panel.IsHit(e.Location))
                    {
                        panel.MouseClicked(e);
                        break;
                    }
                }

                if (e.X > SEQUENCE_AREA_X)
                {
                    if (PositionClicked != null && !DisableClickToHighlight)
                    {
                        var arg = CreatePositionArgument(e.Button);
                        // A left click selects the single nucleotide at the hairline, unless a
                        // display-mode icon or the resize target's scaling overlay is highlighted.
                        if ((e.Button & MouseButtons.Left) != 0 && HighlightedIcon == null &&
                            (panelToResize==null || !panelToResize.IsPanelScalingOverlayHighlighted))
                        {
                            SelectedSpan = new Interval(arg.GlobalPosition, arg.GlobalPosition);
                        }

                        PositionClicked(this, arg);
                        Refresh();
                    }
                    else
                    {
                        // A suppressed click clears the flag, so suppression lasts for one click.
                        DisableClickToHighlight = false;
                    }
                }
            }
            clickPoint = Point64.Empty;

            // Ending a resize turns off element scaling, clears the resize target, updates the
            // scaling overlays and lays out again.
            if (panelToResize != null)
            {
                panelToResize.MouseUp(e);
                panelToResize.DoScale = false;
                panelToResize = null;
                CheckPanelScaling();
                OnPanelResizeComplete();
                Cursor = ContainerDefaultCursor;
                Rearrange();
                Invalidate();
            }
            if (trackPanelController != null) trackPanelController.MouseUp(e);
        }

        /// <summary>
        /// The scroll message filter is active only while the pointer is inside the control.
        /// </summary>
        private void CollapseContainerControl_MouseEnter(object sender, EventArgs e)
        {
            Application.AddMessageFilter(filter);
            Cursor = ContainerDefaultCursor;
            ClearTranslationRegion();
        }

        #region ZoomOut/In methods
        /// <summary>
        /// Animates from the current zoom to 1 in 16 steps. Each step multiplies by the factor from
        /// CalculateMultiplyFactor and keeps the hairline's nucleotide fixed, using the same offset
        /// formula as wheel zoom. The end state is set to exactly zoom 1 and offset 0.
        /// </summary>
        private void ZoomOutOfRegion()
        {
            var stepMultiply = Qualara.Common.QualaraUtil.CalculateMultiplyFactor(Zoom, 1.0, N_ANIM_ITERATIONS);
            InAnimation = true;
            for (var i = 0; i < N_ANIM_ITERATIONS; i++)
            {
                var oldZoom = Zoom;
                Zoom *= stepMultiply;
                ScrollOffsetX = (long)(((hairLineX - SEQUENCE_AREA_X) * (oldZoom - Zoom) + Zoom * ScrollOffsetX) / oldZoom);
                LimitScrollOffsetX();
                Refresh();
                Thread.Sleep(10);
            }
            Zoom = 1;
            ScrollOffsetX = 0;
            InAnimation = false;
            Invalidate();
        }

        private CollapsePanel GetPanelWithHitOverlay(Point location)
        {
            return VisiblePanels.FirstOrDefault(p => p.IsOverlayHit(location));
        }

        /// <summary>
        /// Animates to the zoom at which the region fills InnerWidth, keeping the region centred.
        /// The target is InnerWidth / Length / PixPerNucUnzoomed: 1000 px, a 1000-nucleotide region
        /// and 0.02 px per nucleotide give zoom 50. Nothing happens when PixPerNuc is already past
        /// 15, or for a null or empty region.
        /// </summary>
        private void ZoomIntoRegion(Interval zoomRegion)
        {
            if (PixPerNuc > MAX_CHAR_SIZE && zoomRegion.Ori != ORI.NO)
            {
                return;
            }
            if (zoomRegion == null || zoomRegion.Length == 0)
            {
                return;
            }
            var regionPix = (double)InnerWidth / (zoomRegion.Length) / PixPerNucUnzoomed;

            var stepMultiply = Qualara.Common.QualaraUtil.CalculateMultiplyFactor(Zoom, regionPix, N_ANIM_ITERATIONS);

            var hairlinePosition = zoomRegion.Center;

            InAnimation = true;
            for (var i = 0; i < N_ANIM_ITERATIONS; i++)
            {
                Zoom *= stepMultiply;
                // Puts the region centre in the middle of the view: centre 26000, left 1000,
                // PixPerNuc 1 and InnerWidth 1000 give -(25000 - 500) = -24500 before clamping.
                ScrollOffsetX = -(long)(((hairlinePosition - SeqRange.Left) * PixPerNuc) - (InnerWidth / 2.0));
                LimitScrollOffsetX();
                Refresh();
                Thread.Sleep(10);
                // Stops as soon as a step passes the limit of 15 px per nucleotide.
                if (PixPerNuc > MAX_CHAR_SIZE)
                {
                    break;
                }
            }
            InAnimation = false;
            Invalidate();
        }
        #endregion

        /// <summary>
        /// Collects the genes to translate at the hairline and caches them, together with the
        /// translation and CDS regions, until ClearTranslationRegion runs. The returned intervals
        /// are clones, so callers may change them. When the context menu is open, its translation
        /// item is updated to match the result. An ori other than NO filters the genes by
        /// orientation, and the filtered list replaces the cache.
        /// </summary>
        protected internal IList<GeneCoordsInfo> PrepareForTranslation(
            out Interval translationRegion, out Interval cdsRegion, ORI ori=ORI.NO)
        {
            var busy = false;
            if (snpTranslationGenes == null || snpTranslationRegion == null || snpCdsRegion == null)
            {
                snpTranslationGenes = new List<GeneCoordsInfo>();
                snpTranslationRegion = new Interval();
                snpCdsRegion = new Interval();

                // This local holds a nucleotide position from GetHairLinePos, not the pixel value
                // of the field with the same name.
                var hairLineX = GetHairLinePos();
                foreach (
                    var annotPanel in
                        panels.OfType<CollapseAnnotPanel>().Where(p => p.IsVisible))
                {
                    if (annotPanel.AnnotTrackModel == null)
                    {
                        continue;
                    }

                    // If any visible annotation panel is still busy, has no CDS method value, or
                    // has no ORFs loaded at this position when not using a CDS method, the whole
                    // result is empty and marked busy, so the menu shows "(loading)".
                    if (annotPanel.Busy || !annotPanel.IsCdsMethod.HasValue ||
                        (!annotPanel.IsCdsMethod.Value && !annotPanel.OrfsLoaded(hairLineX)))
                    {
                        snpTranslationRegion = new Interval();
                        snpCdsRegion = new Interval();
                        snpTranslationGenes = new GeneCoordsInfo[0];
                        busy = true;
                        break;
                    }

                    var color = annotPanel.AnnotTrackModel.Style?.ElementColor ?? Color.Empty;

                    // First pass: genes whose CDS span (or whole span when there is no CDS)
                    // contains the position grow both regions. Spans are converted to direct
                    // orientation, so containment and growth compare plain coordinates.
                    foreach (var gene in annotPanel.GetGenesAtPosition(hairLineX, true))
                    {
                        var span = gene.Span;
                        var cspan = gene.CdsSpan ?? span;
                        span = span.ToOri(ORI.DIR);
                        cspan = cspan.ToOri(ORI.DIR);
                        if (cspan.Contains(hairLineX))
                        {
                            snpCdsRegion.GrowOri(cspan);
                            snpTranslationRegion.GrowOri(span);

                            snpTranslationGenes.Add(new GeneCoordsInfo(gene, color));
                        }
                    }
                }

                // Second pass: adds the genes overlapping the gathered translation region that
                // were not already found at the position, skipping genes of the other orientation
                // when ori is given.
                if (snpTranslationRegion.IsValid)
                {
                    foreach (
                        var annotPanel in
                            panels.OfType<CollapseAnnotPanel>().Where(p => p.IsVisible))
                    {
                        if (annotPanel.AnnotTrackModel == null)
                        {
                            continue;
                        }

                        var color = annotPanel.AnnotTrackModel.Style?.ElementColor ?? Color.Empty;
                        foreach (var gene in annotPanel.GetGenesAtRegion(snpTranslationRegion, true))
                        {
                            if (ori != ORI.NO && ori != gene.Span.Ori)
                            {
                                continue;
                            }

                            if (!snpTranslationGenes.Any(e => e.Annot.Equals(gene)))
                            {
                                snpTranslationGenes.Add(new GeneCoordsInfo(gene, color));
                            }
                        }
                    }
                }

                snpTranslationRegion = snpTranslationRegion.ToOri(ORI.DIR);
                snpCdsRegion = snpCdsRegion.ToOri(ORI.DIR);
            }

            translationRegion = (Interval)snpTranslationRegion.Clone();
            cdsRegion = (Interval)snpCdsRegion.Clone();

            if (CrsContextMenu != null && CrsContextMenu.IsMenuVisible)
            {
                var refreshNeeded = busy
                    ? CrsContextMenu.ModifyMenuItem("menuTranslation", "(loading)", false)
                    : CrsContextMenu.ModifyMenuItem("menuTranslation", "Generate Translations for Gene",
                        snpCdsRegion.IsValid && snpTranslationGenes != null && snpTranslationGenes.Count > 0);

                if (refreshNeeded)
                {
                    Invalidate();
                }
            }

            if (ori != ORI.NO)
            {
                var ret = new List<GeneCoordsInfo>();
                foreach (var gene in snpTranslationGenes)
                {
                    if (gene.Ori == ori)
                    {
                        ret.Add(gene);
                    }
                }
                snpTranslationGenes = ret;
            }

            return snpTranslationGenes;
        }
        #endregion

        /// <summary>
        /// Returns the nucleotide coordinate where the hairline is
        /// </summary>
        private int GetHairLinePos()
        {
            // Maps the global hairline x back to a nucleotide. With hairLineX 244, offset -200,
            // PixPerNuc 0.5 and NucOffset 1000: (244 + 200 - 44)/0.5 + 1000 = 1800.
            return (int)((hairLineX - ScrollOffsetX - SEQUENCE_AREA_X) / PixPerNuc + NucOffset);
        }

        /// <summary>
        /// Maps a nucleotide to a pixel relative to the sequence area: (1800 - 1000)*0.5 - 200 =
        /// 200 with the values above. The result is truncated toward zero.
        /// </summary>
        public int FromModelToLocalX(int nucPos)
        {
            return (int)((nucPos - NucOffset) * PixPerNuc + ScrollOffsetX);
        }

        /// <summary>
        /// Adds the 44 px strip to the local value; a negative nucleotide position returns -1
        /// without conversion.
        /// </summary>
        public int FromModelToGlobalX(int nucPos)
        {
            if (nucPos < 0)
            {
                return -1;
            }
            return FromModelToLocalX(nucPos) + SEQUENCE_AREA_X;
        }

        /// <summary>
        /// Inverse of FromModelToLocalX, truncated: (200 + 200)/0.5 + 1000 = 1800.
        /// </summary>
        public int FromLocalXtoModel(int x)
        {
            return (int)((x - ScrollOffsetX) / PixPerNuc + NucOffset);
        }

        public int FromGlobalXtoModel(int globalX)
        {
            return FromLocalXtoModel(globalX - SEQUENCE_AREA_X);
        }

        public double FromLocalXtoModelDouble(double x)
        {
            return (x - ScrollOffsetX) / PixPerNuc + NucOffset;
        }

        #region Invalidate handling
        /// <summary>
        /// Hides the non-virtual base method, so only calls made on this type record dirty
        /// rectangles. An empty rectangle invalidates everything and drops the recorded areas.
        /// Otherwise the rectangle is merged into every visible panel's entry before the base
        /// invalidation.
        /// </summary>
        public void Invalidate(Rectangle rect)
        {
            if (rect.IsEmpty)
            {
                dirtyRectangles.Clear();
                base.Invalidate();
                return;
            }

            foreach (var panel in VisiblePanels)
            {
                Rectangle dirtyRect;
                if (dirtyRectangles.TryGetValue(panel, out dirtyRect))
                {
                    dirtyRectangles[panel] = Rectangle.Union(dirtyRect, rect);
                }
                else
                {
                    dirtyRectangles[panel] = rect;
                }
            }

            base.Invalidate(rect);
        }

        /// <summary>
        /// Regions are not tracked per panel, so the recorded areas are dropped and the panels fall
        /// back to the clip rectangle.
        /// </summary>
        public void Invalidate(Region region)
        {
            dirtyRectangles.Clear();
            base.Invalidate(region);
        }

        /// <summary>
        /// Marks every visible panel fully dirty before a full invalidation.
        /// </summary>
        public new void Invalidate()
        {
            var fullRect = new Rectangle(0, 0, Width, Height);
            foreach (var panel in VisiblePanels)
            {
                dirtyRectangles[panel] = fullRect;
            }
            base.Invalidate();
        }
        #endregion

        /// <summary>
        /// Advances to the next display mode the panel supports, in enum declaration order with
        /// wrap-around. With modes A, B, C, current mode A and support for A and C, B is skipped
        /// and C is chosen. Panels supporting fewer than two modes, or whose current mode is not an
        /// enum value, are left alone.
        /// </summary>
        private void CycleDisplayMode(CollapsePanel panel)
        {
            var supportedDisplayModes = panel.SupportedDisplayModes;
            if (supportedDisplayModes == null)
            {
                return;
            }

            var supportedList = supportedDisplayModes.ToList();
            if (supportedList.Count < 2)
            {
                return;
            }

            var allList = Enum.GetValues(typeof (DisplayMode)).Cast<DisplayMode>().ToList();
            var index = allList.IndexOf(panel.DisplayMode);
            if (index < 0)
            {
                return;
            }

            for (var i = 0; i < allList.Count - 1; ++i)
            {
                if (++index >= allList.Count)
                {
                    index = 0;
                }

                var displayMode = allList[index];
                if (supportedList.Contains(displayMode))
                {
                    panel.DisplayMode = displayMode;
                    break;
                }
            }
        }

        /// <summary>
        /// Visibility changes go through the track panel controller by track name; panels without a
        /// model, and any call made before InitializeTracksPanel, have no effect.
        /// </summary>
        public void ShowHidePanel(CollapsePanel panel, bool isOn)
        {
            var model = panel?.Model;
            if (model != null)
            {
                trackPanelController?.SetTrackVisible(model.Name, isOn);
            }
        }

        /// <summary>
        /// Ctrl+D cycles the display mode of the panel under the pointer and consumes the key.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (panelUnderMouse != null && keyData == (Keys.D | Keys.Control))
            {
                CycleDisplayMode(panelUnderMouse);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void SetTrackPanelY(int y)
        {
            if (trackPanelController != null)
            {
                var loc = trackPanelController.Location;
                trackPanelController.Location = new Point(loc.X, y);
            }
        }

        /// <summary>
        /// When the scrollable parent moves this control, the track panel controller is kept at the
        /// visible top (y = -Top) and the newly exposed strip is repainted. Scrolling down 50 px
        /// (Top from -100 to -150) invalidates a 52 px strip starting at the bottom of the parent's
        /// view; scrolling up invalidates one at the top.
        /// </summary>
        private void CollapseContainerControl_LocationChanged(object sender, EventArgs e)
        {
            if (Top != lastTop)
            {
                base.Invalidate();
                SetTrackPanelY(-Top);
                if (Top < lastTop)
                {
                    base.Invalidate(new Rectangle(
                        0, -Top + Parent.Height - 1, Width, lastTop - Top + 2));
                }
                else
                {
                    base.Invalidate(new Rectangle(
                        0, -Top, Width, Top - lastTop + 2));
                }
                lastTop = Top;
                Parent.Refresh();
            }
        }

        /// <summary>
        /// True while the given panel is being resized with a button held.
        /// </summary>
        public bool InResizingPanel(CollapsePanel panel)
        {
            return !clickPoint.IsEmpty && panelToResize == panel;
        }

        protected virtual void OnAnimationStateChanged()
        {
            AnimationStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disposes what Dispose(bool) does not: the track panel controller, every panel, the
        /// pulsar, the context menu and the colour sets. The owner must call it, and it expects
        /// InitializeTracksPanel to have run.
        /// </summary>
        public void DisposePanels()
        {
            trackPanelController.Dispose();
            foreach (var panel in panels)
            {
                panel.Dispose();
            }
            pulsar.Dispose();
            if (ContextMenu != null)
            {
                ContextMenu.Dispose();
                ContextMenu = null;
            }
            MarkerColorSet.Dispose();
            AnnotColorSet.Dispose();
        }                                                  
        
        public Cursor ContainerDefaultCursor { get; private set; }
        public Cursor ClickCursor { get; private set; }

        /// <summary>
        /// The setter acts only inside an ExtractSeqForm; elsewhere the mode stays unchanged.
        /// Turning the mode on discards the guides, repaints where they were and clears the form's
        /// measurement. Either way the form cursor and the default cursor become the ruler cursor
        /// or the arrow, and the control cursor follows unless it currently shows the click cursor.
        /// </summary>
        private bool measureFeaturesMode;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool MeasureFeaturesMode {
            get { return measureFeaturesMode; }
            private set {
                var form = ParentForm as ExtractSeqForm;
                if (form != null)
                {
                    if (value)
                    {
                        var glist = Guides;
                        Guides = new List<Guide>(2);
                        foreach (var g in glist)
                        {
                            var pos = FromModelToGlobalX(g.Position);
                            Invalidate(new Rectangle(pos - 1, 0, pos + 1, Height));
                        }
                        form.ClearMeasurement();
                    }
                    measureFeaturesMode = value;
                    form.Cursor = ContainerDefaultCursor = value ? GuiUtils.CreateCursor(Resources.rulerCursor) : Cursors.Default;
                    if (Cursor != ClickCursor)
                    {
                        Cursor = ContainerDefaultCursor;
                    }
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<Guide> Guides { get; private set; }

        /// <summary>
        /// Reads the old measurement area first, because the mode change alters what
        /// GetDirtyMeasureRectangle reports. Leaving the mode without disableClickToHighlight also
        /// removes the guides; with it the guides stay on screen. The next click is suppressed
        /// while in the mode or when asked.
        /// </summary>
        public void SetMeasureFeaturesMode(bool mode, bool disableClickToHighlight = false)
        {
            var dirtyRect = GetDirtyMeasureRectangle();
            MeasureFeaturesMode = mode;
            if (!mode && !disableClickToHighlight)
            {
                Guides = new List<Guide>(2);
                Invalidate();
            }
            DisableClickToHighlight = mode | disableClickToHighlight;

            if (!dirtyRect.IsEmpty)
            {
                Invalidate(dirtyRect);
            }
        }

        /// <summary>
        /// Adds a guide at the snapped position and keeps the guides sorted. The second guide ends
        /// the measurement: the distance goes to the parent ExtractSeqForm, measure mode is left
        /// with the guides kept and the next click suppressed, and the label area is repainted.
        /// </summary>
        public void AddGuide()
        {
            Guides.Add(new Guide { Position = GetNewGuidePosition() });
            Guides.Sort((g1, g2) => g1.Position - g2.Position);
            if (Guides.Count == 2)
            {
                var form = ParentForm as ExtractSeqForm;
                if (form != null)
                {
                    form.SetMeasurement(Guides[0].GetDistance(Guides[1]));
                }
                SetMeasureFeaturesMode(false, true);
                var dirtyRect = GetDirtyMeasureRectangle();
                if (!dirtyRect.IsEmpty)
                {
                    Invalidate(dirtyRect);
                }
            }
        }

        #region Measuring features
        private const int HALF_MEASURE_HEIGHT = 10;
        private const int MEASURE_HEIGHT = 20;
        private const int MEASURE_WIDTH = 53;
        private const int LIGHT_X = 2;

        /// <summary>
        /// Places the 20 px label 40 px above the pointer but never above the top edge: a pointer
        /// at y 30 gives 0.
        /// </summary>
        private int GetMeasureRenderY()
        {
            return Math.Max(0, previousMousePos.Y - MEASURE_HEIGHT - MEASURE_HEIGHT);
        }

        /// <summary>
        /// Draws a line between the two guides, or in measure mode between the single guide and the
        /// live position, ordered so that start is at or before end, and clamped to the visible
        /// nucleotides. startVisible and endVisible are true when that end lies outside the view
        /// and was clamped. The 53 x 20 label is centred on the line and pushed back inside at a
        /// clamped end. Arrowheads are drawn at unclamped ends when the line is longer than 74 px.
        /// </summary>
        private void RenderMeasure(Graphics graphics)
        {
            Guide startGuide = null, endGuide = null;
            if (Guides.Count > 0)
            {
                startGuide = Guides[0];
            }
            if (Guides.Count == 2)
            {
                endGuide = Guides[1];
            }
            else if (Guides.Count == 1 && MeasureFeaturesMode)
            {
                var newGuidePos = GetNewGuidePosition();
                if (newGuidePos >= startGuide.Position)
                {
                    endGuide = new Guide { Position = newGuidePos };
                }
                else
                {
                    endGuide = startGuide;
                    startGuide = new Guide { Position = newGuidePos };
                }
            }

            if (startGuide != null && endGuide != null && endGuide.Position >= VisibleStartNuc &&
                startGuide.Position <= VisibleLastNuc)
            {
                var startVisible = VisibleStartNuc > startGuide.Position;
                var endVisible = VisibleLastNuc < endGuide.Position;
                var startX = FromModelToGlobalX(startVisible ? VisibleStartNuc : startGuide.Position);
                var endX = FromModelToGlobalX(endVisible ? VisibleLastNuc : endGuide.Position);
                var y = GetMeasureRenderY();
                var length = startGuide.GetDistance(endGuide);
                var pixLength = (double)endX - startX;
                var middle = startX + (int)(pixLength / 2.0 - MEASURE_WIDTH / 2);
                if (startVisible && middle < startX)
                {
                    middle = startX;
                }
                else if (endVisible && middle + MEASURE_WIDTH > endX)
                {
                    middle = endX - MEASURE_WIDTH;
                }
                var size = graphics.MeasureString(length.ToString("N0"), Globals.FontLabel);
                graphics.DrawLine(Pens.Black, startX, y + 10, endX, y + 10);
                if (!startVisible && pixLength > 74)
                {
                    graphics.DrawLine(Pens.Black, startX, y + 10, startX + 10, y);
                    graphics.DrawLine(Pens.Black, startX, y + 10, startX + 10, y + 20);
                }

                if (!endVisible && pixLength > 74)
                {
                    graphics.DrawLine(Pens.Black, endX, y + 10, endX - 10, y);
                    graphics.DrawLine(Pens.Black, endX, y + 10, endX - 10, y + 20);
                }
                graphics.FillRectangle(Brushes.White, middle, y, MEASURE_WIDTH, MEASURE_HEIGHT);
                graphics.DrawRectangle(Pens.Black, middle, y, MEASURE_WIDTH, MEASURE_HEIGHT);
                graphics.DrawString(length.ToString("N0"), Globals.FontLabel, Brushes.Black, 
                    middle + (53 - size.Width) / 2.0f, y + (MEASURE_HEIGHT - size.Height) / 2.0f);
            }
        }

        /// <summary>
        /// Chooses the guides as RenderMeasure does and returns the label area to invalidate. The
        /// width is the distance times PixPerNuc, but at least 53 px centred on the start: a 20 px
        /// distance moves x by (20 - 53)/2 = -16 and uses 53. Then 3 px are added on every side.
        /// Returns Empty when there are not two ends.
        /// </summary>
        public Rectangle GetDirtyMeasureRectangle()
        {
            Guide startGuide = null, endGuide = null;
            if (Guides.Count > 0)
            {
                startGuide = Guides[0];
            }
            if (Guides.Count == 2)
            {
                endGuide = Guides[1];
            }
            else if (Guides.Count == 1 && MeasureFeaturesMode)
            {
                var newGuidePos = GetNewGuidePosition();
                if (newGuidePos >= startGuide.Position)
                {
                    endGuide = new Guide { Position = newGuidePos };
                }
                else
                {
                    endGuide = startGuide;
                    startGuide = new Guide { Position = newGuidePos };
                }
            }

            if (startGuide != null && endGuide != null)
            {
                var x = FromModelToGlobalX(startGuide.Position);
                var length = (int)(startGuide.GetDistance(endGuide) * PixPerNuc);
                if (length < MEASURE_WIDTH)
                {
                    x += (length - MEASURE_WIDTH) / 2;
                    length = MEASURE_WIDTH;
                }
                var dirtyRect = new Rectangle(x, GetMeasureRenderY(), length, MEASURE_HEIGHT);
                dirtyRect.Inflate(3, 3);
                return dirtyRect;
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Snaps to the nearer edge of the element under the mouse, using Right + 1 as the end: a
        /// hairline at 1090 over element 1000..1099 gives distances 90 and 10, so the result is
        /// 1100.
        /// </summary>
        public int GetNewGuidePosition()
        {
            var element = ElementUndermouse;
            var nucPos = GetHairLinePos();
            if (element != null)
            {
                var distStart = Math.Abs(nucPos - element.NucSpan.Left);
                var distStop = Math.Abs(nucPos - (element.NucSpan.Right + 1));
                return distStart < distStop ? element.NucSpan.Left : element.NucSpan.Right + 1;
            }
            return nucPos;
        }
        #endregion

        /// <summary>
        /// Creates the balloon helper and the track panel controller and subscribes to the
        /// controller's highlight, visibility and dirty-area events. Must run before painting and
        /// before any method that uses the controller without a null check, such as
        /// CreateNodesForTrackPanel.
        /// </summary>
        public void InitializeTracksPanel()
        {
            balloonHelper = new BalloonHostHelper {DrawingControl = this};
            trackPanelController = new TrackPanelController(balloonHelper,
                MapModel?.CanHaveSequence ?? false)
            {Location = new Point(2, 0)};
            trackPanelController.HighlightedTrackChanged += TrackPanelController_HighlightTrackChanged;
            trackPanelController.TrackStateChanged += TrackPanelController_TrackStateChanged;
            trackPanelController.DirtyRectangleChanged += TrackPanelController_DirtyRectChanged;
        }

        #region ICrsContextMenu Members
        /// <summary>
        /// Returns the context menu's default groups plus a Selection group with order 100.
        /// </summary>
        public IEnumerable<ICrsMenuGroup> GetGroups()
        {
            return new List<ICrsMenuGroup>(CrsContextMenu.GetDefaultGroups())
            {
                new QualaraMenuGroup(SELECTION_GROUP_NAME, 100)
            };
        }

        /// <summary>
        /// Changes every visible panel with layout suppressed, then lays out once.
        /// </summary>
        public void ExpandCollapseAllPanels(bool expand)
        {
            foreach (var panel in VisiblePanels)
            {
                ExpandCollapsePanel(panel, expand);
            }
            Rearrange();
        }

        /// <summary>
        /// handleRearrange is false while IsCollapsed is set, unless rearrange is true, so any
        /// Rearrange triggered by the change is skipped; the flag is restored right after. Hidden
        /// or null panels are ignored.
        /// </summary>
        public void ExpandCollapsePanel(CollapsePanel panel, bool expand, bool rearrange=false)
        {
            if (panel == null || !panel.IsVisible)
            {
                return;
            }

            handleRearrange = rearrange;
            panel.IsCollapsed = !expand;
            handleRearrange = true;
        }

        /// <summary>
        /// Builds the menu at the click: the default items, collapse and expand items, a Selection
        /// submenu that uses the hairline nucleotide, and, when a panel is under the pointer, a
        /// Display submenu for scaling. MapModel and its MapItem must be set, because the distance
        /// unit is read from them.
        /// </summary>
        public IEnumerable<ICrsMenuItem> GetMenuItems(Point mouseScreenPoint)
        {
            var ret = new List<ICrsMenuItem>();
            ret.AddRange(CrsContextMenu.GetDefaultMenuItems());
            ret.AddRange(
                new List<ICrsMenuItem>
                {
                    new QualaraMenuItem("Collapse Track", "CollapseTrack", "ExpandCollapse", (sender, args) =>
                    {
                        ExpandCollapsePanel(panelUnderMouse, false, true);
                    }, 0) {ShortcutKeys = Keys.X | Keys.Control, Enabled = panelUnderMouse != null && !panelUnderMouse.IsCollapsed},
                    new QualaraMenuItem("Collapse All Tracks", "CollapseAllTracks", "ExpandCollapse", (sender, args) =>
                    {
                        ExpandCollapseAllPanels(false);
                    }, 1) {ShortcutKeys = Keys.X | Keys.Control | Keys.Alt},
                    new QualaraMenuItem("Expand Track", "ExpandTrack", "ExpandCollapse", (sender, args) =>
                    {
                        ExpandCollapsePanel(panelUnderMouse, true, true);
                    }, 2) {Enabled = panelUnderMouse != null && panelUnderMouse.IsCollapsed, ShortcutKeys = Keys.O | Keys.Control, },
                    new QualaraMenuItem("Expand All Tracks", "ExpandAllTracks", "ExpandCollapse", (sender, args) =>
                    {
                        ExpandCollapseAllPanels(true);
                    }, 3) {ShortcutKeys = Keys.O | Keys.Control | Keys.Alt }
                });
            // The hairline nucleotide is captured once, so the edge items use this value even if
            // the pointer moves before they are clicked.
            var nucPosition = CreatePositionArgument().GlobalPosition;
            var distanceUnit = MapModel.MapItem.DistanceUnit;
            var selection = SelectedSpan;
            var previousSelection = PreviousSelectedSpan;

            var group = selection.IsValid ?
                "Selection (" + ModelUtils.GetLocationText(selection.Start, selection.End, distanceUnit) + ")"
                : SELECTION_GROUP_NAME;

            var previousSelectionText = (previousSelection != null && previousSelection.IsValid) ?
                "Restore Previous Selection (" + ModelUtils.GetLocationText(previousSelection.Start, previousSelection.End, distanceUnit) + ")"
                : "Restore Previous Selection";

            var selectionMenuItem = new QualaraMenuItem(group, SELECTION_GROUP_NAME, null, 1);

            // Set Left Edge is enabled when there is no selection or the position does not pass
            // its end. Set Right Edge needs a selection and a position not before its start, so
            // these items never make the edges cross.
            var selectionMenuItems = new List<ICrsMenuItem>
            {
                new QualaraMenuItem("Set Left Edge(" + ModelUtils.GetLocationText(nucPosition, distanceUnit, true)
                                + ")", "LeftSelection",
                    null,
                    (sender, args) =>
                    {
                        SetSelectionLeft(nucPosition);
                        Refresh();
                    }, 0) {Enabled = !selection.IsValid || nucPosition <= selection.End},
                new QualaraMenuItem("Set Right Edge (" + ModelUtils.GetLocationText(nucPosition, distanceUnit, true)
                                + ")", "RightSelection",
                    null,
                    (sender, args) =>
                    {
                        SetSelectionRight(nucPosition);
                        Refresh();
                    }, 1) {Enabled = selection.IsValid && nucPosition >= selection.Start},
                new QualaraMenuItem(previousSelectionText, "PreviousSelection",
                    null,
                    (sender, args) =>
                    {
                        SelectedSpan = previousSelection;
                        Refresh();
                    }, 2) {Enabled = previousSelection != null && previousSelection.IsValid},
                new QualaraMenuItem("Clear Selection", "ClearSelection",
                    null,
                    (sender, args) => { ClearSelection(); }, 3) {Enabled = selection.IsValid}
            };

            selectionMenuItem.ChildItems = selectionMenuItems;
            selectionMenuItem.IsDropdownMenu = true;

            ret.Add(selectionMenuItem);

            if (panelUnderMouse != null)
            {
                var canToggle = !panelUnderMouse.IsCollapsed && panelUnderMouse.CanExpand;
                // One scaling step is an eighth of the panel's scale range: a minimum of 0.5 and a
                // maximum of 2.5 give 0.25.
                var increment = (panelUnderMouse.MaxScaleY - panelUnderMouse.MinScaleY)/SCALE_INCREMENTS;
                var displayMenu = new QualaraMenuItem("Display", "Display", null, 2);
                var displayMenuItems = new List<ICrsMenuItem>
                {
                    new QualaraMenuItem("Minimize track and element height", "ScaleToMin", null, (sender, args) =>
                    {
                        MinimizePanelScaleAndHeight(panelUnderMouse, true);
                    }, 0) {ShortcutKeys = Keys.Subtract | Keys.Shift | Keys.Control, ShortcutKeysDisplay = "Ctrl + Shift + '-'", Enabled = canToggle && !Qualara.Common.QualaraUtil.FloatsEqual(panelUnderMouse.ScaleY, panelUnderMouse.MinScaleY)},
                    new QualaraMenuItem("Minimize all track and element heights", "ScaleToMin", null, (sender, args) =>
                    {
                        MinimizeAllPanelScalesAndHeights();                   
                    }, 0) {ShortcutKeys = Keys.Subtract | Keys.Shift | Keys.Control | Keys.Alt, ShortcutKeysDisplay = "Ctrl + ALT + Shift + '-'", Enabled = true},
                    new QualaraMenuItem("Reduce track and element height", "ScaleDown", null, (sender, args) =>
                    {
                        ScalePanel(panelUnderMouse, increment*-1, true);
                    }, 1) {Enabled = canToggle && !Qualara.Common.QualaraUtil.FloatsEqual(panelUnderMouse.ScaleY, panelUnderMouse.MinScaleY), ShortcutKeys = Keys.Subtract | Keys.Control, ShortcutKeysDisplay = "Ctrl + '-'"},
                    new QualaraMenuItem("Reduce all track and element heights", "ScaleAllDown", null, (sender, args) =>
                    {
                        ScaleAllPanels(false, SCALE_INCREMENTS);
                    }, 1) {Enabled = true, ShortcutKeys = Keys.Subtract | Keys.Control | Keys.Alt, ShortcutKeysDisplay = "Ctrl + ALT + '-'"},
                    new QualaraMenuItem("Reset track and element height", "ResetScale", null, (sender, args) =>
                    {
                        ResetPanelScale(panelUnderMouse, true);
                    }, 2) {Enabled = canToggle && !Qualara.Common.QualaraUtil.FloatsEqual(panelUnderMouse.ScaleY, 1f), ShortcutKeys = Keys.R | Keys.Control, ShortcutKeysDisplay = "Ctrl + R"},
                    new QualaraMenuItem("Reset all track and element heights", "ResetScale", null, (sender, args) =>
                    {
                        ResetAllPanelScales();
                    }, 2) {Enabled = true, ShortcutKeys = Keys.R | Keys.Control | Keys.Alt, ShortcutKeysDisplay = "Ctrl + Alt + R"},
                    new QualaraMenuItem("Increase track and element height", "ScaleUp", null, (sender, args) =>
                    {
                        ScalePanel(panelUnderMouse, increment, true);
                    }, 3) {Enabled = canToggle && !Qualara.Common.QualaraUtil.FloatsEqual(panelUnderMouse.ScaleY, panelUnderMouse.MaxScaleY), ShortcutKeys = Keys.Add | Keys.Control, ShortcutKeysDisplay = "Ctrl + '+'"},
                    new QualaraMenuItem("Increase all track and element heights", "ScaleUp", null, (sender, args) =>
                    {
                        ScaleAllPanels(true, SCALE_INCREMENTS);
                    }, 3) {Enabled = true, ShortcutKeys = Keys.Add | Keys.Control | Keys.Alt, ShortcutKeysDisplay = "Ctrl + Alt + '+'"},
                    new QualaraMenuItem("Maximize track and element height", "ScaleToMax", null, (sender, args) =>
                    {
                        MaximizePanelScaleAndHeight(panelUnderMouse, true);
                    }, 3) {Enabled = canToggle && !Qualara.Common.QualaraUtil.FloatsEqual(panelUnderMouse.ScaleY, panelUnderMouse.MaxScaleY), ShortcutKeys = Keys.Add | Keys.Shift | Keys.Control, ShortcutKeysDisplay = "Ctrl + Shift + '+'"},
                    new QualaraMenuItem("Maximize all track and element heights", "ScaleToMax", null, (sender, args) =>
                    {
                        MaximizeAllPanelScalesAndHeights();
                    }, 3) {Enabled = true, ShortcutKeys = Keys.Add | Keys.Shift | Keys.Control | Keys.Alt, ShortcutKeysDisplay = "Ctrl + Alt + Shift + '+'"}
                };
                displayMenu.ChildItems = displayMenuItems;
                displayMenu.IsDropdownMenu = true;
                ret.Add(displayMenu);
            }
            return ret;
        }

        /// <summary>
        /// With a count, each panel steps by its own (MaxScaleY - MinScaleY)/count; without one,
        /// the step is plus or minus MaxScaleY. Layout runs once, after all panels.
        /// </summary>
        private void ScaleAllPanels(bool increase, int? numIncrements = null)
        {
            foreach (var panel in VisiblePanels)
            {
                float increment;
                if (numIncrements != null)
                {
                    increment = (panel.MaxScaleY - panel.MinScaleY) / numIncrements.Value;
                    if (!increase)
                    {
                        increment *= -1;
                    }
                }
                else
                {
                    increment = increase ? panel.MaxScaleY : panel.MaxScaleY*-1;
                }
                ScalePanel(panel, increment);
            }
            Rearrange();
        }

        private void MaximizeAllPanelScalesAndHeights()
        {
            foreach (var panel in VisiblePanels)
            {
                MaximizePanelScaleAndHeight(panel, false);
            }
            Rearrange();
        }

        /// <summary>
        /// Applies only to visible, expanded, expandable panels; the other scaling helpers use the
        /// same guard.
        /// </summary>
        private void MaximizePanelScaleAndHeight(CollapsePanel panel, bool rearrange = false)
        {
            if (panel == null || !panel.IsVisible || panel.IsCollapsed || !panel.CanExpand)
            {
                return;
            }
            panel.MaximizePanelScaleAndHeight();
            if (rearrange)
            {
                Rearrange();
            }
        }

        private void MinimizeAllPanelScalesAndHeights()
        {
            foreach (var panel in VisiblePanels)
            {
                MinimizePanelScaleAndHeight(panel, false);
            }
            Rearrange();
        }

        private void MinimizePanelScaleAndHeight(CollapsePanel panel, bool rearrange = false)
        {
            if (panel == null || !panel.IsVisible || panel.IsCollapsed || !panel.CanExpand)
            {
                return;
            }

            panel.MinimizePanelScaleAndHeight();
            if (rearrange)
            {
                Rearrange();
            }
        }

        private void ScalePanel(CollapsePanel panel, float increment, bool rearrange = false)
        {
            if (panel == null || !panel.IsVisible || panel.IsCollapsed || !panel.CanExpand)
            {
                return;
            }
            
            panel.IncrementScaleAndSize(increment);
            if (rearrange)
            {
                Rearrange();
            }
        }

        private void ResetAllPanelScales()
        {
            foreach (var panel in VisiblePanels)
            {
                ResetPanelScale(panel, false);
            }
            Rearrange();
        }

        /// <summary>
        /// Resets the element scale to 1 and resizes the panel to fit its content.
        /// </summary>
        private void ResetPanelScale(CollapsePanel panel, bool rearrange = false)
        {
            if (panel == null || !panel.IsVisible || panel.IsCollapsed || !panel.CanExpand)
            {
                return;
            }

            panel.ScaleY = 1;
            panel.ResizeToBestFit();
            if (rearrange)
            {
                Rearrange();
            }
        }

        /// <summary>
        /// Uses the clicked nucleotide as the new start, or as a one-nucleotide selection when none
        /// exists. The changed interval is then written back through SelectedSpan.
        /// </summary>
        private void SetSelectionLeft(int localNucPosition)
        {
            var selection = SelectedSpan;
            if (!selection.IsValid)
            {
                selection = new Interval(localNucPosition, localNucPosition);
            }
            else
            {
                selection.Start = localNucPosition;
            }
            SelectedSpan = selection;
            Invalidate();
        }

        private void SetSelectionRight(int localNucPosition)
        {
            var selection = SelectedSpan;
            if (!selection.IsValid)
            {
                selection = new Interval(localNucPosition, localNucPosition);
            }
            else
            {
                selection.End = localNucPosition;
            }
            SelectedSpan = selection;
            Invalidate();
        }

        /// <summary>
        /// Setting an empty Interval clears the selection.
        /// </summary>
        public void ClearSelection()
        {
            SelectedSpan = new Interval();
            Refresh();
        }
        #endregion

        /// <summary>
        /// Held-key flags, set in KeyDown and cleared in KeyUp, so a command can see which keys are
        /// held together.
        /// </summary>
        bool isPlusPressed;
        bool isMinusPressed;
        bool isRPressed;
        bool isOPressed;
        bool isXPressed;
        /// <summary>
        /// Number of steps between a panel's minimum and maximum scale.
        /// </summary>
        private const int SCALE_INCREMENTS = 8;

        /// <summary>
        /// Updates the scaling mode first, so pressing Ctrl during a drag switches to element
        /// scaling; then records the command keys and runs CheckKeyCommands. Both numpad and
        /// main-row plus and minus count.
        /// </summary>
        private void CollapseContainerControl_KeyDown(object sender, KeyEventArgs e)
        {
            CheckPanelScaling();
            isPlusPressed = isPlusPressed || e.KeyCode == Keys.Add || e.KeyCode == Keys.Oemplus;
            isMinusPressed = isMinusPressed || e.KeyCode == Keys.Subtract || e.KeyCode == Keys.OemMinus;
            isRPressed = isRPressed || e.KeyCode == Keys.R;
            isOPressed = isOPressed || e.KeyCode == Keys.O;
            isXPressed = isXPressed || e.KeyCode == Keys.X;
            CheckKeyCommands();
        }

        /// <summary>
        /// Element scaling applies only during a held-button resize of a panel that allows it, with
        /// Ctrl down or the panel's scaling overlay highlighted. The result is passed to the
        /// selection controller and to the panel's DoScale.
        /// </summary>
        private void CheckPanelScaling()
        {
            var canScale = panelToResize != null && panelToResize.PanelScalingEnabled && !clickPoint.IsEmpty && ((ModifierKeys & Keys.Control) != 0 || panelToResize.IsPanelScalingOverlayHighlighted);
            selectionController.IsPanelScalingOverlayHighlighted = panelToResize?.IsPanelScalingOverlayHighlighted ?? false;
            selectionController.IsPanelScaling = canScale;
            if (panelToResize != null)
            {
                panelToResize.DoScale = canScale;
            }
        }

        /// <summary>
        /// Acts only while Ctrl is down, and a command key is ignored while another command key is
        /// also held. Plus and minus step the panel under the pointer by one eighth of its range,
        /// Shift steps by MaxScaleY, and Alt applies to all panels (Alt+Shift by each panel's
        /// MaxScaleY). R resets, O expands and X collapses, with Alt for all panels.
        /// </summary>
        private void CheckKeyCommands()
        {
            if ((ModifierKeys & Keys.Control) == 0)
            {
                return;
            }
            if (isPlusPressed)
            {
                if (isMinusPressed || isRPressed || isOPressed || isXPressed)
                {
                    return;
                }
                if ((ModifierKeys & Keys.Alt) != 0)
                {
                    if ((ModifierKeys & Keys.Shift) != 0)
                    {
                        ScaleAllPanels(true);
                    }
                    else
                    {
                        ScaleAllPanels(true, SCALE_INCREMENTS);
                    }
                }
                else if ((ModifierKeys & Keys.Shift) != 0)
                {
                    // Maximize
                    if (panelUnderMouse != null)
                    {
                        ScalePanel(panelUnderMouse, panelUnderMouse.MaxScaleY, true);
                    }
                }
                else
                {
                    if (panelUnderMouse != null)
                    {
                        var increment = (panelUnderMouse.MaxScaleY - panelUnderMouse.MinScaleY)/SCALE_INCREMENTS;
                        ScalePanel(panelUnderMouse, increment, true);
                    }
                }
            }
            else if (isMinusPressed)
            {
                if (isPlusPressed || isRPressed || isOPressed || isXPressed)
                {
                    return;
                }
                if ((ModifierKeys & Keys.Alt) != 0)
                {
                    if ((ModifierKeys & Keys.Shift) != 0)
                    {
                        ScaleAllPanels(false);
                    }
                    else
                    {
                        ScaleAllPanels(false, SCALE_INCREMENTS);
                    }
                }
                else if ((ModifierKeys & Keys.Shift) != 0)
                {
                    //Minimize
                    if (panelUnderMouse != null)
                    {
                        ScalePanel(panelUnderMouse, panelUnderMouse.MaxScaleY * -1, true);
                    }
                }
                else
                {
                    if (panelUnderMouse != null)
                    {
                        var increment = (panelUnderMouse.MaxScaleY - panelUnderMouse.MinScaleY)/SCALE_INCREMENTS;
                        ScalePanel(panelUnderMouse, increment*-1, true);
                    }
                }
            }

            if (isRPressed)
            {
                if (isPlusPressed || isMinusPressed || isOPressed || isXPressed)
                {
                    return;
                }
                if ((ModifierKeys & Keys.Alt) != 0)
                {
                    ResetAllPanelScales();
                }
                else
                {
                    ResetPanelScale(panelUnderMouse, true);
                }
            }

            if (isOPressed)
            {
                if (isPlusPressed || isMinusPressed || isXPressed || isRPressed)
                {
                    return;
                }
                if ((ModifierKeys & Keys.Alt) != 0)
                {
                    ExpandCollapseAllPanels(true);
                }
                else
                {
                    ExpandCollapsePanel(panelUnderMouse, true, true);
                }
            }

            if (isXPressed)
            {
                if (isPlusPressed || isMinusPressed || isOPressed || isRPressed)
                {
                    return;
                }
                if ((ModifierKeys & Keys.Alt) != 0)
                {
                    ExpandCollapseAllPanels(false);
                }
                else
                {
                    ExpandCollapsePanel(panelUnderMouse, false, true);
                }
            }
        }

        /// <summary>
        /// Clears the flag of the released key so KeyDown can combine it again; other keys are
        /// ignored.
        /// </summary>
        private void CollapseContainerControl_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Add:
                case Keys.Oemplus:
                    isPlusPressed = false;
                    break;
                case Keys.Subtract:
                case Keys.OemMinus:
                    isMinusPressed = false;
                    break;
                case Keys.R:
                    isRPressed = false;
                    break;
                case Keys.O:
                    isOPressed = false;
                    break;
                case Keys.X:
                    isXPressed = false;
                    break;
            }
        }

        /// <summary>
        /// Only the designer components are released here; DisposePanels handles the panels and the
        /// controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a flat white background, double buffering against flicker while painting, and all
        /// the event handler subscriptions the control relies on.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Appearance.BackColor = Color.White;
            Appearance.Options.UseBackColor = true;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            DoubleBuffered = true;
            LookAndFeel.Style = LookAndFeelStyle.Flat;
            LookAndFeel.UseDefaultLookAndFeel = false;
            Name = "CollapseContainerControl";
            Size = new Size(377, 190);
            LocationChanged += CollapseContainerControl_LocationChanged;
            SizeChanged += CollapseContainerControl_SizeChanged;
            Paint += CollapseContainerControl_Paint;
            KeyDown += CollapseContainerControl_KeyDown;
            KeyUp += CollapseContainerControl_KeyUp;
            MouseClick += CollapseContainerControl_MouseClick;
            MouseDown += CollapseContainerControl_MouseDown;
            MouseEnter += CollapseContainerControl_MouseEnter;
            MouseLeave += CollapseContainerControl_MouseLeave;
            MouseMove += CollapseContainerControl_MouseMove;
            MouseUp += CollapseContainerControl_MouseUp;
            ResumeLayout(false);
        }
    }

}
