/*
 * Request and response contracts for looking up a pair id from a quant run id and a track id. The
 * request goes either to the base route or to the route with both ids as path segments, and the
 * response carries a ResponseStatus and the PairId.
 */
using System.Runtime.Serialization;
using EvtaTo.Rest;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Bed
{
    /// <summary>
    /// Request mapping and response mapping classes for web GetQuantPairId service.
    /// </summary>
    [Route("/quant/pair")]
    [Route("/quant/pair/{QuantRunId}/{TrackId}")]
    [DataContract]
    [Api("Looks up a pair id for a track.")]
    public class GetQuantPairId
    {
        [DataMember(Order = 1)]
        public NumId QuantRunId { get; set; }

        [DataMember(Order = 2)]
        public NumId TrackId { get; set; }

        /// <summary>
        /// OriginalMapName appears in neither route template, so it can only come from the body or
        /// the query.
        /// </summary>
        [DataMember(Order = 3)]
        public string OriginalMapName { get; set; }
    }

    [DataContract]
    public class GetQuantPairIdResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public NumId PairId { get; set; }
    }
}
