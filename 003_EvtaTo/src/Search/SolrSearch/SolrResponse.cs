/*
 * Data contracts for deserializing the shared parts of a Solr JSON reply: the response header with
 * status, QTime and echoed request parameters, and the error object. Each DataMember name maps an
 * exact Solr JSON key onto its C# property.
 */
using Qualara.Common;
using NorveRel.Search.SolrSearch;
using System.Runtime.Serialization;

namespace EvtaTo.Search.SolrSearch
{
    [DataContract]
    public class SolrResponseHeader
    {
        [DataMember(Name = "status")]
        public int Status { get; set; }
        [DataMember(Name = "QTime")]
        public int QTime { get; set; }
        [DataMember(Name = "params")]
        public SolrSearchParams SearchParams { get; set; }
    }

    [DataContract]
    public class SolrSearchParams
    {
        /// <summary>
        /// Reads only the "json" entry of the echoed params, not the whole parameter set.
        /// </summary>
        [DataMember(Name = "json")]
        public string Query { get; set; }
    }

    [DataContract]
    public class SolrResponseEror
    {
        [DataMember(Name = "msg")]
        public string Message { get; set; }
        [DataMember(Name = "trace")]
        public string Trace { get; set; }
        [DataMember(Name = "code")]
        public int ErorrCode { get; set; }
    }

    [DataContract]
    public class SolrResponse
    {
        [DataMember(Name = "responseHeader")]
        public SolrResponseHeader ResponseHeader { get; set; }

        [DataMember(Name = "error")]
        public SolrResponseEror Error { get; set; }
    }
}
