/*
 * Holds the current search hits and groups them by map set and by map for the summary view.
 * Setting Hits empties the hit lists of every known map-set summary and rebuilds the id index. It
 * then files each hit that has both a map set id and a map id into a HitMapSetSummary, which files
 * it again into a per-map HitMapSummary. Map-set summaries are never removed, so details loaded
 * through MapSetDetailsLoaded survive later hit changes. Loading details replaces the map-set item
 * and the map items, records the position range and marks the summary loaded.
 */
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Search;
using NorveRel.Tree;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvanor.Controls.SearchHitSummary
{
    public class SearchHitSummaryModel
    {
        #region Properties
        /// <summary>
        /// The getter returns a copy of the list. The setter treats null as empty.
        /// </summary>
        public IList<SearchHit> Hits {
            get
            {
                var list = hits.ToList();
                return list;
            }

            set
            {
                ClearHits();
                if (value != null)
                {
                    hits.AddRange(value);
                }
                OnHitsChanged();
            } 
        }
        #endregion

        #region Private variables
        /// <summary>
        /// Keyed by map set id. Entries are added while hits are grouped and are never removed.
        /// </summary>
        private readonly IDictionary<NumId, HitMapSetSummary> mapSetInfos;
        /// <summary>
        /// When ids repeat, only the first hit with a given id is indexed.
        /// </summary>
        private readonly IDictionary<NumId, SearchHit> searchHitsById;
        private readonly IList<SearchHit> hits;
        
        #endregion

        #region Constructors
        public SearchHitSummaryModel()
        {
            mapSetInfos = new Dictionary<NumId, HitMapSetSummary>();
            hits = new List<SearchHit>();
            searchHitsById = new Dictionary<NumId, SearchHit>();
        }
        #endregion

        /// <summary>
        /// Returns false for a map set that no hit has introduced yet.
        /// </summary>
        public bool IsLoaded(NumId mapSetId)
        {
            if (mapSetInfos.TryGetValue(mapSetId, out var mapSetInfo))
            {
                return mapSetInfo.IsLoaded;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the id is not indexed.
        /// </summary>
        public SearchHit GetHitById(NumId id)
        {
            searchHitsById.TryGetValue(id, out var searchHit);
            return searchHit;
        }

        /// <summary>
        /// Details for a map set that no hit belongs to are ignored, because no summary exists to
        /// receive them.
        /// </summary>
        public void MapSetDetailsLoaded(MapSetItem loadedMapSetItem, IList<MapGridViewItem> loadedMaps)
        {
            if(!mapSetInfos.TryGetValue(loadedMapSetItem.MapSetId, out var mapSetInfo)) { return; }
            mapSetInfo.DetailsLoaded(loadedMapSetItem, loadedMaps);
        }

        /// <summary>
        /// Returns null for an unknown map set id.
        /// </summary>
        public HitMapSetSummary GetMapSetInfo(NumId mapSetId)
        {
            mapSetInfos.TryGetValue(mapSetId, out var mapSetInfo);
            return mapSetInfo;
        }

        private void ClearHits()
        {
            hits.Clear();
            searchHitsById.Clear();
            foreach(var info in mapSetInfos.Values)
            {
                info.ClearHits();
            }
        }

        /// <summary>
        /// Every hit is indexed by id, but only hits with both a map set id and a map id are
        /// grouped. A new map-set summary starts with an empty distance unit until loaded details
        /// replace its item. Hits with duplicate ids are still grouped once per occurrence.
        /// </summary>
        private void OnHitsChanged()
        {
            searchHitsById.Clear();
            foreach(var hit in hits)
            {
                if (!searchHitsById.ContainsKey(hit.Id))
                {
                    searchHitsById.Add(hit.Id, hit);
                }

                if (hit.MapSetId.HasValue)
                {
                    if (hit.MapId.HasValue)
                    {
                        if (!mapSetInfos.TryGetValue(hit.MapSetId.Value, out var mapSetInfo))
                        {
                            mapSetInfo = new HitMapSetSummary(hit.MapSetId.Value, hit.MapSetName, string.Empty);
                            mapSetInfos.Add(hit.MapSetId.Value, mapSetInfo);
                        }
                        mapSetInfo.AddHit(hit);
                    }                
                }
            }
        }
    }

    /// <summary>
    /// Summarises one map set's hits per map, together with the map set's position range once its
    /// details are loaded.
    /// </summary>
    public class HitMapSetSummary
    {
        #region Properties
        /// <summary>
        /// Read from the current item, which DetailsLoaded replaces with the loaded one.
        /// </summary>
        public Qualara.Db.NumId MapSetId
        {
            get
            {
                return mapSetItem.MapSetId;
            }
        }

        public MapSetItem MapSetItem
        {
            get
            {
                return this.mapSetItem;
            }
        }

        public string MapSetName { get; }
        public string DistanceUnit { get; }

        public bool IsLoaded
        {
            get
            {
                return isLoaded;
            }
        }
        /// <summary>
        /// These stay null until details are loaded. If no loaded map has both a start and an end,
        /// they end up as double.MinValue and double.MaxValue.
        /// </summary>
        public double? MaxPosition { get; protected set; }
        public double? MinPosition { get; protected set; }

        /// <summary>
        /// Returns clones in dictionary order; the map manager sorts them itself.
        /// </summary>
        public IList<HitMapSummary> MapSummaries
        {
            get
            {
                var list = mapHits.Values.Select(mh => (HitMapSummary)mh.Clone()).ToList();
                return list;
            }
        } 
        #endregion

        #region Private variables
        private MapSetItem mapSetItem;
        private readonly IDictionary<Qualara.Db.NumId, HitMapSummary> mapHits;
        private bool isLoaded; 
        #endregion

        #region Constructors
        public HitMapSetSummary(Qualara.Db.NumId mapSetId, string mapSetName, string distanceUnit)
        {
            mapSetItem = new MapSetItem() { MapSetId = mapSetId, DisplayName = mapSetName, DistanceUnit = distanceUnit};
            mapHits = new Dictionary<Qualara.Db.NumId, HitMapSummary>();
        } 
        #endregion

        /// <summary>
        /// A null item is ignored. Maps missing from the dictionary get a new per-map summary, so
        /// maps without hits still get a column. Each map's range is normalised before the overall
        /// range is widened; for example, a start of 120 and an end of 30 count as a minimum of 30
        /// and a maximum of 120. Maps with a missing start or end do not affect the range.
        /// </summary>
        public void DetailsLoaded(MapSetItem loadedMapSetItem, IList<MapGridViewItem> maps)
        {
            if(loadedMapSetItem == null) { return; }
            mapSetItem = loadedMapSetItem;
            double max = double.MinValue;
            double min = double.MaxValue;
            
            foreach(var map in maps)
            {
                if(!mapHits.TryGetValue(map.MapId, out var hitMap))
                {
                    hitMap = new HitMapSummary(map.MapId, map.MapName);
                    mapHits.Add(map.MapId, hitMap);
                }
                hitMap.DetailsLoaded(map);

                double currentMax;
                double currentMin;
                if (map.Start.HasValue)
                {
                    if (map.End.HasValue)
                    {
                        if(map.Start.Value < map.End.Value)
                        {
                            currentMax = map.End.Value;
                            currentMin = map.Start.Value;
                        }
                        else
                        {
                            currentMax = map.Start.Value;
                            currentMin = map.End.Value;
                        }

                        if(currentMax > max) { max = currentMax; }
                        if(currentMin < min) { min = currentMin; }
                    }
                }
                
            }
            MaxPosition = max;
            MinPosition = min;
            isLoaded = true;
        }
        /// <summary>
        /// Returns null for an unknown map; otherwise returns a copy of that map's hits.
        /// </summary>
        public IList<SearchHit> GetHitsForMap(Qualara.Db.NumId mapId)
        {
            if (!mapHits.TryGetValue(mapId, out var hitMap)) { return null; }
            return hitMap.Hits;
        }
        /// <summary>
        /// Hits without both ids are ignored. The first hit seen for a map supplies that map's
        /// placeholder name.
        /// </summary>
        public void AddHit(SearchHit hit)
        {
            if (!hit.MapSetId.HasValue) { return; }
            if (!hit.MapId.HasValue) { return; }
            if (!mapHits.TryGetValue(hit.MapId.Value, out var mapSetInfo))
            {
                mapSetInfo = new HitMapSummary(hit.MapId.Value, hit.MapName);
                mapHits.Add(hit.MapId.Value, mapSetInfo);
            }
            mapSetInfo.AddHit(hit);
        }

        /// <summary>
        /// Keeps the per-map summaries and their loaded items, and empties only their hit lists.
        /// </summary>
        public void ClearHits()
        {
            foreach(var hitMap in mapHits.Values)
            {
                hitMap.ClearHits();
            }
        }
    }

    /// <summary>
    /// Holds one map's item and its hits. Clones copy the hit list but share the map item and the
    /// hit objects.
    /// </summary>
    public class HitMapSummary : ICloneable
    {
        #region Properties
        public Qualara.Db.NumId MapId
        {
            get
            {
                return mapItem.MapId;
            }
        }

        public MapGridViewItem MapItem
        {
            get
            {
                return this.mapItem;
            }
        }

        public IList<SearchHit> Hits
        {
            get
            {
                var hits = this.hits.ToList();
                return hits;
            }
        }
            
        public bool IsLoaded {
            get
            {
                return isLoaded;
            }
        }
        #endregion

        #region Private variables
        /// <summary>
        /// Orders summaries by their map items using MapGridViewItem.ORDER_NAME_COMPARER; null
        /// summaries are passed through as null items.
        /// </summary>
        public static IComparer<HitMapSummary> COMPARER = new HitMapSummaryComparer();
        protected class HitMapSummaryComparer : IComparer<HitMapSummary>
        {
            private readonly IComparer<MapGridViewItem> comparer;
            public HitMapSummaryComparer()
            {
                comparer = NorveRel.Tree.MapGridViewItem.ORDER_NAME_COMPARER;
            }
            public int Compare(HitMapSummary x, HitMapSummary y)
            {
                return comparer.Compare(x?.mapItem, y?.MapItem);
            }
        }
        private MapGridViewItem mapItem;
        private readonly IList<SearchHit> hits;
        private bool isLoaded;
        #endregion

        #region Constructors
        /// <summary>
        /// Starts with a placeholder item that carries only the id and the name, until
        /// DetailsLoaded supplies the real one.
        /// </summary>
        public HitMapSummary(Qualara.Db.NumId mapId, string mapName)
        {
            mapItem = new MapGridViewItem(mapId)
            {
                MapName = mapName,
            };
            hits = new List<SearchHit>();
        }
        /// <summary>
        /// Used by Clone; it copies the list so the clone's hits can change independently of the
        /// original.
        /// </summary>
        protected HitMapSummary(MapGridViewItem mapItem, bool isLoaded, IList<SearchHit> hits)
        {
            this.mapItem = mapItem;
            this.isLoaded = isLoaded;
            this.hits = hits.ToList();
        }
        #endregion

        public void AddHit(SearchHit hit)
        {
            this.hits.Add(hit);
        }

        /// <summary>
        /// A null item is ignored. Otherwise the loaded item replaces the placeholder and the
        /// summary counts as loaded.
        /// </summary>
        public void DetailsLoaded(MapGridViewItem loadedMapItem)
        {
            if(loadedMapItem == null) { return; }
            this.mapItem = loadedMapItem;
            this.isLoaded = true;
        }

        public void ClearHits()
        {
            this.hits.Clear();
        }

        public object Clone()
        {
            return new HitMapSummary(mapItem, isLoaded, hits);
        }
    }
}
