/*
 * Runs a marker keyword search with optional filters and shows the hits in a grid. The search
 * field, the map set, map type and marker type selectors and the qualifier checkbox are turned
 * into a MarkerSearchQuery by BuildQuery, which a SearchController runs asynchronously. Results
 * come back through UpdateResults or DisplaySearchResult, which fill the grid and set the filter
 * controls to match the query. Initialize must be called with a map stage before use: it adds the
 * "Any" entries and starts a background metadata load, and the controls stay disabled until that
 * load completes. Selected hits can be shown on a map, opened in a details form, copied or
 * exported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;
using NorveRel.Common;
using NorveRel.Export;
using NorveRel.Highlight;
using NorveRel.Marker;
using NorveRel.QtlModels;
using NorveRel.Search;
using NorveRel.Session;
using TorleNex.Common;
using TorleNex.ErrorMessageController;
using DevExpress.XtraEditors;
using Garvanor.Common;
using Garvanor.Forms;
using Garvanor.Forms.Export;
using Garvanor.IoC;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;

namespace Garvanor.Controls.Search
{
    public partial class MarkerSearchControl : XtraUserControl, ISearchResultView
    {
        /// <summary>
        /// Display text of the placeholder entries added in Initialize; the designer also uses it
        /// as the map set selector's empty text.
        /// </summary>
        public const string Any = "Any";
        /// <summary>
        /// Loads the map and marker type metadata off the UI path; its busy callback drives the
        /// search field and list spinners.
        /// </summary>
        private readonly SingleTaskExecutor<PerformanceTracker, MarkerSearchInitResult> initExecutor;
        /// <summary>
        /// True from construction until the metadata load completes; while it is set, filter change
        /// handlers do not start a search.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Started in the constructor, then ended and cleared in Initialize, so it measures
        /// construction through initialization.
        /// </summary>
        private PerformanceTracker loadTracker;
        private readonly SearchController<MarkerSearchControl> searchController;
        private readonly ErrorMessageController errorMessageController;
        /// <summary>
        /// Keyword text of the last logged successful search, so a user event is logged only when
        /// the keywords change.
        /// </summary>
        private string lastKeyword;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ISessionLogger Logger { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ISearchMetadataDao SearchMetadataDao { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ISearchDao SearchDao { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IMarkerDao MarkerDao { get; set; }

        /// <summary>
        /// Set only by Initialize; selection changes, map display and the details forms all
        /// dereference it.
        /// </summary>
        private IMapStage MapStage { get; set; }
        /// <summary>
        /// When false, filter changes do not trigger a search; code that sets filters
        /// programmatically turns it off temporarily and then restores it.
        /// </summary>
        public bool AutoSearch { get; set; }

        private readonly List<IDropdownItem> mapSets = new List<IDropdownItem>();

        private readonly List<IDropdownItem> organisms = new List<IDropdownItem>();

        /// <summary>
        /// Initialize adds an "Any" entry before starting the load, and the load's completion
        /// appends the loaded types after it.
        /// </summary>
        private readonly List<IDropdownItem> mapTypes = new List<IDropdownItem>();

        private readonly List<IDropdownItem> markerTypes = new List<IDropdownItem>();

        public string HelpAnchor => "MarkerSearch.html";

        public MarkerSearchControl()
        {
            InitializeComponent();
            // Errors are reported through the hyperlink label; Fields defines the columns shown in
            // the error details form.
            errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true)
            {
                FormTitle = "Marker Search Error",
                Fields = new FieldList
                {
                    new FieldInfo("Severity", "Severity", typeof(ErrorSeverity), true, null),
                    new FieldInfo("Message", "Message", typeof(string), true, null),
                    new FieldInfo("FullMessage", "Full Message", typeof(string), true, null),
                    new FieldInfo("ExceptionType", "Type", typeof(Type), true, null),
                    new FieldInfo("Description", "Description", typeof(string), true, null),
                }
            };

            // Outside the designer, dependencies are injected and the load timer starts; MarkerDao
            // is then fetched explicitly from the container.
            if (!GuiUtils.IsDesignMode(this))
            {
                Hades.AutoWire(this);
                loadTracker = SessionLogger.TrackPerformance(Logger, GetType().Name, "Load");
                MarkerDao = Hades.Get<IMarkerDao>();
            }

            AutoSearch = true;
            loading = true;
            // Everything stays disabled until initExecutor_complete enables it.
            EnableControls(false);

            initExecutor = new SingleTaskExecutor<PerformanceTracker, MarkerSearchInitResult>(initExecutor_execute, initExecutor_complete,
                b =>
                {
                    searchField.Busy = b;
                    listSelectionMarkerType.SpinnerVisible = b;
                    listSelectionMapType.SpinnerVisible = b;
                }, this);

            // The controller calls BuildQuery with this control to produce each query and runs
            // searches asynchronously.
            searchController = new SearchController<MarkerSearchControl>(this, BuildQuery, searchField, true, "MarkerSearchControl.Search");
        }

        /// <summary>
        /// Runs in the executor; the tracker is passed through only so the completion step can end
        /// it.
        /// </summary>
        private MarkerSearchInitResult initExecutor_execute(PerformanceTracker tracker)
        {
            return SearchMetadataDao.LoadMarkerSearch();
        }

        /// <summary>
        /// Appends the loaded types, binds the lists and sets their default to "", which is the
        /// value of the "Any" entries, then clears loading, enables the controls and ends the
        /// tracker started in Initialize.
        /// </summary>
        private void initExecutor_complete(PerformanceTracker tracker, MarkerSearchInitResult result)
        {
            mapTypes.AddRange(result.MapTypes.Cast<IDropdownItem>());
            markerTypes.AddRange(result.MarkerTypes.Cast<IDropdownItem>());

            listSelectionMarkerType.Items = markerTypes;
            listSelectionMarkerType.DefaultValue = "";

            listSelectionMapType.Items = mapTypes;
            listSelectionMapType.DefaultValue = "";

            loading = false;
            EnableControls(true);
            SessionLogger.EndTrackPerformance(Logger, tracker);
        }

        private void MarkerSearchControl_Load(object sender, EventArgs e)
        {
            // Grid rows are MarkerSearchHit objects; the DisplayName column is a link, and
            // clicking it raises grid_CellLinkClicked.
            grid.DataSource.ItemType = typeof(MarkerSearchHit);

            FieldList fields = new FieldList
            {
                new FieldInfo("Organism", "Organism", typeof(string), true, null),
                new FieldInfo("MapSetName", "Map Set", typeof(string), true, null),
                new FieldInfo("MapName", "Map", typeof(string), true, null),
                new FieldInfo("TrackName", "Track", typeof(string), true, null),
                new FieldInfo("TrackIdString", "Track Id", typeof(string), false, null),
                new FieldInfo("DisplayName", "Name", typeof(string), true, null) {IsLink = true},
                new FieldInfo("Type", "Type", typeof(string), true, null),
                new FieldInfo("TrackType", "Track Type", typeof(string), true, null),
                new FieldInfo("DisplayStart", "Start", typeof(double?), true, null),
                new FieldInfo("DisplayEnd", "End", typeof(double?), true, null),
                new FieldInfo("DistanceUnit", "Unit", typeof(string), true, null)
            };

            grid.Fields = fields;
        }

        /// <summary>
        /// Must be called before the control is used: it stores the map stage, disables display and
        /// copy, hides export until there are results, adds "Any" entries and starts the metadata
        /// load.
        /// </summary>
        public void Initialize(MapStage ms)
        {
            if (ms == null)
            {
                throw new ArgumentNullException(nameof(ms));
            }

            MapStage = ms;
            buttonDisplay.Enabled = false;
            buttonDisplayClose.Enabled = false;
            buttonCopy.Enabled = false;
            buttonExportNew.Visible = false;
            organisms.Add(new OrganismItem
            {
                OrganismName = Any,
                OrganismId = NumId.INVALID_ID
            });

            mapTypes.Add(new DropdownItem(Any, ""));
            markerTypes.Add(new DropdownItem(Any, ""));

            listSelectionMarkerType.DefaultValue = "";
            listSelectionMapType.DefaultValue = "";

            initExecutor.Execute(SessionLogger.TrackPerformance(Logger, "MarkerSearchControl", "Init"));

            labelResult.Text = "";
            SessionLogger.EndTrackPerformance(Logger, loadTracker);
            loadTracker = null;
        }

        /// <summary>
        /// Shared ItemsSelected handler for all three selectors.
        /// </summary>
        private void mapSetSelectionControl_ItemsSelected(object sender, EventArgs e)
        {
            if (AutoSearch && !loading)
            {
                Search();
            }
        }

        private void Search()
        {
            searchController.SearchAsync();
        }

        /// <summary>
        /// Returns null when there are no keywords (a null or empty list); otherwise the query
        /// carries the keyword text and array together with the current selections and the
        /// qualifier flag.
        /// </summary>
        private SearchQuery BuildQuery(MarkerSearchControl arg)
        {
            IList<string> list = searchField.Keywords;
            return list == null || list.Count < 1
                ? null
                : new MarkerSearchQuery
                {
                    Topic = SearchTopic.KEYWORD,
                    Keywords = searchField.KeywordsText,
                    KeywordsArray = searchField.Keywords.ToArray(),
                    MapSetIds = mapSetSelectionControl.GetSelectedMapSetIds(),
                    MapTypes = listSelectionMapType.GetSelectedValues<string>(),
                    MarkerTypes = listSelectionMarkerType.GetSelectedValues<string>(),
                    SearchQualifiers = checkBoxSearchQual.Checked
                };
        }

        public void DisplaySearchCancelled()
        {
            grid.Items = new List<MarkerSearchHit>();
            labelResult.Text = "Search cancelled...";
        }

        /// <summary>
        /// For a successful and valid result, this binds the hits and enables copy and export only
        /// when there is at least one hit. It formats the result label against
        /// MarkerSearchDb.MAX_ROWS and sets the filter controls to match the query. Any other
        /// result only adds its error details, if there are any.
        /// </summary>
        public void UpdateResults(ISearchResult result)
        {
            MarkerSearchQuery markerSearchQuery;

            // A query whose IsValid is anything but true takes the error branch.
            if (result.Success && result.Query.IsValid == true)
            {
                // Repeating a search with the same keyword text does not log a second user event.
                if (lastKeyword != searchField.KeywordsText)
                {
                    lastKeyword = searchField.KeywordsText;
                    SessionLogger.LogUserEventAsync(Logger, UserEventType.SEARCH_MARKER, lastKeyword);
                }

                IList sb = result.Hits;
                grid.Items = sb;
                buttonCopy.Enabled = sb != null && sb.Count > 0;
                buttonExportNew.Visible = buttonCopy.Enabled;
                SearchControlUtils.AutoFitColumns(grid);

                labelResult.Text = SearchControlUtils.FormatResultsLabel(result, MarkerSearchDb.MAX_ROWS);

                if ((markerSearchQuery = (result.Query as MarkerSearchQuery)) != null)
                {
                    // AutoSearch is off while the filters are set from the query, so setting them
                    // does not start another search.
                    bool ser = AutoSearch;
                    AutoSearch = false;

                    mapSetSelectionControl.SelectMapSets(markerSearchQuery.MapSetIds);
                    listSelectionMapType.SelectValues(markerSearchQuery.MapTypes);
                    listSelectionMarkerType.SelectValues(markerSearchQuery.MarkerTypes);
                    checkBoxSearchQual.Checked = markerSearchQuery.SearchQualifiers;

                    AutoSearch = ser;
                }
                return;
            }

            if (result.ErrorDetails != null)
            {
                errorMessageController.AddErrors(result.ErrorDetails);
            }
        }

        /// <summary>
        /// Accepts only successful results for marker queries; a null result gives false.
        /// </summary>
        public bool CanDisplaySearchResult(ISearchResult result)
        {
            return result != null && result.Success && CanSearchSubject(result.Query.Subject);
        }

        public bool CanSearchSubject(SearchSubject subject)
        {
            return subject == SearchSubject.MARKER;
        }

        /// <summary>
        /// Loads the keywords and filters from an existing result without searching, then shows it
        /// through UpdateResults, which sets the filters again; it always returns true.
        /// </summary>
        public bool DisplaySearchResult(ISearchResult result)
        {
            searchField.Keywords = result.Query.KeywordsArray;

            MarkerSearchQuery markerSearchQuery;
            if ((markerSearchQuery = (result.Query as MarkerSearchQuery)) != null)
            {
                bool serq = AutoSearch;
                AutoSearch = false;

                mapSetSelectionControl.SelectMapSets(markerSearchQuery.MapSetIds);
                listSelectionMapType.SelectValues(markerSearchQuery.MapTypes);
                listSelectionMarkerType.SelectValues(markerSearchQuery.MarkerTypes);
                checkBoxSearchQual.Checked = markerSearchQuery.SearchQualifiers;

                AutoSearch = serq;
            }

            UpdateResults(result);
            return true;
        }

        /// <summary>
        /// The grid spinner is the busy state; setting it disables the controls and blanks the
        /// result label until results arrive.
        /// </summary>
        public bool Busy
        {
            get => grid.SpinnerVisible;
            set
            {
                grid.SpinnerVisible = value;
                EnableControls(!value);
                if (value)
                {
                    labelResult.Text = "";
                }
            }
        }

        /// <summary>
        /// Requires hit.MapId to be set, which grid_SelectionChanged checks before it enables the
        /// display buttons. The hit is highlighted on its map and its track is unhidden. A missing
        /// End falls back to Start, so Start 5 with End null gives the interval 5..5.
        /// </summary>
        private void DisplayMap(MarkerSearchHit hit)
        {
            MapItem mapItem = new MapItem(hit.MapId.Value, hit.MapName)
            {
                MapSet = new MapSetItem
                {
                    MapSetId = hit.MapSetId ?? NumId.INVALID_ID,
                    DisplayName = hit.MapSetName,
                    DistanceUnit = hit.DistanceUnit
                }
            };
            ShowMapInfo showMapInfo = new ShowMapInfo(mapItem);
            List<IItemHighlight> highlights = new List<IItemHighlight>();
            highlights.Add(new MarkerInfo(hit.Id)
            {
                MappingId = hit.MappingId,
                Location = hit.Start != null ? new IntervalD(hit.Start.Value, hit.End.GetValueOrDefault(hit.Start.Value)) : null,
                TrackId = hit.TrackId
            });
            showMapInfo.SelectedItems = highlights;

            if (hit.TrackId != null)
            {
                showMapInfo.TracksToUnhide = new List<NumId> { hit.TrackId.Value };
            }

            MapStage.ShowMap(showMapInfo);
        }

        /// <summary>
        /// Copy and export depend on whether the grid holds any items, not on the flag; e.g. an
        /// empty grid keeps copy disabled even when enabled is true.
        /// </summary>
        private void EnableControls(bool enabled)
        {
            groupBoxOptions.Enabled = enabled;
            groupBoxResult.Enabled = enabled;
            buttonDisplay.Enabled = enabled;
            buttonDisplayClose.Enabled = enabled;
            buttonCopy.Enabled = grid.Items is ICollection c && c.Count > 0;
            buttonExportNew.Visible = buttonCopy.Enabled;
            searchField.Busy = !enabled;
        }

        private IEnumerable<MarkerSearchHit> GetSelectedSearchHit()
        {
            return grid.GetSelectedItems<MarkerSearchHit>();
        }

        /// <summary>
        /// AutoSearch is suspended so the four resets do not each start a search; the finally block
        /// restores it and runs a single search if it is on.
        /// </summary>
        private void buttonClear_Click(object sender, EventArgs e)
        {
            bool ser = AutoSearch;
            AutoSearch = false;
            try
            {
                mapSetSelectionControl.ClearSelection();
                listSelectionMapType.ClearSelection();
                listSelectionMarkerType.ClearSelection();
                checkBoxSearchQual.Checked = false;
            }
            finally
            {
                AutoSearch = ser;
                if (AutoSearch)
                {
                    Search();
                }
            }
        }

        private void buttonDisplay_Click(object sender, EventArgs e)
        {
            DisplaySingleMap();
        }

        private void DisplaySingleMap()
        {
            MarkerSearchHit hit = SearchControlUtils.GetSingleSelectedHit<MarkerSearchHit>(grid);
            if (hit != null)
            {
                DisplayMap(hit);
            }
        }

        /// <summary>
        /// Cytoband hits load their Giemsa stain and truncate their positions to int, with missing
        /// values becoming 0; all other hits open the marker details form. The owner falls back
        /// from the main form to the parent form and then to this control.
        /// </summary>
        private void grid_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
        {
            MarkerSearchHit hit = e.RowItem as MarkerSearchHit;
            if (hit == null) return;
            Control cntl = MainForm.MainFormInstance ?? (Control)ParentForm ?? this;

            if (hit.Type == "Cytoband")
            {
                string giemsaType = MarkerDao.GetGiemsaStainFromMarkerId(hit.Id);
                int start = (int)(hit.DisplayStart ?? 0);
                int stop = (int)(hit.DisplayEnd ?? 0);
                NumId mapId = hit.MapId ?? NumId.INVALID_ID;
                NumId mapping = hit.MappingId ?? NumId.INVALID_ID;

                CytobandDetailsForm.ShowForm(
                    new Cytoband(
                        organismName: hit.OrganismName,
                        markerId: hit.Id,
                        markerName: hit.Name, fullName: hit.Name, start: start, end: stop,
                        gieStainString: giemsaType, mappingId: mapping),
                    mapSetName: hit.MapSetName, mapName: hit.MapName,
                    mapId: mapId, mapStage: MapStage, mustDockToMainForm: true, cntl);
            }
            else
            {
                MarkerDetailsForm.ShowForm(
                    new MarkerDetails { MarkerId = hit.Id, MappingId = hit.MappingId ?? NumId.INVALID_ID, StartPos = hit.Start, EndPos = hit.End, Score = hit.Score, PrimaryName = hit.DisplayName },
                    new MapItem(hit.MapId ?? NumId.INVALID_ID, hit.MapName) { MapSet = new MapSetItem { MapSetId = hit.MapSetId ?? NumId.INVALID_ID, DisplayName = hit.MapSetName, DistanceUnit = hit.DistanceUnit } }, MapStage, cntl);
            }
        }

        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            // Distinct map ids of the selected hits, ignoring hits with no map.
            IEnumerable<NumId> mapIds = GetSelectedSearchHit().Where(h => h.MapId.HasValue).Select(h => h.MapId.Value).Distinct();
            bool canDisplayMap = MapStage.CanShowMaps(mapIds);
            // The display buttons are enabled only when the map stage can show the maps, exactly
            // one hit is selected, and that hit has both a map set id and a map id; selecting two
            // hits disables them.
            if (canDisplayMap)
            {
                IList<MarkerSearchHit> hits = grid.GetSelectedItems<MarkerSearchHit>();
                if (hits == null || hits.Count != 1)
                {
                    canDisplayMap = false;
                }
                else
                {
                    MarkerSearchHit firstMarker = hits[0];
                    if (firstMarker == null)
                    {
                        canDisplayMap = false;
                    }
                    else
                    {
                        canDisplayMap = firstMarker.MapSetId != null && firstMarker.MapId != null;
                    }
                }
            }

            buttonDisplay.Enabled = canDisplayMap;
            buttonDisplayClose.Enabled = canDisplayMap;
        }

        private void checkBoxSearchQual_CheckedChanged(object sender, EventArgs e)
        {
            if (AutoSearch && !loading)
            {
                Search();
            }
        }

        /// <summary>
        /// Shows the selected map first, then closes the hosting form if there is one.
        /// </summary>
        private void buttonDisplayClose_Click(object sender, EventArgs e)
        {
            DisplaySingleMap();
            if (ParentForm != null) ParentForm.Close();
        }

        private void buttonCopy_Click(object sender, EventArgs e)
        {
            SearchControlUtils.CopyToClipboard(grid);
        }

        private void buttonChooseColumns_Click(object sender, EventArgs e)
        {
            grid.ShowColumnChooserPopup();
        }

        private void buttonExportNew_Click(object sender, EventArgs e)
        {
            // The export runs only if the license session check passes; the grid must hold an
            // IList<MarkerSearchHit>, otherwise this throws.
            if (!LicenseUtils.CheckLicenseSession()) return;
            if (!(grid.Items is IList<MarkerSearchHit> searchHits))
                throw new InvalidOperationException("Expected a list of MarkerSearchHit objects.");

            ICollection<ResolvedExportElement> markerElements = ExportUtils.BuildResolvedMarkerElements(searchHits);
            ExportFormLauncher launcher = Hades.Get<ExportFormLauncher>();
            launcher.Show(new Dictionary<SubjectTypes, ICollection<ResolvedExportElement>> { { SubjectTypes.MARKER, markerElements } });
        }
    }
}
