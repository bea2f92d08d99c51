/*
 * Lets the user pick an X and a Y synteny track, loads each axis's lines on a background executor,
 * and passes them to a synteny controller that drives an embedded matrix plot. Selection events go
 * through HandleTrackSelectionChanged, which starts LoadPlotAsync in auto mode or while a bookmark
 * is pending. The executor's completion step stores the result in axes and calls
 * ConfigurePlotAxes, which caps each axis and hands the maps to the controller. The control is
 * also one of that controller's views: Update is throttled with a stopwatch and a timer, then
 * refreshes axis labels, Venn counts and ribbon options. Bookmarks and saved state record the
 * selection, line ids, plot view and clustering options; stateToRestore carries a bookmark through
 * the asynchronous load, and disableEventsCount suppresses nested selection events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using Qualara;
using NorveRel;
using NorveRel.Bookmarks;
using NorveRel.CommonModels;
using NorveRel.Config;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using TorleNex;
using TorleNex.Common;
using TorleNex.ErrorMessageController;
using TorleNex.MatrixChart;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Statistics.Clustering;
using Qualara.Threading;
using DevExpress.XtraEditors;
using Garvanor.Common;
using Garvanor.Controls.MultiMap;
using Garvanor.IoC;
using ServiceStack;
using static NorveRel.CommonModels.Maps;
using MultiMapUtils = Garvanor.Controls.MultiMap.MultiMapUtils;

namespace Garvanor.Controls.SyntenyMatrix {
    /// <summary>
    /// "Ex" version of <see cref="TorleNex.MultiPlot.MultiPlotForm" />, which displays a single embedded <see cref="TorleNex.MatrixChart.MultiPlotControl" />,
    /// with entirely separate logic.
    /// </summary>
    [Description("Displays the Synteny Matrix control, and the other controls needed to populate it")]
    public class SyntenyMatrixControlEx : XtraUserControl,
        IMultiMapView,
        ISavedStateProvider,
        IBookmarkHost {

        /// <summary>
        /// Shared by every instance; the load task uses it to sort each axis's lines before they
        /// are stored or reordered for a bookmark.
        /// </summary>
        private static readonly IComparer<IVarietyLine> VARIETY_LINE_ORDER_COMPARER = new VarietyLineOrderComparer();

        /// <summary>
        /// Source of line lists and of the MultiMap config. Both the load task and
        /// SyntenyMatrixControlEx_Load dereference it without a null check, so it must be set
        /// before either runs.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public MultiMapStore MultiMapStore {
            get; set;
        }
        /// <summary>
        /// Receives the axis maps and feeds the views registered in this_Load and InitAxisForm: the
        /// plot, progress bar, ribbon dropdown, axis edit forms and this control.
        /// </summary>
        readonly MultiMapSyntenyController syntenyController;
        readonly SyntenyMultiPlot multiPlot;
        /// <summary>
        /// Background loader for axis lines, keyed by TrackSelectionArgs.
        /// HandleTrackSelectionChanged calls Cancel on it when the selection becomes invalid.
        /// </summary>
        readonly SingleTaskExecutor<TrackSelectionArgs, LoadAxesResult> loadAxesExecutor;
        readonly MultiMapErrorMessageController errorMessageController;
        /// <summary>
        /// Backing field for MapStage; DisplayMap checks it for null before ShowMap dereferences
        /// it.
        /// </summary>
        IMapStage _mapStage;

        // When set, these are used to restore the state of the control when display is triggered.
        private SyntenyMatrixBookmarkState stateToRestore;

        // To ignore various changed events
        private int disableEventsCount;

        /// <summary>
        /// The active axes
        /// </summary>
        private LoadAxesResult axes;

        /// <summary>
        /// The active track selection
        /// </summary>
        private SyntenyMatrixTrackSelection selection;

        /// <summary>
        /// The maximum number of maps shown on each axis.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int MaxMapsPerAxis {
            // Set to 50 in the constructor. ConfigurePlotAxes trims longer axes unless a bookmark
            // is being restored, and FormatAxisLabel appends a shown/total note when an axis has
            // more maps than this.
            get; set;
        }

        /// <summary>
        /// The MapStage to plot to. Generally set by the owning tabbed form, but can be set manually also.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IMapStage MapStage {
            get { return _mapStage; }
            // Acts only on an actual change and enables Display Map when a stage exists.
            // CheckMultiMap also writes that button's Enabled, so whichever runs last decides its
            // state.
            set {
                if (!ReferenceEquals(_mapStage, value)) {
                    _mapStage = value;
                    buttonDisplayMap.Enabled = _mapStage != null;
                }
            }
        }

        /// <summary>
        /// Read only by RestoreControlState, which uses it for default clustering options and
        /// tolerates it or any part of its chain being null.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IConfigFileLoader ConfigFileLoader { get; set; }

        /// <summary>
        /// Counts last passed explicitly to UpdateAxisLabels; the same value is shown in
        /// vennMapSet.
        /// </summary>
        private ConnectorCounts lastConnectorCounts;
        /// <summary>
        /// ShowEditAxisForm passes the AxisType as the first argument together with a form factory;
        /// InitAxisForm registers each newly created form with syntenyController.
        /// </summary>
        private readonly SingletonFormController<EditAxisMapsForm> axisFormController;

        /// <summary>
        /// Read once at construction. It decides whether the MultiMap config is loaded and whether
        /// the MultiMap label and buttons are visible.
        /// </summary>
        private readonly bool isMultiMapEnabled;
        /// <summary>
        /// Null until the asynchronous load in SyntenyMatrixControlEx_Load completes; while it is
        /// null, CheckMultiMap leaves the row and column buttons disabled.
        /// </summary>
        private IMultiMapControllerConfig multiMapConfig;
        /// <summary>
        /// Together with updateWatch, this timer batches controller notifications that arrive too
        /// close together so they are applied in one later DoUpdate.
        /// </summary>
        private readonly QualaraTimer updateTimer;
        private readonly Stopwatch updateWatch;
        private readonly ExportOrthologsForm.Launcher exportOrthologsFormLauncher;
        private readonly ExportOrthologRibbonsForm.Launcher exportRibbonsFormLauncher;
        /// <summary>
        /// Minimum gap between DoUpdate runs. Example: DoUpdate runs at t=0 and restarts
        /// updateWatch. An Update at t=40 finds 40 &lt; 125, so its flags are ORed into
        /// pendingUpdates and the timer is reset. When the timer's Elapsed fires,
        /// updateTimer_Elapsed applies everything collected in one pass.
        /// </summary>
        private const int UPDATE_INTERVAL_MILLIS = 125;

        /// <summary>
        /// Feature flag that controls whether both export buttons are visible; it defaults to off
        /// when the flag is not configured.
        /// </summary>
        public const string ORTHOLOG_EXPORT_FEATURE = "SyntenyMatrix.OrthologExport";

        public SyntenyMatrixControlEx() {
            InitializeComponent();

            // Designer instances stop here and leave the executor, controllers and timer
            // unassigned; both Load handlers check design mode again for the same case.
            if (GuiUtils.IsDesignMode(this)) {
                return;
            }

            this.exportOrthologsFormLauncher = new ExportOrthologsForm.Launcher();
            this.exportRibbonsFormLauncher = new ExportOrthologRibbonsForm.Launcher();

            this.multiMapConfig = null;
            this.labelCell.Text = "";
            this.labelCell.SetDoubleBuffered();
            this.MapStage = null;
            this.stateToRestore = null;
            // Gives DoUpdate, RestoreClusteringOptions and CreateBookmark an options object before
            // any saved state or bookmark is restored.
            this.currentOptions = new SyntenyMatrixControlState();

            disableEventsCount = 0;
            selection = new SyntenyMatrixTrackSelection();

            // Must be set before UpdateAxisLabels below, which compares map counts against it.
            MaxMapsPerAxis = 50;
            isMultiMapEnabled = Hades.IsMultiMapEnabled();
            axisFormController = new SingletonFormController<EditAxisMapsForm>(null, this, InitAxisForm);
            // Shows "(None)" on both axis labels, because the default selection has no names, and
            // resets the map-set Venn to EMPTY.
            UpdateAxisLabels(default, default, ConnectorCounts.EMPTY);
            Hades.AutoWire(this);

            this.buttonExportOrthologs.Visible = Hades.IsFeatureEnabled(ORTHOLOG_EXPORT_FEATURE, false);
            this.buttonExportClusters.Visible = Hades.IsFeatureEnabled(ORTHOLOG_EXPORT_FEATURE, false);

            // The timer's Elapsed only applies pendingUpdates; Update resets the timer each time
            // it defers a change.
            updateTimer = new QualaraTimer(UPDATE_INTERVAL_MILLIS);
            updateTimer.Elapsed += updateTimer_Elapsed;
            updateWatch = new Stopwatch();
            updateWatch.Start();

            // Background step. It loads the X and Y line lists in parallel, and AsOrdered keeps
            // index 0 as X and index 1 as Y. A null list from the store becomes a null axis, which
            // the completion step treats as a failed load.
            loadAxesExecutor = new SingleTaskExecutor<TrackSelectionArgs, LoadAxesResult>(a => {
                List<List<IVarietyLine>> maps = new[] { a.Selection.X, a.Selection.Y }.AsParallel().AsOrdered().Select(s => {
                    var lines = MultiMapStore.LoadAvailableLines(s.MapSetId, new[] { s.TrackName }, s.TrackType, true);
                    if (lines == null) return null;
                    var ordered = lines.OrderBy(v => v, VARIETY_LINE_ORDER_COMPARER);
                    if (ordered == null) return null;
                    return ordered.ToList();
                }).ToList();

                // Saved line ids are applied only when a bookmark is being restored. This gives
                // the axis subsets and order that CreateBookmark recorded; otherwise the Selected
                // lists stay null.
                IList<IVarietyLine> selectedX = null, selectedY = null;
                if (a.StateToRestore != null) {
                    selectedX = ReorderMaps(maps[0], a.StateToRestore.XLineIds);
                    selectedY = ReorderMaps(maps[1], a.StateToRestore.YLineIds);
                }
                return new LoadAxesResult(a, maps[0], maps[1], selectedX, selectedY);
            }, (a, r) => {
                // Completion step. If the license check fails it returns before touching axes or
                // the controller, so the previous result stays active.
                if (!Garvanor.Common.LicenseUtils.CheckLicenseSession()) {
                    return;
                }
                // axes is assigned before ConfigurePlotAxes and any later DoUpdate read it, so
                // they see the new result.
                this.axes = r;
                syntenyController.SetAvailableAxisMaps(r.XMaps, r.YMaps);

                // If either axis failed to load, the plot, axis edit buttons and MultiMap actions
                // are disabled and ConfigurePlotAxes is skipped.
                if (r.XMaps == null || r.YMaps == null) {
                    multiPlotControl.Enabled = false;
                    buttonEditX.Enabled = false;
                    buttonEditY.Enabled = false;
                    buttonEditY.Enabled = false;
                    CheckMultiMap(false);
                    return;
                }

                ConfigurePlotAxes();
                UpdateDisplayButton(GetSelection());
                buttonEditX.Enabled = true;
                buttonEditY.Enabled = true;
                CheckMultiMap(true);
            }, b => {
                // Shows the plot's own spinner while the load task is running.
                multiPlotControl.MultiPlot.SpinnerVisible = b;
            }, this) {
                // Exceptions from the load are shown in the error label instead of propagating.
                ErrorHandler = (a, e) => {
                    errorMessageController.AddError(e);
                },
                AlwaysExecute = true
            };

            // The ErrorHandler lambda above reads this field when an error occurs, not when the
            // lambda is created, so assigning it here is early enough.
            errorMessageController = new MultiMapErrorMessageController(new DevExpressHyperLinkLabel(labelError), this, "SyntenyMatrixErrorMessageController");
            // Wraps the plot hosted by multiPlotControl; this_Load registers it with
            // syntenyController as a view.
            multiPlot = new SyntenyMultiPlot(multiPlotControl.MultiPlot, this, "MultiPlot") {
                RenderOverlayIcons = false,
                AllowHeaderDrag = true,
            };

            syntenyController = new MultiMapSyntenyController() {
                ParentControl = this,
                PreferLegacy = true,
            };

            // Sets the initial Export Clusters state from the controller; UpdateExportForm and
            // DoUpdate change it afterwards.
            ToggleExportClustersButton(syntenyController.EnableRibbons);

            // InitializeComponent subscribed SyntenyMatrixControlEx_Load first, so on Load that
            // handler runs before this_Load.
            this.Load += this_Load;
            this.Disposed += this_Disposed;
        }

        private void this_Load(object sender, EventArgs args) {
            if (GuiUtils.IsDesignMode(this)) {
                return;
            }

            // Replaces any stage assigned before Load, which also re-evaluates the Display Map
            // button through the setter.
            this.MapStage = MainForm.MapStage;

            multiPlot.MultiPlot.ShowAxisShadows = true;
            multiPlot.MultiPlot.CellUnderMouseChanged += multiPlot_CellUnderMouseChanged;
            multiPlot.MultiPlot.ClickToStick = true;
            multiPlot.MultiPlot.ShowInversionIcons = true;
            multiPlot.MultiPlot.CellStickySelected += multiPlot_CellStickySelected;
            multiPlot.MultiPlot.CellDoubleClick += multiPlot_CellDoubleClick;

            // Registers the plot, progress bar, ribbon dropdown and this control as views of the
            // controller; the axis edit forms are added later through InitAxisForm.
            Hades.AutoWire(syntenyController);
            syntenyController.AddView(multiPlot);
            syntenyController.AddView(multiMapProgressControl);
            syntenyController.AddView(dropdownRibbonOptionsControl);
            syntenyController.AddView(this);
        }

        /// <summary>
        /// Sorts <paramref name="maps"/> based on the order in <paramref name="lineIds"/>.
        /// WARNING: the <paramref name="maps" /> list may be mutated, and will be in an unpredictable order on return.
        /// The returned list should be used instead.
        /// </summary>
        /// <returns>A list containing the values of <paramref name="maps" />, in the order specified by <paramref name="lineIds" />,
        ///     or <paramref name="maps" />, if <paramref name="lineIds" /> is null.
        /// </returns>
        private static IList<IVarietyLine> ReorderMaps(IList<IVarietyLine> maps, IList<NumId> lineIds) {
            // Builds a list in lineIds order from an id lookup. Example: maps [A(1), B(2), C(3)]
            // and lineIds [3, 1, 9] give [C, A]. Unknown ids are dropped, and if maps holds
            // duplicate LineIds the last one wins. An empty lineIds gives an empty list, not maps.
            if (lineIds == null || maps == null) return maps;
            var mapsById = new Dictionary<NumId, IVarietyLine>(maps.Count);
            foreach (var m in maps) {
                mapsById[m.LineId] = m;
            }
            var returnVal = new List<IVarietyLine>(lineIds.Count);
            foreach (var id in lineIds) {
                if (mapsById.TryGetValue(id, out var m)) {
                    returnVal.Add(m);
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Allow the form to add itself to our controller
        /// </summary>
        private void InitAxisForm(EditAxisMapsForm form, bool isNewform) {
            // Only new forms are registered, so reusing an existing form does not add it to the
            // controller twice.
            if (isNewform) {
                syntenyController.AddView(form);
            }
        }

        /// <summary>
        /// Refreshes the label and the Venn counts for the hovered cell and the sticky-selected
        /// cell. When no cell is given, it uses the plot's current cell.
        /// </summary>
        private void FormatCellLabels(IPlotCell cellUnderMouse = null, IPlotCell selectedCell = null) {
            SetCellLabel(labelCell, cellUnderMouse ?? multiPlot.MultiPlot.CellUnderMouse.Cell, vennCell);
            SetCellLabel(labelCell, selectedCell ?? multiPlot.MultiPlot.StickySelectedCell.Cell, vennSelectedCell);
        }

        private void SetCellLabel(Control textBox, IPlotCell plotCell, ConnectorCountsVenn venn) {
            // A null cell or any cell that is not an IRelatedLineCell produces FormatCellLabel's
            // empty text and EMPTY counts.
            var relatedLineCell = plotCell as IRelatedLineCell;
            var oldText = textBox.Text;
            var newText = FormatCellLabel(relatedLineCell);
            // The assignment is skipped when the text is unchanged, which happens often because
            // this runs on every hover change.
            if (!Equals(oldText, newText)) {
                textBox.Text = newText;
            }
            if (venn != null) {
                venn.ConnectorCounts = relatedLineCell != null
                    ? relatedLineCell.ConnectorCounts
                    : ConnectorCounts.EMPTY;
            }
        }

        private void multiPlot_CellUnderMouseChanged(object sender, PlotCellEventArgs e) {
            SetCellLabel(labelCell, e.NewCell.Cell, vennCell);
        }

        private void multiPlot_CellStickySelected(object sender, CellStickySelectedEventArgs e) {
            // Selecting a cell re-evaluates the MultiMap row/column buttons and Display Map for
            // that cell.
            CheckMultiMap(true);
            SetCellLabel(labelCell, e.StickySelectedCell.Cell, vennSelectedCell);
        }

        private void multiPlot_CellDoubleClick(object sender, CellMouseClickEventArgs e) {
            // Double-clicks outside the model area are ignored. Otherwise each line opens zoomed
            // around the clicked coordinate: X for the reference line and Y for the connected
            // line.
            if (e.CellModelLocation.IsEmpty) return;
            var relatedCell = e.Cell.Cell as IRelatedLineCell;
            var refLine = relatedCell?.ReferenceLine;
            var toLine = relatedCell?.ConnectedLine;
            if (refLine == null || toLine == null) return;
            // Both lines need a valid MapId because ShowMap passes it to the map stage.
            if (!refLine.MapId.HasValue
                || !refLine.MapId.Value.IsValid
                || !toLine.MapId.HasValue
                || !toLine.MapId.Value.IsValid) {
                return;
            }
            ShowMap(refLine, refLine.GetZoomRegionAroundPoint(e.CellModelLocation.X));
            // A cell on the diagonal relates a line to itself, so it opens only once.
            if (toLine.LineId != refLine.LineId) {
                ShowMap(toLine, toLine.GetZoomRegionAroundPoint(e.CellModelLocation.Y));
            }
        }

        private void CheckMultiMap(bool allow = true) {
            // allow=false, used after a failed axis load, disables Display Map and both MultiMap
            // buttons but still refreshes the selected-cell text.
            var cell = multiPlot.MultiPlot.StickySelectedCell;
            textBoxSelectedCell.Text = FormatCellLabel(cell.Cell, "(click a cell to select it)");
            var allowShowRow = false;
            var allowShowColumn = false;
            // The MultiMap checks run only when the feature is on and the asynchronous config load
            // has finished.
            if (allow && isMultiMapEnabled && multiMapConfig != null) {
                allowShowRow = CanShowMultiMap(GetStickySelectedRow(cell));
                allowShowColumn = CanShowMultiMap(GetStickySelectedColumn(cell));
            }
            labelShowMultiMap.Enabled = allowShowRow || allowShowColumn;
            buttonMultiMapRow.Enabled = allowShowRow;
            buttonMultiMapColumn.Enabled = allowShowColumn;

            buttonDisplayMap.Enabled = allow && GetStickySelectedCell(true) != null;
        }

        /// <summary>
        /// Produces the row's sequence: the ConnectedLine of its first cell, followed by the
        /// ReferenceLine of every cell in the row.
        /// </summary>
        private IEnumerable<IVarietyLine> GetStickySelectedRow(EmbeddedCell cell) {
            return GetStickySelectedCells(
                multiPlot.MultiPlot.GetRow(cell.Row),
                c => c.ConnectedLine,
                c => c.ReferenceLine);
        }

        /// <summary>
        /// Produces the column's sequence: the ReferenceLine of its first cell, followed by the
        /// ConnectedLine of every cell in the column.
        /// </summary>
        private IEnumerable<IVarietyLine> GetStickySelectedColumn(EmbeddedCell cell) {
            return GetStickySelectedCells(
                multiPlot.MultiPlot.GetColumn(cell.Column),
                c => c.ReferenceLine,
                c => c.ConnectedLine);
        }

        private static IEnumerable<IVarietyLine> GetStickySelectedCells(IList<IPlotCell> cells,
            Func<IRelatedLineCell, IVarietyLine> refSelector,
            Func<IRelatedLineCell, IVarietyLine> lineSelector) {
            // The sequence has one more item than there are cells. Example: cells c1(ref X1, conn
            // Y1) and c2(ref X2, conn Y1) read as a row give Y1, X1, X2. A cell that is not an
            // IRelatedLineCell yields null in its place. A null or empty list gives nothing.
            if (cells == null) {
                yield break;
            }
            // An explicit enumerator is used so the first cell can serve both as the source of the
            // main line and as the first member.
            using (var iter = cells.GetEnumerator()) {
                if (!iter.MoveNext()) {
                    yield break;
                }
                var cell = iter.Current as IRelatedLineCell;
                yield return cell != null ? refSelector(cell) : null;
                while (true) {
                    yield return cell != null ? lineSelector(cell) : null;
                    if (!iter.MoveNext()) {
                        break;
                    }
                    cell = iter.Current as IRelatedLineCell;
                }
            }
        }

        private bool CanShowMultiMap(IEnumerable<IVarietyLine> lines) {
            if (lines == null) {
                return false;
            }
            using (var iter = lines.GetEnumerator()) {
                // The first line is the main line and must be non-null and displayable; at least
                // one later line must be displayable too. Example: [Y, null, X2] with Y and X2
                // displayable returns true, while [Y] alone returns false. This matches
                // ShowMultiMap's need for at least two lines.
                if (!iter.MoveNext() || iter.Current == null || !multiMapConfig.CanDisplay(iter.Current)) {
                    return false;
                }
                while (iter.MoveNext()) {
                    var l = iter.Current;
                    if (l != null && multiMapConfig.CanDisplay(l)) {
                        return true;
                    }
                }
            }
            return false;
        }

        private string FormatCellLabel(IPlotCell plotCell, string emptyText = null) {
            // This local shadows the selection field and is rebuilt from the selectors. When
            // either axis is unset, "(none)" is returned for any cell.
            var selection = GetSelection();
            if (!selection.IsValid) {
                return "(none)";
            }
            var cell = plotCell as IRelatedLineCell;
            if (cell?.ReferenceLine == null || cell.ConnectedLine == null) {
                return emptyText ?? string.Empty;
            }
            var refLabel = FormatLine(cell.ReferenceLine);
            var toLabel = FormatLine(cell.ConnectedLine);
            // Example: a reference line with 1200 features, a connected line with 800 and 350
            // points gives "X: SetA Map1 (1,200), Y: SetB Map2 (800) / 350" with en-US number
            // grouping.
            if (cell.TotalPointCount > 0) {
                var refCount = string.Format("{0:N0}", cell.ReferenceLine?.FeatureCount ?? 0);
                var toCount = string.Format("{0:N0}", cell.ConnectedLine?.FeatureCount ?? 0);
                var totalCount = string.Format("{0:N0}", cell.TotalPointCount);
                return string.Format("X: {0} ({1}), Y: {2} ({3}) / {4}", refLabel, refCount, toLabel, toCount, totalCount);
            }
            return string.Format("X: {0}, Y: {1}", refLabel, toLabel);
        }

        private static string FormatLine(IVarietyLine line) {
            // Joins MapSetName and MapName with one space and skips either one when it is empty.
            // Example: ("SetA", "") gives "SetA", and two empty names give "".
            if (line == null) {
                return "(None)";
            }
            var builder = new System.Text.StringBuilder();
            bool space = false;
            if (!string.IsNullOrEmpty(line.MapSetName)) {
                builder.Append(line.MapSetName);
                space = true;
            }
            if (!string.IsNullOrEmpty(line.MapName)) {
                if (space) {
                    builder.Append(" ");
                }
                builder.Append(line.MapName);
            }
            return builder.ToString();
        }

        private void this_Disposed(object sender, EventArgs e) {
            // The handler unsubscribes itself first, then stops the timer so no Elapsed callback
            // runs against released controllers.
            Disposed -= this_Disposed;
            this.exportOrthologsFormLauncher.Dispose();
            updateTimer.Stop();
            updateTimer.Elapsed -= updateTimer_Elapsed;
            this.axisFormController.Dispose();
            this.syntenyController.Dispose();
        }

        private void buttonDisplaySyn_Click(object sender, EventArgs e) {
            // Clearing the pending bookmark here means ConfigurePlotAxes will not apply its view
            // state to this manual load.
            stateToRestore = null;
            LoadPlotAsync(GetSelection(), null);
        }

        private void checkBoxAuto_CheckedChanged(object sender, EventArgs e) {
            UpdateDisplayButton(GetSelection());
        }

        private void UpdateDisplayButton(SyntenyMatrixTrackSelection selection) {
            // In auto mode every selection change loads on its own, so the manual button stays
            // disabled.
            if (this.checkBoxAuto.Checked) {
                this.buttonDisplaySyn.Enabled = false;
            } else {
                this.buttonDisplaySyn.Enabled = selection.IsValid;
            }
        }

        /// <summary>
        /// Ortholog export applies only when X is an annotation track. Otherwise any open
        /// export form is closed, so it cannot keep working on a stale selection.
        /// </summary>
        private void UpdateExportForm(SyntenyMatrixTrackSelection selection) {
            bool exportOrths = selection.IsValid && selection.X.TrackType == TrackType.ANNOT_TRACK;
            this.buttonExportOrthologs.Enabled = exportOrths;
            // Export Clusters also needs ribbons enabled in currentOptions. An open, visible
            // ortholog form is pointed at the new selection.
            ToggleExportClustersButton(selection.IsValid && currentOptions.EnableRibbons);
            if (exportOrths) {
                var form = this.exportOrthologsFormLauncher.Form;
                if (form != null && form.Visible) {
                    form.Selection = selection;
                }
            } else {
                this.exportOrthologsFormLauncher.Close();
            }
        }

        private void ToggleExportClustersButton(bool enabled) {
            // Enabled is assigned only when it actually changes.
            if (this.buttonExportClusters.Enabled != enabled) {
                this.buttonExportClusters.Enabled = enabled;
            }
        }

        private void trackSelectorX_TrackSelectionChanged(object sender, SyntenyTrackChangedEventArgs e) {
            // Re-entry guard. The counter is raised while RestoreBookmark sets the selectors and
            // while this handler runs, so an event that Y raises when IncludedTrackTypes changes
            // is ignored and HandleTrackSelectionChanged runs only once. axes is reset so DoUpdate
            // does not label the new selection with stale maps.
            if (disableEventsCount > 0) return;
            disableEventsCount++;
            axes = default;
            try {
                var xTrack = trackSelectorX.Selection;
                // If limiting to one track type, limit the other selection to "like" track types - don't limit if X isn't selected.
                if (string.IsNullOrEmpty(xTrack.TrackName)) {
                    trackSelectorY.IncludedTrackTypes = null;
                } else if (MultiMapUtils.IsMarkerTrack(xTrack.TrackType)) {
                    trackSelectorY.IncludedTrackTypes = MultiMapUtils.MARKER_TRACKS;
                } else {
                    trackSelectorY.IncludedTrackTypes = MultiMapUtils.ANNOT_TRACKS;
                }
                HandleTrackSelectionChanged();
            } finally {
                disableEventsCount--;
            }
        }

        private void trackSelectorY_TrackSelectionChanged(object sender, SyntenyTrackChangedEventArgs e) {
            if (disableEventsCount > 0) return;
            HandleTrackSelectionChanged();
        }

        /// <summary>
        /// Updates the X and Y axis labels.
        /// </summary>
        private void UpdateAxisLabels(SyntenyMatrixTrackSelection sel, LoadAxesResult a, ConnectorCounts? connectorCounts = null) {
            // If a specific set of counts was sent, store it for later use
            if (connectorCounts.HasValue) {
                // A chained assignment stores the counts and shows them in the map-set Venn in one
                // step.
                this.vennMapSet.ConnectorCounts = this.lastConnectorCounts = connectorCounts.Value;
            }
            // The X label uses the reference-side counts and the Y label uses the connected-side
            // counts.
            UpdateAxisLabel(this.labelXAxis, sel.X, a.XMaps?.Count,
                connectorCounts?.RefFeatureCount, connectorCounts?.RefConnectorCount);
            UpdateAxisLabel(this.labelYAxis, sel.Y, a.YMaps?.Count,
                connectorCounts?.ToFeatureCount, connectorCounts?.ToConnectorCount);
        }

        private void UpdateAxisLabel(Control label, SyntenyTrackSelection sel, int? mapCount, int? featureCount, int? connectorCount) {
            label.Text = FormatAxisLabel(sel, mapCount, featureCount, connectorCount);
        }
        string FormatAxisLabel(SyntenyTrackSelection sel, int? mapCount = null, int? featureCount = null, int? connectorCount = null) {
            // Example: MaxMapsPerAxis 50, 120 maps, 5000 features and 1234 connectors give "SetA:
            // genes(50 / 120 maps) (1,234 / 5,000)". A null mapCount makes the comparison false,
            // so no map note is added.
            var text = string.IsNullOrEmpty(sel.MapSetName) || string.IsNullOrEmpty(sel.TrackName) ? "(None)" :
                sel.MapSetName + ": " + sel.TrackName;
            if (mapCount > MaxMapsPerAxis) {
                text += string.Format("({0:N0} / {1:N0} maps)", MaxMapsPerAxis, mapCount.Value);
            }
            text += FormatFeatureCount(featureCount, connectorCount);
            return text;
        }

        string FormatFeatureCount(int? featureCount, int? connectorCount) {
            // Counts appear only when both are known and at least one is positive, with the
            // connector count shown first.
            if (featureCount.HasValue && connectorCount.HasValue && (featureCount > 0 || connectorCount > 0)) {
                return string.Format(" ({0:N0} / {1:N0})", connectorCount.Value, featureCount.Value);
            }
            return string.Empty;
        }

        /// <summary>
        /// Generally speaking, updates <see cref="axes"/> with the containing maps of the newSelection, and reconfigures the plot.
        /// </summary>
        private void HandleTrackSelectionChanged() {
            var newSelection = GetSelection();
            // An unchanged selection is skipped unless a bookmark is pending, so restoring a
            // bookmark for the current tracks still reloads.
            if (stateToRestore == null && Equals(selection, newSelection)) {
                return;
            }
            labelCell.Text = "";

            selection = newSelection;
            // The plot stays disabled until ConfigurePlotAxes re-enables it after a successful
            // load.
            multiPlotControl.Enabled = false;

            if (selection.IsValid) {
                dropdownRibbonOptionsControl.SetSelectedTrackType(selection.X.TrackType);
                if (checkBoxAuto.Checked || stateToRestore != null) {
                    LoadPlotAsync(selection, stateToRestore);
                }
            } else {
                buttonDisplaySyn.Enabled = false;
                // An invalid selection cancels any pending load. Maps are cleared only in auto
                // mode; in manual mode the previous plot remains but stays disabled.
                loadAxesExecutor.Cancel();
                if (checkBoxAuto.Checked) {
                    syntenyController.ClearMaps();
                }
            }

            // Clustering options are reapplied for the new track category on every change, even
            // when no load starts.
            RestoreClusteringOptions();
            UpdateDisplayButton(selection);
            UpdateExportForm(selection);
        }

        private void LoadPlotAsync(SyntenyMatrixTrackSelection sel, SyntenyMatrixBookmarkState state) {
            // Display stays disabled until the completion step calls UpdateDisplayButton.
            loadAxesExecutor.Execute(new TrackSelectionArgs(sel, state), false);
            buttonDisplaySyn.Enabled = false;
        }

        /// <summary>
        /// Updates the <see cref="MultiPlot"/> with all maps that belong to the selected synteny tracks.
        /// </summary>
        private void ConfigurePlotAxes() {
            // Labels start with EMPTY counts. DoUpdate fills in real counts once the controller
            // reports a DisplayedLines or Connectors change.
            UpdateAxisLabels(axes.Args.Selection, axes, ConnectorCounts.EMPTY);

            if (axes.IsValid) {
                IList<IVarietyLine> xMaps = axes.XMaps, yMaps = axes.YMaps;
                var tooMany = false;
                // When restoring a bookmark, its saved subsets are used; if ReorderMaps returned
                // null because the loaded list was null, the full list is used instead.
                if (axes.Args.StateToRestore != null) {
                    // When restoring a bookmark, don't slice the maps
                    xMaps = axes.SelectedXMaps ?? xMaps;
                    yMaps = axes.SelectedYMaps ?? yMaps;
                } else {
                    // Without a bookmark, oversized axes are trimmed and a warning is shown.
                    // Otherwise errors are cleared, including any earlier load error.
                    if (axes.XMaps?.Count > MaxMapsPerAxis) {
                        tooMany = true;
                        xMaps = axes.XMaps.CastList<IVarietyLine>().Slice(0, MaxMapsPerAxis - 1);
                    }
                    if (axes.YMaps?.Count > MaxMapsPerAxis) {
                        tooMany = true;
                        yMaps = axes.YMaps.CastList<IVarietyLine>().Slice(0, MaxMapsPerAxis - 1);
                    }
                }
                if (tooMany) {
                    errorMessageController.AddErrors(new[] {
                        new SimpleErrorMessage($"Too many maps; showing first {MaxMapsPerAxis:N0}", null, ErrorSeverity.Warning)
                    });
                } else {
                    errorMessageController.ClearErrors();
                }
                syntenyController.SetMaps(xMaps, yMaps);

                // stateToRestore is cleared only here, and only when it carries an AnimationState;
                // that view state is applied once after the maps are set.
                if (stateToRestore?.MultiPlotState is AnimationState ps) {
                    stateToRestore = null;
                    multiPlotControl.MultiPlot.SetViewState(ps);
                }
                multiPlotControl.Enabled = true;
            } else {
                syntenyController.ClearMaps();
            }
            CheckMultiMap();
        }

        /// <summary>
        /// Builds a fresh selection from the selectors' current values. The selection field instead
        /// holds the last one that HandleTrackSelectionChanged processed.
        /// </summary>
        private SyntenyMatrixTrackSelection GetSelection() {
            return new SyntenyMatrixTrackSelection(trackSelectorX.Selection, trackSelectorY.Selection);
        }

        private void SyntenyMatrixControlEx_Load(object sender, EventArgs e) {
            if (GuiUtils.IsDesignMode(this)) {
                return;
            }
            labelShowMultiMap.Visible = isMultiMapEnabled;
            buttonMultiMapRow.Visible = isMultiMapEnabled;
            buttonMultiMapColumn.Visible = isMultiMapEnabled;
            splitContainerMapSet.SplitterPositionRatio = 0.5;
            splitContainerMapSet.AdjustSplitterOnResize = true;

            // Loads the config off the UI thread. When MultiMap is off or the store returns null,
            // a default MultiMapConfig is used, so multiMapConfig is non-null after completion.
            this.SingleTaskAsync(dummy => {
                IMultiMapControllerConfig cfg = isMultiMapEnabled ? MultiMapStore.LoadMultiMapConfig() : null;
                if (cfg == null) {
                    cfg = new MultiMapConfig();
                }
                return cfg;
            }, (dummy, cfg) => {
                multiMapConfig = cfg;
                CheckMultiMap();
            }, b => {
                spinnerMultiMap.Visible = b;
            }, typeof(IMultiMapControllerConfig));
        }

        private void buttonReset_Click(object sender, EventArgs e) {
            multiPlotControl.MultiPlot.ZoomToFit();
        }

        private void buttonExport_Click(object sender, EventArgs e) {
            multiPlotControl.ShowScreenshotForm();
        }

        public bool CollectControlState(out object state) {
            // Saves JSON with Version 1 so RestoreControlState can tell it apart from legacy
            // state. The return value reports only whether the plot collected its own state.
            bool collected = multiPlotControl.CollectControlState(out var plotState);
            var newState = new SyntenyMatrixControlState {
                EnableRibbons = this.syntenyController.EnableRibbons,
                MultiPlotConfig = plotState?.ToString(),
                Version = 1
            };
            MultiMapUtils.SetManualClusteringOptions(newState, dropdownRibbonOptionsControl.ManualClusteringOptions);
            state = newState.ToJson();
            return collected;
        }

        public void RestoreControlState(object state) {
            // A pending bookmark takes precedence over saved tab state.
            if (stateToRestore != null) {
                // Restore bookmark takes precedence
                return;
            }
            var defaultCfg = ConfigFileLoader?.ConfigFile?.DefaultClusteringOptions?.SyntenyMatrix;
            string stateClrObj = state?.ToString();
            SyntenyMatrixControlState resultState = null;
            var newMaxMaps = false;
            // Only text containing "{" is treated as JSON. Unparsable JSON becomes a fresh state
            // and, like any state with a missing or lower Version, takes the legacy path. In that
            // path RibbonDensity is cleared and the config file's defaults are applied.
            if (!string.IsNullOrEmpty(stateClrObj) && stateClrObj.Contains("{")) {
                try {
                    resultState = stateClrObj.FromJson<SyntenyMatrixControlState>();
                } catch {
                    resultState = new SyntenyMatrixControlState();
                }

                if (resultState?.Version >= 1) {
                    newMaxMaps = false;
                } else {
                    // Legacy state
                    resultState?.RibbonDensity?.Clear(); // clear out default values

                    newMaxMaps = true;
                }
            }
            // Defaults are applied only on the legacy path; empty or non-JSON state never receives
            // them.
            if (defaultCfg != null && newMaxMaps) {
                if (resultState == null) {
                    resultState = new SyntenyMatrixControlState();
                }
                MultiMapUtils.SetManualClusteringOptions(resultState, defaultCfg);
            }

            if (resultState != null) {
                currentOptions = resultState;
                RestoreClusteringOptions();
                multiPlotControl.RestoreControlState(currentOptions.MultiPlotConfig);
                dropdownRibbonOptionsControl.SetManualClusteringOptions(resultState);
            } else if (!string.IsNullOrEmpty(stateClrObj)) {
                multiPlotControl.RestoreControlState(state);
            }
        }
        private void RestoreClusteringOptions() {
            var selection = GetSelection();
            // When the selection is invalid, TrackType.Unknown is categorized instead, matching
            // the extra key that DoUpdate keeps filled.
            TrackType trackType = selection.IsValid ? selection.X.TrackType : TrackType.Unknown;
            MultiMapUtils.RestoreClusteringOptions(syntenyController, currentOptions,
                MultiMapUtils.CategorizeTrackType(trackType));
        }

        #region Multi-view implementation
        string IMultiMapView.Name { get { return Name; } }
        /// <summary>
        /// Update does nothing while this is null. DoUpdate reads EnableRibbons and
        /// ClusteringOptions from it.
        /// </summary>
        public IMultiMapControllerBase ParentController { get; set; }

        public MultiMapUpdate SupportedUpdates {
            get {
                // Update ignores notifications that carry none of these flags.
                return MultiMapUpdate.RibbonOptions | MultiMapUpdate.DisplayedLines |
                    MultiMapUpdate.Connectors;
            }
        }
        /// <summary>
        /// Ribbon and clustering options plus plot config. RestoreControlState and RestoreBookmark
        /// replace it, DoUpdate changes it in place, and CreateBookmark stores it.
        /// </summary>
        SyntenyMatrixControlState currentOptions;
        /// <summary>
        /// Flags collected while updates are throttled. They are read and written only inside
        /// UIThread callbacks.
        /// </summary>
        private MultiMapUpdate pendingUpdates;

        public void Update(MultiMapUpdate updates) {
            if (this.ParentController == null) {
                return;
            }
            var u = updates;
            if ((u & this.SupportedUpdates) != MultiMapUpdate.None) {
                // The elapsed-time decision is taken on the UI thread, the same thread that
                // restarts updateWatch in DoUpdate.
                this.UIThread(() => {
                    if (updateWatch.ElapsedMilliseconds >= UPDATE_INTERVAL_MILLIS) {
                        DoUpdate(updates);
                    } else {
                        // Don't update now, but remember that this happened and perform an update as soon as possible
                        pendingUpdates |= u;
                        updateTimer.Reset();
                    }
                });
            }
        }

        private void DoUpdate(MultiMapUpdate u) {
            this.UIThread(() => {
                // Copies the controller's ribbon flag and search radius into currentOptions so
                // CollectControlState and bookmarks persist them.
                if ((u & MultiMapUpdate.RibbonOptions) != MultiMapUpdate.None) {
                    if (currentOptions == null) {
                        currentOptions = new SyntenyMatrixControlState();
                    }
                    currentOptions.EnableRibbons = this.ParentController.EnableRibbons;
                    ToggleExportClustersButton(currentOptions.EnableRibbons);
                    var sel = GetSelection();
                    if (sel.IsValid) {
                        var options = this.ParentController.ClusteringOptions;
                        if (options != null) {
                            // The search radius is stored under both the track category and
                            // Unknown. RestoreClusteringOptions uses Unknown when no valid
                            // selection exists, so that key must stay filled too.
                            currentOptions.RibbonDensity[MultiMapUtils.CategorizeTrackType(sel.X.TrackType)] = options.SearchRadius;
                            currentOptions.RibbonDensity[TrackType.Unknown] = options.SearchRadius;
                        }
                    }
                }
                // Line or connector changes refresh both axis labels and both cell Venns with the
                // controller's current counts.
                if ((u & (MultiMapUpdate.DisplayedLines | MultiMapUpdate.Connectors)) != MultiMapUpdate.None) {
                    var counts = syntenyController.GetConnectorCounts();
                    UpdateAxisLabels(axes.Args.Selection, axes, counts);
                    FormatCellLabels();
                }

                // Restarting the stopwatch opens a new 125 ms window in which further Updates are
                // deferred.
                updateWatch.Restart();
            });
        }

        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e) {
            // The timer is stopped first so it fires once per deferral. pendingUpdates is cleared
            // before DoUpdate, so flags that arrive later wait for the next round.
            updateTimer.Stop();
            this.UIThread(() => {
                var pend = pendingUpdates;
                pendingUpdates = MultiMapUpdate.None;
                if (pend != MultiMapUpdate.None) {
                    DoUpdate(pend);
                }
            });
        }
        #endregion
        private void buttonEditX_Click(object sender, EventArgs e) {
            ShowEditAxisForm(AxisType.X);
        }

        private void buttonEditY_Click(object sender, EventArgs e) {
            ShowEditAxisForm(AxisType.Y);
        }

        private enum AxisType {
            X,
            Y,
        }

        /// <summary>
        /// The form title is the axis label without counts, and the form is shown under the
        /// AxisType key.
        /// </summary>
        private void ShowEditAxisForm(AxisType axisType) {
            bool isX;
            string title;
            var selection = GetSelection();
            switch (axisType) {
                case AxisType.X:
                    isX = true;
                    title = FormatAxisLabel(selection.X);
                    break;
                case AxisType.Y:
                    isX = false;
                    title = FormatAxisLabel(selection.Y);
                    break;
                default:
                    return;
            }

            axisFormController.Show(axisType, () => new EditAxisMapsForm(isX, title), null, this);
        }

        private void buttonMultiMapRow_Click(object sender, EventArgs e) {
            ShowMultiMap(GetStickySelectedRow);
        }

        private void buttonMultiMapColumn_Click(object sender, EventArgs e) {
            ShowMultiMap(GetStickySelectedColumn);
        }

        private void ShowMultiMap(Func<EmbeddedCell, IEnumerable<IVarietyLine>> mapGetter) {
            // The first line of the row or column sequence becomes the main line. The remaining
            // lines, including any null entries, are passed as its replacement lines.
            var lines = mapGetter(multiPlot.MultiPlot.StickySelectedCell)?.ToList();
            if (lines == null || lines.Count < 2) {
                return;
            }
            var main = lines[0];
            MainForm.ActivateMultiMapTab();
            Hades.Get<SelectLinesFormLauncher>().ShowReplacementLines(main, lines.Slice(1, lines.Count - 1),
                "Maps related to " + main.MapSetName + " " + main.MapName, null, null);
        }

        private void buttonDisplayMap_Click(object sender, EventArgs e) {
            DisplayMap();
        }

        private void DisplayMap() {
            // Without a map stage nothing happens. Otherwise the sticky-selected cell's lines are
            // opened, and a diagonal cell opens only once.
            if (_mapStage == null) {
                return;
            }
            var cell = GetStickySelectedCell();
            if (cell?.ReferenceLine != null && cell.ConnectedLine != null) {
                ShowMap(cell.ReferenceLine);
                if (cell.ConnectedLine.LineId != cell.ReferenceLine.LineId) {
                    ShowMap(cell.ConnectedLine);
                }
            }
        }

        /// <summary>
        /// validateForShowMap also requires valid MapIds on both lines; every call in this class
        /// uses true.
        /// </summary>
        private IRelatedLineCell GetStickySelectedCell(bool validateForShowMap = true) {
            var cell = multiPlot.MultiPlot.StickySelectedCell.Cell as IRelatedLineCell;
            if (cell == null) return null;
            var refLine = cell.ReferenceLine;
            var toLine = cell.ConnectedLine;
            if (refLine == null || toLine == null) return null;
            if (validateForShowMap) {
                if (!refLine.MapId.HasValue || !refLine.MapId.Value.IsValid ||
                    !toLine.MapId.HasValue || !toLine.MapId.Value.IsValid) {
                    return null;
                }
            }
            return cell;
        }

        private void ShowMap(IVarietyLine line, IntervalD zoomRegion = null) {
            // A null MapId is replaced by NumId.INVALID_ID, and the line's own id is pinned on the
            // stage.
            _mapStage.ShowAndPin(new MapItem(line.MapId ?? NumId.INVALID_ID, line.MapName), zoomRegion, new[] {line.LineId});
        }

        #region Bookmark state
        /// <summary>
        /// Written into the Category of every bookmark that CreateBookmark produces.
        /// </summary>
        public const string BOOKMARK_CATEGORY = "SyntenyMatrixFormEx";
        public string BookmarkCategory => BOOKMARK_CATEGORY;
        public string BookmarkTitle => "Synteny Matrix Bookmarks";
        public bool CanCreateBookmark => GetSelection().IsValid;
        public ISynchronizeInvoke ParentHostControl {
            get {
                return this;
            }
        }

        public CreateBookmarkResult CreateBookmark() {
            var sel = GetSelection();
            if (!sel.IsValid) {
                return null;
            }
            // Axis maps come from the controller, so they reflect any edits made through the axis
            // forms rather than the loaded lists.
            syntenyController.GetAxisMaps(out var xMaps, out var yMaps);
            var imageRect = multiPlot.MultiPlot.ScreenRect;
            // The plot's pixel size is saved so AdjustAnimationState can rescale the view later.
            // currentOptions is stored by reference, so in-place changes made by DoUpdate also
            // reach this state object while it is held in memory.
            var state = new SyntenyMatrixBookmarkState {
                XMapSetId = sel.X.MapSetId,
                YMapSetId = sel.Y.MapSetId,
                XMapSetName = sel.X.MapSetName,
                XTrackName = sel.X.TrackName,
                YTrackName = sel.Y.TrackName,
                YMapSetName = sel.Y.MapSetName,
                TrackType = sel.X.TrackType,
                MultiPlotState = multiPlot.MultiPlot.GetViewState() as AnimationState,
                MultiPlotWidth = imageRect.Width,
                MultiPlotHeight = imageRect.Height,
                XLineIds = xMaps?.Select(m => m.LineId).ToList() ?? new List<NumId>(),
                YLineIds = yMaps?.Select(m => m.LineId).ToList() ?? new List<NumId>(),
                SyntenyMatrixControlState = currentOptions
            };
            var leadString = sel.X.TrackType.IsMarkerTrack() ? "Markers" : "Genes";
            // Example: "Genes: SetA.genes x SetB.genes (12 x 8 maps)". The map counts are added
            // only when both axes are known.
            var label = leadString + ": " + sel.X.MapSetName + "." + sel.X.TrackName + " x " + sel.Y.MapSetName + "." + sel.Y.TrackName;
            var xCount = xMaps?.Count;
            var yCount = yMaps?.Count;
            if (xCount.HasValue && yCount.HasValue) {
                label += string.Format(" ({0} x {1} maps)", xCount.Value, yCount.Value);
            }
            var bitmap = multiPlot.MultiPlot.RenderScreenshotToBitmap(imageRect.Width, imageRect.Height);
            return new CreateBookmarkResult(new Bookmark {
                Category = BookmarkCategory,
                Label = label,
                Description = label,
                Image = bitmap,
                BookmarkState = state,
            });
        }

        public bool RestoreBookmark(IBookmark bookmark) {
            // Sets the pending state and rescales its view, then builds new options from the
            // bookmark, falling back to the current ones. Both selectors are then set with events
            // suppressed, and HandleTrackSelectionChanged runs once. Because the pending state is
            // set, it loads even in manual mode and even if the tracks are unchanged.
            if (!(bookmark?.BookmarkState is SyntenyMatrixBookmarkState state)) {
                return false;
            }
            this.stateToRestore = state;
            AdjustAnimationState(state.MultiPlotState, state.MultiPlotWidth, state.MultiPlotHeight);
            var controlState = state.SyntenyMatrixControlState;
            currentOptions = new SyntenyMatrixControlState {
                EnableRibbons = controlState?.EnableRibbons ?? false,
                RibbonDensity = controlState?.RibbonDensity ?? currentOptions?.RibbonDensity ?? new Dictionary<TrackType, double>(),
                MultiPlotConfig = controlState?.MultiPlotConfig ?? currentOptions?.MultiPlotConfig
            };

            this.UIThread(() => {
                // Disable events for a while
                this.disableEventsCount++;
                try {
                    trackSelectorX.Selection = new SyntenyTrackSelection(state.XMapSetId, state.XMapSetName, state.XTrackName, state.TrackType);
                    // Both axes receive the bookmark's single TrackType.
                    trackSelectorY.Selection = new SyntenyTrackSelection(state.YMapSetId, state.YMapSetName, state.YTrackName, state.TrackType);
                } finally {
                    disableEventsCount--;
                }

                HandleTrackSelectionChanged();
            });
            return true;
        }

        private void AdjustAnimationState(AnimationState a, int bookmarkWidth, int bookmarkHeight) {
            // Modifies the bookmark's own AnimationState in place. Example: a bookmark taken 1000
            // px wide, restored at 500 px, with XFullScale 2000 becomes 4000, and XOffset scales
            // the same way. For bookmarks without a saved size, Zoom is set to 0 when the scaled
            // plot does not exceed the current area in either direction.
            if (a == null) {
                return;
            }
            var currentRect = multiPlot.MultiPlot.ScreenRect;

            // The bookmark image size hasn't been set (older bookmark): reset the zoom if the plot doesn't fill the current area.
            if (bookmarkWidth == 0 || bookmarkHeight == 0) {
                if (a.XFullScale * a.Zoom <= currentRect.Width || a.YFullScale * a.Zoom <= currentRect.Height) {
                    a.Zoom = 0d;
                }
            } else {
                // The bookmark may have been created at a different resolution.
                a.XFullScale = a.XFullScale * bookmarkWidth / currentRect.Width;
                a.XOffset = a.XOffset * bookmarkWidth / currentRect.Width;
                a.YFullScale = a.YFullScale * bookmarkHeight / currentRect.Height;
                a.YOffset = a.YOffset * bookmarkHeight / currentRect.Height;
            }
        }
        #endregion

        private void buttonExportOrthologs_Click(object sender, EventArgs e) {
            // Exports the last processed selection field rather than rereading the selectors.
            this.exportOrthologsFormLauncher.ShowSelection(selection);
        }

        private void buttonExportClusters_Click(object sender, EventArgs e) {
            this.exportRibbonsFormLauncher.ShowForm(selection, multiPlot);
        }

        /// <summary>
        /// Executor argument. Equality compares the selection by value and the bookmark state
        /// through Equals, so two loads differ if either differs.
        /// </summary>
        private struct TrackSelectionArgs : IEquatable<TrackSelectionArgs> {
            public readonly SyntenyMatrixTrackSelection Selection;
            public readonly SyntenyMatrixBookmarkState StateToRestore;

            public TrackSelectionArgs(SyntenyMatrixTrackSelection selection, SyntenyMatrixBookmarkState stateToRestore) {
                Selection = selection;
                StateToRestore = stateToRestore;
            }

            public bool Equals(TrackSelectionArgs other) {
                return Selection.Equals(other.Selection) && Equals(StateToRestore, other.StateToRestore);
            }

            public override bool Equals(object obj) {
                if (obj == null) {
                    return false;
                }
                return obj is TrackSelectionArgs && Equals((TrackSelectionArgs)obj);
            }

            public override int GetHashCode() {
                // * binds tighter than ^, so the selection hash is multiplied by 397 and then
                // XORed with the state's hash, or with 0 when there is no state.
                return Selection.GetHashCode() * 397 ^ (StateToRestore != null ? StateToRestore.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Its default value, used after axes is reset, has null maps and a default selection, so
        /// IsValid is false and axis labels show "(None)".
        /// </summary>
        private struct LoadAxesResult {
            public readonly TrackSelectionArgs Args;
            public readonly IList<IVarietyLine> XMaps;
            public readonly IList<IVarietyLine> YMaps;
            public readonly IList<IVarietyLine> SelectedXMaps;
            public readonly IList<IVarietyLine> SelectedYMaps;

            public LoadAxesResult(TrackSelectionArgs args, ICollection<IVarietyLine> xMaps, ICollection<IVarietyLine> yMaps,
                IList<IVarietyLine> selectedXMaps, IList<IVarietyLine> selectedYMaps) {
                Args = args;
                // The ICollection inputs are exposed as IList through QualaraUtil.CastList.
                XMaps = QualaraUtil.CastList<IVarietyLine>(xMaps);
                YMaps = QualaraUtil.CastList<IVarietyLine>(yMaps);
                SelectedXMaps = selectedXMaps;
                SelectedYMaps = selectedYMaps;
            }

            public bool IsValid {
                get {
                    // Both axes must have at least one map.
                    return XMaps != null && XMaps.Count > 0 && YMaps != null && YMaps.Count > 0;
                }
            }
        }

        #region Designer
        /// <summary>
        /// Never assigned in this class, so Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox spinnerSynteny;
        private DevExpress.XtraEditors.SimpleButton buttonExport;
        private DevExpress.XtraEditors.SimpleButton buttonReset;
        private DevExpress.XtraEditors.SimpleButton buttonDisplaySyn;
        private DevExpress.XtraEditors.SplitContainerControl splitContainerMain;
        private TorleNex.DevEx.SplitContainerEx splitContainerMapSet;
        private SyntenyTrackSelector trackSelectorX;
        private SyntenyTrackSelector trackSelectorY;
        private System.Windows.Forms.TableLayoutPanel layoutButtons;
        private TorleNex.MatrixChart.MultiPlotControl multiPlotControl;
        private DevExpress.XtraEditors.HyperlinkLabelControl labelError;
        private Garvanor.Controls.MultiMap.MultiMapProgressControl multiMapProgressControl;
        private DevExpress.XtraEditors.CheckEdit checkBoxAuto;
        private DevExpress.XtraEditors.LabelControl labelXAxis;
        private TorleNex.Common.VerticalLabelControl labelYAxis;
        private DevExpress.XtraEditors.LabelControl labelCellPrompt;
        private DevExpress.XtraEditors.LabelControl labelCell;
        private DevExpress.XtraEditors.SimpleButton buttonEditX;
        private DevExpress.XtraEditors.SimpleButton buttonEditY;
        private System.Windows.Forms.TableLayoutPanel layoutStatus;
        private System.Windows.Forms.TableLayoutPanel layoutYButtons;
        private DevExpress.XtraEditors.LabelControl labelSelectedCell;
        private System.Windows.Forms.TableLayoutPanel layoutMultiMap;
        private DevExpress.XtraEditors.SimpleButton buttonMultiMapColumn;
        private DevExpress.XtraEditors.TextEdit textBoxSelectedCell;
        private DevExpress.XtraEditors.SimpleButton buttonMultiMapRow;
        private DevExpress.XtraEditors.LabelControl labelShowMultiMap;
        private System.Windows.Forms.PictureBox spinnerMultiMap;
        private DevExpress.XtraEditors.SimpleButton buttonDisplayMap;
        private Garvanor.Controls.MultiMap.DropdownRibbonOptionsControl dropdownRibbonOptionsControl;
        private Garvanor.Controls.MultiMap.ConnectorCountsVenn vennMapSet;
        private Garvanor.Controls.MultiMap.ConnectorCountsVenn vennCell;
        private Garvanor.Controls.MultiMap.ConnectorCountsVenn vennSelectedCell;
        private DevExpress.XtraEditors.SimpleButton buttonExportOrthologs;
        private DevExpress.XtraEditors.SimpleButton buttonExportClusters;

        /// <summary>
        /// base.Dispose raises the Disposed event, which runs this_Disposed to release the timer
        /// and controllers.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: track selectors in the left split and an 11-column, 6-row grid
        /// holding buttons, plot, axis labels and cell status. It also wires the Load and selector
        /// handlers. Auto starts checked, so selection changes load immediately, while Display,
        /// Edit and the MultiMap buttons start disabled.
        /// </summary>
        private void InitializeComponent() {
            this.buttonReset = new DevExpress.XtraEditors.SimpleButton();
            this.splitContainerMain = new DevExpress.XtraEditors.SplitContainerControl();
            this.splitContainerMapSet = new TorleNex.DevEx.SplitContainerEx();
            this.trackSelectorX = new SyntenyTrackSelector();
            this.trackSelectorY = new SyntenyTrackSelector();
            this.layoutButtons = new System.Windows.Forms.TableLayoutPanel();
            this.spinnerSynteny = new System.Windows.Forms.PictureBox();
            this.buttonExport = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDisplaySyn = new DevExpress.XtraEditors.SimpleButton();
            this.multiPlotControl = new TorleNex.MatrixChart.MultiPlotControl();
            this.labelError = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.multiMapProgressControl = new Garvanor.Controls.MultiMap.MultiMapProgressControl();
            this.checkBoxAuto = new DevExpress.XtraEditors.CheckEdit();
            this.labelXAxis = new DevExpress.XtraEditors.LabelControl();
            this.labelCellPrompt = new DevExpress.XtraEditors.LabelControl();
            this.buttonEditX = new DevExpress.XtraEditors.SimpleButton();
            this.layoutStatus = new System.Windows.Forms.TableLayoutPanel();
            this.labelCell = new DevExpress.XtraEditors.LabelControl();
            this.layoutYButtons = new System.Windows.Forms.TableLayoutPanel();
            this.labelYAxis = new TorleNex.Common.VerticalLabelControl();
            this.buttonEditY = new DevExpress.XtraEditors.SimpleButton();
            this.labelSelectedCell = new DevExpress.XtraEditors.LabelControl();
            this.layoutMultiMap = new System.Windows.Forms.TableLayoutPanel();
            this.spinnerMultiMap = new System.Windows.Forms.PictureBox();
            this.buttonMultiMapColumn = new DevExpress.XtraEditors.SimpleButton();
            this.textBoxSelectedCell = new DevExpress.XtraEditors.TextEdit();
            this.buttonMultiMapRow = new DevExpress.XtraEditors.SimpleButton();
            this.labelShowMultiMap = new DevExpress.XtraEditors.LabelControl();
            this.buttonDisplayMap = new DevExpress.XtraEditors.SimpleButton();
            this.dropdownRibbonOptionsControl = new Garvanor.Controls.MultiMap.DropdownRibbonOptionsControl();
            this.vennMapSet = new Garvanor.Controls.MultiMap.ConnectorCountsVenn();
            this.vennCell = new Garvanor.Controls.MultiMap.ConnectorCountsVenn();
            this.vennSelectedCell = new Garvanor.Controls.MultiMap.ConnectorCountsVenn();
            this.buttonExportOrthologs = new DevExpress.XtraEditors.SimpleButton();
            this.buttonExportClusters = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain.Panel1)).BeginInit();
            this.splitContainerMain.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain.Panel2)).BeginInit();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMapSet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMapSet.Panel1)).BeginInit();
            this.splitContainerMapSet.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMapSet.Panel2)).BeginInit();
            this.splitContainerMapSet.Panel2.SuspendLayout();
            this.splitContainerMapSet.SuspendLayout();
            this.layoutButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerSynteny)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxAuto.Properties)).BeginInit();
            this.layoutStatus.SuspendLayout();
            this.layoutYButtons.SuspendLayout();
            this.layoutMultiMap.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerMultiMap)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSelectedCell.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonReset
            // 
            this.buttonReset.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonReset.Location = new System.Drawing.Point(181, 3);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(75, 24);
            this.buttonReset.TabIndex = 3;
            this.buttonReset.Text = "&Reset Zoom";
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.splitContainerMain.Name = "splitContainerMain";
            this.splitContainerMain.Panel1.Controls.Add(this.splitContainerMapSet);
            this.splitContainerMain.Panel1.Text = "Panel1";
            this.splitContainerMain.Panel2.Controls.Add(this.layoutButtons);
            this.splitContainerMain.Panel2.Text = "Panel2";
            this.splitContainerMain.Size = new System.Drawing.Size(1024, 536);
            this.splitContainerMain.SplitterPosition = 257;
            this.splitContainerMain.TabIndex = 2;
            this.splitContainerMain.Text = "Main";
            // 
            // splitContainerMapSet
            // 
            this.splitContainerMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMapSet.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainerMapSet.Horizontal = false;
            this.splitContainerMapSet.Location = new System.Drawing.Point(0, 0);
            this.splitContainerMapSet.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainerMapSet.Name = "splitContainerMapSet";
            this.splitContainerMapSet.Panel1.Controls.Add(this.trackSelectorX);
            this.splitContainerMapSet.Panel1.Text = "Panel1";
            this.splitContainerMapSet.Panel2.Controls.Add(this.trackSelectorY);
            this.splitContainerMapSet.Panel2.Text = "Panel2";
            this.splitContainerMapSet.Size = new System.Drawing.Size(257, 536);
            this.splitContainerMapSet.SplitterPosition = 268;
            this.splitContainerMapSet.TabIndex = 0;
            this.splitContainerMapSet.Text = "Map Sets";
            // 
            // trackSelectorX
            // 
            this.trackSelectorX.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackSelectorX.Location = new System.Drawing.Point(0, 0);
            this.trackSelectorX.MainLabel = "X Axis";
            this.trackSelectorX.Margin = new System.Windows.Forms.Padding(0);
            this.trackSelectorX.Name = "trackSelectorX";
            this.trackSelectorX.Size = new System.Drawing.Size(257, 268);
            this.trackSelectorX.TabIndex = 0;
            this.trackSelectorX.TrackSelectionChanged += new System.EventHandler<SyntenyTrackChangedEventArgs>(this.trackSelectorX_TrackSelectionChanged);
            // 
            // trackSelectorY
            // 
            this.trackSelectorY.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackSelectorY.Location = new System.Drawing.Point(0, 0);
            this.trackSelectorY.MainLabel = "Y Axis";
            this.trackSelectorY.Margin = new System.Windows.Forms.Padding(0);
            this.trackSelectorY.Name = "trackSelectorY";
            this.trackSelectorY.Size = new System.Drawing.Size(257, 258);
            this.trackSelectorY.TabIndex = 1;
            this.trackSelectorY.TrackSelectionChanged += new System.EventHandler<SyntenyTrackChangedEventArgs>(this.trackSelectorY_TrackSelectionChanged);
            // 
            // layoutButtons
            // 
            this.layoutButtons.ColumnCount = 11;
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.Controls.Add(this.buttonExportClusters, 8, 0);
            this.layoutButtons.Controls.Add(this.spinnerSynteny, 3, 0);
            this.layoutButtons.Controls.Add(this.buttonExport, 5, 0);
            this.layoutButtons.Controls.Add(this.buttonDisplaySyn, 1, 0);
            this.layoutButtons.Controls.Add(this.buttonReset, 4, 0);
            this.layoutButtons.Controls.Add(this.multiPlotControl, 1, 3);
            this.layoutButtons.Controls.Add(this.labelError, 9, 0);
            this.layoutButtons.Controls.Add(this.multiMapProgressControl, 0, 1);
            this.layoutButtons.Controls.Add(this.checkBoxAuto, 2, 0);
            this.layoutButtons.Controls.Add(this.labelXAxis, 1, 2);
            this.layoutButtons.Controls.Add(this.labelCellPrompt, 1, 4);
            this.layoutButtons.Controls.Add(this.buttonEditX, 10, 2);
            this.layoutButtons.Controls.Add(this.layoutStatus, 2, 4);
            this.layoutButtons.Controls.Add(this.layoutYButtons, 0, 3);
            this.layoutButtons.Controls.Add(this.labelSelectedCell, 1, 5);
            this.layoutButtons.Controls.Add(this.layoutMultiMap, 2, 5);
            this.layoutButtons.Controls.Add(this.dropdownRibbonOptionsControl, 7, 0);
            this.layoutButtons.Controls.Add(this.vennMapSet, 0, 2);
            this.layoutButtons.Controls.Add(this.vennCell, 0, 4);
            this.layoutButtons.Controls.Add(this.vennSelectedCell, 0, 5);
            this.layoutButtons.Controls.Add(this.buttonExportOrthologs, 6, 0);
            this.layoutButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutButtons.Location = new System.Drawing.Point(0, 0);
            this.layoutButtons.Name = "layoutButtons";
            this.layoutButtons.RowCount = 6;
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutButtons.Size = new System.Drawing.Size(757, 536);
            this.layoutButtons.TabIndex = 0;
            // 
            // spinnerSynteny
            // 
            this.spinnerSynteny.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.spinnerSynteny.Image = Garvanor.Properties.Resources.spinner_small;
            this.spinnerSynteny.Location = new System.Drawing.Point(158, 7);
            this.spinnerSynteny.Name = "spinnerSynteny";
            this.spinnerSynteny.Size = new System.Drawing.Size(17, 16);
            this.spinnerSynteny.TabIndex = 6;
            this.spinnerSynteny.TabStop = false;
            this.spinnerSynteny.Visible = false;
            // 
            // buttonExport
            // 
            this.buttonExport.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonExport.ImageOptions.Image = Garvanor.Properties.Resources.aperture_16;
            this.buttonExport.Location = new System.Drawing.Point(262, 3);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(106, 24);
            this.buttonExport.TabIndex = 4;
            this.buttonExport.Text = "E&xport Image...";
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonDisplaySyn
            // 
            this.buttonDisplaySyn.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonDisplaySyn.Enabled = false;
            this.buttonDisplaySyn.ImageOptions.Image = Garvanor.Properties.Resources.DotMatrix;
            this.buttonDisplaySyn.Location = new System.Drawing.Point(31, 3);
            this.buttonDisplaySyn.Name = "buttonDisplaySyn";
            this.buttonDisplaySyn.Size = new System.Drawing.Size(62, 24);
            this.buttonDisplaySyn.TabIndex = 1;
            this.buttonDisplaySyn.Text = "&Display";
            this.buttonDisplaySyn.Click += new System.EventHandler(this.buttonDisplaySyn_Click);
            // 
            // multiPlotControl
            // 
            this.layoutButtons.SetColumnSpan(this.multiPlotControl, 10);
            this.multiPlotControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multiPlotControl.Location = new System.Drawing.Point(31, 62);
            this.multiPlotControl.Name = "multiPlotControl";
            this.multiPlotControl.RefreshCooldownMillis = 55L;
            this.multiPlotControl.ShowScreenshotButton = true;
            this.multiPlotControl.Size = new System.Drawing.Size(723, 423);
            this.multiPlotControl.TabIndex = 7;
            // 
            // labelError
            // 
            this.labelError.Appearance.ForeColor = System.Drawing.Color.Red;
            this.labelError.Appearance.LinkColor = System.Drawing.Color.Red;
            this.labelError.Appearance.Options.UseForeColor = true;
            this.labelError.Appearance.Options.UseLinkColor = true;
            this.labelError.Appearance.Options.UseVisitedColor = true;
            this.labelError.Appearance.VisitedColor = System.Drawing.Color.Red;
            this.labelError.AppearancePressed.ForeColor = System.Drawing.Color.Red;
            this.labelError.AppearancePressed.Options.UseForeColor = true;
            this.labelError.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelError.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelError.Location = new System.Drawing.Point(697, 3);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(33, 24);
            this.labelError.TabIndex = 8;
            this.labelError.Text = "Error";
            // 
            // multiMapProgressControl
            // 
            this.layoutButtons.SetColumnSpan(this.multiMapProgressControl, 11);
            this.multiMapProgressControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multiMapProgressControl.ForceRefresh = true;
            this.multiMapProgressControl.Location = new System.Drawing.Point(0, 30);
            this.multiMapProgressControl.Margin = new System.Windows.Forms.Padding(0);
            this.multiMapProgressControl.Name = "multiMapProgressControl";
            this.multiMapProgressControl.Position = 33;
            this.multiMapProgressControl.Size = new System.Drawing.Size(757, 5);
            this.multiMapProgressControl.TabIndex = 9;
            // 
            // checkBoxAuto
            // 
            this.checkBoxAuto.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxAuto.EditValue = true;
            this.checkBoxAuto.Location = new System.Drawing.Point(99, 5);
            this.checkBoxAuto.Margin = new System.Windows.Forms.Padding(3, 4, 10, 3);
            this.checkBoxAuto.Name = "checkBoxAuto";
            this.checkBoxAuto.Properties.AutoWidth = true;
            this.checkBoxAuto.Properties.Caption = "&Auto";
            this.checkBoxAuto.Size = new System.Drawing.Size(46, 20);
            this.checkBoxAuto.TabIndex = 10;
            this.checkBoxAuto.CheckedChanged += new System.EventHandler(this.checkBoxAuto_CheckedChanged);
            // 
            // labelXAxis
            // 
            this.labelXAxis.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.labelXAxis.Appearance.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelXAxis.Appearance.Options.UseFont = true;
            this.layoutButtons.SetColumnSpan(this.labelXAxis, 9);
            this.labelXAxis.Location = new System.Drawing.Point(359, 44);
            this.labelXAxis.Margin = new System.Windows.Forms.Padding(0);
            this.labelXAxis.Name = "labelXAxis";
            this.labelXAxis.Size = new System.Drawing.Size(42, 15);
            this.labelXAxis.TabIndex = 11;
            this.labelXAxis.Text = "X Axis";
            // 
            // labelCellPrompt
            // 
            this.labelCellPrompt.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelCellPrompt.Location = new System.Drawing.Point(72, 493);
            this.labelCellPrompt.Name = "labelCellPrompt";
            this.labelCellPrompt.Size = new System.Drawing.Size(21, 13);
            this.labelCellPrompt.TabIndex = 13;
            this.labelCellPrompt.Text = "Cell:";
            // 
            // buttonEditX
            // 
            this.buttonEditX.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonEditX.Enabled = false;
            this.buttonEditX.Location = new System.Drawing.Point(736, 38);
            this.buttonEditX.Name = "buttonEditX";
            this.buttonEditX.Size = new System.Drawing.Size(18, 18);
            this.buttonEditX.TabIndex = 15;
            this.buttonEditX.Text = "...";
            this.buttonEditX.ToolTip = "Edit X Axis maps";
            this.buttonEditX.Click += new System.EventHandler(this.buttonEditX_Click);
            // 
            // layoutStatus
            // 
            this.layoutStatus.ColumnCount = 1;
            this.layoutButtons.SetColumnSpan(this.layoutStatus, 9);
            this.layoutStatus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutStatus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutStatus.Controls.Add(this.labelCell, 0, 0);
            this.layoutStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutStatus.Location = new System.Drawing.Point(96, 488);
            this.layoutStatus.Margin = new System.Windows.Forms.Padding(0);
            this.layoutStatus.Name = "layoutStatus";
            this.layoutStatus.RowCount = 1;
            this.layoutStatus.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutStatus.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutStatus.Size = new System.Drawing.Size(661, 24);
            this.layoutStatus.TabIndex = 17;
            // 
            // labelCell
            // 
            this.labelCell.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelCell.Location = new System.Drawing.Point(3, 5);
            this.labelCell.Name = "labelCell";
            this.labelCell.Size = new System.Drawing.Size(17, 13);
            this.labelCell.TabIndex = 14;
            this.labelCell.Text = "Cell";
            // 
            // layoutYButtons
            // 
            this.layoutYButtons.ColumnCount = 1;
            this.layoutYButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutYButtons.Controls.Add(this.labelYAxis, 0, 0);
            this.layoutYButtons.Controls.Add(this.buttonEditY, 0, 1);
            this.layoutYButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutYButtons.Location = new System.Drawing.Point(0, 59);
            this.layoutYButtons.Margin = new System.Windows.Forms.Padding(0);
            this.layoutYButtons.Name = "layoutYButtons";
            this.layoutYButtons.RowCount = 2;
            this.layoutYButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutYButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutYButtons.Size = new System.Drawing.Size(28, 429);
            this.layoutYButtons.TabIndex = 18;
            // 
            // labelYAxis
            // 
            this.labelYAxis.Appearance.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelYAxis.Appearance.Options.UseFont = true;
            this.labelYAxis.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelYAxis.FaceRight = true;
            this.labelYAxis.Location = new System.Drawing.Point(0, 0);
            this.labelYAxis.Margin = new System.Windows.Forms.Padding(0, 0, 0, 40);
            this.labelYAxis.Name = "labelYAxis";
            this.labelYAxis.Size = new System.Drawing.Size(28, 365);
            this.labelYAxis.TabIndex = 12;
            this.labelYAxis.Text = "Y Axis";
            // 
            // buttonEditY
            // 
            this.buttonEditY.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonEditY.Enabled = false;
            this.buttonEditY.Location = new System.Drawing.Point(8, 408);
            this.buttonEditY.Name = "buttonEditY";
            this.buttonEditY.Size = new System.Drawing.Size(17, 18);
            this.buttonEditY.TabIndex = 16;
            this.buttonEditY.Text = "...";
            this.buttonEditY.ToolTip = "Edit Y Axis maps";
            this.buttonEditY.Click += new System.EventHandler(this.buttonEditY_Click);
            // 
            // labelSelectedCell
            // 
            this.labelSelectedCell.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelSelectedCell.Location = new System.Drawing.Point(48, 517);
            this.labelSelectedCell.Name = "labelSelectedCell";
            this.labelSelectedCell.Size = new System.Drawing.Size(45, 13);
            this.labelSelectedCell.TabIndex = 19;
            this.labelSelectedCell.Text = "Selected:";
            // 
            // layoutMultiMap
            // 
            this.layoutMultiMap.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.layoutMultiMap.ColumnCount = 6;
            this.layoutButtons.SetColumnSpan(this.layoutMultiMap, 9);
            this.layoutMultiMap.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMultiMap.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMultiMap.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutMultiMap.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMultiMap.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMultiMap.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMultiMap.Controls.Add(this.spinnerMultiMap, 2, 0);
            this.layoutMultiMap.Controls.Add(this.buttonMultiMapColumn, 5, 0);
            this.layoutMultiMap.Controls.Add(this.textBoxSelectedCell, 0, 0);
            this.layoutMultiMap.Controls.Add(this.buttonMultiMapRow, 4, 0);
            this.layoutMultiMap.Controls.Add(this.labelShowMultiMap, 3, 0);
            this.layoutMultiMap.Controls.Add(this.buttonDisplayMap, 1, 0);
            this.layoutMultiMap.Location = new System.Drawing.Point(96, 512);
            this.layoutMultiMap.Margin = new System.Windows.Forms.Padding(0);
            this.layoutMultiMap.Name = "layoutMultiMap";
            this.layoutMultiMap.RowCount = 1;
            this.layoutMultiMap.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMultiMap.Size = new System.Drawing.Size(661, 24);
            this.layoutMultiMap.TabIndex = 21;
            // 
            // spinnerMultiMap
            // 
            this.spinnerMultiMap.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.spinnerMultiMap.Image = Garvanor.Properties.Resources.spinner_small;
            this.spinnerMultiMap.InitialImage = null;
            this.spinnerMultiMap.Location = new System.Drawing.Point(439, 4);
            this.spinnerMultiMap.Margin = new System.Windows.Forms.Padding(1);
            this.spinnerMultiMap.Name = "spinnerMultiMap";
            this.spinnerMultiMap.Size = new System.Drawing.Size(16, 16);
            this.spinnerMultiMap.TabIndex = 24;
            this.spinnerMultiMap.TabStop = false;
            this.spinnerMultiMap.Visible = false;
            // 
            // buttonMultiMapColumn
            // 
            this.buttonMultiMapColumn.Enabled = false;
            this.buttonMultiMapColumn.Location = new System.Drawing.Point(608, 3);
            this.buttonMultiMapColumn.Name = "buttonMultiMapColumn";
            this.buttonMultiMapColumn.Size = new System.Drawing.Size(50, 18);
            this.buttonMultiMapColumn.TabIndex = 23;
            this.buttonMultiMapColumn.Text = "Column";
            this.buttonMultiMapColumn.Click += new System.EventHandler(this.buttonMultiMapColumn_Click);
            // 
            // textBoxSelectedCell
            // 
            this.textBoxSelectedCell.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxSelectedCell.Location = new System.Drawing.Point(3, 1);
            this.textBoxSelectedCell.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.textBoxSelectedCell.Name = "textBoxSelectedCell";
            this.textBoxSelectedCell.Properties.Appearance.BackColor = System.Drawing.Color.LightYellow;
            this.textBoxSelectedCell.Properties.Appearance.Options.UseBackColor = true;
            this.textBoxSelectedCell.Properties.ReadOnly = true;
            this.textBoxSelectedCell.Size = new System.Drawing.Size(350, 20);
            this.textBoxSelectedCell.TabIndex = 20;
            // 
            // buttonMultiMapRow
            // 
            this.buttonMultiMapRow.Enabled = false;
            this.buttonMultiMapRow.Location = new System.Drawing.Point(552, 3);
            this.buttonMultiMapRow.Name = "buttonMultiMapRow";
            this.buttonMultiMapRow.Size = new System.Drawing.Size(50, 18);
            this.buttonMultiMapRow.TabIndex = 21;
            this.buttonMultiMapRow.Text = "Row";
            this.buttonMultiMapRow.Click += new System.EventHandler(this.buttonMultiMapRow_Click);
            // 
            // labelShowMultiMap
            // 
            this.labelShowMultiMap.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelShowMultiMap.Enabled = false;
            this.labelShowMultiMap.Location = new System.Drawing.Point(460, 5);
            this.labelShowMultiMap.Name = "labelShowMultiMap";
            this.labelShowMultiMap.Size = new System.Drawing.Size(86, 13);
            this.labelShowMultiMap.TabIndex = 22;
            this.labelShowMultiMap.Text = "Show in MultiMap:";
            // 
            // buttonDisplayMap
            // 
            this.buttonDisplayMap.Location = new System.Drawing.Point(359, 3);
            this.buttonDisplayMap.Name = "buttonDisplayMap";
            this.buttonDisplayMap.Size = new System.Drawing.Size(75, 18);
            this.buttonDisplayMap.TabIndex = 25;
            this.buttonDisplayMap.Text = "&Display Map";
            this.buttonDisplayMap.Click += new System.EventHandler(this.buttonDisplayMap_Click);
            // 
            // dropdownRibbonOptionsControl
            // 
            this.dropdownRibbonOptionsControl.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dropdownRibbonOptionsControl.ButtonText = "Cluster";
            this.dropdownRibbonOptionsControl.Location = new System.Drawing.Point(500, 5);
            this.dropdownRibbonOptionsControl.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.dropdownRibbonOptionsControl.Name = "dropdownRibbonOptionsControl";
            this.dropdownRibbonOptionsControl.Size = new System.Drawing.Size(70, 20);
            this.dropdownRibbonOptionsControl.TabIndex = 23;
            // 
            // vennMapSet
            // 
            this.vennMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vennMapSet.Location = new System.Drawing.Point(0, 35);
            this.vennMapSet.Margin = new System.Windows.Forms.Padding(0);
            this.vennMapSet.Name = "vennMapSet";
            this.vennMapSet.Size = new System.Drawing.Size(28, 24);
            this.vennMapSet.TabIndex = 24;
            // 
            // vennCell
            // 
            this.vennCell.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vennCell.Location = new System.Drawing.Point(1, 491);
            this.vennCell.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.vennCell.Name = "vennCell";
            this.vennCell.Proportional = true;
            this.vennCell.Size = new System.Drawing.Size(26, 18);
            this.vennCell.TabIndex = 25;
            // 
            // vennSelectedCell
            // 
            this.vennSelectedCell.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vennSelectedCell.Location = new System.Drawing.Point(1, 515);
            this.vennSelectedCell.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.vennSelectedCell.Name = "vennSelectedCell";
            this.vennSelectedCell.Proportional = true;
            this.vennSelectedCell.Size = new System.Drawing.Size(26, 18);
            this.vennSelectedCell.TabIndex = 26;
            // 
            // buttonExportOrthologs
            // 
            this.buttonExportOrthologs.Enabled = false;
            this.buttonExportOrthologs.ImageOptions.Image = Garvanor.Properties.Resources.export_icon;
            this.buttonExportOrthologs.Location = new System.Drawing.Point(374, 3);
            this.buttonExportOrthologs.Name = "buttonExportOrthologs";
            this.buttonExportOrthologs.Size = new System.Drawing.Size(120, 24);
            this.buttonExportOrthologs.TabIndex = 27;
            this.buttonExportOrthologs.Text = "Export Orthologs...";
            this.buttonExportOrthologs.Click += new System.EventHandler(this.buttonExportOrthologs_Click);
            // 
            // buttonExportClusters
            // 
            this.buttonExportClusters.Enabled = false;
            this.buttonExportClusters.ImageOptions.Image = Garvanor.Properties.Resources.export_icon;
            this.buttonExportClusters.Location = new System.Drawing.Point(573, 3);
            this.buttonExportClusters.Name = "buttonExportClusters";
            this.buttonExportClusters.Size = new System.Drawing.Size(118, 24);
            this.buttonExportClusters.TabIndex = 28;
            this.buttonExportClusters.Text = "Export Clusters...";
            this.buttonExportClusters.Click += new System.EventHandler(this.buttonExportClusters_Click);
            // 
            // SyntenyMatrixControlEx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerMain);
            this.Name = "SyntenyMatrixControlEx";
            this.Size = new System.Drawing.Size(1024, 536);
            this.Load += new System.EventHandler(this.SyntenyMatrixControlEx_Load);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain.Panel1)).EndInit();
            this.splitContainerMain.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain.Panel2)).EndInit();
            this.splitContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMapSet.Panel1)).EndInit();
            this.splitContainerMapSet.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMapSet.Panel2)).EndInit();
            this.splitContainerMapSet.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMapSet)).EndInit();
            this.splitContainerMapSet.ResumeLayout(false);
            this.layoutButtons.ResumeLayout(false);
            this.layoutButtons.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerSynteny)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxAuto.Properties)).EndInit();
            this.layoutStatus.ResumeLayout(false);
            this.layoutStatus.PerformLayout();
            this.layoutYButtons.ResumeLayout(false);
            this.layoutMultiMap.ResumeLayout(false);
            this.layoutMultiMap.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerMultiMap)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSelectedCell.Properties)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
