/*
 * Request and response contracts for Solr's core admin endpoint. All three requests share the
 * /admin/cores route and inherit Action, which selects the operation; the create and reload
 * requests add the names they need. Replies deserialize into SolrCoreResponse, which inherits the
 * shared header and error.
 */
using Qualara.Common;
using NorveRel.Search.SolrSearch;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Search.SolrSearch.SolrServices
{
    [DataContract]
    public class SolrCoreResponse : SolrResponse
    {
        /// <summary>
        /// Keyed by core name; each entry holds that core's directories and index statistics.
        /// </summary>
        [DataMember]
        public IDictionary<string, SolrCoreStatus> Status { get; set; }

        [DataMember]
        public string Core { get; set; }

    }

    [DataContract]
    public class SolrCoreStatus
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string InstanceDir { get; set; }

        [DataMember]
        public string DataDir { get; set; }

        [DataMember]
        public SolrCoreIndexInfo Index { get; set; }
    }

    [DataContract]
    public class SolrCoreIndexInfo
    {
        [DataMember]
        public long NumDocs { get; set; }

        [DataMember]
        public long SizeInBytes { get; set; }
    }

    [Api("Retrive core information from solr")]
    [Route("/admin/cores")]
    [DataContract]
    public class SolrCoreStatusRequest : SolrRequest
    {
        [DataMember]
        public SolrCoreRequestAction Action { get; set; }
    }

    [Api("Create new core")]
    [Route("/admin/cores")]
    [DataContract]
    public class SolrCoreCreateRequest : SolrCoreStatusRequest
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ConfigSet { get; set; }
    }

    [Api("Reload core")]
    [Route("/admin/cores")]
    [DataContract]
    public class SolrCoreReloadRequest : SolrCoreStatusRequest
    {
        /// <summary>
        /// Names the core to reload, while the create request uses Name instead.
        /// </summary>
        [DataMember]
        public string Core { get; set; }
    }
}
