/*
 * Holds a set of map rows together with a total count, and combines two such sets by map ID. Both
 * `Merge` overloads return an existing input when the other input is null or empty. Otherwise they
 * build the merged list in `MergeMapLists`, which keys rows by `MapId` and keeps an existing row
 * only if it is fully loaded. `Clone` copies the list but reuses the same row objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Tree
{
    /// <summary>
    /// Represents a set of maps, including metadata about total number of maps on the database and any additional attributes.
    /// </summary>
    public class MapItemList : ICloneable
    {
        public IList<MapGridViewItem> Maps { get; set; }
        /// <summary>
        /// This count is kept separately from `Maps.Count`, and neither merge recomputes it from
        /// the rows.
        /// </summary>
        public int TotalCount { get; set; }

        public MapItemList()
        {
            this.Maps = new List<MapGridViewItem>();
        }

        public override string ToString()
        {
            return string.Format(
                  "MapItemList (total {0}: [{1}]",
                  TotalCount,
                  Maps == null 
                       ? "null" 
                       : QualaraUtil.JoinString<object>(Maps, ", ", obj => 
                           {
                               // Any item that does not implement `IMapItem` is shown as "???"
                               // instead of throwing.
                               var map = obj as IMapItem;
                               return (map == null) ? "???" : String.Format("{0} ('{1}')", map.MapId, map.MapName);
                           }));
        }

        public static MapItemList Merge(MapItemList mapListA, MapItemList mapListB)
        {
            // A null argument returns the other argument instance itself, not a copy.
            if (mapListA == null)
                return mapListB;
            if (mapListB == null)
                return mapListA;
            // The total is the larger of the two, not their sum; totals of 50 and 80 give 80.
            return new MapItemList {
                TotalCount = Math.Max(mapListA.TotalCount, mapListB.TotalCount),
                Maps       = MergeMapLists(mapListA.Maps, mapListB.Maps)
            };
        }

        public static MapItemList Merge(MapItemList mapListA, ICollection<MapGridViewItem> listB) 
        {
            // Returns `mapListA` unchanged (or a new empty list) so that a null or empty addition
            // produces no new object.
            if (listB == null || listB.Count == 0)
                return mapListA ?? new MapItemList();

            MapItemList result;
            if (mapListA != null)
            {
                result = new MapItemList {TotalCount = mapListA.TotalCount};
                result.Maps = MergeMapLists(mapListA.Maps, listB);
            }
            else
                result = new MapItemList { 
                    TotalCount = 0, 
                    Maps       = listB.CastList<MapGridViewItem>()
                };

            return result;
        }

        private static IList<MapGridViewItem> MergeMapLists(ICollection<MapGridViewItem> mapsA, ICollection<MapGridViewItem> mapsB)
        {
            if (mapsA == null || mapsA.Count == 0)
                return mapsB.CastList<MapGridViewItem>();
            if (mapsB == null || mapsB.Count == 0)
                return mapsA.CastList<MapGridViewItem>();

            var mapIdMap = new Dictionary<NumId, MapGridViewItem>();
            // If `mapsA` holds two rows with the same ID, the later one overwrites the earlier.
            foreach (var map in mapsA)
            {
                mapIdMap[map.MapId] = map;
            }

            foreach (var map in mapsB)
            {
                // A row from `mapsB` replaces an existing entry only when that ID is new or the
                // existing row is not fully loaded; if ID 7 is fully loaded in A, A's row is kept.
                if (!mapIdMap.TryGetValue(map.MapId, out MapGridViewItem entry) || !entry.IsFullyLoaded())
                {
                    mapIdMap[map.MapId] = map;
                }
            }

            // The result comes from the dictionary values and is not sorted.
            return mapIdMap.Values.ToList();
        }

        public object Clone()
        {
            // This is a shallow copy: the new list holds the same row objects, and a null `Maps`
            // makes `ToList` throw.
            return new MapItemList
            {
                TotalCount = this.TotalCount,
                Maps = this.Maps.ToList()
            };
        }
    }
}
