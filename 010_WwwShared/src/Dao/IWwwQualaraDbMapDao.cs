/*
 * Declares the queries an implementation must answer about map sets, their maps and tracks, all
 * keyed by NumId: map sets one at a time, in batches or per organism, a set's maps, map ids and
 * counts, per-set track counts and track names, and a map's translation code. The set filters are
 * optional collections that default to null.
 */
using System.Collections.Generic;
using Qualara.Db;
using WwwShared.Common;
using WwwShared.Map;

namespace WwwShared.Dao
{
    /// <summary>
    /// Map sets, maps and tracks of the database, as the web side and the BLAST database export
    /// read them.
    /// </summary>
    public interface IWwwQualaraDbMapDao
    {
        WwwMapSetItem GetMapSetItem(NumId mapSetId);

        IList<WwwMapSetItem> GetMapSetItem(IEnumerable<NumId> mapSetIds, bool getExtProperties = false);

        IList<WwwMapSetItem> GetMapSetItemList(bool getExtProperties = false);

        IList<WwwMapSetItem> GetMapSetItemsForOrganismId(NumId organismId);

        IList<WwwMapItem> GetMapItemListForMapSetId(NumId mapSetId, int fromOrderNumber = 0, int maxCount = 0, string nameFilter = null);

        IList<WwwMapItem> GetChromosomeMapItemListForMapSetId(NumId mapSetId);

        IEnumerable<NumId> GetMapIdList(ICollection<NumId> mapSetIds = null);

        int GetMapsCount(ICollection<NumId> mapSetIds = null);

        IEnumerable<KeyValuePair<NumId, int>> GetTracksCountInMapSets(ICollection<NumId> mapSetIds = null);

        IEnumerable<TrackShortSearchInfo> GetTrackNamesList(ICollection<NumId> mapSetIds = null);

        int GetMapTranslationCode(NumId mapId);
    }
}
