/*
 * Loads marker-style track features for variety lines and tries the sources in order.
 * High-resolution plate data comes first. A cached result is tried next, but only when no valid
 * range is given. Remaining lines go to LoadAndCacheLineFeatures. DoLoadLineFeatures first takes
 * preloaded mappings from MappingStore when it can, then queries the DAO, batched per distance
 * unit or singly for one line. Connector counts go through the legacy helpers, while feature-ID,
 * compressed-connector and connected-feature queries return null for marker lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Marker;
using NorveRel.Orth;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Plate;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// Line loading implementation for marker tracks.
    /// </summary>
    public class MarkerVarietyLineLoader : VarietyLineLoaderImpl
    {
        /// <summary>
        /// Includes Unknown, so lines whose track type is Unknown are also reported as supported.
        /// </summary>
        private static readonly TrackType[] TRACK_TYPES = {
            TrackType.MARKER_TRACK, TrackType.CYTOBAND_TRACK, TrackType.DENSE_BP_MARKER_TRACK, TrackType.GENERIC_BP_TRACK, TrackType.HEAT_TRACK,
            TrackType.SCAFFOLD_TRACK, TrackType.Unknown
        };

        public override ICollection<TrackType> SupportedTrackTypes => TRACK_TYPES;

        protected MarkerMappingsStore MappingStore => MultiMapStore.MappingStore;

        public override IList<LoadLineFeaturesResult> LoadLineFeatures(ICollection<VarietyLineKey> lines, IntervalD mapRange = null, bool compress = false, bool loadFeatureNames = true,
            bool isMultiMap = true)
        {
            // A null collection gives null rather than an empty list.
            if (lines == null){ return null; }
            var result = new List<LoadLineFeaturesResult>();
            var linesRemaining = new LinkedSet<VarietyLineKey>();
            // The cache lookups below are keyed by the line alone and carry no range, so they are
            // used only when there is no valid range to clip to.
            var rangeInvalid = mapRange == null || !mapRange.IsValid;
            foreach (var line in lines)
            {
                // When plate data exists for a line, that line never reaches the cache or the DAO.
                var plateData = PlateStore.LoadHighResTrack<IMarkerTrackData>(line.LineId);
                IEnumerable<MarkerIntervalModel> markerData = plateData?.Markers;
                if (markerData != null)
                {
                    // Keeps markers whose Left–Right span touches the range; with no valid range,
                    // all markers are kept.
                    if (mapRange != null && mapRange.IsValid){ markerData = markerData.Where(mim => mapRange.Touches(mim.Left, mim.Right)); }
                    // No duplicate-ID list is passed here, so every marker is kept and only
                    // converted.
                    result.Add(new LoadLineFeaturesResult { Line = line, Features = RemoveDuplicateMarkers(markerData) });
                    continue;
                }
                // If we're unable to pull marker track data, check the cache for a result.
                if (rangeInvalid)
                {
                    // When feature names are not wanted, an entry stored under
                    // PartialLineFeaturesKey is also accepted. Line is reassigned so that the
                    // result refers to the caller's key.
                    if (DataStore.TryGetValue(line, out LoadLineFeaturesResult loadedResult)
                        || (!loadFeatureNames && DataStore.TryGetValue(new MultiMapStore.PartialLineFeaturesKey(line), out loadedResult)))
                    {
                        loadedResult.Line = line;
                        result.Add(loadedResult);
                        continue;
                    }
                }

                linesRemaining.Add(line);
            }

            if (linesRemaining.Count > 0)
            {
                // These results are appended after the plate and cache hits, so the output order
                // need not match the input order.
                var loadedResults = LoadAndCacheLineFeatures(linesRemaining, mapRange, loadFeatureNames, isMultiMap);
                if (loadedResults != null){ result.AddRange(loadedResults); }
            }

            return result;
        }
        
        /// <summary>
        /// When duplicateMarkerIds is null or empty, nothing is filtered; otherwise markers with
        /// those IDs are dropped. Each remaining marker becomes a MarkerLineFeature built from its
        /// mapping ID, marker ID, name, start and end.
        /// </summary>
        private IList<ILineFeature> RemoveDuplicateMarkers(IEnumerable<MarkerIntervalModel> markers, ICollection<NumId> duplicateMarkerIds = null)
        {
            return (duplicateMarkerIds == null || duplicateMarkerIds.Count <= 0 ? markers : markers.Where(m => !duplicateMarkerIds.Contains(m.MarkerId)))
                .Select(marker => (ILineFeature)new MarkerLineFeature(marker.MappingId, marker.MarkerId, marker.Name, marker.Start, marker.End)).ToList();
        }

        protected override ICollection<LoadLineFeaturesResult> DoLoadLineFeatures(IList<VarietyLineKey> lines, IntervalD mapRange, bool loadFeatureNames, bool isMultiMap)
        {
            var result = new List<LoadLineFeaturesResult>();
            // When compressed markers can be loaded, preloaded track mappings are used first;
            // lines without them are left for the DAO.
            if (MappingStore.CanLoadCompressedMarkers()){
                // Load markers from cache when available.
                var toLoad = new HashSet<VarietyLineKey>(lines);
                foreach (var line in lines)
                {
                    MappingStore.LoadTrackMappings(line.LineId, out var preloadedMarkers, out var duplicateMarkerIds);
                    if (preloadedMarkers == null || preloadedMarkers.Count == 0){ continue; }
                    // Lines whose DistanceUnit is the default value shift positions down by one,
                    // while other units keep them as stored. For example, StartPos 5 and EndPos 9
                    // on the default unit give 4–8.
                    var mappingOffset = line.DistanceUnit != default(DistanceUnitTypes) ? 0 : 1;
                    var features = new List<ILineFeature>(preloadedMarkers.Count);
                    foreach (var m in preloadedMarkers)
                    {
                        if (mapRange != null)
                        {
                            // Assume sorted order (by end).
                            if (m.EndPos - mappingOffset < mapRange.Left){ continue; }
                            // Markers ending before the range are skipped, and the first one
                            // starting after it ends the loop. That break relies on the sorted
                            // order; any marker after it is not examined.
                            if (m.StartPos - mappingOffset > mapRange.Right){ break; }
                        }
                        var mapped = new MarkerLineFeature(m.MappingId, m.MarkerId, m.Name, m.StartPos - mappingOffset, m.EndPos - mappingOffset);
                        // Duplicates are flagged and kept here, whereas RemoveDuplicateMarkers
                        // drops them when given IDs.
                        if (duplicateMarkerIds != null && duplicateMarkerIds.Contains(m.MarkerId)){ mapped.Flags |= FeatureFlags.Duplicate; }
                        features.Add(mapped);
                    }
                    result.Add(new LoadLineFeaturesResult { Line = line, Features = features });
                    // Only lines that had preloaded markers are removed; the others fall through
                    // to the DAO queries below.
                    toLoad.Remove(line);
                }

                // Because the remaining lines come from a HashSet, repeated lines are collapsed
                // and the input order is not kept.
                lines = toLoad.ToList();
            }

            if (lines.Count > 1)
            {
                // The batch call takes a single distance unit, so the lines are grouped by unit
                // and each group is queried with its own key.
                foreach (var lineGroup in QueryUtils.PartitionByKey(lines, l => l.DistanceUnit))
                {
                    var loadedLines = MultiMapDao.LoadMarkerLineFeaturesBatch(lineGroup.Value, lineGroup.Key, mapRange, true, isMultiMap);
                    if (loadedLines != null){ result.AddRange(loadedLines); }
                }
            }
            else if (lines.Count == 1)
            {
                // Single line call, preserve properties.
                var line = lines.First();
                // The distance unit passed is the line's own.
                var lineLoaded = MultiMapDao.LoadMarkerLineFeatures(line, line.DistanceUnit, mapRange, true, isMultiMap);
                if (lineLoaded != null){ result.Add(lineLoaded); }
            }

            return result;
        }

        public override ICollection<NumId> LoadFeatureIds(VarietyLineKey line, IntervalD mapRange)
        {
            // Marker lines provide no feature-ID lookup, so callers get null.
            return null;
        }

        /// <summary>
        /// Query for line features directly by global IDs.
        /// </summary>
        public override IList<ILineFeature> LoadLineFeaturesByGlobalId(ICollection<NumId> ids)
        {
            return MultiMapDao.LoadMarkerLineFeaturesByGlobalId(ids);
        }

        /// <summary>
        /// Load all <see cref="IVarietyLine"/>s of this series
        /// reachable from a MapSet.
        /// </summary>
        /// <param name="mapSetId">The MapSet ID.</param>
        /// <param name="includedTrackNames">Track name filter.</param>
        /// <param name="allowNonMultiMap">If false, exclude tracks which cannot be used in MultiMap, or which don't have Orthology data.</param>
        public override ICollection<IVarietyLine> LoadAvailableLines(NumId mapSetId, ICollection<string> includedTrackNames, bool allowNonMultiMap = false)
        {
            return MultiMapDao.LoadAvailableMarkerLines(mapSetId, includedTrackNames, allowNonMultiMap);
        }

        public override IDictionary<NumId, int> LoadLineFeatureCount(ICollection<VarietyLineKey> lines)
        {
            return MultiMapDao.LoadMarkerLineFeatureCount(lines);
        }

        public override IDictionary<NumId, int> CountConnectors(NumId referenceTrackId, ICollection<NumId> otherTrackIds, bool allowLegacy = false)
        {
            // The shared legacy counting helper does the work, with the marker-specific DAO count
            // method passed in as a delegate.
            return CountLegacyConnectors(referenceTrackId, otherTrackIds, allowLegacy, MultiMapDao.CountDistinctMarkerConnectors);
        }

        public override IList<MapSetTreeNode> GetTreeHierarchy(ICollection<string> includedOrganismNames = null, ICollection<string> includedTrackNames = null)
        {
            return MultiMapDao.GetMarkerTreeHierarchy(includedOrganismNames, includedTrackNames);
        }

        public override ICollection<RelatedLineResult> LoadRelatedLines(VarietyLineKey referenceLine, DistanceUnitTypes referenceDistanceUnit, ICollection<string> organismNames,
            ICollection<string> trackNames, IntervalD mapRange = null, ICollection<IItemHighlight> featuresInMapRange = null, bool includeLobs = false, bool includeRelatedFeatures = false)
        {
            var rawResults = MultiMapDao.LoadRelatedMarkerLines(referenceLine, referenceDistanceUnit, organismNames, trackNames, mapRange, featuresInMapRange);
            var cleanedResults = new List<RelatedLineResult>();
            foreach (var r in rawResults)
            {
                // A result is dropped, with a trace warning, when linked feature IDs are needed
                // (requested or flagged by the result) but missing.
                if ((includeRelatedFeatures || r.NeedLinkedFeatureIds) && r.LinkedFeatureIds == null)
                {
                    System.Diagnostics.Trace.TraceWarning("Received malformed related feature result for " + r.Pair);
                    continue;
                }
                cleanedResults.Add(r);
            }

            // The surviving results go through the shared cleaning step with the same include
            // flags.
            return CleanRawRelatedLineResults(cleanedResults, includeRelatedFeatures, includeLobs);
        }

        public override IDictionary<VarietyLinePair, CompressedTrackRelationSet> LoadCompressedLineConnectors(ICollection<VarietyLinePair> linePairs, bool allowLegacy)
        {
            return null; // Lines are pre-compressed, not done on the fly.
        }

        public override ITrackRelationSet LoadConnectedFeatures(VarietyLineKey fromLine, VarietyLineKey toLine)
        {
            // Marker lines return no connected-feature set.
            return null;
        }

        public override ICollection<TrackConnectorCountInfo> CountAllTrackConnectors(NumId trackId, ICollection<NumId> mapSetIds, bool allowLegacy)
        {
            // Delegated directly to the DAO, with allowLegacy passed through.
            return MultiMapDao.CountAllMarkerTrackConnectors(trackId, mapSetIds, allowLegacy);
        }

        public override MultiConnectedTrackInfo GetConnectorCountByMapSet(TrackInfo trackInfo, bool enableMultiMap = true, ICollection<IMapSetItem> mapSets = null)
        {
            // Marker tracks use the shared legacy per-map-set counting path.
            return GetLegacyConnectorCountByMapSet(trackInfo, enableMultiMap, mapSets);
        }
    }
}
