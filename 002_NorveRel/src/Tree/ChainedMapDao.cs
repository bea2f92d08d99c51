/*
 * Implements the map data-access interface as a chain. The class derives from ChainedDao over
 * IMapDao, and every interface member is a one-line forwarder: it hands the inherited Execute a
 * lambda that calls the same member, with the same arguments, on an IMapDao. Which chained
 * instances the lambda runs against, and which result comes back, is decided by Execute. No member
 * here adds filtering, caching or merging of its own. The only member with extra logic is the
 * GetTreeHierarchy overload with an out parameter, which needs a captured local to carry that
 * value out.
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
    public class ChainedMapDao : ChainedDao<IMapDao>, IMapDao
    {
        /// <summary>
        /// Calls the base constructor with no arguments, so no daos are supplied at construction.
        /// </summary>
        public ChainedMapDao()
            : base()
        {
        }

        /// <summary>
        /// Hands the given daos to the base in the order given. The params form lets callers write
        /// new ChainedMapDao(a, b) as well as pass an array.
        /// </summary>
        public ChainedMapDao(params IMapDao[] daos) : base(daos)
        {
        }

        public IList<GroupInfo> GetTrackIds(NumId mapSetId)
        {
            // Like every forwarder below, the lambda captures the arguments and calls the same
            // member on whichever IMapDao Execute supplies, and Execute's result is returned as
            // is.
            return Execute(d => d.GetTrackIds(mapSetId));
        }
        public MapItemList GetGridViewItems(NumId mapSetId, int? maxMaps = null)
        {
            // maxMaps is forwarded untouched, so null reaches the chained dao as null rather than
            // being replaced by a default here.
            return Execute(d => d.GetGridViewItems(mapSetId, maxMaps));
        }
        public MapItemList GetChromosomeMaps(NumId mapSetId)
        {
            return Execute(d => d.GetChromosomeMaps(mapSetId));
        }
        public IList<MapSetTreeNode> GetTreeHierarchy(ICollection<MapType> includedMapTypes = null, ICollection<MapType> excludedMapTypes = null,
            string qualityQualifier = null)
        {
            // Omitted filters default to null and are forwarded as null; what a null type set
            // means is left to the chained dao.
            return Execute(d => d.GetTreeHierarchy(includedMapTypes, excludedMapTypes, qualityQualifier));
        }
        public IList<MapSetTreeNode> GetTreeHierarchy(ICollection<MapType> includedMapTypes, ICollection<MapType> excludedMapTypes,
            out IEnumerable<KeyValuePair<NumId, MapItemList>> mapsByMapSet, string qualityQualifier = null)
        {
            // A lambda cannot capture or assign an out parameter, so the chained call writes into
            // this local instead, and the local is copied to mapsByMapSet after Execute returns.
            IEnumerable<KeyValuePair<NumId, MapItemList>> maps = null;
            // If the lambda runs more than once, maps keeps the value from the last run; if it
            // never runs, mapsByMapSet comes back null.
            var I = Execute(d => d.GetTreeHierarchy(includedMapTypes, excludedMapTypes, out maps, qualityQualifier));
            mapsByMapSet = maps;
            return I;
        }
        public IDictionary<MapIdentifier, MapItem> MatchMaps(IList<MapIdentifier> mapIndentifiers)
        {
            return Execute(d => d.MatchMaps(mapIndentifiers));
        }
        public MapGridViewItem GetMapItem(NumId mapId)
        {
            return Execute(d => d.GetMapItem(mapId));
        }
        public IList<MapGridViewItem> GetMapsById(ICollection<NumId> mapIds)
        {
            return Execute(d => d.GetMapsById(mapIds));
        }
        public IList<MapGridViewItem> GetMapsByGenomeDnaId(ICollection<NumId> genomeDnaIds)
        {
            return Execute(d => d.GetMapsByGenomeDnaId(genomeDnaIds));
        }
        public IEnumerable<MapSetItem> LoadMapSetsById(ICollection<NumId> mapSetIds)
        {
            return Execute(d => d.LoadMapSetsById(mapSetIds));
        }
        public IList<string> GetDistinctTrackNames(NumId mapSetId, params TrackType[] trackTypes)
        {
            // With no trackTypes given, the params array is empty rather than null, and that empty
            // array is what gets passed on.
            return Execute(d => d.GetDistinctTrackNames(mapSetId, trackTypes));
        }
        public MapSetPropertiesDb GetMapSetProperties(NumId mapSetId)
        {
            return Execute(d => d.GetMapSetProperties(mapSetId));
        }
        public MapSetItem LoadMapSet(string accessionNo)
        {
            return Execute(d => d.LoadMapSet(accessionNo));
        }
        public string LoadMapSetQualifier(NumId mapSetId, string qualifier)
        {
            return Execute(d => d.LoadMapSetQualifier(mapSetId, qualifier));
        }
        public IDictionary<NumId, MapGridViewItem> FindMatchingMaps(NumId selectedMapSetId, IList<ExternalMapInfo> externalMaps, IList<MatchCriteria> criteria)
        {
            return Execute(d => d.FindMatchingMaps(selectedMapSetId, externalMaps, criteria));
        }
        public MatchTable FindMatchingMaps(CriteriaMapMatchRequest request)
        {
            return Execute(d => d.FindMatchingMaps(request));
        }
        public ICollection<MapGridViewItem> FindExactMatchingMaps(NumId mapSetId, ICollection<string> mapNames, bool byAccession, bool byName)
        {
            return Execute(d => d.FindExactMatchingMaps(mapSetId, mapNames, byAccession, byName));
        }
        public IDictionary<NumId, GroupInfo> GetAllGroups()
        {
            return Execute(d => d.GetAllGroups());
        }
        public IList<ChromosomeInfo> GetChromosomes(NumId organismId)
        {
            return Execute(d => d.GetChromosomes(organismId));
        }
        public IList<ChromosomeInfo> GetChromosomes(NumId organismId, NumId genomeDnaRunId)
        {
            return Execute(d => d.GetChromosomes(organismId, genomeDnaRunId));
        }
        public IList<IntervalF> GetMapSizesForMapSet(NumId mapSetId)
        {
            return Execute(d => d.GetMapSizesForMapSet(mapSetId));
        }

        /// <summary>
        /// This overload and the next differ only in the last two parameters: string track names
        /// here, nullable TrackType there. A call passing null literals for both is therefore
        /// ambiguous and needs a cast to pick one.
        /// </summary>
        public IList<PointF> GetLinkedCoords(NumId mapIdX, NumId mapIdY, string trackNameX, string trackNameY)
        {
            return Execute(d => d.GetLinkedCoords(mapIdX, mapIdY, trackNameX, trackNameY));
        }
        public IList<PointF> GetLinkedCoords(NumId trackIdX, NumId trackIdY, TrackType? trackTypeX, TrackType? trackTypeY)
        {
            return Execute(d => d.GetLinkedCoords(trackIdX, trackIdY, trackTypeX, trackTypeY));
        }
        public int GetGenomeDnaLength(NumId genomeDnaId)
        {
            return Execute(d => d.GetGenomeDnaLength(genomeDnaId));
        }
        public IList<TrackInfo> GetDistinctTrackInfos(NumId mapSetId)
        {
            return Execute(d => d.GetDistinctTrackInfos(mapSetId));
        }
        public MapSetItem LoadMapSet(NumId mapSetId)
        {
            return Execute(d => d.LoadMapSet(mapSetId));
        }
        public MapSetItem LoadMapSetForMap(NumId mapId)
        {
            return Execute(d => d.LoadMapSetForMap(mapId));
        }

        public string GetOrganismsLink()
        {
            return Execute(d => d.GetOrganismsLink());
        }

        public TrackInfo LoadTrackInfo(NumId trackId)
        {
            return Execute(d => d.LoadTrackInfo(trackId));
        }
        public IList<TrackInfo> LoadTrackInfos(ICollection<NumId> trackIds)
        {
            return Execute(d => d.LoadTrackInfos(trackIds));
        }

        public MapPropertiesInfo LoadMapProperties(NumId mapId)
        {
            return Execute(d => d.LoadMapProperties(mapId));
        }

        public int GetMapTranslationCode(NumId mapId)
        {
            return Execute(d => d.GetMapTranslationCode(mapId));
        }
    }
}
