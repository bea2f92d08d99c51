/*
 * Loads annotation-track features and the ortholog connectors that link an annotation track to
 * tracks in other map sets. A multi-map config chooses between legacy connector sources and
 * MultiMap ortholog records. Feature loads check the data store first and fall back to the DAO.
 * Related-line, connector-count and connector-set queries all go through LoadMapSetRelationResult,
 * which builds ortholog relation records from a layered cache and queries the database only for
 * what the cache cannot cover. SaveToCache and GetFomCache share one scheme: each record is stored
 * under its own key string, and serializable key sets index those records by exact request,
 * general request and per-track keys. Each key set carries a completeness flag that says whether
 * it can answer a request on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvvoLia.Annotation;
using Qualara.Cache.Object;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.IO;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Orth;
using NorveRel.Plate;
using NorveRel.Session;
using Humanizer;
using JetBrains.Annotations;

namespace NorveRel.MultiMap
{
    using Qualara.Common;
    using Qualara.DataStore;

    /// <summary>
    /// Represents a class responsible for loading Annotation tracks.
    /// Cross-species ortholog connectors are loaded using the MultiMap ortholog data.
    /// </summary>
    public class AnnotVarietyLineLoader : VarietyLineLoaderImpl
    {
        /// <summary>
        /// The track types this loader answers for, returned through SupportedTrackTypes.
        /// </summary>
        private static readonly TrackType[] TRACK_TYPES = { TrackType.ANNOT_TRACK, TrackType.SCAFFOLD_BP_TRACK };

        public override ICollection<TrackType> SupportedTrackTypes => TRACK_TYPES;

        /// <summary>
        /// Represents a serializable set of item keys.
        /// </summary>
        private class CollectionOfKeys<T> : HashSet<T>, IStreamSerializable
            where T: IItemKey, IStreamSerializable, new()
        {
            /// <summary>
            /// True when the set holds every record key for the request its cache key stands for,
            /// so GetFomCache can skip the database. False means the set may be only a partial
            /// index of matching records.
            /// </summary>
            public bool IsCollectionComplete { get; set; }

            public CollectionOfKeys() { }

            public CollectionOfKeys(IEnumerable<T> collection) : base(collection)
            { }

            /// <summary>
            /// Writes the completeness flag, then the Int32 count, then each key in HashSet
            /// enumeration order, which is the exact layout ReadBytes expects. For example, a
            /// complete set of two keys is written as true, 2, then key A's bytes, then key B's
            /// bytes.
            /// </summary>
            public void WriteBytes(Stream outputStream)
            {
                outputStream.WriteBool(IsCollectionComplete);
                outputStream.WriteInt32(Count);
                foreach (var item in this)
                {
                    item.WriteBytes(outputStream);
                }
            }

            public void ReadBytes(Stream inputStream)
            {
                // Clearing first makes ReadBytes replace the contents rather than merge when an
                // existing instance is reused. Duplicate keys in the stream collapse through
                // HashSet.Add.
                Clear();
                IsCollectionComplete = inputStream.ReadBool();
                var count = inputStream.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    // The new() constraint on T lets each key be created empty and then filled
                    // from the stream.
                    var item = new T();
                    item.ReadBytes(inputStream);
                    Add(item);
                }
            }
        }
        
        /// <summary>
        /// Null lines give null and an empty list gives an empty array. A single line uses the
        /// per-line DAO call and wraps its features in a result with no cache category and no
        /// compressed bytes. Two or more lines go to the batch DAO call as one request.
        /// </summary>
        protected override ICollection<LoadLineFeaturesResult> DoLoadLineFeatures(IList<VarietyLineKey> lines, IntervalD mapRange, bool loadFeatureNames, bool isMultiMap)
        {
            if (lines == null) return null;
            switch (lines.Count)
            {
                case 0:
                    return new LoadLineFeaturesResult[0];
                case 1: {
                        var line = lines[0];
                        var features = MultiMapDao.LoadAnnotLineFeatures(line, mapRange, true, isMultiMap);
                        // A null feature list from the DAO makes the whole call return null, not
                        // an empty array.
                        if (features == null) return null;
                        return new[]
                        {
                            new LoadLineFeaturesResult
                            {
                                Line = line,
                                CacheCategory = null,
                                CompressedBytes = null,
                                Features = features
                            }
                        };
                    }
                default:
                    // Only the batch call receives loadFeatureNames; the single-line call above is
                    // given isMultiMap in that position.
                    return MultiMapDao.LoadAnnotLineFeaturesBatch(lines, mapRange, true, loadFeatureNames, isMultiMap);
            }
        }

        public override IList<LoadLineFeaturesResult> LoadLineFeatures(ICollection<VarietyLineKey> lines, IntervalD mapRange = null,
            bool compress = false, bool loadFeatureNames = true, bool isMultiMap = true)
        {
            // Results already in the data store are returned first, and newly loaded ones are
            // appended after them.
            var result = new List<LoadLineFeaturesResult>();
            var missingLines = new LinkedSet<VarietyLineKey>();
            // A null range and an invalid range are treated the same way, as a request for the
            // whole line. The cache is consulted only in that case, so any request with a valid
            // range always goes to LoadAndCacheLineFeatures.
            var hasNoMapRange = mapRange == null || !mapRange.IsValid;
            foreach (VarietyLineKey line in lines)
            {
                if (hasNoMapRange)
                {
                    // Entries with feature names are cached under the line key itself. Entries
                    // without names are cached under a PartialLineFeaturesKey wrapping the line,
                    // so the two variants are looked up separately.
                    if (loadFeatureNames)
                    {
                        // First try loading the entire features.
                        LoadLineFeaturesResult fullResult;
                        if (DataStore.TryGetValue(line, out fullResult))
                        {
                            // The line features are available in cache. Return the cached line.
                            fullResult.Line = line;
                            // Line is reassigned to the caller's key object before the entry is
                            // returned.
                            result.Add(fullResult);
                            continue;
                        }
                    }
                    else
                    {
                        LoadLineFeaturesResult partialResult;
                        if (DataStore.TryGetValue(new MultiMapStore.PartialLineFeaturesKey(line), out partialResult))
                        {
                            partialResult.Line = line;
                            result.Add(partialResult);
                            continue;
                        }
                    }
                }
                // We have not found the cached features needed for this track.
                missingLines.Add(line);
            }

            // All lines that missed the cache are loaded in one call. A null result from that call
            // leaves only the cached entries in the returned list.
            if (missingLines.Count > 0)
            {
                var missingResult = LoadAndCacheLineFeatures(missingLines, mapRange, loadFeatureNames, isMultiMap);
                if (missingResult != null)
                    result.AddRange(missingResult);
            }

            return result;
        }
        
        /// <summary>
        /// Prefers gene numbers from the plate store's high-resolution annotation track. When that
        /// track is unavailable, it returns the global IDs of features loaded from the database. An
        /// empty array, not null, is returned when nothing is found.
        /// </summary>
        public override ICollection<NumId> LoadFeatureIds(VarietyLineKey line, IntervalD mapRange)
        {
            IEnumerable<GeneCoords> gcs = PlateStore.LoadHighResTrack<AnnotTrackData>(line.LineId, true, null, true)?.Annots;
            if (gcs != null)
            {
                // Keeps only genes whose span's left and right ends satisfy mapRange.Touches.
                // Without a valid range, every gene in the track is returned.
                if (mapRange != null && mapRange.IsValid) gcs = gcs.Where(gc => mapRange.Touches(gc.Span.Left, gc.Span.Right));
                return gcs.Select(gc => gc.GeneNo).ToList(); // It is important to return a List with a defined sort order.
            }
            // The annotation features were not cached. Load them from DB.
            var features = DoLoadLineFeatures(new[] { line }, mapRange, false, true)?.FirstOrDefault()?.Features; // loadFeatureNames should definitely be false here
            return features?.Select(f => f.GlobalId).ToList() ?? (ICollection<NumId>)new NumId[0]; // It is important to return a List with a defined sort order.
        }

        /// <summary>
        /// The listing, feature counts and tree hierarchy below are delegated directly to the
        /// annotation DAO calls.
        /// </summary>
        public override ICollection<IVarietyLine> LoadAvailableLines(NumId mapSetId, ICollection<string> trackNames, bool allowLegacy = false) => MultiMapDao.LoadAvailableAnnotLines(mapSetId, trackNames, allowLegacy);

        public override IDictionary<NumId, int> LoadLineFeatureCount(ICollection<VarietyLineKey> lines)
        {
            return MultiMapDao.LoadAnnotLineFeatureCount(lines);
        }

        public override IList<MapSetTreeNode> GetTreeHierarchy(ICollection<string> includedOrganismNames = null, ICollection<string> includedTrackNames = null)
        {
            return MultiMapDao.GetAnnotTreeHierarchy(includedOrganismNames, includedTrackNames);
        }

        /// <summary>
        /// The generic method to load lines related to the given reference line for ortholog connectors.
        /// </summary>
        public override ICollection<RelatedLineResult> LoadRelatedLines(
            VarietyLineKey referenceLine,
            DistanceUnitTypes referenceDistanceUnit,
            ICollection<string> organismNames,
            ICollection<string> trackNames,
            IntervalD mapRange = null,
            ICollection<IItemHighlight> featuresInMapRange = null,
            bool includeLobs = false,
            bool includeRelatedFeatures = false)
        {
            // When the config limits orthologs or ortholog LOBs to legacy data, only the legacy
            // loader runs, with onlyOldLobs false. Otherwise the legacy loader runs on a
            // background task with onlyOldLobs true while the MultiMap ortholog records are loaded
            // on this thread with onlyNewLobs true.
            var multiMapConfig = this.MultiMapStore.LoadMultiMapConfig();
            if (multiMapConfig.OnlyLegacyOrthologs || multiMapConfig.OnlyLegacyOrthLobs)
                return LoadLegacyRelatedLines(referenceLine, organismNames, trackNames, mapRange, featuresInMapRange, includeLobs, includeRelatedFeatures, false);

            // Legacy database loading in a background task
            var legacyOrthologsFuture = Task.Factory.StartNew(() => LoadLegacyRelatedLines(referenceLine, organismNames, trackNames, mapRange, featuresInMapRange, includeLobs, includeRelatedFeatures, true));

            // Ortholog table database loading in the current thread
            var newRelatedLines = LoadRawRelatedLinesWithMultiMapOrthologs(
                referenceLine.LineId,
                organismNames,
                trackNames,
                mapRange,
                featuresInMapRange,
                includeLobs,
                includeRelatedFeatures,
                true);

            // Blocks until the background legacy load ends; an exception from that task surfaces
            // here through Task.Result. Legacy lines come first in the combined list, followed by
            // the MultiMap ortholog lines, and duplicates between the two sources are kept.
            var legacyOrthologs = legacyOrthologsFuture.Result;
            var result = new List<RelatedLineResult>(
                (legacyOrthologs?.Count ?? 0) +
                (newRelatedLines?.Count ?? 0));

            if (legacyOrthologs != null) result.AddRange(legacyOrthologs);
            if (newRelatedLines != null) result.AddRange(newRelatedLines);

            // We are good to go now! We have a list of all relations from this track to other tracks.
            return result;
        }

        /// <summary>
        /// Load connectors from the legacy database
        /// </summary>
        public ICollection<RelatedLineResult> LoadLegacyRelatedLines(VarietyLineKey referenceLine,
            ICollection<string> organismNames,
            ICollection<string> trackNames,
            IntervalD mapRange,
            ICollection<IItemHighlight> featuresInMapRange,
            bool includeLobs,
            bool includeRelatedFeatures,
            bool onlyOldLobs)
        {
            // Loading the feature IDs in the map range if needed
            Task<ICollection<NumId>> filteredAnnotFeaturesFuture = null;
            // The feature filter comes from one of two places. Explicit highlights are projected
            // lazily to their global IDs. When only a valid map range is given, the IDs are loaded
            // on a background task that is awaited only where GetMatchingFeatures first needs
            // them.
            ICollection<NumId> filteredAnnotFeatureIds = null;
            if (featuresInMapRange == null && mapRange != null && mapRange.IsValid)
            {
                filteredAnnotFeaturesFuture = Task.Factory.StartNew(() => LoadFeatureIds(referenceLine, mapRange));
            }
            else if (featuresInMapRange != null)
            {
                filteredAnnotFeatureIds = new SelectingCollection<NumId, IItemHighlight>(featuresInMapRange, f => f.GlobalId);
            }

            // The DAO receives the range and highlights itself. A null result is treated as an
            // empty list.
            ICollection<RelatedLineResult> rawResult = MultiMapDao.LoadRelatedAnnotLines(referenceLine, organismNames, trackNames, mapRange, featuresInMapRange);

            if (rawResult == null) rawResult = new List<RelatedLineResult>();
            var result = new List<RelatedLineResult>();
            var linesWithoutOrthologs = new List<RelatedLineResult>();
            foreach (RelatedLineResult relLine in rawResult)
            {
                // A line the DAO already filtered skips GetMatchingFeatures. It is deferred to the
                // batch load only when LOBs were requested and it has no relation set, or when
                // linked feature IDs are needed and absent. Otherwise it is added as is.
                if (relLine.Filtered)
                {
                    if ((includeLobs && relLine.RelationSet == null) ||
                        ((includeRelatedFeatures || relLine.NeedLinkedFeatureIds) && relLine.LinkedFeatureIds == null))
                    {
                        linesWithoutOrthologs.Add(relLine);
                    }
                    else
                    {
                        result.Add(relLine);
                    }
                    continue;
                }

                if (relLine.RelationSet != null)
                {
                    // An unfiltered line that already has a relation set is kept only if
                    // GetMatchingFeatures accepts it against the reference line's IDs. The
                    // explicit highlight IDs take precedence over the background-loaded ones.
                    if (MultiMapStore.GetMatchingFeatures(new TrackRelationSetResult(relLine.RelationSet), relLine, referenceLine.LineId, filteredAnnotFeatureIds ?? filteredAnnotFeaturesFuture?.Result, includeRelatedFeatures))
                        result.Add(relLine);
                }
                else
                {
                    // We still have to load the LOBs.
                    linesWithoutOrthologs.Add(relLine);
                }
            }

            // If any pairs are left (LOB connectors), load them as a batch.
            if (linesWithoutOrthologs.Count > 0)
            {
                // load batch lob connectors.
                bool anyLegacy = referenceLine.IsLegacy || linesWithoutOrthologs.Any(r => r.Pair.Line.IsLegacy);
                // Every deferred line is loaded in one batch. Each pair puts the reference line on
                // the from side and a key for the related line built with a false flag. The loop
                // below rebuilds the pair the same way so its lookups match the batch result's
                // keys.
                var newlyLoadedRelSets = LoadCompressedLineConnectors(linesWithoutOrthologs.Select(r => new VarietyLinePair(referenceLine, new VarietyLineKey(r.Pair.Line, false))).ToList(), anyLegacy, onlyOldLobs);
                bool filterChanged = false;
                foreach (var thisRes in linesWithoutOrthologs)
                {
                    var thisPair = new VarietyLinePair(referenceLine, new VarietyLineKey(thisRes.Pair.Line, false));
                    CompressedTrackRelationSet relSet;
                    // Pairs the batch did not return are left out of the result entirely.
                    if (!newlyLoadedRelSets.TryGetValue(thisPair, out relSet)) continue;
                    thisRes.RelationSet = relSet;
                    if (MultiMapStore.GetMatchingFeatures(new TrackRelationSetResult(relSet), thisRes, referenceLine.LineId, filteredAnnotFeatureIds ?? filteredAnnotFeaturesFuture?.Result, includeRelatedFeatures))
                    {
                        result.Add(thisRes);
                        // filterChanged records that lines were appended after the first pass,
                        // which can break the order; the sort runs only in that case.
                        filterChanged = true;
                    }
                }

                // Sort the result based on the number of connections.
                if (filterChanged)
                {
                    // Sorts by RelatedFeatureCount in descending order, with null treated as zero,
                    // and breaks ties by line name. For example, counts 5, null and 12 come out as
                    // 12, 5, then the null entry.
                    result.Sort((r1, r2) =>
                    {
                        var res = (r2.Pair.RelatedFeatureCount ?? 0).CompareTo(r1.Pair.RelatedFeatureCount ?? 0);
                        if (res != 0) return res;
                        return r1.Pair.CompareByLineName(r2.Pair);
                    });
                }
            }

            // The include flags are passed on to CleanRawRelatedLineResults as the final step.
            return CleanRawRelatedLineResults(result, includeRelatedFeatures, includeLobs);
        }

        private ICollection<RelatedLineResult> LoadRawRelatedLinesWithMultiMapOrthologs(
            NumId refTrackId,
            [CanBeNull] ICollection<string> organismNames,
            [CanBeNull] ICollection<string> trackNames,
            [CanBeNull] IntervalD refMapRange,
            [CanBeNull] ICollection<IItemHighlight> refFeaturesInMapRange,
            bool includeLobs,
            bool includeRelatedFeatures,
            bool onlyNewLobs)
        {
            // Builds one RelatedLineResult per related track, keyed by that track's ID, so a later
            // record for the same track replaces an earlier one. Returns null when the reference
            // track's info cannot be loaded.
            var trackInfo = MultiMapStore.LoadPartialTrackInfo(refTrackId);
            if (trackInfo == null) return null;

            var result = new Dictionary<NumId, RelatedLineResult>();

            // Pairs are skipped when LOBs are not wanted, unless a range or highlight filter is
            // given, because matching features against the filter needs the pairs.
            var skipLoadingPairs = !includeLobs;
            ICollection<NumId> refFeatureIds = null;
            Task<ICollection<NumId>> refFeatureIdsFuture = null;
            if ((refFeaturesInMapRange != null && refFeaturesInMapRange.Count > 0) || (refMapRange?.IsValid ?? false))
            {
                // We are going to filter the lobs based on the feature IDs in the given map fragment. That would need loading lob pairs anyway.
                skipLoadingPairs = false;
                // With onlyNewLobs the filtered IDs load in the background and are awaited inside
                // the loop; otherwise they load here. Only this synchronous branch has the IDs
                // before loadArgs is built, so FromFeatureIdHash is set only when onlyNewLobs is
                // false.
                if (onlyNewLobs)
                {
                    refFeatureIdsFuture = Task.Factory.StartNew(() => MultiMapDao.LoadFilteredAnnotFeatureIdsOnTrack(refTrackId, refFeaturesInMapRange, refMapRange));
                }
                else
                {
                    refFeatureIds = MultiMapDao.LoadFilteredAnnotFeatureIdsOnTrack(refTrackId, refFeaturesInMapRange, refMapRange);
                }
            }

             var mapSetTrackKey = new MapSetTrackKey(trackInfo.MapSetId, trackInfo.Name);
             var loadArgs = new MultiMapLoadRelationArguments
             {
                 FromMapSetTrack = mapSetTrackKey,
                 FromTrackId = refTrackId,
                 ToOrganisms = organismNames,
                 ToTrackNames = trackNames,
                 SkipLoadingPairs = skipLoadingPairs,
                 OnlyNewLobs = onlyNewLobs
             };
             // A null or empty ID list leaves FromFeatureIdHash unset, so the load arguments carry
             // no feature filter hash.
             if (refFeatureIds != null && refFeatureIds.Count > 0)
             {
                 loadArgs.FromFeatureIdHash = OrthCompression.ComputeHash(refFeatureIds);
             }

            var collection = LoadMapSetRelationResult(loadArgs);

            var trackDetails = new Dictionary<NumId, IVarietyLine>();
            var neededForMetadata = new HashSet<NumId>();

            // Foreach of the relation results, append it to the result.
            // Caution: Sometimes the records in the relation result are reversed. That is, FromTrack can be the Key.ToTrack and ToTrack can be the Key.FromTrack.
            foreach (var res in collection)
            {
                /////////////////////////////////////
                // Extracting and filtering LOBs:
                //

                var sets = new List<Tuple<ITrackRelationInfo, TrackRelationSetResult>>();
                // When pairs are loaded, each extracted set supplies both its info and the set
                // itself. When pairs are skipped, only relation infos are read and the set slot is
                // null.
                sets.AddRange(!skipLoadingPairs
                    ? res.ExtractSets(refTrackId).Select(res2 => Tuple.Create(res2.Info, res2))
                    : res.GetTrackRelationInfos(refTrackId).Select(info => Tuple.Create(info, (TrackRelationSetResult)null)));

                if (sets.Count == 0)
                    continue; // This may happen if exclude LOBs is true, and the records do not match the reference track.

                // twistedOrdering is true when the record's From side is the reference map-set
                // track. In that case the related track is ToTrackId, otherwise it is FromTrackId,
                // which handles the reversed records described above.
                var twistedOrdering = mapSetTrackKey.Equals(res.Key.FromMapSetTrack);
                foreach (var s in sets)
                {
                    var info = s.Item1;
                    var lobSet = s.Item2;

                    var dividedRelations = twistedOrdering ? info.ToTrackId : info.FromTrackId;

                    IVarietyLine variety;
                    // Details found in one record are remembered in trackDetails, so later records
                    // without TrackDetails for the same track still resolve it.
                    if (!trackDetails.TryGetValue(dividedRelations, out variety))
                    {
                        if (res.TrackDetails != null && res.TrackDetails.TryGetValue(dividedRelations, out variety))
                            trackDetails[dividedRelations] = variety;
                    }

                    var relatedLine = new RelatedLineResult(
                        variety,
                        info.Count,
                        null, // If the track is not already cached, store.TrackDetails has the track details needed. If not, metadata will be loaded in the second code block below.
                        res.Analysis, false);

                    // The first iteration that needs the background IDs blocks until they arrive,
                    // and later iterations reuse them.
                    if (refFeatureIdsFuture != null) refFeatureIds = refFeatureIdsFuture.Result;
                    // With no reference feature IDs, every relation is accepted. Otherwise
                    // GetMatchingFeatures decides, given the relation's pair set.
                    if (refFeatureIds == null || refFeatureIds.Count == 0 || MultiMapStore.GetMatchingFeatures(lobSet, relatedLine, refTrackId, refFeatureIds, includeRelatedFeatures))
                    {
                        // Only accepted relations store their set, and they store it in compressed
                        // form.
                        if (!skipLoadingPairs && lobSet != null) relatedLine.RelationSet = lobSet.CompressSet();
                        result[dividedRelations] = relatedLine;
                        // Lines with no known details are collected here so their metadata is
                        // loaded in one batch after the loop.
                        if (variety == null)
                        {
                            neededForMetadata.Add(dividedRelations);
                        }
                    }
                }
            }

            // Metadata, keyed by LineId, fills in Pair.Line on the matching results. A line with
            // no returned metadata keeps a null line.
            var metadata = MultiMapStore.LoadLineMetadata(neededForMetadata)?.ToDictionary(x => x.LineId);
            // Fix the null Track details.
            if (metadata != null)
            {
                foreach (var item in metadata)
                {
                    RelatedLineResult r;
                    if (result.TryGetValue(item.Key, out r)) r.Pair.Line = item.Value;
                }
            }

            // We are good to go now! We have a list of all relations from this track to other tracks.
            return result.Values;
        }

        /// <summary>
        /// Loads raw relation result from the store (This is used by multimap ortholog classes).
        /// </summary>
        /// <param name="args">The argument</param>
        /// <param name="refineResultsByFilters">Specifies whether to further refine the results based on the given filters in the loadArgs again. IMPORTANT: If true, result is not cacheable.</param>
        internal ICollection<MultiMapRelationResult> LoadMapSetRelationResult(MultiMapLoadRelationArguments args, bool refineResultsByFilters = false)
        {
            // Just in case any of the lists are changed.
            args = args.Clone();

            // store already available
            ICollection<MultiMapRelationResult> storeRes = GetFomCache(args, out var loadDB, out var missingPairs);
            // When specific track pairs are requested, the database load is narrowed to the pairs
            // the cache did not cover. loadDB carries GetFomCache's cache-complete flag, and the
            // database is queried only while it is false, so setting it true here skips the query
            // when no pairs remain.
            if (args.TrackPairs != null)
            {
                args.TrackPairs = missingPairs; // Either it is already empty, or we are going to load the rest from the DB.
                loadDB = missingPairs.Count == 0;
            }

            // Filter out the pairs that were already loaded
            var loadedPairs = new Dictionary<MultiMapOrthologRecordKey, MultiMapRelationResult>();
            // Cached records are kept and their ortholog IDs are added to
            // ExcludeMultiMapOrthologIds so the database does not return them again.
            if (storeRes != null && storeRes.Count > 0)
            {
                var excludeIds = new HashSet<NumId>();
                if (args.ExcludeMultiMapOrthologIds != null) excludeIds.AddRange(args.ExcludeMultiMapOrthologIds);
                foreach (var r in storeRes)
                {
                    // An info-only cached record cannot serve a request that needs pairs. It is
                    // neither kept nor excluded, and the flag is cleared to force the database
                    // query.
                    if (!args.SkipLoadingPairs && r.HasRelationInfoOnly)
                    {
                        // We do need pairs but this one only holds the relation info. Load it again from DB.
                        loadDB = false;
                        continue;
                    }
                    loadedPairs[r.Key] = r;
                    excludeIds.Add(r.Key.MultiMapOrthologId);
                }
                args.ExcludeMultiMapOrthologIds = excludeIds;
            }

            // Get database origined result
            if (!loadDB)
            {
                // The results are cached under the narrowed arguments before being merged. A
                // database record replaces a cached record with the same key.
                var dbRes = MultiMapDao.LoadMapSetRelatedLines(args);

                SaveToCache(args, dbRes);

                // Add results from DB
                if (dbRes != null) foreach (var r in dbRes) loadedPairs[r.Key] = r;
            }

            // Refining reapplies FilterCollection to the merged records; the missingPairs it
            // reports is not used afterwards.
            if (refineResultsByFilters)
            {
                return FilterCollection(args, loadedPairs.Values, out missingPairs);
            }

            return loadedPairs.Values;
        }

        /// <summary>Loads raw relation result from the store (This is used by multimap ortholog classes).</summary>
        /// <param name="annotId">The track Id</param>
        /// <param name="refineResults">
        /// Specifies whether to further refine the results based on the given filters in the loadArgs again.
        /// IMPORTANT: `refineResults = true` cannot be cacheable.
        /// </param>
        internal ICollection<MultiMapRelationResult> LoadAnnotRelationResult(NumId annotId, bool refineResults)
        {
            // For the base cache key, all filters are ignored except annotId.
            var baseCacheKey = ("AnnotRelation_" + annotId);

            // The unrefined list for the track is cached under a single key. Refined output is
            // never cached, so refinement runs again on every call with refineResults true.
            ICollection<MultiMapRelationResult> res;
            if (!DataStore.TryGetValue(baseCacheKey, out res))
            {
                // We didn't find the result for Annot ortholog in the cache. Load it now and cache it.
                res = MultiMapDao.LoadMapSetRelatedLines(annotId);
                // A null DAO result is not cached, so the next call queries the DAO again.
                if (res != null) DataStore.Set(baseCacheKey, res.ToList());
            }

            if (res == null || !refineResults) return res;

            // A record is kept when any of its decompressed sets has a pair on either side of the
            // track. The break stops at the first matching set, so each record is added at most
            // once.
            var refineRes = new List<MultiMapRelationResult>(res.Count);
            var annotTrackIds = new List<NumId> { annotId };
            foreach (var r in res)
            {
                var sets = r.ExtractAllSets();
                foreach (var set in sets)
                {
                    var d = set.DecompressSet();
                    if (d.GetPairsOnFromTrack(annotTrackIds).Any() || d.GetPairsOnToTrack(annotTrackIds).Any())
                    {
                        refineRes.Add(r);
                        break;
                    }
                }
            }
            res = refineRes;

            return res;
        }

        static ICollection<MultiMapRelationResult> FilterCollection(
            MultiMapLoadRelationArguments args, ICollection<MultiMapRelationResult> collection,
            out ISet<TrackRelationKey> missingPairs)
        {
            // Reports which requested track pairs no record covered; missingPairs is null when no
            // pairs were requested. A record passes when at least one relation info passes the
            // to-track ID filter. Its other map-set track must then pass the map-set and
            // track-name filters.
            var hasPairs = args.TrackPairs?.Count > 0;
            var hasFromTrack = args.FromTrackId.HasValue;
            var hasToTracks = args.ToTrackIds?.Count > 0;
            var hasToTrackNames = args.ToTrackNames?.Count > 0;
            var hasToMapSetNames = args.ToMapSetIds?.Count > 0;

            missingPairs = null;
            if (hasPairs)
            {
                missingPairs = new HashSet<TrackRelationKey>(args.TrackPairs);
            }

            var filteredResult = new List<MultiMapRelationResult>();
            foreach (var res in collection)
            {
                IEnumerable<ITrackRelationInfo> infos;
                if (!hasPairs)
                {
                    if (!hasFromTrack)
                        infos = res.GetTrackRelationInfos();
                    else
                        infos = res.GetTrackRelationInfos(args.FromTrackId.Value);
                }
                else
                {
                    infos = res.GetTrackRelationInfos(args.TrackPairs);
                }

                // twisted is true when the record's From map-set track is the requested one, so
                // the other side is the To side. This flag picks both the track ID and the map-set
                // track that are checked below.
                var twisted = res.Key.FromMapSetTrack.Equals(args.FromMapSetTrack);

                var passesFiltered = false;
                foreach (var info in infos)
                {
                    if (hasPairs)
                    {
                        var p = new TrackRelationKey(info.FromTrackId, info.ToTrackId);
                        // Remove both the exact and the inverse key.
                        missingPairs.Remove(p);
                        missingPairs.Remove(p.GetSwapped());
                    }
                    if (hasToTracks)
                    {
                        if (!args.ToTrackIds.Contains(twisted ? info.ToTrackId : info.FromTrackId)) continue;
                    }

                    passesFiltered = true;
                    // Without pairs, one passing info settles the record. With pairs, the loop
                    // continues so every covered pair is removed from missingPairs.
                    if (!hasPairs) break;
                }

                if (passesFiltered)
                {
                    // Filter the result based on to tracks.
                    var otherKey = twisted ? res.Key.ToMapSetTrack : res.Key.FromMapSetTrack;

                    if (hasToMapSetNames && !args.ToMapSetIds.Contains(otherKey.MapSetId)) continue;

                    if (hasToTrackNames)
                    {
                        // The record passes when any requested track name equals the other track's
                        // name.
                        if (args.ToTrackNames.All(trName => otherKey.TrackName != trName)) continue;
                    }

                    filteredResult.Add(res);
                }
            }

            return filteredResult;
        }

        private void SaveToCache(MultiMapLoadRelationArguments loadArgs, ICollection<MultiMapRelationResult> collection)
        {
            // Now we will make some copies of the result in the cache.
            // The first copy contains the exact filters. 
            // Then if they were limited to a specific from track or to tracks, we will make a copy for each from track and/or each to track.
            if (collection != null)
            {
                // Each record is stored under its own key string, with the ":onlymeta" suffix for
                // info-only records. Its key is then added to several index sets: the exact
                // request, the general request, and the from, to and from/to map-set tracks of
                // each record.
                foreach (var r in collection)
                {
                    MultiMapRelationResult other;
                    // An info-only record is skipped when a full record with the same key is
                    // already cached. Full records are always written.
                    if (!r.HasRelationInfoOnly || !this.DataStore.TryGetValue(GetKeyString(r.Key, false), out other))
                    {
                        // Either we are not caching the meta only results, or the meta only result is not cached yet.
                        // Make a clone of the result to further refine it during caching.
                        var clone = r.Clone();
                        this.MultiMapStore.IndexMisc(GetKeyString(r.Key, r.HasRelationInfoOnly), clone);
                    }
                }
            }

            // The rest of copies only contain the ortholog IDs.
            var orthKeysCollection = collection != null ? new CollectionOfKeys<MultiMapOrthologRecordKey>(collection.Select(x => x.Key)) : new CollectionOfKeys<MultiMapOrthologRecordKey>();

            // 1) Caching raw load parameters. So the result collection is useful on exact same request.
            SaveAndUnionKeysCollectionInCache(orthKeysCollection, loadArgs.ToKeyStringIgnoringMetaFlag(), true);

            // The exact-request key set above is written as complete. The general-request set is
            // marked complete only when AnyExtraFilters is false, because a filtered load need not
            // return every record the general request matches.
            var requestHash = loadArgs.GetGeneralRequestKey();

            // 2) Caching the raw result hash. So the result collection is useful on other requests where the reference track is the same.
            SaveAndUnionKeysCollectionInCache(orthKeysCollection, requestHash.ToKeyString(),
                !loadArgs.AnyExtraFilters());

            // 3) (4) (5) Caching on the other hashes (so the result collection is useful for other requests where extra filters apply)
            foreach (var orthologKey in orthKeysCollection)
            {
                // The per-track sets are never marked complete by this write; they only gain keys.
                // A set whose key equals the general request key is skipped. For example, a record
                // from track X to track Y adds its key to X's set, Y's set and the X-to-Y set.
                var singleScoped = new CollectionOfKeys<MultiMapOrthologRecordKey>(new[] { orthologKey });
                var from = orthologKey.FromMapSetTrack;
                var to = orthologKey.ToMapSetTrack;
                var fromTo = new MapSetTrackToMapSetTrackKey(from, to);
                if (!from.Equals(requestHash)) // Caching on Reference Track
                    SaveAndUnionKeysCollectionInCache(singleScoped, from.ToKeyString(), false);
                if (!to.Equals(requestHash)) // Caching on Other Track
                    SaveAndUnionKeysCollectionInCache(singleScoped, to.ToKeyString(), false);
                if (!fromTo.Equals(requestHash)) // Caching on From/To Track
                    SaveAndUnionKeysCollectionInCache(singleScoped, fromTo.ToKeyString(), false);
            }
        }

        /// <summary>Retrieves the result collection from the cache.</summary>
        /// <param name="args">The request arguments. This includes the filter parameters.</param>
        /// <param name="cachedCollectionIsComplete">Specifies whether the request collection by itself satisfies all filter parameters. If true, there is no need to load any data from disk.</param>
        /// <param name="missingPairs">Specifies the pairs in the load arguments that are not included in the returned results.</param>
        private ICollection<MultiMapRelationResult> GetFomCache(MultiMapLoadRelationArguments args, out bool cachedCollectionIsComplete, out ISet<TrackRelationKey> missingPairs)
        {
            // First, get the complete requested collection from the cache.
            var result = GetCollectionFromCacheByKey(args.ToKeyStringIgnoringMetaFlag(), args.ExcludeMultiMapOrthologIds, args.SkipLoadingPairs, out cachedCollectionIsComplete);
            // When the exact-request set is missing or incomplete, the general-request set
            // supplies more records, excluding IDs already found. The general set's completeness
            // flag then decides whether the database is needed.
            if (!cachedCollectionIsComplete)
            {
                var requestHash = args.GetGeneralRequestKey();
                var excludeIds = new HashSet<NumId>(result.Select(x => x.Key.MultiMapOrthologId));
                if (args.ExcludeMultiMapOrthologIds != null) excludeIds.AddRange(args.ExcludeMultiMapOrthologIds);
                // If it is not complete, get the rest from the general request collection in the cache.
                var unprocessed = GetCollectionFromCacheByKey(requestHash.ToKeyString(), excludeIds, args.SkipLoadingPairs, out cachedCollectionIsComplete);
                result.AddRange(unprocessed);
            }

            // With no extra filters the merged list is returned as it is. Otherwise
            // FilterCollection narrows it and computes missingPairs, and the survivors are
            // returned as Clone() results.
            if (!args.AnyExtraFilters())
            {
                missingPairs = null;
                return result ?? new List<MultiMapRelationResult>();
            }

            // Filter the result
            var finalResult = FilterCollection(args, result, out missingPairs);

            return finalResult.Select(x => x.Clone()).ToList();
        }

        private ICollection<MultiMapRelationResult> GetCollectionFromCacheByKey(string collectionKey, ICollection<NumId> excludeMultiMapOrthologIds, bool skipLoadingPairs, out bool collectionIsComplete)
        {
            CollectionOfKeys<MultiMapOrthologRecordKey> resultIds;
            // A missing key set yields an empty list and marks the request incomplete.
            if (!this.DataStore.TryGetValue(collectionKey, out resultIds))
            {
                collectionIsComplete = false;
                return new List<MultiMapRelationResult>();
            }

            collectionIsComplete = resultIds.IsCollectionComplete;

            var col = new List<MultiMapRelationResult>();
            var badItems = new List<MultiMapOrthologRecordKey>();
            foreach (var item in resultIds)
            {
                MultiMapRelationResult res;
                // Both the full and the info-only variant are looked up for each key. The full
                // record is preferred, and the info-only one is used only when pairs are being
                // skipped.
                this.DataStore.TryGetValue(GetKeyString(item, false), out res);

                MultiMapRelationResult meta;
                this.DataStore.TryGetValue(GetKeyString(item, true), out meta);

                // A key with neither variant cached is collected here for removal from the set.
                if (res == null && meta == null)
                {
                    // This shouldn't have happened. Clean it up
                    badItems.Add(item);
                }

                // Excluded IDs are skipped without lowering completeness, since another collection
                // already supplied them.
                if (excludeMultiMapOrthologIds != null && excludeMultiMapOrthologIds.Contains(item.MultiMapOrthologId))
                {
                    // This item is already covered by another collection.
                    continue;
                }

                var result = res;
                if (skipLoadingPairs && result == null) result = meta;
                // A key with no usable record marks the collection incomplete, so the caller falls
                // back to the next cache level or to the database.
                if (result == null)
                {
                    collectionIsComplete = false;
                    continue;
                }
                col.Add(result);
            }
            // The pruned set is written back as incomplete, so later reads of this key do not
            // treat it as self-sufficient.
            if (badItems.Count > 0)
            {
                // We just remove unwanted damaged items.
                foreach (var item in badItems)
                {
                    resultIds.Remove(item);
                }
                resultIds.IsCollectionComplete = false;
                this.MultiMapStore.IndexMisc(collectionKey, resultIds);
            }

            return col;
        }

        private void SaveAndUnionKeysCollectionInCache(
            CollectionOfKeys<MultiMapOrthologRecordKey> keysCollection, string collectionKey, bool isCollectionComplete)
        {
            // Completeness can only rise. An existing complete set stays complete after an
            // incomplete write, and a complete write marks the union complete. For example, an
            // existing incomplete {a,b} plus a complete write of {c} gives a complete {a,b,c}.
            var unionKeysCollection = new CollectionOfKeys<MultiMapOrthologRecordKey>(keysCollection);
            // store the result collection in the cache
            CollectionOfKeys<MultiMapOrthologRecordKey> existing;
            if (DataStore.TryGetValue(collectionKey, out existing))
            {
                unionKeysCollection.IsCollectionComplete = existing.IsCollectionComplete;
                unionKeysCollection.UnionWith(existing);
            }

            if (isCollectionComplete)
            {
                unionKeysCollection.IsCollectionComplete = true;
            }

            MultiMapStore.IndexMisc(collectionKey, unionKeysCollection);
        }

        private string GetKeyString(MultiMapOrthologRecordKey key, bool hasMetaOnly)
        {
            // The full and info-only variants of a record sit under separate keys that differ only
            // by the ":onlymeta" suffix.
            return key.ToKeyString() + (hasMetaOnly ? ":onlymeta" : "");
        }

        public override IDictionary<NumId, int> CountConnectors(NumId referenceTrackId,
            ICollection<NumId> otherTrackIds, bool allowLegacy = false)
        {
            var multiMapConfig = this.MultiMapStore.LoadMultiMapConfig();
            // Uses the same config switch as LoadRelatedLines: either legacy flag sends counting
            // to the legacy counter with the distinct annotation connector count.
            if (multiMapConfig.OnlyLegacyOrthologs || multiMapConfig.OnlyLegacyOrthLobs) return CountLegacyConnectors(referenceTrackId, otherTrackIds, allowLegacy, MultiMapDao.CountDistinctAnnotConnectors);
            return CountConnectorsWithMultiMapOrthologs(referenceTrackId, otherTrackIds);
        }

        private IDictionary<NumId, int> CountConnectorsWithMultiMapOrthologs(NumId referenceTrackId, ICollection<NumId> otherTrackIds)
        {
            // Sums the connector counts from the reference track to each other track, using
            // info-only relation records. Returns null when no track info loads, and an empty
            // result when the reference track's info is missing.
            var result = new SafeDictionary<NumId, int>();
            var trackIds = new HashSet<NumId>();
            trackIds.Add(referenceTrackId);
            if (otherTrackIds != null) trackIds.AddRange(otherTrackIds);

            var trackInfosDict = this.MultiMapStore.LoadPartialTrackInfo(trackIds);
            if (trackInfosDict == null) return null; // Expecting Ref TrackInfo to not be null.
            TrackInfo fromTrackInfo;
            if (!trackInfosDict.TryGetValue(referenceTrackId, out fromTrackInfo) || fromTrackInfo == null)
                return result; // If Ref trackInfo does not exist, return empty results.
            // The reference track is removed so it is not grouped as one of its own targets.
            trackInfosDict.Remove(referenceTrackId);

            // Group the track infos by map set track keys so they can be loaded in one query per group
            var groups = new SafeDictionary<MapSetTrackKey, IList<NumId>>(() => new List<NumId>());
            // Other tracks are grouped by map-set track key, so each group is served by one
            // LoadMapSetRelationResult call.
            foreach (var kv in trackInfosDict)
            {
                groups[new MapSetTrackKey(kv.Value.MapSetId, kv.Value.Name)].Add(kv.Key);
            }

            var fromMapSetTrackKey = new MapSetTrackKey(fromTrackInfo.MapSetId, fromTrackInfo.Name);
            foreach (var kv in groups)
            {
                var toMapSetTrackKey = kv.Key;
                var trackIdsGrouped = new HashSet<NumId>(kv.Value);
                var loadArgs = new MultiMapLoadRelationArguments
                {
                    FromMapSetTrack = fromMapSetTrackKey,
                    ToMapSetTrack = toMapSetTrackKey,
                    FromTrackId = referenceTrackId,
                    ToTrackIds = trackIdsGrouped,
                    SkipLoadingPairs = true
                };

                var collection = LoadMapSetRelationResult(loadArgs);
                foreach (var res in collection)
                {
                    foreach (
                        var info in res.GetTrackRelationInfos(referenceTrackId))
                    {
                        // Records may be stored in either orientation, so the side that is not the
                        // reference is the related track. Counts for the same related track are
                        // summed across records.
                        NumId relatedTrack = (info.FromTrackId == referenceTrackId) ? info.ToTrackId : info.FromTrackId;
                        result[relatedTrack] += info.Count;
                    }
                }

            }

            return result;
        }

        //// Compressed Connectors
        public override IDictionary<VarietyLinePair, CompressedTrackRelationSet> LoadCompressedLineConnectors(ICollection<VarietyLinePair> pairs,
            bool allowLegacy)
        {
            return LoadCompressedLineConnectors(pairs, allowLegacy, false);
        }

        public IDictionary<VarietyLinePair, CompressedTrackRelationSet> LoadCompressedLineConnectors(ICollection<VarietyLinePair> pairs,
            bool allowLegacy, bool onlyOldLobs)
        {
            // A null pair list gives null and an empty one gives an empty dictionary.
            if (pairs == null) return null;
            if (pairs.Count == 0) return new Dictionary<VarietyLinePair, CompressedTrackRelationSet>();
            var result = new Dictionary<VarietyLinePair, CompressedTrackRelationSet>();
            var missingPairs = new LinkedSet<VarietyLinePair>(pairs);
            var multiMapConfig = this.MultiMapStore.LoadMultiMapConfig();
            var onlyLegacy = multiMapConfig?.OnlyLegacyOrthologs ?? false;
            // The caller's onlyOldLobs is combined with the config flag, and either one sends the
            // load to the old-format connector DAO. A legacy-only config skips both non-legacy
            // sources.
            onlyOldLobs = onlyOldLobs || (multiMapConfig?.OnlyLegacyOrthLobs ?? false);
            ICollection<KeyValuePair<VarietyLinePair, CompressedTrackRelationSet>> newlyLoadedSets = null;
            if (!onlyLegacy)
            {
                if (onlyOldLobs)
                {
                    newlyLoadedSets = MultiMapConnectorDao.LoadCompressedLineConnectors(pairs, multiMapConfig, allowLegacy);
                }
                else
                {
                    newlyLoadedSets = LoadCompressedLineConnectorsWithMultiMapOrthologs(
                        pairs.Select(p => new TrackRelationKey(p.FromLine.LineId, p.ToLine.LineId)));
                }
            }

            if (newlyLoadedSets != null)
            {
                foreach (var p in newlyLoadedSets)
                {
                    // Keys from the ortholog path carry only line IDs. ApplyTrackType gives them
                    // the annotation track type and the BP unit before they are removed from
                    // missingPairs and stored.
                    var pair = p.Key.ApplyTrackType(TrackType.ANNOT_TRACK, DistanceUnitTypes.BP_DU);
                    missingPairs.Remove(pair);
                    result[pair] = p.Value;
                }
            }

            // Pairs still missing are filled from raw legacy connectors only when legacy data is
            // allowed and the DAO can load raw connectors.
            if (((onlyLegacy || allowLegacy) && missingPairs.Count > 0) && MultiMapDao.CanLoadRawConnectors)
            {
                foreach (var p in missingPairs)
                {
                    VarietyLineKey lowLineKey, highLineKey;
                    if (p.FromLine.LineId.Value < p.ToLine.LineId.Value)
                    {
                        lowLineKey = p.FromLine;
                        highLineKey = p.ToLine;
                    }
                    else
                    {
                        lowLineKey = p.ToLine;
                        highLineKey = p.FromLine;
                    }
                    var connectors = MultiMapDao.LoadAnnotLineConnectors(lowLineKey.LineId, highLineKey);
                    if (connectors != null)
                    {
                        var compressed = CompressedTrackRelationSet.Compress(connectors);
                        result[p] = compressed;
                        this.MultiMapStore.IndexConnectorSet(new MultiMapStore.LineConnectorsKey(p.FromLine, p.ToLine),
                            compressed, compressed.Count);
                    }
                }
            }

            return result;
        }

        /// <summary>Loads the features of the annot line by their global ID.</summary>
        /// <param name="ids">The global ID as returned by the instance of IVarietyLoader.LoadLineFeatures(). </param>
        public override IList<ILineFeature> LoadLineFeaturesByGlobalId(ICollection<NumId> ids)
        {
            return MultiMapDao.LoadAnnotLineFeaturesByGlobalId(ids);
        }

        public override ICollection<TrackConnectorCountInfo> CountAllTrackConnectors(NumId trackId,
            ICollection<NumId> mapSetIds, bool allowLegacy)
        {
            return MultiMapDao.CountAllAnnotTrackConnectors(trackId, mapSetIds, allowLegacy);
        }

        //// LoadConnectedFeatures

        public override ITrackRelationSet LoadConnectedFeatures(
            VarietyLineKey fromLine, VarietyLineKey toLine)
        {
            // The configured ortholog source is tried first. When it yields nothing and the config
            // allows legacy orthologs, the method falls back to the cached set or raw legacy
            // connectors, or to old-format compressed connectors when raw loading is unavailable.
            var config = this.MultiMapStore.LoadMultiMapConfig();

            var key = new MultiMapStore.LineConnectorsKey(fromLine, toLine);
            ITrackRelationSet channel = null;
            if (!config.OnlyLegacyOrthologs)
            {
                if (config.OnlyLegacyOrthLobs)
                {
                    channel = LoadOldFormatCompressedOrthologs(key, config);
                }
                else
                {
                    channel = LoadConnectedFeaturesWithMultiMapOrthologs(fromLine, toLine);
                }
            }

            if (channel == null)
            {
                if (config.OnlyLegacyOrthologs || config.AnyLegacyOrthologs)
                {
                    if (MultiMapDao.CanLoadRawConnectors)
                    {
                        if (!DataStore.TryGetValue(key, out channel))
                        {
                            channel = MultiMapDao.LoadAnnotLineConnectors(key.LowLineKey.LineId, key.HighLineKey);
                            // An empty raw set is neither cached nor returned; the method gives
                            // null instead.
                            if (channel != null && channel.Count > 0)
                            {
                                MultiMapStore.IndexConnectorSet(key, channel, channel.Count);
                            }
                            else
                            {
                                channel = null;
                            }
                        }
                    }
                    else
                    {
                        channel = LoadOldFormatCompressedOrthologs(key, config);
                    }
                }
            }
            return channel;
        }
        
        private ITrackRelationSet LoadOldFormatCompressedOrthologs(MultiMapStore.LineConnectorsKey key,
            IMultiMapControllerConfig config)
        {
            // On a miss in the data store, the compressed set is loaded from the old-format DAO
            // and cached with its count; a null load is not cached. The block is decoded on every
            // call.
            CompressedTrackRelationSet compressed;
            if (!DataStore.TryGetValue(key, out compressed))
            {
                // We didn't find the connectors in the cache. Load them from disk.
                compressed = MultiMapConnectorDao.LoadCompressedConnectors(config, key.LowLineKey, key.HighLineKey);
                if (compressed != null) MultiMapStore.IndexConnectorSet(key, compressed, compressed.Count);
            }
            if (compressed == null) return null;
            return OrthCodec.Decompress(compressed.CompressedBlock);
        }
        
        private ITrackRelationSet LoadConnectedFeaturesWithMultiMapOrthologs(
            VarietyLineKey fromLine, VarietyLineKey toLine)
        {
            // An error in the ortholog path is logged and replaced by the store's connector
            // loader, which allows legacy connectors when either line is legacy. That loader also
            // runs when the config selects legacy data.
            ICollection<KeyValuePair<VarietyLinePair, CompressedTrackRelationSet>> dict = null;
            var config = this.MultiMapStore.LoadMultiMapConfig();
            if (!(config?.OnlyLegacyOrthologs == true || config?.OnlyLegacyOrthLobs == true))
            {
                try
                {
                    dict = LoadCompressedLineConnectorsWithMultiMapOrthologs(
                        new[] { new TrackRelationKey(fromLine.LineId, toLine.LineId) });
                }
                catch (Exception ex)
                {
                    SessionLogger.LogExceptionAsync(MultiMapStore.Logger, ex, $"Error loading compressed connectors between {fromLine} and {toLine}; falling back to legacy.");
                }
            }

            if (dict == null)
            {
                dict = MultiMapStore.LoadCompressedLineConnectors(new[] { new VarietyLinePair(fromLine, toLine) }, fromLine.IsLegacy || toLine.IsLegacy);
            }

            if (dict == null) return null;
            // Only the first entry is decompressed; an empty dictionary gives a default entry with
            // a null value and therefore null.
            return dict.FirstOrDefault().Value?.Decompress();
        }

        private IDictionary<VarietyLinePair, CompressedTrackRelationSet> LoadCompressedLineConnectorsWithMultiMapOrthologs(
            IEnumerable<TrackRelationKey> pairs)
        {
            // Pairs are grouped by their from/to map-set track key, so each group becomes one
            // LoadMapSetRelationResult call with TrackPairs. Pairs whose track info is missing get
            // a null key and are dropped. Returns null when no track info loads.
            var pairList = QualaraUtil.CastList<TrackRelationKey>(pairs);
            var trackInfosDict = this.MultiMapStore.LoadPartialTrackInfo(pairList.Select(x=>x.FromTrackId).Concat(pairList.Select(x=>x.ToTrackId)).ToList());
            if (trackInfosDict == null) return null;

            var result = new Dictionary<VarietyLinePair, CompressedTrackRelationSet>();
            var groups = pairList.GroupBy(p =>
            {
                TrackInfo fromTrackInfo;
                if (!trackInfosDict.TryGetValue(p.FromTrackId, out fromTrackInfo)) return null;

                TrackInfo toTrackInfo;
                if (!trackInfosDict.TryGetValue(p.ToTrackId, out toTrackInfo)) return null;

                return new MapSetTrackToMapSetTrackKey(
                    fromTrackInfo.MapSetId, fromTrackInfo.Name,
                    toTrackInfo.MapSetId, toTrackInfo.Name);
            }).Where(group => group.Key != null).ToDictionary(group => group.Key, group => group.ToList());
            foreach (var set in groups)
            {
                var key = set.Key;
                if (key == null) continue;
                var relConds = new List<TrackRelationKey>(set.Value.Count);
                foreach (var p in set.Value)
                {
                    var i = trackInfosDict[p.FromTrackId];
                    // Each pair is aligned so its from-track lies on the group key's From side; a
                    // pair the other way round is swapped.
                    var wasTwisted = key.From.Equals(new MapSetTrackKey(i.MapSetId, i.Name));
                    relConds.Add(wasTwisted ? p : p.GetSwapped());
                }

                var loadArgs = new MultiMapLoadRelationArguments
                {
                    FromMapSetTrack = key.From,
                    ToMapSetTrack = key.To,
                    TrackPairs = relConds
                };
                var collection = LoadMapSetRelationResult(loadArgs);
                foreach (var res in collection)
                {
                    foreach (
                        var info in res.ExtractSets(relConds))
                    {
                        // Result keys carry only line IDs, taken from each extracted set's own
                        // orientation.
                        var pair = new VarietyLinePair(
                            new VarietyLineKey { LineId = info.Info.FromTrackId },
                            new VarietyLineKey { LineId = info.Info.ToTrackId });

                        result[pair] = info.CompressSet();
                    }
                }
            }

            return result;
        }
        
        public override MultiConnectedTrackInfo GetConnectorCountByMapSet(TrackInfo trackInfo, bool enableMultiMap = true,
            ICollection<IMapSetItem> mapSets = null)
        {
            // A track without an ID gives null. A legacy config uses legacy counting. Otherwise
            // info-only relation records for the reference track are loaded, limited to the given
            // map sets.
            if (!trackInfo.TrackId.HasValue) return null;
            
            // Check the flags to be sure this version is supported.
            var config = MultiMapStore.LoadMultiMapConfig();
            if (config.OnlyLegacyOrthologs || config.OnlyLegacyOrthLobs)
            {
                return GetLegacyConnectorCountByMapSet(trackInfo, enableMultiMap, mapSets);
            }

            var refMapSetId = trackInfo.MapSetId;
            var refTrackName = trackInfo.Name;
            var refTrackId = trackInfo.TrackId.Value;
            var otherMapSetIds = mapSets?.Select(ms => ms.MapSetId).ToList();

            return LoadTrackRelationInfo(refMapSetId, refTrackName, refTrackId, otherMapSetIds);
        }

        private MultiConnectedTrackInfo LoadTrackRelationInfo(NumId refMapSetId, string refTrackName, NumId refTrackId, ICollection<NumId> otherMapSetIds = null)
        {
            MultiConnectedTrackInfo result;
            // Cached summaries are keyed only by the reference track id, so only unfiltered
            // summaries are read from or written to the cache.
            if (otherMapSetIds == null && DataStore.TryGetValue(refTrackId, out result)) return result;

            result = new MultiConnectedTrackInfo
            {
                ConnectedTracks = new List<TrackConnectorCountInfo>(),
                Names = new MultiConnectedTrackNameInfo
                {
                    Tracks = new Dictionary<NumId, TrackInfo>(),
                    Maps = new Dictionary<NumId, LightMapItem>(),
                    MapSets = new Dictionary<NumId, MapSetItem>()
                }
            };

            // Track and map-set details that arrive inside relation records are collected here, so
            // only tracks lacking them need a separate metadata load.
            var alreadyLoadedTrackInfos = new Dictionary<NumId, TrackInfo>();
            var alreadyLoadedMapSetInfos = new Dictionary<NumId, MapSetItem>();

            var refTrackKey = new MapSetTrackKey(refMapSetId, refTrackName);
            var loadArgs = new MultiMapLoadRelationArguments
            {
                FromMapSetTrack = refTrackKey,
                FromTrackId = refTrackId,
                ToMapSetIds = otherMapSetIds,
                SkipLoadingPairs = true
            };
            var collection = LoadMapSetRelationResult(loadArgs);

            var missingTracksDict = new MultiDictionary<NumId, TrackConnectorCountInfo>();
            var mapSetIds = new HashSet<NumId>();
            foreach (var res in collection)
            {
                if (res.TrackDetails != null)
                {
                    foreach (var kv in res.TrackDetails)
                    {
                        var variety = kv.Value;
                        // Details without a map ID, map-set name or map name are not used, which
                        // leaves that track to the batched load below.
                        if (variety.MapId == null || string.IsNullOrEmpty(variety.MapSetName) || string.IsNullOrEmpty(variety.MapName)) continue;
                        alreadyLoadedTrackInfos[kv.Key] = MultiMapStore.ToPartialTrackInfo(variety);
                    }
                }
                if (res.FromMapSet != null) alreadyLoadedMapSetInfos[res.FromMapSet.MapSetId] = res.FromMapSet;
                if (res.ToMapSet != null) alreadyLoadedMapSetInfos[res.ToMapSet.MapSetId] = res.ToMapSet;

                // A record that matches the reference on its From side has the other track on its
                // To side; otherwise the roles swap.
                var inCorrectOrder = refTrackKey.Equals(res.Key.FromMapSetTrack);
                var otherTrackKey = (inCorrectOrder ? res.Key.ToMapSetTrack : res.Key.FromMapSetTrack);

                foreach (var info in res.GetTrackRelationInfos(refTrackId))
                {
                    var otherTrack = (inCorrectOrder ? info.ToTrackId : info.FromTrackId);

                    var connectedTrack = new TrackConnectorCountInfo
                    {
                        MapSetId = otherTrackKey.MapSetId,
                        TrackId = otherTrack,
                        ConnectorCount = info.Count
                    };
                    mapSetIds.Add(connectedTrack.MapSetId);
                    result.ConnectedTracks.Add(connectedTrack);
                    // Each connected track ID maps to all of its connector entries, since one
                    // track can appear in several records.
                    missingTracksDict.Add(connectedTrack.TrackId, connectedTrack);
                }
            }

            // Append the stub tracks. 
            var loadMetaMissingTracks = new HashSet<NumId> {refTrackId};
            // The reference track ID is seeded into the set above, so unless it is also a
            // connected track, its info reaches Names.Tracks through the else branch below.
            foreach (var connectedTrack in result.ConnectedTracks)
            {
                TrackInfo info;
                if (alreadyLoadedTrackInfos.TryGetValue(connectedTrack.TrackId, out info))
                {
                    AppendTrackMetadata(result, connectedTrack, mapSetIds, info);
                }
                else
                {
                    loadMetaMissingTracks.Add(connectedTrack.TrackId);
                }
            }

            if (loadMetaMissingTracks.Count > 0)
            {
                var metaMissingTracks = this.MultiMapStore.LoadPartialTrackInfo(loadMetaMissingTracks);
                if (metaMissingTracks != null)
                {
                    foreach (var kv in metaMissingTracks)
                    {
                        IList<TrackConnectorCountInfo> conn;
                        // Loaded info is applied to every connector entry for that track, and
                        // AppendTrackMetadata also resets each entry's MapSetId.
                        if (missingTracksDict.TryGetValue(kv.Key, out conn))
                        {
                            foreach (var missingTrackConn in conn)
                            {
                                AppendTrackMetadata(result, missingTrackConn, mapSetIds, kv.Value);
                            }
                        }
                        else
                        {
                            result.Names.Tracks[kv.Key] = kv.Value;
                        }
                    }
                }
            }

            // Append the stub mapsets.
            var partialMapSets = MultiMapStore.LoadConnectedTrackMetadata(mapSetIds, null, null, alreadyLoadedMapSetInfos)?.MapSets;
            // Map-set details are loaded for every map set gathered above, reusing those already
            // found in the records.
            if (partialMapSets != null)
            {
                foreach (var set in partialMapSets)
                {
                    result.Names.MapSets[set.Key] = set.Value;
                }
            }

            // Also index in the cache for future uses
            if (otherMapSetIds == null && result.ConnectedTracks.Count < SMALL_METADATA_COUNT) MultiMapStore.IndexMisc(refTrackId, result);
            return result;
        }

        private static void AppendTrackMetadata(MultiConnectedTrackInfo result,
            TrackConnectorCountInfo connectedTrack, ICollection<NumId> mapSetIds, TrackInfo trackInfo)
        {
            // Records the track under its ID when it has one, sets the entry's map-set and map IDs
            // from the track info, adds the map set for the later map-set load, and stores a light
            // map entry keyed by map ID.
            if (trackInfo.TrackId.HasValue) result.Names.Tracks[trackInfo.TrackId.Value] = trackInfo;
            connectedTrack.MapSetId = trackInfo.MapSetId;
            mapSetIds.Add(trackInfo.MapSetId);
            connectedTrack.MapId = trackInfo.MapId;
            result.Names.Maps[trackInfo.MapId] = new LightMapItem(trackInfo.MapId, trackInfo.MapName);
        }
    }
}
