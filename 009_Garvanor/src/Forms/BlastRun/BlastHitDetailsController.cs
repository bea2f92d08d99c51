/*
 * Coordinates the BLAST hit-details views: it holds one BlastDetailsModel, the current
 * BlastSelection, a per-item busy counter and the list of attached IBlastView instances. Getters
 * answer from the model at once and, when the model reports ids it has not loaded yet, queue a
 * BlastDetailsRequest on Queue; the work runs against BlastStore/PlateStore and updates the model,
 * and the completion callback on SyncContext raises a data-changed notification. Notifications are
 * merged by a Batcher and posted to every view on the UI context captured at construction, so
 * views re-query the getters and then see the loaded data. Queue and SyncContext must be set
 * before PopulateRealTimeBlast, LoadBlastFile or Dispose run. Each request holds what
 * busyCounter.SetBusy returned and is disposed on completion, error, cancellation and refused
 * enqueue alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Qualara;
using Qualara.Blast;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.Collections.Generic;
using Qualara.Threading;
using NorveRel;
using NorveRel.Blast;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Plate;
using NorveRel.Session;
using NorveRel.Tree;
using EvtaTo.Blast;
using Garvanor.Blast;
using Garvanor.Controls.Blast;
using Garvanor.IoC;

namespace Garvanor.Forms.BlastRun {
    public class BlastHitDetailsController : IDisposable {
        /// <summary>
        /// Upper bound passed to PlateStore.GetMapsForMapSet; a map set whose TotalCount exceeds it
        /// has only its chromosome maps kept in QueueLoadUpdates.
        /// </summary>
        public const int MAX_MAPS_PER_MAP_SET = 100;

        /// <summary>
        /// Items that may have pending loads in flight
        /// </summary>
        [Flags]
        public enum Items {
            None   = 0,
            AlignedSeqs = 1 << 0,
            Hits = 1 << 1,
            Maps = 1 << 2,
            Hsps = 1 << 3,
            File = 1 << 4,
            All = ushort.MaxValue
        }
        /// <summary>
        /// Every defined Items value, None and All included; SplitItems filters it against a mask
        /// to get the separate busy keys.
        /// </summary>
        private static readonly Items[] ALL_ITEMS = ((Items[])Enum.GetValues(typeof(Items))).Cast<Items>().ToArray();

        private readonly object SIGNAL_DATA_CHANGED = new object();

        public PlateStore PlateStore { get; set; }
        public TreeStore TreeStore { get; set; }
        public BlastStore BlastStore { get; set; }
        public ISynchronizeInvoke SyncContext { get; set; }
        public ITaskQueue Queue { get; set; }

        public IBucket DbBucket { get; set; }
        public BatchedMapLoader BatchedMapLoader { get; set; }
        public ISessionLogger Logger { get; set; }
        public LineBuffer LineBuffer { get; set; }
        public event ErrorEventHandler Error;

        /// <summary>
        /// Replaced only through the Selection setter, or reset to an empty selection when a new
        /// model is populated.
        /// </summary>
        private BlastSelection selection;
        /// <summary>
        /// Null means no filter; when set, GetSelectedMapSetHsps drops every HSP whose id is not in
        /// this set.
        /// </summary>
        private ICollection<NumId> filteredHspIds;
        /// <summary>
        /// Null until LoadBlastFile completes; cleared again by both PopulateRealTimeBlast
        /// overloads and by ClearBlastFileText.
        /// </summary>
        private string blastFileText;
        /// <summary>
        /// Passed negated to Utils.ReadFileFromBlastDetailsModel when the file is read.
        /// </summary>
        private bool blastDataFileIsInFriendlyFormat;

        public BlastSelection Selection {
            get { return selection; }
            // The model first resolves the incoming selection; only the aligned-sequence, HSP and
            // map id lists are compared, and the value is stored only when at least one of them
            // differs. A differing selection queues loads for unloaded sequences and then raises
            // one selection-changed notification whose flags name exactly the lists that changed,
            // for example Hsps | Maps when the sequences stay the same.
            private set {
                var updatedItems = Items.None;

                if (Model != null) {
                    value = Model.ResolveSelection(value);
                }

                if (!QualaraUtil.ContainsSameElements(selection.SelectedAlignedSeqIds, value.SelectedAlignedSeqIds)){
                   updatedItems |= Items.AlignedSeqs;
                }

                if (!QualaraUtil.ContainsSameElements(selection.SelectedHspIds, value.SelectedHspIds)){
                    updatedItems |= Items.Hsps;
                }

                if (!QualaraUtil.ContainsSameElements(selection.SelectedMapIds, value.SelectedMapIds)){
                    updatedItems |= Items.Maps;
                }

                if (updatedItems != Items.None){
                    selection = value;
                    LoadMissingItems(value);
                    OnSelectionChanged(updatedItems);
                }
            }
        }

        public NorveRel.Plate.BlastRun BlastRun { get { return model.BlastRun; } }
        /// <summary>
        /// False with no run; true when the run has no BlastType; otherwise true for every type
        /// except tblastx, megablast and MagicBlast.
        /// </summary>
        public bool CanShowAlignment {
            get {
                return (BlastRun != null && (!BlastRun.BlastType.HasValue || (BlastRun.BlastType.Value != Qualara.Blast.Blast.BlastTypes.tblastx && BlastRun.BlastType.Value != Qualara.Blast.Blast.BlastTypes.megablast && BlastRun.BlastType.Value != Qualara.Blast.Blast.BlastTypes.MagicBlast)));
            }
        }

        public BlastDetailsModel Model {
            get { return model; }
        }

        public BlastResultMeta BlastResultMeta {
            get { return model.BlastResultMeta; }
        }

        /// <summary>
        /// Set by PopulateRealTimeBlast and possibly replaced by the background population, which
        /// receives it by ref.
        /// </summary>
        private BlastResultData _blastResultData;

        public BlastResultData BlastResultData {
            get { return _blastResultData; }
        }

        /// <summary>
        /// Locks on the current model's SyncRoot, the same lock busy_Changed takes. SplitItems also
        /// yields All for any non-empty mask, because All covers every bit; for Hits | Maps the
        /// keys checked are Hits, Maps and All.
        /// </summary>
        public bool IsBusy(Items items) {
            lock (Model.SyncRoot) {
                return busyCounter.AnyBusy(SplitItems(items));
            }
        }

        /// <summary>
        /// A selection that names aligned sequences replaces the current one. Otherwise the lists
        /// are merged: null aligned-sequence or map ids keep the current ones, while empty non-null
        /// lists are taken as given; HSP ids that are null or empty keep the current HSPs. For
        /// example, passing only HspIds {7} with null sequences keeps the sequences and maps and
        /// selects HSP 7.
        /// </summary>
        public void Select(BlastSelection newSelection) {
            if (newSelection.SelectedAlignedSeqIds != null && newSelection.SelectedAlignedSeqIds.Count > 0) {
                Selection = newSelection;
            } else {
                Selection = new BlastSelection() {
                    SelectedAlignedSeqIds = newSelection.SelectedAlignedSeqIds ?? selection.SelectedAlignedSeqIds,
                    SelectedHspIds =  (newSelection.SelectedHspIds == null || newSelection.SelectedHspIds.Count == 0) ? selection.SelectedHspIds : newSelection.SelectedHspIds,
                    SelectedMapIds = newSelection.SelectedMapIds ?? selection.SelectedMapIds
                };
            }
        }

        /// <summary>
        /// A null meta returns with nothing changed. Otherwise every queued BlastDetailsRequest is
        /// cancelled first, so that no load meant for the old model completes into the new state.
        /// </summary>
        public void PopulateRealTimeBlast(BlastResultData blastResultData, BlastResultMeta blastResultMeta, string blastFilePath, SubjectSeqNameParserBase subjectSeqNameParser = null, bool resultsFromFriendlyFile = false) {
            if (blastResultMeta == null) return;
            Queue.CancelByArgs<BlastDetailsRequest>(request => true);
            selection = new BlastSelection();
            blastFileText = null;
            blastDataFileIsInFriendlyFormat = resultsFromFriendlyFile;
            model = new BlastDetailsModel(blastResultMeta);
            this._blastResultData = blastResultData;
            // Views are told at once that everything changed, so they clear while the new model is
            // filled in the background.
            OnDataChanged(Items.All);

            // Marks sequences, hits and maps busy until this request is disposed in the
            // completion, error or cancel callback.
            var request = new BlastDetailsRequest(busyCounter.SetBusy(Items.AlignedSeqs, Items.Hits, Items.Maps)) {
                Items = BlastDetailsRequest.Item.SequenceHits | BlastDetailsRequest.Item.MapsWithHits
            };
            // Runs off the UI thread: it loads the result data when none was passed, keeps the
            // file path only when that file exists, and then fills the model.
            var workTask = new WorkTaskInfo<BlastDetailsRequest, BlastDetailsUpdate>((req, s) => {

                if (this._blastResultData == null) {
                    this._blastResultData = blastResultsController.LoadBlastResult(model.BlastResultMeta);
                }

                if (!string.IsNullOrEmpty(blastFilePath) && File.Exists(blastFilePath)) {
                    model.BlastFilePath = blastFilePath;
                } else {
                    model.BlastFilePath = null;
                }

                return Utils.PopulateBlastDetailsModel(model, ref _blastResultData, subjectSeqNameParser, Logger, BlastStore, s);
            }, null, (req, u) => {
                try {
                    OnDataChanged(Items.All);

                    var alignedSeqs = GetAlignedSequences();
                    if (alignedSeqs != null && alignedSeqs.Count > 0) {
                        var seqIds = alignedSeqs.Select(s => s.Id).ToList();
                        Select(new BlastSelection() {SelectedAlignedSeqIds = seqIds});
                    }
                } finally {
                    req.Dispose();
                }
            }, HandleLoadError, SyncContext, false, req => req.Dispose());
            // A refused enqueue never runs any callback, so the request is disposed here instead.
            if (!Queue.EnqueueTask(workTask, request, true, DbBucket)) request.Dispose();
        }

        /// <summary>
        /// Swaps in a model that is already built, with no background load. _blastResultData and
        /// the friendly-format flag keep their earlier values.
        /// </summary>
        public void PopulateRealTimeBlast(BlastDetailsModel newModel, bool generateFriendlyFile = true) {
            if (newModel == null) return;

            Queue.CancelByArgs<BlastDetailsRequest>(request => true);
            selection = new BlastSelection();
            model = newModel;
            blastFileText = null;
            OnDataChanged(Items.All);
        }

        /// <summary>
        /// Returns what the model already holds. Missing map items come from BatchedMapLoader and
        /// missing sequences from a queued request; each path raises a data-changed notification
        /// when it finishes, and views then call this again to get the full list.
        /// </summary>
        public IList<BlastHspResult> GetHspResults(ICollection<NumId> alignedSeqIds) {
            ICollection<NumId> pendingMapItemIds;
            ICollection<NumId> pendingSeqIds;

            var hitResults = model.GetHspResults(alignedSeqIds, out pendingMapItemIds, out pendingSeqIds);
            if (pendingMapItemIds != null && pendingMapItemIds.Count > 0) {

                BatchedMapLoader.LoadAsync(pendingMapItemIds, kvps => {
                    model.UpdateMapItems(kvps.Select(kvp => (IMapItem)kvp.Value).ToList());
                    OnDataChanged(Items.Maps | Items.Hsps);
                }, true);
            }

            if (pendingSeqIds != null && pendingSeqIds.Count > 0) {
                QueueLoadAlignedSeqs(pendingSeqIds);
            }

            return hitResults;
        }

        /// <summary>
        /// Empty list, not null, when no aligned sequence is selected.
        /// </summary>
        public IList<BlastHspResult> GetVisibleHspResults() {
            var visibleIds = selection.SelectedAlignedSeqIds;
            if (visibleIds == null || visibleIds.Count == 0) return new List<BlastHspResult>();

            return GetHspResults(visibleIds);
        }

        /// <summary>
        /// A null or empty collection clears the filter. The call returns silently only when both
        /// the old and the new filter are null; any other call stores a copy and notifies Hsps,
        /// even if the set is unchanged.
        /// </summary>
        public void FilterHspIdsList(ICollection<NumId> hspIds) {
            var newHspIds = hspIds != null && hspIds.Count > 0 ? new HashSet<NumId>(hspIds) : null;
            if (filteredHspIds == null && newHspIds == null) {
                return;
            }

            filteredHspIds = newHspIds;
            OnDataChanged(Items.Hsps);
        }

        /// <summary>
        /// Uses only the first selected HSP; null when none is selected or the model has no
        /// sequence for it.
        /// </summary>
        public BlastAlignedSequence GetSeqForSelectedHsp() {
            var hspId = Selection.FirstSelectedHspId;
            if (!hspId.HasValue) return null;

            BlastAlignedSequence seq;
            return model.GetAlignedSequenceForHsp(hspId.Value, out seq) ? seq : null;
        }


        /// <summary>
        /// Built around the first selected HSP. The filter is applied to the returned map set's HSP
        /// sets in place. Pending map items request MapsWithHits, and a valid pending map set id
        /// requests MapSetMetadata; both ride on one request that marks Hits and Maps busy.
        /// </summary>
        public BlastMapSetInfo GetSelectedMapSetHsps() {
            var hspId = Selection.FirstSelectedHspId;
            if (!hspId.HasValue) return null;

            ICollection<NumId> pendingMapItemIds;
            ICollection<NumId> pendingMapHspAlignedSeqIds;
            NumId? selectedMapId;
            NumId? pendingMapSetId;
            var mapSet = model.GetMapSetHspsForHsp(Selection.SelectedAlignedSeqIds, hspId.Value, out pendingMapItemIds, out pendingMapHspAlignedSeqIds, out selectedMapId, out pendingMapSetId);

            if (filteredHspIds != null) {
                foreach(var map in mapSet.Maps) {
                    map.Hsps.RemoveWhere(h => !filteredHspIds.Contains(h.Id));
                }
            }

            var items = BlastDetailsRequest.Item.None;
            if (pendingMapItemIds != null && pendingMapItemIds.Count > 0) {
                items |= BlastDetailsRequest.Item.MapsWithHits;
            }

            if (pendingMapSetId.HasValue && pendingMapSetId.Value.IsValid) {
                items |= BlastDetailsRequest.Item.MapSetMetadata;
            }

            if (items != BlastDetailsRequest.Item.None) {
                QueueLoadUpdates(new BlastDetailsRequest(busyCounter.SetBusy(Items.Hits, Items.Maps)) {
                    Items = items,
                    MapIds = pendingMapItemIds,
                    AlignedSeqIds = pendingMapHspAlignedSeqIds,
                    MapSetId = pendingMapSetId,
                    SelectedMapId = selectedMapId
                });
            }

            return mapSet;
        }

        /// <summary>
        /// Uses the first selected map. If the model knows the map's set, that set id is sent as
        /// the only entry of MapIds with MapsWithHits; pending ids are sent as AlignedSeqIds with
        /// SequenceHits. Only Maps is marked busy.
        /// </summary>
        public BlastMapInfo GetSelectedMapHsps() {
            if (Selection.SelectedMapIds == null || Selection.SelectedMapIds.Count == 0) return null;

            var mapId = Selection.SelectedMapIds.FirstOrDefault();
            ICollection<NumId> pendingMapItemIds;
            NumId? mapSetId;
            var mapHsps = model.GetHspsForMap(Selection.SelectedAlignedSeqIds, mapId, out mapSetId, out pendingMapItemIds);

            var items = BlastDetailsRequest.Item.None;
            if (mapSetId.HasValue) {
                items |= BlastDetailsRequest.Item.MapsWithHits;
            }
            if (pendingMapItemIds != null && pendingMapItemIds.Count > 0) {
                items |= BlastDetailsRequest.Item.SequenceHits;
            }

            if (items != BlastDetailsRequest.Item.None) {
                QueueLoadUpdates(new BlastDetailsRequest(busyCounter.SetBusy(Items.Maps)) {
                    Items = items,
                    MapIds = mapSetId == null ? null : new[] { mapSetId.Value },
                    AlignedSeqIds = pendingMapItemIds
                });
            }

            return mapHsps;
        }

        /// <summary>
        /// Empty array, not null, when no HSP is selected.
        /// </summary>
        public ICollection<BlastHspResult> GetSelectedHsps() {
            var hspIds = Selection.SelectedHspIds;
            if (hspIds == null || hspIds.Count == 0) return new BlastHspResult[0];

            return model.GetHspsById(hspIds);
        }

        public ICollection<NumId> GetMapIdsForSelectedHsps() {
            var hspIds = Selection.SelectedHspIds;
            if (hspIds == null || hspIds.Count == 0) return new NumId[0];

            return model.GetMapsByHspIds(hspIds);
        }

        /// <summary>
        /// False when no HSP is selected or the model cannot resolve a map set for the first one.
        /// </summary>
        public bool SameMapSetSelected(NumId mapSetId) {
            var hspId = Selection.FirstSelectedHspId;
            if (!hspId.HasValue) return false;

            NumId id = default(NumId);
            return model.GetMapSetIdForHsp(hspId.Value, out id) && id == mapSetId;
        }

        public IList<BlastAlignedSequence> GetAlignedSequences() {
            return model.ListAlignedSequences();
        }

        /// <summary>
        /// The sequence is taken from the first selected HSP when HSPs are selected, even if
        /// sequences are selected too; only with no HSPs does the first selected sequence id apply.
        /// When the text is not loaded yet the result is whatever TryGetAlignedSeqText left, and a
        /// SequenceText load is queued for a valid id.
        /// </summary>
        public BlastAlignedSeqInfo GetSelectedAlignedSeqText() {
            var seqId = NumId.INVALID_ID;

            var hspIds = Selection.SelectedHspIds;
            if (hspIds != null && hspIds.Count > 0) {
                BlastAlignedSequence seq;
                if (model.GetAlignedSequenceForHsp(hspIds.First(), out seq)) {
                    seqId = seq.Id;
                }
            } else if (Selection.SelectedAlignedSeqIds != null) {
                seqId = Selection.SelectedAlignedSeqIds.FirstOrDefault();
            }

            // An HSP whose sequence the model cannot find leaves the id invalid, so the result is
            // null.
            if (seqId == NumId.INVALID_ID) return null;

            BlastAlignedSeqInfo sequenceInfo;
            if (!model.TryGetAlignedSeqText(seqId, out sequenceInfo) && seqId.IsValid) {
                var request = new BlastDetailsRequest(busyCounter.SetBusy(Items.AlignedSeqs)) {
                    AlignedSeqIds = new[]{seqId},
                    Items = BlastDetailsRequest.Item.SequenceText
                };
                QueueLoadUpdates(request);
            }

            return sequenceInfo;
        }

        public int CountAlignedSequences() {
            return model.CountAlignedSequences();
        }

        /// <summary>
        /// One ordered pair per selected HSP that has a non-empty alignment; HSPs without an Hsp
        /// object or alignment text are skipped.
        /// </summary>
        public ICollection<KeyValuePair<NumId, string>> GetAlignmentsForSelectedHsps() {

            var alignments = new LinkedDictionary<NumId, string>();
            var hsps = GetSelectedHsps();
            if (hsps != null && hsps.Count > 0) {
                alignments.AddRange(hsps.Where(hsp => hsp.Hsp != null && !string.IsNullOrEmpty(hsp.Hsp.Alignment)).Select(hsp => new KeyValuePair<NumId, string>(hsp.Id, hsp.Hsp.Alignment)));
            }

            return alignments.ToArray();
        }

        /// <summary>
        /// Returns true even when the queue refuses the task. The request is a BlastDetailsRequest,
        /// so PopulateRealTimeBlast and Dispose cancel it as well.
        /// </summary>
        public bool LoadBlastFile() {
            var request = new BlastDetailsRequest(busyCounter.SetBusy(Items.File)) {
                Items = BlastDetailsRequest.Item.File,
            };
            var task = new WorkTaskInfo<BlastDetailsRequest, string>(
                (req, s) => Utils.ReadFileFromBlastDetailsModel(model, !blastDataFileIsInFriendlyFormat, blastResultsController),
                null,
                (req, txt) => {
                    // A null read result becomes a fixed message, so a finished load never leaves
                    // the text null.
                    blastFileText = txt ?? "Can't load file";
                    OnDataChanged(Items.File);
                    req.Dispose();
                },
                (req, ex) => {
                    this.OnError(new Exception("An error occurred while loading the blast file", ex));
                    req.Dispose();
                },
                SyncContext,
                true,
                req => req.Dispose()
            );

            if (!Queue.EnqueueTask(task, request, true, null)) request.Dispose();
            return true;
        }

        /// <summary>
        /// Null until a file load has completed.
        /// </summary>
        public string GetBlastFileText() {
            return blastFileText;
        }

        public void ClearBlastFileText() {
            blastFileText = null;
        }

        /// <summary>
        /// Requests sequence metadata and hits together and marks Hits and Maps busy.
        /// </summary>
        private void QueueLoadAlignedSeqs(ICollection<NumId> missingSeqIds) {
            if (missingSeqIds == null || missingSeqIds.Count == 0) return;

            var request = new BlastDetailsRequest(busyCounter.SetBusy(Items.Hits, Items.Maps)) {
                AlignedSeqIds = missingSeqIds,
                Items = BlastDetailsRequest.Item.SequenceMetadata | BlastDetailsRequest.Item.SequenceHits
            };

            QueueLoadUpdates(request);
        }

        /// <summary>
        /// With no BlastStore or model the request is not enqueued and the method returns.
        /// </summary>
        private void QueueLoadUpdates(BlastDetailsRequest request) {
            if (this.BlastStore == null || this.Model == null) return;

            // The map set is fetched before the store call, and its result decides which flags the
            // store still has to load.
            var task = new WorkTaskInfo<BlastDetailsRequest, BlastDetailsUpdate>((req, s) => {
                var performanceTracker = SessionLogger.TrackPerformance(Logger, "RealTimeBlast.Update", req.Items);
                
                var update = new BlastDetailsUpdate();
                var loadItems = req.Items;
                if (loadItems.HasFlag(BlastDetailsRequest.Item.MapsWithHits) ||
                    loadItems.HasFlag(BlastDetailsRequest.Item.MapSetMetadata)) {
                    if (req.MapSetId != null && req.MapSetId.Value.IsValid) { // Maps
                        update.RequestedMapSetId = req.MapSetId.Value;
                        update.MapSetMapList = this.PlateStore.GetMapsForMapSet(req.MapSetId.Value, MAX_MAPS_PER_MAP_SET, false);
                        
                        // Example: TotalCount 250 gives at most 100 maps, cut to those with a
                        // chromosome; their ids leave req.MapIds, MapsWithHits stays so the store
                        // loads the rest, and MapSetMetadata is cleared. With TotalCount 60 both
                        // map flags are cleared.
                        if (update.MapSetMapList?.Maps != null) {
                            // do not load alignment for more than 100 maps in a mapset
                            if (update.MapSetMapList.TotalCount > MAX_MAPS_PER_MAP_SET) { 
                                update.MapSetMapList.Maps = update.MapSetMapList.Maps.Where(m => m.Chromosome != null).ToList();  // don't encumber the front end with a big just ignored list
                                if (req.MapIds?.Any()==true) {
                                    req.MapIds.RemoveWhere(id => update.MapSetMapList.Maps.Any(m => m.MapId == id));
                                }
                                loadItems &= ~BlastDetailsRequest.Item.MapSetMetadata;
                            }
                            else {
                                loadItems &= ~(BlastDetailsRequest.Item.MapsWithHits | BlastDetailsRequest.Item.MapsWithHits | BlastDetailsRequest.Item.MapSetMetadata);
                            }
                        }
                    }
                }

                // If clearing the map flags left nothing to load, the store is skipped and only
                // the map set update reaches the model.
                if (loadItems != BlastDetailsRequest.Item.None) {
                    var dataUpdate = BlastStore.LoadBlastDetails(req, loadItems);
                    // The store's map list is merged with the one built above before it replaces
                    // the update; RequestedMapSetId and MapSetMapList from that local object are
                    // copied over when a map set list was fetched.
                    dataUpdate.MapList = MapItemList.Merge(dataUpdate.MapList, update.MapList);
                    if (update.MapSetMapList != null) {
                        dataUpdate.RequestedMapSetId = update.RequestedMapSetId;
                        dataUpdate.MapSetMapList = update.MapSetMapList;
                    }
                    update = dataUpdate;
                }

                // The model is updated here, on the worker, before the completion callback
                // notifies the views.
                model.Update(new[] { update });
                update.PerformanceTracker = performanceTracker;
                return update;
            }, null, (req, u) => {
                try {
                    var items = Items.Hits | Items.Maps;
                    if (req.Items.HasFlag(BlastDetailsRequest.Item.SequenceText)) {
                        items |= Items.AlignedSeqs;
                    }
                    OnDataChanged(items);
                }finally {
                    req.Dispose();
                    SessionLogger.EndTrackPerformance(Logger, u.PerformanceTracker);
                }
            }, HandleLoadError, SyncContext, false, req => req.Dispose());

            if (!Queue.EnqueueTask(task, request, true, DbBucket)) {
                request.Dispose();
            }
        }

        /// <summary>
        /// Shared error callback of the queued loads: it logs, raises Error, then disposes the
        /// request.
        /// </summary>
        private void HandleLoadError(BlastDetailsRequest arg, Exception ex) {
            SessionLogger.LogExceptionAsync(Logger, ex);
            this.OnError(ex);
            arg.Dispose();
        }

        private void OnError(Exception ex) {
            // Copied to a local so that an unsubscribe between the check and the call cannot null
            // the delegate.
            var handler = Error;
            if (handler != null) handler(this, new ErrorEventArgs(ex));
        }

        /// <summary>
        /// Only the aligned-sequence ids the model reports as missing are queued; an empty result
        /// queues nothing.
        /// </summary>
        private void LoadMissingItems(BlastSelection sel) {
            if (sel.SelectedAlignedSeqIds != null) {
                QueueLoadAlignedSeqs(model.GetMissingSeqIds(sel.SelectedAlignedSeqIds));
            }
        }

        /// <summary>
        /// Resolved from Hades in the constructor; it loads result data and reads the BLAST file.
        /// </summary>
        private BlastResultsController blastResultsController;

        #region views

        readonly IList<IBlastView> views;

        /// <summary>
        /// A view that is already attached is ignored. Form is tested before Control because a Form
        /// is also a Control, so forms detach on FormClosing and other controls on Disposed. With
        /// update set, the view gets a full refresh right away, without going through the batcher.
        /// </summary>
        public void AttachView(IBlastView view, bool update = true) {

            if (!views.Contains(view)) {
                views.Add(view);
                view.Controller = this;
                if (view is Form) {
                    ((Form) view).FormClosing += form_FormClosing;
                } else if (view is Control) {
                    ((Control)view).Disposed += control_Disposed;
                }
                if (update) {
                    view.HandleDataChanged(Items.All, Items.All);
                }
            }
        }

        /// <summary>
        /// Unsubscribes only when the view was attached.
        /// </summary>
        public void DetachView(IBlastView view) {
            if (views.Remove(view)) {
                UnsubscribeEvents(view);
            }
        }

        /// <summary>
        /// Keeps the same Form-before-Control order as AttachView, so the handler that was added is
        /// the one removed.
        /// </summary>
        private void UnsubscribeEvents(object o) {
            if (o is Form) {
                ((Form)o).FormClosing -= form_FormClosing;
            } else if (o is Control) {
                ((Control)o).Disposed -= control_Disposed;
            }
        }

        /// <summary>
        /// The sender is cast with as, so a sender that is not a view detaches nothing.
        /// </summary>
        private void control_Disposed(object sender, EventArgs e) {
            DetachView(sender as IBlastView);
        }

        private void form_FormClosing(object sender, FormClosingEventArgs e) {
            DetachView(sender as IBlastView);
        }

        #endregion

        #region events notification

        /// <summary>
        /// Data and selection changes share one batcher; each notification leaves the other half
        /// None.
        /// </summary>
        protected virtual void OnDataChanged(Items items) {
            viewUpdateBatcher.Add(new ViewNotification(items, Items.None));
        }

        protected virtual void OnSelectionChanged(Items items) {
            viewUpdateBatcher.Add(new ViewNotification(Items.None, items));
        }

        /// <summary>
        /// Built in the constructor with a 100 ms lifespan and a batch size of 100000.
        /// </summary>
        readonly Batcher<ViewNotification> viewUpdateBatcher;
        /// <summary>
        /// Captured on the thread that constructs the controller; it is null when that thread has
        /// no synchronization context.
        /// </summary>
        readonly System.Threading.SynchronizationContext uiContext = System.Threading.SynchronizationContext.Current;
        const long UPDATE_THROTTLE_MILLIS = 100;

        /// <summary>
        /// Merges the batch into one call per view. For example, OnDataChanged(Hsps) followed by
        /// OnSelectionChanged(Maps) in the same batch gives HandleDataChanged(Hsps, Maps). A batch
        /// whose flags are all None notifies nobody.
        /// </summary>
        private void view_UpdateBatch(ICollection<ViewNotification> batch) {
            var dataItems = Items.None;
            var selectionItems = Items.None;

            foreach (var args in batch) {
                dataItems |= args.DataItems;
                selectionItems |= args.SelectionItems;
            }

            if (dataItems == Items.None && selectionItems == Items.None) return;

            // Each view is called on the UI thread that made this controller, also while the view
            // has no handle yet. The loop variable is copied so each closure calls its own view.
            foreach (var view in views) {
                var view1 = view;
                if (uiContext != null) uiContext.Post(s => view1.HandleDataChanged(dataItems, selectionItems), null);
                else (view as Control).OnUiThread(() => view1.HandleDataChanged(dataItems, selectionItems));
            }
        }

        /// <summary>
        /// Value-equal pair of data and selection flags, the unit queued on the batcher.
        /// </summary>
        struct ViewNotification : IEquatable<ViewNotification>{
            public readonly Items DataItems;
            public readonly Items SelectionItems;

            public ViewNotification(Items dataItems, Items selectionItems) {
                DataItems = dataItems;
                SelectionItems = selectionItems;
            }

            public bool Equals(ViewNotification other) {
                return DataItems == other.DataItems && SelectionItems == other.SelectionItems;
            }

            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) return false;
                return obj is ViewNotification && Equals((ViewNotification) obj);
            }

            public override int GetHashCode() {
                unchecked {
                    return ((int) DataItems*397) ^ (int) SelectionItems;
                }
            }
        }

        /// <summary>
        /// Any busy change sends the union of every busy key, not only the changed one, so each
        /// view shows the whole busy state.
        /// </summary>
        private void busy_Changed(object sender, BusyChangedEventArgs<Items> e) {
            Items busyItems;
            lock (Model.SyncRoot) {
                busyItems = CombineItems(busyCounter.AllBusyKeys);
            }

            foreach (var baseControl in views) {
                var baseControl1 = baseControl;
                (baseControl as Control).OnUiThread(() => baseControl1.HandleBusyChanged(busyItems));
            }
        }

        /// <summary>
        /// Example: Hits | Maps gives Hits, Maps and All; None is never yielded because its value
        /// is zero.
        /// </summary>
        private static IEnumerable<Items> SplitItems(Items items) {
            return ALL_ITEMS.Where(flag => (items & flag) != Items.None);
        }

        private static Items CombineItems(IEnumerable<Items> items) {
            return items.Aggregate(Items.None, (current, item) => current | item);
        }

        protected virtual void OnBusyChanged(Items items) {
            foreach (var view in views) {
                var view1 = view;
                (view as Control).OnUiThread(() => view1.HandleBusyChanged(items));
            }
        }

        #endregion

        private readonly Qualara.Threading.BusyCounter<Items> busyCounter;
        private BlastDetailsModel model;

        /// <summary>
        /// A model with null meta is created so that getters have something to read before the
        /// first population.
        /// </summary>
        public BlastHitDetailsController() {
            model = new BlastDetailsModel(null);
            views = new List<IBlastView>();
            this.busyCounter = new BusyCounter<Items>();
            busyCounter.BusyChanged += busy_Changed;
            // Notifications raised from worker threads or in quick bursts are merged here before
            // any view is called.
            this.viewUpdateBatcher = new Batcher<ViewNotification>(view_UpdateBatch, batchSize: 100000, batchLifespanMillis: UPDATE_THROTTLE_MILLIS);

            blastResultsController = Hades.Get<BlastResultsController>();
        }

        /// <summary>
        /// Cancels every queued BlastDetailsRequest and stops the batcher; attached views stay in
        /// the list.
        /// </summary>
        public void Dispose() {
            Queue.CancelByArgs<BlastDetailsRequest>(request => true);
            viewUpdateBatcher.Dispose();
        }
    }
}
