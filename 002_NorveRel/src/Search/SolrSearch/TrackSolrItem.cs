/*
 * Describes a track for the Solr index as a kind of map item. It inherits MapLength, adds a track
 * type, and keys the document by TrackId rather than MapId.
 */
using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch
{
    [DataContract]
    public class TrackSolrItem : MapSolrItem
    {
        public override int ItemType
        {
            get { return (int)BaseItemType.TrackItemType; }
        }

        [SolrField(FieldNameInIndex = "track_type", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string TrackType { get; set; }

        public override string UniqueId
        {
            get
            {
                // TrackId "3" gives "tr3", and a null or blank TrackId gives "tr-1".
                return "tr" +
                       (System.String.IsNullOrWhiteSpace(TrackId) ? NULL_IN_UNIQUE_ID : TrackId.ToString());
            }
        }

        public static string FIELD_NAME_TRACK_TYPE = GetPropertyIndexNameFromLambda<TrackSolrItem, string>(o => o.TrackType);
    }
}
