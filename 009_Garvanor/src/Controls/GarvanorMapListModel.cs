/*
 * Adapts the base map list model so that maps, map items and map-set membership are read from
 * stores that Hades resolves for the owning browser control. Each method falls back to the base
 * behaviour whenever the store it needs is null. A map search by name goes through a
 * SingleTaskExecutor: SearchMaps works out a map-set accession, the executor runs
 * searchMaps_execute and reports busy changes through searchMaps_busyChanged, and
 * searchMaps_complete then opens a SearchForm with the hits. ShowMapSearchResults builds the same
 * kind of SearchResult from a list that has already been found and opens the form directly. Both
 * paths turn grid items into hits through ToMapSearchHits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Qualara;
using Qualara.Db;
using Qualara.DataStore;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Plate;
using NorveRel.Search;
using NorveRel.Session;
using NorveRel.Tree;
using Garvanor.IoC;
using Garvanor.Forms.Search;
using LandaNor;

namespace Garvanor.Controls
{
    /// <summary>
    /// A MapListModel for Garvanor.
    /// </summary>
    public class GarvanorMapListModel : MapListModel
    {
        /// <summary>
        /// Owning browser control. It supplies MaxMapsInList and MapStage, and it is the parent of
        /// every search form this model opens.
        /// </summary>
        private readonly GarvanorMapBrowserControl parent;
        public PlateStore PlateStore { get; set; }
        public PropertyStore PropertyStore { get; set; }
        public IDataStore DataStore { get; set; }
        public ISearchMetadataDao SearchMetadataDao { get; set; }
        private readonly SingleTaskExecutor<SearchMapsArgs, SearchResult> searchMapsExecutor;

        public GarvanorMapListModel(GarvanorMapBrowserControl mbc)
            : base(null, null, null)
        {
            // The base is constructed with nulls. These inherited members are then filled from the
            // services that Hades resolves for the control.
            queue = Hades.Get<QualaraTaskQueue>(mbc);
            dbBucket = Hades.GetDbBucket(mbc);
            Logger = Hades.Get<ISessionLogger>(mbc);
            PlateStore = Hades.Get<PlateStore>(mbc);
            PropertyStore = Hades.Get<PropertyStore>(mbc);
            DataStore = Hades.Get<IDataStore>(mbc);
            SearchMetadataDao = Hades.Get<ISearchMetadataDao>(mbc);

            parent = mbc;
            searchMapsExecutor = new SingleTaskExecutor<SearchMapsArgs, SearchResult>(searchMaps_execute, searchMaps_complete, searchMaps_busyChanged, mbc);
            searchMapsExecutor.AlwaysExecute = true;
        }

        /// <summary>
        /// Passes parent.MaxMapsInList as the limit to PlateStore inside a performance-tracking
        /// scope. UpdateMapCache is overridden below to do nothing, so the returned list is not
        /// cached.
        /// </summary>
        public override MapItemList GetMapsForMapSet(NumId mapSetId)
        {
            if (PlateStore == null)
            {
                return base.GetMapsForMapSet(mapSetId);
            }

            using (SessionLogger.TrackPerformance(Logger, "GarvanorMapListModel.GetMapsForMapSet", mapSetId))
            {
                var mapItems = PlateStore.GetMapsForMapSet(mapSetId, parent.MaxMapsInList, false);
                UpdateMapCache(mapSetId, mapItems);
                return mapItems;
            }
        }

        /// <summary>
        /// Makes the same PlateStore call as the overload above, under its own tracking label. It
        /// falls back to the base overload only when PlateStore is null.
        /// </summary>
        public override MapItemList GetMapsForMapSet(NumId mapSetId, int maxMaps)
        {
            if (PlateStore == null)
            {
                return base.GetMapsForMapSet(mapSetId, maxMaps);
            }

            using (SessionLogger.TrackPerformance(Logger, "GarvanorMapListModel.GetMapsForMapSet.FirstN", mapSetId))
            {
                var mapItems = PlateStore.GetMapsForMapSet(mapSetId, parent.MaxMapsInList, false);

                UpdateMapCache(mapSetId, mapItems);
                return mapItems;
            }
        }

        public override void UpdateMapCache(NumId mapSetId, MapItemList result)
        {
            // don't update the cache because result is probably an incomplete list
        }

        /// <summary>
        /// With a PropertyStore present, the item comes straight from PropertyStore.GetMapItem and
        /// is timed under the label shown.
        /// </summary>
        protected override MapGridViewItem DoLoadMap(NumId mapId, ITaskStatus status)
        {
            if (PropertyStore == null)
                return base.DoLoadMap(mapId, status);

            using (SessionLogger.TrackPerformance(Logger, "GarvanorMapListModel.GetMapItemAsync", mapId))
            {
                return PropertyStore.GetMapItem(mapId);
            }
        }

        /// <summary>
        /// Prefers the map set recorded on the map item. For a map whose item carries a valid
        /// MapSetId, that id is returned. A null PropertyStore, a null item or an invalid id all
        /// fall through to the base lookup. DoLoadMap is called here with a null status.
        /// </summary>
        public override NumId GetMapSetForMap(NumId mapId)
        {
            if (PropertyStore != null)
            {
                var mapItem = DoLoadMap(mapId, null);
                if (mapItem != null)
                {
                    if (mapItem.MapSetId.IsValid)
                        return mapItem.MapSetId;
                }
            }
            return base.GetMapSetForMap(mapId);
        }

        /// <summary>
        /// Value-equal key of a search request. Two instances are equal when the map-set id,
        /// keyword and accession all match, and two null strings count as equal.
        /// </summary>
        private struct SearchMapsArgs : IEquatable<SearchMapsArgs>
        {
            public readonly NumId MapSetId;
            public readonly string Keyword;
            public readonly string MapSetAccession;

            public SearchMapsArgs(NumId mapSetId, string keyword, string mapSetAccession)
            {
                MapSetId = mapSetId;
                Keyword = keyword;
                MapSetAccession = mapSetAccession;
            }

            public bool Equals(SearchMapsArgs other)
            {
                return Equals(MapSetId, other.MapSetId) && Equals(Keyword, other.Keyword) &&
                       Equals(MapSetAccession, other.MapSetAccession);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                // Rejects a boxed value of any other type before the unboxing cast, which would
                // otherwise throw.
                if (obj.GetType() != GetType())
                {
                    return false;
                }
                return Equals((SearchMapsArgs)obj);
            }

            public override int GetHashCode()
            {
                // Combines the fields by multiply-xor in unchecked arithmetic, so overflow wraps
                // instead of throwing, and a null string adds 0. For example, for map-set hash h
                // with a null keyword and a null accession, the result is ((h*397)^0)*397^0, that
                // is h*157609 wrapped to 32 bits.
                unchecked
                {
                    int hashCode = MapSetId.GetHashCode();
                    hashCode = (hashCode * 397) ^ (Keyword == null ? 0 : Keyword.GetHashCode());
                    hashCode = (hashCode * 397) ^ (MapSetAccession == null ? 0 : MapSetAccession.GetHashCode());
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Forwards the executor's busy flag to SearchBusyChanged listeners.
        /// </summary>
        private void searchMaps_busyChanged(bool isBusy)
        {
            OnSearchBusyChanged(new SearchBusyChangedEventArgs(isBusy));
        }

        /// <summary>
        /// The SearchQuery only records in the result what was asked for. The DAO call receives
        /// just the keyword and map-set id, not the accession, and Success is set to true whatever
        /// the DAO returns.
        /// </summary>
        private SearchResult searchMaps_execute(SearchMapsArgs arg)
        {
            var query = new SearchQuery
            {
                Subject = SearchSubject.MAP,
                Topic = SearchTopic.KEYWORD,
                Keywords = arg.Keyword,
                KeywordsArray = new[] { arg.Keyword },
                MapSetId = arg.MapSetId,
                MapSetAccession = arg.MapSetAccession,
                MapName = arg.Keyword,
                IsValid = true
            };

            // Hits built here carry their map's own accession, because null is passed for every hit.
            var list = ToMapSearchHits(SearchMetadataDao.SearchMaps(null, null, arg.Keyword, arg.MapSetId, false), null);

            return new SearchResult
            {
                Query = query,
                Success = true,
                Hits = list,
            };
        }

        /// <summary>
        /// Clears the busy state first, then opens the search form only for a successful result.
        /// </summary>
        private void searchMaps_complete(SearchMapsArgs arg, SearchResult result)
        {
            OnSearchBusyChanged(new SearchBusyChangedEventArgs(false));
            if (result.Success)
            {
                ShowSearchForm(result);
            }
        }

        /// <summary>
        /// Works out the accession in this order: the selected map's MapSetAccession, then its
        /// MapSetName, then the Accession of the MapSetItem stored under mapSetId. It returns true
        /// once the request is handed to the executor, whatever the search finds.
        /// </summary>
        public override bool SearchMaps(NumId mapSetId, string mapName)
        {
            string mapSetAccession = null;
            var mapItem = SelectedMap;
            if (mapItem != null)
            {
                mapSetAccession = mapItem.MapSetAccession ?? mapItem.MapSetName;
            }

            // Covers two cases: no map is selected, or the selected map has a null or empty
            // accession and name. Then the DataStore lookup decides, and a missing MapSetItem
            // leaves the accession null.
            if (string.IsNullOrEmpty(mapSetAccession))
            {
                MapSetItem mapSet = DataStore.Get<MapSetItem>(mapSetId);
                if (mapSet != null)
                {
                    mapSetAccession = mapSet.Accession;
                }
            }
            searchMapsExecutor.Execute(new SearchMapsArgs(mapSetId, mapName, mapSetAccession));
            return true;
        }

        /// <summary>
        /// Returns true on every path. With no parent, no map stage or no found maps, it shows
        /// nothing.
        /// </summary>
        public override bool ShowMapSearchResults(string mapName, IList<MapGridViewItem> foundMaps)
        {
            if (parent == null || parent.MapStage == null)
            {
                return true;
            }

            if (foundMaps == null || foundMaps.Count < 1)
            {
                return true;
            }

            // The first map's accession and name describe the whole result. Passing this accession
            // to ToMapSearchHits stamps it on every hit. If it is null, each hit keeps its own
            // accession instead.
            var mapSetAccession = foundMaps[0].MapSetAccession;

            var query = new SearchQuery
            {
                Subject = SearchSubject.MAP,
                Topic = SearchTopic.KEYWORD,
                Keywords = mapName,
                KeywordsArray = new[] { mapName },
                MapSetName = foundMaps[0].MapSetName,
                MapSetAccession = mapSetAccession,
                MapName = mapName,
                IsValid = true
            };
            var list = ToMapSearchHits(foundMaps, mapSetAccession);

            var result = new SearchResult
            {
                Query = query,
                Success = true,
                Hits = list,
            };
            ShowSearchForm(result);

            return true;
        }

        /// <summary>
        /// Each hit gets the accession argument, or the map's own where the argument is null.
        /// </summary>
        private IList ToMapSearchHits([CanBeNull] IEnumerable<MapGridViewItem> foundMaps, string mapSetAccession)
        {
            // A null input yields an empty list rather than null, so Hits built from it is never
            // null.
            if (foundMaps == null)
            {
                return new List<SearchHit>();
            }

            return foundMaps.Select(map => new MapSearchHit
            {
                MapId = map.MapId,
                MapName = map.MapName,
                MapSetId = map.MapSetId,
                MapSetName = map.MapSetName,
                MapSetAccession = mapSetAccession ?? map.MapSetAccession,
                DistanceUnit = map.DistanceUnit,
                MapLength = map.LengthValue
            }).Cast<SearchHit>().ToList();
        }

        /// <summary>
        /// Shows the form modally over the main form only if the form accepts the result. The
        /// return value reports whether the form was shown.
        /// </summary>
        private bool ShowSearchForm(SearchResult result)
        {
            var form = new SearchForm(parent, parent.MapStage);
            if (form.CanDisplaySearchResult(result))
            {
                form.DisplaySearchResult(result);
                form.ShowDialog(MainForm.MainFormInstance);

                return true;
            }
            return false;
        }
    }
}
