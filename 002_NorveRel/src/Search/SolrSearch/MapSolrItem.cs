/*
 * Describes a map and its length for the Solr index, keyed by MapId. TrackSolrItem derives from
 * it, so it inherits MapLength and FIELD_NAME_MAP_LENGTH.
 */
using System;
using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch
{
    [DataContract]
    public class MapSolrItem : BaseSolrItem
    {
        [SolrField(FieldNameInIndex = "map_length", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public double MapLength { get; set; }

        public override int ItemType
        {
            get { return (int)BaseItemType.MapItemType; }
        }

        public override string UniqueId
        {
            get
            {
                // MapId "15" gives "ma15", and a null or blank MapId gives "ma-1".
                return "ma" +
                       (System.String.IsNullOrWhiteSpace(MapId) ? NULL_IN_UNIQUE_ID : MapId.ToString());
            }
        }

        public static string FIELD_NAME_MAP_LENGTH = GetPropertyIndexNameFromLambda<MapSolrItem, double>(o => o.MapLength);
    }
}
