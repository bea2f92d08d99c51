/*
 * Request and response contracts for reading Solr's system information and a core's configuration
 * and schema. Each request derives from SolrRequest and so asks for JSON, and the config request's
 * CoreName fills the {CoreName} segment of its route. Each response extends SolrResponse with the
 * system, Lucene, config or schema section of the reply.
 */
using Qualara.Common;
using NorveRel.Search.SolrSearch;
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace EvtaTo.Search.SolrSearch.SolrServices
{
    [DataContract]
    public class SolrSystemResponse : SolrResponse
    {
        [DataMember]
        public string Mode { get; set; }

        [DataMember(Name = "solr_home")]
        public string SolrHomeDirectory { get; set; }

        [DataMember]
        public SolrSystemInfo System { get; set; }

        [DataMember]
        public SolrLuceneInfo Lucene { get; set; }
    }

    [DataContract]
    public class SolrSystemInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Arch { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public int AvailableProcessors { get; set; }

        [DataMember]
        public double SystemCpuLoad { get; set; }

        [DataMember]
        public long FreePhysicalMemorySize { get; set; }

        [DataMember]
        public long TotalPhysicalMemorySize { get; set; }
    }

    [DataContract]
    public class SolrLuceneInfo
    {
        /// <summary>
        /// The hyphenated key names follow Solr's lucene section; spec and implementation versions
        /// are kept as separate strings.
        /// </summary>
        [DataMember(Name = "solr-spec-version")]
        public string SolrVersion { get; set; }

        [DataMember(Name = "solr-impl-version")]
        public string SolrImplVersion { get; set; }

        [DataMember(Name = "lucene-spec-version")]
        public string LuceneVersion { get; set; }

        [DataMember(Name = "lucene-impl-version")]
        public string LuceneImplVersion { get; set; }
    }

    /// <summary>
    /// Has no members of its own; it carries only the route and the inherited wt parameter.
    /// </summary>
    [Api("Retrive config from whole solr")]
    [Route("/admin/info/system")]
    [DataContract]
    public class SolrSystemRequest : SolrRequest
    { }

    [DataContract]
    public class SolrConfigResponse : SolrResponse
    {
        [DataMember]
        [ApiMember(Name = "config")]
        public SolrConfig Config { get; set; }
    }

    [Api("Retrive core config from solr")]
    [Route("/{CoreName}/config")]
    [DataContract]
    public class SolrConfigRequest : SolrCoreNameRequest
    { }

    [DataContract]
    public class SolrSchemaResponse : SolrResponse
    {
        [DataMember]
        [ApiMember(Name = "schema")]
        public SolrSchema Schema { get; set; }
    }
}
