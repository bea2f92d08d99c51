/*
 * Describes an annotation record for the Solr index. It adds a method name and an optional integer
 * start/end range to the shared BaseSolrItem fields, builds its document id from ItemId, and
 * publishes the index names of its own properties as static strings.
 */
using System;
using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch
{
    [DataContract]
    public class AnnotSolrItem : BaseSolrItem
    {
        [SolrField(FieldNameInIndex = "method", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string Method { get; set; }

        [SolrField(FieldNameInIndex = "start_i", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public int? Start { get; set; }

        [SolrField(FieldNameInIndex = "end_i", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public int? End { get; set; }

        public override string UniqueId
        {
            // This uses IsNullOrEmpty rather than the IsNullOrWhiteSpace of the sibling items.
            // ItemId "9" gives "an9", and null or "" gives "an-1", but a blank " " is kept and
            // gives "an ".
            get { return "an" + (String.IsNullOrEmpty(ItemId) ? NULL_IN_UNIQUE_ID : ItemId.ToString()); }
        }

        public override int ItemType
        {
            get { return (int)BaseItemType.AnnotItemType; }
        }

        public static string FIELD_NAME_METHOD = GetPropertyIndexNameFromLambda<AnnotSolrItem, string>(o => o.Method);
        public static string FIELD_NAME_START = GetPropertyIndexNameFromLambda<AnnotSolrItem, int?>(o => o.Start);
        public static string FIELD_NAME_END = GetPropertyIndexNameFromLambda<AnnotSolrItem, int?>(o => o.End);
    }
}
