/*
 * Loads map grid items by id for the batching base loader. Misses are fetched in one tree-store
 * call, and hits are read from the tree store's data store.
 */
using Qualara.Db;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Tree;

namespace NorveRel.DataStore
{
    public class BatchedMapLoader : BatchedObjectLoader<NumId, MapGridViewItem>
    {
        public TreeStore TreeStore { get; set; }

        protected override ICollection<KeyValuePair<NumId, MapGridViewItem>> LoadItems(ICollection<NumId> keys)
        {
            return TreeStore.GetMapsById(keys).Select(map => new KeyValuePair<NumId, MapGridViewItem>(map.MapId, map)).ToList();
        }

        protected override bool TryGetFromCache(NumId key, out MapGridViewItem item)
        {
            return TreeStore.DataStore.TryGetValue(key, out item);
        }

        /// <summary>
        /// Empty, so loaded maps are not stored by this loader.
        /// </summary>
        protected override void AddToCache(NumId key, MapGridViewItem item)
        {
        }
    }
}
