/*
 * Lists the tracks connected to one parent track, grouped by map set and then by map with
 * connector counts, and previews the synteny of a chosen map against the parent. Each time the
 * form is shown, the Shown handler clears state and runs the connected-tracks executor. Its work
 * function gathers counts into per-map-set rows, and its completion callback rebuilds the map set
 * tree and the title. Choosing a map set fills the grid, and if names are still missing a second
 * executor fetches them and redraws. Choosing a grid row feeds the synteny controller, and the
 * buttons open the map on the stage or start multi-map selection. The handlers share loadedResult,
 * parentTrack, parentMap, selectedCompatibleMaps and selectedPlotCell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using NorveRel.Plate;
using NorveRel.Plate.Link;
using NorveRel.Session;
using NorveRel.Tree;
using TorleNex.Common;
using TorleNex.DevEx;
using TorleNex.ErrorMessageController;
using TorleNex.Grid;
using TorleNex.MatrixChart;
using DevExpress.XtraEditors;
using JetBrains.Annotations;
using Garvanor.Controls;
using Garvanor.Controls.MultiMap;
using MultiMapUtils = Garvanor.Controls.MultiMap.MultiMapUtils;
using Garvanor.Controls.Stage;
using Garvanor.IoC;

namespace Garvanor.Forms.Synteny {

    /// <summary>
    /// Dialog with a map set tree on the left, a grid of connected maps above a synteny plot on the
    /// right, and buttons to display a map or open the selection in multi-map.
    /// </summary>
    [Description("Displays the new-style Find Synteny form, with a built")]
    public class FindSyntenyFormEx : XtraForm {

        /// <summary>
        /// Runs the main load. The key is the parent track id, together with any track and map
        /// already at hand.
        /// </summary>
        private readonly SingleTaskExecutor<LoadConnectedTracksArgs, LoadConnectedTracksResult> loadConnectedTracksExecutor;
        /// <summary>
        /// Fetches real map and track names for one map set row that the main load left with
        /// placeholder id strings. The key is the map set id, paired with that row.
        /// </summary>
        private readonly SingleTaskExecutor<KeyValuePair<NumId, MapSetCountRow>, MapSetCountRow> loadMapSetMetadataExecutor;
        private readonly bool isMultiMapEnabled;
        private readonly bool isSyntenyMatrixEnabled;
        /// <summary>
        /// Replaced on every load and set to null in the Shown handler before the new load starts.
        /// Handlers copy it to a local before reading it.
        /// </summary>
        private LoadConnectedTracksResult loadedResult;
        private readonly ErrorMessageController errorMessageController;
        private readonly MultiMapSyntenyController syntenyController;
        private readonly SyntenyMultiPlot multiPlot;
        /// <summary>
        /// Rebuilt on every map set display. It holds the multi-map tracks whose marker kind
        /// matches the parent, and its count decides whether the MultiMap button is enabled.
        /// </summary>
        private readonly IList<IVarietyLine> selectedCompatibleMaps;
        /// <summary>
        /// May come from the first constructor. The load completion overwrites it only when the
        /// loaded track has a non-empty name.
        /// </summary>
        private TrackInfo parentTrack;
        private TrackType parentTrackType;
        /// <summary>
        /// Like parentTrack, this is replaced only by a loaded map with a non-empty map name.
        /// </summary>
        private IMapItem parentMap;
        /// <summary>
        /// The last left-clicked plot cell, or null if that click hit a cell of another kind. It
        /// survives grid selection changes, and DisplayMap reads it to record a track link.
        /// </summary>
        private IRelatedLineCell selectedPlotCell;

        private IContainer components;
        private TableLayoutPanel layoutMain;
        private LabelControl labelTrackName;
        private SimpleButton buttonClose;
        private SplitContainerEx splitterMapSet;
        private CountingMapSetTreeControl mapSetTree;
        private SplitContainerEx splitterPlot;
        private GroupControl groupBoxGrid;
        private QuickSearchGridEx gridTracks;
        private TableLayoutPanel layoutPlot;
        private MultiPlotControl multiPlotControl;
        private SimpleButton buttonDisplay;
        private SimpleButton buttonDisplayClose;
        private HyperlinkLabelControl labelError;
        private MultiMapProgressControl multiMapProgressControl;
        private SimpleButton buttonMultiMap;
        private SimpleButton buttonMatrix;

        /// <summary>
        /// The constructor returns before Hades.AutoWire(this) in design mode, so nothing in this
        /// code assigns the injected properties there.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] [UsedImplicitly]
        public MultiMapStore MultiMapStore { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] [UsedImplicitly]
        public PlateStore PlateStore { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] [UsedImplicitly]
        public TreeStore TreeStore { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] [UsedImplicitly]
        public PlateLinkManager PlateLinkManager { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] [UsedImplicitly]
        public ISessionLogger SessionLogger { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] [UsedImplicitly]
        public IMapStage MapStage { get; set; }

        /// <summary>
        /// DisplayMap returns early when MapStage is null, and buttonMultiMap_Click returns early
        /// when SelectLinesFormLauncher is null. The load function uses MultiMapStore, PlateStore,
        /// TreeStore and SessionLogger directly.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] [UsedImplicitly]
        public SelectLinesFormLauncher SelectLinesFormLauncher { get; set; }

        /// <summary>
        /// Set once in the constructor. It keys the load and serves as the parent line in the
        /// synteny preview and as the multi-map target.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public NumId ParentTrackId { get; private set; }

        /// <summary>
        /// For a track and map already at hand: the loader reuses them instead of reading them
        /// again.
        /// </summary>
        public FindSyntenyFormEx([NotNull] TrackInfo parentTrack, [CanBeNull] IMapItem parentMap)
            : this(parentTrack.TrackId ?? NumId.INVALID_ID) {
            // The chained constructor has already created the controls and executors by this
            // point. These two fields are read only when the Shown handler starts the load.
            this.parentTrack = parentTrack;
            this.parentMap = parentMap;
        }

        /// <summary>
        /// Order matters here: InitializeComponent must create the controls before the plot, the
        /// error controller and the synteny controller can wrap them. The design-mode return must
        /// come before anything that needs injected services.
        /// </summary>
        public FindSyntenyFormEx(NumId parentTrackId) {
            InitializeComponent();
            ParentTrackId = parentTrackId;

            mapSetTree.RecentlyUsedNodeName = null;
            mapSetTree.ShowExternalDataNode = false;

            errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(labelError), this, true);

            selectedCompatibleMaps = new List<IVarietyLine>();

            // The multi-plot wrapper draws no overlay icons, does not stick on click, and reports
            // cell clicks so that the grid can follow the plot.
            multiPlot = new SyntenyMultiPlot(multiPlotControl.MultiPlot, this, "MultiPlot") { RenderOverlayIcons = false };
            multiPlot.MultiPlot.ClickToStick = false;
            multiPlot.MultiPlot.CellMouseClick += multiPlot_CellMouseClick;
            multiPlot.MultiPlot.WidthNormalization = 0.5;
            multiPlotControl.ShowNormBar = false;
            // The controller is auto-wired, detached from the multi-map, and then given the plot
            // and the progress bar as its two views.
            syntenyController = new MultiMapSyntenyController { ParentControl = this, PreferLegacy = true, DisplayMode = MatrixDisplayMode.SingleColumn };
            Hades.AutoWire(syntenyController);
            syntenyController.DetachFromMultiMap();
            syntenyController.AddView(multiPlot);
            syntenyController.AddView(multiMapProgressControl);

            // In the designer, the feature flags stay false and both executors stay null.
            if (GuiUtils.IsDesignMode(this)) { return; }
            Hades.AutoWire(this);

            isMultiMapEnabled = Hades.IsMultiMapEnabled();
            isSyntenyMatrixEnabled = Hades.IsFeatureEnabled("menuFindSyntenyNew", true);

            buttonMultiMap.Visible = isMultiMapEnabled;
            // The Matrix button is always hidden here, whatever isSyntenyMatrixEnabled holds.
            buttonMatrix.Visible = false;

            // Arguments: the work function, the completion callback, the shared error handler, a
            // busy callback that toggles the tree and grid spinners, and the owning form.
            loadConnectedTracksExecutor = new SingleTaskExecutor<LoadConnectedTracksArgs, LoadConnectedTracksResult>(
                trackId => {
                    NumId parentId = trackId.ParentTrackId;
                    PerformanceTracker tracker = SessionLogger.BeginTrack("FindSyntenyFormEx.LoadConnectedTracks", parentId);
                    // A caller's track is reused only when it has a non-empty Name. For example, a
                    // TrackInfo that has an id but an empty name is read again through
                    // PlateStore.LoadTrackInfo.
                    TrackInfo foundParentTrack = (string.IsNullOrEmpty(trackId.ParentTrack?.Name))
                        ? PlateStore.LoadTrackInfo(parentId) : trackId.ParentTrack;
                    // When no parent track can be found, the type falls back to Unknown, and any
                    // track with an empty type later inherits Unknown.
                    TrackType foundParentTrackType = foundParentTrack != null
                        ? TrackTypeFromString(foundParentTrack.TrackType) : TrackType.Unknown;
                    IMapItem foundParentMap;
                    Task<IMapItem> loadParentMapTask = null;
                    // Without a named caller map, the map is looked up by the track's MapId in a
                    // separate task, so the lookup overlaps the connector-count query below. An
                    // invalid MapId starts no task and leaves the map null.
                    if (string.IsNullOrEmpty(trackId.ParentMap?.MapName)) {
                        NumId mapId = foundParentTrack?.MapId ?? NumId.INVALID_ID;
                        loadParentMapTask = mapId.IsValid
                            ? Task.Factory.StartNew<IMapItem>(() => {
                                IList<MapGridViewItem> maps = TreeStore.GetMapsById(new[] { mapId });
                                // A null list from GetMapsById, or an empty one, gives a null
                                // parent map.
                                if (maps == null) { return null; }
                                return maps.FirstOrDefault();
                            })
                            : null;
                        foundParentMap = null;
                    }
                    else {
                        foundParentMap = trackId.ParentMap;
                    }

                    // tracks, and its Names, may be null. All later reads go through ?. so that a
                    // null reply gives an empty row set.
                    MultiConnectedTrackInfo tracks = MultiMapStore.GetConnectorCountByMapSet(
                        foundParentTrack, isMultiMapEnabled);

                    // Rows made by this factory start with IsLoaded true. Each missing map or
                    // track name clears that flag, which later sends the row to the metadata
                    // executor.
                    SafeDictionary<NumId, MapSetCountRow> rows = new SafeDictionary<NumId, MapSetCountRow>(() => new MapSetCountRow { IsLoaded = true });
                    MultiConnectedTrackNameInfo names = tracks?.Names;
                    IMultiMapControllerConfig multiMapConfig = null;
                    if (isMultiMapEnabled) {
                        multiMapConfig = MultiMapStore.LoadMultiMapConfig();
                    }

                    // Each count entry adds its ConnectorCount at three levels. For example,
                    // (setA, map1, X, 5), (setA, map1, Y, 3) and (setA, map2, X, 2) give setA a
                    // total of 10, map1 8 with X=5 and Y=3, and map2 2 with X=2.
                    if (tracks?.ConnectedTracks != null) {
                        foreach (TrackConnectorCountInfo count in tracks.ConnectedTracks) {
                            MapSetCountRow row = rows[count.MapSetId];
                            row.TotalCount += count.ConnectorCount;

                            string mapName;
                            LightMapItem foundLightMap = null;
                            // When the map has no name, its id string stands in for the name and
                            // the row is marked as not loaded.
                            if (names?.Maps.TryGetValue(count.MapId, out foundLightMap) == true) {
                                mapName = foundLightMap.MapName;
                            }
                            else {
                                mapName = count.MapId.ToString();
                                row.IsLoaded = false;
                            }

                            if (!row.MapRows.TryGetValue(count.MapId, out MapCountRow mapRow)) {
                                mapRow = new MapCountRow { MapId = count.MapId, MapName = mapName };
                                row.MapRows[count.MapId] = mapRow;
                            }
                            mapRow.TotalConnectorCount += count.ConnectorCount;

                            string trackName;
                            TrackType trackType;
                            TrackInfo foundTrack = null;
                            if (names?.Tracks.TryGetValue(count.TrackId, out foundTrack) == true) {
                                trackName = foundTrack.Name;
                                // A connected track whose type string is empty takes the parent
                                // track's type.
                                trackType = string.IsNullOrEmpty(foundTrack.TrackType)
                                    ? foundParentTrackType
                                    : TrackTypeFromString(foundTrack.TrackType);
                            }
                            else {
                                trackName = count.TrackId.ToString();
                                trackType = TrackType.Unknown;
                                row.IsLoaded = false;
                            }
                            // Columns are keyed by track name, not by id. Two track ids with the
                            // same name on one map therefore share a column, which keeps the
                            // TrackId of the first one and sums both counts.
                            if (!mapRow.Tracks.TryGetValue(trackName, out MapCountColumn trackCount)) {
                                trackCount = new MapCountColumn { TrackId = count.TrackId, TrackName = trackName, TrackType = trackType, IsMultiMap = false };
                                // IsMultiMap stays false unless the multi-map config was loaded
                                // and the map set record, with its organism name, is present in
                                // names.
                                if (multiMapConfig != null) {
                                    MapSetItem mapSet = null;
                                    if (names?.MapSets?.TryGetValue(count.MapSetId, out mapSet) == true && mapSet != null) {
                                        trackCount.IsMultiMap = multiMapConfig.CanDisplay(mapSet.OrganismName, trackName);
                                    }
                                }
                                mapRow.Tracks[trackName] = trackCount;
                            }
                            trackCount.ConnectorCount += count.ConnectorCount;
                        }
                    }

                    // Prefers the parent track record returned with the connector names. The
                    // loaded record is kept when no entry exists.
                    if (names?.Tracks != null && names.Tracks.TryGetValue(parentId, out TrackInfo namedParentTrack)) {
                        foundParentTrack = namedParentTrack;
                    }

                    // Result blocks until the map lookup finishes. A failed lookup surfaces here
                    // as an AggregateException.
                    if (loadParentMapTask != null) {
                        foundParentMap = loadParentMapTask.Result;
                    }

                    // Multi-map is offered only when the feature is on, the parent map has a map
                    // set and the parent track has a name. A loaded config can still veto the
                    // organism and track pair, while a null config leaves the flag true.
                    bool canShowMultiMap = isMultiMapEnabled && foundParentMap?.MapSet != null && !string.IsNullOrEmpty(foundParentTrack?.Name);
                    if (canShowMultiMap && multiMapConfig != null && !multiMapConfig.CanDisplay(foundParentMap.MapSet.OrganismName, foundParentTrack.Name)) {
                        canShowMultiMap = false;
                    }

                    return new LoadConnectedTracksResult {
                        Rows = rows,
                        ParentTrack = foundParentTrack,
                        ParentMap = foundParentMap,
                        CanShowMultiMap = canShowMultiMap,
                        PerformanceTracker = tracker
                    };
                },
                (trackId, result) => {
                    // The tree is rebuilt even for a null result. The counting model then shows
                    // map sets only where a row has a positive total.
                    mapSetTree.Model = new CountingMapSetTreeModel(MainForm.MainFormInstance.MapSetTreeModel, result?.Rows);

                    loadedResult = result;
                    // Caller-supplied track and map survive a result that lacks names, because
                    // they are replaced only by named values.
                    if (result != null) {
                        if (!string.IsNullOrEmpty(result.ParentTrack?.Name)) {
                            parentTrack = result.ParentTrack;
                            parentTrackType = TrackTypeFromString(result.ParentTrack.TrackType);
                        }
                        if (!string.IsNullOrEmpty(result.ParentMap?.MapName)) {
                            parentMap = result.ParentMap;
                        }
                    }

                    // Example: track T1 on map M of set S gives "Find Synteny: Tracks connected to
                    // T1 on S M".
                    string titleText = FormatFormTitle() ?? "Unknown track";
                    labelTrackName.Text = titleText;
                    Text = @"Find Synteny: " + titleText;

                    SessionLogger.EndTrack(result?.PerformanceTracker);
                },
                HandleLoadError,
                b => {
                    mapSetTree.SpinnerVisible = b;
                    gridTracks.SpinnerVisible = b;
                },
                this) {
                AlwaysExecute = true
            };

            // The work function builds a new row instead of changing the cached one. Counts and
            // IsMultiMap are copied, and names come from the fetched metadata, falling back to the
            // earlier placeholders.
            loadMapSetMetadataExecutor = new SingleTaskExecutor<KeyValuePair<NumId, MapSetCountRow>, MapSetCountRow>(
                a => {
                    MapSetCountRow result = a.Value;

                    // connectedMapIds holds the distinct TrackId values across every map of the
                    // row. It is passed together with the map ids to fetch the names.
                    List<NumId> connectedMapIds = result.MapRows.Values
                        .SelectMany(map => map.Tracks.Values, (map, track) => track.TrackId).Distinct().ToList();
                    MultiConnectedTrackNameInfo names = MultiMapStore.LoadConnectedTrackMetadata(null, result.MapRows.Keys, connectedMapIds, null, true);
                    // A null metadata reply gives a null result, which the completion callback
                    // ignores, so the row stays unloaded.
                    if (names == null) {
                        return null;
                    }

                    MapSetCountRow hydratedResult = new MapSetCountRow {
                        TotalCount = result.TotalCount
                    };
                    foreach (KeyValuePair<NumId, MapCountRow> mapRow in result.MapRows) {
                        MapCountRow hydratedMapRow = new MapCountRow {
                            MapId = mapRow.Value.MapId,
                            TotalConnectorCount = mapRow.Value.TotalConnectorCount
                        };
                        if (names.Maps.TryGetValue(hydratedMapRow.MapId, out LightMapItem lightMap)) {
                            hydratedMapRow.MapName = lightMap.MapName;
                        }
                        else {
                            hydratedMapRow.MapName = mapRow.Value.MapName;
                        }

                        foreach (KeyValuePair<string, MapCountColumn> track in mapRow.Value.Tracks) {
                            MapCountColumn hydratedTrack = new MapCountColumn {
                                TrackId = track.Value.TrackId,
                                ConnectorCount = track.Value.ConnectorCount,
                                IsMultiMap = track.Value.IsMultiMap
                            };
                            if (names.Tracks.TryGetValue(track.Value.TrackId, out TrackInfo info)) {
                                hydratedTrack.TrackName = info.Name;
                                hydratedTrack.TrackType = TrackTypeFromString(info.TrackType);
                            }
                            else {
                                hydratedTrack.TrackName = track.Value.TrackName;
                                hydratedTrack.TrackType = track.Value.TrackType;
                            }
                            // Columns are re-keyed by the resolved name, so a column that was
                            // keyed by an id string gets its real name as the key.
                            hydratedMapRow.Tracks[hydratedTrack.TrackName] = hydratedTrack;
                        }

                        hydratedResult.MapRows[hydratedMapRow.MapId] = hydratedMapRow;
                    }

                    // Setting IsLoaded means that the next display of this map set takes the
                    // loaded branch and does not fetch again.
                    hydratedResult.InitColumns();
                    hydratedResult.IsLoaded = true;
                    return hydratedResult;
                },
                (a, result) => {
                    // The fresh row replaces the cached one in loadedResult. The grid is redrawn
                    // only if the tree still has that map set selected.
                    if (result == null) { return; }
                    loadedResult.Rows[a.Key] = result;
                    DisplaySelectedMapSet(a.Key);
                },
                HandleLoadError,
                b => {
                    gridTracks.SpinnerVisible = b;
                },
                this) {
                AlwaysExecute = true
            };
        }

        /// <summary>
        /// Generic so that it matches the error callback of both executors, whatever their argument
        /// type. The argument itself is ignored.
        /// </summary>
        private void HandleLoadError<T>(T dummy, System.Exception ex) {
            errorMessageController.AddError(ex);
        }

        /// <summary>
        /// Returns null when the parent track has no name. With a name but no map name, the result
        /// is "Tracks connected to T1" only.
        /// </summary>
        private string FormatFormTitle() {
            if (!string.IsNullOrEmpty(parentTrack?.Name)) {
                string titleText = "Tracks connected to " + parentTrack?.Name;
                if (!string.IsNullOrEmpty(parentMap?.MapName)) {
                    titleText += " on " + parentMap.MapSetName + " " + parentMap.MapName;
                }
                return titleText;
            }

            return null;
        }

        /// <summary>
        /// Returns a row only for map set nodes that are present in the current load result. Folder
        /// nodes, a null event and a missing load all give null.
        /// </summary>
        private MapSetCountRow GetSelectedMapSet(MapSetTreeItemSelectedEventArgs e) {
            LoadConnectedTracksResult localLoadedResult = loadedResult;
            if (localLoadedResult?.Rows != null && e?.IsMapSet == true) {
                NumId mapSetId = e.MapSetId;
                MapSetCountRow row = null;
                if (localLoadedResult?.Rows.TryGetValue(mapSetId, out row) == true) { return row; }
            }
            return null;
        }

        private void mapSetTree_MapSetSelected(object sender, MapSetTreeItemSelectedEventArgs e) {
            DisplaySelectedMapSet(e);
        }

        /// <summary>
        /// Always clears the synteny maps and the compatible list first. The grid then gets the two
        /// default columns plus one column per track name, and both end up empty and disabled
        /// unless the row is already loaded.
        /// </summary>
        private void DisplaySelectedMapSet(MapSetTreeItemSelectedEventArgs e) {
            syntenyController.ClearMaps();
            selectedCompatibleMaps.Clear();
            using (gridTracks.PerformUpdate()) {
                gridTracks.Fields.Clear();
                gridTracks.Fields.AddRange(DEFAULT_FIELDS);
                MapSetCountRow mapItem = GetSelectedMapSet(e);
                if (mapItem != null) {
                    if (mapItem.IsLoaded) {
                        mapItem.InitColumns();
                        int trackIdx = 0;
                        // The field path uses the loop index, so the column order follows
                        // OrderedTrackNames. For example, names A and B become columns
                        // TrackColumns[0] "A" and TrackColumns[1] "B".
                        foreach (string trackName in mapItem.OrderedTrackNames) {
                            gridTracks.Fields.Add(new FieldInfo($"TrackColumns[{trackIdx}]", trackName,
                                typeof(int), true) { ValueFormat = "N0" });
                            trackIdx++;
                        }
                        gridTracks.Items = mapItem.MapRows.Values;
                        // A track counts as compatible when it is flagged multi-map and matches
                        // the parent on marker kind. For example, with a marker parent, only
                        // marker tracks that have IsMultiMap set are added.
                        if (parentTrack != null && loadedResult != null && loadedResult.CanShowMultiMap) {
                            bool parentIsMarker = MultiMapUtils.IsMarkerTrack(parentTrackType);
                            foreach (MapCountRow map in mapItem.MapRows.Values) {
                                foreach (KeyValuePair<string, MapCountColumn> trackCheckItf in map.Tracks) {
                                    MapCountColumn track = trackCheckItf.Value;
                                    if (track.IsMultiMap && parentIsMarker == MultiMapUtils.IsMarkerTrack(track.TrackType)) {
                                        selectedCompatibleMaps.Add(new VarietyLine(track.TrackId));
                                    }
                                }
                            }
                        }
                        gridTracks.SortBy(nameof(MapCountRow.TotalConnectorCount), ListSortDirection.Descending);
                        gridTracks.ScrollToTop(true);
                        gridTracks.AutoFitColumns(null, false);
                        // The plot and display buttons are enabled only when the map set has at
                        // least one map.
                        EnableControls(true, mapItem.MapRows.Values?.Count > 0);
                        gridTracks.SpinnerVisible = false;
                        // Returning here skips the clearing below, which applies only to the
                        // unloaded and missing cases.
                        return;
                    }
                    else {
                        // While the names load, the grid is cleared and disabled by the lines
                        // below. The completion callback redraws it later.
                        loadMapSetMetadataExecutor.Execute(new KeyValuePair<NumId, MapSetCountRow>(e.MapSetId, mapItem));
                    }
                }
                else {
                    gridTracks.SpinnerVisible = false;
                }
                gridTracks.Items = null;
                EnableControls(false, false);
            }
        }

        /// <summary>
        /// Used after hydration. It redraws only if the node selected now is the same map set, so a
        /// selection that changed in the meantime is left alone.
        /// </summary>
        private void DisplaySelectedMapSet(NumId mapSetId) {
            MapSetTreeItemSelectedEventArgs e = mapSetTree.SelectedNode;
            if (e.IsMapSet && Equals(e.MapSetId, mapSetId)) {
                DisplaySelectedMapSet(e);
            }
        }

        /// <summary>
        /// Runs the load again on every showing. loadedResult is reset first so that handlers see
        /// no data until the new load completes.
        /// </summary>
        private void SyntenyFormEx_Shown(object sender, System.EventArgs e) {
            errorMessageController.ClearErrors();
            syntenyController.ClearMaps();

            gridTracks.DataSource.ItemType = typeof(MapCountRow);
            loadedResult = null;
            labelTrackName.Text = @"Loading...";
            loadConnectedTracksExecutor.Execute(new LoadConnectedTracksArgs(ParentTrackId, parentTrack, parentMap));
        }

        private void buttonClose_Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Returns the first MapCountRow among the selected grid items, or null when nothing is
        /// selected.
        /// </summary>
        private MapCountRow GetSelectedMapCountRow() {
            IList gridItems = gridTracks.SelectedItems;
            if (gridItems == null) { return null; }
            IEnumerable<MapCountRow> items = gridItems.OfType<MapCountRow>();
            if (items == null) { return null; }
            return items.FirstOrDefault();
        }

        /// <summary>
        /// Builds the preview lines from the selected map's tracks in the map set's column order,
        /// skipping names that this map lacks. For example, columns A, B, C and a map with A and C
        /// give two lines.
        /// </summary>
        private void gridTracks_SelectionChanged(object sender, EventArgs e) {
            MapCountRow track = GetSelectedMapCountRow();
            var localLoadedResult = loadedResult;
            if (track != null && localLoadedResult != null) {
                MapSetCountRow mapSet = GetSelectedMapSet(mapSetTree.SelectedNode);
                if (mapSet != null) {
                    mapSet.InitColumns();
                    List<IVarietyLine> sampleMaps = new List<IVarietyLine>();
                    foreach (string mapName in mapSet.OrderedTrackNames) {
                        if (track.Tracks.TryGetValue(mapName, out MapCountColumn mapInfo)) {
                            sampleMaps.Add(new VarietyLine { LineId = mapInfo.TrackId });
                        }
                    }
                    // The parent is passed by ParentTrackId alone, not by the loaded track record.
                    IVarietyLine parentMap = new VarietyLine { LineId = ParentTrackId };
                    syntenyController.SetMaps(sampleMaps, new[] { parentMap }, true, false, false, false);

                    EnableSubControls(true);
                    return;
                }
            }
            syntenyController.ClearMaps();
            EnableSubControls(false);
        }

        /// <summary>
        /// Disabling the grid also disables the plot, the display buttons and MultiMap. Enabling it
        /// leaves MultiMap dependent on the load result and the compatible list.
        /// </summary>
        private void EnableControls(bool enableGrid, bool enablePlot) {
            if (enableGrid) {
                gridTracks.Enabled = true;
                EnableSubControls(enablePlot);
                buttonMultiMap.Enabled = loadedResult != null && loadedResult.CanShowMultiMap && selectedCompatibleMaps.Count > 0;
            }
            else {
                gridTracks.Enabled = false;
                EnableSubControls(false);
                buttonMultiMap.Enabled = false;
            }
        }

        private void EnableSubControls(bool enabled) {
            buttonDisplay.Enabled = enabled;
            buttonDisplayClose.Enabled = enabled;
            multiPlotControl.Enabled = enabled;
        }

        /// <summary>
        /// Left clicks only. The clicked cell is stored before the row lookup, so it stays
        /// remembered even when no grid row has the same MapId.
        /// </summary>
        private void multiPlot_CellMouseClick(object sender, CellMouseClickEventArgs e) {
            if (e.MouseEventArgs.Button != MouseButtons.Left) { return; }
            selectedPlotCell = e.Cell.Cell as IRelatedLineCell;
            if (selectedPlotCell == null) { return; }
            IList<MapCountRow> gridRows = gridTracks.Items as IList<MapCountRow>;
            int row = gridRows?.IndexOf(r => r.MapId == selectedPlotCell.ReferenceLine.MapId) ?? -1;
            if (row == -1) { return; }
            using (gridTracks.PerformUpdate()) {
                gridTracks.SelectedRowIndexes = new[] { row };
                gridTracks.MakeRowVisible(row);
            }
        }

        /// <summary>
        /// Disposes the controller while the form is closing.
        /// </summary>
        private void FindSyntenyFormEx_FormClosing(object sender, FormClosingEventArgs e) {
            syntenyController?.Dispose();
        }

        private void buttonDisplay_Click(object sender, EventArgs e) {
            DisplayMap();
        }

        private void buttonDisplayClose_Click(object sender, EventArgs e) {
            DisplayMap();
            Close();
        }

        /// <summary>
        /// Returns when there is no stage or no selected row. When a parent track, a parent map and
        /// a clicked cell exist, it records a link between the parent track and the clicked track
        /// and unhides that track on the shown map.
        /// </summary>
        private void DisplayMap() {
            if (MapStage == null) { return; }
            MapCountRow track = GetSelectedMapCountRow();
            if (track == null) { return; }

            NumId selectedTrackId = NumId.INVALID_ID;
            if (parentTrack != null && parentMap != null && selectedPlotCell?.ReferenceLine != null) {
                // The link's second map comes from the clicked cell and falls back to the selected
                // row's map when the cell has none.
                NumId secondaryMapId = selectedPlotCell.ReferenceLine.MapId ?? track.MapId;
                TrackLinkMatrix matrix = new TrackLinkMatrix(parentMap.MapId, secondaryMapId);
                selectedTrackId = selectedPlotCell.ReferenceLine.LineId;
                matrix.SetLinked(new TrackLinkPair(new TrackIdentifier {
                    MapId = parentMap.MapId,
                    MapSetAccession = parentMap.MapSetAccession,
                    TrackName = parentTrack.Name
                }, new TrackIdentifier {
                    MapId = secondaryMapId,
                    TrackName = selectedPlotCell.ReferenceLine.TrackName
                }), true);
                // The preference update is not awaited, and it is skipped when there is no link
                // manager.
                PlateLinkManager?.UpdateLinkPreferencesAsync(matrix);
            }

            // The map shown is always the selected grid row's map, even if the clicked cell named
            // another one.
            ShowMapInfo display = new ShowMapInfo(new MapItem(track.MapId));
            if (selectedTrackId.IsValid) { display.TracksToUnhide = new[] { selectedTrackId }; }
            MapStage.ShowMap(display);
        }

        /// <summary>
        /// The selected lines are the parent plus every track of the selected row, and the full
        /// list holds every track of every row. For example, rows M1 {A, B} and M2 {C} with M1
        /// selected give [parent, A, B] and [A, B, C].
        /// </summary>
        private void buttonMultiMap_Click(object sender, EventArgs e) {
            if (SelectLinesFormLauncher == null) { return; }
            if (loadedResult == null) { return; }
            VarietyLine targetMap = new VarietyLine(ParentTrackId, loadedResult.ParentMap, loadedResult.ParentTrack);
            List<IVarietyLine> selectedLines = new List<IVarietyLine> { targetMap };
            List<IVarietyLine> allMaps = new List<IVarietyLine>();
            if (gridTracks.Items is ICollection<MapCountRow> maps) {
                MapCountRow activeMap = GetSelectedMapCountRow();
                foreach (MapCountRow map in maps) {
                    bool isMapSelected = activeMap != null && Equals(activeMap, map);
                    foreach (KeyValuePair<string, MapCountColumn> track in map.Tracks) {
                        VarietyLine line = new VarietyLine(track.Value.TrackId);
                        allMaps.Add(line);
                        if (isMapSelected) { selectedLines.Add(line); }
                    }
                }
            }
            // The multi-map tab is activated before the launcher is given the lines.
            MainForm.ActivateMultiMapTab();
            SelectLinesFormLauncher.ShowReplacementLines(selectedLines, allMaps, FormatFormTitle(), null, null);
        }

        private void buttonMatrix_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// Disposes designer components and then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a header row with the title and a hidden red error link, over a
        /// splitter with the map set tree on one side and, on the other, the grid above the
        /// progress bar, the plot and the buttons. Display buttons, the grid and the plot start
        /// disabled, and MultiMap and Matrix start hidden.
        /// </summary>
        private void InitializeComponent() {
            layoutMain = new System.Windows.Forms.TableLayoutPanel();
            labelTrackName = new DevExpress.XtraEditors.LabelControl();
            splitterMapSet = new TorleNex.DevEx.SplitContainerEx();
            mapSetTree = new CountingMapSetTreeControl();
            splitterPlot = new TorleNex.DevEx.SplitContainerEx();
            groupBoxGrid = new DevExpress.XtraEditors.GroupControl();
            gridTracks = new TorleNex.Grid.QuickSearchGridEx();
            layoutPlot = new System.Windows.Forms.TableLayoutPanel();
            multiPlotControl = new TorleNex.MatrixChart.MultiPlotControl();
            buttonClose = new DevExpress.XtraEditors.SimpleButton();
            buttonDisplay = new DevExpress.XtraEditors.SimpleButton();
            buttonDisplayClose = new DevExpress.XtraEditors.SimpleButton();
            multiMapProgressControl = new Garvanor.Controls.MultiMap.MultiMapProgressControl();
            buttonMultiMap = new DevExpress.XtraEditors.SimpleButton();
            buttonMatrix = new DevExpress.XtraEditors.SimpleButton();
            labelError = new DevExpress.XtraEditors.HyperlinkLabelControl();
            layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(splitterMapSet)).BeginInit();
            splitterMapSet.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(splitterPlot)).BeginInit();
            splitterPlot.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(groupBoxGrid)).BeginInit();
            groupBoxGrid.SuspendLayout();
            layoutPlot.SuspendLayout();
            SuspendLayout();
            // 
            // layoutMain
            // 
            layoutMain.ColumnCount = 2;
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            layoutMain.Controls.Add(labelTrackName, 0, 0);
            layoutMain.Controls.Add(splitterMapSet, 0, 1);
            layoutMain.Controls.Add(labelError, 1, 0);
            layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            layoutMain.Location = new System.Drawing.Point(0, 0);
            layoutMain.Name = "layoutMain";
            layoutMain.RowCount = 2;
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutMain.Size = new System.Drawing.Size(784, 561);
            layoutMain.TabIndex = 0;
            // 
            // labelTrackName
            // 
            labelTrackName.Location = new System.Drawing.Point(3, 3);
            labelTrackName.Name = "labelTrackName";
            labelTrackName.Size = new System.Drawing.Size(56, 13);
            labelTrackName.TabIndex = 0;
            labelTrackName.Text = "Track Name";
            // 
            // splitterMapSet
            // 
            layoutMain.SetColumnSpan(splitterMapSet, 2);
            splitterMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
            splitterMapSet.Location = new System.Drawing.Point(3, 22);
            splitterMapSet.Name = "splitterMapSet";
            splitterMapSet.Panel1.Controls.Add(mapSetTree);
            splitterMapSet.Panel1.Text = "Panel1";
            splitterMapSet.Panel2.Controls.Add(splitterPlot);
            splitterMapSet.Panel2.Text = "Panel2";
            splitterMapSet.Size = new System.Drawing.Size(778, 536);
            splitterMapSet.SplitterPosition = 233;
            splitterMapSet.TabIndex = 2;
            splitterMapSet.Text = "Map Set";
            // 
            // mapSetTree
            // 
            mapSetTree.AllowRecursiveNodeChecking = false;
            mapSetTree.Dock = System.Windows.Forms.DockStyle.Fill;
            mapSetTree.Location = new System.Drawing.Point(0, 0);
            mapSetTree.Name = "mapSetTree";
            mapSetTree.ShowCheckboxes = false;
            mapSetTree.Size = new System.Drawing.Size(233, 536);
            mapSetTree.TabIndex = 0;
            mapSetTree.MapSetSelected += new System.EventHandler<NorveRel.Tree.MapSetTreeItemSelectedEventArgs>(mapSetTree_MapSetSelected);
            // 
            // splitterPlot
            // 
            splitterPlot.Dock = System.Windows.Forms.DockStyle.Fill;
            splitterPlot.Horizontal = false;
            splitterPlot.Location = new System.Drawing.Point(0, 0);
            splitterPlot.Margin = new System.Windows.Forms.Padding(0);
            splitterPlot.Name = "splitterPlot";
            splitterPlot.Panel1.Controls.Add(groupBoxGrid);
            splitterPlot.Panel1.Text = "Panel1";
            splitterPlot.Panel2.Controls.Add(layoutPlot);
            splitterPlot.Panel2.Text = "Panel2";
            splitterPlot.Size = new System.Drawing.Size(540, 536);
            splitterPlot.SplitterPosition = 213;
            splitterPlot.TabIndex = 0;
            splitterPlot.Text = "Maps";
            // 
            // groupBoxGrid
            // 
            groupBoxGrid.Controls.Add(gridTracks);
            groupBoxGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            groupBoxGrid.Location = new System.Drawing.Point(0, 0);
            groupBoxGrid.Name = "groupBoxGrid";
            groupBoxGrid.Size = new System.Drawing.Size(540, 213);
            groupBoxGrid.TabIndex = 1;
            groupBoxGrid.Text = "Connected Tracks";
            // 
            // gridTracks
            // 
            gridTracks.AutoFitColumnsOnFieldChange = false;
            gridTracks.CellCustomPaintHandler = null;
            gridTracks.CellStyleHandler = null;
            gridTracks.CellWidgetHandler = null;
            gridTracks.Dock = System.Windows.Forms.DockStyle.Fill;
            gridTracks.Enabled = false;
            gridTracks.EvenRowColor = System.Drawing.Color.Empty;
            gridTracks.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            gridTracks.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            gridTracks.GridSortHandler = null;
            gridTracks.Location = new System.Drawing.Point(2, 20);
            gridTracks.MaskedFieldNames = null;
            gridTracks.Name = "gridTracks";
            gridTracks.OddRowColor = System.Drawing.Color.Empty;
            gridTracks.RowPinHandler = null;
            gridTracks.SearchText = "";
            gridTracks.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            gridTracks.Size = new System.Drawing.Size(536, 191);
            gridTracks.TabIndex = 0;
            gridTracks.UseAdvancedColumnAutoFit = true;
            gridTracks.SelectionChanged += new System.EventHandler(gridTracks_SelectionChanged);
            // 
            // layoutPlot
            // 
            layoutPlot.ColumnCount = 7;
            layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 80F));
            layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutPlot.Controls.Add(multiPlotControl, 0, 1);
            layoutPlot.Controls.Add(buttonClose, 6, 2);
            layoutPlot.Controls.Add(buttonDisplay, 0, 2);
            layoutPlot.Controls.Add(buttonDisplayClose, 1, 2);
            layoutPlot.Controls.Add(multiMapProgressControl, 0, 0);
            layoutPlot.Controls.Add(buttonMultiMap, 3, 2);
            layoutPlot.Controls.Add(buttonMatrix, 4, 2);
            layoutPlot.Dock = System.Windows.Forms.DockStyle.Fill;
            layoutPlot.Location = new System.Drawing.Point(0, 0);
            layoutPlot.Name = "layoutPlot";
            layoutPlot.RowCount = 3;
            layoutPlot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            layoutPlot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutPlot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layoutPlot.Size = new System.Drawing.Size(540, 318);
            layoutPlot.TabIndex = 1;
            // 
            // multiPlotControl
            // 
            layoutPlot.SetColumnSpan(multiPlotControl, 7);
            multiPlotControl.Dock = System.Windows.Forms.DockStyle.Fill;
            multiPlotControl.Enabled = false;
            multiPlotControl.Location = new System.Drawing.Point(3, 8);
            multiPlotControl.Name = "multiPlotControl";
            multiPlotControl.Size = new System.Drawing.Size(534, 278);
            multiPlotControl.TabIndex = 0;
            // 
            // buttonClose
            // 
            buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonClose.Location = new System.Drawing.Point(488, 292);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size(49, 23);
            buttonClose.TabIndex = 1;
            buttonClose.Text = "&Close";
            buttonClose.Click += new System.EventHandler(buttonClose_Click);
            // 
            // buttonDisplay
            // 
            buttonDisplay.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            buttonDisplay.Enabled = false;
            buttonDisplay.Location = new System.Drawing.Point(3, 292);
            buttonDisplay.Name = "buttonDisplay";
            buttonDisplay.Size = new System.Drawing.Size(71, 23);
            buttonDisplay.TabIndex = 2;
            buttonDisplay.Text = "&Display Map";
            buttonDisplay.Click += new System.EventHandler(buttonDisplay_Click);
            // 
            // buttonDisplayClose
            // 
            buttonDisplayClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            buttonDisplayClose.Enabled = false;
            buttonDisplayClose.Location = new System.Drawing.Point(80, 292);
            buttonDisplayClose.Name = "buttonDisplayClose";
            buttonDisplayClose.Size = new System.Drawing.Size(121, 23);
            buttonDisplayClose.TabIndex = 3;
            buttonDisplayClose.Text = "Display Map and Close";
            buttonDisplayClose.Click += new System.EventHandler(buttonDisplayClose_Click);
            // 
            // multiMapProgressControl
            // 
            layoutPlot.SetColumnSpan(multiMapProgressControl, 7);
            multiMapProgressControl.Dock = System.Windows.Forms.DockStyle.Fill;
            multiMapProgressControl.Location = new System.Drawing.Point(1, 1);
            multiMapProgressControl.Margin = new System.Windows.Forms.Padding(1);
            multiMapProgressControl.Name = "multiMapProgressControl";
            multiMapProgressControl.Size = new System.Drawing.Size(538, 3);
            multiMapProgressControl.TabIndex = 4;
            // 
            // buttonMultiMap
            // 
            buttonMultiMap.Enabled = false;
            buttonMultiMap.Location = new System.Drawing.Point(239, 292);
            buttonMultiMap.Name = "buttonMultiMap";
            buttonMultiMap.Size = new System.Drawing.Size(57, 23);
            buttonMultiMap.TabIndex = 5;
            buttonMultiMap.Text = "MultiMap";
            buttonMultiMap.Visible = false;
            buttonMultiMap.Click += new System.EventHandler(buttonMultiMap_Click);
            // 
            // buttonMatrix
            // 
            buttonMatrix.Enabled = false;
            buttonMatrix.Location = new System.Drawing.Point(302, 292);
            buttonMatrix.Name = "buttonMatrix";
            buttonMatrix.Size = new System.Drawing.Size(48, 23);
            buttonMatrix.TabIndex = 6;
            buttonMatrix.Text = "Matrix";
            buttonMatrix.Visible = false;
            buttonMatrix.Click += new System.EventHandler(buttonMatrix_Click);
            // 
            // labelError
            // 
            labelError.Appearance.ForeColor = System.Drawing.Color.Red;
            labelError.Appearance.LinkColor = System.Drawing.Color.Red;
            labelError.Appearance.Options.UseForeColor = true;
            labelError.Appearance.Options.UseLinkColor = true;
            labelError.Appearance.Options.UsePressedColor = true;
            labelError.Appearance.Options.UseVisitedColor = true;
            labelError.Appearance.PressedColor = System.Drawing.Color.Red;
            labelError.Appearance.VisitedColor = System.Drawing.Color.Red;
            labelError.Cursor = System.Windows.Forms.Cursors.Hand;
            labelError.Location = new System.Drawing.Point(395, 3);
            labelError.Name = "labelError";
            labelError.Size = new System.Drawing.Size(24, 13);
            labelError.TabIndex = 3;
            labelError.Text = "Error";
            labelError.Visible = false;
            // 
            // FindSyntenyFormEx
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = buttonClose;
            ClientSize = new System.Drawing.Size(784, 561);
            Controls.Add(layoutMain);
            Name = "FindSyntenyFormEx";
            ShowIcon = false;
            Text = "Find Synteny";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(FindSyntenyFormEx_FormClosing);
            Shown += new System.EventHandler(SyntenyFormEx_Shown);
            layoutMain.ResumeLayout(false);
            layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(splitterMapSet)).EndInit();
            splitterMapSet.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(splitterPlot)).EndInit();
            splitterPlot.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(groupBoxGrid)).EndInit();
            groupBoxGrid.ResumeLayout(false);
            layoutPlot.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// The two fixed grid columns. DisplaySelectedMapSet re-adds them before the per-track
        /// columns, and the grid is sorted by the Total column in descending order.
        /// </summary>
        [SuppressMessage("ReSharper", "FormatStringProblem")]
        private static readonly FieldInfo[] DEFAULT_FIELDS = {
            new FieldInfo(nameof(MapCountRow.MapName), "Map Name", typeof(string), true) { AutoFitColumnWidth = true },
            new FieldInfo(nameof(MapCountRow.TotalConnectorCount), "Total", typeof(int), true) { ValueFormat = "N0", AutoFitColumnWidth = true }
        };

        /// <summary>
        /// Equality and hash use ParentTrackId only. Two argument values for the same id compare
        /// equal even when their track or map instances differ.
        /// </summary>
        private struct LoadConnectedTracksArgs : IEquatable<LoadConnectedTracksArgs> {
            public readonly NumId ParentTrackId;
            public readonly TrackInfo ParentTrack;
            public readonly IMapItem ParentMap;

            public LoadConnectedTracksArgs(NumId parentTrackId, TrackInfo parentTrack, IMapItem parentMap) {
                ParentTrackId = parentTrackId;
                ParentTrack = parentTrack;
                ParentMap = parentMap;
            }

            public bool Equals(LoadConnectedTracksArgs other) {
                return ParentTrackId.Equals(other.ParentTrackId);
            }

            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) {
                    return false;
                }
                return obj is LoadConnectedTracksArgs && Equals((LoadConnectedTracksArgs)obj);
            }

            public override int GetHashCode() {
                return ParentTrackId.GetHashCode();
            }
        }

        /// <summary>
        /// The output of the main load. PerformanceTracker is carried along so that the completion
        /// callback can end the timing that began in the work function.
        /// </summary>
        private class LoadConnectedTracksResult {
            public IDictionary<NumId, MapSetCountRow> Rows { get; set; }
            public TrackInfo ParentTrack { get; set; }
            public IMapItem ParentMap { get; set; }
            public bool CanShowMultiMap { get; set; }
            public PerformanceTracker PerformanceTracker { get; set; }
        }

        /// <summary>
        /// Wraps each tree node in a counting node. ConvertMapSet returns null for map sets that
        /// have no row, a null row or a zero total, and otherwise returns an item labelled with the
        /// total.
        /// </summary>
        private class CountingMapSetTreeModel : FilteredMapSetTreeModel {
            private readonly IDictionary<NumId, MapSetCountRow> counts;

            public CountingMapSetTreeModel(IMapSetTreeModel baseModel, IDictionary<NumId, MapSetCountRow> counts) : base(baseModel) {
                this.counts = counts;
            }

            protected override IList<MapSetTreeNode> FilterNodes(IList<MapSetTreeNode> nodes) {
                return base.FilterNodes(nodes?.Select(n => (MapSetTreeNode) new MapSetTreeNodeCount(n)).ToList());
            }

            protected override MapSetTreeItem ConvertMapSet(MapSetTreeItem nodeMapSet, ICollection<NumId> retainedMapSetIds) {
                if (counts.TryGetValue(nodeMapSet.MapSetId, out MapSetCountRow count) && count != null && count.TotalCount > 0) {
                    return new MapSetTreeItemCount(nodeMapSet, count.TotalCount);
                }
                return null;
            }
        }
    }
}
