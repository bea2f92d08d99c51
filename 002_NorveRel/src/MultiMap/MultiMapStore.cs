/*
 * Serves multi-map line metadata, features, feature counts, connectors and related-line queries.
 * Each request is answered first from DataStore lookups, and only the misses go to MultiMapDao,
 * PlateStore or a per-track-type line loader. Requests that mix track types are split by GetLoader
 * into one batch per loader, and the batch results are merged. Freshly loaded values are handed to
 * IndexMisc, IndexByMap, IndexByMapSet or IndexMapSetItem, often only when the batch is below one
 * of the size limits. The nested key structs make pair keys independent of argument order and name
 * lists independent of element order. IVarietyLine results from LoadLineMetadata and
 * LoadAvailableLines are cloned before they are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Text;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.DataStore;
using NorveRel.Highlight;
using NorveRel.Marker;
using NorveRel.Orth;
using NorveRel.Plate;
using NorveRel.Tree;
using NorveRel.UserSettings;
using NorveRel.Session;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Config;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.DataStore;
using Qualara.Cache.Object;
using Qualara.Cache;
using JetBrains.Annotations;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// General store for all MultiMap line types, and their features
    /// </summary>
    [UsedImplicitly]
    public class MultiMapStore : CacheBackedStore
    {
        /// <summary>
        /// Delegates to the appropriate loader per track type
        /// </summary>
        private readonly IList<IVarietyLineLoader> loaders;

        /// <summary>
        /// Size limit for indexing in LoadAndResolveIds: a loaded batch is indexed only when it has
        /// fewer entries than this.
        /// </summary>
        private const int SMALL_FEATURE_COUNT = 1000;
        /// <summary>
        /// Cap on missed map ids and missed track ids that LoadConnectedTrackMetadata requests in
        /// one call unless force is set; missed map set ids are not capped.
        /// </summary>
        private const int SMALL_METADATA_COUNT = 400;
        /// <summary>
        /// Batch-size threshold for indexing loaded data: LoadLineMetadata indexes batches of this
        /// size or smaller, while LoadLineFeatureCount and LoadConnectedTrackMetadata index only
        /// batches strictly below it.
        /// </summary>
        private const int SMALL_LINE_COUNT = 100;
        /// <summary>
        /// Only this many of the features that one LoadLineFeaturesByGlobalId call loads are
        /// indexed; the rest are returned but not passed to IndexMisc.
        /// </summary>
        private const int CACHE_FEATURE_COUNT = 10;

        /// <summary>
        /// Tag passed to UserSettingsDao on both the load and the save of the recently-used map set
        /// list, so both calls use the same tag.
        /// </summary>
        private const string RECENTLY_USED_TAG = @".multimap";
        /// <summary>
        /// Key under which LoadMultiMapConfig hands the controller configuration to LoadIfNeeded
        /// and IndexMisc.
        /// </summary>
        private const string MULTI_MAP_CONFIG_KEY = "MultiMap.Config.Db";

        /// <summary>
        /// MultiMap Dao
        /// </summary>
        [UsedImplicitly]
        public IMultiMapDao MultiMapDao { get; set; }

        [UsedImplicitly]
        public IMultiMapConnectorDao MultiMapConnectorDao { get; set; }

        [UsedImplicitly]
        public IUserSettingsDao UserSettingsDao { get; set; }

        [UsedImplicitly]
        public PlateStore PlateStore { get; set; }

        [UsedImplicitly]
        public TreeStore TreeStore { get; set; }

        [UsedImplicitly]
        public QualaraConfig QualaraConfig { get; set; }

        [UsedImplicitly]
        public MarkerMappingsStore MappingStore { get; set; }

        [UsedImplicitly]
        public DiskBackedCache DiskBackedCache { get; set; }

        [UsedImplicitly]
        public ISessionLogger Logger { get; set; }

        [UsedImplicitly]
        public LineBuffer LineBuffer { get; set; }

        /// <summary>
        /// The order of this list matters because GetLoader returns the first loader whose
        /// SupportedTrackTypes contains the requested type; a type claimed by both would go to the
        /// marker loader.
        /// </summary>
        public MultiMapStore()
        {
            // This is super ugly, but neither interface depends on the other,
            // so there's no way to use one's property setter to couple the two at runtime.
            loaders = new List<IVarietyLineLoader> { new MarkerVarietyLineLoader(), new AnnotVarietyLineLoader() };
            foreach (var loader in loaders)
            {
                // Each loader gets this store through its MultiMapStore property during
                // construction, before any request can be routed to it.
                loader.MultiMapStore = this;
            }
        }

        /// <summary>
        /// Linear search over loaders, in the order the constructor built them. With lenient set,
        /// an unsupported type yields null instead of an ArgumentException.
        /// </summary>
        private IVarietyLineLoader GetLoader(TrackType trackType, bool lenient = false)
        {
            foreach (var loader in loaders)
            {
                if (loader.SupportedTrackTypes.Contains(trackType))
                {
                    return loader;
                }
            }
            if (lenient) return null;

            throw new ArgumentException(@"Unsupported track type: " + trackType);
        }

        /// <summary>
        /// Groups the arguments into one collection per loader, using selector to read each
        /// argument's track type; the grouping itself is done by QueryUtils.PartitionByKey.
        /// </summary>
        private IDictionary<IVarietyLineLoader, ICollection<TArg>> PartitionByLoader<TArg>(IEnumerable<TArg> args, Func<TArg, TrackType> selector, bool lenient = false)
        {
            return QueryUtils.PartitionByKey(args, it => GetLoader(selector(it), lenient));
        }

        /// <summary>
        /// Runs processor once per loader group and concatenates the results, so a batch mixing
        /// marker and annot lines costs one call per loader rather than one call per line.
        /// </summary>
        private IList<TResult> ApplyLoader<TArg, TResult>(IEnumerable<TArg> args, Func<TArg, TrackType> selector, Func<IVarietyLineLoader, ICollection<TArg>, ICollection<TResult>> processor, bool lenient = false)
        {
            var loaderArgs = PartitionByLoader(args, selector, lenient);
            // With a single group, the processor's own collection is converted with CastList and
            // returned directly, without building a new merged list.
            if (loaderArgs.Count == 1)
            {
                var kvp = loaderArgs.First();
                return processor(kvp.Key, kvp.Value).CastList<TResult>();
            }

            var results = new List<TResult>();
            foreach (var loaderArg in loaderArgs)
            {
                var loaderResults = processor(loaderArg.Key, loaderArg.Value);
                // A group whose processor returns null adds nothing, so AddRange is never given
                // null.
                if (loaderResults != null)
                {
                    results.AddRange(loaderResults);
                }
            }
            return results;
        }

        /// <summary>
        /// Overload for VarietyLineKey batches, which carry their own TrackType, so no selector is
        /// needed.
        /// </summary>
        private IList<TResult> ApplyLoader<TResult>(IEnumerable<VarietyLineKey> args, Func<IVarietyLineLoader, ICollection<VarietyLineKey>, ICollection<TResult>> processor, bool lenient = false)
        {
            return ApplyLoader(args, (a => a.TrackType), processor, lenient);
        }

        /// <summary>
        /// Loads the line features for the given multi-map line.
        /// </summary>
        /// <param name="lines">Multi-map line from which to load the indexed features.</param>
        /// <param name="mapRange">Map range in which to restrict the features.</param>
        /// <param name="compress">Flag to control if the features are compressed or not.</param>
        /// <param name="loadFeatureNames">Flag indicating if the feature names should be loaded in addition to the features.</param>
        /// <param name="isMultiMap">Flag to indicate that this is a multi-map line.</param>
        /// <returns>Line features with the indexes for the given multi-map line.</returns>
        public IList<LoadLineFeaturesResult> LoadLineFeatures(ICollection<VarietyLineKey> lines, IntervalD mapRange = null, bool compress = false, bool loadFeatureNames = true, bool isMultiMap = true)
        {
            // A null request returns null rather than an empty list.
            if (lines == null) return null;

            // Loaders may answer with compressed bytes, decoded features or both. The loop below
            // rewrites each result so that only the form chosen by the compress flag is set and
            // the other is null.
            var loadedLines = ApplyLoader(lines, (loader, batch) => loader.LoadLineFeatures(batch, mapRange, compress, loadFeatureNames, isMultiMap));

            // Ensure the loaded features match what was requested
            for (var i = 0; i < loadedLines.Count; i++)
            {
                var loadedLine = loadedLines[i];

                if (compress)
                {
                    // Example: compress is true and a loader returned 50 features with no bytes.
                    // The features are written through LineFeatureCodec into a MemoryStream, the
                    // stream's array becomes CompressedBytes, and Features is set to null.
                    var bytes = loadedLine.CompressedBytes;
                    if (bytes == null)
                    {
                        using var memoryStream = new MemoryStream();
                        // A null feature list is encoded as an empty array, so the result still
                        // carries a byte block.
                        LineFeatureCodec.WriteFeatures(memoryStream, loadedLine.Features ?? new ILineFeature[] { });
                        memoryStream.Flush();
                        bytes = memoryStream.ToArray();
                    }
                    // A new result object replaces the entry in the list; the object the loader
                    // returned is not modified by this loop.
                    loadedLines[i] = new LoadLineFeaturesResult
                    {
                        Line = loadedLine.Line,
                        CompressedBytes = bytes,
                        CacheCategory = loadedLine.CacheCategory,
                        Features = null
                    };
                }
                else
                {
                    var features = loadedLine.Features;
                    // When Features is null, the features are decoded from CompressedBytes with
                    // LineFeatureCodec.ReadFeatures, and the bytes are dropped from the new
                    // result.
                    if (features == null)
                    {
                        using var memoryStream = new MemoryStream(loadedLine.CompressedBytes);
                        features = LineFeatureCodec.ReadFeatures(memoryStream);
                    }
                    loadedLines[i] = new LoadLineFeaturesResult
                    {
                        Line = loadedLine.Line,
                        CompressedBytes = null,
                        CacheCategory = loadedLine.CacheCategory,
                        Features = features
                    };
                }
            }
            return loadedLines;
        }

        /// <summary>
        /// Loads the line features for the given multi-map line.
        /// </summary>
        /// <param name="line">Multi-map line from which to load the indexed features.</param>
        /// <param name="mapRange">Map range in which to restrict the features.</param>
        /// <param name="compress">Flag to control if the features are compressed or not.</param>
        /// <param name="isMultiMap">Flag to indicate that this is a multi-map line.</param>
        /// <returns>Line features with the indexes for the given multi-map line.</returns>
        public LoadLineFeaturesResult LoadLineFeatures(VarietyLineKey line, IntervalD mapRange = null, bool compress = false, bool isMultiMap = true)
        {
            // Wraps one line in a one-element batch; loadFeatureNames is not exposed here and
            // keeps its default of true.
            if (line == null) return null;

            var loadedLines = LoadLineFeatures(new[]{ line }, mapRange, compress, isMultiMap: isMultiMap);
            return loadedLines?.FirstOrDefault();
        }

        /// <summary>
        /// Resolves features by global id in two passes. Ids found through DataStore are taken
        /// directly, and all remaining ids go to the loader for trackType in a single call. The
        /// result does not follow input order: found entries come first, then loaded features in
        /// the order the loader gives them.
        /// </summary>
        public ICollection<ILineFeature> LoadLineFeaturesByGlobalId(ICollection<NumId> ids, TrackType trackType)
        {
            var found = new List<ILineFeature>();
            var missingIds = new List<NumId>();

            foreach (var id in ids)
            {
                ILineFeature feature;
                if (DataStore.TryGetValue(id, out feature))
                {
                    found.Add(feature);
                }
                else
                {
                    missingIds.Add(id);
                }
            }

            if (missingIds.Count > 0)
            {
                // GetLoader throws ArgumentException for an unsupported trackType, but it is
                // reached only when at least one id was missing.
                var loadedFromDb = GetLoader(trackType).LoadLineFeaturesByGlobalId(missingIds);

                if (loadedFromDb != null)
                {
                    var addedCount = 0;
                    foreach (var loadedItem in loadedFromDb)
                    {
                        found.Add(loadedItem);

                        // Example: 25 features are loaded. addedCount runs from 1 to 25, only
                        // items 1 to 10 are passed to IndexMisc under their GlobalId, and all 25
                        // are returned.
                        if (++addedCount <= CACHE_FEATURE_COUNT) IndexMisc(loadedItem.GlobalId, loadedItem);
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Turns related feature id pairs into connectors between concrete features on two lines.
        /// The from ids and to ids are SelectingCollection projections over the same pairs, and
        /// each side is resolved with the loader of its own line's track type.
        /// </summary>
        public ICollection<FeatureLineConnector> LoadConnectedFeatureCoordinatesByGlobalId(VarietyLineKey fromLine,
            VarietyLineKey toLine, ICollection<RelatedFeaturePair> connectedFeaturePairs)
        {
            var fromIdCollection = new SelectingCollection<NumId, RelatedFeaturePair>(connectedFeaturePairs, p => p.FromFeatureId);
            var toIdCollection = new SelectingCollection<NumId, RelatedFeaturePair>(connectedFeaturePairs, p => p.ToFeatureId);

            var queriedFromFeatures = LoadLineFeaturesByGlobalId(fromIdCollection, fromLine.TrackType);
            if (queriedFromFeatures == null) return null;

            var queriedToFeatures = LoadLineFeaturesByGlobalId(toIdCollection, toLine.TrackType);
            if (queriedToFeatures == null) return null;

            // Grouping by GlobalId is needed because one id can stand for several feature
            // instances, so each lookup below yields a sequence.
            var fromFeaturesById = CollectFeaturesById(queriedFromFeatures);
            var toFeaturesById = CollectFeaturesById(queriedToFeatures);

            var results = new List<FeatureLineConnector>(connectedFeaturePairs.Count);
            // Each pair expands to the cross product of its matching features. Example: a pair
            // whose from id matches 2 features and whose to id matches 3 yields 6 connectors. A
            // pair missing on either side yields none, so the count can differ from the capacity
            // sized from the pair list.
            foreach (var pair in connectedFeaturePairs)
            {
                if (fromFeaturesById.TryGetValue(pair.FromFeatureId, out var fromFeatures) &&
                    toFeaturesById.TryGetValue(pair.ToFeatureId, out var toFeatures))
                {
                    foreach (var fromFeature in fromFeatures)
                    {
                        foreach (var toFeature in toFeatures)
                        {
                            var connector = new FeatureLineConnector(fromFeature, toFeature);
                            results.Add(connector);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Orients a compressed relation set against the requested lines before resolving it. A set
        /// whose two track ids do not match the two lines in either order gives null, and so does a
        /// block that OrthCodec.Decompress returns as null.
        /// </summary>
        public ICollection<FeatureLineConnector> LoadConnectedFeatureCoordinatesByGlobalId(VarietyLineKey fromLine,
            VarietyLineKey toLine, CompressedTrackRelationSet set)
        {
            bool flip;

            if (set.FromTrackId == fromLine.LineId && set.ToTrackId == toLine.LineId)
            {
                flip = false;
            }
            else if (set.FromTrackId == toLine.LineId && set.ToTrackId == fromLine.LineId)
            {
                flip = true;
            }
            else
            {
                return null;
            }

            var relationSet = OrthCodec.Decompress(set.CompressedBlock);
            if (relationSet == null) return null;

            var connectedPairs = flip ? relationSet.GetConnectedPairsFlipped() : relationSet.GetConnectedPairs();

            return LoadConnectedFeatureCoordinatesByGlobalId(fromLine, toLine, connectedPairs.CastList<RelatedFeaturePair>());
        }

        /// <summary>
        /// A SparseMultiDictionary is used so that features sharing a GlobalId are kept together
        /// instead of overwriting one another.
        /// </summary>
        private IDictionary<NumId, IEnumerable<ILineFeature>> CollectFeaturesById(ICollection<ILineFeature> features)
        {
            var results = new SparseMultiDictionary<NumId, ILineFeature>();
            foreach (var feature in features)
            {
                results.Add(feature.GlobalId, feature);
            }
            return results;
        }

        /// <summary>
        /// Loads the metadata for the connected multi-map lines.
        /// </summary>
        /// <param name="lineIds">Collection of line ids to load.</param>
        /// <returns>Metadata for the connected multi-map lines.</returns>
        public ICollection<IVarietyLine> LoadLineMetadata(ICollection<NumId> lineIds)
        {
            // Null input gives null. Otherwise each id is answered either from DataStore or by a
            // single MultiMapDao.LoadLineInfo call that covers all the misses.
            if (lineIds == null) return null;

            // Check cache and filter down to needed IDs
            var missingIds = new List<NumId>(lineIds.Count);
            var found = new List<IVarietyLine>(lineIds.Count);
            foreach (var id in lineIds)
            {
                if (DataStore.TryGetValue(id, out IVarietyLine line))
                {
                    // A stored line is cloned and its CommonFeatureCount cleared before it is
                    // added, so the stored instance itself is not changed here.
                    line = (IVarietyLine) line.Clone();
                    if (line is VarietyLine varietyLine) varietyLine.CommonFeatureCount = null;
                    found.Add(line);
                }
                else
                {
                    missingIds.Add(id);
                }
            }

            // Load the rest of the lines and add to the cache
            var additional = MultiMapDao.LoadLineInfo(missingIds);
            // Loaded lines are indexed by map set only when the batch has at most SMALL_LINE_COUNT
            // entries. A batch of 101 is returned without being indexed.
            if (additional != null)
            {
                if (additional.Count <= SMALL_LINE_COUNT)
                {
                    foreach (var line in additional)
                    {
                        IndexByMapSet(line.MapSetId, line.LineId, line);
                        found.Add(line);
                    }
                }
                else
                {
                    found.AddRange(additional);
                }
            }

            // Every result, stored or loaded, goes through CloneVarietyLines, so the returned
            // objects come from Clone rather than being the instances passed to IndexByMapSet.
            return CloneVarietyLines(found);
        }

        /// <summary>
        /// Fills a track id to TrackInfo map in three tiers: a stored TrackInfo, else a stored
        /// IVarietyLine converted by ToPartialTrackInfo, else one PlateStore.LoadTrackInfos call
        /// for all remaining ids. A HashSet removes duplicate misses.
        /// </summary>
        internal IDictionary<NumId, TrackInfo> LoadPartialTrackInfo(IEnumerable<NumId> trackIds)
        {
            var results = new Dictionary<NumId, TrackInfo>();
            var missedTrackIds = new HashSet<NumId>();

            foreach (var trackId in trackIds)
            {
                if (DataStore.TryGetValue(trackId, out TrackInfo trackInfo))
                {
                    // A stored TrackInfo is keyed by its own TrackId rather than the requested id.
                    // One with a null TrackId is left out of the results, and it is not counted as
                    // a miss either.
                    if (trackInfo.TrackId != null) results[trackInfo.TrackId.Value] = trackInfo;
                }
                else if (DataStore.TryGetValue(trackId, out IVarietyLine line))
                {
                    results[trackId] = ToPartialTrackInfo(line);
                }
                else
                {
                    missedTrackIds.Add(trackId);
                }
            }

            if (missedTrackIds.Count > 0)
            {
                var loaded = PlateStore.LoadTrackInfos(missedTrackIds);
                if (loaded != null)
                {
                    foreach (var info in loaded)
                    {
                        // Loaded infos with a null TrackId are dropped. Ids that PlateStore does
                        // not return are simply absent from the dictionary.
                        if (info.TrackId != null) results[info.TrackId.Value] = info;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Builds a TrackInfo from line metadata alone; fields the line does not supply stay at
        /// their defaults. A null MapId becomes NumId.INVALID_ID, and the enum TrackType is stored
        /// as its ToString name.
        /// </summary>
        internal static TrackInfo ToPartialTrackInfo(IVarietyLine line)
        {
            return new TrackInfo
            {
                TrackId = line.LineId,
                TrackType = line.TrackType.ToString(),
                Name = line.TrackName,
                MapId = line.MapId ?? NumId.INVALID_ID,
                MapName = line.MapName,
                MapSetId = line.MapSetId,
                Method = line.TrackMethod
            };
        }

        /// <summary>
        /// The single-id form returns the value of the first dictionary entry. The dictionary can
        /// be keyed by a stored TrackId rather than the requested one. With no entries,
        /// FirstOrDefault yields a default pair whose Value is TrackInfo's default.
        /// </summary>
        internal TrackInfo LoadPartialTrackInfo(NumId trackId)
        {
            var infos = LoadPartialTrackInfo(new[] { trackId });
            return infos?.FirstOrDefault().Value;
        }

        /// <summary>
        /// Goes through LoadIfNeeded with a LoadAvailableLinesKey; on a load, the loader for
        /// trackType is asked and the value is indexed under the map set. The returned list is
        /// cloned, so each line is a copy with CommonFeatureCount cleared.
        /// </summary>
        public ICollection<IVarietyLine> LoadAvailableLines(NumId mapSetId, ICollection<string> includedTrackNames, TrackType trackType, bool allowNonMultiMap = false)
        {
            return CloneVarietyLines(LoadIfNeeded(new LoadAvailableLinesKey(mapSetId, includedTrackNames, trackType, allowNonMultiMap),
                key => GetLoader(trackType).LoadAvailableLines(key.MapSetId,key.TrackNames, allowNonMultiMap),
                (key, value) => IndexByMapSet(key.MapSetId, key, value)));
        }

        /// <summary>
        /// Clones a single VarietyLine, nulling the fetched counts in some cases because they
        /// were known to be stale.
        /// </summary>
        /// <param name="line">A line to clone.</param>
        /// <returns>A new copy of the specified object.</returns>
        private static IVarietyLine CloneVarietyLine(IVarietyLine line)
        {
            if (line == null) return null;

            line = (IVarietyLine)line.Clone();
            if (line is VarietyLine varietyLine) varietyLine.CommonFeatureCount = null;
            return line;
        }

        /// <summary>
        /// Null input returns null; each element goes through CloneVarietyLine, so null elements
        /// stay null.
        /// </summary>
        public static IList<IVarietyLine> CloneVarietyLines(IEnumerable<IVarietyLine> lines)
        {
            return lines?.Select(line => CloneVarietyLine(line)).ToList();
        }

        /// <summary>
        /// Loads the total number of features for the given variety lines.
        /// </summary>
        /// <param name="lines">Variety lines to count features with.</param>
        /// <returns>The number of features for the given lines.</returns>
        public IDictionary<NumId, int> LoadLineFeatureCount(ICollection<VarietyLineKey> lines)
        {
            if (lines == null) return null;

            var results = new Dictionary<NumId, int>(lines.Count);
            var missingLines = new List<VarietyLineKey>(lines.Count);
            foreach (var line in lines)
            {
                var lineId = line.LineId;

                if (DataStore.TryGetValue(new LineFeatureCountKey(lineId), out int count))
                {
                    results[lineId] = count;
                }
                else if (DataStore.TryGetValue(lineId, out IList<ILineFeature> features) && features != null)
                {
                    results[lineId] = features.Count;
                }
                else
                {
                    missingLines.Add(line);
                }
            }

            if (missingLines.Count > 0)
            {
                var loaded = ApplyLoader(missingLines, (loader, batch) => loader.LoadLineFeatureCount(batch));
                // Counts are indexed under LineFeatureCountKey only when fewer than
                // SMALL_LINE_COUNT came back. Larger batches are returned without being indexed.
                if (loaded.Count < SMALL_LINE_COUNT)
                {
                    foreach (var kvp in loaded)
                    {
                        results[kvp.Key] = kvp.Value;
                        IndexMisc(new LineFeatureCountKey(kvp.Key), kvp.Value);
                    }
                }
                else
                {
                    foreach (var kvp in loaded)
                    {
                        results[kvp.Key] = kvp.Value;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Loads the number of related markers for the reference marker map.
        /// </summary>
        /// <param name="referenceTrackId">The ID of the marker map, which serves as the reference.</param>
        /// <param name="otherTrackIds">The IDs of the other marker maps, to relate to the reference set.</param>
        /// <param name="trackType">The type of track (from the given IDs).</param>
        /// <param name="allowLegacy">Allow the inclusion of legacy data.</param>
        /// <returns></returns>
        public IDictionary<NumId, int> CountConnectors(NumId referenceTrackId, ICollection<NumId> otherTrackIds,
            TrackType trackType, bool allowLegacy = false)
        {
            // Passes straight to the loader for trackType, with no lookup or indexing in this
            // store; GetLoader throws ArgumentException for an unsupported type.
            return GetLoader(trackType).CountConnectors(referenceTrackId, otherTrackIds, allowLegacy);
        }

        /// <summary>
        /// Get the hierarchical tree of MapSets that have MultiMap data, including filtering
        /// by line name.
        /// </summary>
        /// <param name="includedOrganismNames">Collection of organism name strings to include</param>
        /// <param name="includedTrackNames">Collection of line name strings to include</param>
        /// <param name="trackType">Track type to filter for (or null)</param>
        /// <returns>List of root organism tree nodes</returns>
        public IList<MapSetTreeNode> GetTreeHierarchy(ICollection<string> includedOrganismNames = null, ICollection<string> includedTrackNames = null, TrackType trackType = TrackType.Unknown)
        {
            // A null or empty filter is replaced by the matching name list from LoadMultiMapConfig
            // when a config exists. Without a config, the null or empty collection goes into the
            // key unchanged.
            var noOrganisms = includedOrganismNames == null || includedOrganismNames.Count == 0;
            var noTracks = includedTrackNames == null || includedTrackNames.Count == 0;

            if (noOrganisms | noTracks)
            {
                IMultiMapControllerConfig multiMapConfig;
                if ((multiMapConfig=LoadMultiMapConfig())!=null)
                {
                    if (noOrganisms) includedOrganismNames = multiMapConfig.LineOrganismNames;
                    if (noTracks) includedTrackNames = multiMapConfig.LineTrackNames;
                }
            }

            // The key is built after the substitution, so a call with no filters and a call naming
            // exactly the configured names produce equal keys; Equals compares name collections
            // regardless of order. The loader is chosen from key.TrackType, so the default
            // TrackType.Unknown is passed to GetLoader as it stands.
            return LoadIfNeeded(new TreeHierarchyKey(includedOrganismNames, includedTrackNames, trackType),
                key => GetLoader(key.TrackType).GetTreeHierarchy(key.IncludedOrganismNames, key.IncludedTrackNames),
                (key, value) => IndexMisc(key, value));
        }

        /// <summary>
        /// Loads the associated marker IDs for the given mapping IDs. Can
        /// be used for reverse-resolution by passing in the mapping IDs from
        /// the marker IDs, or can be useful with the mapping IDs returned from
        /// LoadTrackConnectors().
        /// </summary>
        /// <param name="mappingIds">IDs of mappings to resolve markers for.</param>
        /// <returns>Mapping ID to marker ID dictionary.</returns>
        public IDictionary<NumId, NumId> LoadMarkerIdsForMappings(ICollection<NumId> mappingIds)
        {
            // Answers from MappingMarkerIdKey entries first, and passes all misses together to
            // MultiMapDao.LoadMarkerIdsForMappings.
            return LoadAndResolveIds(mappingIds,
                id => new MappingMarkerIdKey(id),
                MultiMapDao.LoadMarkerIdsForMappings);
        }

        /// <summary>
        /// Resolves ids in two passes: keyConstructor turns each id into its store key for the
        /// DataStore lookup, and loader receives the misses with duplicates removed by the HashSet.
        /// When every id is found, the loader is not called.
        /// </summary>
        private IDictionary<NumId, TValue> LoadAndResolveIds<TKey, TValue>(ICollection<NumId> ids,
            Func<NumId, TKey> keyConstructor, Func<ICollection<NumId>, IDictionary<NumId, TValue>> loader)
        {
            var results = new Dictionary<NumId, TValue>();
            var missingIds = new HashSet<NumId>();
            foreach (var mappingId in ids)
            {
                if (DataStore.TryGetValue(keyConstructor(mappingId), out TValue markerId))
                {
                    results[mappingId] = markerId;
                }
                else
                {
                    missingIds.Add(mappingId);
                }
            }
            if (missingIds.Count == 0) return results;

            var loaded = loader(missingIds);
            if (loaded != null)
            {
                foreach (var kvp in loaded)
                {
                    results[kvp.Key] = kvp.Value;
                }

                // Loaded entries are indexed under MappingMarkerIdKey only when the batch is below
                // SMALL_FEATURE_COUNT. For example, 999 results are indexed, while 1000 are
                // returned but not indexed.
                if (loaded.Count < SMALL_FEATURE_COUNT)
                {
                    foreach (var kvp in loaded)
                    {
                        IndexMisc(new MappingMarkerIdKey(kvp.Key), kvp.Value);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Loads the lines related to the given reference line.
        /// </summary>
        /// <param name="referenceLine">The line from which to identify related lines.</param>
        /// <param name="referenceDistanceUnit">The type of distance unit of the related lines.</param>
        /// <param name="organismNames">Organism names to return related lines for.</param>
        /// <param name="trackNames">Track names to return related lines for.</param>
        /// <param name="mapRange">Map range in which to restrict the related lines.</param>
        /// <param name="featuresInMapRange">Map features to including the pairing in linked features of the results.</param>
        /// <returns></returns>
        public ICollection<RelatedLinePair> LoadRelatedLines(VarietyLineKey referenceLine,
            DistanceUnitTypes referenceDistanceUnit, ICollection<string> organismNames, ICollection<string> trackNames,
            IntervalD mapRange = null, ICollection<IItemHighlight> featuresInMapRange = null)
        {
            // A null reference line gives null. A query restricted by a valid map range or by a
            // feature list goes through LoadRawRelatedLines with lobs and related features turned
            // off, bypassing LoadIfNeeded. An unrestricted query goes through LoadIfNeeded.
            if (referenceLine == null) return null;

            if ((mapRange != null && mapRange.IsValid) || featuresInMapRange != null)
            {
                var rawRelatedLines = LoadRawRelatedLines(referenceLine, referenceDistanceUnit,
                    organismNames, trackNames, mapRange, featuresInMapRange, false, false);

                if (rawRelatedLines == null) return null;

                return rawRelatedLines.Select(r => r.Pair).ToList();
            }

            // The key stores the resolved distance unit: UNKNOWN_DU is replaced by the reference
            // line's own unit, so a call with UNKNOWN_DU and one naming that unit explicitly
            // produce equal keys. Only the Pair of each loader result is kept.
            var relatedLinePairs = LoadIfNeeded(new LoadRelatedLinesKey(referenceLine,
                    referenceDistanceUnit != DistanceUnitTypes.UNKNOWN_DU ? referenceDistanceUnit : referenceLine.DistanceUnit,
                    organismNames, trackNames),
                key => GetLoader(referenceLine.TrackType).LoadRelatedLines(key.ReferenceLine,
                        key.ReferenceDistanceUnit, key.OrganismNames, key.TrackNames, null, null, false, false).Select(r => r.Pair).ToList(),
                (key, value) => IndexMisc(key, value));

            // ToList gives the caller a new list rather than the collection that LoadIfNeeded
            // returned.
            return relatedLinePairs?.ToList();
        }

        /// <summary>
        /// Loads the lines related to the given reference marker map.
        /// </summary>
        /// <param name="referenceLine">The line from which to identify related lines.</param>
        /// <param name="referenceDistanceUnit">The type of distance unit of the related lines.</param>
        /// <param name="organismNames">Organism names to return related lines for.</param>
        /// <param name="trackNames">Track names to return related lines for.</param>
        /// <param name="mapRange">Map range in which to restrict the related lines.</param>
        /// <param name="featuresInMapRange">Map features to including the pairing in linked features of the results.</param>
        /// <param name="includeLobs">Include lines of business in the result.</param>
        /// <param name="includeRelatedFeatures">Include features that the
        /// related features go to, in case the caller would like to look them up.</param>
        /// <returns></returns>
        public ICollection<RelatedLineResult> LoadRawRelatedLines(VarietyLineKey referenceLine,
            DistanceUnitTypes referenceDistanceUnit, ICollection<string> organismNames, ICollection<string> trackNames,
            IntervalD mapRange, ICollection<IItemHighlight> featuresInMapRange, bool includeLobs,
            bool includeRelatedFeatures)
        {
            // Passes every filter to the reference line's loader on each call, without
            // LoadIfNeeded. UNKNOWN_DU is resolved to the line's own unit, in the same way as in
            // LoadRelatedLines.
            if (referenceLine == null) return null;

            var loader = GetLoader(referenceLine.TrackType);
            var distanceUnit = referenceDistanceUnit != DistanceUnitTypes.UNKNOWN_DU ?
                referenceDistanceUnit : referenceLine.DistanceUnit;
            return loader.LoadRelatedLines(referenceLine, distanceUnit, organismNames, trackNames, mapRange,
                featuresInMapRange, includeLobs, includeRelatedFeatures);
        }

        /// <summary>
        /// Decides whether one relation set touches the reference line and, optionally, which
        /// features on the other line are linked. Once trackRelationSetResult is non-null,
        /// result.Filtered is set to true before any test, so it stays true even when false is
        /// returned.
        /// </summary>
        internal bool GetMatchingFeatures(TrackRelationSetResult trackRelationSetResult, RelatedLineResult result,
                                          NumId referenceLineId, ICollection<NumId> refFeatureIds,
                                          bool listAllMatchingFeatures)
        {
            if (trackRelationSetResult == null) return false;

            result.Filtered = true;

            // The uncompressed form is used when present; the compressed one is decompressed only
            // when Normal is null.
            var relationSet = trackRelationSetResult.Normal ?? trackRelationSetResult.Compressed.Decompress();
            // Example: a relation set from track 12 to track 30 with referenceLineId 30 sets
            // searchOnToTrack. The reference features are matched on the to side, and the linked
            // ids reported are the from ids.
            var searchOnFromTrack = relationSet.FromTrackId == referenceLineId;
            var searchOnToTrack = relationSet.ToTrackId == referenceLineId;
            if (!searchOnFromTrack && !searchOnToTrack)
            {
                return false;
            }

            // Without reference features, any set that touches the reference line counts as a
            // match.
            if (refFeatureIds == null) return true;

            var pairs = searchOnFromTrack ? relationSet.GetPairsOnFromTrack(refFeatureIds) :
                relationSet.GetPairsOnToTrack(refFeatureIds);

            // In list mode the method returns true even if no pair matched. LinkedFeatureIds is
            // set only when pairs is not null, and it then holds the ids on the opposite side.
            if (listAllMatchingFeatures)
            {
                if (pairs != null)
                {
                    result.LinkedFeatureIds = (searchOnFromTrack
                        ? pairs.Select(x => x.ToFeatureId)
                        : pairs.Select(x => x.FromFeatureId)).ToList();
                }

                return true;
            }
            // Outside list mode, the answer is whether at least one pair matched.
            return pairs != null && pairs.Any();
        }

        /// <summary>
        /// Loads the connectors between the given marker maps.
        /// </summary>
        /// <param name="pairs">Marker maps to load connectors for.</param>
        /// <param name="allowLegacy">Allow the inclusion of legacy data.</param>
        /// <returns>Compressed connector data between the given marker maps.</returns>
        public IDictionary<VarietyLinePair, CompressedTrackRelationSet> LoadCompressedLineConnectors(
            IEnumerable<VarietyLinePair> pairs, bool allowLegacy)
        {
            // LinkedSet drops duplicate pairs while keeping their order. LineConnectorsKey orders
            // the two lines by id, so a stored entry also answers the reversed pair and is
            // returned unchanged. The CompressedTrackRelationSet overload of
            // LoadConnectedFeatureCoordinatesByGlobalId compares From and To ids to orient it.
            var missingPairs = new LinkedSet<VarietyLinePair>();
            var result = new Dictionary<VarietyLinePair, CompressedTrackRelationSet>();
            foreach (var pair in pairs)
            {
                if (DataStore.TryGetValue(new LineConnectorsKey(pair.FromLine, pair.ToLine), out CompressedTrackRelationSet set))
                {
                    result[pair] = set;
                }
                else
                {
                    missingPairs.Add(pair);
                }
            }

            if (missingPairs.Count > 0)
            {
                // Misses are grouped by the from line's track type, so each loader receives only
                // pairs whose FromLine type it supports.
                var loadedResults = ApplyLoader(missingPairs, p => p.FromLine.TrackType,
                    (loader, batch) => loader.LoadCompressedLineConnectors(batch, allowLegacy));

                if (loadedResults != null)
                {
                    foreach (var loadedResult in loadedResults)
                    {
                        // Every loaded set is indexed under its ordered key and returned. Pairs
                        // the loaders did not return stay in missingPairs and are absent from the
                        // result.
                        missingPairs.Remove(loadedResult.Key);

                        IndexMisc(new LineConnectorsKey(loadedResult.Key.FromLine, loadedResult.Key.ToLine), loadedResult.Value);
                        result[loadedResult.Key] = loadedResult.Value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the features and relations for the marker maps.
        /// </summary>
        /// <param name="fromLine">Marker map from which to find connected features.</param>
        /// <param name="toLine">Marker map to find connected features for.</param>
        /// <returns>Linked features and relations between the two given marker maps.</returns>
        public ITrackRelationSet LoadConnectedFeatures(VarietyLineKey fromLine, VarietyLineKey toLine)
        {
            // Both lines are handled by the loader for fromLine's track type; toLine's type plays
            // no part in choosing the loader.
            var loader = GetLoader(fromLine.TrackType);

            return loader.LoadConnectedFeatures(fromLine, toLine);
        }

        // --- Implementations ---

        /// <summary>
        /// Gets the list of recently-used map sets, so we can save the user some time browsing.
        /// </summary>
        /// <returns></returns>
        public IList<NumId> LoadRecentlyUsedMapSets()
        {
            // With no UserSettingsDao set, this returns null.
            return UserSettingsDao?.GetRecentlyUsedMapSets(RECENTLY_USED_TAG);
        }

        /// <summary>
        /// Saves the list of recently-used map sets, so we can save the user some time browsing.
        /// </summary>
        /// <returns></returns>
        public void SaveRecentlyUsedMapSets(IList<NumId> mapSetIds)
        {
            // With no UserSettingsDao set, the save is skipped without error.
            UserSettingsDao?.SaveRecentlyUsedMapSets(mapSetIds, RECENTLY_USED_TAG);
        }

        // --- Configuration helpers ---

        /// <summary>
        /// Loads the configuration for the multi-map controller.
        /// </summary>
        /// <returns>Controller configuration object, to use for initializing.</returns>
        public IMultiMapControllerConfig LoadMultiMapConfig()
        {
            return LoadIfNeeded(MULTI_MAP_CONFIG_KEY,
                k =>
                {
                    // The DAO configuration takes precedence; the local file is read only when the
                    // DAO yields null.
                    var config = MultiMapDao.LoadMultiMapConfig() ?? ReadMultiMapConfigFile();

                    if (config != null)
                    {
                        // Null name lists are replaced with empty ones, so consumers such as
                        // GetTreeHierarchy receive empty collections rather than null.
                        config.LineOrganismNames ??= new List<string>();
                        config.LineTrackNames ??= new List<string>();
                    }

                    return config;
                },
                (k, v) => IndexMisc(k, v));
        }

        /// <summary>
        /// Loads the multi-map configuration from the legacy local file.
        /// </summary>
        /// <returns></returns>
        public IMultiMapControllerConfig ReadMultiMapConfigFile()
        {
            // Returns null when QualaraConfig is unset, and also unless at least one of the two
            // entries is an IStringKeyCollection. Example: if only MultiMap.TrackNames is present,
            // the config's track list holds that collection's keys and its organism list stays
            // empty.
            if (QualaraConfig == null) return null;

            var config = new MultiMapConfig
            {
                LineOrganismNames = new List<string>(),
                LineTrackNames = new List<string>()
            };

            var hasData = false;
            if (QualaraConfig["MultiMap.OrganismNames"] is IStringKeyCollection organismNames)
            {
                hasData = true;
                config.LineOrganismNames.AddRange(organismNames.GetKeys());
            }

            if (QualaraConfig["MultiMap.TrackNames"] is IStringKeyCollection trackNames)
            {
                hasData = true;
                config.LineTrackNames.AddRange(trackNames.GetKeys());
            }

            return hasData ? config : null;
        }

        /// <summary>
        /// Loads a metadata object from an annot ID.
        /// </summary>
        /// <param name="annotId"></param>
        /// <returns></returns>
        public AnnotGroupItem LoadAnnotGroup(NumId annotId)
        {
            // A non-null group is indexed four times: under the annot id and under its
            // PrimaryAnnotId, each by map and by map set. A null group is not indexed.
            return LoadIfNeeded(annotId, k => MultiMapDao.LoadAnnotGroup(annotId),
                (k,v) =>
                {
                    if (v != null)
                    {
                        IndexByMap(v.MapId, k, v);
                        IndexByMap(v.MapId, v.PrimaryAnnotId, v);
                        IndexByMapSet(v.MapSetId, k, v);
                        IndexByMapSet(v.MapSetId, v.PrimaryAnnotId, v);
                    }
                }
            );
        }

        public ICollection<NumId> LoadFilteredAnnotFeatureIds(NumId refTrackId,
            ICollection<IItemHighlight> featuresInMapRange, IntervalD mapRange)
        {
            // Passed straight to the DAO, with no lookup or indexing in this store.
            return MultiMapDao.LoadFilteredAnnotFeatureIdsOnTrack(refTrackId, featuresInMapRange, mapRange);
        }

        /// <summary>
        /// Counts the connectors between the reference side (MultiMapTrack) on the LineAndBands
        /// table, and the related map sets.
        /// </summary>
        /// <param name="trackId">ID of the track to use as the point of reference.</param>
        /// <param name="enableMultiMap">Include maps with MultiMap track connections?</param>
        /// <param name="mapSets">Counts will be filtered to these map sets, if specified.</param>
        /// <returns>An object with a collection of map sets, and counts for each.
        /// Returns null if the reference track doesn't exist.</returns>
        [UsedImplicitly]
        public MultiConnectedTrackInfo GetConnectorCountByMapSet(NumId trackId, bool enableMultiMap = true,
            ICollection<IMapSetItem> mapSets = null)
        {
            // Uses the metadata path for a single track. Null comes back when that track is
            // neither found in the store nor returned by the DAO, or when its entry is null.
            var connectedTracks = LoadConnectedTrackMetadata(null, null, new[] { trackId }, null);

            if (connectedTracks?.Tracks == null || !connectedTracks.Tracks.TryGetValue(trackId, out var track) || track == null)
            {
                return null;
            }

            return GetConnectorCountByMapSet(track, enableMultiMap, mapSets);
        }

        /// <summary>
        /// Counts the connectors between the reference side (MultiMapTrack) on the LineAndBands
        /// table, and the related map sets.
        /// </summary>
        /// <param name="trackInfo">The reference track to use as the point of reference.</param>
        /// <param name="enableMultiMap">Include maps with MultiMap track connections?</param>
        /// <param name="mapSets">Counts will be filtered to these map sets, if specified.</param>
        /// <returns>An object with a collection of map sets, and counts for each.</returns>
        public MultiConnectedTrackInfo GetConnectorCountByMapSet(TrackInfo trackInfo,
            bool enableMultiMap = true, ICollection<IMapSetItem> mapSets = null)
        {
            // The loader is chosen by converting the track's string TrackType back to the enum
            // with TrackTypeFromString.
            return GetLoader(TrackTypeFromString(trackInfo.TrackType)).GetConnectorCountByMapSet(trackInfo,
                enableMultiMap, mapSets);
        }

        /// <summary>
        /// Loads the metadata for any connected map set IDs supplied.
        /// </summary>
        /// <param name="mapSetIds"></param>
        /// <param name="mapIds"></param>
        /// <param name="trackIds"></param>
        /// <param name="preLoadedMapSetsById">Any information already known about the map sets to include.</param>
        /// <param name="force">Force the loading of extra items that might otherwise be skipped
        /// due to being over the max requested. Intended for use with shared data like map sets.</param>
        /// <returns></returns>
        public MultiConnectedTrackNameInfo LoadConnectedTrackMetadata([CanBeNull] ICollection<NumId> mapSetIds,
                                                                      [CanBeNull] ICollection<NumId> mapIds,
                                                                      [CanBeNull] ICollection<NumId> trackIds,
                                                                      IDictionary<NumId, MapSetItem> preLoadedMapSetsById = null,
                                                                      bool force = false)
        {
            // Organize the withheld results by type
            var mapSetsById = new Dictionary<NumId, MapSetItem>();
            // Map sets, maps and tracks are gathered into three dictionaries. Each input kind is
            // first resolved through DataStore, whatever is left is requested in one
            // MultiMapDao.LoadConnectedTrackMetadata call, and the loaded entries are merged in.
            var mapsById = new Dictionary<NumId, LightMapItem>();
            var tracksById = new Dictionary<NumId, TrackInfo>();

            // Separate any cached items
            var missedMapSetIds = new HashSet<NumId>();
            ICollection<NumId> missedMapIds = new HashSet<NumId>();
            ICollection<NumId> missedTrackIds = new HashSet<NumId>();
            if (mapSetIds != null)
            {
                foreach (var mapSetId in mapSetIds)
                {
                    // A map set is taken from DataStore first and from preLoadedMapSetsById
                    // otherwise; a null entry from either source counts as a miss.
                    if ((DataStore.TryGetValue(mapSetId, out MapSetItem mapSetItem) ||
                        (preLoadedMapSetsById != null && preLoadedMapSetsById.TryGetValue(mapSetId, out mapSetItem))) &&
                        mapSetItem != null)
                    {
                        mapSetsById[mapSetId] = mapSetItem;
                    }
                    else
                    {
                        missedMapSetIds.Add(mapSetId);
                    }
                }
            }

            if (mapIds != null)
            {
                foreach (var mapId in mapIds)
                {
                    // A stored MapGridViewItem is reduced to a LightMapItem and also supplies its
                    // MapSet, so a requested map can add a map set that was not in mapSetIds.
                    if (DataStore.TryGetValue(mapId, out MapGridViewItem mapItem))
                    {
                        mapsById[mapId] = new LightMapItem(mapItem);
                        if (mapItem.MapSet != null)
                        {
                            mapSetsById[mapItem.MapSet.MapSetId] = mapItem.MapSet;
                            missedMapIds.Remove(mapItem.MapSet.MapSetId);
                        }
                    }
                    else
                    {
                        missedMapIds.Add(mapId);
                    }
                }
            }

            if (trackIds != null)
            {
                foreach (var trackId in trackIds)
                {
                    TrackInfo track = null;
                    // A track falls back to a stored IVarietyLine converted by ToPartialTrackInfo.
                    // Its map is then recorded as a LightMapItem built from only the id and name,
                    // replacing any entry added above for the same map id, and that map is no
                    // longer counted as missing.
                    if (!DataStore.TryGetValue(trackId, out track))
                    {
                        if (DataStore.TryGetValue(trackId, out IVarietyLine line))
                        {
                            track = ToPartialTrackInfo(line);
                        }
                    }
                    if (track != null)
                    {
                        tracksById[trackId] = track;
                        mapsById[track.MapId] = new LightMapItem(track.MapId, track.MapName);
                        missedMapIds.Remove(track.MapId);
                    }
                    else
                    {
                        missedTrackIds.Add(trackId);
                    }
                }
            }

            // Unless force is set, missed maps and missed tracks are capped at
            // SMALL_METADATA_COUNT. Example: 450 missed track ids become 400, and the other 50 are
            // neither loaded nor present in Tracks. Which ids are dropped follows HashSet
            // enumeration order, which is unspecified.
            if (!force)
            {
                if (missedMapIds.Count > SMALL_METADATA_COUNT)
                {
                    missedMapIds = missedMapIds.Take(SMALL_METADATA_COUNT).ToList();
                }
                if (missedTrackIds.Count > SMALL_METADATA_COUNT)
                {
                    missedTrackIds = missedTrackIds.Take(SMALL_METADATA_COUNT).ToList();
                }
            }

            // Any IDs that are missing need to be loaded at once
            if (missedMapSetIds.Count > 0 || missedMapIds.Count > 0 || missedTrackIds.Count > 0)
            {
                // One DAO call covers all three kinds of misses.
                var loaded = MultiMapDao.LoadConnectedTrackMetadata(missedMapSetIds, missedMapIds, missedTrackIds);

                if (loaded?.MapSets != null)
                {
                    foreach (var kvp in loaded.MapSets)
                    {
                        mapSetsById[kvp.Key] = kvp.Value;
                        // Every loaded map set is indexed through IndexMapSetItem; loaded maps are
                        // merged into the result but not indexed.
                        IndexMapSetItem(kvp.Value);
                    }
                }
                if (loaded?.Maps != null)
                {
                    foreach (var kvp in loaded.Maps)
                    {
                        mapsById[kvp.Key] = kvp.Value;
                    }
                }
                if (loaded?.Tracks != null)
                {
                    foreach (var kvp in loaded.Tracks)
                    {
                        tracksById[kvp.Key] = kvp.Value;
                    }
                    // Loaded tracks are indexed by map set only when fewer than SMALL_LINE_COUNT
                    // came back.
                    if (loaded.Tracks.Count < SMALL_LINE_COUNT)
                    {
                        foreach (var kvp in loaded.Tracks)
                        {
                            IndexByMapSet(kvp.Value.MapSetId, kvp.Key, kvp.Value);
                        }
                    }
                }
            }

            return new MultiConnectedTrackNameInfo
            {
                MapSets = mapSetsById,
                Maps = mapsById,
                Tracks = tracksById
            };
        }

        /// <summary>
        /// Gets the ordinate-mapped annot positions from the LineAndBands_MapCoord table.
        /// </summary>
        /// <param name="trackIdX">Marker track ID for one side.</param>
        /// <param name="trackIdY">Other marker track ID.</param>
        /// <returns>Marker-mapped positions of annots.</returns>
        public IList<Point> GetLegacyLinkedAnnotCoords(NumId trackIdX, NumId trackIdY)
        {
            // The key orders the two ids, so X,Y and Y,X share one stored block. The block records
            // which id was its from track, and a hit is flipped whenever the caller's X differs
            // from that id.
            var key = new LegacyAnnotCoordsKey(trackIdX, trackIdY);
            IList<Point> retVal;
            if (!DataStore.TryGetValue(key, out LegacyAnnotCoordsBlock block))
            {
                var unflipped = MultiMapDao.GetLegacyLinkedAnnotCoords(trackIdX, trackIdY);
                // A block is stored only when the points fit in 524288 bytes at 8 bytes per point
                // (two ints). Example: 65536 points give exactly 524288 and are stored, while
                // 65537 are not; larger results are still returned.
                if (unflipped != null && unflipped.Count * (sizeof(int) * 2) <= 524288)
                {
                    if (Equals(key.LowTrackId, trackIdX))
                    {
                        // Not flipped
                        block = new LegacyAnnotCoordsBlock(trackIdX, trackIdY, unflipped);
                    }
                    else
                    {
                        // Flipping it to match the track ID order handed in
                        block = new LegacyAnnotCoordsBlock(trackIdY, trackIdX, LegacyAnnotCoordsBlock.FlipPoints(unflipped));
                    }
                    IndexMisc(key, block);
                }
                // On a miss, the points go back exactly as the DAO produced them for the caller's
                // X,Y order, whichever orientation was stored.
                retVal = unflipped;
            }
            else
            {
                if (!Equals(trackIdX, block.FromTrackId))
                {
                    retVal = LegacyAnnotCoordsBlock.FlipPoints(block.Points);
                }
                else
                {
                    // A hit in the stored orientation returns a new list built from block.Points
                    // rather than block.Points itself.
                    var points = block.Points.ToList();
                    retVal = points;
                }
            }

            // A null result becomes an empty list.
            return retVal ?? new List<Point>();
        }

        /// <summary>
        /// Indexes a connector set together with its size. The count key takes the line ids and
        /// legacy flag from the already ordered LineConnectorsKey, so both orders of a pair share
        /// one count entry. An existing count entry is left as it is.
        /// </summary>
        internal void IndexConnectorSet<T>(LineConnectorsKey key, T result, int resultCount)
        {
            IndexMisc(key, result);

            // Also cache the count, because asking for it would load the result set
            var countKey = new ConnectorCountKey(key.LowLineKey.LineId, key.HighLineKey.LineId, key.AllowLegacy);
            if (!DataStore.TryGetValue(countKey, out int count))
            {
                IndexMisc(countKey, resultCount);
            }
        }

        public ICollection<MultiMapRelationResult> LoadMapSetAnnotConnectors(MultiMapLoadRelationArguments args,
                                                                             bool refineResultsByFilters = false)
        {
            // LoadMapSetRelationResult is reached through a cast to AnnotVarietyLineLoader; if the
            // loader for ANNOT_TRACK is not of that type, the result is null.
            return ((GetLoader(TrackType.ANNOT_TRACK) as AnnotVarietyLineLoader)?.LoadMapSetRelationResult(args, refineResultsByFilters));
        }

        // --- Keys ---

        private struct LoadAvailableLinesKey : IItemKey, IEquatable<LoadAvailableLinesKey>
        {
            public readonly NumId MapSetId;
            public readonly ICollection<string> TrackNames;
            public readonly TrackType TrackType;
            public readonly bool AllowNonMultiMap;

            public LoadAvailableLinesKey(NumId mapSetId, ICollection<string> trackNames, TrackType trackType, bool allowNonMultiMap)
            {
                MapSetId = mapSetId;
                TrackNames = trackNames;
                TrackType = trackType;
                AllowNonMultiMap = allowNonMultiMap;
            }

            /// <summary>
            /// Names appear in the collection's own order and .ALL marks allowed non-multi-map
            /// lines. Equals ignores name order, so two keys can be equal while their strings list
            /// the names differently.
            /// </summary>
            public string ToKeyString() => $@"lal:{MapSetId}.{TrackType}.[{TrackNames.JoinString(@",")}]{(AllowNonMultiMap ? ".ALL" : string.Empty)}";

            public override string ToString() { return ToKeyString(); }

            /// <summary>
            /// Track names compare with ContainsSameElements, so their order does not matter;
            /// GetHashCode matches this by using GetUnorderedHashCode.
            /// </summary>
            public bool Equals(LoadAvailableLinesKey other)
            {
                return AllowNonMultiMap == other.AllowNonMultiMap &&
                    MapSetId.Equals(other.MapSetId) && TrackType.Equals(other.TrackType) &&
                    TrackNames.ContainsSameElements(other.TrackNames);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is LoadAvailableLinesKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = MapSetId.GetHashCode();
                    hashCode = (hashCode * 397) ^ TrackType.GetHashCode();
                    hashCode = (hashCode * 397) ^ (TrackNames != null ? TrackNames.GetUnorderedHashCode() : 0) ^ AllowNonMultiMap.GetHashCode();
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Keeps a line's feature count apart from entries stored under the plain line id, which
        /// LoadLineFeatureCount reads as a feature list and LoadLineMetadata reads as a line; the
        /// lfc: prefix separates the key strings.
        /// </summary>
        private struct LineFeatureCountKey : IEquatable<LineFeatureCountKey>, IItemKey
        {
            public readonly NumId LineId;

            public LineFeatureCountKey(NumId lineId)
            {
                LineId = lineId;
            }

            public string ToKeyString()
            {
                return string.Concat(@"lfc:", LineId.ToString());
            }

            public override string ToString() { return ToKeyString(); }

            public bool Equals(LineFeatureCountKey other)
            {
                return LineId.Equals(other.LineId);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is LineFeatureCountKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                return LineId.GetHashCode();
            }
        }

        /// <summary>
        /// Track ids are put in ascending order, so counts for 5,9 and 9,5 share one key. With
        /// equal ids, the from id becomes LowTrackId.
        /// </summary>
        internal struct ConnectorCountKey : IItemKey, IEquatable<ConnectorCountKey>
        {
            public readonly NumId LowTrackId;
            public readonly NumId HighTrackId;
            public readonly bool AllowLegacy;

            public ConnectorCountKey(NumId fromTrackId, NumId toTrackId, bool allowLegacy)
            {
                if (fromTrackId.Value <= toTrackId.Value)
                {
                    LowTrackId = fromTrackId;
                    HighTrackId = toTrackId;
                }
                else
                {
                    LowTrackId = toTrackId;
                    HighTrackId = fromTrackId;
                }

                AllowLegacy = allowLegacy;
            }

            public bool Equals(ConnectorCountKey other)
            {
                return LowTrackId.Equals(other.LowTrackId) && HighTrackId.Equals(other.HighTrackId) && AllowLegacy == other.AllowLegacy;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is ConnectorCountKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = LowTrackId.GetHashCode();
                    hashCode = (hashCode * 397) ^ HighTrackId.GetHashCode();
                    hashCode = (hashCode * 397) ^ AllowLegacy.GetHashCode();
                    return hashCode;
                }
            }

            public string ToKeyString()
            {
                return @"m2mc:" + LowTrackId + @"x" + HighTrackId + (AllowLegacy ? @".L" : string.Empty);
            }
        }

        /// <summary>
        /// Orders the two lines by LineId; when the ids are equal, the to line becomes LowLineKey.
        /// AllowLegacy is not stored but derived from either line's IsLegacy flag.
        /// </summary>
        internal struct LineConnectorsKey : IItemKey, IEquatable<LineConnectorsKey>
        {
            public readonly VarietyLineKey LowLineKey;
            public readonly VarietyLineKey HighLineKey;
            public bool AllowLegacy => LowLineKey.IsLegacy || HighLineKey.IsLegacy;

            public LineConnectorsKey(VarietyLineKey fromLine, VarietyLineKey toLine)
            {
                if (fromLine.LineId < toLine.LineId)
                {
                    LowLineKey = fromLine;
                    HighLineKey = toLine;
                }
                else
                {
                    LowLineKey = toLine;
                    HighLineKey = fromLine;
                }
            }

            public bool Equals(LineConnectorsKey other)
            {
                // Equality uses full VarietyLineKey equality on both sides, while ToKeyString uses
                // only the two line ids and the legacy suffix.
                return LowLineKey.Equals(other.LowLineKey) && HighLineKey.Equals(other.HighLineKey) && AllowLegacy == other.AllowLegacy;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is LineConnectorsKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = LowLineKey.GetHashCode();
                    hashCode = (hashCode * 397) ^ HighLineKey.GetHashCode();
                    hashCode = (hashCode * 397) ^ AllowLegacy.GetHashCode();
                    return hashCode;
                }
            }

            public string ToKeyString()
            {
                var suffix = AllowLegacy ? @".L" : string.Empty;
                return string.Concat(@"connect:", LowLineKey.LineId, @"x", HighLineKey.LineId, suffix);
            }
        }

        /// <summary>
        /// Key for GetTreeHierarchy results; both name collections may be null and are compared
        /// without regard to order.
        /// </summary>
        private struct TreeHierarchyKey : IItemKey, IEquatable<TreeHierarchyKey>
        {
            public readonly ICollection<string> IncludedOrganismNames;
            public readonly ICollection<string> IncludedTrackNames;
            public readonly TrackType TrackType;

            public TreeHierarchyKey(ICollection<string> includedOrganismNames, ICollection<string> includedTrackNames,
                TrackType trackType)
            {
                IncludedOrganismNames = includedOrganismNames;
                IncludedTrackNames = includedTrackNames;
                TrackType = trackType;
            }

            /// <summary>
            /// Name collections compare as unordered sets through ContainsSameElements; TrackType
            /// must match exactly.
            /// </summary>
            public bool Equals(TreeHierarchyKey other)
            {
                return TrackType == other.TrackType &&
                       IncludedOrganismNames.ContainsSameElements(other.IncludedOrganismNames) &&
                       IncludedTrackNames.ContainsSameElements(other.IncludedTrackNames);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is TreeHierarchyKey && Equals((TreeHierarchyKey) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Starts from the enum's integer value. The organism hash is multiplied by 397
                    // before it is mixed in, and the track hash is XORed in last; both are
                    // unordered hashes, matching Equals.
                    var hashCode = (int) TrackType;
                    hashCode = (hashCode * 397) ^ (IncludedOrganismNames != null
                                   ? IncludedOrganismNames.GetUnorderedHashCode()
                                   : 0) * 397;
                    hashCode = hashCode ^ (IncludedTrackNames != null
                                   ? IncludedTrackNames.GetUnorderedHashCode()
                                   : 0);
                    return hashCode;
                }
            }

            /// <summary>
            /// Builds strings of the form mmtree:orgs=[x,y]:tracks=[z]:type=T, leaving out each
            /// section whose collection is null or empty and leaving out the type when its value is
            /// 0.
            /// </summary>
            public string ToKeyString()
            {
                var builder = new StringBuilder(@"mmtree");

                if (IncludedOrganismNames != null && IncludedOrganismNames.Count > 0)
                {
                    var separator = @"";
                    builder.Append(":orgs=[");
                    foreach (var orgName in IncludedOrganismNames)
                    {
                        builder.Append(separator);
                        builder.Append(orgName);
                        separator = @",";
                    }
                    builder.Append(@"]");
                }
                if (IncludedTrackNames != null && IncludedTrackNames.Count > 0)
                {
                    var separator = @"";
                    builder.Append(":tracks=[");
                    foreach (var orgName in IncludedTrackNames)
                    {
                        builder.Append(separator);
                        builder.Append(orgName);
                        separator = @",";
                    }
                    builder.Append(@"]");
                }
                if (TrackType != 0)
                {
                    builder.Append(@":type=").Append(TrackType);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Identifies the marker id stored for one mapping id; LoadAndResolveIds indexes loaded
        /// results under this key.
        /// </summary>
        private struct MappingMarkerIdKey : IItemKey, IEquatable<MappingMarkerIdKey>
        {
            public readonly NumId MappingId;

            public MappingMarkerIdKey(NumId mappingId)
            {
                MappingId = mappingId;
            }

            public bool Equals(MappingMarkerIdKey other)
            {
                return MappingId.Equals(other.MappingId);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is MappingMarkerIdKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                return MappingId.GetHashCode();
            }

            public string ToKeyString()
            {
                return string.Concat(@"marker-mapping_:", MappingId.ToString());
            }
        }

        private struct LoadRelatedLinesKey : IItemKey, IEquatable<LoadRelatedLinesKey>
        {
            public readonly VarietyLineKey ReferenceLine;
            public readonly DistanceUnitTypes ReferenceDistanceUnit;
            public readonly ICollection<string> OrganismNames;
            public readonly ICollection<string> TrackNames;

            public LoadRelatedLinesKey(VarietyLineKey referenceLine, DistanceUnitTypes referenceDistanceUnit,
                ICollection<string> organismNames, ICollection<string> trackNames)
            {
                ReferenceLine = referenceLine;
                ReferenceDistanceUnit = referenceDistanceUnit;
                OrganismNames = organismNames;
                TrackNames = trackNames;
            }

            /// <summary>
            /// ReferenceDistanceUnit is part of Equals and GetHashCode. Two requests that differ
            /// only by distance unit therefore match different cached entries.
            /// </summary>
            public bool Equals(LoadRelatedLinesKey other)
            {
                return object.Equals(ReferenceLine, other.ReferenceLine) &&
                       ReferenceDistanceUnit == other.ReferenceDistanceUnit &&
                       OrganismNames.ContainsSameElements(other.OrganismNames) &&
                       TrackNames.ContainsSameElements(other.TrackNames);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is LoadRelatedLinesKey && Equals((LoadRelatedLinesKey) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = ReferenceLine != null ? ReferenceLine.GetHashCode() : 0;
                    hashCode = (hashCode * 397) ^ ReferenceDistanceUnit.GetHashCode();
                    hashCode = (hashCode * 397) ^
                               (OrganismNames != null ? OrganismNames.GetUnorderedHashCode() : 0);
                    hashCode = (hashCode * 397) ^
                               (TrackNames != null ? TrackNames.GetUnorderedHashCode() : 0);
                    return hashCode;
                }
            }

            /// <summary>
            /// The org and track sections are always written, with empty brackets for a null
            /// collection, and names keep their collection order.
            /// </summary>
            public string ToKeyString()
            {
                var builder = new StringBuilder(@"mmlk:ref=");
                builder.Append(ReferenceLine.LineId);
                builder.Append(@";du=");
                builder.Append(ReferenceDistanceUnit);
                builder.Append(@";org=[");
                if (OrganismNames != null)
                {
                    var separator = @"";
                    foreach (var orgName in OrganismNames)
                    {
                        builder.Append(separator);
                        builder.Append(orgName);
                        separator = @",";
                    }
                }
                builder.Append(@"];track=[");
                if (TrackNames != null)
                {
                    var separator = @"";
                    foreach (var orgName in TrackNames)
                    {
                        builder.Append(separator);
                        builder.Append(orgName);
                        separator = @",";
                    }
                }
                builder.Append(@"]");
                return builder.ToString();
            }
        }

        /// <summary>
        /// Orders the two track ids with a strict comparison, so equal ids fall into the else
        /// branch and give identical Low and High values.
        /// </summary>
        public struct LegacyAnnotCoordsKey : IItemKey, IEquatable<LegacyAnnotCoordsKey>
        {
            public readonly NumId LowTrackId;
            public readonly NumId HighTrackId;

            public LegacyAnnotCoordsKey(NumId trackIdX, NumId trackIdY)
            {
                if (trackIdX.Value < trackIdY.Value)
                {
                    LowTrackId = trackIdX;
                    HighTrackId = trackIdY;
                }
                else
                {
                    LowTrackId = trackIdY;
                    HighTrackId = trackIdX;
                }
            }

            public bool Equals(LegacyAnnotCoordsKey other)
            {
                return LowTrackId.Equals(other.LowTrackId) && HighTrackId.Equals(other.HighTrackId);
            }

            public override bool Equals(object obj)
            {
                // A null obj fails the pattern match, so it returns false without a separate null
                // test.
                if (obj is LegacyAnnotCoordsKey key)
                {
                    return Equals(key);
                }
                return false;
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = LowTrackId.GetHashCode();
                    hashCode = (hashCode * 397) ^ HighTrackId.GetHashCode();
                    return hashCode;
                }
            }

            public string ToKeyString()
            {
                return @"llac:" + LowTrackId + @"x" + HighTrackId;
            }
        }

        /// <summary>
        /// Wraps one VarietyLineKey: equality and hash defer to the line key, a null line hashes to
        /// 0, and the key string is the line's own key string with a p- prefix.
        /// </summary>
        public struct PartialLineFeaturesKey : IItemKey, IEquatable<PartialLineFeaturesKey>
        {
            public readonly VarietyLineKey Line;

            public PartialLineFeaturesKey(VarietyLineKey line)
            {
                Line = line;
            }

            public bool Equals(PartialLineFeaturesKey other)
            {
                return object.Equals(Line, other.Line);
            }

            public override bool Equals(object obj)
            {
                if (obj is PartialLineFeaturesKey key)
                {
                    return Equals(key);
                }
                return false;
            }

            public override int GetHashCode()
            {
                return Line?.GetHashCode() ?? 0;
            }

            public string ToKeyString()
            {
                return @"p-" + Line.ToKeyString();
            }
        }
    }
}
