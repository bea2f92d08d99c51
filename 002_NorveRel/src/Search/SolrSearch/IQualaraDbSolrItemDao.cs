/*
 * Reads database rows that feed Solr indexing. It counts items and returns marker, annotation,
 * QTL, map-set, map and track items together with their qualifiers. Most methods take the same
 * four filters: map-set ids, map ids, track ids and track names. The qualifier methods also take
 * the set of qualifier names to include.
 */
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using NorveRel.Common;
using System.Collections.Generic;

namespace NorveRel.Search.SolrSearch
{
    public interface IQualaraDbSolrItemDao
    {
        /// <summary>
        /// indexType chooses which kind of item is counted under the shared filters.
        /// </summary>
        int GetItemsCount(SolrItemType indexType, ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames);
        IEnumerable<MarkerSolrItem> GetMarkerSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames);
        IEnumerable<SimpleSolrQualifier> GetQualsOfMarkerSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICollection<string> validQualifierNames);
        /// <summary>
        /// Mapping qualifiers take the same filters and qualifier-name set as marker qualifiers.
        /// </summary>
        IEnumerable<SimpleSolrQualifier> GetQualsOfMappingSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICollection<string> validQualifierNames);

        IEnumerable<AnnotSolrItem> GetAnnotSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames);
        IEnumerable<SimpleSolrQualifier> GetQualsOfAnnotSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICollection<string> validQualifierNames);

        /// <summary>
        /// QTLs come from one method that also takes qualifier names; markers and annotations have
        /// separate methods for items and for qualifiers.
        /// </summary>
        IEnumerable<BaseSolrItem> GetQTLWithQualSolrItems(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames, ICollection<string> validQualifierNames);
        IEnumerable<MapSetSolrItem> GetMapSets(ICollection<NumId> mapSetIds);
        /// <summary>
        /// Maps are filtered only by map-set and map ids, and map sets only by map-set ids.
        /// </summary>
        IEnumerable<MapSolrItem> GetMaps(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds);
        IEnumerable<TrackSolrItem> GetTracks(ICollection<NumId> mapSetIds, ICollection<NumId> mapIds, ICollection<NumId> trackIds, ICollection<string> trackNames);
        /// <summary>
        /// Pairs each qualifier name with its QualifierValueType.
        /// </summary>
        IEnumerable<KeyValuePair<string, QualifierValueType>> GetQualifiersType();
    }
}
