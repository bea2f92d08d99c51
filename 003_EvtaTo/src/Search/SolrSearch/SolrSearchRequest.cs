using Qualara.Common;
using Qualara.Db;
using NorveRel.Search.SolrSearch;
using EvtaTo.Search.SolrSearch.SolrServices;
using System.Runtime.Serialization;
using ServiceStack.Text;

namespace EvtaTo.Search.SolrSearch
{
    /// <summary>
    /// Base for all admin requests, so every request asks for a JSON response.
    /// </summary>
    [DataContract]
    public class SolrRequest
    {
        // If wt is empty it will be culture info. It that is the case solr crashes.
        // So we have to tell it directly to use json standard
        [DataMember(Name = "wt")]
        public string Wt { get; set; } = "json";
    }

    /// <summary>
    /// Carries the core name used in route templates such as "/{CoreName}/config".
    /// </summary>
    [DataContract]
    public class SolrCoreNameRequest : SolrRequest
    {
        [DataMember]
        public string CoreName { get; set; }
    }
}
