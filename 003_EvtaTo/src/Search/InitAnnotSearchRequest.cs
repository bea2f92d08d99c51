/*
 * Declares the /search/annot/init endpoint. The request is empty, and the response returns one
 * OrganismQualifiersInfo per entry together with the ResponseStatus.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.Search;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Search
{
    [Api("Initializes annotation search")]
    [Route("/search/annot/init")]
    [DataContract]
    public class InitAnnotSearch
    {
    }

    [DataContract]
    public class InitAnnotSearchResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<OrganismQualifiersInfo> Results { get; set; }
    }
}
