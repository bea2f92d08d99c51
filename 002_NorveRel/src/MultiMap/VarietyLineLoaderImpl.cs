/*
 * A base for loaders of variety lines, their features and connectors, with shared store access and
 * the caching that wraps the subclasses' raw loaders. Feature loading keeps only results that
 * carry features or compressed bytes. When no valid map range is given, each result is filed in
 * the store, either by map as a disk-cacheable copy or as a miscellaneous entry. Connector counts
 * are looked up per track pair in the DataStore, only the missing ones go to a loader, and small
 * loaded sets are cached. Legacy connector counts by map set merge legacy and multi-map counts,
 * possibly in parallel, with track metadata.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Qualara.Cache.Object;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Exceptions;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Orth;
using NorveRel.Plate;
using NorveRel.Session;
using NorveRel.Tree;
using Humanizer;
using LineBuffer = Qualara.Exceptions.LineBuffer;

namespace NorveRel.MultiMap
{
    public abstract class VarietyLineLoaderImpl : IVarietyLineLoader
    {
        /// <summary>
        /// Loaded connector-count maps with fewer entries than this are cached per pair; larger
        /// ones are returned without caching.
        /// </summary>
        protected const int SMALL_LINE_COUNT = 100;
        protected const int SMALL_METADATA_COUNT = 1000;

        public MultiMapStore MultiMapStore { get; set; }

        /// <summary>
        /// Each of these yields null while MultiMapStore is unset, except LineBuffer, which needs
        /// the store to be set.
        /// </summary>
        protected IMultiMapDao MultiMapDao => MultiMapStore?.MultiMapDao;
        protected PlateStore PlateStore => MultiMapStore?.PlateStore;
        protected IDataStore DataStore => MultiMapStore?.DataStore;
        protected DiskBackedCache DiskBackedCache => MultiMapStore?.DiskBackedCache;
        protected TreeStore TreeStore => MultiMapStore?.TreeStore;
        protected IMultiMapConnectorDao MultiMapConnectorDao => MultiMapStore?.MultiMapConnectorDao;
        protected LineBuffer LineBuffer => MultiMapStore.LineBuffer;

        protected IList<LoadLineFeaturesResult> LoadAndCacheLineFeatures(
            IList<VarietyLineKey> lines,
            IntervalD mapRange,
            bool loadFeatureNames,
            bool isMultiMap)
        {
            // Caching happens only for whole-line requests with no range or an invalid one; ranged
            // results are returned as loaded.
            bool allowDiskCache = mapRange == null || !mapRange.IsValid;
            var loadLineFeatures = DoLoadLineFeatures(lines, mapRange, loadFeatureNames, isMultiMap) ??
                new List<LoadLineFeaturesResult>();
            // Null results and results with neither features nor compressed bytes are dropped.
            var results = loadLineFeatures.Where(r => r?.Features != null || r?.CompressedBytes != null).ToList();

            if (!allowDiskCache) return results;

            // Track info is looked up only for lines whose result has no cache category yet, and
            // the lookup is skipped when there is no disk cache.
            var fullMatchLines = DiskBackedCache != null
                ? results
                    .Where(f => string.IsNullOrEmpty(f.CacheCategory))
                    .Select(f => f.Line.LineId)
                : null;
            var missingInfo = DiskBackedCache != null
                ? MultiMapStore.LoadPartialTrackInfo(fullMatchLines)
                : null;

            foreach (var loaded in results)
            {
                DiskCacheableLoadLineFeaturesResult cacheable = null;
                var boxed = loaded;
                // A result goes to the map index only when its track info was found and names a
                // valid map. The original result then gets that track's cache category before the
                // copy is made, so both carry it.
                if (DiskBackedCache != null &&
                    missingInfo != null &&
                    missingInfo.TryGetValue(loaded.Line.LineId, out var trackInfo) &&
                    trackInfo != null &&
                    trackInfo.MapId != NumId.INVALID_ID)
                {
                    loaded.CacheCategory = trackInfo.ToCacheCategory();

                    // Make a copy to avoid changes effecting object in DataStore cache
                    cacheable = new DiskCacheableLoadLineFeaturesResult
                    {
                        Line = boxed.Line,
                        Features = boxed.Features?.ToList(),
                        CompressedBytes = boxed.CompressedBytes,
                        CacheCategory = boxed.CacheCategory,
                        MapId = trackInfo.MapId
                    };
                }

                var partialLineFeaturesKey = new MultiMapStore.PartialLineFeaturesKey(boxed.Line);
                // Loads with feature names are keyed by the line itself and loads without names by
                // the partial key, so the two versions sit under different keys.
                object cacheKey = loadFeatureNames ? boxed.Line : partialLineFeaturesKey;
                if (cacheable != null)
                {
                    var mapId = cacheable.MapId; //results are persisted on disk
                    Debug.Assert(mapId.IsValid);
                    MultiMapStore.IndexByMap(mapId, cacheKey, cacheable);
                }
                else
                {
                    MultiMapStore.IndexMisc(cacheKey, boxed);
                }

                // if we have the full match version of line features in cache,
                // remove the partial match version from the cache.
                if (!loadFeatureNames) continue;
                DataStore.Remove<LoadLineFeaturesResult>(partialLineFeaturesKey.ToKeyString());
            }

            return results;
        }

        public abstract ICollection<TrackType> SupportedTrackTypes { get; }

        protected abstract ICollection<LoadLineFeaturesResult> DoLoadLineFeatures(
            IList<VarietyLineKey> lines,
            IntervalD mapRange,
            bool loadFeatureNames,
            bool isMultiMap);

        public abstract IList<LoadLineFeaturesResult> LoadLineFeatures(
            ICollection<VarietyLineKey> lines,
            IntervalD mapRange = null,
            bool compress = false,
            bool loadFeatureNames = true,
            bool isMultiMap = true);

        public abstract ICollection<NumId> LoadFeatureIds(VarietyLineKey line, IntervalD mapRange);
        public abstract ICollection<IVarietyLine> LoadAvailableLines(
            NumId mapSetId,
            ICollection<string> trackNames,
            bool allowLegacy = false);

        public abstract IDictionary<NumId, int> LoadLineFeatureCount(ICollection<VarietyLineKey> lines);

        public abstract IList<MapSetTreeNode> GetTreeHierarchy(
            ICollection<string> includedOrganismNames = null,
            ICollection<string> includedTrackNames = null);

        public abstract ICollection<RelatedLineResult> LoadRelatedLines(
            VarietyLineKey referenceLine,
            DistanceUnitTypes referenceDistanceUnit,
            ICollection<string> organismNames,
            ICollection<string> trackNames,
            IntervalD mapRange = null,
            ICollection<Highlight.IItemHighlight> featuresInMapRange = null,
            bool includeLobs = false,
            bool includeRelatedFeatures = false);

        public abstract IDictionary<VarietyLinePair, CompressedTrackRelationSet> LoadCompressedLineConnectors(
            ICollection<VarietyLinePair> linePairs,
            bool allowLegacy);

        public abstract IList<ILineFeature> LoadLineFeaturesByGlobalId(ICollection<NumId> ids);

        public abstract ICollection<TrackConnectorCountInfo> CountAllTrackConnectors(
            NumId trackId,
            ICollection<NumId> mapSetIds,
            bool allowLegacy);

        public abstract ITrackRelationSet LoadConnectedFeatures(
            VarietyLineKey fromLine,
            VarietyLineKey toLine);

        public abstract IDictionary<NumId, int> CountConnectors(
            NumId referenceTrackId,
            ICollection<NumId> otherTrackIds,
            bool allowLegacy = false);

        public abstract MultiConnectedTrackInfo GetConnectorCountByMapSet(
            TrackInfo trackInfo,
            bool enableMultiMap = true,
            ICollection<IMapSetItem> mapSets = null);

        /// <summary>
        /// Returns the DataStore entry for the track when there is one. Otherwise it asks the DAO,
        /// and if that gives nothing, it builds the info from connector counts plus track metadata.
        /// The result is indexed by map when the track info has a valid map id, and by map set
        /// otherwise.
        /// </summary>
        protected MultiConnectedTrackInfo GetLegacyConnectorCountByMapSet(
            TrackInfo trackInfo,
            bool enableMultiMap = true,
            ICollection<IMapSetItem> mapSets = null)
        {
            // Null when there is no track info or it carries no track id.
            if (trackInfo == null || !trackInfo.TrackId.HasValue) return null;

            var trackId = trackInfo.TrackId.Value;
            if (DataStore.TryGetValue<MultiConnectedTrackInfo>(
                trackId, out var draft))
            {
                return draft;
            }

            draft = MultiMapDao.GetConnectorCountByMapSet(trackInfo, enableMultiMap);
            var mapId = trackInfo.MapId;
            var mapSetId = NumId.INVALID_ID;
            if (draft == null)
            {
                var config = MultiMapStore.LoadMultiMapConfig();
                // Without a given list, every map set in the tree store feeds the id lookup; items
                // that are not MapSetItem map to null.
                if (mapSets == null)
                {
                    mapSets = QualaraUtil.CastCollection<MapSetTreeItem, IMapSetItem>(TreeStore.LoadAllMapSets());
                }
                var mapSetMap = new Dictionary<NumId, MapSetItem>();

                foreach (var set in mapSets)
                {
                    // A later item with the same id replaces an earlier one.
                    mapSetMap[set.MapSetId] = set as MapSetItem;
                }

                // With no config, both kinds are loaded. If the config turns both off, the last
                // branch below still loads both.
                var useLegacy = config?.AnyLegacyOrthologs ?? true;
                var useMultiMap = !(config?.OnlyLegacyOrthologs ?? false);
                // A set, so a connector info returned by both sources is kept once wherever its
                // equality treats the two as the same.
                var all = new HashSet<TrackConnectorCountInfo>();
                if (useLegacy && !useMultiMap)
                {
                    all.AddRangeSafe(CountAllTrackConnectors(trackId, null, true));
                }
                else if (useMultiMap && !useLegacy)
                {
                    all.AddRangeSafe(CountAllTrackConnectors(trackId, null, false));
                }
                else
                {
                    // The multi-map count runs on a worker task while the legacy count runs here;
                    // Result waits for it and rethrows any failure wrapped in an
                    // AggregateException.
                    var multiMapTask = Task.Factory.StartNew(
                        () => CountAllTrackConnectors(trackId, null, false));
                    all.AddRangeSafe(CountAllTrackConnectors(trackId, null, true));
                    all.AddRangeSafe(multiMapTask.Result);
                }

                // Collects the distinct map set, map and track ids of all connected tracks for a
                // single metadata load.
                var mapSetIds = new HashSet<NumId>();
                var mapIds = new HashSet<NumId>();
                var trackIds = new HashSet<NumId>();

                foreach (var item in all)
                {
                    mapSetIds.Add(item.MapSetId);
                    mapIds.Add(item.MapId);
                    trackIds.Add(item.TrackId);
                }

                var metadata = MultiMapStore.LoadConnectedTrackMetadata(mapSetIds, mapIds, trackIds, mapSetMap, false);

                if (metadata.Tracks == null)
                {
                    metadata.Tracks = new Dictionary<NumId, TrackInfo>();
                }
                // Adds the reference track's own info so the metadata covers it too, replacing any
                // loaded entry with the same id.
                metadata.Tracks[trackInfo.TrackId.Value] = trackInfo;

                draft = new MultiConnectedTrackInfo()
                {
                    Names = metadata,
                    ConnectedTracks = all
                };
            }

            if (mapId.IsValid)
            {
                MultiMapStore.IndexByMap(mapId, trackId, draft);
            }
            else
            {
                MultiMapStore.IndexByMapSet(mapSetId, trackId, draft);
            }

            return draft; 
        }

        /// <summary>
        /// Returns the input list itself when both kinds of data are wanted. Otherwise it builds a
        /// new list in which each result carrying unwanted linked feature ids or an unwanted
        /// relation set is replaced by a clone with those cleared, so the original results keep
        /// their data. Results needing no change are reused as they are.
        /// </summary>
        protected ICollection<RelatedLineResult> CleanRawRelatedLineResults(
            IList<RelatedLineResult> loadedResults,
            bool includeRelatedFeatures,
            bool includeLobs)
        {
            if (includeRelatedFeatures && includeLobs) return loadedResults;

            var loadedResultsClone = new List<RelatedLineResult>(loadedResults.Count);
            foreach (var originalResult in loadedResults)
            {
                RelatedLineResult clean = null;
                if (!includeRelatedFeatures &&
                    originalResult.LinkedFeatureIds != null)
                {
                    clean = (RelatedLineResult)originalResult.Clone();
                    clean.LinkedFeatureIds = null;
                }
                if (!includeLobs &&
                    originalResult.RelationSet != null)
                {
                    // Reuses the clone from the step above, so each result is cloned at most once.
                    clean = clean ?? (RelatedLineResult)originalResult.Clone();
                    clean.RelationSet = null;
                }
                loadedResultsClone.Add(clean ?? originalResult);
            }
            return loadedResultsClone;
        }

        protected IDictionary<NumId, int> CountLegacyConnectors(
            NumId referenceTrackId,
            ICollection<NumId> otherTrackIds,
            bool allowLegacy,
            Func<NumId, ICollection<NumId>, IDictionary<NumId, int>> loader)
        {
            // Null for an invalid reference track or a null list of other tracks; an empty list
            // gives an empty map without calling the loader.
            if (!referenceTrackId.IsValid || otherTrackIds == null) return null;

            var draft = new Dictionary<NumId, int>();
            var otherTrackIdsMissing = new List<NumId>(otherTrackIds.Count);
            foreach (var id in otherTrackIds)
            {
                var key = new MultiMapStore.ConnectorCountKey(
                    referenceTrackId,
                    id,
                    allowLegacy);
                // Counts are cached per key of reference track, other track and legacy flag; only
                // ids not found in the cache are passed to the loader.
                if (DataStore.TryGetValue<MultiMapStore.ConnectorCountKey, int>(key, out var count))
                {
                    draft[id] = count;
                }
                else
                {
                    otherTrackIdsMissing.Add(id);
                }
            }

            if (otherTrackIdsMissing.Count > 0)
            {
                var loaded = loader(referenceTrackId, otherTrackIdsMissing);
                // Only loaded sets with fewer than SMALL_LINE_COUNT entries are stored in the
                // cache; larger ones are merged into the result without caching. Ids the loader
                // leaves out are absent from the returned map.
                if (loaded.Count < SMALL_LINE_COUNT)
                {
                    foreach (var pair in loaded)
                    {
                        var key = new MultiMapStore.ConnectorCountKey(
                            referenceTrackId,
                            pair.Key,
                            allowLegacy);
                        MultiMapStore.IndexMisc(key, pair.Value);
                        draft[pair.Key] = pair.Value;
                    }
                }
                else
                {
                    foreach (var pair in loaded)
                    {
                        draft[pair.Key] = pair.Value;
                    }
                }
            }

            return draft;
        }
    }
}
