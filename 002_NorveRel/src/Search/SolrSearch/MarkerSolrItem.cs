/*
 * Describes a marker placement for the Solr index on top of BaseSolrItem. It carries a marker
 * type, an optional mapping id, an optional start/end position with its unit, a map length, a
 * score and a track type. Its document id prefers MappingId over ItemId. QtlSolrItem extends it
 * with trait and study fields and its own id scheme.
 */
using System;
using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch
{
    [DataContract]
    public class MarkerSolrItem : BaseSolrItem
    {
        [SolrField(FieldNameInIndex = "marker_type", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string MarkerType { get; set; }

        [SolrField(FieldNameInIndex = "mapping_id", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string MappingId { get; set; }

        [SolrField(FieldNameInIndex = "start", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public double? Start { get; set; }

        [SolrField(FieldNameInIndex = "end", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public double? End { get; set; }

        /// <summary>
        /// Could be bp, cM
        /// </summary>
        [SolrField(FieldNameInIndex = "distance_unit", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string DistanceUnit { get; set; }

        [SolrField(FieldNameInIndex = "map_length", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public int? MapLength { get; set; }

        [SolrField(FieldNameInIndex = "score", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public double? Score { get; set; }

        [SolrField(FieldNameInIndex = "track_type", AnalyzeAsText = SolrFieldAttribute.Index.NO, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string TrackType { get; set; }

        public override string UniqueId
        {
            get
            {
                // MappingId "42" gives "mk42" whatever ItemId is. If MappingId is blank and ItemId
                // is "7", the result is "mk_7", and if both are blank it is "mk-1". The underscore
                // keeps an ItemId-based id from matching a MappingId-based id with the same
                // digits.
                return "mk" + (
                    String.IsNullOrWhiteSpace(MappingId)
                    ? (String.IsNullOrWhiteSpace(ItemId) ? NULL_IN_UNIQUE_ID : "_" + ItemId.ToString())
                    : MappingId.ToString());
            }
        }

        public override int ItemType
        {
            get { return (int)BaseItemType.MarkerItemType; }
        }

        /// <summary>
        /// This is evaluated when the type is initialised, and GetPropertyIndexNameFromLambda
        /// throws if MarkerType has no SolrField attribute.
        /// </summary>
        public static string FIELD_NAME_MARKER_TYPE = GetPropertyIndexNameFromLambda<MarkerSolrItem, string>(o => o.MarkerType);
    }
}
