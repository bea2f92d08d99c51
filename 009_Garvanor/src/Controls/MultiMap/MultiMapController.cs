/*
 * Keeps the state of a multi-line map view. That state is which variety lines are displayed, which
 * one is the reference, the selected span, the pinned highlights and the connector sets that link
 * lines. Public methods change it under SyncRoot and then call UpdateViews with MultiMapUpdate
 * flags naming what changed. Store reads run as queued tasks: the first delegate does the work,
 * and the second applies the result under the lock and returns its own flags. RebuildConnectors
 * runs after every change to the reference, the displayed lines, the neighbours or the connector
 * switches. It recomputes ConnectorSets and queues the feature loads and connector calculations
 * still missing. Lines that were seen but are not displayed sit in a separate counted table, so
 * their metadata and common counts can be reused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using NorveRel.Orth;
using NorveRel.Session;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Statistics.Clustering;
using Qualara.Threading;
using JetBrains.Annotations;
using Garvanor.Tracks;

namespace Garvanor.Controls.MultiMap {
    /// <summary>
    /// Queued tasks use VarietyLineTask arguments, so cancellation can filter pending work by the
    /// line or key each task carries.
    /// </summary>
    public class MultiMapController : MultiMapControllerBase<IMultiMapController, VarietyLineTask>, IMultiMapController, IDisposable {
        private MultiMapStore _multiMapStore;

        /// <summary>
        /// A new store is pushed into every highlight resolver, so resolvers and controller read
        /// from the same store. Assigning the same instance does nothing.
        /// </summary>
        public override MultiMapStore MultiMapStore { get => _multiMapStore; set { if (_multiMapStore != value) { _multiMapStore = value; foreach (var resolver in highlightResolvers) { resolver.MultiMapStore = value; } } } }

        /// <summary>
        /// Null until a config task completes. LoadConfig and DoLoadConfig test it to skip the
        /// store read.
        /// </summary>
        private IMultiMapControllerConfig config;

        private IItemHighlightManager _itemHighlightManager;

        /// <summary>
        /// The setter unsubscribes HighlightChanged from the old manager before subscribing to the
        /// new one, so at most one manager drives auto-pinning. Dispose detaches the handler as
        /// well.
        /// </summary>
        [UsedImplicitly]
        
        public IItemHighlightManager ItemHighlightManager { get => _itemHighlightManager; set { if (!Equals(_itemHighlightManager, value)) { if (_itemHighlightManager != null) { _itemHighlightManager.ItemHighlightChanged -= HighlightChanged; } _itemHighlightManager = value; if (_itemHighlightManager != null) _itemHighlightManager.ItemHighlightChanged += HighlightChanged; } } }
        /// <summary>
        /// Displayed lines keyed by id; the reference line is also an entry here. The order of
        /// Values decides which line AutoUpdateReference promotes and the order DisplayedLines
        /// returns.
        /// </summary>
        private readonly IDictionary<NumId, ChosenVarietyLine> chosenLines; // more convenient to have it here
        /// <summary>
        /// Snapshot of the displayed lines taken when SortOrder was last reported. Null makes the
        /// next CheckSortOrder with common counts report SortOrder again.
        /// </summary>
        private HashSet<ChosenVarietyLine> oldSortedLines;
        /// <summary>
        /// Lines known but not displayed, each with a count. LoadAvailableLines and RemoveLines add
        /// or increment entries, ForgetLines decrements them, and a line leaves this table when it
        /// becomes displayed.
        /// </summary>
        private readonly IDictionary<NumId, ExtraLineInfo> nonChosenLines;
        /// <summary>
        /// Each declared neighbour key maps to itself. A lookup with an equal key therefore returns
        /// the stored key, whose FromLine records the declared orientation that RebuildConnectors
        /// checks.
        /// </summary>
        private IDictionary<ConnectorSetKey, ConnectorSetKey> neighborLines;

        /// <summary>
        /// Fixed at construction. HighlightChanged asks each resolver only for items of its
        /// SupportedType, in this order.
        /// </summary>
        private readonly IList<IItemHighlightResolver> highlightResolvers;

        /// <summary>
        /// Guards the line tables, the reference, the spans, the pin sets and the neighbour table.
        /// Task completion delegates take it again before they touch this state.
        /// </summary>
        private readonly object SyncRoot = new object();

        /// <summary>
        /// Always one of the entries in chosenLines, or null when there is no reference.
        /// </summary>
        private ChosenVarietyLine _referenceLine;
        /// <summary>
        /// Both spans are in reference-line coordinates. Their getters hand out clones, so callers
        /// cannot change the stored intervals.
        /// </summary>
        private IntervalD _selectedSpan;
        private IntervalD _tempSelectedSpan;

        /// <summary>
        /// Union of manual and automatic pins, rebuilt as a new set by RebuildPinnedFeatures. The
        /// two source sets start null.
        /// </summary>
        private HashSet<IItemHighlight> _pinnedFeatures;
        private ICollection<IItemHighlight> manuallyPinnedFeatures;
        private ICollection<IItemHighlight> autoPinnedFeatures;

        private ITaskQueue _queue;
        private IBucket daoBucket;

        private const int MAX_CONNECTORS_PER_SET = 500;
        private const int CONNECTOR_BIN_COUNT = 50;
        private const int MIN_CONNECTORS_PER_BIN = 1;

        /// <summary>
        /// No config is loaded here. Initialize starts that load, and the resolvers get a store
        /// only when MultiMapStore is assigned.
        /// </summary>
        public MultiMapController() {
            chosenLines = new LinkedDictionary<NumId, ChosenVarietyLine>();
            nonChosenLines = new Dictionary<NumId, ExtraLineInfo>();
            neighborLines = new Dictionary<ConnectorSetKey, ConnectorSetKey>();
            oldSortedLines = null;
            config = null;
            highlightResolvers = new IItemHighlightResolver[] {
                new MarkerHighlightResolver(),
                new MappingHighlightResolver(),
                new AnnotHighlightResolver(),
                new AnnotGroupHighlightResolver()
            };
        }

        /// <summary>
        /// Export is handled entirely by the handler registered for the given track type.
        /// </summary>
        public MultiMapExportModel PrepareForExport(TrackType trackType) {
            return GetTrackTypeHandler(trackType).PrepareForExport();
        }

        /// <summary>
        /// The handler runs at once on the caller's thread when the config is cached. Otherwise it
        /// runs from the task completion with the loaded config.
        /// </summary>
        public void LoadConfig(Action<IMultiMapControllerConfig> completionHandler = null) {
            if (config != null) {
                completionHandler?.Invoke(config);
                return;
            }
            lock (SyncRoot) {
                // Rechecked under the lock in case a completion stored the config between the
                // unlocked check and taking the lock. Calls made while a load is still pending
                // each queue their own task.
                if (config != null) {
                    completionHandler?.Invoke(config);
                    return;
                }

                EnqueueTask(
                    (arg, status) => DoLoadConfig(),
                    (arg, result) => {
                        // Only this completion stores the config. The flag returned below reports
                        // the change to the views.
                        lock (SyncRoot) {
                            config = result;
                        }

                        completionHandler?.Invoke(result);
                        return MultiMapUpdate.Config;
                    },
                    new LoadConfigTask(),
                    true
                );
            }
        }

        /// <summary>
        /// Runs inside tasks. It returns the cached config when present, but never stores what it
        /// reads, so LoadAvailableLines and LoadRelatedLines read the store again until LoadConfig
        /// has completed.
        /// </summary>
        private IMultiMapControllerConfig DoLoadConfig() {
            if (config != null) return config;
            return MultiMapStore.LoadMultiMapConfig();
        }

        /// <summary>
        /// Starting the config load at initialization lets later available-line and related-line
        /// queries find the organism and track name filters already cached.
        /// </summary>
        protected override void Initialize() {
            LoadConfig();
        }

        #region Reference Line

        public IVarietyLine ReferenceLine {
            get {
                lock (SyncRoot) {
                    return _referenceLine?.Line;
                }
            }
            // Changing the reference wipes all counts computed against the old one, reuses or
            // creates the displayed entry for the new line, and requeues features, counts and
            // connectors. Views always get the reference, displayed-line, property and feature
            // flags.
            set {
                var update = MultiMapUpdate.None;
                lock (SyncRoot) {
                    CheckDisposed();

                    var oldReferenceLine = _referenceLine?.Line;
                    if (Equals(oldReferenceLine, value)) {
                        return;
                    }

                    // Runs before the switch so counting tasks for the old reference are cancelled
                    // and stale common counts are cleared. Sets from the new reference are dropped
                    // to be recomputed.
                    ClearConnectors(oldReferenceLine, value);
                    if (value != null) {
                        // A reference that is not yet displayed is added to the displayed lines
                        // and leaves the non-displayed table.
                        if (!chosenLines.TryGetValue(value.LineId, out var chosenLine)) {
                            chosenLine = new ChosenVarietyLine((VarietyLine)value);
                            chosenLines[value.LineId] = chosenLine;
                            nonChosenLines.Remove(chosenLine.Line.LineId);
                        }

                        // The old reference takes over the new line's previous connector switch,
                        // so the two lines swap flags. Example: if the new line had connectors
                        // off, the old reference ends up with connectors off.
                        if (oldReferenceLine != null) {
                            oldReferenceLine.EnableConnectors = chosenLine.Line.EnableConnectors;
                        }
                        // The reference always has connectors enabled. RebuildConnectors reads the
                        // flag when deciding which sets to keep.
                        chosenLine.Line.EnableConnectors = true;
                        _referenceLine = chosenLine;
                        using (Queue.Suspend()) {
                            HandleNewLine(_referenceLine.Line);
                            QueueLoadCommonConnectorCount();
                            update |= RebuildConnectors();
                        }
                    } else {
                        _referenceLine = null;
                        update |= RebuildConnectors();
                    }

                    // A new reference, or none, resets both spans to its full extent.
                    update |= SelectEntireReferenceLine();
                }

                UpdateViews(MultiMapUpdate.Reference | MultiMapUpdate.DisplayedLines | MultiMapUpdate.LineProperties | MultiMapUpdate.Features | update | CheckSortOrder());
            }
        }
        #endregion
        #region Connections
        /// <summary>
        /// Returns a new list, so callers can iterate it without holding SyncRoot.
        /// </summary>
        public IList<IVarietyLine> DisplayedLines {
            get {
                lock (SyncRoot) {
                    return chosenLines.Values.Select(cl => (IVarietyLine)cl.Line).ToList();
                }
            }
        }

        /// <summary>
        /// Lines already displayed are skipped, including repeats within the input, because the
        /// check sees entries added earlier in the loop. Every input must be a VarietyLine or the
        /// cast throws.
        /// </summary>
        public void AddLines(IEnumerable<IVarietyLine> linesToAdd) {
            CheckDisposed();

            var addedLines = new List<IVarietyLine>();
            lock (SyncRoot) {
                foreach (var line in linesToAdd) {
                    if (!chosenLines.ContainsKey(line.LineId)) {
                        chosenLines[line.LineId] = new ChosenVarietyLine((VarietyLine)line);
                        addedLines.Add(line);
                        nonChosenLines.Remove(line.LineId);
                    }
                }

                if (addedLines.Count == 0) {
                    return;
                }

                var update = MultiMapUpdate.DisplayedLines;
                // With no reference, the first displayed line is promoted. That call already
                // queues counts for every line, which is why the count step below checks the
                // Reference flag.
                if (_referenceLine?.Line == null) {
                    update |= AutoUpdateReference();
                }

                // Views learn of the new lines before their feature loads and connector tasks are
                // queued below.
                UpdateViews(update | CheckSortOrder());

                foreach (var line in addedLines) {
                    HandleNewLine(line);
                }

                if ((update & MultiMapUpdate.Reference) == 0) {
                    // Counts are queued only for the newly added lines, and the reference is left
                    // out because it has no count against itself.
                    QueueLoadCommonConnectorCount(null, _referenceLine?.Line == null ? addedLines : addedLines.Where(l => !Equals(_referenceLine?.Line, l)).ToList(), null);
                }
            }
        }

        /// <summary>
        /// Replaces the reference and the displayed set in one step, then notifies views once with
        /// the combined flags.
        /// </summary>
        public void ReplaceLines(IVarietyLine newReferenceLine, ICollection<IVarietyLine> newDisplayedLines) {
            CheckDisposed();

            var update = MultiMapUpdate.None;

            lock (SyncRoot) {
                update = DoReplaceLines(newReferenceLine, newDisplayedLines) | update;
            }

            UpdateViews(update);
        }

        /// <summary>
        /// Normalises the inputs first. A missing reference becomes the first displayed line; a
        /// missing display list becomes just the reference; a reference absent from the list is
        /// appended to the caller's own collection. With both null, the reference is cleared and
        /// every line is removed.
        /// </summary>
        private MultiMapUpdate DoReplaceLines(IVarietyLine newReferenceLine, ICollection<IVarietyLine> newDisplayedLines) {
            if (newReferenceLine == null) {
                if (newDisplayedLines != null) {
                    newReferenceLine = newDisplayedLines.FirstOrDefault();
                }
            } else if (newDisplayedLines == null) {
                newDisplayedLines = new List<IVarietyLine> { newReferenceLine };
            } else if (!newDisplayedLines.Contains(newReferenceLine)) {
                newDisplayedLines.Add(newReferenceLine);
            }

            var update = MultiMapUpdate.None;

            // The flag is true when the reference is unchanged. linesAlreadyShown compares the
            // sets of current and requested lines, and when both match nothing is done and None is
            // returned.
            var displayedIdsAlreadyShown = Equals(_referenceLine?.Line, newReferenceLine);
            var linesAlreadyShown = new HashSet<IVarietyLine>(chosenLines.Values.Select(cl => cl.Line)).ContainsSameElementsFast(newDisplayedLines);
            if (displayedIdsAlreadyShown && linesAlreadyShown) {
                return update;
            }

            using (Queue.Suspend()) {

                if (!displayedIdsAlreadyShown) {
                    // From here on the reference switch mirrors the ReferenceLine setter, except
                    // that connector switches are not swapped and features load only when missing.
                    update |= MultiMapUpdate.Reference;
                    // Cancel previously scheduled tasks

                    ClearConnectors(_referenceLine?.Line, newReferenceLine);

                    // Switch reference
                    if (newReferenceLine != null) {
                        // If the new reference line is already shown, reuse its representation
                        if (!chosenLines.TryGetValue(newReferenceLine.LineId, out var chosenLine)) {
                            // An already displayed line keeps its existing entry, so its flags and
                            // loaded features are reused.
                            chosenLine = new ChosenVarietyLine((VarietyLine)newReferenceLine);
                            chosenLines[newReferenceLine.LineId] = chosenLine;
                            nonChosenLines.Remove(newReferenceLine.LineId);
                        }

                        _referenceLine = chosenLine;
                        // Connectors are forced on for the reference, matching the rule in the
                        // ReferenceLine setter.
                        _referenceLine.Line.EnableConnectors = true;
                        if (!newReferenceLine.IsLoaded()) {
                            QueueLoadFeatures(newReferenceLine);
                        }
                    } else {
                        _referenceLine = null;
                    }
                }

                if (!linesAlreadyShown) {
                    update |= MultiMapUpdate.DisplayedLines;
                    // Starts with every displayed id. Ids still requested are taken out below, so
                    // what remains are the lines to drop.
                    var linesToRemove = new HashSet<NumId>(chosenLines.Keys);

                    var newLines = new List<VarietyLine>();
                    if (newDisplayedLines != null) {
                        foreach (var line in newDisplayedLines) {
                            if (chosenLines.TryGetValue(line.LineId, out var _)) {
                                linesToRemove.Remove(line.LineId);
                            } else {
                                newLines.Add((VarietyLine)line);
                            }
                        }
                    }

                    // Pending tasks of dropped lines are cancelled before their entries go. Unlike
                    // RemoveLines, dropped lines are not moved into nonChosenLines and keep their
                    // features.
                    if (linesToRemove.Count > 0) {
                        // Cancel previously scheduled tasks
                        Queue.CancelByArgs<VarietyLineTask>(t => linesToRemove.Contains(t.LineId));

                        foreach (var lineId in linesToRemove) {
                            chosenLines.Remove(lineId);
                        }
                    }

                    // New lines leave the non-displayed table, and their features load only if not
                    // already present.
                    foreach (var line in newLines) {
                        nonChosenLines.Remove(line.LineId);

                        var chosenLine = new ChosenVarietyLine(line);
                        chosenLines[line.LineId] = chosenLine;
                        if (!line.IsLoaded()) {
                            QueueLoadFeatures(line);
                        }
                    }
                    // Clearing the snapshot makes CheckSortOrder report SortOrder for the new set
                    // once counts exist.
                    oldSortedLines = null;
                }


                // The spans are reset, then counts and connectors are queued, and the sort check
                // runs last so it sees the final displayed set.
                update |= SelectEntireReferenceLine();

                QueueLoadCommonConnectorCount();
                update |= RebuildConnectors();

                update |= CheckSortOrder();

            }

            return update;
        }

        /// <summary>
        /// Promotes the first displayed line to reference and returns Reference plus span and
        /// connector flags. With no displayed lines it leaves the reference field unchanged and
        /// returns None.
        /// </summary>
        private MultiMapUpdate AutoUpdateReference() {
            if (chosenLines.Count > 0) {
                var firstLoadedLine = chosenLines.Values.First();
                ClearConnectors(_referenceLine?.Line, firstLoadedLine?.Line);
                _referenceLine = firstLoadedLine;

                MultiMapUpdate update = SelectEntireReferenceLine();

                if (firstLoadedLine?.Line != null) {
                    firstLoadedLine.Line.EnableConnectors = true;
                }

                QueueLoadCommonConnectorCount();
                update |= RebuildConnectors();

                return MultiMapUpdate.Reference | update;
            }
            return MultiMapUpdate.None;
        }

        /// <summary>
        /// Sets both spans to the reference's full extent, [MinCoord, MinCoord + Length], or null
        /// when there is no reference. Example: MinCoord 100 and Length 50 give [100, 150]. A flag
        /// is set only for a span whose value changed under Equals.
        /// </summary>
        private MultiMapUpdate SelectEntireReferenceLine() {
            var update = MultiMapUpdate.None;
            var defaultSpan = _referenceLine?.Line is { } line ?
                    new IntervalD(line.MinCoord, line.MinCoord + line.Length) : null;
            if (!Equals(_selectedSpan, defaultSpan)) {
                _selectedSpan = defaultSpan;
                update |= MultiMapUpdate.SelectedSpan;
            }
            if (!Equals(_tempSelectedSpan, defaultSpan)) {
                _tempSelectedSpan = defaultSpan;
                update |= MultiMapUpdate.TempSelectedSpan;
            }

            return update;
        }

        /// <summary>
        /// Unknown lines are ignored, and views are notified only if at least one line was removed.
        /// A removed line loses its pending tasks, features and missing-feature list, so adding it
        /// again reloads everything.
        /// </summary>
        public void RemoveLines(IEnumerable<IVarietyLine> linesToRemove) {
            var removedAnyLines = false;
            var update = MultiMapUpdate.DisplayedLines | MultiMapUpdate.AvailableLines;
            CheckDisposed();

            lock (SyncRoot) {
                var removedReference = false;
                foreach (var l in linesToRemove) {
                    if (chosenLines.TryGetValue(l.LineId, out var chosenLine)) {
                        removedAnyLines = true;

                        chosenLines.Remove(l.LineId);
                        if (Equals(l, _referenceLine?.Line)) {
                            removedReference = true;
                        }
                        Queue.CancelByArgs<VarietyLineTask>(t => t.AffectsLine(chosenLine.Line));

                        chosenLine.Line.Features = null;
                        chosenLine.Line.MissingFeatures = null;
                        oldSortedLines?.Remove(chosenLine);

                        // A removed line becomes available again with count 1. A line already in
                        // that table keeps its existing count.
                        if (!nonChosenLines.ContainsKey(chosenLine.Line.LineId)) {
                            nonChosenLines[chosenLine.Line.LineId] = new ExtraLineInfo(chosenLine.Line, 1);
                        }
                    }
                }

                // Losing the reference promotes the next displayed line, and AutoUpdateReference
                // rebuilds connectors itself. Otherwise only the rebuild is needed.
                if (removedReference) {
                    var updateFromRef = AutoUpdateReference();
                    update |= updateFromRef;
                } else if (removedAnyLines) {
                    // The removed lines' connector sets go with them.
                    update |= RebuildConnectors();
                }
            }

            if (removedAnyLines) {
                UpdateViews(update);
            }
        }

        /// <summary>
        /// Undoes the counting done by LoadAvailableLines. Example: a line returned by two map-set
        /// loads has count 2; the first forget leaves 1, and the second removes it. Ids not in the
        /// table are ignored.
        /// </summary>
        public void ForgetLines(ICollection<IVarietyLine> linesToForget) {
            if (linesToForget == null || linesToForget.Count == 0) {
                return;
            }

            lock (SyncRoot) {
                foreach (var l in linesToForget) {
                    if (nonChosenLines.TryGetValue(l.LineId, out var lineInfo)) {
                        if (lineInfo.Count == 1) {
                            nonChosenLines.Remove(l.LineId);
                        } else {
                            nonChosenLines[l.LineId] = lineInfo.DecrementCount();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty input queues nothing and never calls the handler. Lines already held in
        /// either table are returned without a store read.
        /// </summary>
        public void LoadLineMetadata(Action<IEnumerable<IVarietyLine>> completionHandler, ICollection<NumId> lineIds) {
            CheckDisposed();

            if (lineIds == null || lineIds.Count == 0) {
                return;
            }

            EnqueueTask(
                (arg, status) => {
                    var unloadedLines = new List<NumId>(arg.LineIds.Count);
                    var loadedLines = new List<IVarietyLine>(arg.LineIds.Count);
                    lock (SyncRoot) {
                        foreach (var id in lineIds) {
                            var line = FindLine(id);
                            if (line != null) {
                                loadedLines.Add(line);
                            } else {
                                unloadedLines.Add(id);
                            }
                        }
                    }

                    // Only ids unknown to both tables go to the store. A null store result leaves
                    // just the locally found lines.
                    if (unloadedLines.Count > 0) {
                        var result = MultiMapStore.LoadLineMetadata(unloadedLines);
                        if (result != null) {
                            loadedLines.AddRange(result);
                        }
                    }

                    return loadedLines;
                },
                (arg, loadedLines) => {
                    var update = MultiMapUpdate.LineProperties;
                    lock (SyncRoot) {
                        // If the reference is among the loaded lines, the spans are reset, since
                        // its coordinates may now be known.
                        if (_referenceLine != null && loadedLines != null && loadedLines.Contains(_referenceLine.Line)) {
                            update |= SelectEntireReferenceLine();
                        }
                    }

                    completionHandler?.Invoke(loadedLines);
                    return update;
                },
                new LoadLineMetadataTask(lineIds)
                , true
            );
        }

        /// <summary>
        /// Null or empty input queues nothing and never calls the handler. The task reuses known
        /// counts, fetches missing metadata, then counts the rest in one store call.
        /// </summary>
        public void LoadLineFeatureCount(Action<IEnumerable<IVarietyLine>> completionHandler, ICollection<IVarietyLine> linesToCount) {
            CheckDisposed();

            if (linesToCount == null || linesToCount.Count == 0) {
                return;
            }

            EnqueueTask(
                (arg, status) => {
                    // 1. Count features on already-loaded lines so we don't waste a db round trip
                    var possiblyFetchableLines = new List<NumId>(arg.Lines.Count);
                    // A count of null or zero counts as unknown, and such lines are queried from
                    // the store.
                    var fetchableLines = new List<IVarietyLine>(arg.Lines.Count);
                    var featureCounts = new Dictionary<NumId, int>(arg.Lines.Count);
                    var loadedMetadata = new Dictionary<NumId, IVarietyLine>(arg.Lines.Count);
                    lock (SyncRoot) {
                        foreach (var line in arg.Lines) {
                            var chosenLine = FindLine(line.LineId);
                            // The line's own count wins over the count of the copy held in either
                            // table.
                            var loadedFeatureCount = line.FeatureCount ?? chosenLine?.FeatureCount;
                            if (loadedFeatureCount is > 0) {
                                featureCounts[line.LineId] = loadedFeatureCount.Value;
                            } else {
                                fetchableLines.Add(line);
                            }

                            // Lines lacking a map set or map name need metadata before the store
                            // can build a useful key for them.
                            if (string.IsNullOrEmpty(line.MapSetName) || string.IsNullOrEmpty(line.MapName)) {
                                possiblyFetchableLines.Add(line.LineId);
                            } else {
                                loadedMetadata[line.LineId] = line;
                            }
                        }
                    }

                    // 2. Load metadata for lines that don't have any
                    if (possiblyFetchableLines.Count > 0) {
                        var result = MultiMapStore.LoadLineMetadata(possiblyFetchableLines);
                        if (result != null) {
                            foreach (var line in result) {
                                loadedMetadata[line.LineId] = line;
                            }
                        }
                    }

                    // 3. Count features on remaining lines
                    if (fetchableLines.Count > 0) {
                        // Keys are built from the metadata copy when one was found, otherwise from
                        // the line as given.
                        var result = MultiMapStore.LoadLineFeatureCount(
                            fetchableLines.Select(l => loadedMetadata.TryGetValue(l.LineId, out var line) ? new VarietyLineKey(line) : new VarietyLineKey(l)).ToList());
                        if (result != null) {
                            featureCounts.AddRange(result);
                        }
                    }

                    // Each input line gets its count written back, and the handler receives clones
                    // carrying the same count. A line that is not ICloneable contributes a null
                    // entry.
                    var loadedLines = new List<IVarietyLine>();
                    lock (SyncRoot) {
                        foreach (var line in arg.Lines) {
                            if (featureCounts.TryGetValue(line.LineId, out var count)) {
                                ((VarietyLine)line).FeatureCount = count;
                            }

                            if (!loadedMetadata.TryGetValue(line.LineId, out var lineWithMetadata)) {
                                lineWithMetadata = line as VarietyLine;
                            }

                            var lineClone = (lineWithMetadata as ICloneable)?.Clone() as VarietyLine;
                            if (lineClone != null) {
                                lineClone.FeatureCount = count;
                            }
                            loadedLines.Add(lineClone);
                        }
                    }
                    return loadedLines;
                },
                (arg, loadedLines) => {
                    completionHandler?.Invoke(loadedLines);
                    return MultiMapUpdate.LineProperties;
                },
                new CountLineFeaturesTask(linesToCount)
                , true
            );
        }

        /// <summary>
        /// An invalid map set id queues nothing and never calls the handler. The track name filter
        /// comes from the config when one is available.
        /// </summary>
        public void LoadAvailableLines(Action<NumId, IEnumerable<IVarietyLine>> completionHandler, NumId mapSetId, TrackType trackType) {
            CheckDisposed();

            if (!mapSetId.IsValid) {
                return;
            }

            EnqueueTask(
                (arg, status) => {
                    var config = DoLoadConfig();
                    var result = MultiMapStore.LoadAvailableLines(arg.MapSetId, config?.LineTrackNames, trackType);
                    // A null store result becomes the shared empty array, so the completion loop
                    // and the handler never see null.
                    if (result == null) return EMPTY_LINES;

                    return result;
                },
                (arg, loadedLines) => {
                    lock (SyncRoot) {
                        // Every returned line is counted once per completed load, displayed lines
                        // included. ForgetLines undoes one load per call.
                        foreach (var line in loadedLines) {
                            if (nonChosenLines.TryGetValue(line.LineId, out var lineInfo)) {
                                nonChosenLines[line.LineId] = lineInfo.IncrementCount();
                            } else {
                                nonChosenLines[line.LineId] = new ExtraLineInfo(line, 1);
                            }
                        }
                    }

                    completionHandler?.Invoke(arg.MapSetId, loadedLines);
                    return MultiMapUpdate.AvailableLines;
                },
                new LoadAvailableLinesTask(mapSetId),
                true
            );
        }

        private static readonly IVarietyLine[] EMPTY_LINES = new IVarietyLine[] { };

        /// <summary>
        /// Carries the resolved line and the store's matches from the work delegate to the
        /// completion delegate of LoadRelatedLines.
        /// </summary>
        private struct LoadRelatedLinesResult {
            public readonly IVarietyLine ResolvedLine;
            public readonly ICollection<RelatedLinePair> MatchingLines;

            public LoadRelatedLinesResult(IVarietyLine resolvedLine, ICollection<RelatedLinePair> matchingLines) {
                ResolvedLine = resolvedLine;
                MatchingLines = matchingLines;
            }
        }

        /// <summary>
        /// Does nothing, not even a view update, when the line is not displayed or the switch
        /// already has the requested value.
        /// </summary>
        public void EnableConnectors(IVarietyLine line, bool enabled) {
            var update = MultiMapUpdate.None;

            lock (SyncRoot) {
                CheckDisposed();
                if (!chosenLines.TryGetValue(line.LineId, out var chosenLine)) {
                    return;
                }

                if (chosenLine.Line.EnableConnectors == enabled) {
                    return;
                }

                update = ToggleConnectorsForLine(chosenLine, enabled);
            }

            UpdateViews(update);
        }

        /// <summary>
        /// Built from the current state rather than from ConnectorSets. It holds reference-to-line
        /// keys for displayed non-reference lines with connectors on, plus declared neighbour keys
        /// whose FromLine has neighbour connectors on. Without a reference, only neighbour keys
        /// appear.
        /// </summary>
        public HashSet<ConnectorSetKey> EnabledConnectors {
            get {
                var ret = new HashSet<ConnectorSetKey>();
                lock (SyncRoot) {
                    VarietyLine refLine = _referenceLine?.Line;
                    if (refLine != null && chosenLines != null) {
                        ret.AddRange(chosenLines.Values
                            .Select(cLine => new { line = cLine?.Line })
                            .Where(a => a.line != null && !Equals(refLine, a.line) && a.line.EnableConnectors)
                            .Select(a => new ConnectorSetKey(refLine, a.line)));
                    }

                    if (neighborLines != null) {
                        ret.AddRange(neighborLines.Values.Where(k => k.FromLine.EnableNeighborConnectors));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// The initial value is overwritten, so UpdateViews receives None when nothing changed.
        /// </summary>
        public void EnableNeighborConnectors(IVarietyLine line, bool enabled) {
            var update = MultiMapUpdate.LineProperties;

            lock (SyncRoot) {
                update = DoEnableNeighboConnectors(line, enabled);
            }

            UpdateViews(update);
        }

        /// <summary>
        /// The switch is set on the FromLine of the stored neighbour key, which can differ from the
        /// FromLine of the key passed in. Returns false when the key is undeclared or nothing
        /// changed.
        /// </summary>
        public bool EnableNeighborConnectors(ConnectorSetKey key, bool enabled) {
            var update = MultiMapUpdate.LineProperties;
            lock (SyncRoot) {
                if (neighborLines == null || !neighborLines.TryGetValue(key, out var neighbor)) {
                    return false;
                }

                update = DoEnableNeighboConnectors(neighbor.FromLine, enabled);
            }
            UpdateViews(update);

            return update != MultiMapUpdate.None;
        }

        /// <summary>
        /// Sets the flag on the displayed instance of the line and also on the passed instance when
        /// that is a different VarietyLine object. Returns true and notifies views if either
        /// changed.
        /// </summary>
        public override bool SetInverted(IVarietyLine line, bool newInverted) {

            var update = false;
            lock (SyncRoot) {

                VarietyLine varietyLine = null;
                if (Equals(_referenceLine?.Line, line)) {
                    varietyLine = _referenceLine?.Line;
                } else {
                    if (chosenLines != null && chosenLines.TryGetValue(line.LineId, out var chosenLine) && chosenLine != null) {
                        varietyLine = chosenLine.Line;
                    }
                }
                if (varietyLine != null && varietyLine.Inverted != newInverted) {
                    varietyLine.Inverted = newInverted;
                    update = true;
                }

                if (line.Inverted != newInverted) {
                    varietyLine = line as VarietyLine;
                    if (varietyLine != null) {
                        varietyLine.Inverted = newInverted;
                        update = true;
                    }
                }
            }
            if (update) {
                UpdateViews(MultiMapUpdate.LineProperties | MultiMapUpdate.Inverted);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fails with the disposed check, and returns None for lines not displayed or already set.
        /// Otherwise connectors are rebuilt so neighbour sets appear or are dropped.
        /// </summary>
        private MultiMapUpdate DoEnableNeighboConnectors(IVarietyLine line, bool enabled) {
            CheckDisposed();
            if (!chosenLines.TryGetValue(line.LineId, out var chosenLine)) {
                return MultiMapUpdate.None;
            }

            if (chosenLine.Line.EnableNeighborConnectors == enabled) {
                return MultiMapUpdate.None;
            }

            chosenLine.Line.EnableNeighborConnectors = enabled;

            return RebuildConnectors() | MultiMapUpdate.LineProperties;
        }

        /// <summary>
        /// Turning a line off needs only a rebuild, which drops its reference set because its
        /// switch is now off. Turning it on for an unloaded line queues nothing here: the rebuild
        /// after its feature load adds the set.
        /// </summary>
        private MultiMapUpdate ToggleConnectorsForLine(ChosenVarietyLine cLine, bool enabled) {
            cLine.Line.EnableConnectors = enabled;

            MultiMapUpdate update = MultiMapUpdate.LineProperties;
            if (enabled) {
                // QueueFindConnectorsToReference returns false only when a computed set already
                // exists and the line's missing features are known. A rebuild then takes the set
                // into the view without recalculating.
                if (cLine.Line.IsLoaded() && !QueueFindConnectorsToReference(cLine)) {
                    update |= MultiMapUpdate.Features | RebuildConnectors();
                }

                return update;
            }
            return update | RebuildConnectors();
        }

        /// <summary>
        /// The reference line is included, so disabling all also clears the reference's own switch.
        /// </summary>
        public void EnableAllConnectors(bool enabled) {
            var update = MultiMapUpdate.None;

            lock (SyncRoot) {
                CheckDisposed();
                foreach (var line in chosenLines.Values) {
                    if (line.Line.EnableConnectors != enabled) {
                        update |= MultiMapUpdate.LineProperties | ToggleConnectorsForLine(line, enabled);
                    }
                }
            }
            UpdateViews(update);
        }

        /// <summary>
        /// Existing computed sets win; only absent keys and null entries are filled. No rebuild or
        /// view update happens here, so views see the sets on their next update.
        /// </summary>
        public void InjectConnectors(IEnumerable<ConnectorSet> sets) {
            lock (SyncRoot) {
                foreach (var addSet in sets) {
                    var key = new ConnectorSetKey(addSet.FromLine, addSet.ToLine);
                    if (!ConnectorSets.TryGetValue(key, out var existingSet) || existingSet == null) {
                        ConnectorSets[key] = addSet;
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty input queues nothing and never calls the handler. A custom reference
        /// counts against that line without touching the counts stored on the lines.
        /// </summary>
        public void LoadCommonConnectorCount(Action<ICollection<RelatedLinePair>> completionHandler, ICollection<IVarietyLine> linesToLoad, IVarietyLine customReferenceLine = null) {
            CheckDisposed();

            if (linesToLoad == null || linesToLoad.Count == 0) {
                return;
            }

            QueueLoadCommonConnectorCount(completionHandler, linesToLoad, customReferenceLine);
        }

        #endregion

        #region Sorting

        /// <summary>
        /// Reports SortOrder only after some displayed line has a common count and the displayed
        /// set differs from the last snapshot. Example: lines A and B with counts and no snapshot
        /// give SortOrder; repeating the call gives None; adding C gives SortOrder again.
        /// </summary>
        private MultiMapUpdate CheckSortOrder() {
            if (chosenLines == null) {
                return MultiMapUpdate.None;
            }
            if (chosenLines.Values.Any(cl => cl.Line.CommonFeatureCount.HasValue)) {
                if (oldSortedLines == null || !chosenLines.Values.ContainsSameElements(oldSortedLines)) {
                    oldSortedLines = new HashSet<ChosenVarietyLine>(chosenLines.Values);
                    return MultiMapUpdate.SortOrder;
                }
            }
            return MultiMapUpdate.None;
        }

        #endregion
        #region Tracks

        /// <summary>
        /// The task's reference is the custom line when given, otherwise the current reference. The
        /// custom flag keeps ClearConnectors from cancelling the task when the reference changes.
        /// </summary>
        private void QueueLoadCommonConnectorCount(Action<ICollection<RelatedLinePair>> completionHandler, ICollection<IVarietyLine> linesToLoad, IVarietyLine selectedReferenceLine) {
            EnqueueTask(
                (arg, status) => {
                    var results = new Dictionary<NumId, int>(arg.NonRefLines.Count);
                    var remainingIds = new List<NumId>(arg.NonRefLines.Count);

                    var referenceLine = arg.Line;

                    var relevant = Equals(referenceLine, _referenceLine?.Line);
                    lock (SyncRoot) {
                        // A non-custom task whose reference is no longer current returns null, so
                        // the completion writes nothing and the handler gets an empty list.
                        if (referenceLine == null || !arg.IsCustomReference && !relevant) {
                            return null;
                        }

                        // For the current reference, lines that already carry a count are skipped
                        // and get no entry in results. Displayed copies that have a count supply
                        // it without a store read.
                        if (relevant) {
                            foreach (var nonRefLine in arg.NonRefLines) {
                                if (!Equals(referenceLine, nonRefLine)) {
                                    if (nonRefLine.CommonFeatureCount == null) {
                                        ChosenVarietyLine chosenLine = null;
                                        if (chosenLines.TryGetValue(nonRefLine.LineId, out chosenLine) &&
                                            chosenLine != null) {
                                            if (chosenLine.Line.CommonFeatureCount != null) {
                                                results[nonRefLine.LineId] =
                                                    chosenLine.Line.CommonFeatureCount.Value;
                                                continue;
                                            }
                                        }

                                        remainingIds.Add(nonRefLine.LineId);
                                    }
                                }
                            }
                        } else {
                            // A custom reference has no cached counts, so every line other than
                            // the reference is counted by the store.
                            remainingIds.AddRange(arg.NonRefLines.Where(line => !Equals(referenceLine, line)).Select(line => line.LineId));
                        }
                    }

                    if (remainingIds.Count == 0) {
                        return results;
                    }

                    // One store call covers all remaining ids, scoped to the reference's track
                    // type.
                    var loadedCounts = MultiMapStore.CountConnectors(referenceLine.LineId, remainingIds, referenceLine.TrackType);
                    if (loadedCounts != null) {
                        foreach (var kvp in loadedCounts) {
                            results[kvp.Key] = kvp.Value;
                        }
                    }

                    return results;
                },
                (arg, results) => {
                    var relatedLines = new List<RelatedLinePair>();
                    if (results != null && results.Count > 0) {
                        var update = MultiMapUpdate.None;
                        lock (SyncRoot) {
                            // Counts are written onto the line objects only while the task's
                            // reference is still the current one. Results for a changed or custom
                            // reference still reach the handler.
                            if (_referenceLine?.Line != null && Equals(_referenceLine.Line, arg.Line)) {
                                update |= MultiMapUpdate.LineProperties;
                                // This means the reference line hasn't changed
                                // We are interested in updating common connector count
                                foreach (var line in arg.NonRefLines) {
                                    if (results.TryGetValue(line.LineId, out var count)) {
                                        ((VarietyLine)line).CommonFeatureCount = count;
                                    }
                                }
                            }
                        }
                        // The handler gets one pair per requested line, with a count only where a
                        // result exists.
                        foreach (var line in arg.NonRefLines) {
                            var relatedLine = new RelatedLinePair { Line = line };
                            if (results.TryGetValue(line.LineId, out var count)) {
                                relatedLine.RelatedFeatureCount = count;
                            }
                            relatedLines.Add(relatedLine);
                        }

                        completionHandler?.Invoke(relatedLines);
                        return update | CheckSortOrder();
                    }

                    completionHandler?.Invoke(relatedLines);
                    return MultiMapUpdate.None;
                },
                new CountCommonFeaturesTask(selectedReferenceLine ?? ReferenceLine, linesToLoad, selectedReferenceLine != null),
                true
            );
        }

        /// <summary>
        /// Counts every known line, available and displayed, against the current reference. The
        /// reference itself is in the list but is skipped inside the task.
        /// </summary>
        private void QueueLoadCommonConnectorCount() {
            var includedLines = new List<IVarietyLine>(nonChosenLines.Count + chosenLines.Count);
            includedLines.AddRange(nonChosenLines.Values.Select(info => info.Line));
            includedLines.AddRange(chosenLines.Values.Select(cl => cl.Line));

            QueueLoadCommonConnectorCount(null, includedLines, null);
        }

        /// <summary>
        /// Returns null both when no set is known and when the set is pending calculation.
        /// </summary>
        public ConnectorSet GetConnectorsBetween(IVarietyLine line, IVarietyLine otherLine) {
            lock (SyncRoot) {
                return ConnectorSets.TryGetValue(new ConnectorSetKey(line, otherLine), out var cs) ? cs : null;
            }
        }

        /// <summary>
        /// A snapshot array that leaves out pending null entries, so callers can enumerate it
        /// outside the lock.
        /// </summary>
        public IEnumerable<ConnectorSet> GetAllConnectors() {
            lock (SyncRoot) {
                return ConnectorSets.Values.Where(set => set != null).ToArray();
            }
        }

        #endregion

        #region Navigation

        public IntervalD SelectedSpan {
            get {
                lock (SyncRoot) {
                    return (IntervalD)_selectedSpan?.Clone();
                }
            }
        }

        /// <summary>
        /// The setter stores a clone and notifies views on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public IntervalD TempSelectedSpan { get => (IntervalD)_tempSelectedSpan?.Clone(); set { _tempSelectedSpan = (IntervalD)value?.Clone(); UpdateViews(MultiMapUpdate.TempSelectedSpan); } }

        /// <summary>
        /// Same extent as the default span chosen by SelectEntireReferenceLine; null without a
        /// reference.
        /// </summary>
        public IntervalD MaxSpan {
            get {
                lock (SyncRoot) {
                    var refLine = _referenceLine?.Line;
                    if (refLine == null) {
                        return null;
                    }
                    return new IntervalD(refLine.MinCoord, refLine.MinCoord + refLine.Length);
                }
            }
        }

        /// <summary>
        /// An equal span does nothing. The span must not be null while a span is selected, since it
        /// is cloned. The temporary span follows the selected one, and ZoomOnSelectedSpan is
        /// cleared after the views are notified.
        /// </summary>
        public void SetSelectedSpan(IntervalD span) {
            var update = MultiMapUpdate.SelectedSpan;
            lock (SyncRoot) {
                if (Equals(span, _selectedSpan)) {
                    return;
                }

                _selectedSpan = (IntervalD)span.Clone();

                if (!Equals(_tempSelectedSpan, _selectedSpan)) {
                    _tempSelectedSpan = _selectedSpan;
                    update |= MultiMapUpdate.TempSelectedSpan;
                }
            }
            UpdateViews(update);
            ZoomOnSelectedSpan = false;
        }

        #endregion

        /// <summary>
        /// The getter returns the live combined set. The setter compares the new value only with
        /// the manual pins, turns null into an empty set and leaves automatic pins in place.
        /// </summary>
        public ICollection<IItemHighlight> PinnedFeatures { get => _pinnedFeatures; set {
            if(QualaraUtil.ContainsSameElements(manuallyPinnedFeatures, value)) return;
            lock (SyncRoot) {
                manuallyPinnedFeatures = value == null
                    ? new HashSet<IItemHighlight>()
                    : new HashSet<IItemHighlight>(value);
                RebuildPinnedFeatures();
            }
            UpdateViews(MultiMapUpdate.PinnedFeatures);
        } }

        /// <summary>
        /// Builds automatic pins in two phases. Items a resolver can map at once replace the
        /// current automatic pins, so highlights that are gone get unpinned. Items a resolver
        /// cannot map are resolved by a queued task and added to the automatic pins present when
        /// that task completes.
        /// </summary>
        private void HighlightChanged(object sender, HighlightEventArgs e) {
            if (_itemHighlightManager == null) return;

            var resolvedHighlights = new HashSet<IItemHighlight>();
            // For each resolver that is aware of these items, apply it
            var unknownHighlightedItems = new List<KeyValuePair<IItemHighlightResolver, ICollection<IItemHighlight>>>();
            foreach (var resolver in highlightResolvers) {
                var candidates = _itemHighlightManager.GetHighlightedItems(resolver.SupportedType);
                var unknowns = new List<IItemHighlight>();
                if (candidates != null) {
                    foreach (var candidate in candidates) {
                        var resolvedItem = resolver.ResolveImmediately(candidate);
                        if (resolvedItem == null) {
                            unknowns.Add(candidate);
                        } else {
                            resolvedHighlights.Add(resolvedItem);
                        }
                    }
                }
                if (unknowns.Count > 0) {
                    unknownHighlightedItems.Add(new KeyValuePair<IItemHighlightResolver, ICollection<IItemHighlight>>(resolver, unknowns));
                }
            }

            // Views are notified only when the immediately resolved set differs from the current
            // automatic pins.
            if (!QualaraUtil.ContainsSameElements(autoPinnedFeatures, resolvedHighlights)) {
                lock (SyncRoot) {
                    autoPinnedFeatures = resolvedHighlights;
                    RebuildPinnedFeatures();
                }
                UpdateViews(MultiMapUpdate.PinnedFeatures);
            }

            if (unknownHighlightedItems.Count > 0) {
                lock (SyncRoot) {
                    EnqueueTask((LoadHighlightedFeaturesTask arg, ITaskStatus status) => {
                        try {
                            var resolvedItems = new HashSet<IItemHighlight>();
                            // A failing resolver is logged and skipped, so the other resolvers
                            // still contribute. An error outside that loop makes the task return
                            // null, which applies nothing.
                            foreach (var kvp in arg.HighlightedItems) {
                                try {
                                    resolvedItems.AddRange(kvp.Key.Resolve(kvp.Value));
                                } catch (Exception ex) {
                                    SessionLogger.LogExceptionAsync(Logger, ex, "Error looking up highlighted feature IDs of type " + kvp.Key.GetType().Name + ": " +
                                                                                ex.FullMessage());
                                }
                            }

                            return resolvedItems;
                        } catch (Exception e) {
                            SessionLogger.LogExceptionAsync(Logger, e, "Error loading feature names for highlighted features: " + e.FullMessage());
                            return null;
                        }
                    }, (arg, results) => {
                        if (results == null || results.Count == 0) {
                            return MultiMapUpdate.None;
                        }
                        // Merges into the automatic pins as they stand at completion, so pins
                        // resolved at once after this task was queued are kept.
                        var futureHighlightedItems = new HashSet<IItemHighlight>();
                        lock (SyncRoot) {
                            futureHighlightedItems.AddRange(autoPinnedFeatures);
                            futureHighlightedItems.AddRange(results);
                            autoPinnedFeatures = futureHighlightedItems;
                            RebuildPinnedFeatures();
                        }
                        return MultiMapUpdate.PinnedFeatures;
                    }, new LoadHighlightedFeaturesTask(unknownHighlightedItems), true);
                }
            }
        }

        /// <summary>
        /// Always builds a new set, so a set previously returned by PinnedFeatures is not changed
        /// by later pin updates.
        /// </summary>
        private void RebuildPinnedFeatures() {
            var combinedFeatures = new HashSet<IItemHighlight>();
            combinedFeatures.AddRangeSafe(manuallyPinnedFeatures);
            combinedFeatures.AddRangeSafe(autoPinnedFeatures);
            _pinnedFeatures = combinedFeatures;
        }

        /// <summary>
        /// The handler must not be null; it is called with the resolved line, the requested range
        /// and the matches. The store query is keyed by the line as passed, and the resolved line
        /// is appended as the new-reference entry.
        /// </summary>
        public void LoadRelatedLines(Action<IVarietyLine, IntervalD, ICollection<RelatedLinePair>> completionHandler, IVarietyLine referenceLine, IntervalD mapRange = null) {
            EnqueueTask((LoadRelatedLinesTask arg, ITaskStatus status) => {
                IVarietyLine resolvedLine = null;

                // 0. Resolve what we know about the line we were asked about
                if (string.IsNullOrEmpty(arg.Line.MapSetName)) {
                    // A line without a map set name is replaced by a copy from the displayed
                    // table, then from the available table, when that copy has one.
                    lock (SyncRoot) {
                        // Is it chosen?
                        if (chosenLines.TryGetValue(arg.LineId, out var chosenLine) && !string.IsNullOrEmpty(chosenLine.Line.MapSetName)) {
                            resolvedLine = chosenLine.Line;
                        } else if (nonChosenLines.TryGetValue(arg.LineId, out var extraLine) && !string.IsNullOrEmpty(extraLine.Line.MapSetName)) {
                            resolvedLine = extraLine.Line;
                        }
                    }
                } else {
                    resolvedLine = arg.Line;
                }

                // Still unresolved, the line's metadata is read from the store. If the store
                // returns nothing, the line as passed is used.
                if (resolvedLine == null) {
                    // Lazy look up the line
                    resolvedLine = MultiMapStore.LoadLineMetadata(new[] { arg.LineId })?.FirstOrDefault() ?? arg.Line;
                }

                // 1. Look up the features within the map range
                ICollection<IItemHighlight> rangeHighlights = null;
                // Without a range no highlights are collected and null is passed to the store.
                // Features come from the resolved line, falling back to the passed line.
                if (mapRange != null) {
                    var features = resolvedLine?.Features ?? referenceLine?.Features;
                    if (features != null) {
                        rangeHighlights = new List<IItemHighlight>();
                        // Features are searched as a list ordered by position, keyed on their
                        // right ends. The scan starts one entry before the found index and stops
                        // at the first feature starting past the range. Example: for range [10,
                        // 20], a feature [5, 12] is kept and [21, 30] ends the scan.
                        var index = features.BinarySearch(mapRange.Left, f => f.Right, false);
                        if (index >= 0) {
                            if (index > 0) {
                                index--;
                            }
                            for (; index < features.Count; index++) {
                                var feature = features[index];
                                if (feature.Left > mapRange.Right) {
                                    break;
                                }
                                if (feature.Right >= mapRange.Left) {
                                    rangeHighlights.Add(feature.ToItemHighlight());
                                }
                            }
                        }
                    }
                }

                // 2. Look up related lines
                var config = DoLoadConfig();
                // Distance unit falls back from the passed line to the resolved line to
                // UNKNOWN_DU. Organism and track filters come from the config when one is loaded.
                var matchingLines = MultiMapStore.LoadRelatedLines(new VarietyLineKey(referenceLine), 
                    referenceLine?.DistanceUnit ?? resolvedLine?.DistanceUnit ?? DistanceUnitTypes.UNKNOWN_DU,
                    config?.LineOrganismNames, config?.LineTrackNames, mapRange, rangeHighlights);

                // The resolved line is appended to the matches, flagged as the new reference with
                // no related count.
                matchingLines.Add(new RelatedLinePair { IsNewReference = true, Line = resolvedLine, RelatedFeatureCount = null });

                return new LoadRelatedLinesResult(resolvedLine, matchingLines);
            }, (arg, result) => {
                // A null match list reaches the handler as an empty array. The view is not updated
                // because no controller state changed.
                completionHandler(result.ResolvedLine, arg.MapRange, result.MatchingLines ?? new RelatedLinePair[] { });
                return MultiMapUpdate.None;
            }, new LoadRelatedLinesTask(referenceLine, mapRange), true);
        }

        /// <summary>
        /// Public methods that call CheckDisposed refuse further work after this. The highlight
        /// handler is detached so manager events no longer touch the cleared state.
        /// </summary>
        public override void Dispose() {
            lock (SyncRoot) {
                CancelAllTasks();
                Views.Clear();
                chosenLines.Clear();
                _referenceLine = null;
                Disposed = true;
                if (_itemHighlightManager != null) {
                    _itemHighlightManager.ItemHighlightChanged -= HighlightChanged;
                }
            }
        }

        /// <summary>
        /// Prefers the displayed copy over the available one. Callers hold SyncRoot.
        /// </summary>
        private IVarietyLine FindLine(NumId id) {
            if (chosenLines.TryGetValue(id, out var chosenLine)) {
                return chosenLine.Line;
            }

            if (nonChosenLines.TryGetValue(id, out var extraLine)) {
                return extraLine.Line;
            }

            return null;
        }

        /// <summary>
        /// Counts and missing features are relative to a reference, so they are cleared on every
        /// displayed and available line. Only non-custom count tasks for the old reference are
        /// cancelled. Sets starting at the new reference are dropped so RebuildConnectors requeues
        /// them in the reference orientation.
        /// </summary>
        private void ClearConnectors(IVarietyLine oldReferenceLine, IVarietyLine newReferenceLine) {
            if (oldReferenceLine != null) {
                Queue.CancelByArgs<CountCommonFeaturesTask>(t => !t.IsCustomReference && Equals(t.Line, oldReferenceLine));
            }
            foreach (var chosen in chosenLines.Values) {
                chosen.Line.CommonFeatureCount = null;
                chosen.Line.MissingFeatures = null;
            }

            foreach (var extra in nonChosenLines.Values) {
                ((VarietyLine)extra.Line).CommonFeatureCount = null;
            }

            if (newReferenceLine != null) {
                ConnectorSets.RemoveWhere(kvp => kvp.Value != null && Equals(kvp.Value.FromLine, newReferenceLine));
            }
        }

        /// <summary>
        /// Cancels every queued task whose argument is a VarietyLineTask.
        /// </summary>
        private void CancelAllTasks() {
            Queue.CancelByArgs<VarietyLineTask>(t => true);
        }

        /// <summary>
        /// Rebuilds ConnectorSets from the current reference, chosen lines and neighbour
        /// declarations. Sets whose lines left the view, or whose connectors or neighbour
        /// connectors are off, are dropped and their pending tasks cancelled. Null values stand for
        /// wanted but not yet computed sets. The result is Features | Connectors only when
        /// something was dropped. Callers hold SyncRoot.
        /// </summary>
        private MultiMapUpdate RebuildConnectors(IDictionary<ConnectorSetKey, ConnectorSetKey> newNeighbors = null) {
            // Defaults to the stored neighbour table.
            newNeighbors = newNeighbors ?? neighborLines;
            var newSets = new Dictionary<ConnectorSetKey, ConnectorSet>(ConnectorSets.Count);
            var keysToCancel = new HashSet<ConnectorSetKey>();
            var update = MultiMapUpdate.None;

            var refLine = _referenceLine?.Line;

            // 1. Keep all connected and update neighbors, discard the rest (mark for cancellation)
            foreach (var kvp in ConnectorSets) {
                // Sets touching the reference are turned round to put the reference first.
                // Example: a stored key (B, Ref) is treated as (Ref, B). Keys between two other
                // lines are neighbour candidates.
                var key = kvp.Key;

                ChosenVarietyLine localChosenLine, otherLine;
                var isNeighborConnector = false;
                if (Equals(key.FromLine, refLine)) {
                    localChosenLine = _referenceLine;
                    chosenLines.TryGetValue(key.ToLine.LineId, out otherLine);
                } else if (Equals(key.ToLine, refLine)) {
                    localChosenLine = _referenceLine;
                    chosenLines.TryGetValue(key.FromLine.LineId, out otherLine);
                    key = new ConnectorSetKey(key.ToLine, key.FromLine);
                } else {
                    chosenLines.TryGetValue(key.FromLine.LineId, out localChosenLine);
                    chosenLines.TryGetValue(key.ToLine.LineId, out otherLine);
                    isNeighborConnector = true;
                }

                var metFilters = true;
                // Dropped when either line is no longer displayed or, for a reference set, the
                // other line's connector switch is off.
                if (localChosenLine == null || otherLine == null || (!isNeighborConnector && !otherLine.Line.EnableConnectors)) {
                    metFilters = false;
                } else if (isNeighborConnector) {
                    // A neighbour set must still be declared. If the declared FromLine is the
                    // other end, the key is turned so that line's neighbour switch is the one
                    // checked.
                    if (!newNeighbors.TryGetValue(key, out var neighborSet)) {
                        metFilters = false;
                    } else {
                        if (!Equals(key.FromLine, neighborSet.FromLine)) {
                            key = new ConnectorSetKey(key.ToLine, key.FromLine);
                            localChosenLine = otherLine;
                        }
                        if (!localChosenLine.Line.EnableNeighborConnectors) {
                            metFilters = false;
                        }
                    }
                }

                if (metFilters) {
                    // Kept sets are re-keyed from the displayed entries' line objects, and the
                    // existing value, computed or null, is carried over.
                    key = new ConnectorSetKey(localChosenLine.Line, otherLine.Line); // Use canonical key
                    newSets[key] = kvp.Value;
                } else {
                    keysToCancel.Add(key);
                    update = MultiMapUpdate.Features | MultiMapUpdate.Connectors;
                }
            }

            // 2. Make placeholders for declared neighbor lines where we haven't learned relations
            foreach (var key in newNeighbors.Keys) {
                // A key joining a line to itself never gets a set.
                if (Equals(key.FromLine, key.ToLine)) continue;
                if (!newSets.ContainsKey(key)) {
                    // Declared neighbours get a null entry even when their switch is off; the
                    // queueing step below skips those.
                    newSets[key] = null; // create placeholder (null values indicate connected but not cached lines)
                }
            }

            // Each connector-enabled displayed line gets a null entry against the reference, so
            // new lines and newly enabled lines are picked up.
            if (refLine != null) {
                foreach (var chosenLine in chosenLines.Values) {
                    if (!Equals(refLine, chosenLine.Line) && chosenLine.Line.EnableConnectors) {
                        var key = new ConnectorSetKey(refLine, chosenLine.Line);
                        if (!newSets.ContainsKey(key)) {
                            newSets[key] = null;
                        }
                    }
                }
            }

            // Replaced as a whole, so sets not carried over are gone even though their tasks are
            // cancelled only below.
            ConnectorSets = newSets;

            using (Queue.Suspend()) {
                // 3. Cancel tasks from keys we discarded
                Queue.CancelByArgs<CalculateConnectorsTask>(t => keysToCancel.Contains(new ConnectorSetKey(t.Line, t.NonRefLine)));
                // Calculation tasks are matched by their (Line, NonRefLine) pair and clustering
                // tasks by their key, against the dropped keys.
                Queue.CancelByArgs<ClusterConnectorsTask>(t => keysToCancel.Contains(t.Key));

                // 4. Enqueue tasks for the placeholders created
                foreach (var set in newSets) {
                    // Both pending null entries and computed sets whose ToLine has no
                    // missing-feature list yet get a calculation queued.
                    var missingSet = set.Value == null;
                    var setLoadedButNotConnectors = missingSet || set.Value.ToLine.MissingFeatures == null;
                    if (missingSet || setLoadedButNotConnectors) {
                        // Reference sets need the ToLine's connector switch on, and neighbour sets
                        // need the FromLine's neighbour switch on. QueueFindConnectorsBetween also
                        // returns early while either line lacks features; the rebuild after the
                        // feature load queues the task then.
                        var toReference = Equals(set.Key.FromLine, _referenceLine?.Line);
                        if (toReference) {
                            if(!set.Key.ToLine.EnableConnectors) continue;
                        } else {
                            if(!set.Key.FromLine.EnableNeighborConnectors) continue;
                        }
                        
                        QueueFindConnectorsBetween(set.Key.FromLine, set.Key.ToLine, toReference, !toReference);
                    }
                }
            }

            return update;
        }

        /// <summary>
        /// An unloaded line only gets a feature load; the rebuild in that load's completion queues
        /// its connectors. A loaded displayed line gets its reference connectors queued at once.
        /// </summary>
        private void HandleNewLine(IVarietyLine newLine) {
            nonChosenLines.Remove(newLine.LineId);
            if (!newLine.IsLoaded()) {
                // Load everything about lines we don't have, even if it's not the reference line right now
                QueueLoadFeatures(newLine);
                return;
            }

            if (chosenLines.TryGetValue(newLine.LineId, out var chosenLine)) {
                QueueFindConnectorsToReference(chosenLine);
            }
        }

        /// <summary>
        /// Returns true when no task is needed or one was queued. It queues only for a loaded,
        /// connector-enabled line other than the reference, against a loaded reference. With no
        /// reference no task is needed; the connectors follow when a reference is set.
        /// </summary>
        private bool QueueFindConnectorsToReference(ChosenVarietyLine newLine) {
            if (newLine == null) {
                return true;
            }

            // The reference line itself, lines with connectors off and unloaded lines on either
            // side need no task, so true is returned.
            if (!Equals(newLine, _referenceLine) && newLine.Line.EnableConnectors && newLine.Line.IsLoaded() && _referenceLine?.Line.IsLoaded() == true) {
                return QueueFindConnectorsBetween(_referenceLine?.Line, newLine.Line, true, false);
            }
            return true;
        }

        /// <summary>
        /// Connectors are rebuilt and views notified only if the neighbour table actually changed.
        /// </summary>
        public void SetNeighbors(IEnumerable<ConnectorSetKey> neighbors) {
            var update = MultiMapUpdate.None;
            lock (SyncRoot) {
                update |= DoSetNeighbors(neighbors);
                if (update != MultiMapUpdate.None) {
                    update |= RebuildConnectors();
                }
            }
            if (update != MultiMapUpdate.None) {
                UpdateViews(update);
            }
        }

        /// <summary>
        /// Null clears the table and always reports Neighbors. Otherwise a list equal to the
        /// current one, orientation included, returns None; any other list replaces the table.
        /// </summary>
        private MultiMapUpdate DoSetNeighbors(IEnumerable<ConnectorSetKey> neighbors) {
            var update = MultiMapUpdate.None;
            if (neighbors == null) {
                neighborLines = new Dictionary<ConnectorSetKey, ConnectorSetKey>();
            } else {
                var neighborsList = QualaraUtil.CastList<ConnectorSetKey>(neighbors);
                if (MultiMapUtils.ContainsSameElementsWithOrientation(neighborsList, neighborLines.Values)) return update;
                var newNeighborLines = new Dictionary<ConnectorSetKey, ConnectorSetKey>(neighborsList.Count);
                foreach (var neighbor in neighborsList) {
                    newNeighborLines[neighbor] = neighbor;
                }
                neighborLines = newNeighborLines;
            }
            return update | MultiMapUpdate.Neighbors;
        }

        /// <summary>
        /// A copy, so callers cannot change the stored neighbour table.
        /// </summary>
        public IDictionary<ConnectorSetKey, ConnectorSetKey> GetOrientedNeighbors() {
            lock (SyncRoot) {
                return neighborLines == null ? new Dictionary<ConnectorSetKey, ConnectorSetKey>() : new Dictionary<ConnectorSetKey, ConnectorSetKey>(neighborLines);
            }
        }

        // Queue tasks

        private void QueueLoadFeatures(IVarietyLine newLine) {
            // Already loaded lines queue nothing. A failed load, with null features, leaves the
            // line unloaded and returns None.
            if (newLine.IsLoaded()) {
                return;
            }

            EnqueueTask<VarietyLineTask, LoadFeaturesResult>(
                (arg, status) => {
                    var lineKey = new VarietyLineKey(newLine);
                    // Features are indexed by global id in the task so the completion only stores
                    // the result.
                    var features = MultiMapStore.LoadLineFeatures(lineKey, null, false, true)?.Features;
                    IDictionary<NumId, IEnumerable<ILineFeature>> featuresByGlobalId = null;
                    if (features != null) {
                        featuresByGlobalId = MultiMapUtils.IndexFeaturesByGlobalId(features);
                    }

                    return new LoadFeaturesResult(features, featuresByGlobalId);
                },
                (arg, result) => {
                    var update = MultiMapUpdate.Features;

                    if (result.Features == null) {
                        return MultiMapUpdate.None;
                    }
                    if (!(arg.Line is VarietyLine line)) return MultiMapUpdate.None;
                    lock (SyncRoot) {
                        line.Features = result.Features;
                        // An unknown feature count is set to the number of distinct global ids.
                        // Example: features with global ids 7, 7 and 9 give a count of 2.
                        if (line.FeatureCount == null && result.FeaturesByGlobalId != null) {
                            line.FeatureCount = result.FeaturesByGlobalId.Keys.Count;
                        }

                        // If this loaded line is known to us, try to find connections to it
                        if (chosenLines.TryGetValue(arg.Line.LineId, out var chosenLine)) {
                            // Only displayed lines keep the index and trigger a rebuild, which
                            // queues the connector calculations that were waiting for these
                            // features.
                            chosenLine.Line.FeaturesByGlobalId = result.FeaturesByGlobalId;
                            update |= RebuildConnectors();
                        }
                    }

                    return update;
                }, new VarietyLineTask(newLine, 1, "Load features"), true
            );
        }

        /// <summary>
        /// Returns true when nothing needs queueing (same line, a side without features, a FromLine
        /// not displayed) and also after queueing. Returns false only when a computed reference set
        /// exists and the other line's missing features are already known.
        /// </summary>
        private bool QueueFindConnectorsBetween(IVarietyLine refLine, IVarietyLine nonRefLine, bool toReference,
            bool toNeighbors) {
            if (Equals(refLine, nonRefLine)) return true;
            lock (SyncRoot) {
                if (refLine?.Features == null || nonRefLine?.Features == null) {
                    return true;
                }
                if (ConnectorSets.TryGetValue(new ConnectorSetKey(refLine, nonRefLine), out var set)) {
                    if (set != null) {
                        if (toReference) {
                            if (nonRefLine?.MissingFeatures != null) return false;
                        }
                    }
                }

                if (!chosenLines.TryGetValue(refLine.LineId, out var refChosen)) return true;

                EnqueueTask<CalculateConnectorsTask, Tuple<ConnectorSet, IList<ILineFeature>>>(
                    (arg, status) => {
                        // Features are read from the task argument, so the task has nothing to
                        // build without them.
                        if (arg.RefFeatures == null || arg.NonRefFeatures == null) {
                            return null;
                        }

                        ITrackRelationSet connectedFeatures = null;
                        // An absent or null entry means the relations are read from the store. An
                        // existing set is handed to the builder to extend.
                        if (!ConnectorSets.TryGetValue(new ConnectorSetKey(refLine, nonRefLine), out var connectorSet) || connectorSet == null) {
                            // Don't know about this set or it was recently cleared. Look up the relations in the database
                            connectorSet = null;
                            connectedFeatures = MultiMapStore.LoadConnectedFeatures(new VarietyLineKey(refLine),
                                new VarietyLineKey(nonRefLine));
                        }

                        var missingFeatures = GetTrackTypeHandler(arg.Line.TrackType)
                            .BuildConnectors(arg, ref connectorSet, connectedFeatures);
                        // A cancelled task discards its result, so sets dropped by a rebuild are
                        // not written back.
                        if (status.IsCancelled()) {
                            // Many connectors might've been added we don't care anymore
                            return null;
                        }

                        // The anchors are built after the builder has finished filling the set.
                        connectorSet.Anchors = new BalancedAnchors(connectorSet);
                        CalculateRepresentativeConnectors(connectorSet);
                        return Tuple.Create(connectorSet, missingFeatures);
                    }, (arg, tuple) => {
                        // Even without a result, the sort order is checked so views stay
                        // consistent with any counts that arrived meanwhile.
                        if (tuple == null) {
                            lock (SyncRoot) {
                                return MultiMapUpdate.None | CheckSortOrder();
                            }
                        }

                        // If connectors found, notify listener about them
                        var update = MultiMapUpdate.Features | MultiMapUpdate.Connectors;
                        lock (SyncRoot) {
                            var connectorSet = tuple.Item1;
                            var key = new ConnectorSetKey(connectorSet.FromLine, connectorSet.ToLine);
                            // Stored under the key of the set's own lines, replacing the pending
                            // null entry.
                            ConnectorSets[key] = connectorSet;

                            var line = (VarietyLine)arg.NonRefLine;
                            // Only sets connected to the current reference update the other line's
                            // missing features and common count. A null distinct count leaves the
                            // existing count.
                            if (connectorSet.IsConnectedTo(_referenceLine?.Line)) {
                                line.MissingFeatures = tuple.Item2;

                                if (connectorSet.DistinctConnectedFeatureCount != null) {
                                    line.CommonFeatureCount = connectorSet.DistinctConnectedFeatureCount;
                                }
                                update |= MultiMapUpdate.LineProperties | CheckSortOrder();
                            }

                            // With ribbons on, every new set also gets a clustering task.
                            if (_enableRibbons) {
                                DoQueueClusterConnectorsBetween(key);
                            }
                        }
                        return update;
                    }, new CalculateConnectorsTask(refChosen, nonRefLine, toReference, toNeighbors, 1), true);
            }
            return true;
        }

        /// <summary>
        /// Cancels every pending clustering task.
        /// </summary>
        protected override void CancelQueueClusterConnectors() {
            Queue.CancelByArgs<ClusterConnectorsTask>(a => true);
        }

        /// <summary>
        /// The base class builds clustering work through this, so its tasks carry the key that
        /// GetConnectorSetKey reads back.
        /// </summary>
        protected override VarietyLineTask CreateClusterConnectorsTask(ConnectorSetKey key, int weight) {
            return new ClusterConnectorsTask(key, weight);
        }

        /// <summary>
        /// Only ClusterConnectorsTask arguments are accepted; any other task type makes the cast
        /// throw.
        /// </summary>
        protected override ConnectorSetKey GetConnectorSetKey(VarietyLineTask task) {
            return ((ClusterConnectorsTask)task).Key;
        }

        private void CalculateRepresentativeConnectors(ConnectorSet set) {
        }

        /// <summary>
        /// Base-pair references return 1; every other unit, and no reference, return 0.
        /// </summary>
        public int GetCoordinateBias() {
            if (ReferenceLine?.DistanceUnit == DistanceUnitTypes.BP_DU) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// SetSelectedSpan clears this after it notifies views.
        /// </summary>
        public bool ZoomOnSelectedSpan {get;set;}

        /// <summary>
        /// Bookmarked lines are matched to known lines with a positive length. When all match, the
        /// bookmark is applied at once. Otherwise the display is cleared, views are notified, and a
        /// task loads the missing metadata before applying it.
        /// </summary>
        public void RestoreBookmark(IMultiMapBookmarkState state) {
            if (state == null) {
                return;
            }

            CheckDisposed();

            MultiMapUpdate update;
            var newLines = new List<IVarietyLine>();
            var missingMetadataLineIds = new List<NumId>();
            var needsToLoadMetadata = false;
            lock (SyncRoot) {
                if (state.VarietyLines != null) {
                    foreach (var lineState in state.VarietyLines) {
                        ChosenVarietyLine chosenLine;

                        // Ignore lines which only have a LineId
                        IVarietyLine newLine = null;
                        // A known line with zero or negative length counts as unknown, so its
                        // metadata is reloaded.
                        if (chosenLines.TryGetValue(lineState.LineId, out chosenLine)) {
                            newLine = chosenLine?.Line;
                            if (newLine != null && newLine.Length <= 0) {
                                newLine = null;
                            }
                        }

                        if (newLine == null && nonChosenLines.TryGetValue(lineState.LineId, out var extraLine)) {
                            newLine = extraLine.Line;
                            if (newLine != null && newLine.Length <= 0) {
                                newLine = null;
                            }
                        }

                        // An unknown line is added as a bare VarietyLine carrying only its id,
                        // keeping its place in the list.
                        if (newLine == null) {
                            newLines.Add(new VarietyLine {
                                LineId = lineState.LineId
                            });
                            missingMetadataLineIds.Add(lineState.LineId);
                        } else {
                            newLines.Add(newLine);
                        }
                    }
                }

                // With unknown lines, DoReplaceLines receives a null reference and an empty list,
                // which removes every line and clears the reference until the task restores them.
                if (missingMetadataLineIds.Count == 0) {
                    update = DoRestoreBookmark(newLines, state);
                } else {
                    // Assumption: when we are restoring a bookmark, all lines will be previously loaded,
                    // so this code path won't probably be hit, so there's no need for optimizations here
                    update = DoReplaceLines(null, new IVarietyLine[] { });
                    needsToLoadMetadata = true;
                }
            }

            UpdateViews(update);
            if (needsToLoadMetadata) {
                QueueLoadMetadataAndRestoreBookmark(newLines, missingMetadataLineIds, state);
            }
        }

        /// <summary>
        /// The first line becomes the reference, and each line's connector switches are set from
        /// its bookmark entry. Consecutive displayed lines by level become neighbours. Ribbon
        /// options, the span and the pins are restored last.
        /// </summary>
        private MultiMapUpdate DoRestoreBookmark(IList<IVarietyLine> newLines, IMultiMapBookmarkState state) {
            var update = DoReplaceLines(null, newLines);

            var recreateNeighbors = false;
            if (state?.VarietyLines != null) {
                var linesToLoad = new Dictionary<NumId, VarietyLineState>();
                foreach (var varietyLine in state.VarietyLines) {
                    linesToLoad[varietyLine.LineId] = varietyLine;
                }

                // Consider connectivity from bookmark
                foreach (var chosenLine in chosenLines.Values.Select(l => l?.Line).Where(l => l!=null)) {
                    // A changed switch forces a rebuild at the end, since sets must be added or
                    // dropped.
                    if (linesToLoad.TryGetValue(chosenLine.LineId, out var interestingLine) && interestingLine != null) {
                        if (chosenLine.EnableConnectors != interestingLine.ConnectToReference) {
                            chosenLine.EnableConnectors = interestingLine.ConnectToReference;
                            recreateNeighbors = true;
                            update = MultiMapUpdate.Features | update;
                        }

                        if (chosenLine.EnableNeighborConnectors != interestingLine.ConnectToNeighbour) {
                            chosenLine.EnableNeighborConnectors = interestingLine.ConnectToNeighbour;
                            recreateNeighbors = true;
                            update = MultiMapUpdate.Features | update;
                        }
                    }
                }

                // Consider vertical neighbor connectivity
                if (state.VarietyLines.Count > 0) {
                    var orderedBookmarks = state.VarietyLines.ToList();
                    // Neighbours follow level order. Example: levels A=2, B=0 and C=1 give the
                    // order B, C, A and the keys (B, C) and (C, A). Pairs with a line not
                    // displayed are skipped.
                    orderedBookmarks.Sort((a, b) => a.Level.CompareTo(b.Level));
                    var neighbors = new List<ConnectorSetKey>(orderedBookmarks.Count - 1);
                    for (var i = 1; i < orderedBookmarks.Count; i++) {
                        if (chosenLines.TryGetValue(orderedBookmarks[i - 1].LineId, out var first) && chosenLines.TryGetValue(orderedBookmarks[i].LineId, out var second)) {
                            var firstLine = first?.Line;
                            var secondLine = second?.Line;
                            if (firstLine != null && secondLine != null) {
                                neighbors.Add(new ConnectorSetKey(firstLine, secondLine));
                            }
                        }
                    }

                    var setUpdate = DoSetNeighbors(neighbors);
                    if (setUpdate != MultiMapUpdate.None) {
                        update |= setUpdate;
                        recreateNeighbors = true;
                    }
                }
            }

            if (recreateNeighbors) {
                update |= RebuildConnectors();
            }

            // Settings connector view options
            if (state?.Options != null) {
                var ribbonDensities = state.Options.RibbonDensity;
                var clusterOptions = new ConnectorClusteringOptions();
                if (ribbonDensities != null) {
                    var trackType = state.SelectedTrackType;
                    // Without a saved track type, the first displayed line with a known type
                    // decides it, and marker types map to MARKER_TRACK.
                    if (trackType == TrackType.Unknown) {
                        var firstTrack = chosenLines.Values.Where(cl => cl.Line.TrackType != TrackType.Unknown).Select(cl => cl.Line)
                            .FirstOrDefault();
                        if (firstTrack != null) {
                            trackType = IsMarkerTrack(firstTrack.TrackType) ? TrackType.MARKER_TRACK : firstTrack.TrackType;
                        }
                    }

                    // The saved density for that track type becomes the clustering search radius.
                    // Otherwise the default options are used.
                    if (ribbonDensities.TryGetValue(trackType, out var density)) {
                        clusterOptions.SearchRadius = density;
                    }
                }

                update |= DoSetRibbonOptions(state.Options.EnableRibbons, clusterOptions);
            } else {
                // A bookmark without options turns ribbons off.
                update |= DoSetRibbonOptions(false, null);
            }

            // The saved span is applied as is, without clamping to the reference's extent.
            if (state != null && state.ContainsSelectedSpan) {
                _selectedSpan = new IntervalD(state.SelectedSpanLeft, state.SelectedSpanRight);
                update |= MultiMapUpdate.TempSelectedSpan | MultiMapUpdate.SelectedSpan;
            }

            // Manual pins are cleared and the combined set is replaced by the bookmark's pins.
            // Automatic pins stay stored and return on the next RebuildPinnedFeatures.
            if (state?.PinnedFeatures != null) {
                manuallyPinnedFeatures?.Clear();
                if (_pinnedFeatures != null) {
                    _pinnedFeatures.Clear();
                    _pinnedFeatures.AddRange(state.PinnedFeatures);
                } else {
                    _pinnedFeatures = new HashSet<IItemHighlight>(state.PinnedFeatures);
                }
                
                update |= MultiMapUpdate.PinnedFeatures;
            }
            return update;
        }

        private void QueueLoadMetadataAndRestoreBookmark(IList<IVarietyLine> newLines, IList<NumId> linesToLoad, IMultiMapBookmarkState state) {
            EnqueueTask((RestoreBookmarkTask arg, ITaskStatus status) => {
                // Loaded metadata replaces the matching bare lines, and the list order is kept.
                // Lines the store does not return stay bare.
                var referenceLines = MultiMapStore.LoadLineMetadata(arg.LinesToLoad);
                if (referenceLines != null) {
                    var d = new Dictionary<NumId, IVarietyLine>();
                    foreach (var line in referenceLines) {
                        d[line.LineId] = line;
                    }

                    var nl = new List<IVarietyLine>(arg.NewLines.Count);

                    foreach (var line in arg.NewLines) {
                        if (d.TryGetValue(line.LineId, out var knownLine)) {
                            nl.Add(knownLine);
                        } else {
                            nl.Add(line);
                        }
                    }

                    return nl;
                }

                // With no store result, the bare lines are restored as they are.
                return arg.NewLines;
            }, (arg, result) => {
                // Applied under SyncRoot like the synchronous path. The flags returned here update
                // the views.
                lock (SyncRoot) {
                    return DoRestoreBookmark(result, arg.State);
                }
            }, new RestoreBookmarkTask(newLines, linesToLoad, state), true);
        }
    }
}
