/*
 * Tracks, for the lines on an x axis and a y axis, the positions of features that no connector
 * reaches, and counts connected features per axis. SetMaps compares new axis lines with the old
 * ones, keeps computed ShadowMaps for unchanged lines, and leaves null dots wherever a rebuild is
 * needed. GetState then hands out a copy of the keys and maps. The static RebuildShadows fills in
 * missing dots from connector sets without touching the manager's fields, and UpdateShadowDots
 * stores that result and marks the state valid again. GetConnectorCounts and GetShadows read the
 * stored maps.
 */
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.MultiMap;
using Qualara.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Garvanor.Controls.MultiMap {
    /// <summary>
    /// <para>
    /// State machine for rebuilding a cache of all the features, of all the sets,
    /// that use connectors between pairs of cigar scales.
    /// Sets are represented as pairs of variety ids for two lines,
    /// and line data ('cigar scale' data) matching those pairs of variety ids.
    /// When a connector editor fixes, adds, deletes, or moves connectors, a new cache needs to be built.
    /// </para>
    /// <para>
    /// Any object that uses this class is expected to ensure the pair of maps
    /// are equal in length and provide a method that
    /// uses the current maps as its 'key', i.e. like a function expecting two lists as parameters.
    /// The object can either discard or re-key its internal state if the maps have changed.
    /// It should defer actually rebuilding the cache of connecting features until the object is actually 'used'.
    /// </para>
    /// </summary>
    public class ShadowDotsManager {
        /// <summary>
        /// Milliseconds that must pass between cancellation checks in RebuildShadows; the stopwatch
        /// restarts at each check, so a cancelled task stops after roughly one more second of work.
        /// </summary>
        private const int DELAY_MILLIS = 1000;

        /// <summary>
        /// Keys of each axis's lines in the order SetMaps received them; null when SetMaps was
        /// given null lines for that axis.
        /// </summary>
        private LinkedSet<VarietyLineKey> xMaps;
        private LinkedSet<VarietyLineKey> yMaps;
        /// <summary>
        /// Holds a ShadowMap for every key on both axes; a null ShadowDots marks a line still
        /// waiting for RebuildShadows.
        /// </summary>
        private IDictionary<VarietyLineKey, ShadowMap> allShadows;
        /// <summary>
        /// False after an axis change in SetMaps until UpdateShadowDots runs; GetConnectorCounts
        /// returns EMPTY while it is false.
        /// </summary>
        private bool isValid;

        /// <summary>
        /// Copy the state of this manager into a container -
        /// best to call after changing the state with <see cref="SetMaps(IEnumerable{IVarietyLine}, IEnumerable{IVarietyLine}, IDictionary{NumId, IVarietyLine})"/>
        /// </summary>
        /// <returns></returns>
        public ShadowState GetState() {
            // The dictionary is copied so that later SetMaps or UpdateShadowDots calls do not
            // alter the snapshot; the ShadowMap structs are copied too, but their lists are
            // shared.
            var shadows = new Dictionary<VarietyLineKey, ShadowMap>();
            if (allShadows != null) {
                foreach (var kv in allShadows) {
                    shadows[kv.Key] = kv.Value;
                }
            }
            // Each key collection becomes a new list, and an axis with no lines stays null.
            return new ShadowState(xMaps == null ? null : xMaps.ToList(), yMaps == null ? null : yMaps.ToList(), shadows);
        }

        public ShadowDotsManager() {
            xMaps = null;
            yMaps = null;
            allShadows = null;
            isValid = false;
        }

        /// <summary>
        /// Make changes to the internal maps based on a new pair of orientations.
        /// Specifically, this method sets up a map of what feature shadows
        /// we need to create when <see cref="RebuildShadows(IDictionary{VarietyLineKey,ShadowMap},ICollection{ConnectorSet},ICancellableTask)"/> is called
        /// and what data we already have.
        /// </summary>
        /// <param name="newXLines"></param>
        /// <param name="newYLines"></param>
        /// <param name="allLines"></param>
        /// <returns></returns>
        public bool SetMaps(IEnumerable<IVarietyLine> newXLines, IEnumerable<IVarietyLine> newYLines, IDictionary<NumId, IVarietyLine> allLines = null) {
            bool xAxisChanges, yAxisChanges;
            // Built fresh so that keys dropped from both axes fall out; both axis calls write into
            // this one dictionary.
            var newAllShadows = new Dictionary<VarietyLineKey, ShadowMap>();
            var newXMaps = AddRemoveMaps(allShadows, xMaps, newXLines, newAllShadows, allLines, out xAxisChanges);
            var newYMaps = AddRemoveMaps(allShadows, yMaps, newYLines, newAllShadows, allLines, out yAxisChanges);
            // A changed x axis clears the dots of every y-axis line, and a changed y axis clears
            // those of the x-axis lines. For example, adding one x line gives that line null dots
            // and nulls the dots of all y lines, while the other x lines keep theirs.
            if (xAxisChanges) {
                InvalidateShadows(newYMaps, newAllShadows);
            }
            if (yAxisChanges) {
                InvalidateShadows(newXMaps, newAllShadows);
            }
            xMaps = newXMaps;
            yMaps = newYMaps;
            allShadows = newAllShadows;
            bool axisChanged = xAxisChanges || yAxisChanges;
            // With no change on either axis the state is marked valid and false is returned; true
            // tells the caller that dots were cleared and a RebuildShadows and UpdateShadowDots
            // round is due.
            isValid = !axisChanged;
            return axisChanged;
        }

        /// <summary>
        /// Returns null when either input is null or the task is cancelled; otherwise returns a new
        /// dictionary holding only the rebuilt lines and leaves the input unchanged.
        /// </summary>
        public static IDictionary<VarietyLineKey,ShadowMap> RebuildShadows(IDictionary<VarietyLineKey,ShadowMap> allShadows, ICollection<ConnectorSet> sets, ICancellableTask s = null) {
            if (allShadows == null || sets == null) {
                return null;
            }
            var newFeatures = new Dictionary<VarietyLineKey, ICollection<NumId>>();
            var timer = Stopwatch.StartNew();
            var oldFeatures = new Dictionary<VarietyLineKey, ShadowMap>();
            // Only maps with features but no dots are rebuilt; lines that already have dots, or
            // have no feature list, are left out of the result.
            foreach (var kv in allShadows) {
                if (kv.Value.ShadowDots == null && kv.Value.Features != null) {
                newFeatures[kv.Key] = new HashSet<NumId>();
                    oldFeatures[kv.Key] = kv.Value;
                }
            }
            foreach (var connSet in sets) {
                // Both ends are looked up among the lines being rebuilt, so a connector set
                // touching none of them adds nothing.
                var fromKey = new VarietyLineKey(connSet.FromLine, false);
                var toKey = new VarietyLineKey(connSet.ToLine, false);
                ICollection<NumId> fromConns;
                ICollection<NumId> toConns;
                // Each end that needs rebuilding records its connectors, even when the other end
                // already has dots.
                var hasFrom = newFeatures.TryGetValue(fromKey, out fromConns);
                var hasTo = newFeatures.TryGetValue(toKey, out toConns);
                if (hasFrom || hasTo) {
                    foreach (var conn in connSet.Connectors) {
                        if (hasFrom) {
                            // Both the global id and the plain id are recorded, and a feature
                            // later counts as connected if either one matches.
                            fromConns.Add(conn.FromFeature.GlobalId);
                            fromConns.Add(conn.FromFeature.Id);
                        }
                        if (hasTo) {
                            toConns.Add(conn.ToFeature.GlobalId);
                            toConns.Add(conn.ToFeature.Id);
                        }
                    }
                }
                // The cancel flag is polled only after DELAY_MILLIS has passed, which keeps the
                // check cheap inside this loop.
                if (s != null && timer.ElapsedMilliseconds > DELAY_MILLIS) {
                    timer.Restart();
                    if (s.IsCancelled()) {
                        return null;
                    }
                }
            }
            var outputShadows = new Dictionary<VarietyLineKey, ShadowMap>();
            foreach (var kv in oldFeatures) {
                var key = kv.Key;
                var line = kv.Value.Features;
                var shadows = new LinkedSet<double>();
                ICollection<NumId> present;
                if (newFeatures.TryGetValue(key, out present)) {
                    // Dots are the Left positions of the features that no connector reaches; e.g.
                    // features at Left 10, 20 and 30 with only the second one connected yield dots
                    // 10 and 30.
                    foreach (var feature in from f in line let present1 = present.Contains(f.GlobalId) || present.Contains(f.Id) where !present1 select f) {
                        shadows.Add(feature.Left);
                    }
                } else {
                    shadows.AddRange(from f in line select f.Left);
                }
                // The new ShadowMap keeps the same feature list and takes the computed dots.
                outputShadows[kv.Key] = new ShadowMap(kv.Key, line, shadows);
                if (s != null && timer.ElapsedMilliseconds > DELAY_MILLIS) {
                    timer.Restart();
                    if (s.IsCancelled()) {
                        return null;
                    }
                }
            }
            return outputShadows;
        }

        /// <summary>
        /// Results for keys that are no longer on either axis are dropped, so a rebuild that was
        /// started before a later SetMaps cannot bring back removed lines; validity is restored in
        /// every case.
        /// </summary>
        public void UpdateShadowDots(IDictionary<VarietyLineKey,ShadowMap> newMaps) {
            foreach (var kv in newMaps) {
                if (xMaps != null && xMaps.Contains(kv.Key)) {
                    allShadows[kv.Key] = kv.Value;
                } else if (yMaps != null && yMaps.Contains(kv.Key)) {
                    allShadows[kv.Key] = kv.Value;
                }
            }
            isValid = true;
        }

        /// <summary>
        /// Returns EMPTY while the state is invalid, before both axes are set, or when either axis
        /// has no line with computed dots.
        /// </summary>
        public ConnectorCounts GetConnectorCounts() {
            int xTotal;
            int xConnected;
            int yTotal;
            int yConnected;
            if (!isValid
                || xMaps == null
                || yMaps == null
                || allShadows == null
                || !CountMissingFeatures(xMaps, allShadows, out xTotal, out xConnected)
                || !CountMissingFeatures(yMaps, allShadows, out yTotal, out yConnected)) {
                return ConnectorCounts.EMPTY;
            }
            return new ConnectorCounts(xTotal, yTotal, xConnected, yConnected);
        }

        /// <summary>
        /// Adds up the feature count of each line with both features and dots as the total, and its
        /// dot count as unconnected. E.g. lines with 8 and 5 features and 3 and 0 dots give total
        /// 13 and connected 10. Lines not yet rebuilt are skipped, and a false return means no line
        /// qualified.
        /// </summary>
        private bool CountMissingFeatures(ICollection<VarietyLineKey> maps, IDictionary<VarietyLineKey, ShadowMap> allShadowMaps, out int total, out int connected) {
            total = 0;
            var missingFeatures = 0;
            var foundMaps = false;
            foreach (var map in maps) {
                ShadowMap shadowMap;
                if (!allShadowMaps.TryGetValue(map, out shadowMap) || shadowMap.Features == null || shadowMap.ShadowDots == null) {
                    continue;
                }
                total += shadowMap.Features.Count;
                missingFeatures += shadowMap.ShadowDots.Count;
                foundMaps = true;
            }
            connected = total - missingFeatures;
            return foundMaps;
        }

        /// <summary>
        /// Snapshot from GetState; its AllShadows can be handed to RebuildShadows away from the
        /// manager.
        /// </summary>
        public struct ShadowState {
            public readonly ICollection<VarietyLineKey> XMaps;
            public readonly ICollection<VarietyLineKey> YMaps;
            public readonly IDictionary<VarietyLineKey, ShadowMap> AllShadows;

            public ShadowState(ICollection<VarietyLineKey> xMaps, ICollection<VarietyLineKey> yMaps,
                IDictionary<VarietyLineKey, ShadowMap> allShadows) {
                this.XMaps = xMaps;
                this.YMaps = yMaps;
                this.AllShadows = allShadows;
            }
        }

        /// <summary>
        /// Keys with no entry are skipped; Invalidate keeps the features and drops only the dots.
        /// </summary>
        private void InvalidateShadows(ICollection<VarietyLineKey> maps, IDictionary<VarietyLineKey, ShadowMap> allMaps) {
            if (maps == null) {
                return;
            }
            foreach (var key in maps) {
                ShadowMap value;
                if (allMaps.TryGetValue(key, out value)) {
                    allMaps[key] = value.Invalidate();
                }
            }
        }

        /// <summary>
        /// Builds one axis's key list, writes each line's ShadowMap into newAllShadows, and reports
        /// through axisChanges whether the axis differs from oldMaps.
        /// </summary>
        private static LinkedSet<VarietyLineKey> AddRemoveMaps(IDictionary<VarietyLineKey, ShadowMap> oldAllShadows,
            IList<VarietyLineKey> oldMaps, IEnumerable<IVarietyLine> newLines, IDictionary<VarietyLineKey, ShadowMap> newAllShadows,
            IDictionary<NumId, IVarietyLine> allLines, out bool axisChanges) {
            LinkedSet<VarietyLineKey> newMaps;
            axisChanges = false;
            // A null axis counts as a change only when the axis had keys before.
            if (newLines == null) {
                axisChanges = oldMaps != null;
                newMaps = null;
            } else {
                newMaps = new LinkedSet<VarietyLineKey>();
                foreach (var line in newLines) {
                    var key = new VarietyLineKey(line, false);
                    ShadowMap shadowMap;
                    var lineFeatures = line.Features;
                    IVarietyLine fullLine;
                    // A line found in allLines by its LineId supplies its features in place of the
                    // line's own.
                    if (allLines != null && allLines.TryGetValue(line.LineId, out fullLine) && fullLine != null) {
                        lineFeatures = fullLine.Features;
                    }
                    // The old map is reused only if the key was already on this axis and has an
                    // entry, unless it had no features and now has some; any other line gets a
                    // fresh map with null dots.
                    if (oldMaps == null || !oldMaps.Contains(key) || !oldAllShadows.TryGetValue(key, out shadowMap) || (shadowMap.Features == null && lineFeatures != null)) {
                        axisChanges = true;
                        newAllShadows[key] = new ShadowMap(key, lineFeatures);
                    }
                    else {
                        newAllShadows[key] = shadowMap;
                    }
                    newMaps.Add(key);
                }
                // Removing a key also counts as a change; because both checks use Contains, a new
                // order of the same keys does not.
                if (oldMaps != null) {
                    foreach (var key in oldMaps) {
                        if (!newMaps.Contains(key)) {
                            axisChanges = true;
                        }
                    }
                }
            }
            return newMaps;
        }

        /// <summary>
        /// Each output list holds one dot list per axis key in axis order, with null for a line not
        /// yet rebuilt; an axis with no keys gives null.
        /// </summary>
        public void GetShadows(out IList<IList<double>> xShadows, out IList<IList<double>> yShadows) {
            xShadows = GetShadows(xMaps, allShadows);
            yShadows = GetShadows(yMaps, allShadows);
        }

        private static IList<IList<double>> GetShadows(ICollection<VarietyLineKey> keys, IDictionary<VarietyLineKey, ShadowMap> allShadows) {
            if (keys == null || allShadows == null) {
                return null;
            }
            var output = new List<IList<double>>();
            foreach (var key in keys) {
                ShadowMap shadow;
                if (allShadows.TryGetValue(key, out shadow)) {
                    output.Add(shadow.ShadowDots);
                }
            }
            return output;
        }
    }

    /// <summary>
    /// Immutable record for one line; a null ShadowDots means the dots are missing, which both
    /// RebuildShadows and CountMissingFeatures test for.
    /// </summary>
    public struct ShadowMap {
        public readonly VarietyLineKey Line;
        public readonly IList<ILineFeature> Features;
        public readonly IList<double> ShadowDots;

        public ShadowMap(VarietyLineKey line, IList<ILineFeature> features, IList<double> shadowDots) {
            this.Line = line;
            this.Features = features;
            this.ShadowDots = shadowDots;
        }

        public ShadowMap(VarietyLineKey line, IList<ILineFeature> features): this(line, features, null) {}

        /// <summary>
        /// Returns a changed copy and leaves this value as it is, so callers must store the result,
        /// as InvalidateShadows does.
        /// </summary>
        public ShadowMap Invalidate() {
            return new ShadowMap(this.Line, this.Features, null);
        }
    }
}
