/*
 * Contracts for listing every map set that has expression data; the request has no members, so
 * only its route matters, and the reply carries a ResponseStatus and the map sets.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Expression {
    [Api("Loads a list of all the map sets with expression data.")]
    [Route("/expr/mapsets")]
    [DataContract]
    public class GetExpressionMapSets { }

    [DataContract]
    public class GetExpressionMapSetsResponse : IApiResponse {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<NgsMapSet> Results { get; set; }
    }
}
