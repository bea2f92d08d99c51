/*
 * Marks a property as a Solr index field, giving its name in the index, how it is analysed and
 * whether its original value is stored.
 */
using System;

namespace NorveRel.Search.SolrSearch
{
    public class SolrFieldAttribute : Attribute
    {
        public enum Index
        {
            NO,
            ANALYZED_TERM,
            ANALYZED_WORDS,
            ANALYZED_TEXT,
        }

        public enum Store
        {
            YES,
            NO
        }

        public Index AnalyzeAsText;

        public Store StoreOriginalValue;

        public string FieldNameInIndex;

        /// <summary>
        /// An attribute that sets only FieldNameInIndex gets ANALYZED_TEXT and YES from here.
        /// </summary>
        public SolrFieldAttribute()
        {
            AnalyzeAsText = Index.ANALYZED_TEXT;
            StoreOriginalValue = Store.YES;
        }
    }
}
