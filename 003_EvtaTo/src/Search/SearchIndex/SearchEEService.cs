/*
 * Defines the ServiceStack request and reply for building search index data into a directory on
 * local disk. IndexType and UpdateMode can come from the route path, while DestinationDirectory
 * and MapSets travel as other request data. The DataMember orders fix the serialized field order.
 * The reply pairs a ResponseStatus, where ServiceStack reports errors, with the update result.
 */
using NorveRel.Search.SearchIndex;
using NorveRel.Search.SolrSearch;
using Lucene.Net.Analysis;
using ServiceStack;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace EvtaTo.Search.SearchIndex
{
    [Api("Create search index data to specific directory on local disk.")]
    [Route("/search/updateIndex")]
    [Route("/search/updateIndex/{IndexType}")]
    [Route("/search/updateIndex/{IndexType}/{UpdateMode}")]
    [DataContract]
    public class UpdateSearchIndexRequest
    {
        // Directory where index should be created
        [DataMember(Order = 1)]
        public string DestinationDirectory { get; set; }
        [DataMember(Order = 2)]
        public SearchIndexType IndexType { get; set; }
        [DataMember(Order = 3)]
        public IList<string> MapSets { get; set; }

        [DataMember(Order = 4)]
        public NorveRel.Search.SearchIndex.UpdateMode UpdateMode { get; set; }
    }
    [DataContract]
    public class UpdateSearchIndexResponse : EvtaTo.Rest.IApiResponse, IHasResponseStatus
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public UpdateSearchIndexResult Results { get; set; }
    }
}
