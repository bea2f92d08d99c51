using System;
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Tree
{
    /// <summary>
    /// The model behind the list of maps of a map set: it loads and caches the maps, finds maps
    /// by name, and keeps the selected and the pinned maps.
    /// </summary>
    public interface IMapListModel
    {
        IMapItem SelectedMap { get; set; }
        void UpdateMapCache(NumId mapSetId, MapItemList result);

        event EventHandler<MapPinnedEventArgs> MapPinnedChanged;
        event EventHandler<SelectedMapChangedEventArgs> SelectedMapChanged;
        event EventHandler<MapLoadedEventArgs> MapItemLoaded;
        event EventHandler<SearchBusyChangedEventArgs> SearchBusyChanged;

        bool IsMapPinned(NumId mapId);
        void SetMapPinned(NumId mapId, bool isPinned);
        bool ShowMapSearchResults(string mapName, IList<MapGridViewItem> foundMaps);
        MapItemList GetMapsForMapSet(NumId mapSetId);
        MapItemList GetMapsForMapSet(NumId mapSetId, int maxMaps);
        MapItemList GetCachedMapsForMapSet(NumId mapSetId);
        bool SearchMaps(NumId mapSetId, string mapName);
        NumId GetMapSetForMap(NumId mapId);
        MapGridViewItem GetMapItem(NumId mapId);
        MapGridViewItem GetMapItemAsync(NumId mapId);
    }
}
