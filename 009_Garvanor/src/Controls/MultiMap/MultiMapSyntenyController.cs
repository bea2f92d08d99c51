/*
 * Keeps a grid of synteny cells between the lines on an X axis and the lines on a Y axis, and
 * loads, caches and publishes their connector sets. SetMaps is the hub: it works out which lines
 * sit on each axis (copied from the host in Diagonal or SingleColumn mode), compares them with the
 * current ones, and prunes the caches. When anything is missing it queues a background plot load.
 * That load fetches line metadata, then features, then connectors in timed batches, and merges
 * each step back under SyncRoot. Finishing the load queues shadow-dot rebuilding and connector
 * clustering. Every read or write of the axis lists, allMaps and ConnectorSets happens under
 * SyncRoot, while view updates are raised outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;
using NorveRel.Orth;
using NorveRel.Session;
using JetBrains.Annotations;

namespace Garvanor.Controls.MultiMap {

    /// <summary>
    /// Support for syntenic connectors (all track types except marker/QTL).
    /// </summary>
    public class MultiMapSyntenyController : MultiMapControllerBase<ISyntenyController, MultiMapSyntenyTask>, ISyntenyController, IMultiMapView {

        /// <summary>
        /// Lines currently shown on the X axis, held as clones made in SetMaps; null when the grid
        /// is cleared.
        /// </summary>
        private IList<IVarietyLine> xMaps;
        private IList<IVarietyLine> yMaps;
        /// <summary>
        /// Lines offered for the axes. They are kept as clones, so changes made to the caller's
        /// objects do not reach them.
        /// </summary>
        private IList<IVarietyLine> availableXMaps;
        private IList<IVarietyLine> availableYMaps;
        /// <summary>
        /// Cache of loaded line objects keyed by LineId, holding metadata and features. Background
        /// loads add to it, and SetMaps drops entries for lines no longer on either axis.
        /// </summary>
        private IDictionary<NumId, IVarietyLine> allMaps;
        /// <summary>
        /// Holds the shadow dots and connector counts for the current axes; it is only touched
        /// under SyncRoot.
        /// </summary>
        private readonly ShadowDotsManager shadowDotsManager;
        private IMultiMapController _hostController;
        private MatrixDisplayMode _displayMode;
        private string xPrefix;
        private string yPrefix;
        private AxisTitles axisTitles;
        /// <summary>
        /// True only between AttachToMultiMap and DetachFromMultiMap; SetMaps copies the host's
        /// lines only while it is set.
        /// </summary>
        private bool attachedToMultiMap;
        /// <summary>
        /// Target duration of one connector batch, in milliseconds. DoLoadConnectors divides it by
        /// the measured time of the pre-load batch to size the later batches.
        /// </summary>
        private long CONNECTOR_BATCH_LOAD_TIME_MILLIS = 10000L;

        #region Overrides of MultiMapControllerBase<MultiMapSyntenyTask>


        public override MultiMapStore MultiMapStore { get; set; }

        /// <summary>
        /// Returns the controller this one is attached to, or null when detached.
        /// </summary>
        public IMultiMapController GetHostController() {
            return _hostController;
        }

        /// <summary>
        /// Moving a row reorders only the Y list. SetMaps then sees a pure SortOrder change, so it
        /// reorders without rebuilding connector sets. A null copy leaves the axes as they are.
        /// </summary>
        public void MoveRow(int oldIndex, int newIndex) {
            var newYMaps = CollectionsExtension.CopyMove(yMaps, oldIndex, newIndex, true);
            if (newYMaps != null) SetMaps(xMaps, newYMaps);
        }

        public void MoveColumn(int oldIndex, int newIndex) {
            var newXMaps = CollectionsExtension.CopyMove(xMaps, oldIndex, newIndex, true);
            if (newXMaps != null) SetMaps(newXMaps, yMaps);
        }

        /// <summary>
        /// Rows are Y-axis lines and columns are X-axis lines; an index out of range returns false.
        /// </summary>
        public bool SetRowInverted(int rowIndex, bool inverted) {
            return SetMapInverted(yMaps, rowIndex, inverted);
        }

        public bool SetColumnInverted(int colIndex, bool inverted) {
            return SetMapInverted(xMaps, colIndex, inverted);
        }

        /// <summary>
        /// Looks for the line on the X axis first and then on the Y axis. The view update and the
        /// host call are only made when a stored copy or the cache entry actually flipped. They
        /// happen outside the lock, so views and the host cannot re-enter it.
        /// </summary>
        public override bool SetInverted(IVarietyLine line, bool inverted) {
            lock (SyncRoot) {
                var lines = xMaps;
                var i = lines?.IndexOf(line) ?? -1;
                if (i == -1) {
                    lines = yMaps;
                    i = lines?.IndexOf(line) ?? -1;
                }
                if (i == -1 || lines == null || !DoSetMapInverted(line, lines[i], inverted)) return false;
            }
            UpdateViews(MultiMapUpdate.Inverted);
            _hostController?.SetInverted(line, inverted);
            return true;
        }

        /// <summary>
        /// Applies the flag to up to three objects: the given line, the stored copy and the allMaps
        /// entry for the same LineId. The result counts only the stored copy and the cache entry,
        /// so a change to originalLine alone returns false.
        /// </summary>
        private bool DoSetMapInverted(IVarietyLine originalLine, [CanBeNull] IVarietyLine line, bool inverted) {
            var changed = false;
            var vl = originalLine as VarietyLine;
            if (vl != null && vl.Inverted != inverted)
                vl.Inverted = inverted;
            vl = line as VarietyLine;
            if (vl != null && vl.Inverted != inverted) {
                vl.Inverted = inverted;
                changed = true;
            }
            if (allMaps != null && allMaps.TryGetValue(originalLine.LineId, out line)) {
                vl = line as VarietyLine;
                if (vl != null && vl.Inverted != inverted) {
                    vl.Inverted = inverted;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// The stored line is passed as the original with no copy, so the true result comes only
        /// from the allMaps entry for that LineId.
        /// </summary>
        private bool SetMapInverted(IList<IVarietyLine> maps, int index, bool inverted) {
            VarietyLine line;
            lock (SyncRoot) {
                if (maps == null || index < 0 || index >= maps.Count) {
                    return false;
                }
                line = maps[index] as VarietyLine;
                if (!DoSetMapInverted(line, null, inverted)) return false;
            }
            UpdateViews(MultiMapUpdate.Inverted);
            _hostController?.SetInverted(line, inverted);
            return true;
        }

        /// <summary>
        /// Guards the axis lists, caches, prefixes and ConnectorSets. Background tasks and UI calls
        /// both reach them.
        /// </summary>
        private readonly object SyncRoot = new object();

        /// <summary>
        /// Setting a new mode rebuilds the axes under the lock, then raises whatever RebuildMaps
        /// reports; setting the same mode raises no updates.
        /// </summary>
        public MatrixDisplayMode DisplayMode {
            get {
                return _displayMode;
            }
            set {
                var updates = MultiMapUpdate.None;
                lock (SyncRoot) {
                    if (_displayMode != value) {
                        _displayMode = value;
                        updates |= RebuildMaps();
                    }
                }
                UpdateViews(updates);
            }
        }

        /// <summary>
        /// When true, SetMaps recomputes the axis prefixes from the display names whenever the axes
        /// are rebuilt.
        /// </summary>
        public bool AutoSetAxisPrefixes { get; set; }

        /// <summary>
        /// Manual prefixes stay only until the next rebuild while AutoSetAxisPrefixes is true. The
        /// prefixes are also the lengths DoLoadConnectors strips before comparing map names.
        /// </summary>
        public void SetAxisPrefixes(string newXPrefix, string newYPrefix) {
            lock (SyncRoot) {
                xPrefix = newXPrefix;
                yPrefix = newYPrefix;
            }
            UpdateViews(MultiMapUpdate.AxisPrefixes);
        }

        public void GetAxisPrefixes(out string outXPrefix, out string outYPrefix) {
            lock (SyncRoot) {
                outXPrefix = xPrefix;
                outYPrefix = yPrefix;
            }
        }

        public AxisTitles GetAxisTitles() {
            return axisTitles;
        }

        public bool PreferLegacy { get; set; }

        /// <summary>
        /// Only records the host and the mode and registers as a view; the axes stay as they are
        /// until the host next sends AvailableAxisMaps through Update. diagonal picks Diagonal,
        /// otherwise SingleColumn.
        /// </summary>
        public void AttachToMultiMap([NotNull] IMultiMapController hostController, bool diagonal = true) {
            attachedToMultiMap = true;
            _hostController = hostController;
            _displayMode = diagonal ? MatrixDisplayMode.Diagonal : MatrixDisplayMode.SingleColumn;
            hostController.AddView(this);
        }

        /// <summary>
        /// Reverts to Full mode and raises all updates, so views redraw from whatever axes are
        /// held.
        /// </summary>
        public void DetachFromMultiMap() {
            attachedToMultiMap = false;
            _hostController?.RemoveView(this);
            _hostController = null;
            _displayMode = MatrixDisplayMode.Full;
            UpdateViews(MultiMapUpdate.All);
        }

        public IMultiMapControllerBase ParentController { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Flags indicating which updates are supported via the <see cref="Update"/> method.
        /// </summary>
        public MultiMapUpdate SupportedUpdates {
            // Everything except Features and LineProperties is reported as supported.
            get {
                return ~(MultiMapUpdate.Features | MultiMapUpdate.Features
                        | MultiMapUpdate.LineProperties | MultiMapUpdate.LineProperties);
            }
        }

        /// <param name="updates">Update flags to apply</param>
        public void Update(MultiMapUpdate updates) {
            // Host notifications are ignored while detached. Each requested flag is turned into
            // the update flags this controller raises itself, collected in omid, and sent to views
            // once at the end.
            if (_hostController == null) return;
            var omid = MultiMapUpdate.None;
            if ((updates & MultiMapUpdate.AvailableAxisMaps) != 0)
                omid |= RebuildMaps();
            if ((updates & MultiMapUpdate.RibbonOptions) != 0)
                omid |= SetRibbonOptions(ParentController.EnableRibbons, ParentController.ClusteringOptions);
            if ((updates & MultiMapUpdate.PinnedRibbons) != 0) {
                PinnedRibbon = _hostController.PinnedRibbon;
                omid |= MultiMapUpdate.PinnedRibbons;
            }
            if ((updates & MultiMapUpdate.LineProperties) != 0)
                omid |= MultiMapUpdate.LineProperties;
            if ((updates & MultiMapUpdate.Inverted) != 0) {
                omid |= MultiMapUpdate.Inverted;
                var displayedLines = _hostController.DisplayedLines;
                lock (SyncRoot) {
                    // Copies the host's inverted flags onto the cached lines with the same LineId,
                    // so connector building and CopyMaps see the host's orientation.
                    foreach (var p in displayedLines) {
                        if (allMaps.TryGetValue(p.LineId, out var m) && m.Inverted != p.Inverted) {
                            if (m is VarietyLine vm)
                                vm.Inverted = p.Inverted;
                        }
                    }
                }
            }
            if ((updates & MultiMapUpdate.Features) != 0) {
                omid |= MultiMapUpdate.Features;
            }
            if ((updates & MultiMapUpdate.LineProperties) != 0) {
                omid |= MultiMapUpdate.LineProperties;
            }
            if ((updates & MultiMapUpdate.Config) != 0) {
                omid |= MultiMapUpdate.Config;
            }
            // Merges the host's connector sets into this controller's. A host set with no
            // connectors is skipped. A host set also loses to an existing one that has at least as
            // many connectors, unless ribbons are enabled and it brings more ribbons.
            if ((updates & (MultiMapUpdate.Connectors | MultiMapUpdate.Ribbons)) != 0) {
                var cs = _hostController.GetAllConnectors();
                lock (SyncRoot) {
                    foreach (var c in cs) {
                        if ((c?.Connectors?.Count ?? 0) == 0) continue;
                        var key = c.GetKey();
                        // Example: ours has 40 connectors and 0 ribbons and the host's has 40 and
                        // 5. With ribbons disabled ours is kept. With ribbons enabled the host's
                        // replaces it because 0 < 5.
                        if (ConnectorSets.TryGetValue(key, out var e) && (e?.Connectors?.Count ?? 0) >= c.Connectors.Count) {
                            if (!_enableRibbons || (e?.Ribbons?.Count ?? 0) >= (c.Ribbons?.Count ?? 0))
                                continue;
                        }
                        // Reuses the existing key object when there is one, so the entry is
                        // overwritten rather than added under an equal but separate key.
                        ConnectorSets[e?.GetKey() ?? key] = c;
                    }
                }
                omid |= MultiMapUpdate.Connectors;
            }

            if (omid != MultiMapUpdate.None)
                UpdateViews(omid);
        }

        /// <summary>
        /// Re-runs SetMaps on the current axes without raising views itself. In Diagonal or
        /// SingleColumn mode this re-reads the host's reference and displayed lines. The caller
        /// raises the returned flags.
        /// </summary>
        private MultiMapUpdate RebuildMaps() {
            return SetMaps(null, null, updateImmediately: false, ignoreX: false, ignoreY: false, rebuildExisting: true);
        }

        #endregion
        #region Implementation of ISyntenyController

        /// <summary>
        /// Both lists are built under one lock, so they match each other; CopyMaps prefers the
        /// cached allMaps version of each line.
        /// </summary>
        public void GetAxisMaps(out IList<IVarietyLine> outXMaps, out IList<IVarietyLine> outYMaps) {
            lock (SyncRoot) {
                outXMaps = CopyMaps(xMaps);
                outYMaps = CopyMaps(yMaps);
            }
        }

        /// <summary>
        /// The lock keeps the counts consistent with a concurrent shadow rebuild.
        /// </summary>
        public ConnectorCounts GetConnectorCounts() {
            lock (SyncRoot) {
                return shadowDotsManager.GetConnectorCounts();
            }
        }

        public void GetMissingFeatureShadows(out IList<IList<double>> xShadows, out IList<IList<double>> yShadows) {
            lock (SyncRoot) {
                shadowDotsManager.GetShadows(out xShadows, out yShadows);
            }
        }

        public IList<IVarietyLine> GetXAxisMaps() {
            lock (SyncRoot) {
                return CopyMaps(xMaps);
            }
        }

        public IList<IVarietyLine> GetYAxisMaps() {
            lock (SyncRoot) {
                return CopyMaps(yMaps);
            }
        }

        /// <summary>
        /// Returns a new dictionary, so callers can enumerate it outside the lock while loads keep
        /// updating ConnectorSets.
        /// </summary>
        public IDictionary<ConnectorSetKey, ConnectorSet> GetAllConnectors() {
            lock (SyncRoot) {
                var r = new Dictionary<ConnectorSetKey, ConnectorSet>(ConnectorSets?.Count ?? 0);
                if (ConnectorSets != null)
                    r.AddRange(ConnectorSets);
                return r;
            }
        }

        /// <summary>
        /// Each axis is replaced only when its elements differ, and then with clones of the new
        /// lines.
        /// </summary>
        public void SetAvailableAxisMaps(IList<IVarietyLine> newXMaps, IList<IVarietyLine> newYMaps) {
            var update = false;
            lock (SyncRoot) {
                if (!availableXMaps.ContainsSameElements(newXMaps)) {
                    update = true;
                    availableXMaps = newXMaps.Select(m => (IVarietyLine)m.Clone()).ToList();
                }
                if (!availableYMaps.ContainsSameElements(newYMaps)) {
                    update = true;
                    availableYMaps = newYMaps.Select(m => (IVarietyLine)m.Clone()).ToList();
                }
            }
            // Views are only told in Full mode, where the available maps can be picked directly.
            // The other modes take their axes from the host instead.
            if (update && DisplayMode == MatrixDisplayMode.Full)
                UpdateViews(MultiMapUpdate.AxisPrefixes);
        }

        public IList<IVarietyLine> GetAvailableXAxisMaps() {
            lock (SyncRoot) {
                return CopyMaps(availableXMaps);
            }
        }

        public IList<IVarietyLine> GetAvailableYAxisMaps() {
            lock (SyncRoot) {
                return CopyMaps(availableYMaps);
            }
        }

        #endregion
        #region Implementation of IMultiMapView

        /// <summary>
        /// For each line, clones the cached allMaps entry with the same LineId when there is one,
        /// otherwise the stored line. Callers get the most loaded version and cannot change
        /// controller state through it.
        /// </summary>
        private IList<IVarietyLine> CopyMaps(IList<IVarietyLine> maps) {
            if (maps == null)
                return null;
            var r = new List<IVarietyLine>(maps.Count);
            foreach (var m in maps) {
                IVarietyLine m1 = null;
                allMaps?.TryGetValue(m.LineId, out m1);
                var m2 = (ICloneable)m1 ?? m;
                r.Add((IVarietyLine)m2?.Clone());
            }
            return r;
        }

        /// <summary>
        /// Not empty while any task is running, and not empty when both axes are empty. Otherwise
        /// it is empty only if every connector set has no connectors.
        /// </summary>
        public bool IsEmpty {
            get {
                lock (SyncRoot) {
                    if (RunningTaskCount > 0) return false;
                    if ((xMaps?.Count ?? 0) + (yMaps?.Count ?? 0) == 0) return false;
                    return ConnectorSets.Values.All(s => (s?.Connectors?.Count ?? 0) <= 0);
                }
            }
        }

        #endregion
        /// <summary>
        /// Replaces the axes and returns the update flags needed. The order of steps: pick the
        /// effective lists, cancel everything if either is null, classify the change, clone the
        /// lists, prune caches, update shadows, cancel stale tasks, notify, queue a load. A pure
        /// reorder skips the pruning; an unchanged grid returns None early.
        /// </summary>
        public MultiMapUpdate SetMaps(IList<IVarietyLine> newXMaps, IList<IVarietyLine> newYMaps, bool updateImmediately = true, bool rebuildExisting = false, bool ignoreX = false, bool ignoreY = false) {
            var inited = false;
            var needsLoad = false;
            HashSet<ConnectorSetKey> newConnKeys = null;
            IList<NumId> xKeys = null, yKeys = null;
            var updates = MultiMapUpdate.None;
            var extraUpdates = MultiMapUpdate.None;
            var anyMapsRemoved = false;
            lock (SyncRoot) {
                // rebuildExisting and the ignore flags substitute the current lists, so one caller
                // can change just one axis or re-run the host copy below.
                if (rebuildExisting) {
                    newXMaps = xMaps;
                    newYMaps = yMaps;
                }
                if (ignoreX) newXMaps = xMaps;
                if (ignoreY) newYMaps = yMaps;

                // When X and Y are the same list object, Y reuses X's clones and keys instead of
                // cloning twice.
                var sameMaps = newXMaps == newYMaps;
                if (_hostController != null && attachedToMultiMap) {
                    IVarietyLine refLine;
                    IList<IVarietyLine> lines;
                    switch (_displayMode) {
                        // Diagonal: X is a clone of the reference line followed by the other
                        // displayed lines, and Y is those other lines. Both are sorted by common
                        // feature count. A missing reference or displayed list clears the grid.
                        case MatrixDisplayMode.Diagonal:
                            refLine = (VarietyLine)_hostController.ReferenceLine?.Clone();
                            lines = _hostController.DisplayedLines;
                            if (refLine == null || lines == null) {
                                newXMaps = newYMaps = null;
                            } else {
                                lines = lines.Where(line => !Equals(refLine, line)).ToList();
                                lines.Sort(MultiMapUtils.CompareLinesByCommonFeatureCount);
                                // Since all the maps are used on either axis (also see above), it's okay to use
                                // references to the same ones in both lists.
                                newXMaps = new List<IVarietyLine>(lines.Count + 1) { refLine };
                                newXMaps.AddRange(lines);
                                newYMaps = lines;
                                sameMaps = false;
                            }
                            break;
                        // SingleColumn: X holds only the reference line, and Y holds the other
                        // displayed lines sorted the same way. Example: reference A with displayed
                        // A, B, C gives X = [A] and Y = B, C in that order.
                        case MatrixDisplayMode.SingleColumn:
                            refLine = _hostController.ReferenceLine;
                            lines = _hostController.DisplayedLines;
                            if (refLine == null || lines == null) {
                                newXMaps = newYMaps = null;
                            } else {
                                newXMaps = new[] { refLine };
                                newYMaps = lines.Where(line => !Equals(refLine, line)).ToList();
                                newYMaps.Sort(MultiMapUtils.CompareLinesByCommonFeatureCount);
                                sameMaps = false;
                            }
                            break;
                    }
                }

                // Clearing cancels every task of this controller and empties the connector sets,
                // axes, shadows and titles.
                if (newXMaps == null || newYMaps == null) {
                    CancelTasks<MultiMapSyntenyTask>();
                    ConnectorSets.Clear();
                    yMaps = xMaps = null;
                    shadowDotsManager.SetMaps(null, null, null);
                    axisTitles = new AxisTitles(null, null);
                } else {
                    // Both axes are compared, and a removal on either side later allows
                    // LoadPlotTask to be cancelled.
                    updates |= CompareMaps(xMaps, newXMaps, out var xMapsRemoved) | CompareMaps(yMaps, newYMaps, out var yMapsRemoved);
                    anyMapsRemoved = xMapsRemoved | yMapsRemoved;
                    // None means nothing changed, so it returns before touching the lists or
                    // shadows. SortOrder alone keeps the caches and titles and only reorders. Any
                    // other combination, including Inverted, takes the full rebuild path.
                    switch (updates) {
                        case MultiMapUpdate.None:
                            return MultiMapUpdate.None;
                        case MultiMapUpdate.SortOrder:
                            // Just a reorder so no need to rebuild connector sets and axis titles
                            inited = true;
                            break;
                    }

                    // Null entries are dropped and each line is cloned, so later changes to the
                    // caller's objects do not reach the axes.
                    xMaps = newXMaps.Where(map => map != null).Select(map => (IVarietyLine)map.Clone()).ToList();
                    yMaps = sameMaps ? xMaps : newYMaps.Where(map => map != null).Select(map => (IVarietyLine)map.Clone()).ToList();
                    xKeys = xMaps.Select(map => map.LineId).ToList();
                    yKeys = sameMaps ? xKeys : yMaps.Select(map => map.LineId).ToList();
                    if (!inited) {
                        axisTitles = GuessAxisTitles(xMaps, yMaps);
                        newConnKeys = new HashSet<ConnectorSetKey>();

                        // Keeps only cached lines that are still on an axis and have a display
                        // name. Any line without a usable cache entry, or whose new object has no
                        // features, requires a load.
                        var newAllMaps = new Dictionary<NumId, IVarietyLine>();
                        var moreConnectorSets = new Dictionary<ConnectorSetKey, ConnectorSet>();
                        foreach (var map in xMaps.Concat(yMaps)) {
                            if (allMaps.TryGetValue(map.LineId, out var exMap) && exMap.DisplayName != null) {
                                newAllMaps[map.LineId] = exMap;
                                needsLoad = needsLoad || map.Features == null;
                            } else {
                                needsLoad = true;
                            }
                        }
                        // Keeps connector sets only for the current X-by-Y cells. Example: 3 X
                        // lines and 4 Y lines give 12 keys; any key without a cached set requires
                        // a load.
                        foreach (var xMap in xMaps) {
                            foreach (var yMap in yMaps) {
                                var key = new ConnectorSetKey(xMap, yMap);
                                newConnKeys.Add(key);
                                if (ConnectorSets.TryGetValue(key, out var cs)) {
                                    moreConnectorSets[key] = cs;
                                } else {
                                    needsLoad = true;
                                }
                            }
                        }
                        // The cached connector sets and lines are replaced with the pruned copies,
                        // so removed lines stop using memory and are no longer enumerated.
                        ConnectorSets = moreConnectorSets;
                        allMaps = newAllMaps;
                        // Prefixes are the common display-name prefixes of each axis; AxisPrefixes
                        // is only raised when either one changed.
                        if (AutoSetAxisPrefixes) {
                            var oldXPrefix = xPrefix;
                            var oldYPrefix = yPrefix;
                            xPrefix = QualaraUtil.GetCommonPrefixMapMatching(xMaps.Select(m => m.DisplayName).ToList());
                            yPrefix = sameMaps ? xPrefix : QualaraUtil.GetCommonPrefixMapMatching(yMaps.Select(m => m.DisplayName).ToList());
                            if (!Equals(xPrefix, oldXPrefix) || !Equals(yPrefix, oldYPrefix)) {
                                extraUpdates |= MultiMapUpdate.AxisPrefixes;
                            }
                        }
                    }
                }
                // Runs on every path that reaches here, including a clear, so the shadows always
                // match the axes.
                if (shadowDotsManager.SetMaps(xMaps, yMaps, null)) {
                    extraUpdates |= MultiMapUpdate.Features;
                }
            }
            
            // Tasks built from the old grid are cancelled before a new load is queued. A running
            // plot load is only cancelled when maps were removed, because a pure addition can let
            // it finish. Each cancellation also raises Features.
            if (needsLoad) {
                if (CancelTasks<ClusterSyntenyConnectorsTask>())
                    extraUpdates |= MultiMapUpdate.Features;
                if (CancelTasks<RebuildShadowsTask>())
                    extraUpdates |= MultiMapUpdate.Features;
                if (anyMapsRemoved && CancelTasks<LoadPlotTask>())
                    extraUpdates |= MultiMapUpdate.Features;
            }

            // A pure reorder raises SortOrder alone; any other change raises the full set of axis,
            // connector, ribbon and feature updates plus the extras.
            var umids = inited
                ? MultiMapUpdate.SortOrder
                : (MultiMapUpdate.AvailableAxisMaps | MultiMapUpdate.AxisPrefixes | MultiMapUpdate.Connectors
                   | MultiMapUpdate.Ribbons | MultiMapUpdate.Features | extraUpdates);
            if (updateImmediately)
                UpdateViews(umids);

            // The keys are null on the clear path, so a clear never queues a load.
            if (needsLoad && xKeys != null && yKeys != null) {
                QueueLoadPlot(xKeys, yKeys);
            }
            return umids;
        }

        #region Guessing axis titles

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private AxisTitles GuessAxisTitles(IList<IVarietyLine> xLines, IList<IVarietyLine> yLines) {
            return new AxisTitles(GuessAxisTitle(xLines), GuessAxisTitle(yLines));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string GuessAxisTitle(IList<IVarietyLine> lines) {
            // With no lines there is no title; lines with no map set name do not count towards the
            // title.
            if (lines == null || lines.Count == 0) return null;
            // Collects the non-empty map set names of the lines into a LinkedSet.
            var titles = new LinkedSet<string>(from line in lines select new {line, ms = line?.MapSetName} into a where !string.IsNullOrEmpty(a.ms) select a.ms);

            // Example: names Alpha and Beta give "Alpha, Beta", one name is used as is, and four
            // names give "(4 map sets)".
            return titles.Count switch {
                0 => null,
                1 => titles.First(),
                2 => QualaraUtil.JoinString(titles, ", "),
                _ => $"({titles.Count} map sets)"
            };
        }

        #endregion
        #region Map Order Appliers

        /// <summary>
        /// Classifies how an axis changed. AvailableAxisMaps means lines were added or removed,
        /// SortOrder means the same lines in a new order, and Inverted means orientation flags
        /// changed. Lines are matched by LineId; anyMapsRemoved tells the caller old lines are
        /// gone.
        /// </summary>
        private static MultiMapUpdate CompareMaps(IList<IVarietyLine> oldMaps, IList<IVarietyLine> newMaps, out bool anyMapsRemoved) {
            anyMapsRemoved = false;
            if (oldMaps == null) {
                if (newMaps != null) {
                    return MultiMapUpdate.AvailableAxisMaps;
                }
                return MultiMapUpdate.None;
            }
            // A shorter or null new list must have lost lines, so it is reported at once without
            // comparing entries.
            if (newMaps == null || newMaps.Count < oldMaps.Count) {
                anyMapsRemoved = true;
                return MultiMapUpdate.AvailableAxisMaps;
            }
            // Maps each new LineId to its line and position; a duplicated LineId keeps its last
            // position.
            var newMapsD = new Dictionary<NumId, Tuple<IVarietyLine, int>>();
            for (var i = 0; i < newMaps.Count; i++) {
                var map = newMaps[i];
                newMapsD[map.LineId] = Tuple.Create(map, i);
            }
            var orderChanged = false;
            var invertChanged = false;
            for (var i = 0; i < oldMaps.Count; i++) {
                var oldMap = oldMaps[i];

                if (!newMapsD.TryGetValue(oldMap.LineId, out var newMap)) {
                    anyMapsRemoved = true;
                    return MultiMapUpdate.AvailableAxisMaps;
                }
                // Example: old A, B and new B, A both miss their positions, giving SortOrder; old
                // A, B and new A, C fail the lookup for B, so it counts as a removal.
                if (newMap.Item2 != i) {
                    orderChanged = true;
                }
                if (newMap.Item1.Inverted != oldMap.Inverted) {
                    invertChanged = true;
                }
            }
            var u = MultiMapUpdate.None;
            if (invertChanged) {
                u |= MultiMapUpdate.Inverted;
            }
            // Added lines outrank a reorder, so a grown list reports AvailableAxisMaps plus any
            // Inverted flag, but never SortOrder.
            if (newMaps.Count > oldMaps.Count) {
                return MultiMapUpdate.AvailableAxisMaps | u;
            }
            if (orderChanged) {
                u |= MultiMapUpdate.SortOrder;
            }
            return u;
        }

        /// <summary>
        /// Goes through the null path of SetMaps, which cancels tasks, clears everything and raises
        /// views.
        /// </summary>
        public void ClearMaps() {
            SetMaps(null, null);
        }

        #endregion
        #region Plot Loaders

        /// <param name="xKeys">x line key list, or null for column vs column</param>
        /// <param name="yKeys">y line key list</param>
        private void QueueLoadPlot(IList<NumId> xKeys, IList<NumId> yKeys) {
            // The worker runs DoLoadPlot on copied key lists. On completion a null result, meaning
            // cancelled, raises nothing. Otherwise it rebuilds shadow dots if the result allows
            // them, queues clustering and raises the result's extra updates. The progress callback
            // raises the extra updates attached to each progress report.
            EnqueueTask(
                (args, status) => DoLoadPlot(args.XKeys, args.YKeys, status),
                (args, result) => {
                    if (result == null) return MultiMapUpdate.None;
                    // A pending shadow rebuild for this controller is cancelled first, so only one
                    // rebuild based on the finished load runs.
                    if (result.CanDisplayShadowDots) {
                        Queue.CancelByArgs<RebuildShadowsTask>(t => ReferenceEquals(this, t.ParentController));
                        QueueRebuildShadowDots();
                    }
                    QueueClusterConnectors();
                    return result.ExtraUpdates;
                },
                new LoadPlotTask(this, xKeys?.ToList(), yKeys?.ToList()), true,
                (args, progress) => (progress.UserObject as LoadSyntenyMatrixResult)?.ExtraUpdates ?? MultiMapUpdate.None,
                true);
        }

        /// <summary>
        /// Runs off the UI thread in three phases: line metadata, line features, then connectors.
        /// Each phase reports progress and may merge results back. Returns null as soon as the task
        /// is cancelled, and otherwise returns the accumulated state.
        /// </summary>
        private LoadSyntenyMatrixResult DoLoadPlot(IList<NumId> xKeys, IList<NumId> yKeys, ICancellableTask s = null) {
            var xCount = xKeys.Count;
            var yCount = yKeys.Count;
            // The total is only a progress scale. Example in Full mode with 3 X and 4 Y keys: 3 +
            // 4 + 2 = 9, plus 12 cells gives 21, plus 1 for shadows gives 22.
            int total = xCount + yCount + 2; // from both line counts, plus preload, matrix pre-load
            switch (DisplayMode) {
                case MatrixDisplayMode.Diagonal:
                    // Example: 4 X keys and 3 Y keys give 2 * 4 / 2 = 4 extra steps instead of 12.
                    total += Math.Max(1, yCount - 1) * xCount / 2; // in diagonal mode, cut down on half of the work
                    break;
                case MatrixDisplayMode.SingleColumn:
                    total += yCount + 1; // +number of Y axis (Column vs all rows) maps, +1 for initial load
                    break;
                default:
                    total += xCount * yCount; // in regular mode, this needs to load all x cells
                    break;
            }
            total += 1; //+1 in the case that we use shadows
            var state = new LoadSyntenyMatrixResult {
                XKeys = xKeys,
                YKeys = yKeys,
                Progress = 0,
                Total = total
            };
            // Metadata runs first so every later phase can look lines up in state.LoadedMaps.
            DoLoadLineMetadata(state);
            // initial load: line features
            if (!MergeAndReportLoadingProgress(s, state, syncUp: true))
                return null;
            // In Full mode, when every loaded line is an annotation track and the config allows
            // only legacy orthologs, connectors come from the legacy coordinates. Features are not
            // loaded, no shadow dots are built, and the load ends there.
            if (DisplayMode == MatrixDisplayMode.Full &&
                state.LoadedMaps != null &&
                state.LoadedMaps.Values.All(m => m.TrackType == TrackType.ANNOT_TRACK)) {
                
                if (MultiMapStore.LoadMultiMapConfig().OnlyLegacyOrthologs) {
                    state.CanDisplayShadowDots = false;
                    LoadLegacyAnnotConnectors(state, s);
                    state.Progress++;
                    // If the option to load only legacy connectors has been selected, we're done with the single
                    // pairwise comparison of series vs series.
                    if (!MergeAndReportLoadingProgress(s, state, syncUp: true))
                        return null;
                    return state;
                }
            }
            // Features must be indexed before connectors, because connector building looks
            // features up by global id.
            DoLoadLineFeatures(state, s);
            state.Progress++;
            if (!MergeAndReportLoadingProgress(s, state))
                return null;

            // all maps have been loaded with their features, in the
            // specified order.
            DoLoadConnectors(state, s);
            if (!MergeAndReportLoadingProgress(s, state, syncUp: true))
                return null;

            return state;
        }

        /// <summary>
        /// Reports progress and, when syncUp is set and there is something new, merges the loaded
        /// lines and connectors into the shared caches. Returns false when the task should stop.
        /// Without syncUp the extra updates keep accumulating in the state until a synced call.
        /// </summary>
        private bool MergeAndReportLoadingProgress(ICancellableTask s, LoadSyntenyMatrixResult state, bool syncUp = false) {
            LoadSyntenyMatrixResult copyState = null;
            // Anything loaded also means views must redraw features. The copy is taken before
            // reporting, so the progress receiver holds a snapshot independent of later changes to
            // state.
            if (state.ExtraUpdates != MultiMapUpdate.None) {
                state.ExtraUpdates |= MultiMapUpdate.Features;
                if (syncUp) {
                    copyState = state.CopyRelevantData();
                }
            }
            // CanContinue is where cancellation is detected; on false nothing is merged.
            if (!ProgressInfo.CanContinue(s, state.Progress, state.Total, copyState)) return false;
            // Merging needs both syncUp and pending updates, so a report with nothing new never
            // takes the lock.
            if (syncUp && copyState != null) {
                lock (SyncRoot) {
                    // We want to re-index this back since it may also be used for line metadata cache
                    if (state.LoadedMaps != null && (state.ExtraUpdates & (MultiMapUpdate.LineProperties | MultiMapUpdate.Features)) != 0) {
                        foreach (var map in state.LoadedMaps) {
                            // A cached line is only replaced when missing or without features, so
                            // a better cached version is never overwritten by a bare metadata
                            // object.
                            if (!allMaps.TryGetValue(map.Key, out var cachedMap) || cachedMap.Features == null)
                                allMaps[map.Key] = map.Value;
                        }
                    }
                    if (state.LoadedConnectors != null && (state.ExtraUpdates & MultiMapUpdate.Connectors) != 0) {
                        foreach (var loadedConnector in state.LoadedConnectors) {
                            ConnectorSets[loadedConnector.Key] = loadedConnector.Value;
                        }
                    }
                    // Clearing the flags marks these results as delivered, so the next synced call
                    // does not merge them again.
                    state.ExtraUpdates = MultiMapUpdate.None;
                }
            }
            return true;
        }

        /// <summary>
        /// Load all the metadata of a synteny matrix.
        /// The <paramref name="state"/> will be populated with a map form the current maps objects
        /// (to be used by the cell loaders) and new line objects to include a new cache.
        /// </summary>
        /// <param name="state"></param>
        private void DoLoadLineMetadata(LoadSyntenyMatrixResult state) {
            // i indexes the displayed axis lines by LineId, ms collects lines already cached, and
            // hs lists the ids that still need metadata from the store.
            var i = new Dictionary<NumId, IVarietyLine>();
            var ks = new HashSet<NumId>(state.XKeys);
            ks.AddRange(state.YKeys);

            // Only the cache lookups and the axis copies need the lock; the store query below runs
            // outside it.
            var ms = new Dictionary<NumId, IVarietyLine>();
            var hs = new HashSet<NumId>();
            lock (SyncRoot) {
                foreach (var k in ks) {
                    if (allMaps.TryGetValue(k, out var lineObj)) {
                        ms[k] = lineObj;
                    } else {
                        hs.Add(k);
                    }
                }

                // Y lines are written after X lines, so for a line on both axes the Y copy
                // supplies the inverted flag.
                if (xMaps != null) {
                    foreach (var map in xMaps) {
                        i[map.LineId] = map;
                    }
                }

                if (yMaps != null) {
                    foreach (var map in yMaps) {
                        i[map.LineId] = map;
                    }
                }
            }
            // Label used for performance logging, for example "Full 3x4" followed by the map set
            // name of the first cached line.
            state.PerformanceUserText = $"{DisplayMode} {state.XKeys.Count}x{state.YKeys.Count} {ms.Values.FirstOrDefault()?.MapSetName ?? string.Empty}".Trim();
            var upd = MultiMapUpdate.None;
            using (var t = SessionLogger.TrackPerformance(Logger, "MultiMapSyntenyController.LoadLineMetadata", state.PerformanceUserText)) {
                if (hs.Count > 0) {
                    var newMaps = MultiMapStore.LoadLineMetadata(hs);
                    if (newMaps != null) {
                        foreach (var lo in newMaps) {
                            // Fresh metadata objects take the displayed line's inverted flag, so
                            // loading does not reset the orientation the user chose.
                            if (i.TryGetValue(lo.LineId, out var io)) {
                                lo.Inverted = io.Inverted;
                            }
                            ms[lo.LineId] = lo;
                        }
                        if (newMaps.Count > 0) upd |= MultiMapUpdate.LineProperties;
                    }
                }

                state.LoadedMaps = ms;
                state.ExtraUpdates = upd;
                state.Progress++;
            }
        }

        /// <summary>
        /// Lines that already have features are only indexed. Lines without features are loaded in
        /// batches grouped by PartitionMaps, and the results are copied onto the LoadedMaps objects
        /// and indexed. Features is only raised when at least one line received features.
        /// </summary>
        private void DoLoadLineFeatures(LoadSyntenyMatrixResult state, ICancellableTask s = null) {
            using var t = SessionLogger.TrackPerformance(Logger, "MultiMapSyntenyController.LoadLineFeatures", state.PerformanceUserText);
            var cfg = MultiMapStore.LoadMultiMapConfig();
            var noFeatures = new HashSet<IVarietyLine>();
            foreach (var map in state.LoadedMaps) {
                var vm = (VarietyLine)map.Value;
                // A line that has features but cannot be indexed is also sent to the loader.
                if (vm.Features == null || (vm.FeaturesByGlobalId == null && !IndexFeatures(vm))) {
                    noFeatures.Add(vm);
                    continue;
                }
                if (!MergeAndReportLoadingProgress(s, state))
                    return;
            }
            var vlks = new List<VarietyLineKey>();
            var increaseFeaturesLoaded = false;
            // Batches keep marker and non-marker tracks and distance units apart and limit the
            // feature volume per store call.
            foreach (var fs in PartitionMaps(noFeatures, REASONABLE_FEATURE_COUNT, FEATURES_PER_BATCH)) {
                vlks.Clear();
                var onlyLoadLegacy = true;
                foreach (var map in fs) {
                    vlks.Add(new VarietyLineKey(map, false));
                    // The batch is loaded legacy-only only when a config exists and it can display
                    // every line in the batch; one other line turns that off.
                    if (cfg == null || !cfg.CanDisplay(map)) {
                        onlyLoadLegacy = false;
                    }
                }
                foreach (var r in MultiMapStore.LoadLineFeatures(vlks, null, false, false, onlyLoadLegacy)) {
                    // Results with no features, or for a line not in this load, are ignored.
                    if (r.Features == null || r.Features.Count <= 0 || !state.LoadedMaps.TryGetValue(r.Line.LineId, out var maybeVm)) continue;
                    increaseFeaturesLoaded = true;
                    var vl = (VarietyLine)maybeVm;
                    vl.Features = r.Features;
                    IndexFeatures(vl);
                }
                // Progress advances by the number of lines in the batch, matching the per-line
                // steps counted in DoLoadPlot.
                state.Progress += fs.Count;
                if (!MergeAndReportLoadingProgress(s, state))
                    return;
            }

            if (increaseFeaturesLoaded)
                state.ExtraUpdates |= MultiMapUpdate.Features;
        }

        /// <summary>
        /// Loads the cells that pair a line with itself or with its counterpart first, as one timed
        /// batch. That batch's speed sets the size of the remaining batches. Each batch is merged
        /// back at once so connectors appear progressively.
        /// </summary>
        private void DoLoadConnectors(LoadSyntenyMatrixResult state, ICancellableTask s = null) {
            using var t = SessionLogger.TrackPerformance(Logger, "MultiMapSyntenyController.LoadConnectors", state.PerformanceUserText);
            // -1 means no prefix; the lengths let map names be compared without their shared
            // prefix.
            var xPrefixLength = string.IsNullOrEmpty(xPrefix) ? -1 : xPrefix.Length;
            var yPrefixLength = string.IsNullOrEmpty(yPrefix) ? -1 : yPrefix.Length;

            var increaseConnectorsLoaded = 0;
            // Pre-load a batch to calculate optimum batch size for another deferred task.
            var sw = new Stopwatch();
            sw.Start();
            // Diagonal cells are loaded first and their timing is taken, so they are on screen
            // early and the batch size is based on measured speed.
            var preLoaded = EnumerateConnectorCells(state.XKeys, state.YKeys, xPrefixLength, yPrefixLength, state.LoadedMaps, diagonalOnly: true).ToList();
            state.Progress += preLoaded.Count;
            increaseConnectorsLoaded += LoadConnectorBatch(state, preLoaded, s);
            sw.Stop();
            if (!MergeAndReportLoadingProgress(s, state, syncUp: true))
                return;

            // Example: 20 cells in 2000 ms gives 10000 * 20 / 2000 = 100 cells per batch. A very
            // fast first batch is capped at LOB_BATCH_SIZE, 250, and the floor is 1. A zero
            // elapsed time is treated as 1 ms.
            var batchSize = Math.Min(LOB_BATCH_SIZE,
                Math.Max(1, (int)(CONNECTOR_BATCH_LOAD_TIME_MILLIS * preLoaded.Count / Math.Max(1, sw.ElapsedMilliseconds))));

            // The second pass yields only the cells not loaded by the first, so no cell is fetched
            // twice.
            foreach (var cells in EnumerateConnectorCells(state.XKeys, state.YKeys, xPrefixLength, yPrefixLength, state.LoadedMaps, diagonalOnly: false).SplitSequence(batchSize, true)) {
                var batch = cells.ToList();
                state.Progress += batch.Count;
                increaseConnectorsLoaded += LoadConnectorBatch(state, batch, s);
                if (!MergeAndReportLoadingProgress(s, state, syncUp: true))
                    return;
            }
            if (increaseConnectorsLoaded > 0)
                state.ExtraUpdates |= MultiMapUpdate.Connectors;
        }

        /// <summary>
        /// Builds a connector set per X-by-Y cell from the store's legacy linked coordinates. Cells
        /// already filled here or by the host only advance progress. Results are flushed about
        /// every second so large grids draw progressively.
        /// </summary>
        private void LoadLegacyAnnotConnectors(LoadSyntenyMatrixResult state, ICancellableTask s) {
            var cs = new HashSet<VarietyLineCell>();
            foreach (var xKey in state.XKeys) {
                if (!state.LoadedMaps.TryGetValue(xKey, out var xm))
                    continue;
                foreach (var yKey in state.YKeys) {
                    if (!state.LoadedMaps.TryGetValue(yKey, out var ym))
                        continue;
                    cs.Add(new VarietyLineCell(xm, ym));
                }
            }
            // check what we already have
            var enumeratedCells = new List<VarietyLineCell>();
            lock (SyncRoot) {
                foreach (var cell in cs) {
                    // A cached set without connectors is treated as missing, and the host is asked
                    // for one before falling back to the store.
                    if (!ConnectorSets.TryGetValue(cell.Key, out var connectorSet) || connectorSet?.Connectors == null) {
                        connectorSet = _hostController?.GetConnectorsBetween(cell.FromLine, cell.ToLine);
                    }
                    if (connectorSet?.Connectors == null) {
                        enumeratedCells.Add(cell);
                    } else {
                        state.Progress++;
                    }
                }
            }

            var sw = new Stopwatch();
            sw.Start();
            var connectorSets = new Dictionary<ConnectorSetKey, ConnectorSet>();
            // Runs outside the lock, because each cell is a separate store call.
            foreach (var cell in enumeratedCells) {
                ConnectorSet connectorSet = new ConnectorSet(cell.FromLine, cell.ToLine);
                // get legacy ones
                var connectorPoints = MultiMapStore.GetLegacyLinkedAnnotCoords(cell.FromLine.LineId, cell.ToLine.LineId);
                if (connectorPoints != null) {
                    foreach (var p in connectorPoints) {
                        connectorSet.Connectors.Add(new LineConnector(p.X, p.Y));
                    }
                }
                connectorSets[new ConnectorSetKey(cell.FromLine, cell.ToLine)] = connectorSet;

                state.Progress += 1;
                // Example: 300 cells loading at 10 ms each are flushed roughly every 100 cells. A
                // flush starts a new dictionary, so each batch is merged only once.
                if (sw.ElapsedMilliseconds > 1000) {
                    // report a partial update to show the connectors loaded so far
                    if (connectorSets.Count > 0) {
                        state.ExtraUpdates |= MultiMapUpdate.Connectors;
                        state.LoadedConnectors = connectorSets;
                        if (!MergeAndReportLoadingProgress(s, state, syncUp: true))
                            return;
                        connectorSets = new Dictionary<ConnectorSetKey, ConnectorSet>();
                    }
                    sw.Restart();
                }
            }
            // The last partial batch is only staged in state here; DoLoadPlot merges it with its
            // next synced progress call.
            if (connectorSets.Count > 0) {
                state.ExtraUpdates |= MultiMapUpdate.Connectors;
                state.LoadedConnectors = connectorSets;
            }
        }

        /// <summary>
        /// Pairs a load state with its status task and a fresh catch-up task created for each
        /// instance.
        /// </summary>
        private struct PreLoadConnectorsBatchArgs {
            public readonly LoadSyntenyMatrixResult State;
            public readonly ICancellableTask Status;
            public readonly ICancellableTask CatchUp;

            public PreLoadConnectorsBatchArgs(LoadSyntenyMatrixResult state, ICancellableTask s) {
                State = state;
                Status = s;
                CatchUp = new SimpleCancellableTask();
            }
        }

        /// <summary>
        /// One cell to build, with the resolved X and Y line objects and any connector set already
        /// available for it.
        /// </summary>
        private struct SyntenyConnectorsItem {
            public readonly ConnectorSetKey Key;
            public readonly VarietyLine XLine;
            public readonly VarietyLine YLine;
            public readonly ConnectorSet Set;

            public SyntenyConnectorsItem(ConnectorSetKey key, VarietyLine xLine, VarietyLine yLine, ConnectorSet set) {
                Key = key;
                XLine = xLine;
                YLine = yLine;
                Set = set;
            }
        }

        /// <summary>
        /// Builds connector sets for one batch of cells. Lines are resolved from the cache, and
        /// sets are reused from ConnectorSets or the host. For the remaining cells, compressed
        /// relations are fetched in one store call. Each set is then built with the X line's
        /// track-type handler. Returns how many sets were staged in state.LoadedConnectors.
        /// </summary>
        private int LoadConnectorBatch(LoadSyntenyMatrixResult state, ICollection<VarietyLineCell> batchCells,
            ICancellableTask s) {

            var loadedConnectorSetKeys = new HashSet<ConnectorSetKey>();
            var loadedConnectorSets = new List<SyntenyConnectorsItem>();
            var connectorSets = new Dictionary<ConnectorSetKey, ConnectorSet>();

            // Under the lock, each cell's lines are swapped for the cached allMaps objects, which
            // may carry indexed features, and any cached connector set is picked up.
            lock (SyncRoot) {
                foreach (var cell in batchCells) {
                    // Use existing maps if possible, they should probably already contain IDs
                    IVarietyLine exFromLine = null;
                    var fromLine = (VarietyLine)(allMaps.TryGetValue(cell.FromLine.LineId, out exFromLine) ? exFromLine : cell.FromLine);
                    IVarietyLine exToLine = null;
                    var toLine = (VarietyLine)(allMaps.TryGetValue(cell.ToLine.LineId, out exToLine) ? exToLine : cell.ToLine);
                    if (!ConnectorSets.TryGetValue(cell.Key, out var connectorSet) || connectorSet?.Connectors == null) {
                        connectorSet = null;
                    }
                    loadedConnectorSets.Add(new SyntenyConnectorsItem(cell.Key, fromLine, toLine, connectorSet));
                }
            }
            
            // Outside the lock the host is asked for the sets still missing; cells it cannot
            // supply go to the store query.
            foreach (var cs in loadedConnectorSets) {
                var connectorSet = cs.Set;
                if (connectorSet == null) {
                    connectorSet = _hostController?.GetConnectorsBetween(cs.Key.FromLine, cs.Key.ToLine);
                }
                if (connectorSet?.Connectors != null) {
                    connectorSets[cs.Key] = connectorSet;
                } else {
                    loadedConnectorSetKeys.Add(cs.Key);
                }
            }
            // Keys the store request by line pair so each result can be traced back to its cell.
            // One legacy line anywhere in the batch switches the whole query into annotation mode.
            var dictToCells = new Dictionary<VarietyLinePair, ConnectorSetKey>();
            var isAnnot = false;
            foreach (var loadedConnectorSetKey in loadedConnectorSetKeys) {
                dictToCells[new VarietyLinePair(new VarietyLineKey(loadedConnectorSetKey.FromLine, false), new VarietyLineKey(loadedConnectorSetKey.ToLine, false))] = loadedConnectorSetKey;
                isAnnot = isAnnot || loadedConnectorSetKey.FromLine.IsLegacy || loadedConnectorSetKey.ToLine.IsLegacy;
            }
            var connections = MultiMapStore.LoadCompressedLineConnectors(dictToCells.Keys, isAnnot);
            var connectionsLoaded = new Dictionary<ConnectorSetKey, ITrackRelationSet>();
            if (connections != null) {
                foreach (var r in connections) {
                    if (!dictToCells.TryGetValue(r.Key, out var connKey)) {
                        // A result may come back with its lines swapped, so the reversed pair is
                        // also tried; results matching neither are skipped.
                        if (!dictToCells.TryGetValue(new VarietyLinePair(r.Key.ToLine, r.Key.FromLine), out connKey)) {
                            continue;
                        }
                    }

                    var connVal = r.Value?.Decompress();
                    if (connVal != null) {
                        connectionsLoaded[connKey] = connVal;
                    }
                }
            }
            // Positions from the store are only used for cells with no existing set. Cells with a
            // reused set are still passed to BuildConnectors, with null positions.
            foreach (var cs in loadedConnectorSets) {
                ConnectorSet connectorSet = null;
                ITrackRelationSet positions = null;
                if (!connectorSets.TryGetValue(cs.Key, out connectorSet) || connectorSet == null) {
                    connectionsLoaded.TryGetValue(cs.Key, out positions);
                }
                // Both lines must have features, since the handler matches them by global id;
                // cells whose lines have none are left out of the result.
                if (IndexFeatures(cs.XLine, force: false) && IndexFeatures(cs.YLine, force: false)) {
                    GetTrackTypeHandler(cs.XLine.TrackType).BuildConnectors(ref connectorSet, cs.XLine, cs.YLine,
                        cs.XLine.FeaturesByGlobalId, cs.YLine.FeaturesByGlobalId, cs.YLine.Features,
                        false, positions);
                    connectorSets[cs.Key] = connectorSet;
                }
            }
            if (connectorSets.Count > 0) {
                state.ExtraUpdates |= MultiMapUpdate.Connectors;
                state.LoadedConnectors = connectorSets;
            }
            // The count includes reused sets, so a batch served entirely from existing sets still
            // reports connectors loaded.
            return connectorSets.Count;
        }

        /// <summary>
        /// Yields the X-by-Y cells whose lines are in the loaded map table, either only the
        /// diagonal ones or only the rest. A Y line without features is skipped. xi and yi track
        /// positions in the key lists, including keys that were skipped.
        /// </summary>
        private IEnumerable<VarietyLineCell> EnumerateConnectorCells(IList<NumId> xKeys, IList<NumId> yKeys, int xPrefixLength, int yPrefixLength,
                                                                     IDictionary<NumId, IVarietyLine> mapsWithFeatures,
                                                                     bool diagonalOnly) {
            var xi = -1;
            foreach (var xId in xKeys) {
                xi++;
                if (!mapsWithFeatures.TryGetValue(xId, out var xMap))
                    continue;
                var yi = -1;
                foreach (var yId in yKeys) {
                    yi++;
                    if (!mapsWithFeatures.TryGetValue(yId, out var yMap)
                        || yMap.Features == null)
                        continue;
                    var diagonalItem = false;
                    // A line paired with itself is only drawn in Full mode; in the other modes the
                    // host's own view already shows it.
                    if (Equals(xId, yId)) {
                        if (DisplayMode != MatrixDisplayMode.Full)
                            continue;
                        diagonalItem = true;
                    }
                    // A cell also counts as diagonal when it is at the same position on both axes,
                    // or when the map names match after removing each axis prefix. Example:
                    // same-position cells like (0,0) and (1,1) are loaded in the first pass.
                    if (xi == yi || MultiMapUtils.MapNamesWithoutPrefixEqual(xMap.MapName, xPrefixLength, yMap.MapName, yPrefixLength)) {
                        diagonalItem = true;
                    }
                    // Filtering by this flag splits the cells into two disjoint passes that
                    // together cover every yielded cell.
                    if (diagonalItem != diagonalOnly) continue;
                    yield return new VarietyLineCell(xMap, yMap);
                }
            }
        }

        /// <summary>
        /// Builds the global-id index and the feature count. With force false, an existing index is
        /// kept. Returns false only when the line has no features.
        /// </summary>
        private static bool IndexFeatures(VarietyLine vMap, bool force = true) {
            if (vMap.Features != null) {
                if (force || vMap.FeaturesByGlobalId == null) {
                    vMap.FeaturesByGlobalId = MultiMapUtils.IndexFeaturesByGlobalId(vMap.Features);
                    vMap.FeatureCount = vMap.FeaturesByGlobalId.Keys.Count;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Groups lines into batches for feature loading. Lines are sorted marker tracks first,
        /// then by distance unit, then by ascending feature count, with unknown counts and null
        /// entries last. A new batch starts on a change of track kind or unit, at 500 lines, or
        /// when the estimated features would exceed featuresPerBatch.
        /// </summary>
        public static IList<ICollection<IVarietyLine>> PartitionMaps(IEnumerable<IVarietyLine> maps, int reasonableFeatureCount = 5000, int featuresPerBatch = 25000) {
            var chunks = new List<ICollection<IVarietyLine>>();
            var availableFeats = QualaraUtil.CastList<IVarietyLine>(maps);
            if (availableFeats == null || availableFeats.Count == 0)
                return chunks;

            // Sorting puts each track kind and unit next to each other, so the chunking loop below
            // needs only one pass.
            availableFeats.Sort((a, b) => {
                if (a == null) return b != null ? 1 : 0;
                if (b == null) return -1;

                var aa = IsMarkerTrack(a.TrackType);
                var bb = IsMarkerTrack(b.TrackType);
                if (aa) return bb ? 0 : -1;
                if (bb) return 1;

                var r = a.DistanceUnit.CompareTo(b.DistanceUnit);
                if (r != 0) return r;

                var featCountA = a.FeatureCount ?? int.MaxValue;
                var featCountB = b.FeatureCount ?? int.MaxValue;
                return featCountA.CompareTo(featCountB);
            });
            // Collects the known feature counts in ascending order; maps without one are left
            // out, so ptr is the top of the counted range.
            var counts = availableFeats.Where(m => m?.FeatureCount != null).Select(m => m.FeatureCount.Value).OrderBy(c => c).ToList();
            // ptr is the last index of the known counts and stays -1 when no line has a count,
            // which keeps the default estimate.
            var ptr = counts.Count - 1;
            var featuresPerCluster = reasonableFeatureCount;
            if (ptr >= 0) {
                // Example: counts 100, 200, 300, 400 give ptr 3 and index 1, which is odd, so the
                // estimate is (200 + 300) / 2 = 250. Counts 100, 200 give index 0 and an estimate
                // of 100.
                var index = ptr / 2;
                if (index % 2 == 1) {
                    featuresPerCluster = (counts[index] + counts[index + 1]) / 2;
                } else {
                    featuresPerCluster = counts[index];
                }
            }

            // The state starts as a base-pair, non-marker batch. A first line of another kind only
            // resets the empty batch.
            var cs = new List<IVarietyLine>();
            var seenPos = 0;
            var seenVm = false;
            var su = DistanceUnitTypes.BP_DU;
            foreach (var a in availableFeats) {
                var vm = IsMarkerTrack(a.TrackType);
                var u = a.DistanceUnit;
                var n = a.FeatureCount ?? featuresPerCluster;
                // Example with featuresPerBatch 25000: three lines of 10000 features each put the
                // first two together at 20000, and the third would reach 30000, so it starts a new
                // batch.
                if (seenVm != vm || su != u || cs.Count >= 500 || seenPos + n > featuresPerBatch) {
                    if (cs.Count > 0) {
                        chunks.Add(cs);
                    }

                    cs = new List<IVarietyLine>();
                    seenPos = 0;
                    su = u;
                    seenVm = vm;
                }
                cs.Add(a);
                seenPos += n;
            }

            if (cs.Count > 0) {
                chunks.Add(cs);
            }
            return chunks;
        }

        #endregion
        #region Shadow Dots

        /// <summary>
        /// Recomputes shadow dots in the background. The axes, cache and connector sets are
        /// snapshotted under the lock, the shadows are rebuilt outside it, and the result is
        /// applied under the lock before Features is raised.
        /// </summary>
        private void QueueRebuildShadowDots() {
            EnqueueTask(
                (a, s) => {
                    ShadowDotsManager.ShadowState state;
                    ICollection<ConnectorSet> connectorSets;
                    // The manager gets the current axes and cache before its state is read, so the
                    // rebuild matches the connectors snapshotted here.
                    lock (SyncRoot) {
                        shadowDotsManager.SetMaps(xMaps, yMaps, allMaps);
                        state = shadowDotsManager.GetState();
                        connectorSets = ConnectorSets?.Values?.ToList();
                    }
                    // The expensive rebuild runs unlocked on the snapshot and takes the task for
                    // cancellation checks.
                    return ShadowDotsManager.RebuildShadows(state.AllShadows, connectorSets, s);
                },
                (a, r) => {
                    lock (SyncRoot)
                        shadowDotsManager.UpdateShadowDots(r);
                    return MultiMapUpdate.Features;
                },
                new RebuildShadowsTask(this), false, null, false);

        }

        #endregion
        #region Cluster Connectors

        /// <summary>
        /// Hooks for the clustering logic: cancelling and creating clustering tasks, and reading
        /// the cell key back from a task.
        /// </summary>
        protected override void CancelQueueClusterConnectors() {
            CancelTasks<ClusterSyntenyConnectorsTask>();
        }

        protected override MultiMapSyntenyTask CreateClusterConnectorsTask(ConnectorSetKey key, int weight) {
            return new ClusterSyntenyConnectorsTask(this, key);
        }

        protected override ConnectorSetKey GetConnectorSetKey(MultiMapSyntenyTask task) {
            return ((ClusterSyntenyConnectorsTask)task).Key;
        }

        /// <summary>
        /// A changed value is raised to views and pushed to an attached host. The host's echo
        /// through Update sets the same value, which fails the equality check, so the change does
        /// not bounce back and forth.
        /// </summary>
        public override RibbonHighlight PinnedRibbon {
            get => _pinnedRibbon;
            set {
                if (!Equals(_pinnedRibbon, value)) {
                    _pinnedRibbon = value;
                    UpdateViews(MultiMapUpdate.PinnedRibbons);
                    if (_hostController != null && attachedToMultiMap) {
                        _hostController.PinnedRibbon = value;
                    }
                }
            }
        }


        #endregion
        #region Private Task Helpers

        protected override void Initialize() {
        }

        /// <summary>
        /// Cancels only queued or running tasks of type T whose parent is this controller. Returns
        /// true when at least one was cancelled, and also when there is no queue.
        /// </summary>
        private bool CancelTasks<T>() where T : MultiMapSyntenyTask {
            if (Queue == null) return true;
            return Queue?.CancelByArgs<T>(t => ReferenceEquals(this, t.ParentController)) > 0;
        }
        #endregion

        #region Constants

        /// <summary>
        /// Upper bound on cells per connector batch, however fast the pre-load batch ran.
        /// </summary>
        private const int LOB_BATCH_SIZE = 250;
        private const int SHORT_CONNECTOR_LOAD_TIME_MILLS = 1000;
        /// <summary>
        /// REASONABLE_FEATURE_COUNT is the per-line feature estimate PartitionMaps falls back on
        /// when no line has a known count; FEATURES_PER_BATCH caps the estimated features per load
        /// batch.
        /// </summary>
        private const int REASONABLE_FEATURE_COUNT = 5000;
        private const int FEATURES_PER_BATCH = 25000;

        /// <summary>
        /// Starts detached, in Full mode, with no axes, an empty line cache and automatic axis
        /// prefixes.
        /// </summary>
        public MultiMapSyntenyController() {
            xMaps = null;
            yMaps = null;
            xPrefix = null;
            yPrefix = null;
            Name = "MultiMatrix";
            PreferLegacy = false;
            _displayMode = MatrixDisplayMode.Full;
            allMaps = new Dictionary<NumId, IVarietyLine>();
            AutoSetAxisPrefixes = true;
            shadowDotsManager = new ShadowDotsManager();
        }

        /// <summary>
        /// Tasks are cancelled before the lock is taken, so their completion handlers do not find a
        /// half-cleared controller. The view is unregistered from the host, and the caches and axes
        /// are dropped.
        /// </summary>
        public override void Dispose() {
            CancelTasks<MultiMapSyntenyTask>();
            lock (SyncRoot) {
                _hostController?.RemoveView(this);
                ConnectorSets.Clear();
                Views.Clear();
                xMaps = null;
                yMaps = null;
                Disposed = true;
            }
        }
        #endregion
    }
}
