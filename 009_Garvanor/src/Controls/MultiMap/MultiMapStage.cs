/*
 * Draws a vertical stack of map lines, with the connectors and ribbons between them, on a
 * GraphicsDX panel, and lets the user pan, zoom, drag lines, select a span on the reference line
 * and align features. A controller pushes change flags through Update; these are batched by a
 * one-shot timer and applied by DoUpdate, which syncs line elements, connector sets, pins and the
 * reference, then arranges lines into levels and renders, animates or zooms. Rendering runs from
 * the panel's Render callback through DoRender, which draws lines, connectors, ribbons, the
 * selection runner, labels and pinned connectors in that order, translated by the stage offsets.
 * lineElements, connectorSets, SelectedSpan and OffsetX/OffsetY are shared by rendering, mouse
 * handling, arrangement and bookmarks. Layout changes are wrapped as PrepareAnimation, then the
 * change, then Animate, so the animator records start states before anything moves.
 */
using System;
using LicenseUtils = Garvanor.Common.LicenseUtils;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.Animation;
using Qualara.IO;
using Qualara.Statistics.Clustering;
using Qualara.Threading;
using NorveRel;
using NorveRel.Bookmarks;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Config;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using NorveRel.Session;
using TorleNex.GraphicsDX;
using JetBrains.Annotations;
using ServiceStack;
using Garvanor.Common;
using Garvanor.IoC;

namespace Garvanor.Controls.MultiMap
{
    [System.ComponentModel.Description( "Displays selected lines and their connectors in MultiMap view" )]
    public class MultiMapStage: DevExpress.XtraEditors.XtraUserControl,
        IMultiMapStage, IMultiMapView, IMultiMapTuning, IAnimatable, IPrefetchCapable, ISavedStateProvider, IBookmarkHost
    {
        #region ** | Internal classes

        /// <summary>
        /// Stage-wide translation. DoRender applies it as (OffsetX, -OffsetY), and the pair is the
        /// stage's animation state. OffsetY follows the vertical scroll bar, and OffsetX is changed
        /// by panning and zooming.
        /// </summary>
        public int OffsetX { get; private set; }
        public int OffsetY { get; private set; }

        /// <summary>
        /// The getter reports 0 while the scroll bar is hidden. The setter clears handleVScrollBar
        /// around its change so vScrollBar_ValueChanged does not write the value back into OffsetY.
        /// A value of zero or less only disables the bar and leaves its Value unchanged.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public int VScrollBarValue
        {
            get
            {
                return vScrollBar.Visible ? vScrollBar.Value : 0;
            }

            set
            {
                handleVScrollBar = false;
                if( value <= 0 )
                {
                    vScrollBar.Enabled = false;
                } else
                {
                    vScrollBar.Enabled = true;
                    vScrollBar.Value = value;
                }
                handleVScrollBar = true;
            }
        }

        /// <summary>
        /// Width of the drawing panel alone. The panel fills the space left beside the right-docked
        /// scroll bar, so this is smaller than the control's width.
        /// </summary>
        public int RenderWidth
        {
            get
            {
                return gdxPanel.Width;
            }
        }

        [JetBrains.Annotations.UsedImplicitly]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public IMapStage MapStage { get; set; }

        [JetBrains.Annotations.UsedImplicitly]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public MultiMapStore MultiMapStore { get; set; }

        [JetBrains.Annotations.UsedImplicitly]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public SelectLinesFormLauncher SelectLinesFormLauncher { get; set; }

        [System.ComponentModel.Browsable( false )]
        [JetBrains.Annotations.UsedImplicitly]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public UserSessionManager UserSessionManager { get; set; }

        [JetBrains.Annotations.UsedImplicitly]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public IMultiMapTuning Header { get; set; }
        [JetBrains.Annotations.UsedImplicitly]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public IConfigFileLoader ConfigFileLoader { get; set; }

        [JetBrains.Annotations.UsedImplicitly]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public ISessionLogger Logger { get; set; }

        /// <summary>
        /// True while any animation runs. RenderConnectors reads it to decide which connector list
        /// to use during motion.
        /// </summary>
        private bool DraftMode
        {
            get
            {
                return animator.IsAnimating;
            }
        }

        #region IAnimatable

        /// <summary>
        /// Order of this list is both draw order and hit-test order. UpdateReference moves the
        /// reference to the front, and HandleMouseDown moves the pressed line to the end so it is
        /// drawn last, over the others. In HandleMouseMove the last line that reports a hit becomes
        /// lineUnderMouse.
        /// </summary>
        private readonly LinkedList<LineElement> lineElements = new LinkedList<LineElement>();
        #endregion


        #endregion

        #region ** | Fields

        /// <summary>
        /// Subtracted from the panel width to get the reference line's initial width. For example,
        /// a 399-pixel panel gives 339.
        /// </summary>
        private const int RIGHT_PADDING = 60;
        /// <summary>
        /// Each wheel notch multiplies the scale by 1.1 when rolling forward and divides it by 1.1
        /// when rolling back.
        /// </summary>
        private const double ZOOM_FACTOR = 1.1;

        /// <summary>
        /// A 0..1 factor that picks the pen index among the connector pens and sets the ribbon
        /// brush alpha. With 11 pens, 0.5 gives index (10 * 0.5) = 5.
        /// </summary>
        private double connectorAlphaFactor = 0.5;
        public double RedBlueRatio = 0.5;
        public double ConnectorSlopeSensitivity = 0;
        /// <summary>
        /// Cleared while code sets the scroll bar itself, so vScrollBar_ValueChanged ignores those
        /// changes and only user scrolling moves OffsetY.
        /// </summary>
        private bool handleVScrollBar = true;
        /// <summary>
        /// OffsetX captured at mouse down. Background panning sets OffsetX to the pointer's total
        /// movement since mouse down plus this value, rather than adding up per-move deltas.
        /// </summary>
        private int lastOffsetX;
        private Point mouseDownPos;
        /// <summary>
        /// Holds the pointer X in panel coordinates and Y already shifted by OffsetY into content
        /// coordinates. It is Point.Empty after the mouse leaves, and DoRender then passes no mouse
        /// position to the lines.
        /// </summary>
        private Point mouseOverPos;
        private LineElement lineUnderMouse;
        private ILineFeature featureUnderMouse;
        private bool isOverRunner;

        /// <summary>
        /// Selection runner drawn on the reference line element. It is recreated when the reference
        /// element changes and set to null when no lines or no reference remain.
        /// </summary>
        private RunnerElement runner;
        private LineElement refLineElement;
        private LineElement lineUnderMenu;
        private ILineFeature featureUnderMenu;
        /// <summary>
        /// Feature last used by "Align connected features". Its highlight stays in pinnedFeatures
        /// until the next alignment, which first requests a PinnedFeatures update to reset the
        /// pins.
        /// </summary>
        private ILineFeature alignedFeature;
        private readonly SpinnerDX spinner;
        internal IVarietyLine ReferenceLine;
        /// <summary>
        /// Pins supplied by the controller. They are replaced on each PinnedFeatures update.
        /// </summary>
        private readonly ICollection<IItemHighlight> pinnedFeatures = new HashSet<IItemHighlight>();
        /// <summary>
        /// Transient highlights: the feature under the cursor, plus the end features of connectors
        /// found by BuildPinnedConnectors. PinnedFeatures concatenates both sets.
        /// </summary>
        private readonly ICollection<IItemHighlight> highlightedFeatures = new HashSet<IItemHighlight>();
        private IAnimator animator;
        /// <summary>
        /// The interval, in milliseconds, at which animation updates should be performed
        /// </summary>
        public const int ANIMATION_INTERVAL_MILLIS = 25;
        /// <summary>
        /// The time, in milliseconds, it takes to perform an animation
        /// </summary>
        public const int ANIMATION_PERIOD_MILLIS = 300;
        /// <summary>
        /// The time for a faster animation (less moving objects)
        /// </summary>
        public const int FAST_ANIMATION_PERIOD_MILLIS = 100;

        private bool ribbonsEnabled;
        private RibbonElement ribbonUnderMouse;
        /// <summary>
        /// Selection on the reference line, in model units. Drag edits it in place and mirrors it
        /// to the controller's TempSelectedSpan. HandleMouseUp commits it with SetSelectedSpan when
        /// RunnerUpdated is set.
        /// </summary>
        public IntervalD SelectedSpan;
        /// <summary>
        /// Zoom request kept by ZoomLineIntoRegion when its line has no element yet. DoUpdate
        /// retries it on a Busy update once the controller's progress is complete or absent.
        /// </summary>
        private IntervalD requestedZoomSpan;
        private IVarietyLine requestedZoomLine;
        /// <summary>
        /// One element per from/to line pair. A Connectors update replaces the whole dictionary
        /// with sets built from the controller's list.
        /// </summary>
        private IDictionary<ConnectorSetKey, ConnectorSetElement> connectorSets = 
            new LinkedDictionary<ConnectorSetKey, ConnectorSetElement>();

        /// <summary>
        /// Flags gathered while the batch timer runs. The first update in a quiet period is applied
        /// at once and starts the timer. Updates arriving within the next 55 ms are OR-ed here and
        /// applied together when the timer fires.
        /// </summary>
        private MultiMapUpdate pendingUpdates = MultiMapUpdate.None;
        private QualaraTimer pendingUpdatesTimer;
        private const int UPDATE_DELAY_MILLIS = 55;
        private readonly IList<IFeatureClickHandler> featureClickHandlers = new List<IFeatureClickHandler>();
        private MultiMapStageAssets fixedAssets;
        private ClusterColors clusterColors;
        /// <summary>
        /// Bookmark states per line id that are waiting for their lines to load.
        /// RestoreElementPositions removes each entry once it has been applied.
        /// </summary>
        private IDictionary<NumId, VarietyLineState> elementStateToRestore;
        /// <summary>
        /// While set, automatic ordering and arrangement are skipped so the restored layout stays.
        /// DisplayAvailableLines drops it when the displayed set of lines no longer matches the
        /// bookmark.
        /// </summary>
        private IMultiMapBookmarkState bookmarkState;
        private bool renderOffScreen;

        /// <summary>
        /// Reusable buffers for connector binning in RenderSetConnectors. Both are cleared at the
        /// start of each binning pass.
        /// </summary>
        private readonly IDictionary<ConnectorCoords, int> reducedConnectors = new Dictionary<ConnectorCoords, int>();
        private readonly List<ConnectorCoords> allConnectors = new List<ConnectorCoords>();
        /// <summary>
        /// totalRenderHeight is the lowest line bottom found in the last render and drives the
        /// scroll range. oldScrollbarMaximum keeps the bar's settings from being rewritten when the
        /// range has not changed.
        /// </summary>
        private int totalRenderHeight, oldScrollbarMaximum;

        private IMultiMapController _parentController;
        private HashSet<NumId> currentLineIds;

        internal const int MOUSE_TOLERANCE_PIX = 5;
        private int controlWidth;
        private int renderHeight;
        /// <summary>
        /// Twice the control width, set on each RenderConnectors call. It sets the binning limit
        /// and the fade applied to connectors that overshoot the view.
        /// </summary>
        private int screenExtents;
        private const int CONNECTOR_REDUCTION_FACTOR = 2;
        /// <summary>
        /// In slope mode, connectors whose alpha factor falls to 0.02 or below are not drawn at
        /// all.
        /// </summary>
        private const double MIN_CONNECTOR_ALPHA_FACTOR = 0.02;
        /// <summary>
        /// Set when a ctrl-drag selection or a runner drag changed SelectedSpan. It tells
        /// HandleMouseUp to commit the span to the controller.
        /// </summary>
        public bool RunnerUpdated;
        private int lastWidth;
        /// <summary>
        /// Pointer X (less OffsetX) and Y at the previous drag step. Drag measures per-move deltas
        /// from these and updates them after each step.
        /// </summary>
        private int lastMouseScrollX;
        private int lastMouseY;

        #endregion

        #region MultiMapStage class implementation

        #region ** | Construction
        /// <summary>
        /// InitializeComponent runs first because the spinner, the animator and the render callback
        /// all need gdxPanel. The field resets repeat the initializers so the defaults are explicit
        /// before oldOptions is built from them. The Disposed handler releases the animator, the
        /// batch timer, the GPU assets, the cluster colors and every set's ribbons.
        /// </summary>
        public MultiMapStage()
        {
            InitializeComponent();
            fixedAssets = null;
            SetClusterColors( MultiMapUtils.CreateClusterColors( true ) );

            connectorAlphaFactor = 0.5;
            RedBlueRatio = 0.5;
            ConnectorSlopeSensitivity = 0;
            handleVScrollBar = true;
            OffsetX = OffsetY = 0;
            renderOffScreen = false;
            totalRenderHeight = 0;
            oldScrollbarMaximum = 0;
            // Default options. RestoreOptions and RestoreClusteringOptions fall back to these
            // until a saved control state or a bookmark replaces them.
            oldOptions = new MultiMapOptions 
            { 
                ConnectorAlphaFactor = connectorAlphaFactor,
                RedBlueRatio = RedBlueRatio,
                EnableRibbons = false,
                ConnectorSlopeSensitivity = ConnectorSlopeSensitivity,
                RibbonDensity = new Dictionary<TrackType, double>
                {
                    [TrackType.SYNTENY_TRACK] = 0.03,
                    [TrackType.SYNTENY_TRACK] = 0.008
                }
            };
            requestedZoomLine = null;
            requestedZoomSpan = null;
            ribbonsEnabled = false;
            ribbonUnderMouse = null;
            AutoArrangeOnLineEdit = true;

            Hades.AutoWire( this );

            spinner = new SpinnerDX( gdxPanel );
            GuiUtils.ConfigureLargeSpinner( spinner );
            spinner.AutoCenter = false;

            animator = new TimerAnimator(gdxPanel)
            {
                TimerIntervalMillis = ANIMATION_INTERVAL_MILLIS
            };
            // When an animation ends, every line's ZoomHighlightSpan is cleared, so a span set for
            // ZoomIn or ZoomInStage does not outlive its animation.
            animator.AnimationOver += (s, e) =>
            {
                foreach( var line in lineElements )
                {
                    line.ZoomHighlightSpan = null;
                }
            };

            // With AutoReset off the timer fires once per batch window. Update restarts it for the
            // next batch.
            pendingUpdatesTimer = new QualaraTimer( UPDATE_DELAY_MILLIS, nameof( MultiMapStage ) + " pending updates" ) 
            { AutoReset = false };

            pendingUpdatesTimer.Elapsed += pendingUpdatesTimer_Elapsed;

            MouseWheel += MultiMapStage_MouseWheel;

            // Handlers are disposed and set to null so that Update, which returns on a null timer,
            // becomes a no-op after disposal.
            Disposed += ( s, e ) =>
            {
                if (animator != null) {
                    ( (IDisposable)animator ).Dispose();
                    animator = null;
                }

                if (pendingUpdatesTimer != null) {
                    pendingUpdatesTimer.Dispose();
                    pendingUpdatesTimer = null;
                }

                fixedAssets?.Dispose();
                clusterColors?.Dispose();

                foreach (ConnectorSetElement connectorSet in connectorSets.Values)
                {
                    connectorSet?.DisposeRibbons();
                }
            };

            gdxPanel.Render = this_Render;
        }
        
        /// <summary>
        /// The stage owns its cluster colors, so the previous instance is disposed before it is
        /// replaced.
        /// </summary>
        private void SetClusterColors( ClusterColors newClusterColors )
        {
            if( clusterColors != null ) clusterColors.Dispose();
            clusterColors = newClusterColors;
        }
        #endregion


        internal IEnumerable<IItemHighlight> PinnedFeatures
        {
            get { return pinnedFeatures.Concat( highlightedFeatures ); }
        }

        /// <summary>
        /// Handlers are added in a fixed order, and OnFeatureClicked takes the first handler whose
        /// track types match. The marker handler is therefore asked before the annotation handler.
        /// </summary>
        public void ConfigureClickHanlders( IMapStage mapStage )
        {
            featureClickHandlers.Add( new MarkerFeatureClickHandler( mapStage, this ) );
            featureClickHandlers.Add( new AnnotFeatureClickHandler( mapStage, this ) );
        }

        #region IMultiMapView Members

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public IMultiMapControllerBase ParentController
        {
            get
            {
                return _parentController;
            }
            set {
                if ( value != null && !( value is IMultiMapController ) )
                   throw new ArgumentException( "Expected IMultimapController but got " + value.GetType().Name, "value" );
                if ( !ReferenceEquals( _parentController, value ) )
                {
                    _parentController = (IMultiMapController)value;
                    ribbonsEnabled = _parentController?.EnableRibbons ?? false;
                    RestoreClusteringOptions();
                }
            }
        }

        public MultiMapUpdate SupportedUpdates
        {
            get { return MultiMapUpdate.All; }
        }

        /// <summary>
        /// When idle, applies the flags at once and opens a batch window. If the timer has stopped
        /// but an earlier batch is still waiting for the UI thread, the new flags join that batch
        /// instead of running ahead of it. Example: Update(Connectors) runs immediately; an
        /// Update(Busy) 20 ms later is only OR-ed into pendingUpdates and is applied when the timer
        /// elapses.
        /// </summary>
        public void Update( MultiMapUpdate updates )
        {
            if (pendingUpdatesTimer == null) return;

            if (pendingUpdatesTimer.Enabled)
            {
                pendingUpdates |= updates;
            } else
            {
                pendingUpdatesTimer.Start();

                if (pendingUpdates == MultiMapUpdate.None)
                {
                    DoUpdate(updates);
                } else
                {
                    pendingUpdates |= updates;
                }
            }
        }

        /// <summary>
        /// The timer fires off the UI thread, so the work is marshalled. The pending flags are read
        /// and reset before DoUpdate so flags raised during DoUpdate start a new batch.
        /// </summary>
        private void pendingUpdatesTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.UIThread( () =>
            {
                var updates = pendingUpdates;
                pendingUpdates = MultiMapUpdate.None;
                DoUpdate(updates);
            } );
        }

        /// <summary>
        /// Applies the flags in a fixed order: span and lines, connectors, ribbons, reference,
        /// displayed lines, busy spinner, pins, pinned ribbon, sort order, span zoom and neighbour
        /// connectors. It then renders if needed, applies bookmark positions, and finally performs
        /// one of a deferred line zoom, a layout animation or a plain invalidate.
        /// </summary>
        private void DoUpdate(MultiMapUpdate updates) 
        {
            if (requestedZoomSpan != null && !requestedZoomSpan.IsValid) {
                requestedZoomSpan = null;
            }

            bool containsDisplayedLines = false;
            // Only reference, span and sort changes animate. No animation runs while bookmark
            // states are pending, because restored positions must land exactly.
            bool doAnimation = ( updates & ( MultiMapUpdate.Reference | MultiMapUpdate.SelectedSpan | MultiMapUpdate.SortOrder ) ) != 0
                && (elementStateToRestore == null || elementStateToRestore.Count == 0);
            bool doLineZoom = false;
            // A deferred line zoom is tried only on a Busy update once loading is finished. A
            // layout animation that has not already started is then dropped, and PrepareAnimation
            // below is skipped with it.
            if (requestedZoomSpan != null && updates.HasFlag(MultiMapUpdate.Busy))
            {
                var progress = ParentController?.Progress;
                if (progress == null || progress.Progress >= progress.Maximum) {
                    doLineZoom = true;
                    if (doAnimation && !animator.IsAnimating)
                        doAnimation = false;
                }
            }

            var renderNeeded = false;
            if(doAnimation) PrepareAnimation();

            bool refreshed = false;
            // RibbonDensity is saved into oldOptions before the line set changes, because the
            // track type is read from the first line element. When lines appear on an empty stage,
            // the stored clustering options are reapplied for the new track type.
            if( updates.HasFlag( MultiMapUpdate.SelectedSpan ) )
            {
                UpdateClusteringOptions( oldOptions );
                var linesBefore = lineElements.Count;
                containsDisplayedLines = renderNeeded = DisplayAvailableLines();
                refreshed = true;
                if (linesBefore == 0 && lineElements.Count > 0)
                    RestoreClusteringOptions();
            }

            // Rebuilds all connector sets from the controller. A set that connects to the
            // reference and was not present before triggers auto-arrangement. For example, adding
            // line B connected to reference A creates the new key (A, B).
            if( updates.HasFlag( MultiMapUpdate.Connectors ) )
            {
                var allConnectors = _parentController?.GetAllConnectors();
                bool relevantNewSetFound = false;
                var newConnectorSets = new LinkedDictionary<ConnectorSetKey, ConnectorSetElement>();
                if( allConnectors != null )
                    foreach( var conn in allConnectors )
                    {
                        var key = new ConnectorSetKey( conn.FromLine, conn.ToLine );
                        newConnectorSets[key] = new ConnectorSetElement( conn );
                        relevantNewSetFound = relevantNewSetFound 
                            || ReferenceLine != null && conn.IsConnectedTo( ReferenceLine ) && !connectorSets.ContainsKey(key);
                    }
                ribbonsEnabled = ParentController?.EnableRibbons ?? false;
                connectorSets = newConnectorSets;
                if (relevantNewSetFound) {
                    AutoArrangeConnectedLines();
                }
            }

            // With ribbons on, each set's ribbons are disposed and recreated and the cluster
            // colors are rebuilt from the multi-color option. Both ribbon and line-property
            // changes force a render.
            if( ( updates & ( MultiMapUpdate.Ribbons | MultiMapUpdate.LineProperties ) ) != 0 )
            {
                // toggle for the whole multimap
                ribbonsEnabled = ParentController?.EnableRibbons ?? false;

                if( ribbonsEnabled )
                {
                    foreach( var set in connectorSets.Values )
                    {
                        set.DisposeRibbons();
                        set.CreateRibbons();
                    }
                    SetClusterColors( MultiMapUtils.CreateClusterColors( ParentController?.ClusteringOptions?.MultiColor ) );
                }

                renderNeeded = true;
            }

            if( updates.HasFlag( MultiMapUpdate.Reference ) )
            {
                UpdateReference();
            }

            if( updates.HasFlag( MultiMapUpdate.LineProperties ) )
            {
                refreshed = true;
                renderNeeded = true;
            }
            // DisplayAvailableLines runs here only if the SelectedSpan branch has not already
            // synced the lines in this pass.
            if( ( updates & ( MultiMapUpdate.DisplayedLines | MultiMapUpdate.LineProperties ) ) != 0 && !containsDisplayedLines )
            {
                containsDisplayedLines = DisplayAvailableLines();
                if( containsDisplayedLines )
                    renderNeeded = true;
            }

            if( updates.HasFlag( MultiMapUpdate.Busy ) )
            {
                bool busy = ParentController?.Busy ?? false;
                spinner.Visible = busy;
            }

            // Both feature sets and every cached pinned-connector list are reset, so the next
            // render rebuilds pinned connectors from the new pins.
            if( updates.HasFlag( MultiMapUpdate.PinnedFeatures ) )
            {
                pinnedFeatures.Clear();
                highlightedFeatures.Clear();
                ClearPinnedConnectors();

                var commonPinnedFeatures = _parentController?.PinnedFeatures;
                if( commonPinnedFeatures != null )
                    pinnedFeatures.AddRange( commonPinnedFeatures );
            }

            // Maps the controller's pinned ribbon to the local ribbon element and renders only
            // when that element changes.
            if (updates.HasFlag(MultiMapUpdate.PinnedRibbons))
            {
                var newRibbonUnderMouse = FindRibbon( ParentController.PinnedRibbon );
                if (!ReferenceEquals(ribbonUnderMouse, newRibbonUnderMouse))
                {
                    ribbonUnderMouse = newRibbonUnderMouse;
                    renderNeeded = true;
                }
            }

            // Levels are reassigned by common-feature ranking, then the layout is auto-arranged,
            // unless a bookmark holds the layout.
            if( updates.HasFlag( MultiMapUpdate.SortOrder ) )
            {
                OrderLinesByCommonFeatures();
                DoAutoArrange();
            }

            if( ParentController != null )
            {
                // A clone is stored because Drag edits SelectedSpan in place, and the controller's
                // object must change only when the span is committed.
                if( ( updates & MultiMapUpdate.SelectedSpan ) != 0 && _parentController.SelectedSpan != null )
                {
                    SelectedSpan = (IntervalD)_parentController.SelectedSpan.Clone();
                    if (_parentController.ZoomOnSelectedSpan)
                    {
                        // The stage zoom starts its own animation. A non-null refLineElement is
                        // assumed here.
                        refLineElement.ZoomHighlightSpan = SelectedSpan;
                        ZoomInStage();
                        // The zoom's animation replaces the layout one, which would end it where it began.
                        doAnimation = false;
                    }
                }

                // Neighbour connector pairs depend on line levels, so they are resent after the
                // line set or its properties change.
                if( refreshed )
                {
                    UpdateNeighborConnectors();
                }

            }

            if( renderNeeded ) gdxPanel.RefreshIfNeeded();

            // Restored bookmark positions override both the layout animation and any deferred
            // zoom, and they force a render.
            if (RestoreElementPositions()) {
                doAnimation = doLineZoom = false;
                renderNeeded = true;
            }

            // A successful deferred zoom clears the request. Otherwise the prepared animation
            // runs. If neither applies and nothing was rendered above, the panel is just
            // invalidated.
            if (doLineZoom && ExecuteZoomLineIntoRegion( requestedZoomLine, requestedZoomSpan ) ) {
                requestedZoomSpan = null;
                requestedZoomLine = null;
            } else if (doAnimation) {
                Animate();
            } else if( !renderNeeded ) {
                gdxPanel.Invalidate();
            }
        }

        /// <summary>
        /// Finds the set by its line-pair key and then the ribbon with the pinned cluster number.
        /// Returns null when the pin, the set or its ribbons are missing.
        /// </summary>
        private RibbonElement FindRibbon(RibbonHighlight pinnedRibbon)
        {
            if (pinnedRibbon == null) return null;
            if (!connectorSets.TryGetValue(pinnedRibbon.Lines, out ConnectorSetElement connectorSet)) return null;

            IList<RibbonElement> ribbonElements = connectorSet.RibbonElements;
            return ribbonElements?.FirstOrDefault( r => r.Ribbon.ClusterNo == pinnedRibbon.ClusterNo );
        }

        private void DisposeRibbons()
        {
            foreach (ConnectorSetElement connectorSet in connectorSets.Values) {
                connectorSet.DisposeRibbons();
            }
        }

        #endregion

        #region ** | Computer-Aided arrangement

        /// <summary>
        /// Does nothing while a bookmark is active. Resets horizontal scroll, fits the reference to
        /// the view, then sizes and places each arrangeable non-reference line against the
        /// reference through that pair's connector set. Lines without such a set keep their
        /// placement but are still restacked into levels.
        /// </summary>
        private void AutoArrangeConnectedLines()
        {
            if( bookmarkState != null ) return;

            OffsetX = lastOffsetX = 0;
            RescaleReferenceToFit();
            
            var linesToArrange = lineElements.Where(le => !Equals(ReferenceLine, le.LineModel) && CanAutoArrange(le));
            foreach( var lineElement in linesToArrange )
            {
                ConnectorSetElement connectorSet;
                if (
                    connectorSets.TryGetValue( new ConnectorSetKey( ReferenceLine, lineElement.LineModel ),
                                               out connectorSet ) )
                {
                    CalculateBestPlacement( connectorSet.ConnectorSet, lineElement );
                }
            }

            StackLines();

            LockLinesIfNeeded();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CalculateBestPlacement(ConnectorSet set, LineElement lineElement)
        {
            lineElement.AdjustSizeAndPlacement(set, refLineElement);
        }

        /// <summary>
        /// Brings lineElements in line with the controller's displayed lines. Missing elements are
        /// removed, new ones are appended at the initial reference width, and inversion is synced.
        /// Returns true when elements were added or removed. Removal happens before the license
        /// check, so unlicensed sessions still lose lines that were taken away.
        /// </summary>
        private bool DisplayAvailableLines()
        {
            bool refreshed = false;
            var newLines = _parentController.DisplayedLines;
            var removedLinesCount = lineElements.RemoveWhere(l => !newLines.Contains(l.LineModel));
            var newSize = lineElements.Count;

            // Unlicensed users will only see reference, and in fact may have never selected
            // additional lines to display!
            if( newLines.Count > 0 && !LicenseUtils.CheckLicenseSession( UserSessionManager, false ) )
                return true;

            foreach (var line in newLines)
            {
                var lineElement = lineElements.FirstOrDefault( le => Equals( le.LineModel, line ) );
                if( lineElement == null )
                {
                    var newLineElement = new LineElement( line, 0, GetInitialRefLineElementWidth(), this );
                    lineElements.AddLast( newLineElement );
                }
                else if( lineElement.IsInverted != line.Inverted )
                {
                    // Inversion pivots on the line's current on-screen center, so the line flips
                    // in place.
                    lineElement.SetInvert( line.Inverted, lineElement.ScreenRectPix.CenterX() );
                }
            }

            if( lineElements.Count > newSize || removedLinesCount > 0 )
                refreshed = true;

            // With no lines left, the runner and the controller's reference are cleared.
            if (!lineElements.Any())
            {
                runner = null;
                _parentController.ReferenceLine = null;
            }

            // A bookmark stays active only while the displayed line ids match its own line set.
            // For example, if a bookmark of three lines is active and the user adds a fourth, the
            // counts differ, so the bookmark and its pending states are dropped and
            // auto-arrangement resumes.
            if (bookmarkState?.VarietyLines != null) {
                bool resetBookmark = bookmarkState.VarietyLines.Count != newLines.Count;
                if (!resetBookmark ) {
                    if (currentLineIds == null) {
                        currentLineIds = new HashSet<NumId>();
                    } else {
                        currentLineIds.Clear();
                    }
                    currentLineIds.AddRange( newLines.Select( l => l.LineId ) );
                    if (!bookmarkState.VarietyLines.All( vs => currentLineIds.Contains( vs.LineId ) )) {
                        resetBookmark = true;
                    }
                }

                if (resetBookmark) {
                    bookmarkState = null;
                    elementStateToRestore = null;
                }
            }
            return refreshed;
        }

        /// <summary>
        /// Applies saved states only to lines that have finished loading and removes each applied
        /// entry, so every state is used once. Lines still loading keep their entries for a later
        /// DoUpdate. Returns whether anything was applied.
        /// </summary>
        private bool RestoreElementPositions()
        {
            if (elementStateToRestore == null) return false;

            bool somethingApplied = false;
            foreach (var lineElement in lineElements)
            {
                if (lineElement.LineModel.IsLoaded() && elementStateToRestore.TryGetValue(lineElement.LineModel.LineId, out VarietyLineState state)) {
                    lineElement.RestoreBookmark( state );
                    somethingApplied = true;
                    elementStateToRestore.Remove( lineElement.LineModel.LineId );
                }
            }
            return somethingApplied;
        }

        /// <summary>
        /// Gives the reference level 0 and the other automatic lines levels 1, 2, 3 and so on, in
        /// descending common-feature order. Example: sorted B, reference, C gives B level 1,
        /// reference 0 and C level 2. Manually placed lines keep their levels.
        /// </summary>
        private void OrderLinesByCommonFeatures()
        {
            if (bookmarkState != null) return;

            int shelfNo = 1;
            var orderedElements = lineElements.ToList();
            orderedElements.Sort( CompareLinesByCommonFeaturesDescending );
            foreach( var line in orderedElements.Where( l => !l.IsManuallyPlaced ) )
            {
                line.Level = line.LineModel.Equals( ReferenceLine ) ? 0 : shelfNo++;
            }
        }

        /// <summary>
        /// Manually placed lines are seeded first at their current levels. The remaining lines are
        /// then placed in descending common-feature order, each on the first level where it fits.
        /// </summary>
        private void StackLines()
        {
            var fixedLines = new List<LineElement>();
            var linesToStack = new List<LineElement>();
            foreach (var le in lineElements) {
                if (le.IsManuallyPlaced) {
                    fixedLines.Add( le );
                } else {
                    linesToStack.Add( le );
                }
            }
            linesToStack.Sort( CompareLinesByCommonFeaturesDescending );

            DoStackLines(fixedLines, linesToStack);
        }

        /// <summary>
        /// Descending SortKey, with ties broken by descending LineId. The order is total, so
        /// sorting gives the same order every time.
        /// </summary>
        private static int CompareLinesByCommonFeaturesDescending(LineElement ea, LineElement eb)
        {
            int result = eb.SortKey.CompareTo( ea.SortKey );
            var la = ea.LineModel;
            var lb = eb.LineModel;
            return result == 0 ? lb.LineId.CompareTo( la.LineId ) : result;
        }

        /// <summary>
        /// Ascending level, then ascending rank, then descending LineId. AutoPlace uses it to
        /// process lower lines from top to bottom.
        /// </summary>
        private static int CompareLinesByLevelAndRank( LineElement ea, LineElement eb )
        {
            int result = ea.Level.CompareTo( eb.Level );
            if (result != 0) return result;

            result = ea.Rank.CompareTo( eb.Rank );
            if (result != 0) return result;

            var la = ea.LineModel;
            var lb = eb.LineModel;
            return result == 0 ? lb.LineId.CompareTo( la.LineId ) : result;
        }

        

        /// <summary>
        /// The reference is forced to level 0 and never enters the distributor. Returns true if any
        /// other line's level changed.
        /// </summary>
        private bool DoStackLines([CanBeNull] IEnumerable<LineElement> fixedLines, 
            [NotNull] IEnumerable<LineElement> linesOrderedByLevel)
        {
            bool arranged = false;


            var distributor = new LevelDistributor();
            if (fixedLines != null)
            {
                foreach (var line in fixedLines)
                {
                    SeedLine( distributor, line );
                }
            }
                
            foreach (var line in linesOrderedByLevel)
            {
                if (Equals(ReferenceLine, line.LineModel)) {
                    line.Level = 0;
                    continue;
                }

                if (PlaceLine(distributor, line))
                    arranged = true;
            }

            return arranged;
        }

        /// <summary>
        /// Non-reference levels start at 1 while distributor slots start at 0, hence the minus one
        /// here and the plus one in PlaceLine. A level-2 line occupies slot 1.
        /// </summary>
        private void SeedLine(LevelDistributor ld, LineElement line)
        {
            int ll = (int) line.Level;
            ld.SeedInterval (line.PlacementSpan, ll - 1);
        }

        /// <summary>
        /// Puts the line's span in the first free slot and converts it to a level. For example,
        /// slot 0 becomes level 1. Returns true only if the level changed.
        /// </summary>
        private bool PlaceLine( LevelDistributor ld, LineElement line )
        {
            int nl = ld.PlaceInterval( line.PlacementSpan ) + 1;
            if (nl != (int) line.Level) {
                line.Level = nl;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Places one line next to the reference through their connector set, then finds it a
        /// level. Lines ranked above it keep their levels and block slots. The target takes the
        /// first free level. Lower-ranked lines it now overlaps are pushed down, and the push
        /// cascades. Requires a reference, at least two lines and a connector set with the
        /// reference.
        /// </summary>
        private void AutoPlace( LineElement targetLine )
        {
            if( ReferenceLine == null || lineElements.Count < 2 ) return;

            ConnectorSetElement connectorSet;
            if (!connectorSets.TryGetValue(new ConnectorSetKey(ReferenceLine, targetLine.LineModel), out connectorSet))
                return;

            CalculateBestPlacement( connectorSet.ConnectorSet, targetLine );
            // Levels and ranks are first recomputed from current screen positions, so the seeding
            // below starts from what is on screen.
            SnapLines();
            
            var lowerLines = new List<LineElement>();
            var distributor = new LevelDistributor();

            foreach (var line in lineElements)
            {
                if (Equals(ReferenceLine, line.LineModel)) continue;
                if (Equals(targetLine.LineModel, line.LineModel)) continue;

                if (line.SortKey > targetLine.SortKey) {
                    SeedLine(distributor, line);
                } else {
                    lowerLines.Add(line);
                }
            }

            PlaceLine(distributor, targetLine);
            // Marked automatic so later stacking may move it again.
            targetLine.IsManuallyPlaced = false;

            var targetSpan = targetLine.PlacementSpan;
            foreach (var line in lowerLines)
            {
                // Lower lines on the target's new level whose spans touch it move down one level.
                if ((int) line.Level == (int) targetLine.Level && line.PlacementSpan.Touches( targetSpan )) {
                    line.Level += 1;
                }
            }

            lowerLines.Sort( CompareLinesByLevelAndRank );

            // Each pass takes the top line, moves later lines on the same level that touch it down
            // one, and keeps only those moved lines plus all deeper lines. Same-level lines that
            // do not touch are finished. The first line is always dropped, so the loop ends.
            // Example: X and Y both on level 2 and overlapping; X stays and Y moves to 3; the next
            // pass starts from Y.
            while (lowerLines.Count > 0)
            {
                var remainingLines = new List<LineElement>( lowerLines.Count );
                var first = lowerLines[0];
                int level = (int) first.Level;
                targetSpan = first.PlacementSpan;

                int i = 1;
                for (; i < lowerLines.Count; i++)
                {
                    var line = lowerLines[i];
                    if ((int) line.Level > level) break;

                    var span = line.PlacementSpan;
                    if (span.Touches(targetSpan)) {
                        line.Level += 1;
                        remainingLines.Add( line );
                    }
                }

                for( ; i < lowerLines.Count; i++ )
                {
                    remainingLines.Add( lowerLines[i] );
                }

                remainingLines.Sort( CompareLinesByLevelAndRank );
                lowerLines = remainingLines;
            }
        }

        /// <summary>
        /// Adopts the controller's reference line. If it is unchanged, this only makes sure a
        /// runner exists. Otherwise the new reference element moves to the front at level 0, its
        /// connectors are enabled, manual positions are cleared unless bookmark states are pending,
        /// and the stage is auto-arranged. Without a license the reference is recorded but nothing
        /// else changes.
        /// </summary>
        private void UpdateReference()
        {
            if( ParentController == null ) return;
            bool mayHaveRestoredLines = elementStateToRestore != null && elementStateToRestore.Count > 0;

            var oldReferenceLine = _parentController.ReferenceLine;
            if (Equals(oldReferenceLine, ReferenceLine))
            {
                if (runner == null && refLineElement != null) {
                    runner = new RunnerElement( refLineElement );
                }

                return;
            } 

            // Rebuilt while refLineElement still points to the previous reference, before
            // ReferenceLine changes.
            refLineElement?.RebuildLabel();

            ReferenceLine = oldReferenceLine;
            if (ReferenceLine == null || !lineElements.Any()) {
                runner = null;
                return;
            }

            if(!LicenseUtils.CheckLicenseSession( UserSessionManager, false ))
                return; // Do not expose extra plates for free app, but keep the reference
            refLineElement = lineElements.FirstOrDefault(line => Equals(line.LineModel, ReferenceLine));
            if (refLineElement == null) return;

            refLineElement.RebuildLabel();
            if (!mayHaveRestoredLines)
                refLineElement.IsManuallyPlaced = false; // reference will not be stacked
            if (runner == null || !Equals( runner.ParentLineElement, refLineElement ) ) {
                runner = new RunnerElement( refLineElement );
            }
            lineElements.Remove(refLineElement);
            lineElements.AddFirst(refLineElement);
            refLineElement.Level = 0;

            _parentController.EnableConnectors( refLineElement.LineModel, true );

            if (!mayHaveRestoredLines)
                ClearManualLinePositions();
            DoAutoArrange();
        }

        /// <summary>
        /// Makes every line eligible again for automatic stacking and sizing.
        /// </summary>
        private void ClearManualLinePositions()
        {
            foreach (var le in lineElements)
            {
                le.IsManuallyPlaced = false;
            }
        }

        #endregion

        

        /// <summary>
        /// Draws one frame in content coordinates and notes which feature is under the cursor. It
        /// then updates the cursor and, except for off-screen renders, the scroll bar range. A line
        /// is drawn only if its vertical extent overlaps the window from OffsetY to OffsetY plus
        /// the panel height, unless the whole stage is being rendered off screen.
        /// </summary>
        private void DoRender(GraphicsDX g, MultiMapStageAssets assets)
        {
            bool hasCursor = Cursor == Cursors.Hand;
            renderHeight = gdxPanel.Height;
            g.TranslateTransform( OffsetX, -OffsetY );

            int botY = renderHeight + OffsetY;
            // X is shifted by OffsetX into content coordinates. Y already includes OffsetY from
            // HandleMouseMove.
            var adjustedMousePos = !mouseOverPos.IsEmpty ? new Point( mouseOverPos.X - OffsetX, mouseOverPos.Y ) : ( Point? ) null;
            ILineFeature featureUnderCursor = null;
            totalRenderHeight = 0;
            try
            {
                // The runner is drawn only when the reference line was drawn in this pass, or
                // during an off-screen render.
                bool refAfterRunner = renderOffScreen;
                foreach( var line in lineElements )
                {
                    var bottomScreenY = line.BottomScreenY;
                    if (renderOffScreen || (bottomScreenY >= OffsetY && line.ScreenY <= botY)) {
                        if (!refAfterRunner) refAfterRunner = ReferenceEquals( line, refLineElement );
                        var candidateFeature = line.Render( g, assets, adjustedMousePos, false );
                        if (candidateFeature != null)
                            featureUnderCursor = candidateFeature;
                    }

                    // Taken over all lines, visible or not, so the scroll range covers the whole
                    // stack.
                    if (bottomScreenY > totalRenderHeight)
                        totalRenderHeight = bottomScreenY;
                }

                RenderConnectors( g, assets, clusterColors );

                if (refAfterRunner) {
                    runner?.Render(g, assets);
                }
                
                lineUnderMouse?.DrawLabel(g, assets, default(Rectangle));

                // render the labels on top bypassing the lines as well
                foreach (var line in lineElements)
                {
                    var candidateFeature = line.RenderDetailedFeatureLabels( g, assets, adjustedMousePos );
                    if (candidateFeature != null)
                        featureUnderCursor = candidateFeature;
                }

                // When the hovered feature changes, the highlight is replaced and cached pinned
                // connectors are dropped. RenderPinnedConnectors then rebuilds them for the new
                // feature later in this same pass. The extra invalidate redraws the parts already
                // drawn in this frame with the new highlight.
                if( !Equals( featureUnderCursor, featureUnderMouse ) )
                {
                    highlightedFeatures.Clear();
                    featureUnderMouse = featureUnderCursor;
                    if( featureUnderMouse != null ) highlightedFeatures.Add( featureUnderMouse.ToItemHighlight() );
                    ClearPinnedConnectors();
                    gdxPanel.Invalidate();
                }

                RenderPinnedConnectors(g, assets);
            }
            finally
            {
                g.ResetTransform();
            }

            if( ( featureUnderMouse != null ) != hasCursor )
                Cursor = featureUnderMouse != null ? Cursors.Hand : Cursors.Default;

            // Example: total height 900 and panel height 400 give maximum 501, LargeChange 100
            // (integer 501/5) and Maximum 606. When the content fits, the bar is disabled and
            // OffsetY returns to 0.
            if ( !renderOffScreen ) {
                handleVScrollBar = false;
                if( totalRenderHeight >= renderHeight)
                {
                    var scrollBarMaximum = totalRenderHeight - renderHeight + 1;
                    if (scrollBarMaximum != oldScrollbarMaximum) {
                        oldScrollbarMaximum = scrollBarMaximum;
                        vScrollBar.LargeChange = scrollBarMaximum / 5;
                        vScrollBar.Maximum = scrollBarMaximum + vScrollBar.LargeChange + 5;
                        if (!vScrollBar.Enabled )
                            vScrollBar.Enabled = true;
                    }
                } else
                {
                    if (vScrollBar.Enabled)
                        vScrollBar.Enabled = false;
                    OffsetY = 0;
                    oldScrollbarMaximum = 0;
                }
                handleVScrollBar = true;
            }
        }

        /// <summary>
        /// Draws sets that touch the reference first and neighbour sets after them, so neighbour
        /// connectors lie on top. Sets without ribbons get plain connectors. With ribbons, noise
        /// connectors are drawn first, then the ribbon bodies, cut at the selection where the
        /// reference is involved. The ribbon under the mouse also gets its own connectors drawn in
        /// its cluster color.
        /// </summary>
        private void RenderConnectors(GraphicsDX g, MultiMapStageAssets assets, ClusterColors colors) 
        {
            bool useReferenceList = DraftMode;

            if (connectorSets.Count == 0) return;
            controlWidth = RenderWidth;
            screenExtents = controlWidth*2;
            var orderedSets = ReferenceLine != null ? 
                              connectorSets.Values.Where( s => s.ConnectorSet.IsConnectedTo(ReferenceLine) )
                                           .Concat( connectorSets.Values.Where( s => !s.ConnectorSet.IsConnectedTo(ReferenceLine) ) )
                              : connectorSets.Values;
            foreach (var connectorSetElement in orderedSets)
            {
                var connectorSet = connectorSetElement.ConnectorSet;
                LineElement lineFrom =
                    lineElements.FirstOrDefault( l => connectorSet.FromLine.LineId == l.LineModel.LineId );
                LineElement lineTo =
                    lineElements.FirstOrDefault( l => connectorSet.ToLine.LineId == l.LineModel.LineId );

                if( lineFrom == null || lineTo == null ) return;

                ICollection<ILineConnector> representativeConnectors = null;
                if (connectorSet.RepresentativeConnectors != null)
                {
                    if (useReferenceList)
                        representativeConnectors = connectorSet.RepresentativeConnectors;
                    else
                    {
                        var maxWidth = Math.Max( lineFrom.ContentWidthPix, lineTo.ContentWidthPix );
                        representativeConnectors = connectorSet.RepresentativeBinCount * 2 >= maxWidth
                                                       ? connectorSet.RepresentativeConnectors
                                                       : connectorSet.Connectors;
                    }
                }
                // Connectors touching the reference use the connector pens; all others use the
                // neighbour pens.
                var normalPens = connectorSet.IsConnectedTo( ReferenceLine ) ? assets.ConnectorPens : assets.NeighborPens;

                var corePair = connectorSet.GetCoreIntervals( lineFrom.LineModel, lineTo.LineModel );
                if( connectorSet.Ribbons == null )
                {
                    RenderSetConnectors(g, normalPens, assets.ConnectorPens, connectorSet.Connectors, representativeConnectors, lineFrom, lineTo, corePair);
                    continue;
                }

                // Color assets are created per set from the cluster colors and disposed in the
                // finally block.
                var cas = colors.PackedColorList.GetColorAssets(g);
                try
                {
                    // first paint the noise, then, if available, ribbons
                    if (connectorSet.NoiseConnectors != null && connectorSet.NoiseConnectors.Count > 0)
                    {
                        // Because of the way we draw ribbons, no pen may be transparent
                        RenderSetConnectors( g, cas.GetAlphaPens(-1), assets.ConnectorPens, connectorSet.NoiseConnectors,
                            representativeConnectors, lineFrom, lineTo, corePair );
                    }
                    GetConnectorYLevels(lineFrom, lineTo, out int yFrom, out int yTo );

                    bool fromReference = false;
                    bool toReference = false;
                    bool applyCut = false;
                    
                    // With a valid selection, sets whose from-line or to-line is the reference cut
                    // their ribbons at the span, and sets between two other lines draw whole
                    // ribbons. Without a valid span all three flags stay false, so no ribbon
                    // bodies are drawn in this pass.
                    if( SelectedSpan != null && SelectedSpan.IsValid )
                    {
                        if( Equals( connectorSet.FromLine, ReferenceLine ) )
                        {
                            fromReference = true;
                        }
                        else if( Equals( connectorSet.ToLine, ReferenceLine ) )
                        {
                            toReference = true;
                        }
                        else
                        {
                            applyCut = true;
                        }
                    }
                    if (connectorSetElement.RibbonElements != null)
                    {
                        foreach( var ribbonElement in connectorSetElement.RibbonElements )
                        {
                            var ribbon = ribbonElement.Ribbon;

                            // DrawCutRibbon returns false when the ribbon lies wholly inside the
                            // span. applyCut is then true and the ribbon is drawn whole below.
                            // applyCut is reassigned for each ribbon.
                            if( fromReference || toReference )
                            {
                                // will update body of element itself
                                applyCut = !DrawCutRibbon(g, cas, ribbonElement, fromReference, lineFrom, lineTo, yFrom,
                                    yTo);
                            }

                            if( applyCut )
                            {
                                ribbonElement.Body = DrawAndUpdateRibbon(g, cas, ribbon,
                                    ribbonElement.Body, lineFrom, lineTo, yFrom,
                                    yTo );
                            }

                            if (ReferenceEquals(ribbonElement, ribbonUnderMouse) && ribbon.Connectors != null && ribbon.Connectors.Count > 0)
                            {
                                // highlight connectors of the ribbon under mouse
                                RenderSetConnectors(g, cas.GetAlphaPens(ribbon.ClusterNo), 
                                    assets.ConnectorPens, ribbon.Connectors, representativeConnectors, 
                                    lineFrom, lineTo, corePair);
                            }
                        }
                    }
                }
                finally
                {
                    if( cas != null ) cas.Dispose();
                }
            }
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        private RibbonPath DrawAndUpdateRibbon( GraphicsDX g, IColorAssetsDX colors, ClusteredRibbon ribbon, RibbonPath ribbonPath,
            LineElement lineFrom, LineElement lineTo, int yFrom, int yTo )
        {
            // Draws the ribbon as a quadrilateral: XStart and XEnd on the from-line at yFrom, and
            // YStart and YEnd on the to-line at yTo. The cached corner array is reused. The
            // polygon is disposed and rebuilt only if a corner moved, so a still frame costs no
            // new geometry.
            bool changed = false;
            var points = ribbonPath.Points;
            if (points == null) {
                points = new Point[4];
                changed = true;
            }

            var polygon = ribbonPath.Path;

            var p = new Point(lineFrom.FromModelToScreen(ribbon.Bounds.XStart), yFrom);
            if( !p.Equals( points[0]))
            {
                points[0] = p; changed = true;
            }

            p = new Point(lineTo.FromModelToScreen(ribbon.Bounds.YStart), yTo);
            if (!p.Equals(points[1]))
            {
                points[1] = p; changed = true;
            }

            p = new Point(lineTo.FromModelToScreen(ribbon.Bounds.YEnd), yTo);
            if (!p.Equals(points[2]))
            {
                points[2] = p; changed = true;
            }

            p = new Point(lineFrom.FromModelToScreen(ribbon.Bounds.XEnd), yFrom);
            if (!p.Equals(points[3]))
            {
                points[3] = p; changed = true;
            }

            if (changed)
            {
                if( polygon != null ) polygon.Dispose();
                polygon = g.PreparePolygon( points );
            }

            g.FillPolygon(colors.GetBrush(ribbon.ClusterNo, connectorAlphaFactor), polygon);
            return new RibbonPath( points, polygon );
        }

        /// <summary>
        /// If ribbon intersects boundary value, it will be rendered, if needed, in two parts,
        /// one with lower alpha value
        /// </summary>
        /// <returns>True if ribbon was handled here: cut into pieces stored with corresponding ribbon element, or lying outside the selected span</returns>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        private bool DrawCutRibbon( GraphicsDX g, IColorAssetsDX colors, RibbonElement ribbonElement, bool fromReference, LineElement lineFrom, LineElement lineTo, int yFrom, int yTo )
        {
            // span is the ribbon's extent on the reference side. When the reference is the
            // to-line, the lines and y levels are swapped so fragment ends are measured on the
            // reference. Example: span [10,50] with selection [20,40] gives a faint left piece
            // [10,20], a body [20,40] and a faint right piece [40,50]. A ribbon wholly outside the
            // selection returns true without drawing.
            var ribbon = ribbonElement.Ribbon;
            IntervalD span;
            if( fromReference )
            {
                span = ribbon.XSpan;
            }
            else
            {
                span = ribbon.YSpan;
                
                // flip things
                LineElement le = lineFrom;
                lineFrom = lineTo;
                lineTo = le;

                int y = yFrom;
                yFrom = yTo;
                yTo = y;
            }

            double subSpanLeft = double.NaN;
            double subSpanRight = double.NaN;
            double highlightLeft = double.NaN;
            double highlightRight = double.NaN;

            if( span.Left < SelectedSpan.Left)
            {
                if( span.Right < SelectedSpan.Left)
                {
                    return true;
                }

                subSpanLeft = span.Left;
                highlightLeft = SelectedSpan.Left;
                if (span.Right <= SelectedSpan.Right) {
                    highlightRight = span.Right;
                } else {
                    highlightRight = SelectedSpan.Right;
                    subSpanRight = span.Right;
                }

            }
            else 
            if( span.Right > SelectedSpan.Right )
            {
                if( span.Left > SelectedSpan.Right)
                {
                    return true;
                }

                // cut at the right
                subSpanRight = span.Right;
                highlightRight = SelectedSpan.Right;
                highlightLeft = span.Left;
            }
            else return false;

            IBrushDX subBrush = null;

            // The previous pieces are disposed before being replaced. An empty RibbonPath stands
            // for a side without an overhang.
            ribbonElement.LeftPiece.Dispose();
            if (!double.IsNaN(subSpanLeft))
            {
                // Overhangs use a fifth of the normal alpha factor. For example, 0.5 becomes 0.1.
                subBrush = colors.GetBrush( ribbon.ClusterNo, connectorAlphaFactor * 0.2 );
                ribbonElement.LeftPiece = DrawRibbonFragment(g, subBrush, ribbon,
                    lineFrom, lineTo, yFrom, yTo, subSpanLeft, highlightLeft, !fromReference);
            } else
            {
                ribbonElement.LeftPiece = new RibbonPath();
            }

            ribbonElement.RightPiece.Dispose();
            if (!double.IsNaN(subSpanRight))
            {
                if( subBrush == null ) subBrush = colors.GetBrush( ribbon.ClusterNo, connectorAlphaFactor * 0.2 );
                ribbonElement.RightPiece = DrawRibbonFragment(g, subBrush, ribbon,
                    lineFrom, lineTo, yFrom, yTo, highlightRight, subSpanRight, !fromReference);
            } else
            {
                ribbonElement.RightPiece = new RibbonPath();
            }


            ribbonElement.Body.Dispose();
            ribbonElement.Body = DrawRibbonFragment(g, colors.GetBrush(ribbon.ClusterNo, connectorAlphaFactor), ribbon,
                lineFrom, lineTo, yFrom, yTo, highlightLeft, highlightRight, !fromReference);
            return true;
        }

        /// <summary>
        /// Only used for a sub ribbon
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        private RibbonPath DrawRibbonFragment( GraphicsDX g, IBrushDX brush, ClusteredRibbon ribbon,
            LineElement lineFrom, LineElement lineTo, int yFrom, int yTo, double xStart, double xEnd, bool flip )
        {
            // Maps the fragment's two reference-side ends onto the other line through the ribbon's
            // own mapping, GetX when flipped and GetY otherwise. The polygon is new on each call,
            // and the caller disposes the one it replaces.
            double yS;
            double yE;
            if( flip )
            {
                yS = ribbon.GetX( xStart );
                yE = ribbon.GetX( xEnd );
            }
            else
            {
                yS = ribbon.GetY( xStart );
                yE = ribbon.GetY( xEnd );
            }
            var points = new[]
            {
                new Point( lineFrom.FromModelToScreen( xStart ), yFrom ),
                new Point( lineTo.FromModelToScreen( yS ), yTo ),
                new Point( lineTo.FromModelToScreen( yE ), yTo ),
                new Point( lineFrom.FromModelToScreen( xEnd ), yFrom )
            };
            var polygon = g.PreparePolygon( points );

            var ribbonPath = new RibbonPath(points, polygon);
            ribbonPath.Path = polygon;

            g.FillPolygon( brush, polygon );
            return ribbonPath;
        }

        void RenderPinnedConnectors(GraphicsDX g, MultiMapStageAssets assets)
        {
            // Pinned connectors are built lazily, only when some pin or highlight exists and the
            // set has no cached list. They are drawn through the forced path, with the last pinned
            // pen, on top of everything else.
            foreach (var connectorSetElement in connectorSets.Values)
            {
                var connectorSet = connectorSetElement.ConnectorSet;
                LineElement lineFrom =
                    lineElements.FirstOrDefault( l => connectorSet.FromLine.LineId == l.LineModel.LineId );
                LineElement lineTo =
                    lineElements.FirstOrDefault( l => connectorSet.ToLine.LineId == l.LineModel.LineId );

                if( lineFrom == null || lineTo == null ) return;

                {

                    var corePair = connectorSet.GetCoreIntervals( lineFrom.LineModel, lineTo.LineModel );
                    if( pinnedFeatures.Count + highlightedFeatures.Count > 0 && connectorSet.PinnedConnectors == null )
                    {
                        BuildPinnedConnectors( connectorSet );
                    }

                    if( connectorSet.PinnedConnectors != null )
                        RenderSetConnectors( g, assets.PinnedConnectorPens, assets.ConnectorPens,
                            connectorSet.PinnedConnectors, null, lineFrom, lineTo,
                            corePair, true );
                }
            }
        }

        private void UpdateNeighborConnectors()
        {
            // Groups non-reference lines by integer level in ascending order and pairs every line
            // with every line on the next occupied level. Example: levels 1:{A}, 2:{B,C}, 4:{D}
            // give (A,B), (A,C), (B,D) and (C,D). Level 3 is empty, so it is skipped.
            if (ParentController == null) return;
            
            var layers = new SortedDictionary<int, IList<IVarietyLine>>();
            foreach (var le in lineElements)
            {
                if( Equals( le.LineModel, ReferenceLine ) )
                {
                    continue;
                }
                var level = (int) le.Level;
                IList<IVarietyLine> levelLines;
                if( !layers.TryGetValue( level, out levelLines ) )
                {
                    levelLines = new List<IVarietyLine>();
                    layers[level] = levelLines;
                }
                levelLines.Add( le.LineModel );
            }
            var keys = new HashSet<ConnectorSetKey>();
            IList<IVarietyLine> previousLayer = null;
            foreach (var entry in layers)
            {
                if (previousLayer != null)
                {
                    foreach (var previous in previousLayer)
                    {
                        foreach (var current in entry.Value)
                        {
                            keys.Add( new ConnectorSetKey( previous, current ) );
                        }
                    }
                }
                previousLayer = entry.Value;
            }
            _parentController.SetNeighbors( keys );
        }

        private void RenderSetConnectors( GraphicsDX g, IList<IPenDX> pens, IList<IPenDX> connectorPens, 
            ICollection<ILineConnector> connectors, ICollection<ILineConnector> representativeConnectors,
            LineElement lineFrom, LineElement lineTo, CorePair corePair, bool forceRender = false )
        {
            // Half the control width, and at least 1. For example, an 800-pixel view gives extents
            // 1600 and a limit of 400.
            int pixelLimit = Math.Max(1, screenExtents / 4);

            var coords = GetConnectorCoords( connectors, lineFrom, lineTo );
            // connector count is much higher than the pixel count, so we can optimize by a fair amount
            // by collapsing connectors into small pixel bins. This does not affect visual representation.
            if (connectors.Count > pixelLimit)
            {
                reducedConnectors.Clear();
                allConnectors.Clear();
                allConnectors.AddRange( coords );
                
                int maxCount = 0;
                int totalCount = 0;

                foreach( var coord in allConnectors )
                {
                    // by extracting pair of coordinates we can organize connectors in bins
                    // and thus increment counts faster
                    int fromBin = lineFrom.FromModelToPix( coord.FromUnits ) / 2;
                    int toBin = lineTo.FromModelToPix( coord.ToUnits ) / 2;
                    coord.SetBin( fromBin, toBin );
                    
                    int count;
                    if( !reducedConnectors.TryGetValue( coord, out count ) ) count = 0;
                    if (++count > maxCount) maxCount = count;
                    reducedConnectors[coord] = count;
                    totalCount++;
                }

                // if unnecessary, no new overhead data allocated
                coords = totalCount > pixelLimit ? reducedConnectors.Keys : allConnectors;
            }

            // Forced drawing uses the strongest pen and skips connectors that lie wholly left of 0
            // or wholly right of the control width.
            if( forceRender )
            {
                var pen = pens[pens.Count - 1];
                foreach( var coord in coords )
                {
                    int xStart = coord.XFrom + OffsetX;
                    int xEnd = coord.XTo + OffsetX;
                    if( xStart < 0 && xEnd < 0 || xStart > controlWidth && xEnd > controlWidth ) continue;
                    g.DrawLine(pen, coord.XFrom, coord.YFrom, coord.XTo, coord.YTo );
                }
                return;
            }

            // Slope fading applies only when the sensitivity is non-zero and both core intervals
            // are valid.
            bool doSlope = Math.Abs(ConnectorSlopeSensitivity) > double.Epsilon && corePair.IsValid;
            var defaultConnectionAlphaIndex = (int) ((connectorPens.Count - 1) * connectorAlphaFactor);
            foreach (var coord in coords)
            {
                int xFrom = coord.XFrom + OffsetX;
                int xTo = coord.XTo + OffsetX;

                // Records how far each end lies beyond the view. Connectors with both ends on the
                // same outer side are skipped. Only a connector spanning the whole view fades.
                // Example: width 800, extents 1600, ends at -200 and 1000 give distances 200 and
                // 200, and a default index 5 becomes 5*1400/1600 = 4.
                int leftOutlyingDistance = 0;
                int rightOutlyingDistance = 0;

                if (xFrom < 0)
                {
                    if (xTo < 0) continue;
                    if (xTo > controlWidth)
                    {
                        rightOutlyingDistance = xTo - controlWidth;
                    }
                    leftOutlyingDistance = -xFrom;
                }
                else if (xFrom > controlWidth)
                {
                    if (xTo > controlWidth) continue;
                    leftOutlyingDistance = xFrom - controlWidth;
                    if (xTo < 0)
                    {
                        rightOutlyingDistance = -xTo;
                    }
                }

                int penIndex;
                if ( doSlope )
                {
                    // Ends are normalized to 0..1 within their core intervals, with the to-side
                    // mirrored when inverted. Negative sensitivity dims steep connectors: at -0.5,
                    // diff 0.1 gives 0.75 and diff 0.4 gives 0, which is skipped. Positive
                    // sensitivity dims flat ones: at 0.5, diff 0.1 gives 0.55 and diff 0.9 gives
                    // 0.95.
                    var fromCoord = ( coord.FromUnits - corePair.FromCore.Left ) / corePair.FromCore.Length;
                    var toCoord = corePair.Inverted 
                        ? ( corePair.ToCore.Right - coord.ToUnits ) / corePair.ToCore.Length
                        : ( coord.ToUnits - corePair.ToCore.Left ) / corePair.ToCore.Length;
                    var diff = Math.Abs(fromCoord - toCoord); // max diff = 1
                    
                    var alphaFactor = ConnectorSlopeSensitivity <= 0 
                        ? Math.Min(1, 1 + diff * 5 * ConnectorSlopeSensitivity)
                        : Math.Max(0, 1 - ConnectorSlopeSensitivity + diff * ConnectorSlopeSensitivity);
                    if (alphaFactor <= MIN_CONNECTOR_ALPHA_FACTOR) continue;
                    // The slope factor and the global alpha factor multiply into a pen index,
                    // which is then faded for overshoot and clamped to the pen range.
                    penIndex = (int) ((connectorPens.Count - 1) * alphaFactor * connectorAlphaFactor);
                    penIndex = (leftOutlyingDistance == 0 || rightOutlyingDistance == 0) ? penIndex :
                        penIndex * (screenExtents - Math.Min(leftOutlyingDistance,rightOutlyingDistance)) / screenExtents;
                    penIndex = Math.Max(0, Math.Min(connectorPens.Count - 1, penIndex));
                }
                else
                {
                    penIndex = (leftOutlyingDistance == 0 || rightOutlyingDistance == 0) ? defaultConnectionAlphaIndex :
                        Math.Min(defaultConnectionAlphaIndex, defaultConnectionAlphaIndex 
                        * (screenExtents - Math.Min(leftOutlyingDistance,rightOutlyingDistance)) / screenExtents);
                }

                if (penIndex >= 0)
                {
                    g.DrawLine( pens[penIndex],
                        coord.XFrom, coord.YFrom,
                        coord.XTo, coord.YTo );
                }
            }
        }

        /// <summary>
        /// Returns a lazy sequence of screen coordinates without OffsetX, each also carrying both
        /// model units for binning and slope. With a selection, connectors whose reference-side end
        /// lies outside the span are dropped. Without a selection nothing is filtered.
        /// </summary>
        private IEnumerable<ConnectorCoords> GetConnectorCoords(IEnumerable<ILineConnector> connectors, LineElement lineFrom, LineElement lineTo)
        {
            bool isFromReference = Equals(lineFrom.LineModel, ReferenceLine);
            bool isToReference = Equals(ReferenceLine, lineTo.LineModel);
            
            if (SelectedSpan == null) {
                isFromReference = false;
                isToReference = false;
            }

            // Find highest and lowest levels and extract the proper Y values from line 
            GetConnectorYLevels( lineFrom, lineTo, out int yFrom, out int yTo );
            return connectors
                .Where(c => (!isFromReference || SelectedSpan.Contains(c.FromCoordUnits ))
                    && (!isToReference || SelectedSpan.Contains(c.ToCoordUnits)))
                .Select(c => new ConnectorCoords(
                    lineFrom.FromModelToScreen(c.FromCoordUnits), yFrom,
                    lineTo.FromModelToScreen(c.ToCoordUnits), yTo,
                    0, 0, c.FromCoordUnits, c.ToCoordUnits));
        }

        /// <summary>
        /// Extracts Y values for top and bottom levels of given line pair
        /// </summary>
        /// <param name="lineFrom">Lower line</param>
        /// <param name="lineTo">Higher line</param>
        /// <param name="yFrom">Y value at the top of of upper line</param>
        /// <param name="yTo">Y value at the bottom of lower line</param>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        private void GetConnectorYLevels(LineElement lineFrom, LineElement lineTo, out int yFrom, out int yTo)
        {
            if (!lineFrom.RespectStrand && !lineTo.RespectStrand)
            {
                // Without strand display, connectors join facing edges: the bottom of the line on
                // the lower level and the top of the one below it. For example, a from-line at
                // level 0 spanning y 10..40 and a to-line at level 1 spanning y 60..90 give yFrom
                // 40 and yTo 60. With strand display they join the two axes.
                if (lineFrom.Level < lineTo.Level)
                {
                    yFrom = lineFrom.ScreenRectPix.Bottom;
                    yTo = lineTo.ScreenRectPix.Top;
                    return;
                }
                yFrom = lineFrom.ScreenRectPix.Top;
                yTo = lineTo.ScreenRectPix.Bottom;
            }
            else
            {
                yFrom = lineFrom.AxisY;
                yTo = lineTo.AxisY;
            }
        }

        void ClearPinnedConnectors()
        {
            // Resets the cached pinned list on each set the controller returns, so
            // RenderPinnedConnectors rebuilds the lists on the next render.
            var connectorSets = _parentController?.GetAllConnectors();
            if (connectorSets == null) return;

            foreach (var connectorSet in connectorSets)
            {
                connectorSet.PinnedConnectors = null;
            }
        }
        void BuildPinnedConnectors( ConnectorSet set )
        {
            // Collects this set's connectors for every pinned or highlighted item and highlights
            // their end features on both lines. The item list is snapshotted because
            // highlightedFeatures, which PinnedFeatures reads, grows inside the loop. With no
            // matches the cache stays null and is retried on the next render.
            var connectors = new List<ILineConnector>();
            IEnumerable<ILineConnector> list = default;
            foreach (var item in PinnedFeatures.ToList())
            {
                if ( set.ConnectorsByFeature.TryGetValue(item, out list))
                {
                    foreach (var connector in list)
                    {
                        connectors.Add( connector );
                        if(connector.FromFeature != null)
                            highlightedFeatures.Add(connector.FromFeature.ToItemHighlight());
                        if(connector.ToFeature != null)
                            highlightedFeatures.Add(connector.ToFeature.ToItemHighlight());
                    }
                }
            }

            if (connectors.Count > 0)
            {
                set.PinnedConnectors = connectors;
            }
        }

        private int GetInitialRefLineElementWidth()
        {
            return RenderWidth - RIGHT_PADDING;
        }

        private int GetInitialRefBodyWidth()
        {
            return LineElement.GetBodyWidth( GetInitialRefLineElementWidth() );
        }

        #region IRenderStage Members

        public Rectangle Viewport { get; set; }

        /// <summary>
        /// Handles the mouse move event
        /// </summary>
        /// <param name="e">An event data</param>
        /// <returns>True if guarded event handler should be invoked afterwards</returns>
        public bool HandleMouseMove(MouseEventArgs e)
        {
            RibbonElement candidateRibbonUnderMouse = null;
            try
            {
                mouseOverPos = new Point(e.X, e.Y + OffsetY);
                Point adjustedMousePos = new Point( e.X - OffsetX, mouseOverPos.Y );

                if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
                {
                    if ((Control.ModifierKeys & Keys.Control) != 0 && lineUnderMouse != null)
                    {
                        if (!ReferenceEquals(lineUnderMouse, refLineElement)) return false;

                        // perform selection only when original click was located at left
                        if( mouseDownPos.X >= e.Location.X ) return false;
                        double left, right;

                        // A ctrl-drag is accepted only from left to right. Ends are swapped on an
                        // inverted line so the span stays ordered. The span is rejected if either
                        // end falls outside the controller's maximum span.
                        var maxSpan = _parentController.MaxSpan;

                        if (!lineUnderMouse.IsInverted)
                        {
                            left = lineUnderMouse.FromScreenToModel(mouseDownPos.X - OffsetX);
                            right = lineUnderMouse.FromScreenToModel( adjustedMousePos.X );
                        }
                        else
                        {
                            // mirror view
                            left = lineUnderMouse.FromScreenToModel( adjustedMousePos.X );
                            right = lineUnderMouse.FromScreenToModel( mouseDownPos.X - OffsetX );
                        }
                        if( !maxSpan.Contains( left )
                            || !maxSpan.Contains( right ) ) return false;

                        SelectedSpan = new IntervalD(left, right);
                        RunnerUpdated = true;

                        gdxPanel.Invalidate();
                    } else if ( (Control.ModifierKeys & Keys.Shift) > 0 && lineUnderMouse != null ) {
                        lineUnderMouse.ZoomHighlightSpan = new IntervalD(
                            lineUnderMouse.FromScreenToModel( mouseDownPos.X - OffsetX ),
                            lineUnderMouse.FromScreenToModel( adjustedMousePos.X ) );
                        InvalidateWithOffset(lineUnderMouse.DirtyRect);
                    }
                    else
                    {
                        Drag( e, adjustedMousePos );
                    }

                    return true;
                }

                bool setOverLine = false;
                // Every line is asked. The last one hit becomes lineUnderMouse, and a previously
                // hovered line gets a mouse-out and a repaint.
                foreach (var lineElem in lineElements)
                {
                    if (!lineElem.HandleMouseOver( adjustedMousePos )) continue;

                    setOverLine = true;
                    if (lineUnderMouse != null && !ReferenceEquals(lineUnderMouse, lineElem))
                    {
                        lineUnderMouse.HandleMouseOut( adjustedMousePos );
                        InvalidateWithOffset(lineUnderMouse.DirtyRect);
                    }
                    lineUnderMouse = lineElem;
                    lineUnderMouse.LabelIsShifted = lineUnderMouse.IsLabelHit( adjustedMousePos, OffsetX );

                    InvalidateWithOffset(lineElem.DirtyRect);
                }
                if( !setOverLine && lineUnderMouse != null )
                {
                    lineUnderMouse.HandleMouseOut( adjustedMousePos );
                    InvalidateWithOffset(lineUnderMouse.DirtyRect);
                    lineUnderMouse = null;
                }

                if( runner != null )
                {
                    if( runner.IsHit( adjustedMousePos ) )
                    {
                        if (!isOverRunner) {
                            isOverRunner = true;
                            runner.Highlight();
                            InvalidateWithOffset(runner.DirtyRect);
                        }
                    }
                    else if (isOverRunner)
                    {
                        isOverRunner = false;
                        runner.UnHighlight();
                        InvalidateWithOffset(runner.DirtyRect);
                    }

                    // The edge under the pointer is recorded on plain hover, so a later drag
                    // resizes whichever edge was under the pointer when the button went down.
                    draggingEdge = runner.IsEdgeHit( adjustedMousePos );
                    Cursor = draggingEdge != RunnerElement.EdgeHit.None ? Cursors.SizeWE : Cursors.Default;
                }

                if (lineUnderMouse != null)
                {
                    var tip = lineUnderMouse.GenerateToolTip(adjustedMousePos);
                    toolTipController.ShowHint(tip, DevExpress.Utils.ToolTipLocation.RightBottom, PointToScreen(e.Location));
                }
                else
                {
                    toolTipController.HideHint();

                    if (ribbonsEnabled)
                    {
                        // Ribbons are hit-tested only when no line is hovered. The body path is
                        // used, or either cut piece when there is no body. The break leaves only
                        // the current set, so a hit in a later set replaces one found earlier.
                        foreach( var connectorSet in connectorSets.Values )
                        {
                            if (connectorSet.RibbonElements != null) {
                                foreach (var ribbon in connectorSet.RibbonElements)
                                {
                                    var path = ribbon.Body.Path ?? ribbon.LeftPiece.Path ?? ribbon.RightPiece.Path;
                                    if (path != null && path.ContainsPoint( adjustedMousePos ))
                                    {
                                        candidateRibbonUnderMouse = ribbon; break;
                                    }
                                }
                            }
                        }
                    }
                }
            } finally 
            {
                // Repaints the union of the old and new ribbon bounds, and tells the controller
                // which ribbon is now pinned.
                if (!ReferenceEquals(candidateRibbonUnderMouse, ribbonUnderMouse))
                {
                    Rectangle r = Rectangle.Empty;
                    if ( ribbonUnderMouse != null )
                    {
                        r = r.SafeUnion( ribbonUnderMouse.PathBounds );
                    }

                    ribbonUnderMouse = candidateRibbonUnderMouse;
                    ParentController.PinnedRibbon = ribbonUnderMouse == null ? null : 
                        new RibbonHighlight( ribbonUnderMouse.Key, ribbonUnderMouse.Ribbon.ClusterNo );
                    if ( ribbonUnderMouse != null )
                    {
                        r = r.SafeUnion( ribbonUnderMouse.PathBounds );
                    }

                    InvalidateWithOffset( r );
                }
            }

            return true;
        }

        RunnerElement.EdgeHit draggingEdge = RunnerElement.EdgeHit.None;
        /// <summary>
        /// Handles the mouse down event
        /// </summary>
        /// <param name="e">An event data</param>
        /// <returns>True if guarded event handler should be invoked afterwards</returns>
        public bool HandleMouseDown( MouseEventArgs e )
        {
            // Records the anchors used for drag deltas and for telling a click from a drag. The
            // pressed line moves to the end of the list so it is drawn over the others while
            // dragged.
            Point adjustedMouseLocation = new Point(e.X - OffsetX, e.Y);

            mouseDownPos = e.Location;
            lastOffsetX = OffsetX;
            lastMouseScrollX = adjustedMouseLocation.X;
            lastMouseY = e.Y;

            if( lineUnderMouse != null )
            {
                lineElements.Remove( lineUnderMouse );
                lineElements.AddLast( lineUnderMouse );
            }
            return true;
        }

        /// <summary>
        /// Handles the mouse up event
        /// </summary>
        /// <param name="e">An event data</param>
        /// <returns>True if guarded event handler should be invoked afterwards</returns>
        public bool HandleMouseUp(MouseEventArgs e)
        {
            bool drafting = animator.IsAnimating;
            Point adjustedMouseLocation = new Point(e.X - OffsetX, e.Location.Y + OffsetY);
            if( e.Location.Equals(mouseDownPos) )
            {
                if (lineUnderMouse != null)
                {
                    if (!lineUnderMouse.HandleMouseClick(adjustedMouseLocation, e.Button))
                    {
                        if (e.Button == MouseButtons.Right)
                        {
                            ShowPopupMenu(e.Location);
                        } else if( lineUnderMouse != null && featureUnderMouse != null ) {
                            OnFeatureClicked(new FeatureClickedEventArgs(lineUnderMouse.LineModel, featureUnderMouse));
                        } else if( lineUnderMouse != null && e.Button == MouseButtons.Left && (Control.ModifierKeys & Keys.Shift) > 0 ) {
                            lineUnderMouse.ResetZoomSpan();
                            ZoomIn(lineUnderMouse);
                        }
                    }
                }
                else if (e.Button == MouseButtons.Right && runner != null && runner.IsHit(adjustedMouseLocation))
                {
                    lineUnderMenu = null;
                    ShowRunnerPopupMenu(e.Location);
                }

                gdxPanel.Invalidate();
                return true;
            }

            if( lineUnderMouse?.ZoomHighlightSpan != null )
            {
                ZoomIn(lineUnderMouse);
                return true;
            }

            if (drafting)
            {
                gdxPanel.Invalidate();
            } else
            {
                // Preparing now records the released position as the animation start, so the snap
                // animates from where the user let go.
                PrepareAnimation();
                if( lineUnderMouse != null )
                {
                    lineUnderMouse.IsManuallyPlaced = true;
                    if( SnapAndShuffle() )
                        UpdateNeighborConnectors();
                }
                Animate(FAST_ANIMATION_PERIOD_MILLIS);
            }

            if( RunnerUpdated ) {
                _parentController.SetSelectedSpan( SelectedSpan );
                RunnerUpdated = false;
            }

            return false;
        }

        /// <summary>
        /// Ranks non-reference lines by current screen Y and sets each level from Y, with a minimum
        /// of 1. For example, lines at Y 120 and 40 get ranks 1 and 0. Returns true if any level
        /// changed.
        /// </summary>
        private bool SnapLines() {
            bool repositioned = false;
            int rank = 0;
            foreach( var line in lineElements.OrderBy(ll => ll.ScreenY) ) {
                if (!ReferenceEquals( line, refLineElement )) {
                    line.Rank = rank++;
                    int nl = Math.Max( 1, LineElement.FromYtoLevel( line.ScreenY ) );
                    if (nl != (int) line.Level) {
                        repositioned = true;
                    }

                    line.Level = nl;
                }
            }

            return repositioned;
        }

        /// <summary>
        /// From level 1 down, places each level's lines in rank order. Any line that cannot take
        /// the first slot moves down one level. Example: A (rank 0) and B overlap on level 1, so B
        /// moves to level 2, which is processed next. Stops once every line sits above the next
        /// level to check.
        /// </summary>
        private bool ShuffleLines() {
            bool repositioned = false;
            int shelfNo = 1;
            while (true) {
                var ld = new LevelDistributor();
                int no = shelfNo;
                foreach( var ll in lineElements.Where(ll => (int) ll.Level == no ).OrderBy(lll => lll.Rank) ) {
                    var r = ll.ScreenRectPix;
                    // yet another walkaround for sorting weirdness 0 - Y = Y - 0! We sort manually guaranteeing ordering by rank
                    var pr = ld.PlaceInterval( new IntervalD( r.Left, r.Right ) );
                    if (pr > 0) {
                        ll.Level = shelfNo + 1;
                        repositioned = true;
                    }
                }

                shelfNo++;
                if (lineElements.All( l => (int) l.Level != shelfNo && l.Level <= shelfNo )) break;
            }

            return repositioned;
        }

        private bool SnapAndShuffle() {
            bool reposition1 = SnapLines();
            bool reposition2 = ShuffleLines();

            return reposition1 || reposition2;
        }

        private void ShowPopupMenu(Point location)
        {
            // the check items' changes below are this line's own state, not a choice for the last menu's line
            lineUnderMenu = null;
            barCheckShowName.Checked = lineUnderMouse.ShowName;
            barCheckInvert.Checked = lineUnderMouse.IsInverted;
            barButtonAlignFeature.Visibility = lineUnderMouse != null && featureUnderMouse != null ?
                DevExpress.XtraBars.BarItemVisibility.Always : DevExpress.XtraBars.BarItemVisibility.Never;

            // Menu handlers read these copies because lineUnderMouse and featureUnderMouse change
            // as the pointer moves over the open menu.
            lineUnderMenu = lineUnderMouse;
            featureUnderMenu = featureUnderMouse;
            popupMenu.ShowPopup(barManager, PointToScreen(location));
        }

        private void ShowRunnerPopupMenu(Point location)
        {
            runnerPopupMenu.ShowPopup( barManager, PointToScreen( location ) );
        }

        /// <summary>
        /// Handles the mouse click event
        /// </summary>
        /// <param name="e">An event data</param>
        /// <returns>True if guarded event handler should be invoked afterwards</returns>
        public bool HandleMouseClick(MouseEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Handles the mouse wheel event
        /// </summary>
        /// <param name="e">An event data</param>
        /// <returns>True if guarded event handler should be invoked afterwards</returns>
        public bool HandleMouseWheel(MouseEventArgs e)
        {
            int count = lineElements.Count;
            if( count <= 0 ) return false;

            var refLineElem = refLineElement;
            if( refLineElem == null ) return false;

            double unit = refLineElem.FromScreenToModel(e.X - OffsetX);
            double zoomFactor = e.Delta > 0 ? ZOOM_FACTOR : 1.0 / ZOOM_FACTOR;
            if( lineUnderMouse == null )
                ZoomAroundUnit(unit, zoomFactor);
            else
                lineUnderMouse.ZoomAroundUnit( lineUnderMouse.FromScreenToModel(e.X - OffsetX), zoomFactor );

            gdxPanel.Invalidate();
            return true;
        }

        /// <summary>
        /// Handles the mouse out event
        /// </summary>
        /// <param name="e">An event data</param>
        /// <returns>True if guarded event handler should be invoked afterwards</returns>
        public bool HandleMouseOut(MouseEventArgs e)
        {
            mouseOverPos = Point.Empty;
            lineUnderMouse = null;
            featureUnderMouse = null;
            return true;
        }

        #endregion

        #region IEquatable<IAnimatable> Members

        public bool Equals(IAnimatable other)
        {
            return base.Equals(other);
        }

        #endregion

        #region IAnimatable Members

        /// <summary>
        /// The stage's animatable state is its offset pair. SetAnimationState also moves a visible
        /// scroll bar with the handler muted.
        /// </summary>
        public object GetAnimationState()
        {
            return new Point( OffsetX, OffsetY );
        }

        public void SetAnimationState(object state)
        {
            Point newState = ( Point ) state;
            OffsetX = newState.X;
            OffsetY = newState.Y;
            if (vScrollBar.Visible) {
                handleVScrollBar = false;
                vScrollBar.Value = OffsetY;
                handleVScrollBar = true;
            }
        }

        /// <summary>
        /// Example: start (0,0), end (100,-40) and factor 0.25 give (25,-10). Values are truncated
        /// toward zero.
        /// </summary>
        public void SetIntermediateState(object startState, object endState, double factor)
        {
            var sPoint = ( Point ) startState;
            var ePoint = ( Point ) endState;
            SetAnimationState( LinearInterpolate( sPoint, ePoint, factor ) );
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        private static Point LinearInterpolate(Point start, Point end, double factor)
        {
            return new Point((int)(start.X + (end.X - start.X) * factor), (int)(start.Y + (end.Y - start.Y) * factor));
        }

        #endregion

        /// <summary>
        /// Does nothing while an animation runs, so its start states are kept. Otherwise records
        /// the stage and every line as animation starting points.
        /// </summary>
        private void PrepareAnimation()
        {
            if (animator.IsAnimating)
                return;

            if (lineElements.Count > 0)
            {
                animator.Prepare(this);
                foreach (var lineElement in lineElements)
                {
                    animator.Prepare(lineElement);
                }
            }
        }

        /// <summary>
        /// Animates the stage and every line from their prepared states to their current ones over
        /// the given period.
        /// </summary>
        private void Animate(int period = ANIMATION_PERIOD_MILLIS)
        {
            if (lineElements.Count == 0) return;

            animator.AnimateLinear(this, period);
            foreach (var lineElement in lineElements) {
                animator.AnimateLinear(lineElement, period);
            }
        }

        /// <summary>
        /// Plays keyframes for one line, and only if it is still displayed. The line's current
        /// state is not used; the keyframes define the path.
        /// </summary>
        private void Animate(LineElement customElement, IEnumerable<ElementState> customPoints,
            
            int period = ANIMATION_PERIOD_MILLIS)
        {
            LineElement lineElement = lineElements?.FirstOrDefault( el => ReferenceEquals( customElement, el ) );
            if (lineElement == null) return;
            var interpolation = AnimationUtils.BuildLinearInterpolation( customPoints );
            animator.Animate( lineElement, period, t => interpolation( t ), true );
        }

        private void Animate(IEnumerable<Point> customPoints,
            
            int period = ANIMATION_PERIOD_MILLIS)
        {
            var interpolation = AnimationUtils.BuildLinearInterpolation( customPoints, LinearInterpolate );
            animator.Animate( this, period, t => interpolation( t ), true );
        }

        /// <summary>
        /// Asks the controller to remove every displayed line. The stage updates when the
        /// controller reports the change.
        /// </summary>
        public void RemoveAllPlates()
        {
            var lines = _parentController?.DisplayedLines;
            if( lines != null ) _parentController.RemoveLines( lines );
        }

        /// <summary>
        /// Full reset for the user: drops any bookmark layout and manual placements, re-arranges
        /// with animation and resends neighbour pairs.
        /// </summary>
        public void AutoArrange()
        {
            elementStateToRestore = null;
            bookmarkState = null;
            ClearManualLinePositions();
            PrepareAnimation();
            DoAutoArrange();
            UpdateNeighborConnectors();
            Animate();
        }

        /// <summary>
        /// Skipped while a bookmark is active or no reference element exists. Resets both offsets,
        /// fits the reference to the view, and scales every arrangeable line to the reference's
        /// content width with offsets reset, before connector-based placement.
        /// </summary>
        private void DoAutoArrange()
        {
            if (bookmarkState != null) return;

            if (refLineElement == null) return;
            OffsetX = lastOffsetX = 0;
            OffsetY = 0;
            RescaleReferenceToFit();
            int width = refLineElement.ContentWidthPix;
            foreach( var line in lineElements )
            {
                if (CanAutoArrange(line))
                {
                    line.ScaleToFit( width );
                    line.ResetOffset();
                }
            }

            AutoArrangeConnectedLines();

            LockLinesIfNeeded();
        }

        /// <summary>
        /// When editing does not trigger auto-arrange, lines that show connectors and belong to
        /// some connector set are locked as manually placed, so later automatic passes leave them
        /// alone.
        /// </summary>
        private void LockLinesIfNeeded()
        {
            if (!AutoArrangeOnLineEdit)
            {
                var connectedLines = new HashSet<IVarietyLine>();
                foreach (var key in connectorSets.Keys)
                {
                    connectedLines.Add(key.FromLine);
                    connectedLines.Add(key.ToLine);
                }
                foreach (var le in lineElements)
                    if (le.LineModel.EnableConnectors || le.LineModel.EnableNeighborConnectors)
                        if(connectedLines.Contains(le.LineModel))
                            le.IsManuallyPlaced = true;
            }
        }

        /// <summary>
        /// A line may be moved automatically if auto-arrange on edit is on or the line was not
        /// placed by hand.
        /// </summary>
        private bool CanAutoArrange(LineElement line)
        {
            return AutoArrangeOnLineEdit || !line.IsManuallyPlaced;
        }

        #endregion

        #region ** | Events handling and miscellaneous

        #region ** | Rendering

        /// <summary>
        /// Assets are created on the first render with the panel's graphics and kept until the
        /// stage is disposed.
        /// </summary>
        private void this_Render(object sender, GraphicsDX g)
        {
            if( fixedAssets == null )
            {
                fixedAssets = new MultiMapStageAssets( g );
            }
            g.ScissorTest = false; // all clipping assumed to be in rendering classes
            DoRender(g, fixedAssets);
            spinner.Render( g );
        }

        /// <summary>
        /// Fits the reference to the initial width, unless it is locked or the panel has no width
        /// yet.
        /// </summary>
        private void RescaleReferenceToFit()
        {
            if( refLineElement == null || !CanAutoArrange( refLineElement ) ) return;

            int width = GetInitialRefLineElementWidth();
            if( refLineElement != null && RenderWidth > 0 )
            {
                refLineElement.ScaleToFit( width );
            }
        }
        #endregion

        #region ** | Event handlers

        /// <summary>
        /// Keeps the model coordinate at the left edge fixed while scaling by the width ratio. For
        /// example, 400 to 800 pixels zooms by 2. A minimize is ignored, and lastWidth keeps the
        /// earlier width for the next real resize.
        /// </summary>
        private void MultiMapStage_Resize(object sender, EventArgs e)
        {
            if (MainForm.MainFormInstance?.WindowState == FormWindowState.Minimized) return;

            int width = RenderWidth;
            if (refLineElement != null && width > 0 && lastWidth != 0) {
                var scale = width / (double) lastWidth;
                var x = refLineElement.FromScreenToModel( -OffsetX );
                ZoomAroundUnit( x, scale ); // using old control width!
            }

            gdxPanel.Invalidate();
            if( spinner != null )
                spinner.CenterPoint = new Point( width - spinner.Width/2 - 5, spinner.Width );
            lastWidth = width;
        }

        private void MultiMapStage_MouseDown(object sender, MouseEventArgs e)
        {
            HandleMouseDown(e);
        }

        private void MultiMapStage_MouseMove(object sender, MouseEventArgs e)
        {
            HandleMouseMove(e);
        }

        /// <summary>
        /// Applies one drag step, checked in this order: left runner edge, right runner edge,
        /// runner body, hovered line, then the background. moveCoord is the model length of the
        /// pointer's movement since the last step. On an inverted reference, screen direction is
        /// reversed, so the left edge edits End. Background panning sets OffsetX from the
        /// mouse-down anchor and moves OffsetY by the step, clamped to the bar.
        /// </summary>
        private void Drag( MouseEventArgs e, Point adjustedMousePos )
        {
            if( refLineElement == null || ReferenceLine == null ) return;
            
            var moveCoord = refLineElement.FromPixToModelSpan( adjustedMousePos.X - lastMouseScrollX );
            var length = ReferenceLine.Length;

            if ( draggingEdge == RunnerElement.EdgeHit.Left )
            {
                if( refLineElement.IsInverted )
                {
                    var newLeft = SelectedSpan.End - moveCoord;
                    if( newLeft > SelectedSpan.Start && newLeft < length )
                    {
                        SelectedSpan.End -= moveCoord;
                        _parentController.TempSelectedSpan = SelectedSpan;
                        gdxPanel.Invalidate();
                    }
                }
                else
                {
                    var newLeft = SelectedSpan.Start + moveCoord;
                    if( newLeft < SelectedSpan.End && newLeft > ( double ) ReferenceLine.MinCoord )
                    {
                        SelectedSpan.Start += moveCoord;
                        _parentController.TempSelectedSpan = SelectedSpan;
                        gdxPanel.Invalidate();
                    }
                }

                // Edge drags reset the delta anchor at once, so a rejected step does not build up.
                lastMouseScrollX = adjustedMousePos.X;
                RunnerUpdated = true;
            } else if( draggingEdge == RunnerElement.EdgeHit.Right )
            {
                if( refLineElement.IsInverted )
                {
                    var newRight = SelectedSpan.Start - moveCoord;
                    if( newRight > 0 && newRight < SelectedSpan.End )
                    {
                        SelectedSpan.Start -= moveCoord;
                        _parentController.TempSelectedSpan = SelectedSpan;
                        gdxPanel.Invalidate();
                    }
                }
                else
                {
                    if( SelectedSpan.End + moveCoord < length + ReferenceLine.MinCoord 
                        && SelectedSpan.End + moveCoord > SelectedSpan.Left)
                    {
                        SelectedSpan.End += moveCoord;
                        _parentController.TempSelectedSpan = SelectedSpan;
                        gdxPanel.Invalidate();
                    }
                }

                lastMouseScrollX = adjustedMousePos.X;
                RunnerUpdated = true;
            } else if( isOverRunner && draggingEdge == RunnerElement.EdgeHit.None )
            {
                if( refLineElement.IsInverted )
                {
                    if( SelectedSpan.Start - moveCoord > 0 && SelectedSpan.End - moveCoord < length )
                    {
                        SelectedSpan.Start -= moveCoord;
                        SelectedSpan.End -= moveCoord;
                        _parentController.TempSelectedSpan = SelectedSpan;
                    }
                }
                else
                {
                    if( SelectedSpan.Start + moveCoord > 0 && SelectedSpan.End + moveCoord < length )
                    {
                        SelectedSpan.Start += moveCoord;
                        SelectedSpan.End += moveCoord;
                        _parentController.TempSelectedSpan = SelectedSpan;
                    }
                }

                RunnerUpdated = true;
            } else if (lineUnderMouse != null)
            {
                var deltaX = adjustedMousePos.X - lastMouseScrollX;
                // The reference line moves only horizontally; other lines follow the pointer in
                // both directions.
                lineUnderMouse.ShiftBy(deltaX, ReferenceEquals(lineUnderMouse, refLineElement) ? 
                    0 : e.Y - lastMouseY);
            }
            else if (draggingEdge == RunnerElement.EdgeHit.None)
            {
                OffsetX = e.X - mouseDownPos.X + lastOffsetX;
                if (totalRenderHeight >= renderHeight) {
                    int newOffsetY = Math.Min(vScrollBar.Maximum, Math.Max(0,OffsetY - (e.Y - lastMouseY)));
                    if (newOffsetY != OffsetY) {
                        handleVScrollBar = false;
                        OffsetY = newOffsetY;
                        vScrollBar.Value = newOffsetY;
                        handleVScrollBar = true;
                    }
                }
            }

            lastMouseScrollX = adjustedMousePos.X;
            lastMouseY = e.Y;
            gdxPanel.Invalidate();
        }

        private void MultiMapStage_MouseUp(object sender, MouseEventArgs e)
        {
            HandleMouseUp(e);
        }

        private void MultiMapStage_MouseWheel(object sender, MouseEventArgs e)
        {
            HandleMouseWheel(e);
        }

        /// <summary>
        /// Converts a rectangle from content coordinates to panel coordinates before invalidating
        /// it.
        /// </summary>
        private void InvalidateWithOffset(Rectangle r)
        {
            gdxPanel.Invalidate(new Rectangle(r.X + OffsetX, r.Y - OffsetY, r.Width, r.Height));
        }

        private void barButtonReference_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if(ParentController != null && lineUnderMouse != null)
                _parentController.ReferenceLine = lineUnderMouse.LineModel;
        }

        private void barButtonRelatedLines_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (lineUnderMenu != null) {
                SelectLinesFormLauncher.ShowRelatedLines(lineUnderMenu.LineModel, null, null);
            }
        }

        private void barButtonFindRelatedLinesRunner_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            if( ReferenceLine != null && runner != null ) {
                SelectLinesFormLauncher.ShowRelatedLines( ReferenceLine, SelectedSpan, null );
            }
        }

        /// <summary>
        /// Prepare, place, then animate, so the line glides from its old position to its new one.
        /// </summary>
        private void barButtonAutoPlace_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            if (lineUnderMenu == null) return;
            PrepareAnimation();
            AutoPlace(lineUnderMenu);
            Animate();
        }

        /// <summary>
        /// Finds the target X of the feature on the menu line. On each other line it picks the
        /// connected feature closest to that X, pins the feature, and animates each such line to
        /// the menu line's scale with its feature at the target X. A previous alignment's pins are
        /// first reset by a queued PinnedFeatures update.
        /// </summary>
        private void barButtonAlignFeature_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (featureUnderMenu == null || lineUnderMenu == null) return;
            if (alignedFeature != null) {
                Update( MultiMapUpdate.PinnedFeatures );
                alignedFeature = null;
            }

            var feature = featureUnderMenu;
            var line = lineUnderMenu;
            int targetX = line.FromModelToScreen( GetFeatureAnchor(feature) );

            var other = new List<Tuple<LineElement, ILineFeature>>();
            foreach (var oline in lineElements)
            {
                if (oline.LineModel.LineId == line.LineModel.LineId) continue;

                var conn = GetConnectedFeatures(oline, feature)
                    .Where( f => f != null )
                    .ArgMin( f => Math.Abs( oline.FromModelToScreen( GetFeatureAnchor(f) ) - targetX ) );
                if( conn != null ) other.Add(Tuple.Create( oline, conn ));
            }

            if( other.Count == 0 ) return;

            alignedFeature = feature;
            pinnedFeatures.Add( alignedFeature.ToItemHighlight() );
            ClearPinnedConnectors();
            
            PrepareAnimation();
            foreach (var connection in other)
            {
                AnimateAlign( connection.Item1, GetFeatureAnchor( connection.Item2 ), line.ScaleUnits, targetX );
            }
        }

        /// <summary>
        /// Markers align on their left coordinate and other features on their center.
        /// </summary>
        private double GetFeatureAnchor(ILineFeature feature)
        {
            return feature is MarkerLineFeature ? feature.Left : feature.GetCenter();
        }

        /// <summary>
        /// Gathers features on the given line with the target's global id, plus the features on
        /// this line's side of every connector of the target in sets touching the line. Entries may
        /// be null; the caller filters them.
        /// </summary>
        private IEnumerable<ILineFeature> GetConnectedFeatures(LineElement line, ILineFeature targetFeature)
        {
            var result = new List<ILineFeature>();
            var originalLine = line.LineModel as VarietyLine;
            IEnumerable<ILineFeature> list;
            
            if (originalLine?.FeaturesByGlobalId != null
                && originalLine.FeaturesByGlobalId.TryGetValue(targetFeature.GlobalId, out list))
                    result.AddRange(list);

            ConnectorSet set;
            IEnumerable<ILineConnector> conns = default; 
            foreach( var connectorSetElement in connectorSets.Values)
            {
                set = connectorSetElement.ConnectorSet;
                if( set.FromLine.LineId != line.LineModel.LineId && set.ToLine.LineId != line.LineModel.LineId ) continue;

                if( !set.ConnectorsByFeature.TryGetValue( targetFeature.ToItemHighlight(), out conns ) ) continue;

                foreach( var conn in conns )
                {
                    result.Add( set.FromLine.LineId == line.LineModel.LineId ? conn.FromFeature : conn.ToFeature );
                }
            }
            return result;
        }

        /// <summary>
        /// Builds 20 keyframes by moving the line itself. Each step multiplies its scale by
        /// (targetScale/zoom)^(1/20) and moves the anchor a twentieth of the way. For example,
        /// scale 2 to 8 uses about 1.0718 per step. The animator then replays the path from the
        /// prepared start.
        /// </summary>
        private void AnimateAlign(LineElement line, double unit, double targetScale, int targetPix)
        {
            var states = new List<ElementState>();
            const int steps = 20;
            double zoom = line.ScaleUnits;
            int xAnchor = line.FromModelToScreen( unit );
            double zoomScale = Math.Pow(targetScale/zoom, 1.0/steps);
            double stepX = (targetPix - xAnchor )/(double) steps;
            for (int i = 1; i <= steps; i++) 
            {
                line.ZoomAroundUnit( unit, zoomScale );
                line.PlaceUnitAtPix( ( int )( xAnchor + stepX * i ), unit );

                states.Add((ElementState)line.GetAnimationState());
            }

            Animate(line, states);
        }

        private void barCheckShowName_CheckedChanged(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            var barCheckItem = e.Item as DevExpress.XtraBars.BarCheckItem;
            if (barCheckItem != null && lineUnderMouse != null)
            {
                lineUnderMouse.ShowName = barCheckItem.Checked;
            }
        }

        /// <summary>
        /// A double-click on the runner zooms the whole stage to the selection.
        /// </summary>
        private void MultiMapStage_DoubleClick( object sender, EventArgs e )
        {
            if( isOverRunner && refLineElement != null )
            {
                refLineElement.ZoomHighlightSpan = SelectedSpan;
                ZoomInStage();
            }
        }

        private void barButtonExport_ItemClick( object sender, DevExpress.XtraBars.ItemClickEventArgs e )
        {
            Hades.Get<MultiMapExportFormLauncher>()?.Show( _parentController, this, true, null );
        }

        /// <summary>
        /// Ctrl+A selects the controller's full span, when it is valid.
        /// </summary>
        private void MultiMapStage_KeyUp( object sender, KeyEventArgs e )
        {
            if( ParentController != null && e.Control && e.KeyCode == Keys.A )
            {
                var maxSpan = _parentController.MaxSpan;
                if( maxSpan != null && maxSpan.IsValid )
                {
                    _parentController.SetSelectedSpan( maxSpan );
                }
            }
        }

        #endregion

        #region ** | Zooming

        /// <summary>
        /// Scales every line by the same factor, then shifts OffsetX so the given reference unit
        /// keeps its screen position. Example: unit 100, MinCoord 0, no line offset, scale 2 to 2.2
        /// gives a shift of 20 and OffsetX -= 20. On an inverted reference, the unit is measured
        /// from the far end. Zoom beyond the reference's MaxScale is refused.
        /// </summary>
        public void ZoomAroundUnit( double unit, double factor )
        {
            if( lineElements.Count == 0 ) return;

            double oldScale = refLineElement.ScaleUnits;
            if( oldScale * factor > refLineElement.MaxScale ) return;

            foreach( var line in lineElements )
            {
                line.ScaleUnits *= factor;
            }

            unit -= refLineElement.LineModel.MinCoord;
            int shift = refLineElement.IsInverted
                ? (int)( ( refLineElement.LineModel.Length - unit - refLineElement.XOffsetUnits ) * ( refLineElement.ScaleUnits - oldScale ) )
                : (int)( ( unit + refLineElement.XOffsetUnits ) * ( refLineElement.ScaleUnits - oldScale ) );
            OffsetX -= shift;
        }

        /// <summary>
        /// Scrolls the stage so that the reference line's unit is in the middle of the view.
        /// </summary>
        public void ScrollToUnit( int unit )
        {
            PlaceRefUnitAtPix( unit, RenderWidth / 2 );
            Invalidate();
        }

        /// <summary>
        /// Example: a unit now at pixel 300 that should be at 200 moves OffsetX by -100.
        /// </summary>
        private void PlaceRefUnitAtPix( double unit, int pix )
        {
            if( refLineElement == null ) return;

            int currentPix = refLineElement.FromModelToScreen( unit ) + OffsetX;
            OffsetX -= currentPix - pix;
        }

        /// <summary>
        /// Zooms one line in 20 geometric steps until the span fills the initial body width.
        /// focusSpan is the visible part of the span. When the whole span is visible, it is centred
        /// in the body (plus a fixed 45 pixels); otherwise the visible part keeps its relative
        /// position. The final state is stored twice at the end of the keyframes.
        /// </summary>
        private void ZoomIn( LineElement lineElement )
        {
            var zoomSpan = lineElement.ZoomHighlightSpan;
            if( zoomSpan == null || !zoomSpan.IsValid ) return;

            const int steps = 20;
            double zoomStep = Math.Pow( GetInitialRefBodyWidth() / lineElement.FromModelToPixSpan( zoomSpan.Length ), 1.0 / steps );
            var focusSpan = zoomSpan.Intersection( new IntervalD(
                lineElement.FromScreenToModel( -OffsetX ),
                lineElement.FromScreenToModel( -OffsetX + RenderWidth ) ) );
            int startPix = lineElement.FromModelToScreen( focusSpan.Center );
            int bodyWidth = GetInitialRefBodyWidth();
            double targetPix = focusSpan.Equals( zoomSpan )
                ? bodyWidth / 2d - OffsetX + 45d
                : bodyWidth * ( ( focusSpan.Center - zoomSpan.Left ) / zoomSpan.Length ) - OffsetX + 45d;

            PrepareAnimation();
            var states = new ElementState[steps + 2];
            double stepX = ( targetPix - startPix ) / steps;
            for( int i = 1; i <= steps; i++ )
            {
                lineElement.ZoomAroundUnit( focusSpan.Center, zoomStep );
                lineElement.PlaceUnitAtPix( (int)( startPix + stepX * i ), focusSpan.Center );
                states[i - 1] = (ElementState)lineElement.GetAnimationState();
            }

            lineElement.PlaceUnitAtPix( (int)targetPix, focusSpan.Center );
            var finalState = (ElementState)lineElement.GetAnimationState();
            states[states.Length - 1] = finalState;
            states[states.Length - 2] = finalState;
            Animate( lineElement, states );
        }

        /// <summary>
        /// Stage version of ZoomIn, in 10 steps. Each step zooms all lines and moves the reference,
        /// recording stage offsets and every line's state. If no part of the span is visible, the
        /// whole span is used. On an inverted reference, the visible span is flipped and the
        /// distance is measured from the span's right end.
        /// </summary>
        private void ZoomInStage()
        {
            var refLine = refLineElement;
            var zoomSpan = refLine?.ZoomHighlightSpan;
            if( zoomSpan == null ) return;

            const int steps = 10;
            double spanPix = Math.Max( 0d, refLine.FromModelToPixSpan( zoomSpan.Length ) );
            double zoomStep = Math.Pow( GetInitialRefBodyWidth() / spanPix, 1.0 / steps );
            var visibleSpan = new IntervalD( refLine.FromScreenToModel( -OffsetX ), refLine.FromScreenToModel( -OffsetX + RenderWidth ) );
            if( refLine.IsInverted )
            {
                visibleSpan = visibleSpan.Inverted();
            }

            var focusSpan = zoomSpan.Intersection( visibleSpan );
            if( focusSpan.IsEmpty )
            {
                focusSpan = zoomSpan;
            }

            int startPix = refLine.FromModelToScreen( focusSpan.Center ) + OffsetX;
            int bodyWidth = GetInitialRefBodyWidth();
            double distance = refLine.IsInverted ? zoomSpan.Right - focusSpan.Center : focusSpan.Center - zoomSpan.Left;
            double targetPix = focusSpan.Equals( zoomSpan ) ? bodyWidth / 2d + 45d : bodyWidth * ( distance / zoomSpan.Length ) + 45d;

            var stagePoints = new Point[steps + 1];
            var lineStates = new ElementState[lineElements.Count][];
            for( int lineNo = 0; lineNo < lineElements.Count; lineNo++ )
            {
                lineStates[lineNo] = new ElementState[steps + 1];
            }

            PrepareAnimation();
            double stepX = ( targetPix - startPix ) / steps;
            for( int i = 1; i <= steps; i++ )
            {
                ZoomAroundUnit( focusSpan.Center, zoomStep );
                PlaceRefUnitAtPix( focusSpan.Center, (int)( startPix + stepX * i ) );
                stagePoints[i - 1] = (Point)GetAnimationState();
                int index = 0;
                foreach( var line in lineElements )
                {
                    lineStates[index++][i - 1] = (ElementState)line.GetAnimationState();
                }
            }

            PlaceRefUnitAtPix( focusSpan.Center, (int)targetPix );
            stagePoints[steps] = (Point)GetAnimationState();
            int lineIndex = 0;
            foreach( var line in lineElements )
            {
                lineStates[lineIndex][steps] = (ElementState)line.GetAnimationState();
                Animate( line, lineStates[lineIndex++] );
            }

            Animate( stagePoints );
        }

        public void ZoomStageIntoRegion( IntervalD zoomSpan )
        {
            if( refLineElement != null )
            {
                refLineElement.ZoomHighlightSpan = zoomSpan;
                ZoomInStage();
            }
        }

        /// <summary>
        /// If the line is not displayed yet, the request is stored and DoUpdate retries it once
        /// loading has finished.
        /// </summary>
        public void ZoomLineIntoRegion( IVarietyLine line, IntervalD zoomSpan )
        {
            if( ExecuteZoomLineIntoRegion( line, zoomSpan ) )
            {
                requestedZoomLine = null;
                requestedZoomSpan = null;
                return;
            }

            requestedZoomLine = line;
            requestedZoomSpan = zoomSpan;
        }

        private bool ExecuteZoomLineIntoRegion( IVarietyLine line, IntervalD zoomSpan )
        {
            var lineElement = lineElements.FirstOrDefault( el => Equals( el.LineModel, line ) );
            if( lineElement == null ) return false;

            lineElement.ZoomHighlightSpan = zoomSpan;
            ZoomIn( lineElement );
            return true;
        }

        #endregion

        #region EventHandler/Command/Other Controls Updaters
        
        public void ResetPositions()
        {
            AutoArrange();
        }

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public bool AutoArrangeOnLineEdit { get; set; }

        public void SetConnectorVisibility( double alphaFactor )
        {
            connectorAlphaFactor = alphaFactor;
            gdxPanel.Invalidate();
        }

        /// <summary>
        /// Backing bitmaps are dropped so each line redraws with the new ratio on the next render.
        /// </summary>
        public void SetRedBlueMarkerRatio(double ratio)
        {
            RedBlueRatio = ratio;
            foreach( var line in lineElements )
            {
                line.DisposeBackingBitmap();
            }

            gdxPanel.Invalidate();
        }

        public void SetConnectorSlopeSensitivity(double sensitivity)
        {
            ConnectorSlopeSensitivity = sensitivity;
            gdxPanel.Invalidate();
        }

        public IDictionary<TrackType, ConnectorClusteringOptions> ManualClusteringOptions {
            get {
                return null; // not needed, multimap stage does not change config at runtime
            }
        }
        
        public void SetManualClusteringOptions( MultiMapClusteringOptions restoredOptions )
        {
            // manual clustering options are loaded from an options framework at startup,
            // the stage itself has nothing to restore here
        }
        #endregion

        #endregion

        #region ** | MultiMapStage class members and implementation
        [System.ComponentModel.Description( "Fires when a feature is clicked in detail mode" )]
        public event EventHandler<FeatureClickedEventArgs> FeatureClicked;
        
        #endregion

        /// <summary>
        /// The inversion pivots on the X where the menu was opened. The controller is told too, so
        /// the model's Inverted flag matches and DisplayAvailableLines does not flip it back.
        /// </summary>
        private void barCheckInvert_CheckedChanged( object sender, DevExpress.XtraBars.ItemClickEventArgs e )
        {
            var barCheckItem = e.Item as DevExpress.XtraBars.BarCheckItem;
            if( barCheckItem != null && lineUnderMenu != null )
            {
                lineUnderMenu.SetInvert( barCheckItem.Checked, mouseDownPos.X - OffsetX );
                ParentController?.SetInverted( lineUnderMenu.LineModel, barCheckItem.Checked );
                lineUnderMenu = null;
                gdxPanel.Invalidate();
            }
        }

        private void barButtonRemove_ItemClick( object sender, DevExpress.XtraBars.ItemClickEventArgs e )
        {
            if( lineUnderMenu != null)
            {
                _parentController.RemoveLines(new[]{lineUnderMenu.LineModel});
                lineUnderMenu = null;
            }
        }

        /// <summary>
        /// The reference line cannot be made reference or auto-placed. Show Map needs a map stage
        /// and a hovered line.
        /// </summary>
        private void popupMenu_Popup( object sender, EventArgs e )
        {
            if ( ParentController != null )
            {
                var reference = Equals( lineUnderMouse?.LineModel, _parentController.ReferenceLine );
                barButtonReference.Enabled = !reference;
                barButtonAutoPlace.Enabled = !reference;
            }
            barButtonShowMap.Enabled = MapStage != null && lineUnderMouse != null;
        }

        /// <summary>
        /// Marker tracks go to the first handler that knows any marker type; other tracks go to the
        /// first handler listing their exact type. FeatureClicked is raised only when no handler
        /// consumed the click.
        /// </summary>
        protected virtual void OnFeatureClicked(FeatureClickedEventArgs e) {
            if (e.Line != null) {
                IFeatureClickHandler handler;
                if( Maps.IsMarkerTrack(e.Line.TrackType) ) {
                    handler = featureClickHandlers.FirstOrDefault( h => h.TrackTypes.Any( t => t.IsMarkerTrack() ) );
                } else {
                    handler =
                        featureClickHandlers.FirstOrDefault( h => h.TrackTypes.Any( t => t == e.Line.TrackType ) );
                }

                if( handler != null ) {
                    if (handler.HandleLeftClick( e.Line, e.Feature )) {
                        return;
                    }
                }
            }
            FeatureClicked?.Invoke( this, e );
        }

        private void barButtonShowMap_ItemClick( object sender, DevExpress.XtraBars.ItemClickEventArgs e ) {
            if (MapStage != null) {
                if (lineUnderMouse?.LineModel.MapId != null) {
                    var map = new MapItem( lineUnderMouse.LineModel.MapId.Value, null );
                    var settings = new ShowMapInfo( map ){TracksToUnhide = new []{lineUnderMouse.LineModel.LineId}};
                    if (featureUnderMouse != null)
                        settings.SelectedItems = new[] {featureUnderMouse.ToItemHighlight()};
                    MapStage.ShowMap( settings );
                }
            }
        }

        /// <summary>
        /// Loads the tree hierarchy and the line lists of recently used map sets in a background
        /// task. Failures in the recent-set part are traced, not thrown.
        /// </summary>
        public void Prefetch()
        {
            if (GuiUtils.IsDesignMode(this) || ParentController == null || MultiMapStore == null)
                return;

            this.SingleTaskAsync(() =>
            {
                var ctree = MultiMapStore.GetTreeHierarchy( null, null, TrackType.SYNTENY_TRACK );
                if (ctree.Count == 0) {
                    Trace.TraceWarning( "MultiMap: could not find any map sets" );
                }
                
                // pre-fetch line lists for recently used sets, if any (authentication check supposedly already passed)
                try {
                    IList<NumId> recent = MultiMapStore.LoadRecentlyUsedMapSets();
                    if( recent != null && recent.Count > 0 ) {
                        var config = MultiMapStore.LoadMultiMapConfig();
                        if( config != null ) {
                            foreach( var mapSetId in recent ) {
                                MultiMapStore.LoadAvailableLines( mapSetId, config.LineTrackNames, TrackType.SYNTENY_TRACK, false );
                                MultiMapStore.LoadAvailableLines( mapSetId, config.LineTrackNames, TrackType.SYNTENY_TRACK, false );
                            }
                        }
                    }
                } catch {
                    Trace.TraceWarning( "Error pre-fetching line lists for recently used map sets" );
                }
            },
            () =>
            {
            },
            null);
        }


        public string BookmarkCategory
        {
            get
            {
                return BOOKMARK_CATEGORY;
            }
        }

        public string BookmarkTitle
        {
            get
            {
                return "MultiMap Bookmarks";
            }
        }

        public bool CanCreateBookmark
        {
            get
            {
                return true;
            }
        }

        public ISynchronizeInvoke ParentHostControl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Stores lines in top-to-bottom screen order. The label uses the first element's name,
        /// usually the reference, for example "A vs. 2 map(s)". A missing or invalid selection is
        /// stored as NaN bounds.
        /// </summary>
        public CreateBookmarkResult CreateBookmark()
        {
            if (_parentController == null || lineElements == null) return null;

            var linesToRender = lineElements.ToList();
            linesToRender.Sort((a, b) => a.ScreenY.CompareTo(b.ScreenY));
            IList<string> names = lineElements.Select(line => line.LineModel.DisplayName).ToList();

            var state = new MultiMapBookmarkState
            {
                SelectedTrackType = GetSelectedTrackType(),
                Options = CollectMultiMapOptions(),
                StageOffsetX = OffsetX,
                StageOffsetY = OffsetY,
                PinnedFeatures = _parentController.PinnedFeatures?.ToList(),
                VarietyLines = linesToRender.Select(le => new VarietyLineState
                {
                    X = le.XOffsetUnits,
                    Level = le.Level,
                    Y = le.ScreenY,
                    Zoom = le.ScaleUnits,
                    IsInverted = le.IsInverted,
                    LineId = le.LineModel.LineId,
                    ConnectToReference = le.LineModel.EnableConnectors,
                    ConnectToNeighbour = le.LineModel.EnableNeighborConnectors
                }).ToList()
            };
            if (SelectedSpan != null && SelectedSpan.IsValid)
            {
                state.SelectedSpanLeft = SelectedSpan.Left;
                state.SelectedSpanRight = SelectedSpan.Right;
            } else
            {
                state.SelectedSpanLeft = double.NaN;
                state.SelectedSpanRight = double.NaN;
            }

            var sb = new StringBuilder();

            var title = names.FirstOrDefault();
            if (!string.IsNullOrEmpty(title)) {
                sb.Append( title );
                if (names.Count > 1) {
                    sb.Append(" vs. ").Append( names.Count - 1 ).Append( " map(s)" );
                }
            }
            return new CreateBookmarkResult(
                new Bookmark
                {
                    Category = this.BookmarkCategory,
                    Label = sb.ToString(),
                    Description = QualaraUtil.JoinString(names, "\r\n"),
                    Image = RenderScreenshot(),
                    BookmarkState = state
                }, null);
        }

        /// <summary>
        /// Only user scrolling reaches OffsetY; code-driven scroll changes are muted by
        /// handleVScrollBar.
        /// </summary>
        private void vScrollBar_ValueChanged(object sender, EventArgs e) {
            if (!handleVScrollBar) return;

            this.OffsetY = VScrollBarValue;
            gdxPanel.Invalidate();
        }
        // must be called from UI thread!
        private Image RenderScreenshot()
        {
            // Renders every line at OffsetY 0 into a bitmap 20 pixels taller than the lowest line.
            // Images wider than 5:1 are squeezed horizontally: for example, 1200 by 200 becomes
            // 1000 wide at scale about 0.833. The offset and off-screen flag are restored in
            // finally, and a failure yields a 1x1 bitmap.
            int oldOffset = OffsetY;
            renderOffScreen = true;
            try
            {
                OffsetY = 0;

                var height = lineElements.Select(le => le.ScreenRectPix.Bottom).MaxOrDefault( 0 ) + 20;
                var width = RenderWidth;
                float scale = float.NaN;
                if ( (double)width/height > MAX_SCREENSHOT_ASPECT ) {
                    int factoredWidth = ( int ) ( height * MAX_SCREENSHOT_ASPECT );
                    scale = ( float ) factoredWidth / width;
                    width = factoredWidth;
                }

                using( var g = BitmapGraphicsDXGDI.ForPlatform( width, height, 96 ) )
                {
                    g.BgColor = gdxPanel.BackColor;
                    g.BeginDraw( false );
                    g.ScissorTest = false;
                    if ( !double.IsNaN( scale ) ) {
                        g.ScaleTransform( scale, 1 );
                    }
                    DoRender( g, new MultiMapStageAssets( g ) );
                    g.EndDraw();

                    return BitmapGraphicsDXGDI.GdiBitmapOf( g );
                }
            } catch( Exception e ) {
                SessionLogger.LogExceptionAsync( Logger, e, "Error rendering bookmark snapshot: " + e.FullMessage() );
                return new Bitmap(1,1);
            }
            finally {
                OffsetY = oldOffset;
                renderOffScreen = false;
            }
        }

        /// <summary>
        /// Stops running animations, then sets offsets, queues per-line states and activates the
        /// bookmark layout. It applies the saved tuning to both the stage and the header and hands
        /// the rest to the controller. Line positions are applied later by RestoreElementPositions,
        /// from DoUpdate, as lines load.
        /// </summary>
        public bool RestoreBookmark( NorveRel.Bookmarks.IBookmark bookmark )
        {
            var state = ( bookmark?.BookmarkState) as MultiMapBookmarkState;
            if( state == null || _parentController == null ) return false;
            MainForm.ActivateMultiMapTab();
            this.UIThread( () =>
            {
                if( animator.IsAnimating )
                {
                    animator.StopAll(false);
                }

                OffsetX = (int) state.StageOffsetX;
                OffsetY = (int) state.StageOffsetY;

                elementStateToRestore = new Dictionary<NumId, VarietyLineState>();
                foreach (var elementState in state.VarietyLines)
                {
                    elementStateToRestore[elementState.LineId] = elementState;
                }
                bookmarkState = state;

                if (state.Options != null)
                {
                    SetConnectorVisibility(state.Options.ConnectorAlphaFactor);
                    SetRedBlueMarkerRatio(state.Options.RedBlueRatio);
                    SetConnectorSlopeSensitivity(state.Options.ConnectorSlopeSensitivity);
                    var tuning = Header;
                    tuning?.SetConnectorVisibility(state.Options.ConnectorAlphaFactor);
                    tuning?.SetRedBlueMarkerRatio(state.Options.RedBlueRatio);
                    tuning?.SetConnectorSlopeSensitivity(state.Options.ConnectorSlopeSensitivity);
                    oldOptions = state.Options;
                }

                _parentController.RestoreBookmark( state );
            } );

            return true;
        }

        /// <summary>
        /// Snapshot of the current tuning, with the ribbon density for the current track type taken
        /// from the controller's clustering options.
        /// </summary>
        private MultiMapOptions CollectMultiMapOptions()
        {
            var options = new MultiMapOptions
            {
                EnableRibbons = ribbonsEnabled,
                ConnectorAlphaFactor = connectorAlphaFactor,
                RedBlueRatio = RedBlueRatio,
                ConnectorSlopeSensitivity = ConnectorSlopeSensitivity,
                RibbonDensity = new Dictionary<TrackType, double>()
            };
            UpdateClusteringOptions(options);

            return options;
        }

        public bool CollectControlState(out object state)
        {
            MultiMapOptions options = CollectMultiMapOptions();
            if( Header != null )
            {
                options.SetManualClusteringOptions( Header.ManualClusteringOptions );
            }
            options.Version = 1;
            string json = options.ToJson();
            state = json;
            return false;
        }

        /// <summary>
        /// Unreadable JSON is treated as no saved state. Saved options older than version 1 take
        /// manual clustering from the config file. With no saved state, the config goes only to the
        /// header and the stage keeps its defaults. Otherwise the stage and header adopt the
        /// options.
        /// </summary>
        public void RestoreControlState(object state)
        {
            var json = state as string;
            MultiMapOptions options = null;
            if( !string.IsNullOrEmpty( json ) )
            {
                try
                {
                    options = json.FromJson<MultiMapOptions>();
                }
                catch
                {
                    options = null;
                }
            }

            var configOptions = ConfigFileLoader?.ConfigFile?.DefaultClusteringOptions?.SyntenyMatrix;
            if( configOptions != null && options != null
                && options.Version < 1 )
            {
                // First fix legacy mis-calibration due to missing rescale
                options.SetManualClusteringOptions( configOptions );
            }

            if (options == null && configOptions != null && Header != null)
            {
                // first load in hosting app, very initial loading of manual parameters
                Header.SetManualClusteringOptions(configOptions);
                return;
            }

            // next or any other load
            Header?.SetManualClusteringOptions( options );
            oldOptions = options ?? oldOptions;
            RestoreOptions();
            Header?.SetConnectorVisibility( connectorAlphaFactor );
            Header?.SetRedBlueMarkerRatio( RedBlueRatio );
            Header?.SetConnectorSlopeSensitivity( ConnectorSlopeSensitivity );
        }

        /// <summary>
        /// Taken from the first element, normally the reference. Unknown when there are no lines.
        /// </summary>
        private TrackType GetSelectedTrackType()
        {
            var firstLine = lineElements.FirstOrDefault();
            return firstLine?.LineModel != null ? 
                MultiMapUtils.CategorizeTrackType( firstLine.LineModel.TrackType ) : TrackType.Unknown;
        }

        /// <summary>
        /// Stores the controller's search radius as the ribbon density for the current track
        /// category. With no lines or no clustering options, nothing is stored.
        /// </summary>
        private void UpdateClusteringOptions( MultiMapOptions options )
        {
            var trackType = GetSelectedTrackType();
            
            if (trackType != TrackType.Unknown)
            {
                if( ParentController?.ClusteringOptions != null )
                    options.RibbonDensity[trackType] = ParentController.ClusteringOptions.SearchRadius;
            }
        }

        /// <summary>
        /// Reapplies stored clustering options to the controller and copies the stored tuning
        /// values into the stage.
        /// </summary>
        private void RestoreOptions()
        {
            if (oldOptions == null) return;
            RestoreClusteringOptions();
            connectorAlphaFactor = oldOptions.ConnectorAlphaFactor;
            RedBlueRatio = oldOptions.RedBlueRatio;
            ConnectorSlopeSensitivity = oldOptions.ConnectorSlopeSensitivity;
        }

        private void RestoreClusteringOptions() {
            MultiMapUtils.RestoreClusteringOptions(ParentController, oldOptions, GetSelectedTrackType());
        }

        private MultiMapOptions oldOptions;

        public const string BOOKMARK_CATEGORY = "multiMap";
        private const double MAX_SCREENSHOT_ASPECT = 5;

        /// <summary>
        /// Restores saved GUI state and hooks the host form's closing so the state is saved again.
        /// </summary>
        private void MultiMapStage_Load( object sender, EventArgs e )
        {
            GuiState.RestoreState( this );

            var f = FindForm();
            if( f != null )
                f.FormClosing += form_Closing;
        }

        private void form_Closing( object sender, FormClosingEventArgs e )
        {
            Form f = sender as Form;
            // a close the user called off (Exit answered No) leaves the form open, to be kept at its real close
            if( f != null && !e.Cancel ) f.FormClosing -= form_Closing;
            GuiState.SaveState( this );
        }

        string IMultiMapView.Name
        {
            get
            {
                return Name;
            }
        }

        #region ** | Component Designer generated code

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraBars.PopupMenu popupMenu;
        private DevExpress.XtraBars.BarManager barManager;
        private DevExpress.XtraBars.BarButtonItem barButtonReference;
        private DevExpress.XtraBars.BarCheckItem barCheckShowName;
        private DevExpress.XtraBars.BarCheckItem barCheckInvert;
        private DevExpress.XtraBars.BarButtonItem barButtonShowMap;
        private DevExpress.XtraBars.BarButtonItem barButtonRemove;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.Utils.ToolTipController toolTipController;
        private DevExpress.XtraBars.BarButtonItem barButtonRelatedLines;
        private DevExpress.XtraBars.BarButtonItem barButtonFindRelatedLinesRunner;
        private DevExpress.XtraBars.PopupMenu runnerPopupMenu;
        private DevExpress.XtraBars.BarButtonItem barButtonExport;
        private DevExpress.XtraBars.BarButtonItem barButtonAutoPlace;
        private DevExpress.XtraBars.BarButtonItem barButtonAlignFeature;
        private DevExpress.XtraEditors.VScrollBar vScrollBar;
        private TorleNex.GraphicsDX.GraphicsDXControl gdxPanel;

        /// <summary>
        /// Only designer components are released here. Timers, the animator and GPU resources are
        /// released in the Disposed handler set up in the constructor.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds the line and runner menus and the scroll bar, and routes the panel's size, mouse,
        /// double-click and key events to the stage's handlers.
        /// </summary>
        protected void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.popupMenu = new DevExpress.XtraBars.PopupMenu( this.components );
            this.barButtonReference = new DevExpress.XtraBars.BarButtonItem();
            this.barCheckShowName = new DevExpress.XtraBars.BarCheckItem();
            this.barCheckInvert = new DevExpress.XtraBars.BarCheckItem();
            this.barButtonAutoPlace = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonShowMap = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonRemove = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonRelatedLines = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonAlignFeature = new DevExpress.XtraBars.BarButtonItem();
            this.barManager = new DevExpress.XtraBars.BarManager( this.components );
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.barButtonFindRelatedLinesRunner = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonExport = new DevExpress.XtraBars.BarButtonItem();
            this.toolTipController = new DevExpress.Utils.ToolTipController( this.components );
            this.runnerPopupMenu = new DevExpress.XtraBars.PopupMenu( this.components );
            this.vScrollBar = new DevExpress.XtraEditors.VScrollBar();
            this.gdxPanel = new TorleNex.GraphicsDX.GraphicsDXControl();
            ( (System.ComponentModel.ISupportInitialize)( this.popupMenu ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.barManager ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.runnerPopupMenu ) ).BeginInit();
            this.SuspendLayout();
            // 
            // popupMenu
            // 
            this.popupMenu.LinksPersistInfo.AddRange( new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo( this.barButtonReference ),
                new DevExpress.XtraBars.LinkPersistInfo( this.barCheckShowName ),
                new DevExpress.XtraBars.LinkPersistInfo( this.barCheckInvert ),
                new DevExpress.XtraBars.LinkPersistInfo( this.barButtonAutoPlace ),
                new DevExpress.XtraBars.LinkPersistInfo( this.barButtonShowMap ),
                new DevExpress.XtraBars.LinkPersistInfo( this.barButtonRemove ),
                new DevExpress.XtraBars.LinkPersistInfo( this.barButtonRelatedLines, true ),
                new DevExpress.XtraBars.LinkPersistInfo( this.barButtonAlignFeature, true ) } );
            this.popupMenu.Manager = this.barManager;
            this.popupMenu.Name = "popupMenu";
            this.popupMenu.Popup += new System.EventHandler( this.popupMenu_Popup );
            // 
            // barButtonReference
            // 
            this.barButtonReference.Caption = "Make Reference";
            this.barButtonReference.Id = 0;
            this.barButtonReference.ImageOptions.Image = global::Garvanor.Properties.Resources.up2;
            this.barButtonReference.Name = "barButtonReference";
            this.barButtonReference.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler( this.barButtonReference_ItemClick );
            // 
            // barCheckShowName
            // 
            this.barCheckShowName.BindableChecked = true;
            this.barCheckShowName.Caption = "Show Name";
            this.barCheckShowName.Checked = true;
            this.barCheckShowName.Id = 1;
            this.barCheckShowName.Name = "barCheckShowName";
            this.barCheckShowName.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler( this.barCheckShowName_CheckedChanged );
            // 
            // barCheckInvert
            // 
            this.barCheckInvert.Caption = "Invert";
            this.barCheckInvert.Id = 2;
            this.barCheckInvert.Name = "barCheckInvert";
            this.barCheckInvert.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler( this.barCheckInvert_CheckedChanged );
            // 
            // barButtonAutoPlace
            // 
            this.barButtonAutoPlace.Caption = "Place automatically";
            this.barButtonAutoPlace.Id = 8;
            this.barButtonAutoPlace.Name = "barButtonAutoPlace";
            this.barButtonAutoPlace.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler( this.barButtonAutoPlace_ItemClick );
            // 
            // barButtonShowMap
            // 
            this.barButtonShowMap.Caption = "Show Map";
            this.barButtonShowMap.Id = 3;
            this.barButtonShowMap.ImageOptions.Image = global::Garvanor.Properties.Resources.eye3;
            this.barButtonShowMap.Name = "barButtonShowMap";
            this.barButtonShowMap.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler( this.barButtonShowMap_ItemClick );
            // 
            // barButtonRemove
            // 
            this.barButtonRemove.Caption = "Remove";
            this.barButtonRemove.Id = 4;
            this.barButtonRemove.ImageOptions.Image = global::Garvanor.Properties.Resources.removeSmall1;
            this.barButtonRemove.Name = "barButtonRemove";
            this.barButtonRemove.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler( this.barButtonRemove_ItemClick );
            // 
            // barButtonRelatedLines
            // 
            this.barButtonRelatedLines.Caption = "Find related maps...";
            this.barButtonRelatedLines.Id = 5;
            this.barButtonRelatedLines.Name = "barButtonRelatedLines";
            this.barButtonRelatedLines.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler( this.barButtonRelatedLines_ItemClick );
            // 
            // barButtonAlignFeature
            // 
            this.barButtonAlignFeature.Caption = "Align connected features";
            this.barButtonAlignFeature.Id = 9;
            this.barButtonAlignFeature.Name = "barButtonAlignFeature";
            this.barButtonAlignFeature.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler( this.barButtonAlignFeature_ItemClick );
            // 
            // barManager
            // 
            this.barManager.DockControls.Add( this.barDockControlTop );
            this.barManager.DockControls.Add( this.barDockControlBottom );
            this.barManager.DockControls.Add( this.barDockControlLeft );
            this.barManager.DockControls.Add( this.barDockControlRight );
            this.barManager.Form = this;
            this.barManager.Items.AddRange( new DevExpress.XtraBars.BarItem[] {
                this.barButtonReference,
                this.barCheckShowName,
                this.barCheckInvert,
                this.barButtonShowMap,
                this.barButtonRemove,
                this.barButtonRelatedLines,
                this.barButtonFindRelatedLinesRunner,
                this.barButtonExport,
                this.barButtonAutoPlace,
                this.barButtonAlignFeature } );
            this.barManager.MaxItemId = 10;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point( 0, 0 );
            this.barDockControlTop.Manager = this.barManager;
            this.barDockControlTop.Size = new System.Drawing.Size( 416, 0 );
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point( 0, 239 );
            this.barDockControlBottom.Manager = this.barManager;
            this.barDockControlBottom.Size = new System.Drawing.Size( 416, 0 );
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point( 0, 0 );
            this.barDockControlLeft.Manager = this.barManager;
            this.barDockControlLeft.Size = new System.Drawing.Size( 0, 239 );
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point( 416, 0 );
            this.barDockControlRight.Manager = this.barManager;
            this.barDockControlRight.Size = new System.Drawing.Size( 0, 239 );
            // 
            // barButtonFindRelatedLinesRunner
            // 
            this.barButtonFindRelatedLinesRunner.Caption = "Find related maps in this region...";
            this.barButtonFindRelatedLinesRunner.Id = 6;
            this.barButtonFindRelatedLinesRunner.Name = "barButtonFindRelatedLinesRunner";
            this.barButtonFindRelatedLinesRunner.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler( this.barButtonFindRelatedLinesRunner_ItemClick );
            // 
            // barButtonExport
            // 
            this.barButtonExport.Caption = "Export region...";
            this.barButtonExport.Id = 7;
            this.barButtonExport.Name = "barButtonExport";
            this.barButtonExport.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler( this.barButtonExport_ItemClick );
            // 
            // runnerPopupMenu
            // 
            this.runnerPopupMenu.LinksPersistInfo.AddRange( new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo( this.barButtonFindRelatedLinesRunner ),
                new DevExpress.XtraBars.LinkPersistInfo( this.barButtonExport ) } );
            this.runnerPopupMenu.Manager = this.barManager;
            this.runnerPopupMenu.Name = "runnerPopupMenu";
            // 
            // vScrollBar
            // 
            this.vScrollBar.Dock = System.Windows.Forms.DockStyle.Right;
            this.vScrollBar.LargeChange = 50;
            this.vScrollBar.Location = new System.Drawing.Point( 399, 0 );
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size( 17, 239 );
            this.vScrollBar.TabIndex = 4;
            this.vScrollBar.ValueChanged += new System.EventHandler( this.vScrollBar_ValueChanged );
            // 
            // gdxPanel
            // 
            this.gdxPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gdxPanel.Location = new System.Drawing.Point( 0, 0 );
            this.gdxPanel.Margin = new System.Windows.Forms.Padding( 0 );
            this.gdxPanel.MessageLogger = null;
            this.gdxPanel.Name = "gdxPanel";
            this.gdxPanel.Size = new System.Drawing.Size( 399, 239 );
            this.gdxPanel.TabIndex = 9;
            this.gdxPanel.SizeChanged += new System.EventHandler( this.MultiMapStage_Resize );
            this.gdxPanel.DoubleClick += new System.EventHandler( this.MultiMapStage_DoubleClick );
            this.gdxPanel.MouseDown += new System.Windows.Forms.MouseEventHandler( this.MultiMapStage_MouseDown );
            this.gdxPanel.MouseMove += new System.Windows.Forms.MouseEventHandler( this.MultiMapStage_MouseMove );
            this.gdxPanel.MouseUp += new System.Windows.Forms.MouseEventHandler( this.MultiMapStage_MouseUp );
            this.gdxPanel.KeyUp += new System.Windows.Forms.KeyEventHandler( this.MultiMapStage_KeyUp );
            // 
            // MultiMapStage
            // 
            this.Appearance.BackColor = System.Drawing.Color.FromArgb( 224, 224, 224 );
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add( this.gdxPanel );
            this.Controls.Add( this.vScrollBar );
            this.Controls.Add( this.barDockControlLeft );
            this.Controls.Add( this.barDockControlRight );
            this.Controls.Add( this.barDockControlBottom );
            this.Controls.Add( this.barDockControlTop );
            this.DoubleBuffered = true;
            this.Name = "MultiMapStage";
            this.Size = new System.Drawing.Size( 416, 239 );
            this.toolTipController.SetTitle( this, "title on tip controller" );
            this.toolTipController.SetToolTip( this, "tooltip on tip controller" );
            this.Load += new System.EventHandler( this.MultiMapStage_Load );
            ( (System.ComponentModel.ISupportInitialize)( this.popupMenu ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.barManager ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.runnerPopupMenu ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion
    }
}
