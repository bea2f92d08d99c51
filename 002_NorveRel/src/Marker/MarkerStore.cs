/*
 * Serves marker data for tracks, markers and mappings from a shared cache, calling the marker and
 * track DAOs only for parts not already cached. Pass-through queries go straight to the track DAO.
 * The lookup methods first check DataStore, then load what is missing and store it through
 * IndexByMap when a map id is known, or IndexMisc otherwise. Several calls accept a mapping id in
 * place of a marker id and resolve it through GetMarkerId first. The private key structs give each
 * kind of cached entry its own equality and key string, and CachedMarkerDetails lets a marker name
 * known to be absent be stored as a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.DataStore;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Qualifier;
using NorveRel.Tracks;
using JetBrains.Annotations;
using static NorveRel.CommonModels.MarkerLoadInfo;

namespace NorveRel.Marker
{
    [UsedImplicitly]
    public class MarkerStore : CacheBackedStore
    {
        [UsedImplicitly]
        public IMarkerDao MarkerDao { get; set; }

        [UsedImplicitly]
        public ITrackDao TrackDao { get; set; }

        /// <summary>
        /// Supplies the qualifier links attached to qualifier models and to location details.
        /// </summary>
        public PropertyStore PropertyStore { get; set; }

        public IList<string> GetMarkerQualifierValues(NumId trackId, string qualifier)
        {
            return TrackDao.GetMarkerQualifierValues(trackId, qualifier);
        }

        public IList<string> GetMappingQualifierValues(NumId trackId, string qualifier)
        {
            return TrackDao.GetMappingQualifierValues(trackId, qualifier);
        }

        /// <summary>
        /// Returns the cached marker info for a track, loading only those requested parts that
        /// appear in the bits reported by the cached object's GetLoadOptions. When the cache has no
        /// entry, a freshly initialised object stands in, and its load options decide what is
        /// fetched. The DAO result is merged into the cached object rather than replacing it. The
        /// object is then indexed under the track's map when DataStore holds a TrackInfo with a
        /// valid MapId, or as a miscellaneous entry otherwise.
        /// </summary>
        public TrackMarkerInfo GetTrackMarkerInfo(NumId trackId, TrackMarkerInfoOptions options = TrackMarkerInfoOptions.All)
        {
            TrackMarkerInfo cachedTrackMarkerInfo;
            if (!DataStore.TryGetValue(trackId, out cachedTrackMarkerInfo))
            {
                cachedTrackMarkerInfo = new TrackMarkerInfo().Init();
            }

            var loadOptions = cachedTrackMarkerInfo.GetLoadOptions() & options;

            // When no requested bit is left, the cached object already covers the request, so no
            // DAO call is made.
            if (loadOptions == 0)
            {
                return cachedTrackMarkerInfo;
            }

            var daoMarkerInfo = MarkerDao.GetTrackMarkerInfo(trackId, loadOptions);
            cachedTrackMarkerInfo.Merge(daoMarkerInfo);
            var trackInfo = DataStore.Get<TrackInfo>(trackId);

            if (trackInfo != null && trackInfo.MapId.IsValid)
            {
                IndexByMap(trackInfo.MapId, trackId, cachedTrackMarkerInfo);
            }
            else
            {
                IndexMisc(trackId, cachedTrackMarkerInfo);
            }

            return cachedTrackMarkerInfo;
        }

        public IList<NumId> QueryMarkers(NumId trackId, 
            ICollection<string> markerNames, 
            IEnumerable<string> markerTypes, 
            IEnumerable<NumId> sourceOrganism, 
            IEnumerable<KeyValuePair<string, List<String>>> qualifiers,
            IEnumerable<KeyValuePair<string, List<String>>> mappingQualifiers,
            IList<string> markerSources,
            bool isBp)
        {
            return TrackDao.QueryMarkers(trackId, markerNames, markerTypes, sourceOrganism, qualifiers, mappingQualifiers,  
            markerSources, isBp);
        }

        /// <summary>
        /// An invalid mapping id returns INVALID_ID without touching the cache or the DAO.
        /// Otherwise the marker id comes from LoadIfNeeded keyed by the mapping id, with the DAO as
        /// the loader.
        /// </summary>
        public NumId GetMarkerId(NumId mappingId)
        {
            //Mapping ID is required for this function
            if (!mappingId.IsValid)
            {
                return NumId.INVALID_ID;
            }
            return LoadIfNeeded(mappingId, 
                key => MarkerDao.GetMarkerId(key));
        }

        /// <summary>
        /// Fills a clone of the given details with the parts named in markerLoadInfo. Each part is
        /// taken from the cache when present, and its bit is then cleared; only the bits still set
        /// are loaded. The input object is not filled, except that a resolved marker id is written
        /// back to it. Whenever the ids cannot be resolved or nothing is left to load, the clone is
        /// returned as filled so far.
        /// </summary>
        public MarkerDetails PopulateMarkerDetails(MarkerDetails markerDetails,
            MarkerLoadInfo markerLoadInfo = All)
        {
            var populatedMarkerDetails = (MarkerDetails)markerDetails.Clone();
            if (markerLoadInfo == None)
            {
                return populatedMarkerDetails;
            }

            // Without a marker id, one is resolved from the mapping id; if neither gives a valid
            // id, the clone is returned with nothing loaded.
            if (!markerDetails.MarkerId.IsValid)
            {
                if (!markerDetails.MappingId.IsValid)
                {
                    return populatedMarkerDetails;
                }

                markerDetails.MarkerId = GetMarkerId(markerDetails.MappingId);
                if (!markerDetails.MarkerId.IsValid)
                {
                    return populatedMarkerDetails;
                }
            }

            // Mapping details are matched by mapping id, so without a valid one that part is
            // dropped from the request.
            if (!markerDetails.MappingId.IsValid)
            {
                markerLoadInfo &= ~MappingDetails;
            }

            //Check cache for names
            MarkerNamesKey markerNamesKey = new MarkerNamesKey(markerDetails.MarkerId);
            string foundMarkerNames;
            if ((markerLoadInfo & MarkerNames) > 0 && DataStore.TryGetValue(markerNamesKey, out foundMarkerNames))
            {
                populatedMarkerDetails.Names = foundMarkerNames;
                markerLoadInfo &= ~MarkerNames;
            }

            //Check cache for qualifiers
            var markerQualifiersKey = new MarkerQualifiersKey(markerDetails.MarkerId);
            // The clone's qualifier model is first reset to an empty model, so a request without
            // MarkerQualifiers returns an empty model rather than the input's.
            populatedMarkerDetails.MarkerQualifierModel = new QualifierFormattingModel();
            QualifierFormattingModel foundQualifierModel;
            if ((markerLoadInfo & MarkerQualifiers) > 0 &&
                DataStore.TryGetValue(markerQualifiersKey, out foundQualifierModel))
            {
                populatedMarkerDetails.MarkerQualifierModel = foundQualifierModel;
                markerLoadInfo &= ~MarkerQualifiers;
            }

            //Check cache for basic details
            MarkerBasicDetails cachedBasicDetails;
            // Basic details are looked up using the input's BasicDetails object itself as the key,
            // which matches how they are stored further down.
            if ((markerLoadInfo & BasicDetails) > 0 &&
                DataStore.TryGetValue(
                    markerDetails.BasicDetails,
                    out cachedBasicDetails))
            {
                populatedMarkerDetails.BasicDetails = cachedBasicDetails;
                markerLoadInfo &= ~BasicDetails;
            }

            //Check cache for mapping locations
            if (markerDetails.MarkerId.IsValid 
                && markerDetails.MappingId.IsValid 
                && (markerLoadInfo & MappingDetails) > 0)
                {
                    MarkerLocationInfo cachedMarkerLocations;
                    // Mapping details are read from the MarkerLocationInfo cached under the marker
                    // id. The bit is cleared only when a location with this mapping id is found;
                    // otherwise the details are loaded below.
                    if (DataStore.TryGetValue(markerDetails.MarkerId, out cachedMarkerLocations)
                        && cachedMarkerLocations.MarkerLocations != null)
                    {
                        var cachedMarkerMappingDetails = GetMarkerMappingDetailsFromLocations(
                            markerDetails.MappingId,
                            markerDetails.MarkerId,
                            cachedMarkerLocations.MarkerLocations);

                        if (cachedMarkerMappingDetails.MappingId.IsValid)
                        {
                            markerLoadInfo &= ~MappingDetails;
                            populatedMarkerDetails.MappingDetails = cachedMarkerMappingDetails;
                        }
                    }
                }

            // Every requested part came from the cache, so the DAO is not called.
            if (markerLoadInfo == None)
            {
                return populatedMarkerDetails;
            }

            // MappingDetails is masked out of the DAO request because it is built from the
            // separately loaded location info further down. A null DAO result returns only what
            // the cache supplied.
            var freshMarkerDetails = MarkerDao.PopulateMarkerDetails(markerDetails, markerLoadInfo & ~MappingDetails);
            if (freshMarkerDetails == null)
            {
                return populatedMarkerDetails;
            }
            
            //Cache marker names
            if ((markerLoadInfo & MarkerNames) > 0)
            {
                DataStore.Set(markerNamesKey, freshMarkerDetails.Names);
                populatedMarkerDetails.Names = freshMarkerDetails.Names;
            }
            
            //Cache marker qualifiers
            if ((markerLoadInfo & MarkerQualifiers) > 0 && freshMarkerDetails.MarkerQualifierModel != null)
            {
                // Before caching, the qualifier model gets its links from PropertyStore for its
                // map set, organism and genome version, so later cache hits already carry them.
                var qualifierConfigKey = new OrganismConfigKey(freshMarkerDetails.MarkerQualifierModel.MapSetId,
                    freshMarkerDetails.MarkerQualifierModel.OrganismId,
                    freshMarkerDetails.MarkerQualifierModel.GenomeVersion);
                freshMarkerDetails.MarkerQualifierModel.QualifierLinks = PropertyStore.GetQualifiersLinks(qualifierConfigKey);
                DataStore.Set(markerQualifiersKey, freshMarkerDetails.MarkerQualifierModel);
                populatedMarkerDetails.MarkerQualifierModel = freshMarkerDetails.MarkerQualifierModel;
            }
            
            //Cache marker basic details
            if ((markerLoadInfo & BasicDetails) > 0)
            {
                // Basic details are stored under the marker's map with the object as both key and
                // value. The primary name is indexed by marker id and, when valid, also by mapping
                // id.
                IndexByMap(freshMarkerDetails.MapId, 
                    freshMarkerDetails.BasicDetails, freshMarkerDetails.BasicDetails);
                
                IndexMisc(new MarkerPrimaryNameKey(freshMarkerDetails.MarkerId), 
                    freshMarkerDetails.PrimaryName);

                if (freshMarkerDetails.MappingId.IsValid)
                {
                    IndexMisc(new MappingPrimaryNameKey(freshMarkerDetails.MappingId), 
                        freshMarkerDetails.PrimaryName);
                }

                populatedMarkerDetails.BasicDetails = freshMarkerDetails.BasicDetails;
            }
            
            //Locations are now stored in the MarkerLocationInfo, so just get it and extract what we need
            if ((markerLoadInfo & MappingDetails) > 0)
            {
                // The full location info is loaded and cached under the marker id, the same key
                // the cache check above reads. The entry for this mapping id is then extracted; a
                // null location list gives empty mapping details.
                var markerLocationInfo=MarkerDao.GetMarkerLocationInfo(markerDetails.MarkerId);
                IndexMisc(freshMarkerDetails.MarkerId, markerLocationInfo);
                populatedMarkerDetails.MappingDetails = 
                    GetMarkerMappingDetailsFromLocations(
                        markerDetails.MappingId, 
                        markerDetails.MarkerId,
                        markerLocationInfo.MarkerLocations?.ToList());
            }

            return populatedMarkerDetails;
        }

        /// <summary>
        /// Returns one qualifier-link list per distinct organism config key among the locations,
        /// fetching each key from PropertyStore only once. Null or empty input returns null, not an
        /// empty dictionary.
        /// </summary>
        public IDictionary<OrganismConfigKey, IList<OrganismConfigRow>>
            GetQualifierLinksList(IList<MarkerLocationBase> locations)
        {
            if (locations == null || locations.Count <= 0)
            {
                return null;
            }
            var result=new Dictionary<OrganismConfigKey, IList<OrganismConfigRow>>();
            foreach (var markerLocationBase in locations)
            {
                var key = markerLocationBase.GetOrganismConfigKey();
                if (!result.ContainsKey(key))
                {
                    result[key] = PropertyStore.GetQualifiersLinks(key);
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves the marker id from the mapping id when only the latter is valid, then loads the
        /// location info through LoadIfNeeded keyed by marker id. The info is returned together
        /// with qualifier links for its locations.
        /// </summary>
        public MarkerLocationDetails GetMarkerLocationInfo(NumId markerId, NumId mappingId)
        {
            if (mappingId.IsValid && !markerId.IsValid)
            {
                markerId = GetMarkerId(mappingId);
            }

            var cachedLocationInfo = 
                LoadIfNeeded(markerId, key => MarkerDao.GetMarkerLocationInfo(markerId));

            //This probably shouldn't have to be checked, but if for some reason locations weren't loaded
            //we want to preventnulls
            if (cachedLocationInfo.MappingQualifiers == null)
            {
                cachedLocationInfo.MappingQualifiers = new List<MappingQualifier>();
            }
            if (cachedLocationInfo.MarkerLocations == null)
            {
                cachedLocationInfo.MarkerLocations = new List<MarkerLocation>();
            }

            // The location list is non-null at this point, so an empty list yields a null
            // QualifierLinksList.
            return new MarkerLocationDetails
            {
                Info = cachedLocationInfo,
                QualifierLinksList = GetQualifierLinksList(new List<MarkerLocationBase>(cachedLocationInfo.MarkerLocations))
            };
        }

        /// <summary>
        /// Uses the same id resolution and LoadIfNeeded pattern as GetMarkerLocationInfo, keyed by
        /// the marker id.
        /// </summary>
        public IList<RelatedAnnotation> GetRelatedAnnotations(NumId markerId, NumId mappingId)
        {
            if (mappingId.IsValid && !markerId.IsValid)
            {
                markerId = GetMarkerId(mappingId);
            }

            return LoadIfNeeded(markerId, 
                key => MarkerDao.GetRelatedAnnotations(markerId));
        }

        /// <summary>
        /// Loads marker sequences the same way, keyed by the resolved marker id.
        /// </summary>
        public IList<MarkerSequence> GetMarkerSequences(NumId markerId, NumId mappingId)
        {
            if (mappingId.IsValid && !markerId.IsValid)
            {
                markerId = GetMarkerId(mappingId);
            }

            return LoadIfNeeded(markerId, 
                key => MarkerDao.GetMarkerSequences(markerId));
        }

        /// <summary>
        /// Looks up details for each name, answering from the cache first and fetching all
        /// remaining names in one DAO call. The cache holds a CachedMarkerDetails per name, map and
        /// source organism, with null details for names known not to exist, so those names are
        /// neither returned nor queried again. Example: for names a, b and c, where a is cached
        /// with details, b is cached as null and c is uncached, the DAO is queried for c only. If
        /// the DAO returns nothing for c, c is cached as null and the result holds only a.
        /// </summary>
        public IDictionary<string, MarkerDetails> GetMarkersByName(
            IEnumerable<string> names, 
            NumId mapId,
            NumId sourceOrganismId, 
            MarkerLoadInfo infoToLoad = All)
        {
            var result = new Dictionary<string, MarkerDetails>();
            // Names still to fetch. Each name answered by the cache, including names cached as
            // absent, is removed from this set.
            var set = new HashSet<string>(names);

            foreach (var markerName in names)
            {
                // A repeated name already in the result is skipped. A repeated name cached as
                // absent is looked up again, with the same outcome.
                if (result.ContainsKey(markerName))
                {
                    continue;
                }

                CachedMarkerDetails cachedDetails;

                if (!DataStore.TryGetValue(new MarkerNameKey(markerName, mapId, sourceOrganismId), out cachedDetails))
                {
                    continue;
                }

                var details = cachedDetails.MarkerDetails;
                // can contain non-only non-existing markers
                if (details != null)
                {
                    // PopulateMarkerDetails adds the requested parts to a clone, so the returned
                    // object is not the cached one.
                    details = PopulateMarkerDetails(details, infoToLoad);
                    result.Add(markerName, details);
                }

                set.Remove(markerName);
            }

            var freshMap = set.Any()
                ? MarkerDao.FindMarkersByName(set.ToList(), false, mapId,
                    sourceOrganismId, true, infoToLoad)
                : new Dictionary<string, MarkerDetails>();

            foreach (var keyValuePair in freshMap)
            {
                var name = keyValuePair.Key;
                var details = keyValuePair.Value;
                if (details != null)
                {
                    // Fresh details take the caller's map and source organism when those ids are
                    // valid, before being returned and cached.
                    if (mapId.IsValid)
                    {
                        details.MapId = mapId;
                    }

                    if (sourceOrganismId.IsValid)
                    {
                        details.SourceOrganismId = sourceOrganismId;
                    }

                    result.Add(name, details);
                }

                // Each name the DAO returned is cached, even when its details are null, and is
                // removed from the set.
                IndexByMap(mapId, new MarkerNameKey(name, mapId, sourceOrganismId), new CachedMarkerDetails(details));
                set.Remove(name);
            }

            // Names the DAO did not return at all are cached as absent, so later calls skip the
            // DAO for them.
            foreach (var markerName in set)
            {
                IndexByMap(mapId, new MarkerNameKey(markerName, mapId, sourceOrganismId), new CachedMarkerDetails(null));
            }

            return result;
        }

        /// <summary>
        /// Picks the location whose mapping id matches and copies its positions, score and map
        /// fields. A null or empty list, or no match, gives a new empty details object; the cache
        /// check in PopulateMarkerDetails accepts a result only when its MappingId is valid.
        /// </summary>
        private static MarkerMappingDetails GetMarkerMappingDetailsFromLocations(
            NumId mappingId,
            NumId markerId,
            ICollection<MarkerLocation> markerLocations)
        {
            if (markerLocations == null || markerLocations.Count == 0)
            {
                return new MarkerMappingDetails();
            }

            var mappingDetails = markerLocations.FirstOrDefault(ml => ml.MappingId == mappingId);
            if (mappingDetails != null)
            {
                return new MarkerMappingDetails
                {
                    MappingId = mappingId,
                    MarkerId = markerId,
                    EndPos = mappingDetails.EndPos,
                    StartPos = mappingDetails.StartPos,
                    Score = mappingDetails.Score,
                    MapId = mappingDetails.MapId,
                    MapSetName = mappingDetails.MapSetName,
                    MapName = mappingDetails.MapName,
                    MapOrganism = mappingDetails.Organism
                };
            }

            return new MarkerMappingDetails();
        }


        private struct MappingMarkerInfo
        {
            public readonly NumId MarkerId;

            public MappingMarkerInfo(NumId markerId)
            {
                MarkerId = markerId;
            }
        }

        /// <summary>
        /// Cache key for a marker's names. Equality uses only the marker id, while the hash and key
        /// string include a prefix naming the kind of entry.
        /// </summary>
        private struct MarkerNamesKey : IItemKey, IEquatable<MarkerNamesKey>
        {
            private const string MARKER_NAMES_KEY_BASE = "MarkerNames_";
            public readonly NumId MarkerId;

            public MarkerNamesKey(NumId markerId)
            {
                MarkerId = markerId;
            }

            public bool Equals(MarkerNamesKey other)
            {
                return MarkerId.Equals(other.MarkerId);
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                return obj is MarkerNamesKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                return (MARKER_NAMES_KEY_BASE + MarkerId).GetHashCode();
            }

            public string ToKeyString()
            {
                return $"{MARKER_NAMES_KEY_BASE}{MarkerId}";
            }
        }

        /// <summary>
        /// Cache key for a marker's qualifier model, built the same way as MarkerNamesKey but with
        /// its own prefix.
        /// </summary>
        private struct MarkerQualifiersKey : IItemKey, IEquatable<MarkerQualifiersKey>
        {
            private const string MARKER_QUALIFIERS_KEY_BASE = "MarkerQualifiers_";
            public readonly NumId MarkerId;

            public MarkerQualifiersKey(NumId markerId)
            {
                MarkerId = markerId;
            }

            public bool Equals(MarkerQualifiersKey other)
            {
                return MarkerId.Equals(other.MarkerId);
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                return obj is MarkerQualifiersKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                return (MARKER_QUALIFIERS_KEY_BASE + MarkerId).GetHashCode();
            }

            public string ToKeyString()
            {
                return $"{MARKER_QUALIFIERS_KEY_BASE}{MarkerId}";
            }
        }

        /// <summary>
        /// Cache key for a name lookup within one map and source organism. All three parts take
        /// part in equality, and the hash mixes them with the multiplier 397. Names use plain
        /// string equality, so names differing only in case give different keys.
        /// </summary>
        private struct MarkerNameKey : IItemKey, IEquatable<MarkerNameKey>
        {
            private const string MARKER_NAME_KEY_BASE = "MarkerNameKey_";

            public readonly string MarkerName;
            public readonly NumId MapId;
            public readonly NumId SourceOrganismId;

            public MarkerNameKey(string markerName, NumId mapId, NumId sourceOrganismId)
            {
                MarkerName = markerName;
                MapId = mapId;
                SourceOrganismId = sourceOrganismId;
            }

            public bool Equals(MarkerNameKey other)
            {
                return Equals(MarkerName, other.MarkerName)
                       && Equals(MapId, other.MapId)
                       && Equals(SourceOrganismId, other.SourceOrganismId);
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                return obj is MarkerNameKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                return 
                    ((MARKER_NAME_KEY_BASE + MarkerName).GetHashCode() * 397 ^ 
                    MapId.GetHashCode()) * 397 ^
                    SourceOrganismId.GetHashCode();
            }

            public string ToKeyString()
            {
                return MARKER_NAME_KEY_BASE + MarkerName + "map:" + MapId + "org:" + SourceOrganismId;
            }
        }

        /// <summary>
        /// Wraps details that may be null, so a successful cache lookup can still say the marker
        /// does not exist, as distinct from there being no entry at all.
        /// </summary>
        private struct CachedMarkerDetails
        {
            public readonly MarkerDetails MarkerDetails;

            public CachedMarkerDetails(MarkerDetails markerDetails)
            {
                MarkerDetails = markerDetails;
            }
        }
    }

    /// <summary>
    /// Key for a marker's primary name, indexed in PopulateMarkerDetails. Its hash comes from the
    /// key string, "mpn:" followed by the marker id.
    /// </summary>
    public struct MarkerPrimaryNameKey : IItemKey, IEquatable<MarkerPrimaryNameKey>
    {
        public readonly NumId MarkerId;

        public MarkerPrimaryNameKey(NumId markerId)
        {
            MarkerId = markerId;
        }

        public bool Equals(MarkerPrimaryNameKey other)
        {
            return MarkerId.Equals(other.MarkerId);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is MarkerPrimaryNameKey && Equals((MarkerPrimaryNameKey) obj);
        }

        public override int GetHashCode()
        {
            return ToKeyString().GetHashCode();
        }

        public string ToKeyString()
        {
            return "mpn:" + MarkerId;
        }
    }

    /// <summary>
    /// Key for a mapping's primary name. Unlike MarkerPrimaryNameKey, its hash is the mapping id's
    /// own hash, while its key string carries the "mapping_" prefix.
    /// </summary>
    public struct MappingPrimaryNameKey : IItemKey, IEquatable<MappingPrimaryNameKey>
    {
        public readonly NumId MappingId;

        public MappingPrimaryNameKey(NumId mappingId)
        {
            MappingId = mappingId;
        }

        public bool Equals(MappingPrimaryNameKey other)
        {
            return MappingId.Equals(other.MappingId);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is MappingPrimaryNameKey && Equals((MappingPrimaryNameKey) obj);
        }

        public override int GetHashCode()
        {
            return MappingId.GetHashCode();
        }

        public string ToKeyString()
        {
            return "mapping_" + MappingId;
        }
    }
}
