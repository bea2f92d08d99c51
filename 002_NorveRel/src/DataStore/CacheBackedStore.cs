/*
 * Provides a base for stores that read through a key-value DataStore, loading missing entries with
 * caller-supplied loaders and filing them in indexes so related entries can be flushed as a group.
 * Setting IndexedDataStore creates four indexes: map set, map, a catch-all misc bucket, and trait
 * data. Until that happens, AddToIndex falls back to a plain DataStore.Set. IndexByMap also files
 * an entry under its map set, found from the value itself or from the cached map, and anything
 * without a valid id lands in the misc bucket. The flush methods clear an index group plus the
 * misc bucket and remove the head item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.DataStore;
using NorveRel.CommonModels;
using NorveRel.Common;
using NorveRel.Tree;


namespace NorveRel.DataStore
{
    public abstract class CacheBackedStore
    {
        public IDataStore DataStore { get; set; }

        private IIndexedDataStore _indexedDataStore;
        public IIndexedDataStore IndexedDataStore
        {
            get { return _indexedDataStore; }
            set
            {
                // Indexes are rebuilt only when a different store is assigned; assigning null
                // leaves the previously created index fields in place.
                if (_indexedDataStore != value)
                {
                    _indexedDataStore = value;
                    if (value != null)
                    {
                        mapSetIndex = value.CreateIndex(typeof(MapSetItem));
                        mapIndex = value.CreateIndex(typeof(MapGridViewItem));
                        miscIndex = value.CreateIndex(MISC_INDEX_NAME);
                        // The trait index uses TRAIT_INDEX_KEY as its name, and IndexTraitData
                        // files every trait entry under that same single key.
                        traitIndex = value.CreateIndex(TRAIT_INDEX_KEY);
                    }
                }
            }
        }

        private const string MISC_INDEX_NAME = "PlateStore.UnknownMapSet";
        private const string MISC_INDEX_KEY = "PlateStore.UnknownMapSet";
        private const string TRAIT_INDEX_KEY = "PlateStore.TraitIndex";

        private IDataStoreIndex mapSetIndex;
        private IDataStoreIndex mapIndex;
        private IDataStoreIndex miscIndex;
        private IDataStoreIndex traitIndex;

        /// <summary>
        /// Read-through lookup: on a miss, whatever the loader returns is written back with
        /// DataStore.Set before being returned.
        /// </summary>
        protected virtual TValue LoadIfNeeded<TKey, TValue>(TKey key, Func<TKey, TValue> loader)
        {
            if (!DataStore.TryGetValue<TKey, TValue>(key, out var item))
            {
                item = loader(key);
                DataStore.Set(key, item);
            }
            return item;
        }

        /// <summary>
        /// Same read-through, but storage on a miss is left to the cacher, so the caller decides
        /// how the loaded item is stored or indexed.
        /// </summary>
        protected virtual TValue LoadIfNeeded<TKey, TValue>(TKey key, Func<TKey, TValue> loader,
            Action<TKey, TValue> cacher)
        {
            if (!DataStore.TryGetValue<TKey, TValue>(key, out var item))
            {
                item = loader(key);
                cacher(key, item);
            }
            return item;
        }

        /// <summary>
        /// Returns null for null keys. Loaded items are keyed by keyExtractor rather than by the
        /// requested key, so a loaded item whose key matches a cached one replaces it.
        /// </summary>
        protected virtual IList<TValue> LoadList<TKey, TValue>(ICollection<TKey> keys,
            Func<ICollection<TKey>, ICollection<TValue>> loader, Func<TValue, TKey> keyExtractor,
            Action<TKey, TValue> cacher, bool includeNull = false)
            where TValue : class
        {
            if (keys == null)
            {
                return null;
            }

            var map = new LinkedDictionary<TKey, TValue>(keys.Count);
            var missing = new List<TKey>();
            foreach (var key in keys)
            {
                if (!DataStore.TryGetValue<TKey, TValue>(key, out TValue item))
                {
                    missing.Add(key);
                    continue;
                }
                map[key] = item;
            }
            // The loader is called at most once per call, with every key that missed, and only
            // when at least one key missed.
            if (missing.Count > 0)
            {
                var items = loader(missing);
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        if (item != null)
                        {
                            var itemKey = keyExtractor(item);
                            map[itemKey] = item;
                            cacher(itemKey, item);
                        }
                    }
                }
            }
            // includeNull only affects null values that came from the cache, because null items
            // from the loader are skipped above.
            return includeNull
                ? map.Values.ToList()
                : map.Values.Where(o => o != null).ToList();
        }

        /// <summary>
        /// On a miss, the loaded item goes through IndexByMap, which can file it under both the map
        /// and its map set.
        /// </summary>
        protected virtual TValue LoadAndIndexByMapIfNeeded<TKey, TValue>(NumId mapId, TKey key, Func<TKey, TValue> loader)
        {
            if (!DataStore.TryGetValue<TKey, TValue>(key, out var item))
            {
                item = loader(key);
                IndexByMap(mapId, key, item);
            }
            return item;
        }

        protected virtual TValue LoadAndIndexByMapSetIfNeeded<TKey, TValue>(NumId mapSetId, TKey key, Func<TKey, TValue> loader)
        {
            if (!DataStore.TryGetValue<TKey, TValue>(key, out TValue item))
            {
                item = loader(key);
                IndexByMapSet(mapSetId, key, item);
            }
            return item;
        }

        /// <summary>
        /// Returns true only when the entry went into a real map-set index; an invalid id sends it
        /// to misc and returns false.
        /// </summary>
        public bool IndexByMapSet<TKey, TValue>(NumId mapSetId, TKey key, TValue value)
        {
            if (mapSetId.IsValid)
            {
                return AddToIndex(mapSetIndex, mapSetId, key, value);
            }
            IndexMisc(key, value);
            return false;
        }

        /// <summary>
        /// The accession must already resolve to a cached MapSetItem, as IndexMapSetItem stores one
        /// under its accession; otherwise the entry goes to misc.
        /// </summary>
        public bool IndexByMapSet<TKey, TValue>(string mapSetAccession, TKey key, TValue value)
        {
            if (!string.IsNullOrEmpty(mapSetAccession) && DataStore.TryGetValue<MapSetItem>(mapSetAccession, out MapSetItem mapSet))
            {
                return IndexByMapSet(mapSet.MapSetId, key, value);
            }
            IndexMisc(key, value);
            return false;
        }

        public bool IndexByMapSet<TKey, TValue>(NumId? mapSetId, TKey key, TValue value)
        {
            // A null id returns IndexMisc's result directly, unlike an invalid id, which returns
            // false.
            return mapSetId != null ? IndexByMapSet(mapSetId.Value, key, value) : IndexMisc(key, value);
        }

        public bool IndexMisc<TKey, TValue>(TKey key, TValue value)
        {
            return AddToIndex(miscIndex, MISC_INDEX_KEY, key, value);
        }

        public bool IndexByMap<TKey, TValue>(NumId mapId, TKey key, TValue value)
        {
            if (mapId.IsValid)
            {
                AddToIndex(mapIndex, mapId, key, value);
                // The value supplies its own map-set id if it is IMapSetIndexable; otherwise the
                // cached map is used. For example, a valid map whose map set is 7 is filed under
                // the map and under map set 7, and true is returned. Without a valid map set, the
                // entry stays in the map index, is also added to misc, and false is returned.
                var map = value as IMapSetIndexable ?? DataStore.Get<MapGridViewItem>(mapId);
                if (map?.MapSetId.IsValid == true)
                {
                    return IndexByMapSet(map.MapSetId, key, value);
                }
            }
            IndexMisc(key, value);
            return false;
        }

        /// <summary>
        /// Whatever the inner call does, this overload also adds the entry to misc and always
        /// returns false.
        /// </summary>
        public bool IndexByMap<TKey, TValue>(NumId? mapId, TKey key, TValue value)
        {
            if (mapId != null)
            {
                IndexByMap(mapId.Value, key, value);
            }
            IndexMisc(key, value);
            return false;
        }

        protected bool IndexMapItem(MapGridViewItem map)
        {
            if (map == null)
            {
                return false;
            }
            // The map is filed under its own id and, when valid, under a GenomeDnaIdKey, so it can
            // be looked up either way.
            IndexByMap(map.MapId, map.MapId, map);
            if (map.GenomeDnaId.IsValid)
            {
                var genomeKey = new GenomeDnaIdKey(map.GenomeDnaId);
                IndexByMap(map.MapId, genomeKey, map);
            }
            return true;
        }

        protected bool IndexMapSetItem(MapSetItem mapSet)
        {
            if (mapSet == null || string.IsNullOrEmpty(mapSet.Accession))
            {
                return false;
            }
            var id = mapSet.MapSetId;
            if (id.IsValid)
            {
                // Storing the map set under both its id and its accession is what lets the
                // accession overload of IndexByMapSet resolve it.
                IndexByMapSet(id, id, mapSet);
                return IndexByMapSet(id, mapSet.Accession, mapSet);
            }
            return false;
        }

        protected bool IndexTraitData<TKey, TValue>(TKey key, TValue value)
        {
            return AddToIndex(traitIndex, TRAIT_INDEX_KEY, key, value);
        }

        /// <summary>
        /// This also clears the whole misc bucket, so uncategorized entries are dropped along with
        /// any map-set or map flush.
        /// </summary>
        public void FlushMapSet(NumId mapSetId)
        {
            mapSetIndex?.Flush(mapSetId);
            miscIndex?.Flush(MISC_INDEX_KEY);
            DataStore.Remove<MapSetItem>(mapSetId);
        }

        public void FlushMap(NumId mapId)
        {
            mapIndex?.Flush(mapId);
            miscIndex?.Flush(MISC_INDEX_KEY);
            DataStore.Remove<MapGridViewItem>(mapId);
        }

        public void FlushTraitData()
        {
            traitIndex?.Flush(TRAIT_INDEX_KEY);
        }

        /// <summary>
        /// With no map ids, or when none yields a map-set index entry, the value is added to misc
        /// here.
        /// </summary>
        protected void CacheConnectors<TKey, TValue>(TKey key, TValue value, params NumId[] mapIds)
        {
            bool isIndexed = false;
            foreach (var mapId in mapIds)
            {
                if (IndexByMap(mapId, key, value))
                {
                    isIndexed = true;
                }
            }
            if (!isIndexed)
            {
                AddToIndex(miscIndex, MISC_INDEX_KEY, key, value);
            }
        }

        protected bool AddToIndex<TIndexKey, TKey, TValue>(IDataStoreIndex index, TIndexKey indexKey, TKey key,
            TValue value)
        {
            // Without an index, the value is stored directly and false is returned, so callers
            // count it as not indexed.
            if (index == null)
            {
                DataStore.Set(key, value);
                return false;
            }
            index.Add(indexKey, key, value);
            return true;
        }
    }
}
