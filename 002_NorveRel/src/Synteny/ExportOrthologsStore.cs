/*
 * Serves the ortholog export: cached qualifier names per map set and track, gene coordinates with
 * a CDS fallback, and ortholog preview rows paired with map set and track display names. Qualifier
 * lookups go through the cache base class, keyed by map set. Preview rows come from one DAO query,
 * which is split into batches. Each batch gathers its sub-rows' track ids and loads track info
 * only when new ids appear. Map set names are fetched once and matched to sub-rows by position.
 * The batch method is lazy: nothing, including the request scope, runs until a caller enumerates
 * it.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using EvvoLia.Annotation;
using System;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.DataStore;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.MultiMap;
using NorveRel.Tree;

namespace NorveRel.Synteny
{
    [UsedImplicitly]
    public class ExportOrthologsStore : CacheBackedStore
    {
        /// <summary>
        /// Cache key for the distinct-qualifier list of one map set and track; equality and hashing
        /// cover both fields, and a null track name hashes as 0.
        /// </summary>
        private struct DistinctQualifiersKey : IItemKey, IEquatable<DistinctQualifiersKey>
        {
            public readonly NumId MapSetId;
            public readonly string TrackName;

            public DistinctQualifiersKey(NumId mapSetId, string trackName)
            {
                MapSetId = mapSetId;
                TrackName = trackName;
            }

            public bool Equals(DistinctQualifiersKey other)
            {
                return MapSetId.Equals(other.MapSetId) && TrackName == other.TrackName;
            }

            public override bool Equals(object obj)
            {
                if (obj is DistinctQualifiersKey) {
                    var key = (DistinctQualifiersKey) obj;
                    return Equals(key);
                }
                return false;
            }

            public override int GetHashCode()
            {
                unchecked {
                    return (MapSetId.GetHashCode() * 397) ^ (TrackName != null ? TrackName.GetHashCode() : 0);
                }
            }

            public string ToKeyString()
            {
                // The "dq:" prefix keeps these keys apart from other keys built from the same map
                // set and track, such as the "iscds:" keys below.
                return "dq:" + MapSetId + "." + TrackName;
            }
        }

        [UsedImplicitly] 
        public ISyntenyDao SyntenyDao { get; set; }

        [UsedImplicitly] 
        public MultiMapStore MultiMapStore { get; set; }

        [UsedImplicitly] 
        public TreeStore TreeStore { get; set; }

        [UsedImplicitly] 
        public IRequestManager RequestManager { get; set; }

        public IList<string> GetDistinctAnnotQualifiers(NumId mapSetId, string trackName)
        {
            // Passes the map set id and key to the base class's LoadAndIndexByMapSetIfNeeded; the
            // loader lambda reads both values back from the key to query the DAO.
            return LoadAndIndexByMapSetIfNeeded<DistinctQualifiersKey, IList<string>>(mapSetId,
                new DistinctQualifiersKey(mapSetId, trackName), k => SyntenyDao.GetDistinctQualifiers(k.MapSetId, k.TrackName));
        }
        
        public IDictionary<NumId,string> GetQualifierSampleValuesForList(ICollection<NumId> annotIds, string qualifierName)
        {
            return SyntenyDao.GetQualifierSampleValuesForList(annotIds, qualifierName);
        }

        /// <summary>
        /// Cache key shaped like DistinctQualifiersKey, with its own "iscds:" string prefix.
        /// </summary>
        private struct CdsMethodKey : IItemKey, IEquatable<CdsMethodKey>
        {
            public readonly NumId MapSetId;
            public readonly string TrackName;

            public CdsMethodKey(NumId mapSetId, string trackName)
            {
                MapSetId = mapSetId;
                TrackName = trackName;
            }

            public string ToKeyString()
            {
                return "iscds:" + MapSetId + "." + TrackName;
            }

            public bool Equals(CdsMethodKey other)
            {
                return MapSetId.Equals(other.MapSetId) && TrackName == other.TrackName;
            }

            public override bool Equals(object obj)
            {
                if (obj is CdsMethodKey) {
                    var key = (CdsMethodKey) obj;
                    return Equals(key);
                }
                return false;
            }

            public override int GetHashCode()
            {
                unchecked {
                    return (MapSetId.GetHashCode() * 397) ^ (TrackName != null ? TrackName.GetHashCode() : 0);
                }
            }
        }

        /// <summary>
        /// Loads partial coordinates and fills missing CDS spans only when no returned annotation
        /// has one.
        /// </summary>
        public ICollection<GeneCoords> LoadAnnots(ICollection<NumId> annotIds)
        {
            var annots = SyntenyDao.LoadPartialGeneCoords(annotIds);
            // All is also true for an empty result, so an empty list still triggers the
            // FilterCdsAnnots call.
            if (annots.All(a => a.CdsSpan == null)) {
                var cdsAnnotIds = SyntenyDao.FilterCdsAnnots(annotIds)
                    .CastSet<NumId>();
                // An annotation the DAO lists as CDS gets its whole span as its CDS span. For
                // example, if ids 7 and 8 both lack CDS spans and the filter returns {8}, only 8
                // gets CdsSpan = Span.
                if (cdsAnnotIds != null && cdsAnnotIds.Count > 0) {
                    foreach (var annot in annots) {
                        if (cdsAnnotIds.Contains(annot.GeneNo)) {
                            annot.CdsSpan = annot.Span;
                        }
                    }
                }
            }
            return annots;
        }

        /// <summary>
        /// A constant a caller can pass as rowCount; the batch method forwards it unchanged to
        /// GetOrthologRows.
        /// </summary>
        public const int ALL_ROWS = -1;

        /// <summary>
        /// Yields rows in batches of <paramref name="batchSize"/> (default 5000).
        /// Track info is fetched for a batch only when it brings new track ids.
        /// Map set lookup (TreeStore DB call) is fetched once for the entire export.
        /// </summary>
        public IEnumerable<IList<OrthologPreviewRow>> LoadPreviewRowBatches(
            NumId xMapSetId, string xTrackName,
            NumId yMapSetId, string yTrackName,
            int rowCount,
            int batchSize = 5000)
        {
            // A using block accepts null, so with no RequestManager the rows load without a
            // request scope. Because this is an iterator, the scope opens on the first MoveNext
            // and closes when enumeration ends or is disposed.
            using (RequestManager?.BeginRequest()) {
            var allRawRows = SyntenyDao.GetOrthologRows(
                xMapSetId, xTrackName, yMapSetId, yTrackName, rowCount);

            // A null DAO result yields no batches at all, not one empty batch.
            var rawBatches = allRawRows?.SplitSequence(batchSize);
            if (rawBatches == null) {
                yield break;
            }

            // Track ids and their info are gathered across all batches
            var trackIds = new HashSet<NumId>();
            // Both collections persist across batches, so track info loaded for one batch serves
            // every later batch.
            var trackInfos = new Dictionary<NumId, TrackInfo>();

            // Hoisted — both map sets are always the same for an X/Y export
            var mapSets = TreeStore.GetMapSetsById(new[] { xMapSetId, yMapSetId })
                .CastList<MapSetItem>() ?? new List<MapSetItem>();

            foreach (var rawBatch in rawBatches) {
                // Used to tell whether this batch added any track id not seen before.
                var prevCount = trackIds.Count;
                var previewRows = new List<OrthologPreviewRow>(batchSize);

                foreach (var row in rawBatch) {
                    // Rows with null SubRows are skipped here and also below, so a batch can hold
                    // fewer than batchSize rows.
                    if (row.SubRows == null) continue;
                    trackIds.AddRange(row.SubRows
                        .Where(sr => sr.TrackId != NumId.INVALID_ID)
                        .Select(sr => sr.TrackId));
                }
                if (trackIds.Count > prevCount) {
                    // The lookup passes every id gathered so far, not only the new ones, and later
                    // results overwrite earlier entries.
                    var tauTrackInfos = MultiMapStore.LoadPartialTrackInfo(trackIds);
                    if (tauTrackInfos != null) {
                        foreach (var kvp in tauTrackInfos) {
                            trackInfos[kvp.Key] = kvp.Value;
                        }
                    }
                }
                foreach (var row in rawBatch) {
                    if (row.SubRows == null) continue;
                    var previewRow = new OrthologPreviewRow(new List<OrthologPreviewSubRow>());
                    var index = 0;
                    foreach (var raw in row.SubRows) {
                        TrackInfo tauTrackInfo;
                        // An unknown id gives a null track info and therefore a null map name.
                        // INVALID_ID is never added to trackIds, so its lookup also misses.
                        if (!trackInfos.TryGetValue(raw.TrackId, out tauTrackInfo)) {
                            tauTrackInfo = null;
                        }
                        // Sub-rows take their map set by position in the returned list: the first
                        // sub-row gets mapSets[0] and the second gets mapSets[1]. A third sub-row,
                        // or a shorter list, gets a null display name.
                        var mapSet = index < mapSets.Count ? mapSets[index] : null;
                        var sr = new OrthologPreviewSubRow(
                            raw.GeneId,
                            mapSet?.DisplayName,
                            tauTrackInfo?.MapName,
                            raw.Start, raw.End,
                            new Dictionary<string, object>());
                        previewRow.SubRows.Add(sr);
                        index++;
                    }

                    previewRows.Add(previewRow);
                }
                // Each batch is built in full before it is yielded, so one batch of preview rows
                // is held in memory at a time.
                yield return previewRows;
            }
            }
        }

        public IList<OrthologPreviewRow> LoadPreviewRows(
            NumId xMapSetId, string xTrackName,
            NumId yMapSetId, string yTrackName,
            int rowCount)
        {
            // Enumerates every batch to the end, so the request scope is closed by the time the
            // flattened list is returned.
            return LoadPreviewRowBatches(xMapSetId, xTrackName, yMapSetId, yTrackName, rowCount)
                .SelectMany(b => b)
                .ToList();
        }
    }
}
