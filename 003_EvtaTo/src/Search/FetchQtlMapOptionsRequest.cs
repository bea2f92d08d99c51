/*
 * Declares the /search/qtl endpoint. The request has no members, so the call takes no input. The
 * response returns a list of QtlMapInfo entries along with the status.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.QtlModels;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Search
{
    [Api("Fetches organism and map type information for each organism id.")]
    [Route("/search/qtl")]
    [DataContract]
    public class FetchQtlMapOptionsRequest
    {

    }

    [DataContract]
    public class FetchQtlMapOptionsResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// QTL map descriptions, holding organism and map type data.
        /// </summary>
        [DataMember(Order = 2)]
        public IList<QtlMapInfo> Results { get; set; }
    }
}
