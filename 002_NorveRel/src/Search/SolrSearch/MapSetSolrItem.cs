/*
 * Describes a map set for the Solr index, keyed by MapSetId and typed as MapSetItemType. It
 * carries a double count and a string accession, stored under the field names given in their
 * attributes.
 */
using static NorveRel.CommonModels.Maps;
using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch
{
    [DataContract]
    public class MapSetSolrItem : BaseSolrItem
    {
        public override int ItemType
        {
            get { return (int)BaseItemType.MapSetItemType; }
        }

        [SolrField(FieldNameInIndex = "map_length", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public double MapsCount { get; set; }

        [SolrField(FieldNameInIndex = "trait_name", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string MapSetAccession { get; set; }

        public override string UniqueId
        {
            get
            {
                // MapSetId "4" gives "ms4", and a null, empty or blank id gives "ms-1".
                return "ms" +
                       (System.String.IsNullOrWhiteSpace(MapSetId) ? NULL_IN_UNIQUE_ID : MapSetId.ToString());
            }
        }
    }
}
