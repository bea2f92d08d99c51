/*
 * Lets the user pick two displayed plates, see each plate's tracks as a tree, and choose which
 * track pairs to link, with a grid of candidate pairs and their connector counts. Populate fills
 * both plate lists and calls HandleMapSelection, which queues LoadTracksAsync whenever two
 * different plates are selected. That load's completion handler sets linkPreferences, the trees
 * and the grid, then LoadAllowedLinks seeds allowedLinks and starts allowedLinksExecutor, whose
 * progress batches, connector counts and final result narrow which pairs stay allowed.
 * AdjustDisabledTracks and MaskNodes then disable tree nodes with no allowed link and rebuild the
 * grid. The three reactTo flags stop event handlers from re-entering while code itself changes
 * selections or check states, and the OK button saves the preferences and reconnects the plates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.XtraLayout;
using DevExpress.LookAndFeel;
using Garvanor.Tracks;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using GroupBox = DevExpress.XtraEditors.GroupControl;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Tree;
using TorleNex.Common;
using Garvanor.Elements;
using Garvanor.Forms.ShowHideTracks;
using Garvanor.IoC;
using Qualara.Collections.Generic;
using Qualara.Threading;
using TorleNex;
using Qualara.Db;
using Qualara.GUI.QuickSearchGrid;
using TorleNex.Grid;
using NorveRel;
using NorveRel.Plate.Link;
using NorveRel.Session;

namespace Garvanor.Controls.Stage
{
    /// <summary>
    /// All state lives in the fields below. The controls are created and their events are wired in
    /// InitializeComponent.
    /// </summary>
    [Description("Displays the track linking form.")]
    public class TrackLinkFormEx : XtraForm
    {
        #region Track-type selection

        /// <summary>
        /// When false, this_TreeGridSelectionChanged returns at once. It is cleared while code sets
        /// tree or grid selections, so one control's change is not echoed back into the other.
        /// </summary>
        private bool reactToTrackSelection;

        /// <summary>
        /// Cleared by Populate while it sets both plate lists, so HandleMapSelection runs once at
        /// the end rather than once for each list change.
        /// </summary>
        private bool reactToMapSelection;

        /// <summary>
        /// When false, the checkbox and grid link-click handlers ignore events. It is cleared
        /// whenever code writes checkBoxLink.Checked or a row's Linked value, so those writes are
        /// not treated as user input.
        /// </summary>
        private bool reactToCheck;

        /// <summary>
        /// Property paths bound by the grid fields. They also serve as keys into gridLinks.Fields
        /// and as sort columns.
        /// </summary>
        private const string FROM_TRACK_COLUMN = "Track1.TrackName";
        private const string TO_TRACK_COLUMN = "Track2.TrackName";
        private const string COUNT_COLUMN = "ConnectorCount";
        /// <summary>
        /// Used both as the bound property and as the header text, and compared in
        /// gridLinks_CellLinkClicked to detect clicks on the link checkbox.
        /// </summary>
        private const string ACTION_COLUMN = "Linked";

        #endregion

        #region Queue and Stores

        /// <summary>
        /// Execution queue for non-blocking functionality.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ITaskQueue Queue { get; set; }

        /// <summary>
        /// DAO for accessing track data for loading/aligning plates.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlateStore PlateStore { get; set; }

        /// <summary>
        /// Plate linking manager for link pair preferences and operations on track mapping.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlateLinkManager PlateLinkManager { get; set; }

        /// <summary>
        /// Document session logger for recording user actions.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        /// <summary>
        /// Controller for document actions and event triggering.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlateController PlateController { get; set; }

        #endregion

        /// <summary>
        /// Track types left out of the trees: ruler tracks, GC tracks and
        /// Maps.UnsupportedTrackTypes. It is applied only to track models read from a displayed
        /// plate in BuildTrackGroups.
        /// </summary>
        private static ISet<Maps.TrackType> TrackTypeIgnoreFilter =
            new HashSet<Maps.TrackType>(new[] {Maps.TrackType.RULER_TRACK, Maps.TrackType.GC_TRACK}
                .Concat(Maps.UnsupportedTrackTypes));

        /// <summary>
        /// Available track combinations.
        /// We must guarantee this invariant: if rowKey-colKey in allowedLinks, then rowKey-colKey in linkPreferences
        /// </summary>
        private TrackLinkMatrix allowedLinks;

        /// <summary>
        /// User preferred track combinations.
        /// </summary>
        private TrackLinkMatrix linkPreferences;

        /// <summary>
        /// Runs PlateController.GetAvailableLinks for the two selected maps. On success it replaces
        /// allowedLinks with the result and re-masks the trees. SetAllowedLinksBusy is its busy
        /// callback, and LoadAllowedLinks starts it.
        /// </summary>
        private readonly SingleTaskExecutor<LoadLinksArgs, TrackLinkMatrix> allowedLinksExecutor;

        /// <summary>
        /// Set by Populate and used by BuildTrackGroups, the connector counts and the OK button. It
        /// stays null until Populate runs.
        /// </summary>
        private MapStage _mapStage;

        /// <summary>
        /// Sets up the executor, the grid columns and the initial flag values. Populate must be
        /// called afterwards to load any data.
        /// </summary>
        public TrackLinkFormEx()
        {
            InitializeComponent();
            Hades.AutoWire(this);

            // The work lambda passes allowedLinksExecutor itself. This is legal inside the field's
            // own initializer because the lambda only runs later, after the field has been
            // assigned.
            allowedLinksExecutor = new SingleTaskExecutor<LoadLinksArgs, TrackLinkMatrix>(
                link => PlateController.GetAvailableLinks(_mapStage, link.FromMapId, link.ToMapId, allowedLinksExecutor),
                (link, result) =>
                {
                    allowedLinks = result;
                    AdjustDisabledTracks();
                },
                SetAllowedLinksBusy,
                this)
            {
                AlwaysExecute = true
            };
            // Progress reports move the bar. When a report carries a non-empty batch of pairs, the
            // batch is merged into allowedLinks and the trees are re-masked without a grid
            // rebuild. This lets partial results disable tracks early, while the grid is rebuilt
            // only when the executor completes.
            allowedLinksExecutor.ProgressReported += (s, e) =>
            {
                if (e.Progress != null)
                {
                    progressBarLoading.EditValue = e.Progress.Progress;
                    progressBarLoading.Properties.Maximum = e.Progress.Maximum;
                    if ((e.Progress.UserObject is ICollection<TrackLinkPairAction> pairs) && pairs.Count > 0)
                    {
                        MergeTrackLinkPairs(pairs);
                        AdjustDisabledTracks(false);
                    }
                }
            };
            // Hides the progress bar and loading label and clears the busy state of the From
            // column when the executor is cancelled.
            allowedLinksExecutor.Cancelled += (s, e) => { SetAllowedLinksBusy(false); };
            // Four columns are defined: from track, to track, connector count and the Linked
            // checkbox. The count format has positive, negative and zero sections, so 1234567
            // shows as "1,234,567", -5 as "(5)" and 0 as "N/A".
            gridLinks.DataSource = new QuickSearchDataSourceEx
            {
                ItemType = typeof(TrackLinkPairAction),
                Fields = new FieldList
                {
                    new FieldInfo(FROM_TRACK_COLUMN, "From track", typeof(string), true),
                    new FieldInfo(TO_TRACK_COLUMN, "To track", typeof(string), true),
                    new FieldInfo(COUNT_COLUMN, "Connectors", typeof(int?), true)
                    {
                        ValueFormat = "###,###,###;(###,###,###);N/A"
                    },
                    new FieldInfo(ACTION_COLUMN, ACTION_COLUMN, typeof(bool), true)
                    {
                        Widget = FieldInfo.WidgetType.Checkbox
                    }
                }
            };
            // Rows are ordered by the from-track name and then the to-track name.
            // LoadConnectorCounts repeats the same two SortBy calls after the rows change.
            gridLinks.SortBy(FROM_TRACK_COLUMN, ListSortDirection.Ascending);
            gridLinks.SortBy(TO_TRACK_COLUMN, ListSortDirection.Ascending);
            gridLinks.AutoFitColumnsOnFieldChange = true;

            // All reactions start enabled. Both matrices stay null until the loads complete, and
            // the handlers test for null before using them.
            reactToTrackSelection = true;
            reactToMapSelection = true;
            reactToCheck = true;

            allowedLinks = null;
            linkPreferences = null;

            // Hooked here so that track loads this form queued are cancelled when the form is
            // disposed.
            Disposed += this_Disposed;
        }

        /// <summary>
        /// Toggles the loading label, the progress bar and the From column's busy state together.
        /// Called with true and false by the executor, and with false on cancel.
        /// </summary>
        private void SetAllowedLinksBusy(bool busy)
        {
            progressBarLoading.Visible = busy;
            gridLinks.Fields[FROM_TRACK_COLUMN].Busy = busy;
            labelLoading.Visible = busy;
        }

        /// <summary>
        /// Builds a pair from the selected map and selected track on each side, with Track1 always
        /// on the From side. Returns null if any of the four selections is missing. It does not
        /// check that the two maps differ.
        /// </summary>
        private TrackLinkPair SelectedPair
        {
            get
            {
                var fromItem = plateListFrom.SelectedMap;
                var toItem = plateListTo.SelectedMap;
                var fromTrack = trackTreeFrom.SelectedTrackName;
                var toTrack = trackTreeTo.SelectedTrackName;

                if (fromItem != null && fromTrack != null && toItem != null && toTrack != null)
                {
                    return new TrackLinkPair(
                        new TrackIdentifier {MapId = fromItem.MapId, TrackName = fromTrack},
                        new TrackIdentifier {MapId = toItem.MapId, TrackName = toTrack});
                }
                return null;
            }
        }

        #region Form event handlers

        /// <summary>
        /// Unhooks itself and cancels queued LoadMapTracksArgs tasks whose ParentForm is this form.
        /// The load's completion handler also checks IsDisposed.
        /// </summary>
        private void this_Disposed(object sender, EventArgs e)
        {
            Disposed -= this_Disposed;
            Queue.CancelByArgs((LoadMapTracksArgs a) => a.ParentForm == this);
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Fills both lists with the same displayed plates. If mapUnderMouse is given, From selects
        /// it and To selects the first other map; for example, with plates A, B and C and the mouse
        /// on B, From becomes B and To becomes A. With only one plate, To keeps whatever the list
        /// selected itself. The finally block restores reactToMapSelection even if a step throws.
        /// </summary>
        public void Populate(MapStage mapStage, IMapItem mapUnderMouse)
        {
            reactToMapSelection = false;
            try
            {
                _mapStage = mapStage;
                var plates = mapStage.GetDisplayedPlates().ToList();
                plateListFrom.Populate(plates);
                plateListTo.Populate(plates);
                if (mapUnderMouse != null)
                {
                    plateListFrom.SelectedMap = mapUnderMouse;
                    var mapItems = plateListTo.Maps;
                    if (mapItems != null)
                    {
                        var otherMap = mapItems.FirstOrDefault(m => m.MapId != mapUnderMouse.MapId);
                        if (otherMap != null)
                            plateListTo.SelectedMap = otherMap;
                    }
                }
                HandleMapSelection();
            }
            finally
            {
                reactToMapSelection = true;
            }
        }

        /// <summary>
        /// Shared by both plate lists, and skipped while Populate is setting the selections.
        /// </summary>
        private void plateList_SelectionChanged(object sender, EventArgs e)
        {
            if (!reactToMapSelection)
                return;
            HandleMapSelection();
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Starts a load only when both maps are selected and their ids differ. ToggleTrackControls
        /// always runs, so choosing the same map twice disables the trees and the grid.
        /// </summary>
        private void HandleMapSelection()
        {
            var mapItemFrom = plateListFrom.SelectedMap;
            var mapItemTo = plateListTo.SelectedMap;
            if (mapItemFrom != null && mapItemTo != null && mapItemFrom.MapId != mapItemTo.MapId)
                LoadTracksAsync(mapItemFrom, mapItemTo);
            ToggleTrackControls();
        }

        /// <summary>
        /// Applies a progress batch to allowedLinks. Only pairs that the batch marks as not linked,
        /// and that IsCompatibleWith accepts, are considered. Each such pair is set to false if the
        /// matrix has no cell for it or the cell is true; for example, seeded A-X = true plus batch
        /// entry (A-X, Linked = false) gives false. Batch pairs marked linked never add links, so
        /// progress can only remove pairs from the seeded matrix. The out value notUsed receives
        /// the current cell value.
        /// </summary>
        private void MergeTrackLinkPairs(ICollection<TrackLinkPairAction> pairs)
        {
            bool notUsed;
            if (allowedLinks != null)
            {
                foreach (var tp in pairs.Where(p => !p.Linked && allowedLinks.IsCompatibleWith(p)))
                {
                    if (!allowedLinks.TryGetLinked(tp, out notUsed) || notUsed)
                    {
                        allowedLinks.SetLinked(tp, false);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless a full pair is selected in both trees. It saves and restores the two
        /// flags, rather than setting them back to true, so that a caller that had already
        /// suppressed reactions keeps that state.
        /// </summary>
        private void AdjustDisabledTracks(bool rebuildGridLinks = true)
        {
            var trackPair = SelectedPair;
            if (trackPair == null)
                return;
            var oldReactTrackSelection = reactToTrackSelection;
            var oldReactCheck = reactToCheck;
            reactToTrackSelection = false;
            reactToCheck = false;
            try
            {
                // Skipped when allowedLinks is null or IsCompatibleWith rejects the selected pair.
                if (allowedLinks != null && allowedLinks.IsCompatibleWith(trackPair))
                {
                    trackTreeFrom.DisabledNodeIds = MaskNodes(
                        trackPair.Track1.MapId,
                        trackTreeFrom.Items);
                    trackTreeTo.DisabledNodeIds = MaskNodes(
                        trackPair.Track2.MapId,
                        trackTreeTo.Items);
                    // The progress path passes false, so the grid and the connector counts are
                    // refreshed only after the executor completes.
                    if (rebuildGridLinks)
                    {
                        RebuildGridLinks();
                        LoadConnectorCounts();
                    }
                }
            }
            finally
            {
                reactToTrackSelection = oldReactTrackSelection;
                reactToCheck = oldReactCheck;
            }
        }

        /// <summary>
        /// Rebuilds the rows from every from-track × to-track combination, so 3 from tracks and 4
        /// to tracks give 12 candidates. A candidate is kept if it is preferred or allowed and
        /// removed otherwise. Existing rows are reused so their connector counts survive, and
        /// Linked is synced to the preference. Both linkPreferences and allowedLinks must already
        /// be set.
        /// </summary>
        private void RebuildGridLinks()
        {
            var gridItems = gridLinks.Items as ObservableList<TrackLinkPairAction>;
            if (gridItems == null)
                return;
            var trackPair = SelectedPair;
            if (trackPair == null)
                return;

            // The grid and the list updates are batched, and reactToCheck is cleared so that
            // Linked changes made here are not taken as user clicks. The finally block restores
            // the flag and ends the list update even if the loop throws.
            using (gridLinks.PerformUpdate())
            {
                var oldCheckValue = reactToCheck;
                reactToCheck = false;
                gridItems.BeginUpdate();
                try
                {
                    // Keeps the selected row selected across the adds and removes below.
                    using (gridLinks.PreserveSelection())
                    {
                        var tracksFrom = trackTreeFrom.TrackNames;
                        var tracksTo = trackTreeTo.TrackNames;
                        var gridItemsList = gridLinks.Items as IList<TrackLinkPairAction>;
                        foreach (var trackFrom in tracksFrom)
                        {
                            foreach (var trackTo in tracksTo)
                            {
                                var tpa = new TrackLinkPairAction(
                                    new TrackIdentifier { MapId = trackPair.Track1.MapId, TrackName = trackFrom },
                                    new TrackIdentifier { MapId = trackPair.Track2.MapId, TrackName = trackTo },
                                    false);
                                var prefValue = linkPreferences.IsLinked(tpa);
                                // Neither preferred nor allowed: any equal row is removed from the
                                // grid.
                                if (!prefValue && !allowedLinks.IsLinked(tpa))
                                {
                                    gridItemsList?.RemoveWhere((pair) => pair.Equals(tpa));
                                    continue;
                                }

                                // Grid does not contain this track-link pair.  Add to the collection.
                                if (gridItemsList != null)
                                {
                                    // An existing equal row replaces the new instance. New rows
                                    // start without a connector count until LoadConnectorCounts
                                    // requests one.
                                    var tpaRef = gridItemsList.FirstOrDefault(item => item.Equals(tpa));
                                    if (tpaRef != null)
                                        tpa = tpaRef;
                                    else
                                        gridItemsList.Add(tpa);
                                }

                                // Synchronize values to linking preference.
                                if (tpa.Linked != prefValue)
                                    tpa.Linked = prefValue;
                            }
                        }
                    }
                }
                finally
                {
                    reactToCheck = oldCheckValue;
                    gridItems.EndUpdate();
                }
            }
        }

        /// <summary>
        /// The work delegate builds both track trees and reads the link preferences, returning null
        /// if a step yields nothing or the task status reports cancellation. The completion handler
        /// runs on this form's synchronization context. It applies the result only if both selected
        /// maps still match the maps that were requested, so results for an earlier selection are
        /// dropped.
        /// </summary>
        private void LoadTracksAsync(IMapItem selectedMapFrom, IMapItem selectedMapTo)
        {
            var work = new WorkTaskInfo<LoadMapTracksArgs, LoadMapTracksResult>(
                (a, s) =>
                {
                    var fromTrackGroups = BuildTrackGroups(a.MapItemFrom, s);
                    if (fromTrackGroups == null)
                        return null;
                    if (s != null && s.IsCancelled())
                        return null;

                    var toTrackGroups = BuildTrackGroups(a.MapItemTo, s);
                    if (toTrackGroups == null)
                        return null;

                    var loadTracksResult = new LoadMapTracksResult
                    {
                        FromTracks = fromTrackGroups,
                        ToTracks = toTrackGroups
                    };

                    if (s != null && s.IsCancelled())
                        return null;

                    var linkPrefsMatrix = PlateLinkManager.GetLinkPreferences(a.MapItemFrom, a.MapItemTo);
                    loadTracksResult.LinkPrefsMatrix = linkPrefsMatrix;

                    return loadTracksResult;
                },
                completeHandler: (a, r) =>
                {
                    if (IsDisposed)
                        return;
                    // These stay null when the result is missing or stale. LoadAllowedLinks then
                    // starts from a matrix with no seeded pairs.
                    ICollection<string> tracks1 = null;
                    ICollection<string> tracks2 = null;
                    if (r != null && 
                        Equals(a.MapItemFrom, plateListFrom.SelectedMap) &&
                        Equals(a.MapItemTo, plateListTo.SelectedMap))
                    {
                        linkPreferences = r.LinkPrefsMatrix;
                        trackTreeFrom.Items = r.FromTracks;
                        trackTreeTo.Items = r.ToTracks;
                        if (r.FromTracks != null)
                        {
                            tracks1 = r.FromTracks.GetTrackNames().ToList();
                        }
                        if (r.ToTracks != null)
                        {
                            tracks2 = r.ToTracks.GetTrackNames().ToList();
                        }
                        using (gridLinks.PerformUpdate())
                        {
                            // A fresh list replaces the grid items, so rows and counts from the
                            // previous plate pair are discarded. Each true preference cell becomes
                            // a linked row.
                            var gridItems = new ObservableList<TrackLinkPairAction>();
                            gridLinks.Items = gridItems;
                            foreach ( var preferredPair in linkPreferences.Where(cell => cell.Cell)
                                .Select(cell => new TrackLinkPairAction(
                                    new TrackIdentifier {MapId = linkPreferences.RowMapId, TrackName = cell.Row},
                                    new TrackIdentifier {MapId = linkPreferences.ColumnMapId, TrackName = cell.Column},
                                    true)))
                            {
                                // Keeps Track1 on the From map. If the preference matrix's rows
                                // belong to the To map, the pair is swapped; for example, with
                                // rows on B, columns on A and From = A, cell (B:x, A:y) becomes
                                // (A:y, B:x).
                                var tp = preferredPair.Track1.MapId == a.MapItemFrom.MapId ? preferredPair : 
                                    new TrackLinkPairAction(preferredPair.Track2, preferredPair.Track1,
                                    preferredPair.Linked);
                                gridItems.Add(tp);
                            }
                            gridLinks.Items = gridItems;
                            AdjustClearButton();
                            LoadConnectorCounts();
                        }
                        // Selection syncing is enabled only after a load whose result matched the
                        // current selection.
                        reactToTrackSelection = true;
                    }
                    // Spinners are cleared whether or not the result was applied, so
                    // ToggleTrackControls can enable the controls again.
                    trackTreeFrom.SpinnerVisible = false;
                    trackTreeTo.SpinnerVisible = false;
                    gridLinks.SpinnerVisible = false;
                    ToggleTrackControls();

                    // Runs even for a stale or null result. The maps come from the task arguments,
                    // and HandleMapSelection only queues loads with both maps non-null.
                    LoadAllowedLinks(a.MapItemFrom.MapId, tracks1, a.MapItemTo.MapId, tracks2);
                },
                errorHandler: (a, ex) =>
                {
                    // Failures are only logged to the session logger, with both map items in the
                    // message.
                    SessionLogger.LogExceptionAsync(Logger, ex,
                        string.Format("Error loading linked tracks for maps {0} x {1}", a.MapItemFrom, a.MapItemTo));
                },
                syncContext: this);

            // The controls are disabled and the spinners shown only when the queue accepts the
            // task.
            if (Queue.EnqueueTask(work, new LoadMapTracksArgs(selectedMapFrom, selectedMapTo, this)))
            {
                trackTreeFrom.Enabled = false;
                trackTreeTo.Enabled = false;
                gridLinks.Enabled = false;
                trackTreeFrom.SpinnerVisible = true;
                trackTreeTo.SpinnerVisible = true;
                gridLinks.SpinnerVisible = true;
            }
        }

        /// <summary>
        /// Seeds allowedLinks with every from × to pair set to true, so until the executor reports,
        /// every pair counts as allowed. Progress batches and connector counts then clear pairs,
        /// and the executor's result replaces the matrix. If either name list is null, the seed
        /// matrix has no cells set.
        /// </summary>
        private void LoadAllowedLinks(NumId mapId1, ICollection<string> trackNames1,
            NumId mapId2, ICollection<string> trackNames2)
        {
            allowedLinks = new TrackLinkMatrix(mapId1, mapId2);
            if (trackNames1 != null && trackNames2 != null)
            {
                allowedLinks.SetAllLinked(mapId1, trackNames1, mapId2, trackNames2, true);
            }
            allowedLinksExecutor.Execute(new LoadLinksArgs(mapId1, mapId2), false);
        }

        /// <summary>
        /// Re-sorts and auto-fits after the rows change, then requests counts only for rows that
        /// have none yet, so a rebuild does not fetch again for rows it kept.
        /// </summary>
        private void LoadConnectorCounts()
        {
            gridLinks.SortBy(FROM_TRACK_COLUMN, ListSortDirection.Ascending);
            gridLinks.SortBy(TO_TRACK_COLUMN, ListSortDirection.Ascending);
            gridLinks.AutoFitColumns();

            var gridItems = gridLinks.Items as IList<TrackLinkPairAction>;
            if (gridItems != null)
            {
                foreach (var action in gridItems.Where((it) => !it.ConnectorCount.HasValue))
                {
                    LoadConnectorCount(action);
                }
            }
        }

        /// <summary>
        /// Returns the tree node ids to disable. A track is disabled when its row, if the map is
        /// the matrix row map, or its column, if it is the column map, has no true cell. A map
        /// matching neither side is only traced, and no track is disabled for it. Callers must have
        /// set allowedLinks.
        /// </summary>
        private ICollection<NumId> MaskNodes(NumId mapIdFrom, IList<TrackMapTreeNode> tracksFrom)
        {
            var hiddenNodeIds = new HashSet<NumId>();
            var trackNodes = tracksFrom.Where(tn => tn.ItemType == TrackMapTreeNode.NodeType.Track);

            if (allowedLinks.RowMapId == mapIdFrom)
            {
                foreach (var node in trackNodes)
                {
                    if (!allowedLinks.GetRow(node.Name).Any(kvp => kvp.Value))
                        hiddenNodeIds.Add(node.NodeId);
                }
            }
            else if (allowedLinks.ColumnMapId == mapIdFrom)
            {
                foreach (var node in trackNodes)
                {
                    if (!allowedLinks.GetColumn(node.Name).Any(kvp => kvp.Value))
                        hiddenNodeIds.Add(node.NodeId);
                }
            }
            else
            {
                Trace.TraceError("Unexpected map ID {0}: Expected {1} or {2}",
                    mapIdFrom, allowedLinks.RowMapId, allowedLinks.ColumnMapId);
            }

            // Repeats until nothing changes, disabling every non-track node that has no enabled
            // child. This makes the disabled state climb through nested groups: a track in G2
            // inside G1 disables G2 and then G1, in the same pass or the next depending on order.
            // A group with no children at all is also disabled.
            bool changed;
            do
            {
                changed = false;
                foreach (var node in tracksFrom.Where(n => n.ItemType != TrackMapTreeNode.NodeType.Track))
                {
                    if (!tracksFrom.Any(n => n.ParentNodeId == node.NodeId && !hiddenNodeIds.Contains(n.NodeId))
                        && hiddenNodeIds.Add(node.NodeId))
                    {
                        changed = true;
                    }
                }
            }
            while (changed);

            return hiddenNodeIds;
        }

        /// <summary>
        /// Returns the flat node list for one plate's tree, or null when the map item is null or
        /// stored plate data cannot be loaded, which makes LoadTracksAsync abort. Track metadata
        /// and groups come from the displayed plate's model when it has track models. Otherwise,
        /// for a valid MapId, they come from PlateStore. An invalid MapId with no model gives an
        /// empty list.
        /// </summary>
        private IList<TrackMapTreeNode> BuildTrackGroups(IMapItem mapItem, ITaskStatus status)
        {
            if (mapItem == null)
                return null;

            IList<TrackInfo> trackInfos = null;
            IDictionary<NumId, GroupInfo> groups = null;
            var plate = _mapStage.GetDisplayedPlates().FirstOrDefault((p) => Equals(p.MapItem, mapItem));
            if (plate != null && plate.Model != null)
            {
                var trackModels = plate.Model.GetTrackModels();
                if (trackModels != null)
                {
                    trackInfos = trackModels.Where(tm => !TrackTypeIgnoreFilter.Contains(tm.TrackType))
                        .Select(tm => tm.TrackInfo).Where(ti => ti != null).ToList();
                    groups = plate.Groups;
                }
            }

            if (trackInfos == null)
            {
                // Assume plate data is not loaded.
                if (mapItem.MapId.IsValid)
                {
                    var plateData = PlateStore.LoadPlateData(mapItem, null,
                        LoadPlateOptions.TrackMetadata | LoadPlateOptions.GroupMetaData, 0, null, status);
                    if (plateData == null || plateData.TrackItems == null)
                        return null;
                    trackInfos = plateData.TrackItems;
                    groups = plateData.Groups;
                }
            }

            var rci = new List<TrackMapTreeNode>();
            if (trackInfos != null)
            {
                groups = groups ?? new Dictionary<NumId, GroupInfo>();
                // Track nodes get decreasing ids starting at INITIAL_NODE_ID (-100, -101, -102 and
                // so on). Group nodes reuse the group's own NumId.
                var nextNodeId = INITIAL_NODE_ID;
                var missingParents = new HashSet<NumId>();
                var visitedParents = new HashSet<NumId>();

                foreach (var trackInfo in trackInfos)
                {
                    rci.Add(new TrackMapTreeNode
                    {
                        NodeId = new NumId(nextNodeId--),
                        ItemType = TrackMapTreeNode.NodeType.Track,
                        ItemSubType = Maps.TrackTypeFromString(trackInfo.TrackType),
                        ItemId = trackInfo.TrackId ?? NumId.INVALID_ID,
                        Name = trackInfo.Name,
                        ParentNodeId = trackInfo.ParentNodeId ?? NumId.INVALID_ID,
                    });
                    if (trackInfo.ParentNodeId.HasValue)
                        missingParents.Add(trackInfo.ParentNodeId.Value);
                }

                // Walks parent ids upward, adding each group once. visitedParents stops both
                // duplicates and cycles. A parent id missing from groups gets no node, and its
                // tracks keep pointing at that id.
                while (missingParents.Count > 0)
                {
                    var nodeId = missingParents.First();
                    missingParents.Remove(nodeId);
                    if (visitedParents.Add(nodeId) && groups.TryGetValue(nodeId, out GroupInfo info))
                    {
                        rci.Add(new TrackMapTreeNode
                        {
                            ItemType = TrackMapTreeNode.NodeType.Group,
                            NodeId = nodeId,
                            ItemId = nodeId,
                            ParentNodeId = info.ParentNodeId ?? NumId.INVALID_ID,
                            Name = info.Name,
                        });
                        if (info.ParentNodeId.HasValue)
                            missingParents.Add(info.ParentNodeId.Value);
                    }
                }
            }
            return rci;
        }

        /// <summary>
        /// The trees are enabled only when two different maps are selected and that tree is not
        /// loading. The grid also needs both trees idle.
        /// </summary>
        private void ToggleTrackControls()
        {
            var mapItemFrom = plateListFrom.SelectedMap;
            var mapItemTo = plateListTo.SelectedMap;
            var different = mapItemFrom != null && mapItemTo != null &&
                            !Equals(mapItemFrom.MapId, mapItemTo.MapId);
            trackTreeFrom.Enabled = different && !trackTreeFrom.SpinnerVisible;
            trackTreeTo.Enabled = different && !trackTreeTo.SpinnerVisible;
            gridLinks.Enabled = different && !trackTreeFrom.SpinnerVisible && !trackTreeTo.SpinnerVisible;
        }

        /// <summary>
        /// Shared by both trees and the grid. Selections are synced only when the grid already has
        /// a selected row that differs from the tree pair, so with no grid selection a tree click
        /// is not mirrored into the grid.
        /// </summary>
        private void this_TreeGridSelectionChanged(object sender, EventArgs e)
        {
            if (!reactToTrackSelection)
                return;

            var pair = SelectedPair;
            var selectedPair = gridLinks.GetFirstSelectedItem<TrackLinkPairAction>();
            if (selectedPair != null && !selectedPair.Equals(pair))

            {
                reactToTrackSelection = false;
                try
                {
                    if (Equals(sender, trackTreeFrom) || Equals(sender, trackTreeTo))
                    {
                        // Selection changed on the track trees (e.g., the user clicked on another track)
                        // Reflect in the grid selection.
                        if (gridLinks.Items is IList<TrackLinkPairAction> gridItems)
                        {
                            // The tree pair is selected in the grid. If no row equals it, the grid
                            // selection becomes empty.
                            gridLinks.SelectedItems = gridItems.Where((p) => Equals(p, pair)).ToArray();
                        }
                    }
                    else if (Equals(sender, gridLinks))
                    {
                        // Selection changed on the grid.  Reflect on the track trees.
                        trackTreeFrom.SelectedTrackName = selectedPair.Track1.TrackName;
                        trackTreeTo.SelectedTrackName = selectedPair.Track2.TrackName;
                    }
                }
                finally
                {
                    reactToTrackSelection = true;
                }
            }

            // The checkbox caption and state and the control enablement are refreshed on every
            // reacted change, synced or not.
            FormatLinkCheckbox();
            ToggleTrackControls();
        }

        /// <summary>
        /// For example, with t1 and t2 selected the caption is "Manually link selected tracks: t1
        /// -- t2". The checked state is copied from linkPreferences and is left unchanged when the
        /// preferences or the pair are missing. reactToCheck is set back to true, not restored.
        /// </summary>
        private void FormatLinkCheckbox()
        {
            var builder = new StringBuilder("Manually link selected tracks");
            var track1 = trackTreeFrom.SelectedTrackName;
            var track2 = trackTreeTo.SelectedTrackName;
            if (!string.IsNullOrEmpty(track1) && !string.IsNullOrEmpty(track2))
            {
                builder.Append(": ").Append(track1).Append(" -- ").Append(track2);
            }
            checkBoxLink.Text = builder.ToString();

            reactToCheck = false;
            try
            {
                // Update the check value
                var pair = SelectedPair;
                if (linkPreferences != null && pair != null)
                {
                    checkBoxLink.Checked = linkPreferences.IsLinked(pair);
                }
            }
            finally
            {
                reactToCheck = true;
            }
        }

        #endregion

        #region Public interface and launcher

        /// <summary>
        /// Displays the track link dialog.
        /// </summary>
        /// <param name="ms">Current stage.</param>
        /// <param name="mapUnderMouse">The map on which the user right-clicked to launch dialog, may be null.</param>
        public static void Show(MapStage ms, IMapItem mapUnderMouse)
        {
            // Delegates to the launcher resolved through Hades.
            Hades.Get<TrackLinkFormLauncherEx>().Show(ms, mapUnderMouse);
        }

        /// <summary>
        /// Performs logic when user clicks the OK button.
        /// Applies linking preferences, loads tracks to screen.
        /// Queues Task to build connectors between plates.
        /// </summary>
        /// <param name="e">Event args, unused.</param>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            // Grab copy of Linking Preferences so that we know which tracks to load to screen.
            var linkPrefs = linkPreferences;

            // Show line connectors on stage.
            MainForm.MainFormInstance.ShowLineConnectors(true);

            // Save link preferences.
            if (linkPrefs != null)
            {
                // Saves preferences only when a load has set them. Nothing on the Cancel path
                // saves them.
                PlateLinkManager.UpdateLinkPreferencesAsync(linkPrefs);

                if (_mapStage != null)
                {
                    // Show checked tracks from both plates.
                    PlateController.ShowTracksAsync(_mapStage, linkPrefs.RowMapId,
                        linkPrefs.Where(cell => cell.Cell).Select(cell => cell.Row));
                    // Shows every track that appears in a true cell: row names on the row map and
                    // column names on the column map.
                    PlateController.ShowTracksAsync(_mapStage, linkPrefs.ColumnMapId,
                        linkPrefs.Where(cell => cell.Cell).Select(cell => cell.Column));
                }

                // Clear previous Line Connectors from stage.
                PlateController.ClearLineConnectors(_mapStage, linkPrefs.RowMapId, linkPrefs.ColumnMapId);

                // Show new Line Connectors.
                PlateController.ConnectPlatesAsync(_mapStage, linkPrefs.RowMapId, linkPrefs.ColumnMapId);
            }

            // Close this window.
            DialogResult = DialogResult.OK;
            // DialogResult is set before Close so the caller sees OK.
            Close();
        }

        /// <summary>
        /// Closes without calling PlateLinkManager or PlateController.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Acts only on clicks in the Linked column of a real row, once the preferences are loaded,
        /// and flips that row's current Linked value.
        /// </summary>
        private void gridLinks_CellLinkClicked(object sender, CellLinkClickedEventArgs e)
        {
            if (!reactToCheck)
                return;
            if (e.Field.PropertyName != ACTION_COLUMN)
                return;
            var item = e.RowItem as TrackLinkPairAction;
            if (item == null)
                return;
            if (linkPreferences == null)
                return;

            SetLinked(item, !item.Linked);
        }

        /// <summary>
        /// Applies the checkbox state to the pair selected in the two trees.
        /// </summary>
        private void checkBoxLink_CheckedChanged(object sender, EventArgs e)
        {
            if (!reactToCheck)
                return;
            var selectedPair = SelectedPair;
            SetLinked(selectedPair, checkBoxLink.Checked);
        }

        /// <summary>
        /// Writes the preference, mirrors it into the checkbox, rebuilds the grid and updates the
        /// Clear button. Unlinking a pair that allowedLinks does not allow removes its row. Both
        /// flags are cleared so the checkbox write and the rebuild do not re-enter the handlers,
        /// and they are set back to true afterwards.
        /// </summary>
        private void SetLinked(TrackLinkPair selectedPair, bool linked)
        {
            if (linkPreferences == null)
                return;
            reactToCheck = false;
            reactToTrackSelection = false;
            try
            {
                linkPreferences.SetLinked(selectedPair, linked);
                checkBoxLink.Checked = linked;
                RebuildGridLinks();
                AdjustClearButton();
            }
            finally
            {
                reactToCheck = true;
                reactToTrackSelection = true;
            }
        }

        /// <summary>
        /// Marks the count column busy before the request. If CountConnectorsAsync returns false,
        /// the busy mark is cleared at once and no callback is expected.
        /// </summary>
        private void LoadConnectorCount(TrackLinkPairAction action)
        {
            gridLinks.Fields[COUNT_COLUMN].Busy = true;
            if (!PlateController.CountConnectorsAsync(
                _mapStage,
                action.Track1.MapId, action.Track1.TrackName,
                action.Track2.MapId, action.Track2.TrackName,
                loadConnectors_Complete, loadConnectors_Cancelled))
            {
                gridLinks.Fields[COUNT_COLUMN].Busy = false;
            }
        }

        /// <summary>
        /// May run after the form has closed, hence the IsDisposed check. ScanBusyPairs recomputes
        /// the column's busy state.
        /// </summary>
        private void loadConnectors_Cancelled(TrackModel fromTrackModel, TrackModel toTrackModel)
        {
            if (IsDisposed)
                return;
            var item = GetAction(fromTrackModel, toTrackModel);
            if (item != null)
                item.Busy = false;
            ScanBusyPairs();
        }

        /// <summary>
        /// Stores the count on the matching row. When allowedLinks is compatible, the pair stays
        /// allowed only if count &gt; 0, so a count of 0 removes it. The trees are re-masked only
        /// on the next AdjustDisabledTracks.
        /// </summary>
        private void loadConnectors_Complete(TrackModel fromTrackModel, TrackModel toTrackModel, int count)
        {
            if (IsDisposed)
                return;
            var item = GetAction(fromTrackModel, toTrackModel);
            if (item != null)
            {
                item.ConnectorCount = count;
                item.Busy = false;
                if (allowedLinks != null && allowedLinks.IsCompatibleWith(item))
                    allowedLinks.SetLinked(item, count > 0);
            }
            ScanBusyPairs();
        }

        /// <summary>
        /// The count column stays busy while any row is busy.
        /// </summary>
        private void ScanBusyPairs()
        {
            if (!(gridLinks.Items is IList<TrackLinkPairAction> gridItems))
                return;
            gridLinks.Fields[COUNT_COLUMN].Busy = gridItems.Any(it => it.Busy);
            AdjustClearButton();
        }

        /// <summary>
        /// Enabled when any grid row is Linked; the auto-mode label shows otherwise. Properties are
        /// written only when the enabled state changes.
        /// </summary>
        private void AdjustClearButton()
        {
            var gridItems = gridLinks.Items as IList<TrackLinkPairAction>;
            var enabled = gridItems?.Any(it => it.Linked) == true;
            if (enabled != buttonClearManual.Enabled)
            {
                buttonClearManual.Enabled = enabled;
                labelAutoMode.Visible = !enabled;
            }
        }

        /// <summary>
        /// Clears every preference. The rebuild then drops rows that allowedLinks does not allow
        /// and unchecks the rest.
        /// </summary>
        private void buttonClearManual_Click(object sender, EventArgs e)
        {
            linkPreferences.Clear();
            if (gridLinks.Items is IList<TrackLinkPairAction>)
            {
                RebuildGridLinks();
                AdjustClearButton();
            }
        }

        /// <summary>
        /// Finds the grid row for a pair of track models by building an equal pair. The From model
        /// must be the first argument to match Track1. Returns null when no grid list or no equal
        /// row exists.
        /// </summary>
        private TrackLinkPairAction GetAction(TrackModel fromTrackModel, TrackModel toTrackModel)
        {
            var gridItems = gridLinks.Items as IList<TrackLinkPairAction>;
            if (gridItems == null)
                return null;

            var target = new TrackLinkPairAction(
                new TrackIdentifier
                {
                    MapId = fromTrackModel.MapModel.MapId,
                    TrackName = fromTrackModel.Name
                },
                new TrackIdentifier
                {
                    MapId = toTrackModel.MapModel.MapId,
                    TrackName = toTrackModel.Name
                }, false);
            return gridItems.FirstOrDefault((tp) => tp.Equals(target));
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container when present, then the form itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            layoutMain = new System.Windows.Forms.TableLayoutPanel();
            plateListTo = new PlateListControl();
            groupToTrack = new DevExpress.XtraEditors.GroupControl();
            trackTreeTo = new TrackTreeControl();
            groupFromTrack = new DevExpress.XtraEditors.GroupControl();
            trackTreeFrom = new TrackTreeControl();
            groupLinks = new DevExpress.XtraEditors.GroupControl();
            gridLinks = new QuickSearchGridEx();
            plateListFrom = new PlateListControl();
            layoutBottomButtons = new System.Windows.Forms.TableLayoutPanel();
            labelAutoMode = new DevExpress.XtraEditors.LabelControl();
            buttonOk = new DevExpress.XtraEditors.SimpleButton();
            buttonCancel = new DevExpress.XtraEditors.SimpleButton();
            buttonClearManual = new DevExpress.XtraEditors.SimpleButton();
            layoutProgress = new System.Windows.Forms.TableLayoutPanel();
            labelLoading = new DevExpress.XtraEditors.LabelControl();
            progressBarLoading = new DevExpress.XtraEditors.ProgressBarControl();
            checkBoxLink = new CheckEdit();
            layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(groupToTrack)).BeginInit();
            groupToTrack.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(groupFromTrack)).BeginInit();
            groupFromTrack.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(groupLinks)).BeginInit();
            groupLinks.SuspendLayout();
            layoutBottomButtons.SuspendLayout();
            layoutProgress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(progressBarLoading.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(checkBoxLink.Properties)).BeginInit();
            SuspendLayout();
            // 
            // layoutMain
            // 
            layoutMain.ColumnCount = 2;
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            layoutMain.Controls.Add(plateListTo, 1, 0);
            layoutMain.Controls.Add(groupToTrack, 1, 1);
            layoutMain.Controls.Add(groupFromTrack, 0, 1);
            layoutMain.Controls.Add(groupLinks, 0, 4);
            layoutMain.Controls.Add(plateListFrom, 0, 0);
            layoutMain.Controls.Add(layoutBottomButtons, 0, 5);
            layoutMain.Controls.Add(layoutProgress, 0, 2);
            layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            layoutMain.Location = new System.Drawing.Point(0, 0);
            layoutMain.Name = "layoutMain";
            layoutMain.RowCount = 6;
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 24F));
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 38F));
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 38F));
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            layoutMain.Size = new System.Drawing.Size(624, 542);
            layoutMain.TabIndex = 0;
            // 
            // plateListTo
            // 
            plateListTo.Dock = System.Windows.Forms.DockStyle.Fill;
            plateListTo.Location = new System.Drawing.Point(315, 3);
            plateListTo.Name = "plateListTo";
            plateListTo.Size = new System.Drawing.Size(306, 110);
            plateListTo.TabIndex = 2;
            plateListTo.SelectionChanged += this.plateList_SelectionChanged;
            // 
            // groupToTrack
            // 
            groupToTrack.Controls.Add(trackTreeTo);
            groupToTrack.Dock = System.Windows.Forms.DockStyle.Fill;
            groupToTrack.Location = new System.Drawing.Point(315, 119);
            groupToTrack.Name = "groupToTrack";
            groupToTrack.Size = new System.Drawing.Size(306, 179);
            groupToTrack.TabIndex = 7;
            groupToTrack.Text = "To Track:";
            // 
            // trackTreeTo
            // 
            trackTreeTo.Dock = System.Windows.Forms.DockStyle.Fill;
            trackTreeTo.Location = new System.Drawing.Point(2, 21);
            trackTreeTo.Name = "trackTreeTo";
            trackTreeTo.Size = new System.Drawing.Size(302, 156);
            trackTreeTo.TabIndex = 8;
            trackTreeTo.SelectionChanged += this.this_TreeGridSelectionChanged;
            // 
            // groupFromTrack
            // 
            groupFromTrack.Controls.Add(trackTreeFrom);
            groupFromTrack.Dock = System.Windows.Forms.DockStyle.Fill;
            groupFromTrack.Location = new System.Drawing.Point(3, 119);
            groupFromTrack.Name = "groupFromTrack";
            groupFromTrack.Size = new System.Drawing.Size(306, 179);
            groupFromTrack.TabIndex = 5;
            groupFromTrack.Text = "From Track:";
            // 
            // trackTreeFrom
            // 
            trackTreeFrom.Dock = System.Windows.Forms.DockStyle.Fill;
            trackTreeFrom.Location = new System.Drawing.Point(2, 21);
            trackTreeFrom.Name = "trackTreeFrom";
            trackTreeFrom.Size = new System.Drawing.Size(302, 156);
            trackTreeFrom.TabIndex = 6;
            trackTreeFrom.SelectionChanged += this.this_TreeGridSelectionChanged;
            // 
            // groupLinks
            // 
            layoutMain.SetColumnSpan(groupLinks, 2);
            groupLinks.Controls.Add(gridLinks);
            groupLinks.Dock = System.Windows.Forms.DockStyle.Fill;
            groupLinks.Location = new System.Drawing.Point(3, 329);
            groupLinks.Name = "groupLinks";
            groupLinks.Size = new System.Drawing.Size(618, 179);
            groupLinks.TabIndex = 10;
            groupLinks.Text = "Available links:";
            // 
            // gridLinks
            // 
            gridLinks.CellStyleHandler = null;
            gridLinks.CellWidgetHandler = null;
            gridLinks.Dock = System.Windows.Forms.DockStyle.Fill;
            gridLinks.EvenRowColor = System.Drawing.Color.Empty;
            gridLinks.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            gridLinks.Location = new System.Drawing.Point(2, 21);
            gridLinks.MaskedFieldNames = null;
            gridLinks.MultiSelect = false;
            gridLinks.Name = "gridLinks";
            gridLinks.OddRowColor = System.Drawing.Color.Empty;
            gridLinks.SearchEnabled = false;
            gridLinks.SearchText = "";
            gridLinks.Size = new System.Drawing.Size(614, 156);
            gridLinks.TabIndex = 0;
            gridLinks.SelectionChanged += this.this_TreeGridSelectionChanged;
            gridLinks.CellLinkClicked += this.gridLinks_CellLinkClicked;
            // 
            // plateListFrom
            // 
            plateListFrom.Dock = System.Windows.Forms.DockStyle.Fill;
            plateListFrom.Location = new System.Drawing.Point(3, 3);
            plateListFrom.Name = "plateListFrom";
            plateListFrom.Size = new System.Drawing.Size(306, 110);
            plateListFrom.TabIndex = 0;
            plateListFrom.SelectionChanged += this.plateList_SelectionChanged;
            // 
            // layoutBottomButtons
            // 
            layoutBottomButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            layoutBottomButtons.ColumnCount = 4;
            layoutMain.SetColumnSpan(layoutBottomButtons, 2);
            layoutBottomButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutBottomButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutBottomButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutBottomButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutBottomButtons.Controls.Add(labelAutoMode, 1, 1);
            layoutBottomButtons.Controls.Add(buttonOk, 2, 1);
            layoutBottomButtons.Controls.Add(buttonCancel, 3, 1);
            layoutBottomButtons.Controls.Add(buttonClearManual, 0, 1);
            layoutBottomButtons.Location = new System.Drawing.Point(0, 512);
            layoutBottomButtons.Margin = new System.Windows.Forms.Padding(0);
            layoutBottomButtons.Name = "layoutBottomButtons";
            layoutBottomButtons.RowCount = 2;
            layoutBottomButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutBottomButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layoutBottomButtons.Size = new System.Drawing.Size(624, 30);
            layoutBottomButtons.TabIndex = 13;
            // 
            // labelAutoMode
            // 
            labelAutoMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            labelAutoMode.Appearance.BackColor = System.Drawing.Color.Transparent;
            labelAutoMode.Appearance.BackColor2 = System.Drawing.Color.Transparent;
            labelAutoMode.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelAutoMode.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            labelAutoMode.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            labelAutoMode.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            labelAutoMode.Location = new System.Drawing.Point(149, 9);
            labelAutoMode.Name = "labelAutoMode";
            labelAutoMode.Size = new System.Drawing.Size(309, 13);
            labelAutoMode.TabIndex = 1;
            labelAutoMode.Text = "(Garvanor will automatically find the best pair of tracks to link)";
            // 
            // buttonOk
            // 
            buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Right;
            buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOk.Location = new System.Drawing.Point(465, 5);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new System.Drawing.Size(75, 20);
            buttonOk.TabIndex = 8;
            buttonOk.Text = "Ok";
            buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(546, 5);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 20);
            buttonCancel.TabIndex = 9;
            buttonCancel.Text = "&Cancel";
            buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonClearManual
            // 
            buttonClearManual.Enabled = false;
            buttonClearManual.Location = new System.Drawing.Point(3, 4);
            buttonClearManual.Name = "buttonClearManual";
            buttonClearManual.Size = new System.Drawing.Size(140, 23);
            buttonClearManual.TabIndex = 10;
            buttonClearManual.Text = "Clear &manual preferences";
            buttonClearManual.Click += new System.EventHandler(this.buttonClearManual_Click);
            // 
            // layoutProgress
            // 
            layoutProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            layoutProgress.ColumnCount = 3;
            layoutMain.SetColumnSpan(layoutProgress, 2);
            layoutProgress.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutProgress.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutProgress.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutProgress.Controls.Add(labelLoading, 1, 0);
            layoutProgress.Controls.Add(progressBarLoading, 2, 0);
            layoutProgress.Controls.Add(checkBoxLink, 0, 0);
            layoutProgress.Location = new System.Drawing.Point(0, 301);
            layoutProgress.Margin = new System.Windows.Forms.Padding(0);
            layoutProgress.Name = "layoutProgress";
            layoutProgress.RowCount = 1;
            layoutProgress.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layoutProgress.Size = new System.Drawing.Size(624, 25);
            layoutProgress.TabIndex = 15;
            // 
            // labelLoading
            // 
            labelLoading.Anchor = System.Windows.Forms.AnchorStyles.Right;
            labelLoading.Location = new System.Drawing.Point(406, 6);
            labelLoading.Name = "labelLoading";
            labelLoading.Size = new System.Drawing.Size(109, 13);
            labelLoading.TabIndex = 0;
            labelLoading.Text = "Loading available links:";
            // 
            // progressBarLoading
            // 
            progressBarLoading.Anchor = System.Windows.Forms.AnchorStyles.None;
            progressBarLoading.Location = new System.Drawing.Point(521, 7);
            progressBarLoading.Name = "progressBarLoading";
            progressBarLoading.Properties.ProgressViewStyle = DevExpress.XtraEditors.Controls.ProgressViewStyle.Broken;
            progressBarLoading.Size = new System.Drawing.Size(100, 10);
            progressBarLoading.TabIndex = 1;
            // 
            // checkBoxLink
            // 
            checkBoxLink.Location = new System.Drawing.Point(3, 3);
            checkBoxLink.Name = "checkBoxLink";
            checkBoxLink.Properties.AutoWidth = true;
            checkBoxLink.Properties.Caption = "Link selected tracks";
            checkBoxLink.Size = new System.Drawing.Size(115, 19);
            checkBoxLink.TabIndex = 14;
            checkBoxLink.CheckedChanged += this.checkBoxLink_CheckedChanged;
            // 
            // TrackLinkFormEx
            // 
            AcceptButton = buttonOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(624, 542);
            Controls.Add(layoutMain);
            Name = "TrackLinkFormEx";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Link tracks";
            layoutMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(groupToTrack)).EndInit();
            groupToTrack.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(groupFromTrack)).EndInit();
            groupFromTrack.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(groupLinks)).EndInit();
            groupLinks.ResumeLayout(false);
            layoutBottomButtons.ResumeLayout(false);
            layoutBottomButtons.PerformLayout();
            layoutProgress.ResumeLayout(false);
            layoutProgress.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(progressBarLoading.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(checkBoxLink.Properties)).EndInit();
            ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Designer container disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        /// <summary>
        /// Track trees for each side. Their Items, TrackNames, SelectedTrackName and
        /// DisabledNodeIds drive the pairing and masking logic.
        /// </summary>
        private TrackTreeControl trackTreeFrom;
        private TrackTreeControl trackTreeTo;
        private GroupControl groupToTrack;
        private GroupControl groupFromTrack;
        private SimpleButton buttonOk;
        private SimpleButton buttonCancel;
        private GroupControl groupLinks;
        /// <summary>
        /// Grid of candidate pairs. Its Items holds TrackLinkPairAction rows after the first load.
        /// </summary>
        private QuickSearchGridEx gridLinks;
        /// <summary>
        /// The plate lists, both filled with the same displayed plates by Populate.
        /// </summary>
        private PlateListControl plateListTo;
        private PlateListControl plateListFrom;
        private System.Windows.Forms.TableLayoutPanel layoutBottomButtons;
        private CheckEdit checkBoxLink;
        private System.Windows.Forms.TableLayoutPanel layoutProgress;
        private LabelControl labelLoading;
        private ProgressBarControl progressBarLoading;
        private LabelControl labelAutoMode;
        private SimpleButton buttonClearManual;
        /// <summary>
        /// First synthetic id given to track nodes in BuildTrackGroups. Each later track gets the
        /// next lower value.
        /// </summary>
        private const long INITIAL_NODE_ID = -100;
    }
}
