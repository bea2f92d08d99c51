/*
 * Describes a qualifier attached to another indexed item. It records the parent's unique id and
 * item type, the qualifier name, its values as strings plus long and double copies, and two
 * optional flags. The document id combines the parent type, map set, parent id and qualifier name,
 * so qualifiers with different names on the same parent get different ids.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch
{
    [DataContract]
    public class QualifierSolrItem : BaseSolrItem
    {
        /// <summary>
        /// See BaseItemType.
        /// </summary>
        [SolrField(FieldNameInIndex = "parent_id", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string ParentUniqueId { get; set; }

        /// <summary>
        /// See BaseItemType.
        /// </summary>
        [SolrField(FieldNameInIndex = "parent_type", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TERM, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public int ParentType { get; set; }

        /// <summary>
        ///  Just values. But the easiest search results are with this field.
        /// </summary>
        [SolrField(FieldNameInIndex = "qual_values", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_WORDS, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public ICollection<string> QualifierValues { get; set; }

        /// <summary>
        /// Long version of the QualifierValues field. Used for semi-exact search.
        /// </summary>
        [SolrField(FieldNameInIndex = "qual_values_i", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TEXT, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public ICollection<long> QualifierValuesLong { get; set; }

        /// <summary>
        /// Double version of the QualifierValues field. Used for semi-exact search.
        /// </summary>
        [SolrField(FieldNameInIndex = "qual_values_d", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TEXT, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public ICollection<double> QualifierValuesDouble { get; set; }

        /// <summary>
        ///  Qualifier name, if any.
        /// </summary>
        [SolrField(FieldNameInIndex = "qual_name", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_WORDS, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public string QualifierName { get; set; }

        /// <summary>
        /// Can be "Name"
        /// </summary>
        [SolrField(FieldNameInIndex = "qual_is_name", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TEXT, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public bool? IsName { get; set; }

        /// <summary>
        /// Can be "Function"
        /// </summary>
        [SolrField(FieldNameInIndex = "qual_is_function", AnalyzeAsText = SolrFieldAttribute.Index.ANALYZED_TEXT, StoreOriginalValue = SolrFieldAttribute.Store.YES)]
        public bool? IsFunction { get; set; }

        public override int ItemType
        {
            get { return (int)BaseItemType.QualifierItemType; }
        }

        public override string UniqueId
        {
            get
            {
                // The parts are joined without separators, and each blank string part becomes
                // "-1". ParentType 5, MapSetId "12", ParentUniqueId "mk7" and QualifierName "gene"
                // give "ql512mk7gene". With no map set and no name, the same item gives
                // "ql5-1mk7-1". ParentType is an int, so its digits always appear, including 0.
                return "ql" + ParentType.ToString() +
                    (string.IsNullOrWhiteSpace(MapSetId) ? NULL_IN_UNIQUE_ID : MapSetId.ToString()) +
                    (string.IsNullOrWhiteSpace(ParentUniqueId) ? NULL_IN_UNIQUE_ID : ParentUniqueId) +
                    (string.IsNullOrWhiteSpace(QualifierName) ? NULL_IN_UNIQUE_ID : QualifierName);
            }
        }

        /// <summary>
        /// These initialisers run when the type is first used. If any named property lacks a
        /// SolrField attribute, GetPropertyIndexNameFromLambda throws and the type fails to
        /// initialise.
        /// </summary>
        public static string FIELD_NAME_QUAL_PARENT_ID = GetPropertyIndexNameFromLambda<QualifierSolrItem, string>(o => o.ParentUniqueId);
        public static string FIELD_NAME_QUAL_PARENT_TYPE = GetPropertyIndexNameFromLambda<QualifierSolrItem, int>(o => o.ParentType);
        /// <summary>
        /// No static field name is published for QualifierValuesLong or QualifierValuesDouble, so
        /// their index names exist only in their attributes.
        /// </summary>
        public static string FIELD_NAME_QUAL_VALUE = GetPropertyIndexNameFromLambda<QualifierSolrItem, ICollection<string>>(o => o.QualifierValues);
        public static string FIELD_NAME_QUAL_NAME = GetPropertyIndexNameFromLambda<QualifierSolrItem, string>(o => o.QualifierName);
        public static string FIELD_NAME_IS_NAME = GetPropertyIndexNameFromLambda<QualifierSolrItem, bool?>(o => o.IsName);
        public static string FIELD_NAME_IS_FUNCTION = GetPropertyIndexNameFromLambda<QualifierSolrItem, bool?>(o => o.IsFunction);
    }
}
