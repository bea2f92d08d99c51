/*
 * Defines the ServiceStack request DTO routed at /search/execute and the response DTO that carries
 * the search outcome back. The DataMember Order values fix the order and numbering of members for
 * contract-based serializers. The response is built either empty, for deserialization, or from a
 * SearchResult, copying its fields into the wire shape.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using EvtaTo.Rest;
using NorveRel.Common;
using NorveRel.Search;
using JetBrains.Annotations;
using ServiceStack;

namespace EvtaTo.Search
{
    [Api("Requests search from API server.")]
    [Route("/search/execute")]
    [DataContract]
    public class SearchRequest
    {
        [DataMember(Order = 1)]
        public SearchQuery SearchQuery { get; set; }

        /// <summary>
        /// Upper bound on hits for the server. WebSearchDao sends its default of 1000 unless the
        /// caller passes another value.
        /// </summary>
        [DataMember(Order = 2)]
        public int MaxHits { get; set; }
    }

    [DataContract]
    public class SearchResponse : IApiResponse, IHasResponseStatus
    {
        /// <summary>
        /// Part of IHasResponseStatus, which ServiceStack uses to carry error information alongside
        /// the typed response members.
        /// </summary>
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public SearchQuery SearchQuery { get; set; }

        [DataMember(Order = 3)]
        public bool Success { get; set; }

        [DataMember(Order = 4, IsRequired = false)]
        public IList<SearchHit> SearchHits { get; set; }

        [DataMember(Order = 5, IsRequired = false)]
        public string Message { get; set; }

        [DataMember(Order = 6, IsRequired = false)]
        public ErrorDetails ErrorDetails { get; set; }

        [DataMember(Order = 7, IsRequired = false)]
        public int TotalHits { get; set; }

        [DataMember(Order = 8, IsRequired = false)]
        public long SearchTimeMillisec { get; set; }

        public SearchResponse() {}

        public SearchResponse(SearchResult result) {
            SearchQuery = result.Query;
            Success = result.Success;
            Message = result.Message;
            ErrorDetails = result.ErrorDetails;
            // A null Hits stays null rather than becoming an empty list. OfType keeps only
            // elements that are SearchHit instances, so null entries are dropped: [hitA, null,
            // hitB] becomes a list of two.
            SearchHits = result.Hits?.OfType<SearchHit>().ToList();
            TotalHits = result.TotalHits;
            SearchTimeMillisec = result.SearchTimeMillisec;
        }
    }
}
