/*
 * Loads a track's marker mappings from compressed data packs, looking in a data-store cache before
 * asking the marker DAO. LoadTrackMappings finds packs through LoadTrackPacks, unpacks each one
 * and takes the first mapping block for the track, sorting its entries by StartPos. The nested
 * PackCacheManager stores each pack under a TrackPackKey and keeps the set of known keys in the
 * same data store under one fixed key. When the DAO finds no packs, a placeholder pack is cached
 * so that later cache-first lookups find an entry. Every public load method first checks
 * CanLoadCompressedMarkers and returns nothing when it fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.CompressedDataBlock;
using NorveRel.CompressedDataBlock.Marker;
using NorveRel.DataStore;
using NorveRel.Plate;
using JetBrains.Annotations;

namespace NorveRel.Marker
{
    [UsedImplicitly]
    public class MarkerMappingsStore : CacheBackedStore
    {

        private bool? isDaoAvailable;
        private PackCacheManager packCacheManager;
        private PlateStore plateStore;
        private Func<PlateStore> plateStoreLazyResolve;
        
        private IMarkerCompressedTrackDao markerTrackDao;
        private Func<IMarkerCompressedTrackDao> markerTrackDaoLazyResolve;

        /// <summary>
        /// Resolved on first read through the injected factory. If the factory returns null, it is
        /// called again on the next read.
        /// </summary>
        protected PlateStore PlateStore
        {
            get
            {
                if (plateStore == null)
                {
                    plateStore = plateStoreLazyResolve();
                }
                return plateStore;
            }
        }

        protected IMarkerCompressedTrackDao MarkerTrackDao
        {
            get
            {
                if (markerTrackDao == null)
                {
                    markerTrackDao = markerTrackDaoLazyResolve();
                }
                return markerTrackDao;
            }
        }

        /// <summary>
        /// Both factories are stored and not called here, so the plate store and DAO are built only
        /// when a load first needs them.
        /// </summary>
        public MarkerMappingsStore(IDataStore dataStore, Func<PlateStore> plateStoreLazyResolve,
            Func<IMarkerCompressedTrackDao> markerTrackDaoLazyResolve)
        {
            DataStore = dataStore;
            this.plateStoreLazyResolve = plateStoreLazyResolve;
            this.markerTrackDaoLazyResolve = markerTrackDaoLazyResolve;
        }

        /// <summary>
        /// Passes the DAO's own check to the inherited LoadIfNeeded under a fixed key, with
        /// IndexMisc as the callback that receives the key and value.
        /// </summary>
        public bool CanLoadCompressedMarkers()
        {
            return LoadIfNeeded("MarkerTrackDao.CanLoadCompressedMarkers",
                delegate { return MarkerTrackDao.CanLoadCompressedMarkers(); },
                (key, value) => IndexMisc(key, value));
        }

        /// <summary>
        /// Both outputs stay null when loading is disabled or no pack holds a mapping block for the
        /// track. duplicateMarkersWithinTrack is filled only when the block reports at least one
        /// duplicated marker.
        /// </summary>
        public void LoadTrackMappings(NumId trackId, out IList<MarkerMappingSimple> mappings,
            out ICollection<NumId> duplicateMarkersWithinTrack)
        {
            mappings = null;
            duplicateMarkersWithinTrack = null;
            if (!CanLoadCompressedMarkers()) return;
            IMarkerMappingCompressedDataBlock mapBlock = null;
            List<NumId> loadedPackIds = new List<NumId>();
            // First pass: cached packs if any match, otherwise the DAO. The id of each pack that
            // lacks the block is recorded so the second pass can skip it.
            var packs = LoadTrackPacks(trackId, null);
            if (packs != null)
            {
                foreach (var pack in packs)
                {
                    mapBlock = GetMappingBlockFromPack(pack, trackId);
                    if (mapBlock != null) break;
                    loadedPackIds.Add(pack.Id);
                }
            }
            // The cache returns whatever matching packs it has, so a miss here can be a stale
            // cache. Excluding the packs already checked sends the lookup on to other cached packs
            // or the DAO. For example, if cached pack 5 has no block for the track, the retry asks
            // for packs excluding 5.
            if (mapBlock == null && loadedPackIds.Count > 0)
            {
                packs = LoadTrackPacks(trackId, loadedPackIds);
                if (packs != null)
                {
                    foreach (var pack in packs)
                    {
                        mapBlock = GetMappingBlockFromPack(pack, trackId);
                        if (mapBlock != null) break;
                    }
                }
            }
            if (mapBlock == null) return;
            mappings = new List<MarkerMappingSimple>();
            foreach (var m in mapBlock) mappings.Add(m);
            // Orders entries by ascending StartPos. List.Sort is not stable, so entries with equal
            // StartPos may come out in any order.
            mappings.Sort((x, y) => (x.StartPos < y.StartPos) ? -1 : (x.StartPos > y.StartPos) ? 1 : 0);
            if (mapBlock.MarkersDuplicatedWithinTrack?.Any() == true)
            {
                duplicateMarkersWithinTrack = new HashSet<NumId>(mapBlock.MarkersDuplicatedWithinTrack.Keys);
            }
        }

        /// <summary>
        /// Looks up the track's map set and name, then returns the cached packs whose id range
        /// covers trackId. It falls back to the DAO only when the cache gives none.
        /// </summary>
        public IList<CompressedDataBlocksPack> LoadTrackPacks(NumId trackId, IList<NumId> excludeIds)
        {
            if (!CanLoadCompressedMarkers()) return null;
            TrackInfo trackInfo = PlateStore.LoadTrackInfo(trackId);
            if (packCacheManager == null) packCacheManager = new PackCacheManager(DataStore);
            var packs = packCacheManager.GetPacksFromCache(trackInfo.MapSetId, trackInfo.Name, trackId, excludeIds)
                ?.ToList();
            return packs != null && packs.Count > 0 ? packs : LoadPacksFromDao(
                trackInfo.MapSetId, trackInfo.Name, trackId, excludeIds);
        }

        /// <summary>
        /// Same cache-then-DAO path as LoadTrackPacks, but matches on map set and name alone, since
        /// a null track id skips the id-range test.
        /// </summary>
        public IList<CompressedDataBlocksPack> LoadTrackPacksByTrackName(NumId mapSetId,
            string trackName, IList<NumId> excludeIds)
        {
            if (!CanLoadCompressedMarkers()) return null;
            if (packCacheManager == null) packCacheManager = new PackCacheManager(DataStore);
            var packs = packCacheManager.GetPacksFromCache(mapSetId, trackName, null, excludeIds)?.ToList();
            return packs != null && packs.Count > 0 ? packs :
                LoadPacksFromDao(mapSetId, trackName, excludeIds);
        }

        /// <summary>
        /// Caches every pack the DAO returns. When it returns none, a placeholder with an invalid
        /// id whose range is trackId alone is cached for this track. The DAO result is returned
        /// unchanged and may be null.
        /// </summary>
        private IList<CompressedDataBlocksPack> LoadPacksFromDao(NumId mapSetId, string trackName, NumId trackId,
            IList<NumId> excludeIds)
        {
            var packs = MarkerTrackDao.GetCompressedDataForTrack(mapSetId, trackId, excludeIds)?.ToList();
            if (packCacheManager == null) packCacheManager = new PackCacheManager(DataStore);
            if (packs != null && packs.Count > 0)
            {
                foreach (var pack in packs) packCacheManager.AddPackToCache(pack);
            }
            else packCacheManager.AddPackToCache(new CompressedDataBlocksPack() { Id = NumId.INVALID_ID,
                MapSetId = mapSetId, TrackName = trackName, TrackMinId = trackId, TrackMaxId = trackId });
            return packs;
        }

        /// <summary>
        /// Name-based variant. Its placeholder has invalid min and max track ids, which name-only
        /// lookups still match because they ignore the range.
        /// </summary>
        private IList<CompressedDataBlocksPack> LoadPacksFromDao(NumId mapSetId, string trackName,
            IList<NumId> excludeIds)
        {
            var packs = MarkerTrackDao.GetCompressedDataForTracksWithName(mapSetId, trackName, excludeIds)?.ToList();
            if (packCacheManager == null) packCacheManager = new PackCacheManager(DataStore);
            if (packs != null && packs.Count > 0)
            {
                foreach (var pack in packs) packCacheManager.AddPackToCache(pack);
            }
            else packCacheManager.AddPackToCache(new CompressedDataBlocksPack() { Id = NumId.INVALID_ID,
                MapSetId = mapSetId, TrackName = trackName, TrackMinId = NumId.INVALID_ID, TrackMaxId = NumId.INVALID_ID });
            return packs;
        }

        /// <summary>
        /// Returns null if the pack does not unpack, has no block for the track, or holds a block
        /// of some other type.
        /// </summary>
        private IMarkerMappingCompressedDataBlock GetMappingBlockFromPack(CompressedDataBlocksPack compressedPack,
            NumId trackId)
        {
            DataBlocksPack pack = compressedPack.UncompressToDataBlocksPack();
            if (pack == null) return null;
            return pack.GetBlockWithTrackId(trackId) as IMarkerMappingCompressedDataBlock;
        }

        /// <summary>
        /// Keeps the set of pack keys in the data store under PACK_KEY_COLLECTION_KEY, next to the
        /// packs themselves. With a null data store it caches nothing and every lookup comes back
        /// empty.
        /// </summary>
        private class PackCacheManager
        {
            private const string PACK_KEY_COLLECTION_KEY = "PackKeyCollection";
            
            private readonly Qualara.DataStore.IDataStore dataStore;
            private readonly TrackPackKeyCollection keyCollection;

            public PackCacheManager(Qualara.DataStore.IDataStore dataStore)
            {
                this.dataStore = dataStore;
                // Reuses the stored key set if there is one, so keys added by earlier instances
                // over the same store stay visible.
                if (dataStore == null || !dataStore.TryGetValue(PACK_KEY_COLLECTION_KEY, out keyCollection))
                    keyCollection = new TrackPackKeyCollection();
            }

            private void SaveCollection()
            {
                dataStore?.Set(PACK_KEY_COLLECTION_KEY, keyCollection);
            }

            /// <summary>
            /// Takes the keys that match, minus any excluded pack ids, and fetches each pack. A
            /// returned copy gets its identity fields from the key. A key whose pack is no longer
            /// in the store is removed, and the key set is saved once at the end, only if something
            /// was removed.
            /// </summary>
            public IEnumerable<CompressedDataBlocksPack> GetPacksFromCache(NumId mapSetId, string trackName,
                NumId? trackId, IList<NumId> excludeIds = null)
            {
                List<CompressedDataBlocksPack> packs = new List<CompressedDataBlocksPack>();
                bool hasRemoved = false;
                // GetAllMatching returns a separate list, so removing keys from the set inside the
                // loop does not disturb this iteration.
                IEnumerable<TrackPackKey> keys = keyCollection.GetAllMatching(mapSetId, trackName, trackId);
                if (excludeIds != null) keys = keys.Where(x => !excludeIds.Contains(x.TrackPackId));
                foreach (TrackPackKey key in keys)
                {
                    if (dataStore != null && dataStore.TryGetValue(key, out CompressedDataBlocksPack p))
                    {
                        var pack = p.Clone();
                        pack.Id = key.TrackPackId;
                        pack.MapSetId = key.MapSetId;
                        pack.TrackName = key.TrackName;
                        pack.TrackMinId = key.TrackIdMin;
                        pack.TrackMaxId = key.TrackIdMax;
                        packs.Add(pack);
                    }
                    else if (keyCollection.Remove(key)) hasRemoved = true;
                }
                if (hasRemoved) SaveCollection();
                return packs;
            }

            public void AddPackToCache(CompressedDataBlocksPack pack)
            {
                var key = new TrackPackKey(pack.Id, pack.MapSetId, pack.TrackName, pack.TrackMinId, pack.TrackMaxId);
                // The && chain saves the key set only when the store accepted the pack and the key
                // was not already in the set.
                if (dataStore != null && dataStore.Set(key, pack.Clone()) && keyCollection.Add(key)) SaveCollection();
            }
        }

        /// <summary>
        /// Identifies one cached pack by pack id, map set, track name and track id range. The
        /// string form is used as the data-store key.
        /// </summary>
        private class TrackPackKey : ICloneable, IStreamSerializable, Qualara.DataStore.IItemKey
        {
            public NumId TrackPackId { get; private set; }
            public NumId MapSetId { get; private set; }
            public string TrackName { get; private set; }
            public NumId TrackIdMin { get; private set; }
            public NumId TrackIdMax { get; private set; }

            public TrackPackKey()
            {
            }

            public TrackPackKey(NumId trackPackId, NumId mapSetId, string trackName, NumId trackMinId, NumId trackMaxId)
            {
                TrackPackId = trackPackId;
                MapSetId = mapSetId;
                TrackName = trackName;
                TrackIdMin = trackMinId;
                TrackIdMax = trackMaxId;
            }

            public object Clone()
            {
                return MemberwiseClone();
            }

            public string ToKeyString() =>
                $"tpk:{TrackPackId}:{MapSetId}:{TrackName}:{TrackIdMin}:{TrackIdMax}";

            /// <summary>
            /// Field order here must match ReadBytes exactly, since the stream carries no field
            /// markers.
            /// </summary>
            public void WriteBytes(Stream outputStream)
            {
                SerializationUtils.WriteNumId(outputStream, TrackPackId);
                SerializationUtils.WriteNumId(outputStream, MapSetId);
                SerializationUtils.WriteString(outputStream, TrackName);
                SerializationUtils.WriteNumId(outputStream, TrackIdMin);
                SerializationUtils.WriteNumId(outputStream, TrackIdMax);
            }

            public void ReadBytes(Stream inputStream)
            {
                TrackPackId = SerializationUtils.ReadNumId(inputStream);
                MapSetId = SerializationUtils.ReadNumId(inputStream);
                TrackName = SerializationUtils.ReadString(inputStream);
                TrackIdMin = SerializationUtils.ReadNumId(inputStream);
                TrackIdMax = SerializationUtils.ReadNumId(inputStream);
            }

            /// <summary>
            /// TrackIdMax is not compared, so keys that differ only in it count as the same set
            /// entry. GetHashCode leaves it out as well, to stay consistent with this.
            /// </summary>
            protected bool Equals(TrackPackKey other)
            {
                return TrackPackId.Equals(other.TrackPackId) && MapSetId.Equals(other.MapSetId) 
                       && string.Equals(TrackName, other.TrackName) && TrackIdMin.Equals(other.TrackIdMin);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((TrackPackKey) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = TrackPackId.GetHashCode();
                    // Standard multiply-by-397 XOR combine. The unchecked block lets the product
                    // wrap around instead of overflowing.
                    hashCode = (hashCode * 397) ^ MapSetId.GetHashCode();
                    hashCode = (hashCode * 397) ^ (TrackName != null ? TrackName.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ TrackIdMin.GetHashCode();
                    return hashCode;
                }
            }
        }

        private class TrackPackKeyCollection : IStreamSerializable, ICloneable
        {
            /// <summary>
            /// Rebuilt by ReadBytes and replaced in Clone, which is why it is not readonly.
            /// </summary>
            private ISet<TrackPackKey> collection;

            public TrackPackKeyCollection()
            {
                collection = new HashSet<TrackPackKey>();
            }

            /// <summary>
            /// Uses static Equals for the name, so null names match each other. The id range is
            /// inclusive: a key with range 10 to 20 matches track 10, 15 or 20 but not 21. A null
            /// trackId matches every range.
            /// </summary>
            public IList<TrackPackKey> GetAllMatching(NumId mapSetId, string trackName, NumId? trackId)
            {
                return collection.Where(k => k.MapSetId == mapSetId && Equals(k.TrackName, trackName)
                    && (!trackId.HasValue || (k.TrackIdMin <= trackId.Value && trackId.Value <= k.TrackIdMax)))
                    .ToList();
            }

            public bool Add(TrackPackKey key)
            {
                return collection.Add(key);
            }

            public bool Remove(TrackPackKey key)
            {
                return collection.Remove(key);
            }

            public bool Contains(TrackPackKey key)
            {
                return collection.Contains(key);
            }

            /// <summary>
            /// Writes a count prefix, then each key. ReadBytes depends on that prefix.
            /// </summary>
            public void WriteBytes(Stream outputStream)
            {
                SerializationUtils.WriteInt32(outputStream, collection.Count);
                foreach (TrackPackKey key in collection)
                    key.WriteBytes(outputStream);
            }

            public void ReadBytes(Stream inputStream)
            {
                // Fills a new set and swaps it in at the end; keys that compare equal collapse
                // into one entry.
                HashSet<TrackPackKey> keys = new HashSet<TrackPackKey>();
                for (int i = SerializationUtils.ReadInt32(inputStream); i > 0; --i)
                {
                    var key = new TrackPackKey();
                    key.ReadBytes(inputStream);
                    keys.Add(key);
                }
                collection = keys;
            }

            /// <summary>
            /// Copies every key, so changing the clone's set leaves the original untouched.
            /// </summary>
            public object Clone()
            {
                return new TrackPackKeyCollection() { collection = new HashSet<TrackPackKey>(collection.Select(
                    x => (TrackPackKey) x.Clone())) };
            }
        }
    }
}
