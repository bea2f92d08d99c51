/*
 * Data contracts for a Solr configuration, holding the Lucene match version and a query section
 * with the maximum boolean clause count.
 */
using System.Runtime.Serialization;

namespace NorveRel.Search.SolrSearch
{
    [DataContract]
    public class SolrConfig
    {
        [DataMember]
        public string LuceneMatchVersion { get; set; }
        [DataMember]
        public QueryConfig Query { get; set; }
    }

    [DataContract]
    public class QueryConfig
    {
        [DataMember]
        public int MaxBooleanClauses { get; set; }
    }
}
