/*
 * Caches map and plate data in front of several DAOs: map metadata, per-map track lists, group
 * metadata, high-resolution track data, synteny, annotation blocks and similar lookups.
 * RefinePlateData is the central path. GetCachedData copies whatever the cache already holds into
 * a cloned PlateData and returns flags for what is still missing. Only the missing required items
 * are fetched from PlateDao; the results are then compressed or decompressed and filed back into
 * the cache as AutoCacheItems allows, with high-res tracks going to disk or memory. The other
 * loaders pair a private key struct with LoadIfNeeded and file results by map, by map set or as
 * misc entries. The DAO and cache properties must be assigned before the methods that use them are
 * called, because the code dereferences them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Annot;
using NorveRel.Bed;
using NorveRel.CommonModels;
using NorveRel.Common;
using NorveRel.DataStore;
using NorveRel.MultiMap;
using NorveRel.Synteny;
using NorveRel.Tree;
using Qualara.Cache.Object;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Threading;
using JetBrains.Annotations;

namespace NorveRel.Plate
{
    /// <summary>
    /// Cache-backed store for plate data, map and track metadata
    /// </summary>
    public class PlateStore : CacheBackedStore
    {
        /// <summary>
        /// Key under which a map's track list is filed a second time, next to the plain map-id
        /// entry; its key string is just the map id.
        /// </summary>
        private class LoadTrackInfoForMapKey : IItemKey
        {
            public NumId MapId { get; }

            public LoadTrackInfoForMapKey(NumId mapId)
            {
                MapId = mapId;
            }

            public string ToKeyString()
            {
                return MapId.ToString();
            }
        }

        /// <summary>
        /// Key for a map set's chromosome-map list. GetMapsForMapSet and GetChromosomeMaps both
        /// store the list under this key, and its key string is the map set id.
        /// </summary>
        private struct ChromMapsKey : IItemKey, IEquatable<ChromMapsKey>
        {
            public readonly NumId MapSetId;

            public ChromMapsKey(NumId mapSetId)
            {
                MapSetId = mapSetId;
            }

            #region MapSetId Equals and GetHashCode implementation

            public override bool Equals(object other)
            {
                if (other == null) 
                    return false;

                if (!(other is ChromMapsKey)) 
                    return false;

                return Equals((ChromMapsKey) other);
            }

            public override int GetHashCode()
            {
                return MapSetId.GetHashCode();
            }

            #endregion
            
            public bool Equals(ChromMapsKey other)
            {
                return MapSetId.Equals(other.MapSetId);
            }

            public string ToKeyString()
            {
                return MapSetId.ToString();
            }
        }

        /// <summary>
        /// Key for one track's whole-track high-res data. The same key is used for the in-memory
        /// entry and, through CacheDataStore.KeyToString, for the disk-cache entry, so both lookups
        /// need the same track id.
        /// </summary>
        private struct HighResDataKey : IItemKey, IEquatable<HighResDataKey>
        {
            private readonly NumId trackId;

            public HighResDataKey(NumId trackId)
            {
                this.trackId = trackId;
            }

            public bool Equals(HighResDataKey other)
            {
                return trackId.Equals(other.trackId);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is HighResDataKey && Equals((HighResDataKey) obj);
            }

            public override int GetHashCode()
            {
                return trackId.GetHashCode();
            }

            public string ToKeyString()
            {
                // The prefix keeps these strings apart from keys that are plain track ids.
                return "highResTrack:" + trackId;
            }

            public override string ToString()
            {
                return ToKeyString();
            }
        }

        /// <summary>
        /// Key for a protein-name lookup within one map set, built from the set id and the list of
        /// names.
        /// </summary>
        private struct RetrieveProteinNameKey : IItemKey, IEquatable<RetrieveProteinNameKey>
        {
            public readonly IList<string> ProteinNames;
            public readonly NumId MapSetId;

            public RetrieveProteinNameKey(NumId mapSetId, IList<string> proteinNames)
            {
                MapSetId = mapSetId;
                ProteinNames = proteinNames;
            }

            public string ToKeyString()
            {
                // Joins the names with no separator, e.g. set 7 with ["AB","C"] gives "7_ABC", the
                // same string as ["A","BC"]. An empty name list makes Aggregate throw
                // InvalidOperationException.
                return MapSetId + "_" + ProteinNames.Aggregate((s1, s2) => s1 + s2);
            }

            public bool Equals(RetrieveProteinNameKey other)
            {
                return ToString().Equals(other.ToString());
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is RetrieveProteinNameKey && Equals((RetrieveProteinNameKey) obj);
            }

            public override int GetHashCode()
            {
                return ToString().GetHashCode();
            }
        }

        /// <summary>
        /// Key for synteny from one genome DNA to one target organism. The order of the two ids
        /// matters: swapping them gives a different key string and a different hash.
        /// </summary>
        private struct SyntenyKey : IItemKey, IEquatable<SyntenyKey>
        {
            public readonly NumId GenomeDnaId;
            public readonly NumId TargetOrganismId;

            public SyntenyKey(NumId genomeDnaId, NumId targetOrganismId)
            {
                GenomeDnaId = genomeDnaId;
                TargetOrganismId = targetOrganismId;
            }

            public string ToKeyString()
            {
                return GenomeDnaId + "->" + TargetOrganismId;
            }

            public bool Equals(SyntenyKey other)
            {
                return GenomeDnaId.Equals(other.GenomeDnaId) && TargetOrganismId.Equals(other.TargetOrganismId);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is SyntenyKey && Equals((SyntenyKey) obj);
            }

            public override int GetHashCode()
            {
                return (GenomeDnaId.GetHashCode() * 397) ^ TargetOrganismId.GetHashCode();
            }
        }

        /// <summary>
        /// Key for one track's synteny ribbons. The range is part of equality and the hash, but the
        /// key string holds only its left end, or nothing after the colon when the range is null.
        /// </summary>
        private struct SyntenyItemKey : IItemKey, IEquatable<SyntenyItemKey>
        {
            private readonly NumId trackId;
            private readonly Interval nucRange;

            public SyntenyItemKey(NumId trackId, [CanBeNull] Interval nucRange)
            {
                this.trackId = trackId;
                this.nucRange = nucRange;
            }

            public bool Equals(SyntenyItemKey other)
            {
                return trackId.Equals(other.trackId) && Equals(nucRange, other.nucRange);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is SyntenyItemKey && Equals((SyntenyItemKey) obj);
            }

            public override int GetHashCode()
            {
                return (trackId.GetHashCode()*397) ^ (nucRange?.GetHashCode() ?? 0);
            }

            public string ToKeyString()
            {
                return trackId + ":" + nucRange?.Left;
            }
        }

        /// <summary>
        /// Key with no fields. Every instance is equal to every other, so the cDNA method table has
        /// exactly one cache slot.
        /// </summary>
        private struct CdnaMethodsKey : IItemKey, IEquatable<CdnaMethodsKey>
        {
            public string ToKeyString()
            {
                return typeof (CdnaMethodsKey).ToString();
            }

            public bool Equals(CdnaMethodsKey other)
            {
                return true;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is CdnaMethodsKey && Equals((CdnaMethodsKey) obj);
            }

            public override int GetHashCode()
            {
                return typeof (CdnaMethodsKey).GetHashCode();
            }
        }

        /// <summary>
        /// Key for one block of annotation labels, identified by genome DNA, method, track and
        /// nucleotide range.
        /// </summary>
        private struct AnnotLabelDetailsKey : IItemKey, IEquatable<AnnotLabelDetailsKey>
        {
            public readonly NumId GenomeDnaId;
            [NotNull] public readonly Interval NucRange;
            [NotNull] public readonly string Method;
            public readonly NumId TrackId;

            public AnnotLabelDetailsKey(NumId genomeDnaId, string method, Interval nucRange,
                NumId trackId)
            {
                GenomeDnaId = genomeDnaId;
                Method = method;
                NucRange = nucRange;
                TrackId = trackId;
            }

            public string ToKeyString()
            {
                // Gives, for example, "aldk:{dna}:{method}:{track}:100..200" for a range of 100 to
                // 200.
                return string.Format("aldk:{0}:{1}:{2}:{3}..{4}", GenomeDnaId, Method, TrackId, NucRange.Left,
                    NucRange.Right);
            }

            public bool Equals(AnnotLabelDetailsKey other)
            {
                return GenomeDnaId.Equals(other.GenomeDnaId) && NucRange.Equals(other.NucRange) &&
                       string.Equals(Method, other.Method);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                return obj is AnnotLabelDetailsKey && Equals((AnnotLabelDetailsKey) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = GenomeDnaId.GetHashCode();
                    // The factor 397 spreads the field hashes before the XOR. unchecked lets the
                    // multiplication wrap around instead of throwing on overflow.
                    hashCode = (hashCode*397) ^ NucRange.GetHashCode();
                    hashCode = (hashCode*397) ^ Method.GetHashCode();
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Key for a track's ortholog counts, with the compressed and uncompressed forms kept as
        /// separate entries.
        /// </summary>
        private struct OrthologCountKey : IItemKey, IEquatable<OrthologCountKey>
        {
            public readonly NumId TrackId;
            public readonly bool Compressed;

            public OrthologCountKey(NumId trackId, bool compressed)
            {
                TrackId = trackId;
                Compressed = compressed;
            }

            public string ToKeyString()
            {
                // For example, a compressed count for a track whose id prints as 5 gives
                // "OrTC:5/T".
                return "OrTC:" + TrackId + "/" + (Compressed ? 'T' : 'F');
            }

            public override string ToString()
            {
                return ToKeyString();
            }

            public bool Equals(OrthologCountKey other)
            {
                return TrackId.Equals(other.TrackId) && Compressed == other.Compressed;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                    return false;

                if (obj is OrthologCountKey other)
                    return Equals(other);

                return false;
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    return (TrackId.GetHashCode()*397) ^ Compressed.GetHashCode();
                }
            }
        }
        #region Properties

        /// <summary>
        /// Sets the source of plate data
        /// </summary>
        public IPlateDao PlateDao { get; set; }

        /// <summary>
        /// Sets the source of map item information and track metadata
        /// </summary>
        public IMapDao MapDao { get; set; }

        /// <summary>
        /// Sets the source of synteny data
        /// </summary>
        public ISyntenyDao SyntenyDao { get; set; }

        /// <summary>
        /// Sets the source of synteny data to/from the current multi-map project
        /// </summary>
        public IMultiMapConnectorDao MultiMapConnectorDao { get; set; }

        /// <summary>
        /// Sets the source of annotation data and metadata
        /// </summary>
        public IAnnotDao AnnotDao { get; set; }

        /// <summary>
        /// Sets the disk cache for high-res track data.
        /// </summary>
        public DiskBackedCache DiskBackedCache { get; set; }

        /// <summary>
        /// Sets the source of quant track data
        /// </summary>
        public IBedGraphDao BedGraphDao { get; set; }
        
        /// <summary>
        /// Specifies what object/track types to store in memory cache automatically.
        /// </summary>
        public LoadPlateOptions AutoCacheItems { get; set; }

        /// <summary>
        /// Specifies whether to automatically compress track data to save memory at the expense of CPU.
        /// </summary>
        public bool AutoCompress { get; set; }

        #endregion
        
        #region Constructors

        /// <summary>
        /// Every item type is cached by default. AutoCompress keeps its default of false, so track
        /// data is decompressed and indexed after loading.
        /// </summary>
        public PlateStore()
        {
            AutoCacheItems = LoadPlateOptions.All;
        }

        
        #endregion Constructors

        #region Implementation of IPlateDao

        /// <summary>
        /// Retrieves what data is already in the cache for the given requested map and tracks.
        /// </summary>
        private LoadPlateOptions GetCachedData(PlateData result, NumId mapId,
            LoadPlateOptions requiredItems, LoadPlateOptions optionalItems,
            ICollection<NumId> trackIds, out IList<NumId> remainingTrackIds)
        {
            // Each bit set in itemsToLoad marks an item that the cache could not supply. An item
            // that was found adds nothing.
            var itemsToLoad = LoadPlateOptions.None;
            remainingTrackIds = null;

            // Required and optional items are both looked up in the cache. The required flags
            // alone decide later whether a missing high-res track counts as missing.
            var loadItems = optionalItems | requiredItems;
            
            // first check on any non-track data
            if ((loadItems & LoadPlateOptions.MapMetadata) != 0)
                itemsToLoad |= GetMapMetadata(mapId, result);
            
            if ((loadItems & LoadPlateOptions.TrackMetadata) != 0)
                itemsToLoad |= GetTrackMetadata(mapId, result);
            
            if ((loadItems & LoadPlateOptions.GroupMetaData) != 0)
                itemsToLoad |= GetGroupMetadata(result);
            
            bool loadHighRes = (loadItems & LoadPlateOptions.HighResTracks) != 0;

            // Without a high-res request, remainingTrackIds stays null and no track data is
            // touched.
            if ((loadItems & LoadPlateOptions.HighResTracks) == 0)
                return itemsToLoad;
            
            // else only get those tracks we want to automatically load
            result.TrackData = new Dictionary<NumId, ITrackData>();

            // Map and track metadata are looked up again even if they were not requested, because
            // the track list is the fallback source of track ids below.
            itemsToLoad |= GetMapMetadata(mapId, result);
            itemsToLoad |= GetTrackMetadata(mapId, result);

            // Explicit trackIds take priority. Otherwise every TrackInfo in the track list that
            // has a TrackId supplies one. If neither is available, the method stops here with
            // remainingTrackIds still null.
            var ids = trackIds ??
                      result.TrackItems?
                          .Select(ti => new {ti, id = ti.TrackId})
                          .Where(a => a.id.HasValue)
                          .Select(a => a.id.Value);
            if (ids == null)
                return itemsToLoad;
            
            ids = ids.Where(id => id.IsValid);

            var remainingIds = new HashSet<NumId>();
            foreach (var trackId in ids)
            {
                // Only the in-memory cache is checked here. Disk-cached tracks are read by
                // LoadHighResTrack.
                DataStore.TryGetValue(new HighResDataKey(trackId), out ITrackData existing);

                ITrackData toUse = null;
                if (loadHighRes)
                {
                    if (existing == null)
                    {
                        remainingIds.Add(trackId);

                        // A track that is only optional is still listed in remainingIds, but the
                        // HighResTracks bit is set only when the track is required. An
                        // optional-only miss therefore triggers no backing-store load.
                        if ((requiredItems & LoadPlateOptions.HighResTracks) > 0)
                        {
                            remainingIds.Add(trackId);
                            itemsToLoad |= LoadPlateOptions.HighResTracks;
                        }
                        
                    }
                    else
                    {
                        // Cached data is decompressed to match the post-processing in
                        // RefinePlateData when AutoCompress is off. When it is on, the data is
                        // used in whatever form the cache holds.
                        if (!AutoCompress)
                            existing.Decompress();

                        toUse = existing;
                    }
                }

                if (toUse != null)
                    result.TrackData[trackId] = toUse;
            }

            // Tracks that are invalid or were served from the cache do not appear in this list.
            // The list is what RefinePlateData asks PlateDao for and later writes back to the
            // cache.
            remainingTrackIds = remainingIds.ToList();

            return itemsToLoad;
        }

        /// <summary>
        /// Starts from an empty PlateData that holds only the map item, so every requested item
        /// goes through the cache-then-backing-store path of RefinePlateData.
        /// </summary>
        public PlateData LoadPlateData(IMapItem mapItem, IList<NumId> trackIds, 
            LoadPlateOptions requiredItems, LoadPlateOptions optionalItems,
            Interval nucRange, ICancellableTask status)
        {
            PlateData data = new PlateData() {MapItem = mapItem};
            return RefinePlateData(data, trackIds, requiredItems, optionalItems, nucRange, status);
        }

        /// <summary>
        /// Checks the cached "GK" group dictionary first. Only when that lookup reports missing
        /// does it run a full refine with groups as a required item.
        /// </summary>
        public IDictionary<NumId, GroupInfo> GetGroupMetadata(NumId mapId, ICancellableTask status)
        {
            PlateData data = new PlateData() {MapItem = new MapItem(mapId, null)};
            if ((GetGroupMetadata(data) & LoadPlateOptions.GroupMetaData) > 0) // true if not loaded
            {
                var plateData = RefinePlateData(data, null, LoadPlateOptions.GroupMetaData,
                    LoadPlateOptions.None, null, status);
                return plateData.Groups;
            }

            return data.Groups;
        }

        /// <summary>
        /// Returns the cached track list copy when there is one. Otherwise it refines with
        /// TrackMetadata required, which also caches the loaded list under the map id.
        /// </summary>
        public IList<TrackInfo> GetTrackMetaData(NumId mapId, ICancellableTask status)
        {
            PlateData data = new PlateData() {MapItem = new MapItem(mapId, null)};
            if ((GetTrackMetadata(mapId, data) & LoadPlateOptions.TrackMetadata) > 0) // true if not loaded
            {
                var plateData = RefinePlateData(data, null, LoadPlateOptions.TrackMetadata,
                    LoadPlateOptions.None, null, status);
                return plateData.TrackItems;
            }

            return data.TrackItems;
        }

        /// <summary>
        /// Builds a new PlateData from oldData, filling in cached items first and fetching only the
        /// missing required ones. For example, with TrackMetadata required, MapMetadata optional
        /// and neither cached, PlateDao is asked for TrackMetadata as mustLoad and MapMetadata as
        /// optional. If only the optional item were missing, nothing would be fetched.
        /// </summary>
        public PlateData RefinePlateData(PlateData oldData, IList<NumId> trackIds, 
            LoadPlateOptions requiredItems, LoadPlateOptions optionalItems,
            Interval nucRange, 
            ICancellableTask status)
        {
            // The clone is the object that gets filled and returned, so a cancelled call, a call
            // without a map item or a call with an invalid map still returns a copy of the input.
            PlateData result = (PlateData) oldData.Clone();

            if (status != null && status.IsCancelled())
                return result;

            if (oldData.MapItem == null)
                return result;
            
            NumId mapId = oldData.MapItem.MapId;
            if (!mapId.IsValid)
                return result;

            // remainingTrackIds is passed on to PlateDao and is also the list of high-res tracks
            // written back to the cache below.
            LoadPlateOptions itemsToLoad = GetCachedData(result, mapId, requiredItems, optionalItems, trackIds,
                out var remainingTrackIds);

            // Optional items that are missing are fetched only alongside at least one missing
            // required item.
            LoadPlateOptions mustLoad = requiredItems & itemsToLoad;
            if (mustLoad != LoadPlateOptions.None)
            {
                // Get data from BACKING STORE
                var needsCaching = !PlateDao.IsValidMapItem(result.MapItem);
                // needsCaching was captured before this call. The map item is therefore indexed
                // only when it was invalid beforehand and PlateDao made it valid.
                var newData = PlateDao.RefinePlateData(result, remainingTrackIds,
                    mustLoad, optionalItems & itemsToLoad,
                    nucRange, status);
                // A null from PlateDao means the load was cancelled. The caller then gets the
                // partly cached result instead of nothing.
                if (newData == null) // cancelled
                    return result;

                result = newData;
                
                // Post process high res track data
                if (result.TrackData != null)
                {                    
                    // Every loaded track follows the AutoCompress setting. Uncompressed data also
                    // gets its index built so that later reads can use it.
                    if (AutoCompress)
                    {
                        foreach (var trackData in result.TrackData.Values)
                            trackData.Compress();
                    }
                    else
                    {
                        foreach (var trackData in result.TrackData.Values)
                        {
                            trackData.Decompress();
                            trackData.BuildIndex();
                        }
                    }
                }
                
                // And cache
                if (needsCaching && PlateDao.IsValidMapItem(result.MapItem) && (AutoCacheItems & LoadPlateOptions.MapMetadata) > 0)
                    IndexMapItem(result.MapItem as MapGridViewItem);

                // The track list is filed twice under the map, once under the plain map id and
                // once under LoadTrackInfoForMapKey. Each entry gets its own list copy.
                if (result.TrackItems != null && result.TrackItems.Count > 0 &&
                    (AutoCacheItems & LoadPlateOptions.TrackMetadata) > 0)
                {
                    IndexByMap(mapId, mapId, (IList<TrackInfo>) result.TrackItems.ToList());
                    IndexByMap(mapId, new LoadTrackInfoForMapKey(mapId), (IList<TrackInfo>) result.TrackItems.ToList());
                }

                if (result.Groups != null && result.Groups.Count > 0 && (AutoCacheItems & LoadPlateOptions.GroupMetaData) > 0)
                {
                    IndexMisc("GK", result.Groups);
                }

                // When both flags are set, the disk branch below takes precedence, and memory is
                // used only if the disk cache is missing or disabled.
                var cacheHighRes = (AutoCacheItems & LoadPlateOptions.HighResTracks) > 0;
                var cacheToDisk = (AutoCacheItems & LoadPlateOptions.HighResTracksOnDisk) > 0;

                // Only tracks that were missing before this call are written back, so tracks
                // served from the cache are not stored again.
                if (remainingTrackIds != null && result.TrackData != null && (cacheHighRes || cacheToDisk))
                {
                    var highResIds = remainingTrackIds;
                    foreach (var id in highResIds)
                    {
                        // Data with a NucRange is a partial range of the track and is not cached.
                        // Only whole-track data is stored under the track-only HighResDataKey.
                        if (result.TrackData.TryGetValue(id, out var toUse) && toUse != null && toUse.NucRange == null)
                        {
                            var key = new HighResDataKey(id);
                            // The disk cache receives a clone, so later compress or decompress
                            // calls on the returned track data do not reach the saved copy.
                            if (cacheToDisk && DiskBackedCache != null && DiskBackedCache.Enabled)
                            {
                                // cache this track data to disk
                                if (toUse.HasHighRes)  // don't save empty tracks
                                    DiskBackedCache.SaveToDisk(CacheDataStore.KeyToString(key), (ITrackData)toUse.Clone());
                            }
                            else if (cacheHighRes)
                            {
                                // cache this track result in memory
                                if (toUse.HasHighRes)  // don't save empty tracks
                                    IndexByMap(mapId, key, toUse);
                            }
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Loads a map's track list through the cached refine path and returns it as a new list, or
        /// null when nothing came back.
        /// </summary>
        public IList<TrackInfo> LoadMapTracks(NumId mapId)
        {
            var info = LoadPlateData(new MapGridViewItem(mapId), 
                null, LoadPlateOptions.TrackMetadata, LoadPlateOptions.None, 
                null, null);
            var tracks = info?.TrackItems;
            return tracks?.ToList();
        }
        
        /// <summary>
        /// Resolves a map item through the cache or PlateDao. When the map id is invalid, the
        /// result is the unresolved placeholder item.
        /// </summary>
        public IMapItem LoadMapItem(NumId mapId)
        {
            var data = LoadPlateData(new MapItem(mapId, null), null, 
                LoadPlateOptions.MapMetadata, LoadPlateOptions.None,
                null, null);

            return data?.MapItem;
        }

        public TTrackData LoadHighResTrack<TTrackData>(NumId trackId, bool decompress = true, NumId? mapId = null, bool cacheOnly = false)
            where TTrackData : class, ITrackData
        {
            if (!trackId.IsValid)
                return null;

            ITrackData data = null;
            // Ors in HighResTracksOnDisk, so this test is always true and the disk lookup depends only on
            // DiskBackedCache being present and enabled.
            if (((AutoCacheItems | LoadPlateOptions.HighResTracksOnDisk) > 0) &&
                DiskBackedCache != null && DiskBackedCache.Enabled && 
                !DiskBackedCache.TryGet(CacheDataStore.KeyToString(new HighResDataKey(trackId)), out data))
            {
                // A failed TryGet may have written to data through out, so it is reset so that the
                // backing-store path runs.
                data = null;
            }

            // Falls back to loading the track through its map. That load also caches the track in
            // memory or on disk as AutoCacheItems allows.
            if (data == null)
            {
                if (cacheOnly)
                    return null;

                // not in cache, get from file
                NumId mapIdToUse = mapId ?? FindMapForTrack(trackId);
                // mapId, when given, skips the lookup. Otherwise the map comes from a cached
                // IVarietyLine or from the track info.
                if (!mapIdToUse.IsValid)
                    return null;

                var info = LoadPlateData(new MapGridViewItem(mapIdToUse), new[] {trackId},
                    LoadPlateOptions.HighResTracks, LoadPlateOptions.None, null, null);
                
                if (info?.TrackData == null || !info.TrackData.TryGetValue(trackId, out data))
                    return null;
            }

            // A stored track of a different ITrackData type gives null, not an exception.
            if (data is TTrackData trackData)
            {
                if (decompress)
                {
                    // The data is cloned before decompressing, so the instance held by the cache
                    // keeps its own compression state.
                    trackData = (TTrackData) trackData.Clone();
                    trackData.Decompress();
                }

                return trackData;
            }

            return null;
        }

        /// <summary>
        /// Finds the map that owns a track, first from an IVarietyLine cached under the track id
        /// and then from the track's info. Returns NumId.INVALID_ID when neither gives one.
        /// </summary>
        private NumId FindMapForTrack(NumId trackId)
        {
            // get the map id from casting as a VL
            if (DataStore.TryGetValue(trackId, out IVarietyLine vl))
            {
                if (vl.MapId != null)
                    return vl.MapId.Value;
            }

            var trackInfo = LoadTrackInfo(trackId);
            return trackInfo?.MapId ?? NumId.INVALID_ID;
        }

        /// <summary>
        /// Loads one track's info through the cache. A non-null result is filed under its own map,
        /// so it is stored with the rest of that map's entries.
        /// </summary>
        public TrackInfo LoadTrackInfo(NumId trackId)
        {
            return LoadIfNeeded(trackId,
                k => MapDao.LoadTrackInfo(k),
                (k, v) =>
                {
                    if (v != null)
                        IndexByMap(v.MapId, k, v);
                }
            );
        }

        /// <summary>
        /// Results are returned in two groups, first the cached infos in input order and then the
        /// loaded ones in DAO order. The input order is not kept across the two groups.
        /// </summary>
        public IList<TrackInfo> LoadTrackInfos(ICollection<NumId> trackIds)
        {
            var toLoad = new HashSet<NumId>();
            var result = new List<TrackInfo>();
            // A repeated id that is cached is added to the result once per repeat. A repeated id
            // that is not cached is loaded once, because the HashSet drops the duplicate.
            foreach (var id in trackIds)
            {
                if (DataStore.TryGetValue(id, out TrackInfo ti))
                {
                    result.Add(ti);
                    continue;
                }
                toLoad.Add(id);
            }

            if (toLoad.Count > 0)
            {
                var loaded = MapDao.LoadTrackInfos(toLoad);
                if (loaded != null)
                {
                    foreach (var ti in loaded)
                    {
                        // Infos without a TrackId are dropped, since they cannot be keyed.
                        if (ti.TrackId.HasValue)
                        {
                            IndexByMap(ti.MapId, ti.TrackId.Value, ti);
                            result.Add(ti);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the track info cannot be loaded.
        /// </summary>
        public string GetTrackCacheCategory(NumId trackId)
        {
            TrackInfo info = LoadTrackInfo(trackId);
            return info?.ToCacheCategory();
        }

        public TrackInfo LoadTrackInfo(NumId mapId, string trackName)
        {
            PlateData pd = LoadPlateData(new MapItem(mapId, null), null, 
                LoadPlateOptions.TrackMetadata, LoadPlateOptions.None, 
                null, null);
            var tracks = pd?.TrackItems;
            // Matches the name exactly with ==, so the comparison is case-sensitive. The first
            // track of that name in the map's list wins.
            return tracks?.FirstOrDefault(it => it.Name == trackName);
        }

        /// <summary>
        /// Returns a clone of the cached list, or loads the list when the cache holds only a
        /// smaller subset than this call needs. Loaded lists are sorted into display order and
        /// cached under the map set id, and every map and the map set item are indexed as well.
        /// </summary>
        public virtual MapItemList GetMapsForMapSet(NumId mapSetId, int? maxMaps = null, bool cacheOnly = false)
        {
            if (!mapSetId.IsValid)
                return new MapItemList();

            if (DataStore.TryGetValue(mapSetId, out MapItemList data))
            {
                // Reloads only when the cached list is partial and the caller wants more. For
                // example, with 50 of 200 maps cached, a maxMaps of null reloads, while a maxMaps
                // of 30 returns the 50 cached maps.
                if (data.Maps.Count != data.TotalCount && (maxMaps == null || data.Maps.Count < maxMaps.Value))
                {
                    // we had a subset stored before, but we want more now, so do not return what we've got
                    // (fall-thru)
                }
                else 
                    return (MapItemList) data.Clone();
            }

            if (cacheOnly)
                return new MapItemList();

            // When the DAO returns null, the final clone gives null. This differs from the empty
            // list returned for an invalid id or a cacheOnly miss.
            data = MapDao.GetGridViewItems(mapSetId, maxMaps);
            if (data != null)
            {
                data.Maps.Sort(Maps.MAP_DISPLAY_ORDER_COMPARER);
                IndexByMapSet(mapSetId, mapSetId, data);
                // The list also serves as the chromosome-map entry, but only if every map has a
                // chromosome. A negative maxMaps counts as no limit here.
                bool gotAllChroms = true;
                if (data.Maps.Count > 0)
                {
                    IndexMapSetItem(data.Maps[0].MapSet);
                    foreach (var map in data.Maps)
                    {
                        IndexMapItem(map);
                        if (map.Chromosome == null)
                            gotAllChroms = false;
                    }
                }

                // A result that reached maxMaps may have been cut short, so it is not stored as
                // the complete chromosome list.
                if (gotAllChroms && (maxMaps == null || maxMaps < 0 || data.Maps.Count < maxMaps))
                    IndexByMapSet(mapSetId, new ChromMapsKey(mapSetId), data);
            }

            return (MapItemList) data?.Clone();
        }

        public ICollection<MapGridViewItem> FindExactMatchingMaps(NumId mapSetId, ICollection<string> mapNames,
            bool byAccession, bool byName)
        {
            // Any unusable argument gives an empty list without a DAO call. The method never
            // returns null.
            if (!mapSetId.IsValid || mapNames == null || mapNames.Count == 0 || (!byAccession && !byName))
            {
                return new List<MapGridViewItem>();
            }

            var result = MapDao.FindExactMatchingMaps(mapSetId, mapNames, byAccession, byName);

            return result ?? new List<MapGridViewItem>();
        }

        /// <summary>
        /// Returns a clone of the cached chromosome maps, or loads them, sorts them into display
        /// order and indexes them. An invalid id gives an empty list, while a null from the DAO
        /// gives null.
        /// </summary>
        public MapItemList GetChromosomeMaps(NumId mapSetId)
        {
            if (!mapSetId.IsValid)
            {
                return new MapItemList();
            }

            MapItemList maps = null;
            ChromMapsKey cmKey = new ChromMapsKey(mapSetId);
            // A cached null entry gives null through the ?. operator.
            if (DataStore.TryGetValue(cmKey, out maps))
                return (MapItemList) maps?.Clone();
            
            maps = MapDao.GetChromosomeMaps(mapSetId);
            if (maps == null)
                return null;
            
            maps.Maps.Sort(Maps.MAP_DISPLAY_ORDER_COMPARER);
            IndexByMapSet(mapSetId, cmKey, maps);
            if (maps.Maps.Count > 0)
            {
                IndexMapSetItem(maps.Maps[0].MapSet);
                foreach (var map in maps.Maps)
                    IndexMapItem(map);
            }

            return (MapItemList) maps.Clone();
        }

        #endregion

        /// <summary>
        /// Passes straight through to PlateDao with no caching.
        /// </summary>
        public bool TrackHasQtls(NumId trackId, ICollection<NumId> qtls)
        {
            return PlateDao.TrackHasQtls(trackId, qtls);
        }

        #region Metadata load and index helpers

        /// <summary>
        /// Replaces an invalid map item with the cached MapGridViewItem for mapId. Returns the
        /// MapMetadata flag only when that item is not cached.
        /// </summary>
        private LoadPlateOptions GetMapMetadata(NumId mapId, PlateData data)
        {
            if (!PlateDao.IsValidMapItem(data.MapItem))
            {
                if (!DataStore.TryGetValue(mapId, out MapGridViewItem map))
                    return LoadPlateOptions.MapMetadata;
                data.MapItem = map;
            }

            return LoadPlateOptions.None;
        }

        /// <summary>
        /// Reads from the cache only when data has no track list yet. A non-empty list already in
        /// data is kept as it is.
        /// </summary>
        private LoadPlateOptions GetTrackMetadata(NumId mapId, PlateData data)
        {
            // copy the cached list to local so not to mess up the cache
            if (data.TrackItems == null || data.TrackItems.Count == 0)
            {
                if (!DataStore.TryGetValue(mapId, out IList<TrackInfo> tracks))
                    return LoadPlateOptions.TrackMetadata;
                data.TrackItems = new List<TrackInfo>(tracks);
            }

            return LoadPlateOptions.None;
        }

        /// <summary>
        /// Group metadata is cached globally under "GK", not per map. The dictionary is copied so
        /// that callers cannot change the cached one.
        /// </summary>
        private LoadPlateOptions GetGroupMetadata(PlateData data)
        {
            if (data.Groups == null || data.Groups.Count == 0)
            {
                if (!DataStore.TryGetValue("GK", out IDictionary<NumId, GroupInfo> groups))
                    return LoadPlateOptions.GroupMetaData;
                data.Groups = new Dictionary<NumId, GroupInfo>(groups);
            }
            return LoadPlateOptions.None;
        }

        #endregion
        
        /// <summary>
        /// Loads synteny from both synteny DAOs, merges the results, and files the merged list
        /// under every result's map set.
        /// </summary>
        public IList<SyntenyMapItem> GetSynteny(NumId genomeDnaId, NumId targetOrganismId)
        {
            return LoadIfNeeded(new SyntenyKey(genomeDnaId, targetOrganismId),
                key =>
                {
                    // Both loaders run in parallel. AsOrdered keeps SyntenyDao's list first, and
                    // null or empty lists are dropped.
                    var results = new Func<NumId, NumId, IList<SyntenyMapItem>>[]
                    {
                        SyntenyDao.GetSynteny,
                        MultiMapConnectorDao.GetSynteny
                    }.AsParallel().AsOrdered()
                    .Select(loader => loader(genomeDnaId, targetOrganismId))
                    .Where(res => res != null && res.Count > 0).ToList();

                    switch (results.Count)
                    {
                        case 0:
                            return new List<SyntenyMapItem>();
                        case 1:
                            return results[0];
                    }

                    // 2 result lists, need to combine
                    var uniqDict = new LinkedDictionary<NumId, SyntenyMapItem>();
                    // Items are merged by map id, so when both sources return the same map, the
                    // multi-map item replaces the SyntenyDao one.
                    foreach (var resList in results)
                    {
                        foreach (var result in resList)
                            uniqDict[result.MapItem.MapId] = result;
                    }

                    var combinedResult = uniqDict.Values.ToList();
                    // Sorts by MatchCount in descending order, so the map with the most matches
                    // comes first.
                    combinedResult.Sort(((i1, i2) => i2.MatchCount.CompareTo(i1.MatchCount)));
                    return combinedResult;
                },
                (key, value) =>
                {
                    if (value != null)
                    {
                        // The && short-circuits, so after the first map set that refuses the entry
                        // the remaining ones are skipped and the list is filed as misc instead.
                        bool cachedByMapSetId = true;
                        foreach (var result in value)
                            cachedByMapSetId = cachedByMapSetId && IndexByMapSet(result.MapItem.MapSetId, key, value);

                        if (!cachedByMapSetId)
                            IndexMisc(key, value);
                    }
                });
        }

        public IList<TrackRibbonList> LoadSyntenyTrack(NumId mapId, NumId trackId, Interval nucRange)
        {
            // The range argument is discarded. Every call for a track therefore uses the same key
            // and loads the whole track.
            nucRange = null;
            
            return LoadAndIndexByMapIfNeeded(mapId, new SyntenyItemKey(trackId, nucRange),
                id => PlateDao.LoadSyntenyTrack(trackId));
        }

        /// <summary>
        /// Loads a track's bedGraph bytes, attaches the track's cache category and map set id when
        /// both can be resolved, and files the result under that map set.
        /// </summary>
        public BedGraphIntermediateData LoadBedGraphIntermediateData(NumId trackId)
        {
            return LoadIfNeeded(trackId,
                k =>
                {
                    // Missing bytes become an empty array, so a track with no data still gets a
                    // non-null, cacheable result.
                    var bytes = BedGraphDao.LoadBedGraphIntermediateData(k) ?? new byte[0];
                    var data = new BedGraphIntermediateData
                    {
                        CompressedBytes = bytes
                    };

                    // If the track or its map cannot be resolved, CacheCategory and MapSetId keep
                    // their defaults, and the result is still indexed with that MapSetId.
                    var track = LoadTrackInfo(k);
                    if (track != null && track.MapId.IsValid)
                    {
                        var map = LoadPlateData(new MapItem(track.MapId, null), null,
                            LoadPlateOptions.MapMetadata, LoadPlateOptions.None,
                            null, null)?.MapItem;

                        if (map != null)
                        {
                            data.CacheCategory = track.ToCacheCategory();
                            data.MapSetId = map.MapSetId;
                        }
                    }
                    return data;
                },
                (k, v) =>
                {
                    IndexByMapSet(v.MapSetId, k, v);
                });
        }

        /// <summary>
        /// Seeds the cache with map lists supplied by the caller. Invalid map set ids are skipped,
        /// but each remaining list is expected to be non-null.
        /// </summary>
        public void IndexMaps(IEnumerable<KeyValuePair<NumId, MapItemList>> mapsByMapSetId)
        {
            if (mapsByMapSetId == null)
                return;

            foreach (var kvp in mapsByMapSetId)
            {
                NumId mapSetId = kvp.Key;
                if (!mapSetId.IsValid)
                    continue;

                IndexByMapSet(mapSetId, mapSetId, kvp.Value);
                foreach (var map in kvp.Value.Maps)
                    IndexMapItem(map);
            }
        }

        /// <summary>
        /// Returns a fresh dictionary built from the cached table, so callers can change it without
        /// touching the cache.
        /// </summary>
        public IDictionary<string, bool> LoadCdnaMethods()
        {
            return LoadIfNeeded(new CdnaMethodsKey(), 
                    key => AnnotDao.LoadCdnaMethods(),
                    (key, val) =>
                    {
                        IndexMisc(key, val);
                    })
                .ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        /// <summary>
        /// A method that is not in the table counts as not cDNA, because TryGetValue leaves val
        /// false.
        /// </summary>
        public bool IsCdnaMethod(string method)
        {
            var dict = LoadCdnaMethods();
            if (dict == null)
                return false;
            dict.TryGetValue(method, out bool val);
            return val;
        }
        
        /// <summary>
        /// The result is true only for a method that is listed with false. For example, with a
        /// table of {"x": true, "y": false}, only "y" is a CDS method, and an unlisted method is
        /// neither.
        /// </summary>
        public bool IsCdsMethod(string method)
        {
            var dict = LoadCdnaMethods();
            if (dict == null)
                return false;

            if (!dict.TryGetValue(method, out var val))
                return false;

            return !val;
        }

        /// <summary>
        /// Caches the protein-name to annotation-id mapping under a key built from the map set and
        /// the concatenated names.
        /// </summary>
        public IDictionary<string, NumId> GetAnnotIdsByMapSetAndProteinNames(NumId mapSetId, IList<string> proteinNames)
        {
            return LoadIfNeeded(new RetrieveProteinNameKey(mapSetId, proteinNames),
                key => AnnotDao.GetAnnotIdsByMapSetAndProteinNames(key.MapSetId, key.ProteinNames),
                (key, value) =>
                {
                    IndexMisc(key, value);
                });
        }

        /// <summary>
        /// Loads a block of annotation label bytes. It files the block under the map that is cached
        /// for the genome DNA id when there is one, and as misc otherwise.
        /// </summary>
        public byte[] LoadAnnotLabelsBlock(NumId genomeDnaId, string method, Interval nucRange, NumId trackId)
        {
            if (!genomeDnaId.IsValid)
                return null;
            
            return LoadIfNeeded(new AnnotLabelDetailsKey(genomeDnaId, method, nucRange, trackId),
                k => AnnotDao.LoadAnnotLabelsBlock(k.GenomeDnaId, k.Method, k.NucRange, k.TrackId), 
                (k,v) =>
                {
                    if (DataStore.TryGetValue(new GenomeDnaIdKey(genomeDnaId), out MapGridViewItem map))
                    {
                        IndexByMap(map.MapId, k, v);
                    }
                    else
                        IndexMisc(k, v);
                });
        }

        
        /// <summary>
        /// Loads the compressed ortholog count for a track and returns a new object that carries
        /// the cached TrackId and CompressedBytes.
        /// </summary>
        public CompressedOrthologCount LoadAnnotTrackOrthologCount(NumId trackId)
        {
            if (!trackId.IsValid)
                return null;
            
            var compressed = LoadIfNeeded(new OrthologCountKey(trackId, true), 
                k =>
                {
                    var data = AnnotDao.LoadCompressedOrthologCount(k.TrackId);
                    // An absent count is replaced by an empty placeholder that keeps the track id,
                    // so the miss is cached as well and not requested again.
                    if (data == null)
                    {
                        data = new CompressedOrthologCount();
                        data.TrackId = k.TrackId;
                    }

                    return data;
                });

            if (compressed != null)
                return new CompressedOrthologCount {TrackId = compressed.TrackId, CompressedBytes = compressed.CompressedBytes};
            
            return null;
        }

        /// <summary>
        /// Reads only what CacheQuantScaledTrackData stored and never loads. An invalid id or a
        /// miss gives null.
        /// </summary>
        public QuantTileScalerData GetCachedQuantScaledTrackData(NumId trackId)
        {
            if (!trackId.IsValid)
                return null;
            
            DataStore.TryGetValue(trackId, out QuantTileScalerData scaler); 
            
            return scaler;
        }

        /// <summary>
        /// Stores scaler data under the bare track id. Invalid ids and null data are ignored.
        /// </summary>
        public void CacheQuantScaledTrackData(NumId trackId, QuantTileScalerData data)
        {
            if (!trackId.IsValid || data == null)
                return;
            DataStore.Set(trackId, data);
        }
     }
}
