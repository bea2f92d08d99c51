using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch
{
    [DataContract]
    public class QtlSolrItem : MarkerSolrItem
    {
        /// <summary>
        /// The "trait_name" index field is also used by MapSetSolrItem.MapSetAccession.
        /// </summary>
        [SolrField(FieldNameInIndex = "trait_name", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string TraitName { get; set; }

        [SolrField(FieldNameInIndex = "study_name", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string StudyName { get; set; }

        /// <summary>
        /// This concatenates ItemId and MappingId with a "_" separator. For example, ItemId "1" and
        /// MappingId "23" give "qt1_23", while ItemId "12" and MappingId "3" give "qt12_3".
        /// </summary>
        public override string UniqueId
        {
            get
            {
                return "qt" + (System.String.IsNullOrWhiteSpace(ItemId) ? NULL_IN_UNIQUE_ID : ItemId.ToString()) + "_" +
                       (System.String.IsNullOrWhiteSpace(MappingId) ? NULL_IN_UNIQUE_ID : MappingId.ToString());
            }
        }

        public override int ItemType
        {
            get { return (int)BaseItemType.QtlItemType; }
        }
    }
}
