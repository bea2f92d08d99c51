/*
 * Answers link questions between two tracks or two maps, such as connected markers, annotation
 * connectors, allowed track link matrices, ribbons and linked coordinates, and keeps results in
 * the inherited data store. Most lookups wrap both ids in a key whose equality ignores their
 * order, then pass LoadIfNeeded a loader over PlateDao or MultiMapStore plus a callback that hands
 * the result to IndexMisc. Map-level results are indexed under each map via IndexByMap, or under
 * maps and map sets via IndexBothMaps. GetLinkedCoords tries compressed ortholog connectors before
 * falling back to MapDao. RequestManager may be left null; the other dependencies the methods call
 * are dereferenced directly.
 */
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using NorveRel.DataStore;
using NorveRel.MultiMap;
using NorveRel.Orth;
using NorveRel.Plate;
using NorveRel.Tree;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Plate.Link
{
    /// Cached track interlinking information
    [UsedImplicitly]
    public class TrackLinkStore : CacheBackedStore
    {
        [UsedImplicitly]
        public IPlateDao PlateDao { get; set; }

        [UsedImplicitly]
        public IMultiMapDao MultiMapDao { get; set; }


        [UsedImplicitly]
        public IMultiMapConnectorDao MultiMapConnectorDao { get; set; }

        [UsedImplicitly]
        public MultiMapStore MultiMapStore { get; set; }

        [UsedImplicitly]
        public PlateStore PlateStore { get; set; }

        /// <summary>
        /// May stay null: GetLinkedCoords calls it through ?. and a using statement over a null
        /// resource just skips disposal.
        /// </summary>
        [UsedImplicitly]
        public IRequestManager RequestManager { get; set; }


        [UsedImplicitly]
        public IMapDao MapDao { get; set; }

        /// <summary>
        /// Key for annotation-to-genetic track lookups, tagged "agtk". Equality ignores which id
        /// came first, yet AnnotTrackId and GeneticTrackId keep the constructor's order, and the
        /// loaders pass them to PlateDao in that order.
        /// </summary>
        private sealed class AnnotGeneticTrackConnectorKey : OrderedTrackConnectorKey,
                                                              IEquatable<AnnotGeneticTrackConnectorKey>
        {
            /// Actually the annotation track id
            public NumId AnnotTrackId => FromTrackId;

            /// Actually the genetic track id
            public NumId GeneticTrackId => ToTrackId;

            public AnnotGeneticTrackConnectorKey(NumId fromTrackId, NumId toTrackId)
                : base(fromTrackId, toTrackId, "agtk") { }

            public bool Equals(AnnotGeneticTrackConnectorKey other) { return base.Equals(other); }
        }

        /// <summary>
        /// Key for annotation-to-annotation track lookups, tagged "aatk"; shared by AnyLinkedAnnots
        /// and GetLinkedAnnotsForTracks.
        /// </summary>
        private sealed class AnnotAnnotTrackConnectorKey : OrderedTrackConnectorKey,
                                                           IEquatable<AnnotAnnotTrackConnectorKey>
        {
            public AnnotAnnotTrackConnectorKey(NumId fromTrackId, NumId toTrackId)
                : base(fromTrackId, toTrackId, "aatk") { }

            public bool Equals(AnnotAnnotTrackConnectorKey other) { return base.Equals(other); }
        }

        /// <summary>
        /// Key for map-pair lookups, tagged "mmk". It is unsealed, with a protected constructor, so
        /// AvailableLinksKey reuses the map-id accessors under its own tag; Equals(object) demands
        /// the same runtime type and equal tags, so the two kinds never match for the same maps.
        /// </summary>
        private class MapToMapConnectorKey : OrderedTrackConnectorKey,
                                             IEquatable<MapToMapConnectorKey>
        {
            public NumId FromMapId => FromTrackId;
            public NumId ToMapId => ToTrackId;

            public MapToMapConnectorKey(NumId fromMapId, NumId toMapId)
                : base(fromMapId, toMapId, "mmk") { }

            protected MapToMapConnectorKey(NumId fromTrackId, NumId toTrackId, string tag)
                : base(fromTrackId, toTrackId, tag) { }

            public bool Equals(MapToMapConnectorKey other) { return base.Equals(other); }
        }

        public bool AnyConnectedMarkerIds(NumId fromTrackId, NumId toTrackId)
        {
            // Same key type as GetConnectedMarkerIds, which also indexes a bool under an equal
            // key. The loader reads the captured key rather than its k parameter.
            var key = new GeneticGeneticConnectorKey(fromTrackId, toTrackId);
            return LoadIfNeeded(key,
                                k => PlateDao.AnyConnectedMarkerIds(key.FromTrackId, key.ToTrackId),
                                (k, v) =>
                                {
                                    IndexMisc(k, v);
                                });
        }

        /// <summary>
        /// Wraps the marker id set in a type of its own, so this wrapper, not a bare collection, is
        /// what LoadIfNeeded returns and IndexMisc receives for this key; the indexing callback
        /// allows MarkerIds to be null.
        /// </summary>
        private readonly struct ConnectedMarkerIds
        {
            public readonly ICollection<NumId> MarkerIds;

            public ConnectedMarkerIds(ICollection<NumId> markerIds) { MarkerIds = markerIds; }
        }

        public ICollection<NumId> GetConnectedMarkerIds(NumId fromTrackId, NumId toTrackId)
        {
            // Loads PlateDao's connected marker ids, converted with CastSet<NumId>, then unwraps
            // MarkerIds from the wrapper that LoadIfNeeded returns.
            return LoadIfNeeded(new GeneticGeneticConnectorKey(fromTrackId, toTrackId),
                                key => new ConnectedMarkerIds(PlateDao
                                                                  .GetConnectedMarkerIds(key.FromTrackId,
                                                                                         key.ToTrackId)
                                                                  .CastSet<NumId>()),
                                (key, v) =>
                                {
                                    IndexMisc(key, v);
                                    // Also indexes whether any marker ids exist, false for a null
                                    // or empty set; this is the same value type that
                                    // AnyConnectedMarkerIds loads under an equal key.
                                    IndexMisc(key, v.MarkerIds != null && v.MarkerIds.Count > 0);
                                }).
                   MarkerIds;
        }

        /// <summary>
        /// Shares its key type with GetAnnotToMarkerConnectorsForTracks; only the bool answer is
        /// loaded and indexed here.
        /// </summary>
        public bool AnyAnnotToMarkerConnectorsForTracks(NumId annotTrackId, NumId markerTrackId)
        {
            return LoadIfNeeded(new AnnotGeneticTrackConnectorKey(annotTrackId, markerTrackId),
                                key =>
                                    PlateDao.AnyAnnotToMarkerConnectorsForTracks(key.AnnotTrackId,
                                                                                 key.GeneticTrackId),
                                (key, value) =>
                                {
                                    IndexMisc(key, value);
                                });
        }

        public ICollection<MarkerAnnotLink> GetAnnotToMarkerConnectorsForTracks(NumId annotTrackId,
                                                                                NumId geneticTrackId)
        {
            return LoadIfNeeded(new AnnotGeneticTrackConnectorKey(annotTrackId, geneticTrackId),
                                key => PlateDao.GetAnnotToMarkerConnectorsForTracks(key.AnnotTrackId,
                                                                                    key.GeneticTrackId),
                                (key, value) =>
                                {
                                    IndexMisc(key, value);
                                    // Property pattern: false for a null or empty list, true for
                                    // one or more links, indexed beside the list itself.
                                    IndexMisc(key, value is { Count: > 0 });
                                });
        }

        /// <summary>
        /// Bool counterpart of GetLinkedAnnotsForTracks under the same key type.
        /// </summary>
        public bool AnyLinkedAnnots(NumId fromTrackId, NumId toTrackId)
        {
            return LoadIfNeeded(new AnnotAnnotTrackConnectorKey(fromTrackId, toTrackId),
                                k => PlateDao.AnyLinkedAnnots(k.FromTrackId, k.ToTrackId),
                                (k, v) =>
                                {
                                    IndexMisc(k, v);
                                });
        }

        public AnnotAnnotLinkResult GetLinkedAnnotsForTracks(NumId fromTrackId, NumId toTrackId)
        {
            // Loads through LoadTrackConnectors, whose loader returns null when the two tracks
            // share no connected features; only the result object is indexed, with no bool beside
            // it.
            return LoadIfNeeded(new AnnotAnnotTrackConnectorKey(fromTrackId, toTrackId),
                                key => LoadTrackConnectors(key.FromTrackId, key.ToTrackId),
                                (key, value) =>
                                {
                                    IndexMisc(key, value);
                                });
        }

        /// Returns track ids that are allowed to connect between given maps
        public TrackIdLinkMatrix GetAllowedLinks(NumId fromMapId, NumId toMapId)
        {
            // Looks for a merged matrix under the given map order first, then under the reversed
            // map ids.
            var key = new AvailableLinksKey(fromMapId, toMapId);
            if (DataStore.TryGetValue(key, out TrackIdLinkMatrix cachedList)) return cachedList;
            var keyR = new AvailableLinksKey(toMapId, fromMapId);
            if (DataStore.TryGetValue(keyR, out cachedList)) return cachedList;
            // Asks PlateDao and MultiMapConnectorDao in parallel, both with fromMapId first, and
            // drops null answers; PLINQ does not keep order, which is harmless because merging
            // only ORs cells.
            var loaded = new Func<NumId, NumId, TrackIdLinkMatrix>[]
                             {
                                 PlateDao.GetAllowedLinks,
                                 MultiMapConnectorDao.GetAllowedTrackLinks
                             }.AsParallel().Select(loader => loader(fromMapId, toMapId)).
                               Where(res => res != null).ToList();

            // Neither source had data: null is returned and nothing is passed to IndexByMap.
            if (loaded.Count == 0) return null;
            // Builds the union of all results: a cell is set when any source marks it. For
            // example, PlateDao marking (row 1, column 2) and the connector DAO marking (row 3,
            // column 4) leaves both set; false cells are never written.
            cachedList = new TrackIdLinkMatrix(fromMapId, toMapId);
            foreach (var res in loaded)
            {
                foreach (var cell in res)
                {
                    if (cell.Cell) cachedList.Set(cell.Row, cell.Column, true);
                }
            }

            // Indexed under both map ids with the forward key only; the reversed key is never
            // passed to IndexByMap.
            IndexByMap(fromMapId, key, cachedList);
            IndexByMap(toMapId, key, cachedList);
            return cachedList;
        }

        public IList<TrackRibbonList> GetTrackRibbonConnectors(NumId fromMapId, NumId toMapId)
        {
            var key = new MapToMapConnectorKey(fromMapId, toMapId);
            // On a miss, loads ribbons for the ordered map pair from PlateDao; a null result is
            // returned as is and nothing is stored.
            if (!DataStore.TryGetValue(key, out IList<TrackRibbonList> value))
            {
                value = PlateDao.GetTrackConnectors(key.FromMapId, key.ToMapId);
                if (value != null)
                {
                    foreach (var trackConnectorRibbonList in value)
                    {
                        foreach (var conn in trackConnectorRibbonList.Ribbons)
                        {
                            // Each ribbon connector is also stored on its own under its
                            // TrackConnectorId, before the whole list goes to CacheConnectors with
                            // the key and both map ids.
                            DataStore.Set(conn.TrackConnectorId, conn);
                        }
                    }

                    CacheConnectors(key, value, fromMapId, toMapId);
                }
            }

            return value;
        }

        /// Adds this under both maps <p>Returns whether adding at least to one of the maps succeeded</p>
        public bool IndexBothMaps<TKey, TValue>(TrackLinkPair pair, TKey key, TValue value)
        {
            // Example: Track1 on valid map 7 and Track2 with an invalid id and accession "S" index
            // under map 7 and set "S". Two invalid tracks both in set "S" index under "S" once,
            // but two valid tracks on the same map call IndexByMap twice.
            var anySucceeded = false;
            string setAccession1 = null, setAccession2 = null;
            // IndexByMap sits before || so it runs even after an earlier success; the reverse
            // order would short-circuit and skip indexing.
            if (pair.Track1.MapId.IsValid)
                anySucceeded = IndexByMap(pair.Track1.MapId, key, value) || anySucceeded;
            else setAccession1 = pair.Track1.MapSetAccession;
            if (pair.Track2.MapId.IsValid)
                anySucceeded = IndexByMap(pair.Track2.MapId, key, value) || anySucceeded;
            else setAccession2 = pair.Track2.MapSetAccession;

            // Set accessions are indexed too, and their results count toward anySucceeded.
            // Track2's set is skipped when both accessions are equal.
            if (!string.IsNullOrEmpty(setAccession1))
                anySucceeded = IndexByMapSet(setAccession1, key, value) || anySucceeded;
            if (!string.IsNullOrEmpty(setAccession2) && !Equals(setAccession1, setAccession2))
                anySucceeded = IndexByMapSet(setAccession2, key, value) || anySucceeded;
            return anySucceeded;
        }

        public int CountOrthologConnectors(NumId fromTrackId, NumId toTrackId)
        {
            // Counts annotation-track connectors from fromTrackId to the single target; a null
            // count map or a missing entry for toTrackId yields 0.
            var countMap = MultiMapStore.CountConnectors(fromTrackId,
                                                         new[] { toTrackId },
                                                         TrackType.ANNOT_TRACK);
            return countMap == null || !countMap.TryGetValue(toTrackId, out int count) ? 0 : count;
        }

        public AnnotAnnotLinkResult LoadTrackConnectors(NumId fromTrackId, NumId toTrackId)
        {
            // Both sides are annotation tracks in BP_DU units; a null or empty matrix gives null
            // rather than an empty result.
            var matrix = MultiMapStore
                        .LoadConnectedFeatures(new VarietyLineKey(fromTrackId, TrackType.ANNOT_TRACK,
                                                                  DistanceUnitTypes.BP_DU),
                                               new VarietyLineKey(toTrackId, TrackType.ANNOT_TRACK,
                                                                  DistanceUnitTypes.BP_DU));
            if (matrix == null || matrix.Count == 0)
                return null;

            var allTracks = matrix.GetConnectedPairs();
            // The matrix may hold the pair in the opposite order to the request: when its
            // FromTrackId differs from fromTrackId, the else branch swaps the feature ids, putting
            // the matrix's ToFeatureId in AnnotId1. Every link gets Rank 1.
            IEnumerable<AnnotAnnotLink> links;

            // will not bother about 3-way and n-way connectors
            if (matrix.FromTrackId == fromTrackId)
                links = allTracks.Select(f => new AnnotAnnotLink
                                              {
                                                  AnnotId1 = f.FromFeatureId,
                                                  AnnotId2 = f.ToFeatureId,
                                                  Rank = 1
                                              });
            else
                links = allTracks.Select(f => new AnnotAnnotLink
                                              {
                                                  AnnotId1 = f.ToFeatureId,
                                                  AnnotId2 = f.FromFeatureId,
                                                  Rank = 1
                                              });
            // ToList runs the deferred Select once, so the result holds a concrete list rather
            // than a query over the matrix.
            return new AnnotAnnotLinkResult
                   {
                       FromTrackId = fromTrackId,
                       ToTrackId = toTrackId,
                       LinkedAnnots = links.ToList()
                   };
        }

        /// Loads linked feature coordinates and attempts to store them in the local cache for later reuse
        public IList<PointF> GetLinkedCoords(NumId mapIdX, NumId mapIdY,
                                             string trackNameX, string trackNameY,
                                             bool considerCompressedOrthologs = true)
        {
            // Both track lookups and every DAO call below run inside one request scope when a
            // RequestManager is set.
            using (RequestManager?.BeginRequest())
            {
                var fromTrackInfo = PlateStore.LoadTrackInfo(mapIdX, trackNameX);
                // A track missing from PlateStore on either side ends the call with null before
                // any link data is loaded.
                if (fromTrackInfo == null) return null;
                var toTrackInfo = PlateStore.LoadTrackInfo(mapIdY, trackNameY);
                if (toTrackInfo == null) return null;
                // Compressed ortholog path: taken only when requested, when both tracks have ids
                // and when both types parse as ANNOT_TRACK.
                if (considerCompressedOrthologs
                 && fromTrackInfo.TrackId.HasValue && toTrackInfo.TrackId.HasValue)
                {
                    var fromTrackType = TrackTypeFromString(fromTrackInfo.TrackType);
                    var toTrackType = TrackTypeFromString(toTrackInfo.TrackType);
                    if (fromTrackType == TrackType.ANNOT_TRACK && toTrackType == TrackType.ANNOT_TRACK)
                    {
                        var p = new VarietyLinePair(new VarietyLineKey(fromTrackInfo.TrackId.Value, fromTrackType,
                                                                       DistanceUnitTypes.BP_DU),
                                                    new VarietyLineKey(toTrackInfo.TrackId.Value, toTrackType,
                                                                       DistanceUnitTypes.BP_DU));
                        // Loads compressed connectors for just this pair, passing true when either
                        // line reports IsLegacy.
                        var compTracks = MultiMapStore
                                        .LoadCompressedLineConnectors(new[] { p },
                                                                      p.FromLine.IsLegacy || p.ToLine.IsLegacy);
                        // Any miss here, either no connector for the pair or null coordinates,
                        // falls through to the MapDao queries below instead of returning.
                        if (compTracks != null && compTracks.TryGetValue(p, out var conn))
                        {
                            var pairs
                                = MultiMapStore.LoadConnectedFeatureCoordinatesByGlobalId(p.FromLine, p.ToLine, conn);
                            // Each coordinate pair becomes one point, with the from-track position
                            // as X and the to-track position as Y, cast to float.
                            if (pairs != null)
                                return pairs.Select(f => new PointF((float)f.FromCoordUnits, (float)f.ToCoordUnits)).ToList();
                        }
                    }
                }

                // With both track ids, MapDao is queried by ids and parsed track types; otherwise
                // it falls back to the map ids and track names as given.
                if (fromTrackInfo.TrackId.HasValue && toTrackInfo.TrackId.HasValue)
                {
                    return MapDao.GetLinkedCoords(fromTrackInfo.TrackId.Value, toTrackInfo.TrackId.Value,
                                                  TrackTypeFromString(fromTrackInfo.TrackType),
                                                  TrackTypeFromString(toTrackInfo.TrackType));
                }
                else
                {
                    return MapDao.GetLinkedCoords(mapIdX, mapIdY, trackNameX, trackNameY);
                }
            }
        }

        /// <summary>
        /// Base of every pair key here: equality, hashing and ToKeyString use the smaller and
        /// larger id plus Tag, so (5, 3) and (3, 5) with the same tag are equal, while FromTrackId
        /// and ToTrackId keep the caller's order.
        /// </summary>
        private abstract class OrderedTrackConnectorKey : IItemKey, IEquatable<OrderedTrackConnectorKey>
        {
            public readonly NumId FromTrackId;

            public readonly string Tag;
            public readonly NumId ToTrackId;

            public NumId MinTrackId
            {
                // Compares the raw Value; on a tie Min returns FromTrackId and Max returns
                // ToTrackId, which then hold equal values.
                get { return FromTrackId.Value > ToTrackId.Value ? ToTrackId : FromTrackId; }
            }

            public NumId MaxTrackId
            {
                get { return FromTrackId.Value <= ToTrackId.Value ? ToTrackId : FromTrackId; }
            }

            protected OrderedTrackConnectorKey(NumId fromTrackId, NumId toTrackId, string tag)
            {
                FromTrackId = fromTrackId;
                ToTrackId = toTrackId;
                Tag = tag;
            }

            /// <summary>
            /// Joins Tag, the smaller id and the larger id, so both id orders produce one string.
            /// </summary>
            public string ToKeyString() { return Tag + "_" + MinTrackId + "x" + MaxTrackId; }

            public bool Equals(OrderedTrackConnectorKey other)
            {
                if (other == null) return false;
                if (ReferenceEquals(this, other)) return true;
                return MinTrackId.Equals(other.MinTrackId) && MaxTrackId.Equals(other.MaxTrackId) &&
                       string.Equals(Tag, other.Tag);
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (ReferenceEquals(this, obj)) return true;
                // Requires the exact same runtime type, so a MapToMapConnectorKey never equals an
                // AvailableLinksKey even before tags are compared.
                return obj.GetType() == GetType() && Equals((OrderedTrackConnectorKey)obj);
            }

            /// <summary>
            /// Hashes Min, Max and Tag, the same fields Equals compares, so equal keys hash alike;
            /// a null Tag counts as 0.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = MinTrackId.GetHashCode();
                    hashCode = (hashCode * 397) ^ MaxTrackId.GetHashCode();
                    hashCode = (hashCode * 397) ^ (Tag != null ? Tag.GetHashCode() : 0);
                    return hashCode;
                }
            }
        }

        private sealed class GeneticGeneticConnectorKey : OrderedTrackConnectorKey,
                                                          IEquatable<GeneticGeneticConnectorKey>
        {
            public GeneticGeneticConnectorKey(NumId fromTrackId, NumId toTrackId)
                : base(fromTrackId, toTrackId, "ggtk") { }

            public bool Equals(GeneticGeneticConnectorKey other) { return base.Equals(other); }
        }

        /// <summary>
        /// Tagged "agmk", distinct from the "agtk" annotation-genetic track key, so the two never
        /// share entries.
        /// </summary>
        private sealed class AnnotGeneticConnectorKey : OrderedTrackConnectorKey,
                                                        IEquatable<AnnotGeneticConnectorKey>
        {
            public AnnotGeneticConnectorKey(NumId fromTrackId, NumId toTrackId)
                : base(fromTrackId, toTrackId, "agmk") { }

            public bool Equals(AnnotGeneticConnectorKey other) { return base.Equals(other); }
        }

        /// <summary>
        /// Map-pair key tagged "link" for allowed track link matrices, kept apart from "mmk" ribbon
        /// keys for the same maps.
        /// </summary>
        private sealed class AvailableLinksKey : MapToMapConnectorKey, IEquatable<AvailableLinksKey>
        {
            public AvailableLinksKey(NumId fromMapId, NumId toMapId)
                : base(fromMapId, toMapId, "link") { }

            public bool Equals(AvailableLinksKey other) { return base.Equals(other); }
        }
    }
}
