/*
 * Declares lookups over map sets, their maps, tracks, chromosomes and groups, along with map
 * matching and coordinate links between two maps or tracks, nearly all keyed by NumId. Several
 * calls come in pairs, single and batch or by id and by name, so an implementation has to serve
 * both shapes.
 */
using System.Collections.Generic;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Match;
using NorveRel.Plate;
using NorveRel.Search;
using Qualara.Common;
using Qualara.Db;
using System.Drawing;

namespace NorveRel.Tree
{
    /// <summary>
    /// The calls that ChainedMapDao hands on along its chain.
    /// </summary>
    public interface IMapDao : IDao
    {
        IList<GroupInfo> GetTrackIds(NumId mapSetId);
        MapItemList GetGridViewItems(NumId mapSetId, int? maxMaps = null);
        MapItemList GetChromosomeMaps(NumId mapSetId);
        /// <summary>
        /// All three filters default to null, so callers may pass none of them.
        /// </summary>
        IList<MapSetTreeNode> GetTreeHierarchy(ICollection<MapType> includedMapTypes = null, ICollection<MapType> excludedMapTypes = null, string qualityQualifier = null);
        /// <summary>
        /// Takes the same filters as the overload above and also returns, through mapsByMapSet, map
        /// item lists paired with map set ids.
        /// </summary>
        IList<MapSetTreeNode> GetTreeHierarchy(ICollection<MapType> includedMapTypes, ICollection<MapType> excludedMapTypes, out IEnumerable<KeyValuePair<NumId, MapItemList>> mapsByMapSet, string qualityQualifier = null);
        IDictionary<MapIdentifier, MapItem> MatchMaps(IList<MapIdentifier> mapIndentifiers);
        MapGridViewItem GetMapItem(NumId mapId);
        IList<MapGridViewItem> GetMapsById(ICollection<NumId> mapIds);
        IList<MapGridViewItem> GetMapsByGenomeDnaId(ICollection<NumId> genomeDnaIds);
        IEnumerable<MapSetItem> LoadMapSetsById(ICollection<NumId> mapSetIds);
        IList<string> GetDistinctTrackNames(NumId mapSetId, params TrackType[] trackTypes);
        MapSetPropertiesDb GetMapSetProperties(NumId mapSetId);
        MapSetItem LoadMapSet(string accessionNo);
        string LoadMapSetQualifier(NumId mapSetId, string qualifier);
        /// <summary>
        /// Two matching forms: this one takes external maps and criteria for a selected map set and
        /// returns grid items keyed by NumId; the next takes one request and returns a MatchTable.
        /// </summary>
        IDictionary<NumId, MapGridViewItem> FindMatchingMaps(NumId selectedMapSetId, IList<ExternalMapInfo> externalMaps, IList<MatchCriteria> criteria);
        MatchTable FindMatchingMaps(CriteriaMapMatchRequest request);
        ICollection<MapGridViewItem> FindExactMatchingMaps(NumId mapSetId, ICollection<string> mapNames, bool byAccession, bool byName);
        IDictionary<NumId, GroupInfo> GetAllGroups();
        IList<ChromosomeInfo> GetChromosomes(NumId organismId);
        IList<ChromosomeInfo> GetChromosomes(NumId organismId, NumId genomeDnaRunId);
        IList<IntervalF> GetMapSizesForMapSet(NumId mapSetId);
        /// <summary>
        /// Two ways to pick the pair: by map ids with track names here, or by track ids with
        /// optional track types below; both return a list of PointF.
        /// </summary>
        IList<PointF> GetLinkedCoords(NumId mapIdX, NumId mapIdY, string trackNameX, string trackNameY);
        IList<PointF> GetLinkedCoords(NumId trackIdX, NumId trackIdY, TrackType? trackTypeX, TrackType? trackTypeY);
        int GetGenomeDnaLength(NumId genomeDnaId);
        IList<TrackInfo> GetDistinctTrackInfos(NumId mapSetId);
        MapSetItem LoadMapSet(NumId mapSetId);
        MapSetItem LoadMapSetForMap(NumId mapId);
        string GetOrganismsLink();
        TrackInfo LoadTrackInfo(NumId trackId);
        IList<TrackInfo> LoadTrackInfos(ICollection<NumId> trackIds);
        MapPropertiesInfo LoadMapProperties(NumId mapId);
        int GetMapTranslationCode(NumId mapId);
    }
}
