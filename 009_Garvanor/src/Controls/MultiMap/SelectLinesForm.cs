/*
 * Runs a dialog that chooses which lines (maps) the MultiMap view shows, in one of two modes held
 * in the mode field. In EditLines mode the form acts as a live view of the parent controller:
 * picking a map set in the tree loads its lines into AllAvailableLines, Add and Remove are
 * forwarded to the controller, and the controller's Update calls rebuild both grids from its
 * DisplayedLines. In ReplaceLines mode, entered through ShowRelatedLines or ShowReplacementLines,
 * rows are moved between the two grid lists locally. A reference line is kept in referenceLine,
 * the dot plot compares the first selected row with the others, and only Ok hands the final list
 * to the controller's ReplaceLines. All loads are asynchronous controller calls whose callbacks go
 * through UIThread before touching grids, and ParentController must be set before either Show
 * method does anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using NorveRel.Session;
using NorveRel.Tree;
using TorleNex.Common;
using TorleNex.DevEx;
using TorleNex.Grid;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using JetBrains.Annotations;
using Garvanor.IoC;

namespace Garvanor.Controls.MultiMap {
    /// <summary>
    /// Form for adding/removing lines in the MultiMap view and for selecting lines that are related to a given (pre-selected) line.
    /// In the fist mode, the controls let you manage any number of lines in any combination of sets; show all lines in the MultiMap
    /// view and all available lines that are connectable to one or more displayed lines; add and remove lines to/from the selection.
    /// In the second mode, you select one or more lines that are connected to pre-selected line(s), remove the existing pre-selected
    /// lines, and replace them with the selected ones.  This mode is used to assist in some stages of linkage map unification.
    /// </summary>
    [Description("Displays the map set tree and grid showing currently selected lines, and" +
                 "allowing the user to select new lines")]
    public partial class SelectLinesForm : XtraForm, IMultiMapView, ISavedStateProvider {
        /// <summary>
        /// Display modes: Free line editing; and replace selected lines with newly selected ones.
        /// </summary>
        private enum DisplayMode { EditLines, ReplaceLines }

        /// <summary>
        /// Sort keys for the available grid in EditLines mode once a reference line exists: most
        /// common features first, ties broken by total feature count.
        /// </summary>
        private static readonly KeyValuePair<string, ListSortDirection>[] AVAILABLE_SORT_ORDER = {
            new KeyValuePair<string, ListSortDirection>("Line.CommonFeatureCount", ListSortDirection.Descending),
            new KeyValuePair<string, ListSortDirection>("Line.FeatureCount",  ListSortDirection.Descending)
        };
        /// <summary>
        /// Sort keys for ReplaceLines mode, ranking by the RelatedFeatureCount carried on pairs
        /// from the replacement loads, then by feature count; also the first sort applied to the
        /// available grid in SetupGridColumns.
        /// </summary>
        private static readonly KeyValuePair<string, ListSortDirection>[] RELATED_SORT_ORDER = {
            new KeyValuePair<string, ListSortDirection>("RelatedFeatureCount", ListSortDirection.Descending),
            new KeyValuePair<string, ListSortDirection>("Line.FeatureCount",  ListSortDirection.Descending)
        };

        /// <summary> Id of the currently selected map set.  </summary>
        private NumId selectedMapSetId;
        /// <summary> Bold font for the selected rows in the selected-lines grid  </summary>
        private Font boldGridFont;
        /// <summary> The current display mode (allow editing or replace lines) </summary>
        private DisplayMode mode;
        /// <summary> The reference line being replaced with new selections </summary>
        private IVarietyLine referenceLine;
        /// <summary> Dictionary of all available lines </summary>
        internal IDictionary<NumId, RelatedLinePair> AllAvailableLines;

        /// <summary>
        /// Feature to be highlighted in the MultiMap view after the selected line has been replaced.
        /// </summary>
        private IItemHighlight targetFeature;
        /// <summary>
        /// Target region/line to be zoomed into in the MultiMap view after the selected line has been replaced.
        /// </summary>
        private MultiMapZoomInfo zoomInfo;
        /// <summary>
        /// Handler for when the form closes
        /// </summary>
        private Action<Form, DialogResult> formClosedHandler;

        /// <summary>
        /// Created only when the dot-plot feature check in the constructor passes and null
        /// otherwise, so every use is guarded by a null check.
        /// </summary>
        internal readonly MultiMapSyntenyController SyntenyController;
        /// <summary>
        /// Built under the same condition as SyntenyController and disposed when the form closes.
        /// </summary>
        internal readonly SyntenyMultiPlot multiPlot;
        /// <summary>
        /// Renders controller errors into labelError; it is registered as a view on whichever
        /// controller ParentController holds.
        /// </summary>
        private readonly MultiMapErrorMessageController errorMessageController;
        /// <summary>
        /// Backing field for ParentController, narrowed to IMultiMapController; most methods return
        /// early while it is null.
        /// </summary>
        private IMultiMapController _parentController;

        /// <summary>
        /// Used only to log a failure while disposing the tree model; hidden from designer
        /// serialization, so it is set in code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        /// <summary>
        /// Receives the Auto arrange checkbox value; ShowFreeSelection replaces it, and while it is
        /// null toggling the checkbox has no effect.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMultiMapTuning Stage { get; set; }

        /// <summary>
        /// True while Panel2 of splitterMatrix, the dot-plot side, is not collapsed; setting false
        /// collapses it.
        /// </summary>
        [Description("Shows/hides the matrix plot")]
        public bool ShowMatrix {
            get { return !splitterMatrix.Collapsed; }
            set { splitterMatrix.Collapsed = !value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectLinesForm() {
            // Runs first, because everything after it works with the designer-created controls.
            InitializeComponent();

            errorMessageController = new MultiMapErrorMessageController(new DevExpressHyperLinkLabel(labelError), this,
                "MultiMapErrorMessageController");

            // When the feature check fails, no synteny controller or plot is built and the matrix
            // panel is collapsed, which turns AttachDotPlot and UpdateDotPlot into no-ops.
            if (Hades.IsFeatureEnabled(this, multiPlotControl)) {
                SyntenyController = new MultiMapSyntenyController { ParentControl = this };
                Hades.AutoWire(SyntenyController);
                multiPlot = new SyntenyMultiPlot(multiPlotControl.MultiPlot, this, "MultiPlot");
                multiPlot.MultiPlot.ShowInversionIcons = true;
                // Registering the plot as a view lets the SetMaps calls in UpdateDotPlot reach it.
                SyntenyController.AddView(multiPlot);
            } else {
                SyntenyController = null;
                multiPlot = null;
                splitterMatrix.Collapsed = true;
            }

            labelPrompt.Visible = false;
            // Starts in EditLines mode with no available-line dictionary; UpdateGrids treats a
            // null AllAvailableLines as an empty available grid.
            mode = DisplayMode.EditLines;
            AllAvailableLines = null;
            targetFeature = null;
            zoomInfo = null;

            // Columns have to exist before the track type is set, because the SelectedTrackType
            // setter relabels the common-feature columns.
            SetupGridColumns();
            SetupTrackTypeDropdown();
            // The dropdown was left on Genes (index 0), so choosing markers changes the index and
            // therefore also sets the 'Common features' captions.
            SelectedTrackType = TrackType.MARKER_TRACK;
        }

        /// <summary>
        /// Choose new lines to replace the selected line with
        /// </summary>
        public void ShowRelatedLines(IVarietyLine line, IntervalD mapRange = null, string customPrompt = null) {
            // Without a controller or a line nothing changes; otherwise the given line becomes the
            // reference and starts as the only selected row.
            if (_parentController == null || line == null) {
                return;
            }

            // The mode must switch first: SetFormButtons, UpdateGrids, AttachDotPlot and
            // UpdateDotPlot all branch on it.
            mode = DisplayMode.ReplaceLines;
            referenceLine = line;
            SetFormButtons();
            // Locks the track type to the reference line's own, so candidates shown are of the
            // same kind.
            ShowTrackType(false);
            SelectedTrackType = line.TrackType;
            labelPrompt.Text = String.IsNullOrEmpty(customPrompt) ? FormatPromptLabel(line, mapRange) : customPrompt;

            // Hides the tree, shows the prompt and swaps both grids to the RelatedFeatureCount
            // column.
            ShowHideMapSetTree(false);

            // An empty dictionary, not null, is needed here because ResolveLines, reached through
            // UpdateGrids below, looks lines up in it without a null check.
            AllAvailableLines = new Dictionary<NumId, RelatedLinePair>();

            gridAvailable.Items = new List<RelatedLinePair>();
            gridAvailable.SpinnerVisible = true;
            IList<RelatedLinePair> newSelectedLines = new List<RelatedLinePair>() { new RelatedLinePair { Line = line } };
            gridSelected.Items = newSelectedLines;
            gridSelected.SpinnerVisible = true;
            // The grids stay disabled with spinners until the related lines arrive; CompleteGrids
            // turns both back on.
            EnableControls(false);
            UpdateGrids();
            AttachDotPlot();
            UpdateDotPlot();

            // A null FeatureCount means the count was never loaded; the result is merged into the
            // rows by RefreshGrids when it arrives.
            if (line.FeatureCount == null) {
                // Load feature count first
                LoadLineFeatureCount(line, null);
            }

            // Async task:  load related lines
            _parentController.LoadRelatedLines((l, mr, results) => {
                // The callback may run off the UI thread, so only the dictionary and the available
                // list are built here; all grid changes wait for UIThread.
                IDictionary<NumId, RelatedLinePair> newRelatedLines = BuildDictionary(results);
                // The reference line is already the selected row, so it is dropped from the
                // candidates.
                ICollection<RelatedLinePair> newAvailableLines = RemoveLine(results, referenceLine);
                // Merge data into selected lines
                this.UIThread(() => {
                    AllAvailableLines = newRelatedLines;
                    // Swaps the placeholder reference pair for the loaded pair with the same
                    // LineId, so its related count appears; the prompt is rebuilt from the line
                    // and range the callback returns.
                    newSelectedLines = ResolveLines(newSelectedLines);
                    labelPrompt.Text = String.IsNullOrEmpty(customPrompt) ? FormatPromptLabel(l, mr) : customPrompt;
                    CompleteGrids(newAvailableLines, newSelectedLines);
                });
            }, line, mapRange);
        }

        /// <summary>
        /// With lines on display, the dropdown is locked to the first displayed line's track type
        /// so added lines match it; with none, the user may choose, but only in EditLines mode.
        /// </summary>
        private void AutoSetTrackType() {
            IList<IVarietyLine> displayedLines = _parentController?.DisplayedLines;
            if (displayedLines == null || displayedLines.Count == 0) {
                ShowTrackType(mode == DisplayMode.EditLines);
            }
            else {
                ShowTrackType(false);
                SelectedTrackType = displayedLines.First().TrackType;
            }
        }

        /// <summary> Choose (or edit) new lines to add to or remove from the MultiMap view
        /// </summary>
        public void ShowFreeSelection(IMultiMapTuning stage = null) {
            Stage = stage;
            // Returning from ReplaceLines restores the tree, drops AllAvailableLines, reattaches
            // the dot plot to the MultiMap and resets the buttons; staying in EditLines only
            // re-checks the track-type lock.
            if (mode != DisplayMode.EditLines) {
                mode = DisplayMode.EditLines;
                ShowHideMapSetTree(true);
                AllAvailableLines = null;
                AttachDotPlot();
                SetFormButtons();
            } 
            AutoSetTrackType();
        }

        /// <summary> Set the form action buttons according to the current mode </summary>
        private void SetFormButtons() {
            // ReplaceLines commits only on Ok, so Ok is shown and Close becomes Cancel; Auto
            // arrange is hidden because adding rows in that mode does not touch the view.
            if (mode == DisplayMode.ReplaceLines) {
                buttonOk.Visible = true;
                buttonCancel.Text = "&Cancel";
                checkBoxAutoArrange.Visible = false;
            }
            else {
                buttonOk.Visible = false;
                buttonCancel.Text = "&Close";
                checkBoxAutoArrange.Visible = true;
            }
        }

        /// <summary> Remove (a copy of) the given line from all lines </summary>
        private ICollection<RelatedLinePair> RemoveLine(ICollection<RelatedLinePair> allLines, IVarietyLine lineToRemove) {
            // A null line means there is nothing to remove, and the input comes back as given.
            if (lineToRemove == null) {
                return allLines;
            }

            // Only the first pair whose Line equals lineToRemove is dropped from the list CastList
            // returns; for example [A, R, B] with R gives [A, B], and an absent line leaves it
            // unchanged.
            IList<RelatedLinePair> reducedLines = QualaraUtil.CastList<RelatedLinePair>(allLines);
            int i = reducedLines.IndexOf(p => Equals(p.Line, lineToRemove));
            if (i != -1) {
                reducedLines.RemoveAt(i);
            }

            return reducedLines;
        }

        /// <summary> Select replacement line(s)
        /// </summary>
        /// <param name="preSelectedLines">Lines to be replaced (line[0] is the reference line</param>
        /// <param name="newOtherLines">Replacement lines (line[0] will also replace reference line)</param>
        /// <param name="customPrompt">Prompt to display in the window</param>
        /// <param name="featureToHighlight">Feature in replacement lines to highlight when done</param>
        /// <param name="customZoomInfo">OPTIONAL:  Zoom region or line for the MultiMap view after replacing lines</param>
        /// <param name="customFormClosedHandler">Handler to launch when form is closed or cancelled</param>
        public void ShowReplacementLines([NotNull] ICollection<IVarietyLine> preSelectedLines,
                                         [NotNull] ICollection<IVarietyLine> newOtherLines,
                                         string customPrompt, IItemHighlight featureToHighlight,
                                         MultiMapZoomInfo customZoomInfo = null,
                                         Action<Form, DialogResult> customFormClosedHandler = null) {
            // Without a controller nothing is stored, including the close handler.
            if (_parentController == null) {
                return;
            }

            // Kept for buttonOk_Click: the highlight and zoom apply only after the replacement is
            // confirmed, while the close handler runs on Ok and Cancel alike.
            targetFeature = featureToHighlight;
            zoomInfo = customZoomInfo;
            formClosedHandler = customFormClosedHandler;

            mode = DisplayMode.ReplaceLines;
            labelPrompt.Text = customPrompt;
            ShowHideMapSetTree(false);
            SetFormButtons();
            // The first pre-selected line becomes the reference; for an empty collection
            // referenceLine is null and the track type is left as it was.
            referenceLine = preSelectedLines.FirstOrDefault();
            if (referenceLine != null) {
                ShowTrackType(false);
                SelectedTrackType = referenceLine.TrackType;
            }

            gridAvailable.Items = new List<RelatedLinePair>();
            gridAvailable.SpinnerVisible = true;
            // Each pre-selected line becomes a selected row; only the reference is flagged
            // IsNewReference, which pins and bolds it if it is moved back to the available grid.
            ICollection<RelatedLinePair> newSelectedLines = preSelectedLines.Select(line =>
                    new RelatedLinePair {
                        Line = line, RelatedFeatureCount = null, IsNewReference = Equals(referenceLine, line) } ).ToList();

            // Candidates already pre-selected are dropped so no line sits in both grids; for
            // example pre-selected [R, A] and candidates [A, B, C] give available [B, C].
            ICollection<RelatedLinePair> newAvailableLines = newOtherLines.Where(
                line => !preSelectedLines.Contains(line)).Select(
                line => new RelatedLinePair { Line = line, IsNewReference = false, RelatedFeatureCount = null}).ToList();
            SetGridItems(gridAvailable, newAvailableLines);
            SetGridItems(gridSelected, newSelectedLines);
            gridSelected.SpinnerVisible = true;

            EnableControls(false);
            AttachDotPlot();
            UpdateDotPlot();
            // Starts the feature-count load; the common-count load below is started without
            // waiting for it, so their callbacks can arrive in either order.
            LoadLineFeatureCount(referenceLine, newOtherLines);

            _parentController.LoadCommonConnectorCount(results => {
                // Built in the callback, before switching to the UI thread, from the pairs the
                // load returns.
                IDictionary<NumId, RelatedLinePair> newRelatedLines = BuildDictionary(results);
                this.UIThread(() => {
                    AllAvailableLines = newRelatedLines;
                    // The loaded pairs keep the lines the feature-count load may already have
                    // merged into the rows, with the metadata that id-only lines lack.
                    foreach (RelatedLinePair row in GetAvailableLines().Concat(gridSelected.Items as IList<RelatedLinePair>)) {
                        // Only rows whose LineId appears in the results are touched; any other row
                        // keeps its own pair when ResolveLines runs.
                        if (newRelatedLines.TryGetValue(row.Line.LineId, out RelatedLinePair loaded)) {
                            loaded.Line = row.Line;
                        }
                    }
                    // ResolveLines substitutes each row with the loaded pair for its LineId, which
                    // brings RelatedFeatureCount into the grids.
                    IList<RelatedLinePair> newAvailableLines2 = ResolveLines(gridAvailable.Items as IList<RelatedLinePair>);
                    IList<RelatedLinePair> newSelectedLines2 = ResolveLines(gridSelected.Items as IList<RelatedLinePair>);
                    CompleteGrids(ResolveLines(newAvailableLines2), ResolveLines(newSelectedLines2));
                });
            }, newOtherLines, referenceLine);
        }

        /// <summary>
        /// Gathers the lines into a set so a line passed both as reference and as candidate is
        /// requested once; with nothing to load no request is made and no Busy flag is touched.
        /// </summary>
        private void LoadLineFeatureCount(IVarietyLine newReferenceLine, ICollection<IVarietyLine> newOtherLines) {

            var allLines = new HashSet<IVarietyLine>();
            if (newOtherLines != null) {
                allLines.AddRange(newOtherLines);
            }
            if (newReferenceLine != null) {
                allLines.Add(newReferenceLine);
            }
            if (allLines.Count > 0) {
                _parentController?.LoadLineFeatureCount(lines => {
                    this.UIThread(() => {
                        // Swaps each row's Line for the loaded copy, keeping any count the new
                        // copy lacks, before the column stops showing as busy.
                        RefreshGrids(lines);
                        gridAvailable.Fields["Line.FeatureCount"].Busy = false;
                    });
                }, allLines);
            }
        }

        /// <summary>
        /// Last step of both replacement loads: force=true assigns the new lists even when
        /// SetGridItems would see the same elements, then the grids are sorted, spinners dropped,
        /// controls re-enabled and the dot plot redrawn.
        /// </summary>
        private void CompleteGrids(ICollection<RelatedLinePair> availableLines, ICollection<RelatedLinePair> selectedLines) {

            SetGridItems(gridAvailable, availableLines, true);
            SetGridItems(gridSelected, selectedLines, true);
            AutoSortGrids();
            gridAvailable.ScrollToTop(false);
            gridAvailable.SpinnerVisible = false;
            gridSelected.SpinnerVisible = false;
            EnableControls(true);
            UpdateDotPlot();
        }

        /// <summary>
        /// In ReplaceLines the plot is fed by UpdateDotPlot from the selected grid, so it is
        /// detached from the MultiMap; in EditLines, with a controller, it follows that controller
        /// directly.
        /// </summary>
        private void AttachDotPlot() {
            if (SyntenyController == null) {
                return;
            }
            if (mode == DisplayMode.ReplaceLines || _parentController == null) {
                SyntenyController.DetachFromMultiMap();
            }
            else {
                SyntenyController.AttachToMultiMap(_parentController, false);
            }
        }

        /// <summary>
        /// Acts only in ReplaceLines: the first selected row is plotted against the rest, and fewer
        /// than two rows clears the plot. For example rows [R, A, B] give SetMaps([R], [A, B],
        /// ...).
        /// </summary>
        private void UpdateDotPlot() {
            if (mode == DisplayMode.EditLines || SyntenyController == null) {
                return;
            }
            IList<IVarietyLine> selectedLines = Unwrap(gridSelected.Items as IList<RelatedLinePair>);
            if (selectedLines == null || selectedLines.Count<2) {
                SyntenyController.SetMaps(null, null, true, false, false, false);
                return;
            }
            IVarietyLine[] firstLine = new [] { selectedLines[0] };
            IVarietyLine[] otherLines = selectedLines.Skip(1).ToArray();
            SyntenyController.SetMaps(firstLine, otherLines, true, false, false, false);
        }

        /// <summary> 
        /// Resolve a set of lines passed by the caller, replacing with items
        /// from AllAvailableLines if available... identifies which lines are
        /// common with the reference line
        /// </summary>
        private IList<RelatedLinePair> ResolveLines(IEnumerable<RelatedLinePair> lines) {
            // Null in gives null out; AllAvailableLines must be non-null for anything else, and
            // rows without a loaded pair keep their own object, in order.
            if (lines == null) {
                return null;
            }
            List<RelatedLinePair> resolved = new List<RelatedLinePair>();
            foreach (RelatedLinePair line in lines) {
                if (!AllAvailableLines.TryGetValue(line.Line.LineId, out RelatedLinePair alt)) {
                    alt = line;
                }
                resolved.Add(alt);
            }
            return resolved;
        }

        /// <summary>
        /// show=true is the EditLines layout: tree visible, prompt hidden, Map Set column hidden
        /// because available lines come from one selected set, and Line.CommonFeatureCount shown;
        /// false reverses each of these.
        /// </summary>
        private void ShowHideMapSetTree(bool show) {
            labelPrompt.Visible = !show;
            // Panel1 holds the tree, so making it the collapsible panel lets Collapsed hide the
            // tree side.
            splitterMapSet.CollapsePanel = SplitCollapsePanel.Panel1;
            splitterMapSet.Collapsed = !show;
            gridAvailable.Fields["Line.MapSetName"].Visible = !show;
            ConfigureCommonFeatureColumns(gridAvailable, show);
            ConfigureCommonFeatureColumns(gridSelected, show);
        }

        /// <summary>
        /// Exactly one of the two 'Common features' columns is visible at a time; the hidden one is
        /// named in MaskedFieldNames.
        /// </summary>
        private static void ConfigureCommonFeatureColumns(QuickSearchGridEx grid, bool show) {
            using (grid.PerformUpdate()) {
                if (show) {
                    grid.Fields["Line.CommonFeatureCount"].Visible = true;
                    grid.Fields["RelatedFeatureCount"].Visible = false;
                    grid.MaskedFieldNames = new [] { "RelatedFeatureCount" };
                }
                else {
                    grid.Fields["Line.CommonFeatureCount"].Visible = false;
                    grid.Fields["RelatedFeatureCount"].Visible = true;
                    grid.MaskedFieldNames = new[] { "Line.CommonFeatureCount" };
                }
            }
        }

        /// <summary>
        /// ToggleButtons reads the grids' Enabled state, so it has to run after both are set.
        /// </summary>
        private void EnableControls(bool enabled) {
            gridAvailable.Enabled = enabled;
            gridSelected.Enabled = enabled;
            ToggleButtons();
            AutoSortGrids();
        }

        /// <summary> Construct prompt text for replace mode.  Note that mapRange is not currently displayed.
        /// </summary>
        private string FormatPromptLabel(IVarietyLine line, IntervalD mapRange) {
            // Prepare prompt!
            string promptText = String.IsNullOrEmpty(line?.MapSetName)
                ? "Maps that share features with the selected line"
                : "Maps that share features with \"" + line.MapName + "\" of \"" + line.MapSetName + "\"";
            // A valid range only adds a suffix; for example line 'Chr1' of set 'S' with a valid
            // range gives: Maps that share features with "Chr1" of "S" (in the selected region). A
            // null line or empty set name gives the generic text.
            if (mapRange != null && mapRange.IsValid) {
                promptText += " (in the selected region)";
            }

            return promptText;
        }

        private void SelectLinesForm_Shown(object sender, EventArgs e) {

            // The tree is filled only at run time and only once a model exists, which the
            // ParentController setter assigns; restoring saved state afterwards may change the
            // track type through RestoreControlState.
            if (!GuiUtils.IsDesignMode(this) && mapSetTreeControl.Model != null) {
                mapSetTreeControl.PopulateTree(false);
            }

            mapSetTreeControl.ExpandRecentlyUsedNode();
            GuiState.RestoreState(this);
        }

        private void SetupGridColumns() {
            // Each grid gets its own FieldList, so visibility and captions can differ between the
            // two.
            gridAvailable.Fields = CreateCommonColumns();
            gridAvailable.Fields["Line.MapSetName"].Visible = false;
            gridSelected.Fields = CreateCommonColumns();
            // Pinned rows: in the available grid, pairs flagged IsNewReference; in the selected
            // grid, the row holding the current reference line.
            gridAvailable.RowPinHandler = gridAvailable_Pinned;
            // Both sort handlers only decide the Map column, comparing names with NaturalCompare;
            // they return null for every other column or non-pair item.
            gridAvailable.GridSortHandler = gridAvailable_Sort;
            gridAvailable.SortBy(RELATED_SORT_ORDER);
            gridSelected.RowPinHandler = gridSelected_Pinned;
            gridSelected.GridSortHandler = gridSelected_Sort;
            gridSelected.SortBy("Line.CommonFeatureCount", ListSortDirection.Descending);
            gridSelected.FontChanged += grid_FontChanged;
            // The bold font is derived from gridSelected's font, rebuilt when that font changes,
            // and used by both style handlers.
            CreateBoldFont();
            gridSelected.CellStyleHandler = MakeReferenceBold;
            gridAvailable.CellStyleHandler = MakeNewRefetenceBold;
            // Starts both grids in the EditLines column layout, matching the initial mode.
            ConfigureCommonFeatureColumns(gridAvailable, true);
            ConfigureCommonFeatureColumns(gridSelected, true);
        }

        private void SetupTrackTypeDropdown() {
            // Item image indices 0 and 1 match the order the two icons are added to the image
            // collection.
            ImageComboBoxItemCollection items = comboBoxTrackType.Properties.Items;
            var images = new DevExpress.Utils.ImageCollection();
            images.AddImage(Properties.Resources.geneIcon);
            images.AddImage(Properties.Resources.markerIcon);
            comboBoxTrackType.Properties.SmallImages = images;
            items.BeginUpdate();
            items.Add(new ImageComboBoxItem("Genes", TrackType.ANNOT_TRACK, 0));
            items.Add(new ImageComboBoxItem("Markers", TrackType.MARKER_TRACK, 1));
            items.EndUpdate();
            // Raises SelectedIndexChanged, whose handler returns early while the tree has no
            // MultiMapTreeModel, as is the case during construction.
            comboBoxTrackType.SelectedIndex = 0;
        }

        /// <summary>
        /// Both controls always stay visible; the argument only enables or disables them.
        /// </summary>
        private void ShowTrackType(bool visible) {
            comboBoxTrackType.Visible = true;
            labelTrackType.Visible = true;
            comboBoxTrackType.Enabled = visible;
            labelTrackType.Enabled = visible;
        }

        private bool gridAvailable_Pinned(object gridItem) {
            return gridItem is RelatedLinePair rlp && rlp.IsNewReference;
        }

        private bool gridSelected_Pinned(object gridItem) {
            return gridItem is RelatedLinePair rlp && Equals(referenceLine, rlp.Line);
        }

        /// <summary>
        /// Only the Map column is handled, by NaturalCompare on map names; other columns and
        /// non-pair items give null.
        /// </summary>
        private int? gridAvailable_Sort(object gridItem1, object gridItem2, string fieldName) {
            if (!(gridItem1 is RelatedLinePair rlp1) || !(gridItem2 is RelatedLinePair rlp2)) {
                return null;
            }

            if (Equals("Line.MapName", fieldName)) {
                return QualaraUtil.NaturalCompare(rlp1.Line.MapName, rlp2.Line.MapName, false);
            }

            return null;
        }

        /// <summary>
        /// Same rule as gridAvailable_Sort, applied to the selected grid.
        /// </summary>
        private int? gridSelected_Sort(object gridItem1, object gridItem2, string fieldName) {
            if (!(gridItem1 is RelatedLinePair rlp1) || !(gridItem2 is RelatedLinePair rlp2)) {
                return null;
            }

            if (Equals("Line.MapName", fieldName)) {
                return QualaraUtil.NaturalCompare(rlp1.Line.MapName, rlp2.Line.MapName, false);
            }

            return null;
        }

        private void grid_FontChanged(object sender, EventArgs e) {
            CreateBoldFont();
        }

        /// <summary>
        /// Rebuilt from gridSelected's current font on every call.
        /// </summary>
        private void CreateBoldFont() {
            Font font = gridSelected.Font;
            boldGridFont = new Font(font, FontStyle.Bold);
        }

        /// <summary>
        /// Bolds every cell of the row whose line equals the current reference line.
        /// </summary>
        private void MakeReferenceBold(ICellStyleEventArgs nodeStyle) {
            if (!(nodeStyle.Item is RelatedLinePair rlp) || !Equals(rlp.Line, referenceLine)) {
                return;
            }

            nodeStyle.Font = boldGridFont;
        }

        /// <summary>
        /// Bolds rows flagged IsNewReference, which only ShowReplacementLines sets.
        /// </summary>
        private void MakeNewRefetenceBold(ICellStyleEventArgs nodeStyle) {
            if (!(nodeStyle.Item is RelatedLinePair rlp) || !rlp.IsNewReference) {
                return;
            }

            nodeStyle.Font = boldGridFont;
        }

        /// <summary>
        /// Two columns share the 'Common features' caption: Line.CommonFeatureCount is filled by
        /// UpdateCommonConnectorCount, and RelatedFeatureCount comes on pairs from the
        /// replacement-mode loads. SetColumnHeaders renames both to 'Orthologs' for gene tracks.
        /// </summary>
        private static FieldList CreateCommonColumns() {
            FieldList fields = new FieldList {
                new FieldInfo("Line.MapSetName", "Map Set", typeof(string), true, null),
                new FieldInfo("Line.MapName", "Map", typeof(string), true, null),
                new FieldInfo("Line.TrackName", "Track", typeof(string), true, null),
                new FieldInfo("Line.FeatureCount", "# Features", typeof(int?), true, null){ ValueFormat = "N0" },
                new FieldInfo("Line.CommonFeatureCount", "Common features", typeof(int?), true, null){ ValueFormat = "N0" },
                new FieldInfo("RelatedFeatureCount", "Common features", typeof(int?), false, null){ ValueFormat = "N0" }
            };
            return fields;
        }

        public IMultiMapControllerBase ParentController {
            get { return _parentController; }
            set {
                // Reassigning the same controller returns at once, so the error view is not added
                // twice.
                if (ReferenceEquals(_parentController, value)) {
                    return;
                }

                // The error view moves with the controller: removed from the old one here and
                // added to the new one below.
                _parentController?.RemoveView(errorMessageController);

                // The property type is the base interface, but only IMultiMapController is
                // accepted; null clears the controller.
                if (value != null && !(value is IMultiMapController)) {
                    throw new ArgumentException("Expected IMultimapController but got " + value.GetType().Name, nameof(value));
                }
                _parentController = (IMultiMapController) value;
                // In the designer the controller is stored but nothing is registered and no tree
                // model is built.
                if (GuiUtils.IsDesignMode(this)) {
                    return;
                }
                _parentController?.AddView(errorMessageController);
                // A tree model is created only while the tree lacks a MultiMapTreeModel, so later
                // controller changes keep the first one; it starts from the dropdown's current
                // track type.
                if (!(mapSetTreeControl.Model is MultiMapTreeModel)) {
                    DisposeTreeModel();
                    mapSetTreeControl.Model = new MultiMapTreeModel(this) {
                        MultiMapStore = Hades.Get<MultiMapStore>(this),
                        TrackType = SelectedTrackType
                    };
                    // If the form is already showing, the tree is filled now; otherwise the Shown
                    // handler fills it.
                    if (Visible) {
                        mapSetTreeControl.PopulateTree(false);
                    }
                }

                // Re-evaluates attach or detach for the new controller and the current mode.
                if (multiPlot != null) {
                    AttachDotPlot();
                }
            }
        }

        private TrackType SelectedTrackType {
            get {
                // Returns 0 when nothing is selected or the item's value is not a TrackType.
                if (comboBoxTrackType.SelectedItem is ImageComboBoxItem item && item.Value is TrackType trackType) {
                    return trackType;
                }
                return 0;
            }
            set {
                // Any marker-kind track type collapses to MARKER_TRACK, the only marker entry in
                // the dropdown.
                if (NorveRel.CommonModels.Maps.IsMarkerTrack(value)) {
                    value = TrackType.MARKER_TRACK;
                }
                int newIndex = 0;
                for (; newIndex < comboBoxTrackType.Properties.Items.Count; newIndex++) {
                    ImageComboBoxItem imageComboBoxItem = comboBoxTrackType.Properties.Items[newIndex];
                    if (imageComboBoxItem != null && Equals(imageComboBoxItem.Value, value)) {
                        break;
                    }
                }
                // A value that is not found leaves newIndex equal to Count, which becomes -1 and
                // clears the selection.
                if (newIndex < 0 || newIndex >= comboBoxTrackType.Properties.Items.Count) {
                    newIndex = -1;
                }
                // An unchanged index returns early, so captions are only rewritten on a real
                // change; the assignment below goes through
                // comboBoxTrackType_SelectedIndexChanged, which may reset the tree and grids.
                if (comboBoxTrackType.SelectedIndex == newIndex) {
                    return;
                }
                comboBoxTrackType.SelectedIndex = newIndex;
                SetColumnHeaders();
            }
        }

        private void SetColumnHeaders() {
            // Gene tracks show 'Orthologs' in both common-count columns, other tracks 'Common
            // features'.
            var text = (SelectedTrackType == TrackType.ANNOT_TRACK) ? "Orthologs" : "Common features";
            SetColumnHeaders(gridAvailable, text);
            SetColumnHeaders(gridSelected, text);
        }

        private void SetColumnHeaders(QuickSearchGridEx grid, string relColumnHeader) {
            // Fields can still be null here, so each column is looked up with a null-conditional
            // access and skipped if missing.
            FieldInfo fieldInfo = grid.Fields?["Line.CommonFeatureCount"];
            if (fieldInfo != null) {
                fieldInfo.Caption = relColumnHeader;
            }
            fieldInfo = grid.Fields?["RelatedFeatureCount"];
            if (fieldInfo != null) {
                fieldInfo.Caption = relColumnHeader;
            }
        }

        #region IMultiMapView client
        string IMultiMapView.Name => base.Name;

        public MultiMapUpdate SupportedUpdates => MultiMapUpdate.All;

        public void Update(MultiMapUpdate updates) {
            // Controller notifications are ignored in ReplaceLines, whose grids are edited locally
            // and only committed by Ok.
            if (mode == DisplayMode.ReplaceLines) {
                return;
            }
            // A change in displayed lines re-checks whether the track type must be locked to them.
            if ((updates & (MultiMapUpdate.DisplayedLines | MultiMapUpdate.DisplayedLines)) > 0) {
                AutoSetTrackType();
            }
            // Available, displayed or sort-order changes all rebuild both grids from the
            // controller.
            if ((updates & (MultiMapUpdate.AvailableLines | MultiMapUpdate.DisplayedLines | MultiMapUpdate.SortOrder)) > 0) {
                UpdateGrids();
            }
            // A new reference changes the common counts, so the grids are re-sorted and the counts
            // reloaded for every line in AllAvailableLines.
            if ((updates & MultiMapUpdate.Reference) > 0) {
                referenceLine = _parentController?.ReferenceLine;
                AutoSortGrids();
                // New reference line affects common features counts
                UpdateCommonConnectorCount();
            }
            if ((updates & MultiMapUpdate.Busy) > 0) {
                // Reset busy states when the MultiMapController is idle
                if ((ParentController as IMultiMapController)?.Busy == false) {
                    // Clear busy state of all pending actions
                    gridAvailable.Fields["Line.CommonFeatureCount"].Busy = false;
                    gridSelected.Fields["Line.CommonFeatureCount"].Busy = false;
                }
            }
        }

        /// <summary>
        /// Only the available grid is re-sorted: in ReplaceLines by related count; in EditLines
        /// with no reference by feature count alone; otherwise by common features, then feature
        /// count.
        /// </summary>
        private void AutoSortGrids() {
            using (gridAvailable.PerformUpdate()) {
                if (mode == DisplayMode.ReplaceLines) {
                    gridAvailable.SortBy(RELATED_SORT_ORDER);
                }
                else if (referenceLine == null) {
                    gridAvailable.SortBy("Line.FeatureCount", ListSortDirection.Descending);
                }
                else {
                    gridAvailable.SortBy(AVAILABLE_SORT_ORDER);
                }
            }
            gridAvailable.ScrollToTop(true);
        }
        #endregion

        #region Availble lines
        private void mapSetTreeControl_MapSetSelected(object sender, MapSetTreeItemSelectedEventArgs e) {
            // The tree is collapsed in ReplaceLines, and a selection there must not replace the
            // candidate list.
            if (mode == DisplayMode.ReplaceLines) {
                return;
            }

            // Re-selecting the same set does not reload it.
            if (e.MapSetId == selectedMapSetId) {
                return;
            }

            selectedMapSetId = e.MapSetId;
            // The previous set's lines go to ForgetLines and the grid is emptied before the check
            // below, so choosing a folder node also clears the list.
            ClearAvailableLines();
            if (!e.IsMapSet || !e.MapSetId.IsValid) {
                return;
            }

            gridAvailable.SpinnerVisible = true;
            // The set id returned by the callback lets UpdateAvailableLines drop results for a set
            // no longer selected.
            _parentController?.LoadAvailableLines((mapSetId, loadedLines) => {
                this.UIThread(() => {
                    UpdateAvailableLines(mapSetId, loadedLines);
                    gridAvailable.SpinnerVisible = false;
                });
            }, e.MapSetId, SelectedTrackType);
            // Only nodes outside the recently-used group are recorded as recently used.
            if (!e.IsRecentlyUsedNode) {
                (mapSetTreeControl.Model as MultiMapTreeModel)?.MapRecentlyUsedMapSet(e.MapSetId);
            }
        }

        private void ClearAvailableLines() {
            // The current lines are passed to ForgetLines; afterwards AllAvailableLines is an
            // empty dictionary rather than null.
            if (AllAvailableLines != null) {
                _parentController.ForgetLines(Unwrap(AllAvailableLines.Values));
            }
            AllAvailableLines = new Dictionary<NumId, RelatedLinePair>();
            gridAvailable.Items = null;
        }

        private void UpdateAvailableLines(NumId mapSetId, IEnumerable<IVarietyLine> loadedLines) {
            // A late result after switching to ReplaceLines must not overwrite the replacement
            // candidates.
            if (mode == DisplayMode.ReplaceLines) {
                return;
            }
            MapSetTreeItemSelectedEventArgs e = mapSetTreeControl.SelectedNode;
            if (e == null) {
                return; // maybe no node selected (unlikely)
            }

            // Drops results for a set that is no longer the selected map-set node, such as a load
            // begun before the user picked another set.
            if (!e.IsMapSet || e.MapSetId != mapSetId) {
                return; // Probably started loading prior to clearing for new map set
            }

            IList<IVarietyLine> loadedList = QualaraUtil.CastList<IVarietyLine>(loadedLines);

            // Update the view's state
            AllAvailableLines = BuildDictionary(loadedList);

            // refresh the grid(s)
            UpdateGrids();

            // Start loading feature count next if we need it
            if (AllAvailableLines.Count == 0) {
                // An empty set needs no count loads and leaves both Busy flags alone.
                return;  // Nothing!  Do nothing.
            }

            // Marks the column as loading until the feature counts are merged in.
            gridAvailable.Fields["Line.FeatureCount"].Busy = true;
            _parentController?.LoadLineFeatureCount(lines => {
                this.UIThread(() => {
                    RefreshGrids(lines);
                    // Re-sorts because feature count is the tie-breaker of AVAILABLE_SORT_ORDER.
                    gridAvailable.SortBy(AVAILABLE_SORT_ORDER);
                    gridAvailable.Fields["Line.FeatureCount"].Busy = false;
                });
            }, loadedList);

            // Start loading common feature count in a second request (slower query)
            // Note:  This returns for all available lines, but we only display for
            // lines being shown in the grid.
            UpdateCommonConnectorCount();
        }

        /// <summary>
        /// With no argument the counts are requested for every line in AllAvailableLines; with none
        /// available no request is made.
        /// </summary>
        private void UpdateCommonConnectorCount(ICollection<IVarietyLine> linesList = null) {
            if (_parentController == null) {
                return;
            }   

            linesList = linesList ?? Unwrap(AllAvailableLines?.Values);
            if (linesList == null) {
                return;
            }

            gridAvailable.Fields["Line.CommonFeatureCount"].Busy = true;
            _parentController.LoadCommonConnectorCount(lines => {
                // Merge results into AllAvailableLines
                this.UIThread(() => {
                    // Merged into both grids, so selected rows also get the counts for the current
                    // reference.
                    MergeCommonFeatureCounts(gridAvailable, lines);
                    MergeCommonFeatureCounts(gridSelected, lines);
                    RefreshGrids();
                    gridAvailable.Fields["Line.CommonFeatureCount"].Busy = false;
                });
            }, linesList, null);
        }

        /// <summary>
        /// A later line with the same LineId replaces an earlier one; null input gives an empty
        /// dictionary.
        /// </summary>
        private static IDictionary<NumId, RelatedLinePair> BuildDictionary(IEnumerable<IVarietyLine> loadedLines) {
            var dictionary = new Dictionary<NumId, RelatedLinePair>();
            if (loadedLines != null) {
                foreach (IVarietyLine line in loadedLines) {
                    dictionary[line.LineId] = new RelatedLinePair { Line = line };
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Keys the given pair objects themselves by their line id, so later lookups return those
        /// same objects.
        /// </summary>
        private static IDictionary<NumId, RelatedLinePair> BuildDictionary(IEnumerable<RelatedLinePair> loadedLines) {
            var dictionary = new Dictionary<NumId, RelatedLinePair>();
            if (loadedLines != null) {
                foreach (RelatedLinePair line in loadedLines) {
                    dictionary[line.Line.LineId] = line;
                }
            }
            return dictionary;
        }

        /// <summary> Sync our copy of displayed lines to our grid(s), as crudely as is reasonable
        /// </summary>
        private void UpdateGrids() {

            // ReplaceLines only re-resolves the current rows against AllAvailableLines and keeps
            // the user's arrangement.
            if (mode == DisplayMode.ReplaceLines) {
                SetGridItems(gridAvailable, ResolveLines(gridAvailable.Items as IList<RelatedLinePair>));
                SetGridItems(gridSelected, ResolveLines(gridSelected.Items as IList<RelatedLinePair>));
                gridAvailable.ScrollToTop(true);
                return;
            }
            // EditLines mode:
            if (_parentController == null) {
                return;
            }   
            // In EditLines the selected grid always mirrors the controller's displayed lines.
            IList<IVarietyLine> selectedLines = _parentController.DisplayedLines;

            // update available lines
            if (AllAvailableLines == null) {
                gridAvailable.Items = null;
            }
            else {
                // Available rows exclude displayed lines; for example available {A, B, C} with A
                // displayed shows B and C.
                IEnumerable<RelatedLinePair> availableMinusSelected =
                        AllAvailableLines.Values.Where(
                            line => !selectedLines.Contains(line.Line));
                SetGridItems(gridAvailable, availableMinusSelected);
            }

            // update selected lines
            using (gridSelected.PreserveSelection()) {
                var selectedList = new List<RelatedLinePair>(selectedLines.Count);
                foreach (IVarietyLine line in selectedLines) {
                    // Displayed lines reuse their pair from AllAvailableLines when present, so
                    // loaded counts show; the rest are wrapped in fresh pairs.
                    if (AllAvailableLines == null || !AllAvailableLines.TryGetValue(line.LineId, out RelatedLinePair alt)) {
                        alt = new RelatedLinePair { Line = line };
                    }
                    selectedList.Add(alt);
                }
                SetGridItems(gridSelected, selectedList);
            }
            gridAvailable.ScrollToTop(true);
        }

        /// <summary> Set the items displayed on the given grid
        /// </summary>
        private void SetGridItems(QuickSearchGridEx grid, IEnumerable<RelatedLinePair> items, bool force = false) {
            // Items are reassigned only when force is set or the element sets differ; otherwise
            // the existing list is only refreshed.
            using (grid.PerformUpdate()) {
                if (items == null) {
                    grid.Items = null;
                }
                else {
                    IList<RelatedLinePair> itemList = QualaraUtil.CastList<RelatedLinePair>(items);
                    if (force || !QualaraUtil.ContainsSameElements(grid.Items as ICollection<RelatedLinePair>, itemList)) {
                        grid.Items = itemList;
                    }
                    else {
                        grid.RefreshDataSource();
                    }
                }
            }
            // Scrolls the available grid to the top whichever grid was updated.
            gridAvailable.ScrollToTop(false);
        }

        private void RefreshGrids(IEnumerable<IVarietyLine> loadedLines = null) {
            if (loadedLines != null) {
                // loadedLines must not repeat a LineId, since ToDictionary throws on a duplicate
                // key.
                var lineDict = loadedLines.ToDictionary(l => l.LineId);
                MergeLines(gridAvailable, lineDict);
                MergeLines(gridSelected, lineDict);
            }
            gridAvailable.RefreshDataSource();
            gridAvailable.ScrollToTop(false);
            using (gridSelected.PreserveSelection()) {
                gridSelected.RefreshDataSource();
            }
        }

        /// <summary> Merge changes to the given line(s) into the given grid
        /// </summary>
        private void MergeLines(QuickSearchGridEx grid, Dictionary<NumId, IVarietyLine> lines) {
            // Items that are null or not a list of pairs leave the grid unchanged.
            if (!(grid.Items is IList<RelatedLinePair> rlps)) {
                return;
            }
            foreach (RelatedLinePair rlp in rlps) {
                // When the new copy is a VarietyLine missing a count, the old line's count is
                // carried over, so one load does not blank the other's result. For example old
                // {FeatureCount 120, CommonFeatureCount 8} and new {125, null} give {125, 8}.
                if (lines.TryGetValue(rlp.Line.LineId, out IVarietyLine newLine)) {
                    VarietyLine newLine2 = newLine as VarietyLine;
                    IVarietyLine line = rlp.Line;
                    if (newLine2 != null) {
                        if (newLine2.FeatureCount == null) {
                            newLine2.FeatureCount = line.FeatureCount;

                        }
                        if (newLine2.CommonFeatureCount == null) {
                            newLine2.CommonFeatureCount = line.CommonFeatureCount;
                        }
                    }
                    // The pair is updated in place, so any other list holding the same pair sees
                    // the new line too.
                    rlp.Line = newLine;
                }
            }
        }

        /// <summary>
        /// Null results change nothing; if a LineId appears twice, the last pair wins.
        /// </summary>
        private void MergeCommonFeatureCounts(QuickSearchGridEx grid, ICollection<RelatedLinePair> counts) {
            if (counts == null) {
                return;
            }
            var countDict = new Dictionary<NumId, IVarietyLine>(counts.Count);
            foreach (RelatedLinePair rlp in counts) {
                countDict[rlp.Line.LineId] = rlp.Line;
            }
            MergeLines(grid, countDict);
        }
        #endregion

        #region Form client
        private void buttonAdd_Click(object sender, EventArgs e) {

            IList<RelatedLinePair> selectedAvailableLines = gridAvailable.GetSelectedItems<RelatedLinePair>();
            if (selectedAvailableLines == null || selectedAvailableLines.Count == 0) {
                return;
            }

            // ReplaceLines moves rows between the grid lists locally; EditLines only forwards the
            // lines to the controller and leaves the grids here untouched.
            if (mode == DisplayMode.ReplaceLines) {
                GetAvailableLines().RemoveRange(selectedAvailableLines);
                (gridSelected.Items as IList<RelatedLinePair>).AddRange(selectedAvailableLines);
                // If no reference remains, the first selected row becomes it.
                AutoUpdateReference();
                ManuallyUpdateAvailableLines();
            }
            else {
                // The column shows as busy until Update sees the controller idle and clears it.
                gridSelected.Fields["Line.CommonFeatureCount"].Busy = true;
                if (ParentController != null) {
                    _parentController.AddLines(Unwrap(selectedAvailableLines));
                    AutoEnableConnectors();
                }
            }

            ToggleButtons();
        }

        private void AutoEnableConnectors() {
            // When checked, enables all connectors on the controller after lines are added or
            // replaced.
            if (checkBoxAutoConnect.Checked) {
                _parentController.EnableAllConnectors(true);
            }
        }

        /// <summary> Get list of available lines for selection.  In ReplaceLines mode, 
        /// we need to remove lines from the grid instead of from the view model.
        /// Never returns null!
        /// </summary>
        private IList<RelatedLinePair> GetAvailableLines() {
            // Returns the grid's own list so callers edit rows in place; when Items is null or not
            // such a list, an empty list is installed first.
            if (gridAvailable.Items is IList<RelatedLinePair> availableLines) {
                return availableLines;
            }

            gridAvailable.Items = new List<RelatedLinePair>();
            return gridAvailable.Items as IList<RelatedLinePair>;
        }

        /// <summary> In ReplaceLines mode, we allow the user to select a new reference (by deselecting
        /// all reference lines), and also promote newly added lines to reference status (by deleting
        /// all reference lines).  This helper enforces the desired behavior.
        /// </summary>
        private void AutoUpdateReference() {
            var lines = gridSelected.Items as IList<RelatedLinePair>;

            // For example selected [R, A] with R removed leaves [A], so A becomes the reference;
            // removing every row clears it, and the next Add makes its first row the reference.
            if (referenceLine == null) {
                if (lines != null && lines.Count > 0) {
                    // When all reference lines are removed, promote the first line added
                    referenceLine = lines[0].Line;
                }
            }
            else if (lines == null || lines.Count == 0) {
                // When there are no reference lines left, allow the next line added to become the reference
                referenceLine = null;
            }
            else if (!lines.Any(p => Equals(p.Line, referenceLine))) {
                // When the reference line is removed, promote the first line added
                referenceLine = lines[0].Line;
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e) {
            RemoveLines();
        }

        private void gridSelected_DelKeyPressed(object sender, EventArgs e) {
            RemoveLines();
        }

        private void buttonClear_Click(object sender, EventArgs e) {
            IList<RelatedLinePair> selectedLines = gridSelected.Items as IList<RelatedLinePair>;
            // Asks only when there are rows, with No as the default button.
            if (selectedLines != null && selectedLines.Count > 0 &&
                MessageBox.Show(this, "Remove all of the selected lines ?", "Confirm clear", 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) ==
                        DialogResult.Yes) {
                // Requested to clear all of the selected lines
                if (mode == DisplayMode.ReplaceLines) {
                    // In replace lines mode, remove all selected lines
                    IList<RelatedLinePair> selectedLinesList = gridSelected.Items as IList<RelatedLinePair>;
                    if (selectedLinesList != null && selectedLinesList.Count > 0) {
                        // A copy is passed because ManuallyRemoveLines removes the given rows from
                        // this same list.
                        ManuallyRemoveLines(selectedLinesList.ToList());
                    }
                }
                else if (ParentController != null) {
                    // EditLines removes every displayed line and also clears the pinned features.
                    _parentController.RemoveLines(Unwrap(selectedLines));
                    _parentController.PinnedFeatures = new IItemHighlight[0];
                }
            }
        }

        /// <summary>
        /// Shared by the Remove button and the Delete key in the selected grid.
        /// </summary>
        private void RemoveLines() {

            IList<RelatedLinePair> selectedLines = gridSelected.GetSelectedItems<RelatedLinePair>();
            if (selectedLines != null && selectedLines.Count > 0) {
                if (mode == DisplayMode.EditLines) {
                    _parentController?.RemoveLines( Unwrap(selectedLines));
                }
                else {
                    ManuallyRemoveLines(selectedLines);
                }
            }

            ToggleButtons();
        }

        private void ManuallyRemoveLines(ICollection<RelatedLinePair> selectedLines = null) {
            // Null means use the selected grid's current selection; nothing selected means nothing
            // to do.
            if (selectedLines == null) {
                selectedLines = gridSelected.GetSelectedItems<RelatedLinePair>();
                if (selectedLines == null) {
                    return;
                }
            }
            // Rows are returned to the available list, then removed from the selected list, then
            // the reference is re-checked.
            GetAvailableLines().AddRange(selectedLines);
            (gridSelected.Items as IList<RelatedLinePair>).RemoveRange(selectedLines);
            AutoUpdateReference();
            ManuallyUpdateSelectedLines();
        }

        /// <summary> We've manually manipulated the available lines grid during replace lines mode,
        /// implement a manual update to the grids and other elements
        /// </summary>
        private void ManuallyUpdateAvailableLines() {
            // Refreshes both grids after a local move, clears the available selection and redraws
            // the dot plot.
            using (gridAvailable.PerformUpdate()) {
                gridAvailable.RefreshDataSource();
                gridAvailable.SelectNone();
            }
            gridSelected.RefreshDataSource();
            UpdateDotPlot();
        }

        /// <summary> We've manually manipulated the selected lines grid during replace lines mode,
        /// implement a manual update to the grids and other elements
        /// </summary>
        private void ManuallyUpdateSelectedLines() {
            // Same as ManuallyUpdateAvailableLines, but clears the selection in the selected grid
            // instead.
            gridAvailable.RefreshDataSource();
            using (gridSelected.PerformUpdate()) {
                gridSelected.RefreshDataSource();
                gridSelected.SelectNone();
            }
            UpdateDotPlot();
        }

        private void buttonOk_Click(object sender, EventArgs e) {
            // In EditLines Ok is hidden and this only closes; in ReplaceLines confirmation is
            // asked only if the view already shows lines, defaulting to No.
            if (mode == DisplayMode.ReplaceLines && ParentController != null) {
                // Make sure the selection state is sound
                if (_parentController.DisplayedLines?.Count > 0 && MessageBox.Show(this,
                        "These maps will replace your current selection in the MultiMap view; proceed ?", "Confirm replacement",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) !=
                        DialogResult.Yes) {
                    return;
                }
                // Finalize set of replacement lines
                var lines = gridSelected.Items as IList<RelatedLinePair>;

                // Passes referenceLine, possibly changed by AutoUpdateReference, with every
                // selected line including the reference itself.
                _parentController.ReplaceLines(referenceLine, Unwrap(lines));

                AutoEnableConnectors();

                // Highlight target feature
                if (targetFeature != null) {
                    _parentController.PinnedFeatures = new[] {targetFeature};
                }
                // Restore target region zoom or target line zoom
                if (zoomInfo != null && zoomInfo.IsValid) {
                    // Zooms only when zoom info was given and reports itself valid.
                    zoomInfo.Stage.ZoomLineIntoRegion(zoomInfo.Line, zoomInfo.ZoomRegion);
                }
            }

            // The close handler is invoked after Close, with the same result.
            DialogResult = DialogResult.OK;
            Close();
            formClosedHandler?.Invoke(this, DialogResult);
        }

        /// <summary>
        /// Discards local edits; only the result and the close handler are reported.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
            formClosedHandler?.Invoke(this, DialogResult);
        }

        private void checkBoxAutoArrange_CheckedChanged(object sender, EventArgs e) {
            // Ignored while no Stage has been provided.
            if (Stage != null) {
                Stage.AutoArrangeOnLineEdit = checkBoxAutoArrange.Checked;
            }
        }

        private void SelectLinesForm_FormClosing(object sender, FormClosingEventArgs e) {
            // The tree model is disposed before saving GUI state, and the dot plot is released as
            // the form closes.
            DisposeTreeModel();
            GuiState.SaveState(this);
            multiPlot?.Dispose();
        }

        /// <summary> Since we store state in the model, we need to deterministically
        /// release it.  The form never releases the tree model, because it
        /// doesn't own it (see ParentController property)
        /// </summary>
        private void DisposeTreeModel() {
            // A failure is logged, not rethrown, so closing goes on.
            try {
                (mapSetTreeControl.Model as MultiMapTreeModel)?.Dispose();
            } catch (Exception ex) {
                SessionLogger.LogExceptionAsync(Logger, ex,
                        "Error saving recently used map sets on the MultiMap tab: " + ex.FullMessage());
            }
        }

        /// <summary> Wrap the given IList<IVarietyLines> in IList<RelatedLinePairs>, providing AllLines if it's
        /// available to pick up on feature count and common feature count data
        /// </summary>
        private IList<RelatedLinePair> Wrap(IEnumerable<IVarietyLine> lines) {
            // Null in gives null out; in ReplaceLines with loaded data, loaded pairs are reused so
            // counts carry over, otherwise each line gets a fresh pair.
            if (lines == null) {
                return null;
            }
            if (mode == DisplayMode.ReplaceLines && AllAvailableLines != null) {
                // Use newer copy of lines if available
                var resolvedLines = new List<RelatedLinePair>();
                foreach (IVarietyLine line in lines) {
                    if (!AllAvailableLines.TryGetValue(line.LineId, out RelatedLinePair rlp)) {
                        rlp = new RelatedLinePair { Line = line };
                    }
                    resolvedLines.Add(rlp);
                }
                return resolvedLines;
            }

            return lines.Select(line => new RelatedLinePair { Line = line }).ToList();
        }

        /// <summary>
        /// Keeps the order of the pairs; null in gives null out.
        /// </summary>
        internal static IList<IVarietyLine> Unwrap(IEnumerable<RelatedLinePair> lines) {
            return lines?.Select(line => line.Line).ToList();
        }

        private void gridAvailable_SelectionChanged(object sender, EventArgs e) {
            ToggleButtons();
        }

        private void gridSelected_SelectionChanged(object sender, EventArgs e) {
            ToggleButtons();
        }

        private void comboBoxTrackType_SelectedIndexChanged(object sender, EventArgs e) {
            // With no tree model yet, as during construction, the change only updates the
            // dropdown.
            if (!(mapSetTreeControl.Model is MultiMapTreeModel model)) {
                return;
            }
            TrackType newTrackType = SelectedTrackType;
            if (newTrackType == model.TrackType) {
                return;
            }
            model.TrackType = newTrackType;
            // Switching the type invalidates the set selection, the available lines and the
            // selected grid; the tree is rebuilt and its recently used node selected, which may
            // start a new load through MapSetSelected.
            model.SelectedMapSetId = selectedMapSetId = NumId.INVALID_ID;
            ClearAvailableLines();
            gridSelected.Items = null;
            mapSetTreeControl.PopulateTree(true);
            mapSetTreeControl.ExpandRecentlyUsedNode();
            mapSetTreeControl.SelectRecentlyUsedNode();
            SetColumnHeaders();
        }
        #endregion

        /// <summary>
        /// Add needs a selected available row, Remove a selected row, and Clear any rows at all;
        /// each also needs its grid enabled.
        /// </summary>
        private void ToggleButtons() {
            bool hasAvailableSelection = gridAvailable.GetFirstSelectedItem<RelatedLinePair>() != null;
            bool hasSelectedSelection = gridSelected.GetFirstSelectedItem<RelatedLinePair>() != null;
            bool hasAnyItemsSelected = gridSelected.Items is IList<RelatedLinePair> rlps && rlps.Count > 0;
            
            buttonAdd.Enabled = hasAvailableSelection && gridAvailable.Enabled;
            buttonRemove.Enabled = hasSelectedSelection && gridSelected.Enabled;
            buttonClear.Enabled = hasAnyItemsSelected && gridSelected.Enabled;
        }

        #region Dot plot
        private void RefreshMatrix() {
            bool dotPlotVisible = ShowMatrix;
        }

        private void splitterMatrix_SplitGroupPanelCollapsed(object sender, SplitGroupPanelCollapsedEventArgs e) {
            RefreshMatrix();
        }
        #endregion

        #region State persistence

        /// <summary>
        /// Saves the track type as its enum name, which RestoreControlState parses back.
        /// </summary>
        public bool CollectControlState(out object state) {
            // Save controls
            state = SelectedTrackType.ToString();
            return true;
        }

        /// <summary>
        /// Ignored in ReplaceLines, where the reference line fixes the track type; strings that do
        /// not parse as a TrackType are ignored.
        /// </summary>
        public void RestoreControlState(object state) {
            if (mode == DisplayMode.ReplaceLines) {
                return;
            }
            if (state is string trackTypeString && Enum.TryParse(trackTypeString, out TrackType trackType)) {
                SelectedTrackType = trackType;
            }
        }
        #endregion
    }
}
