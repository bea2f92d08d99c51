/*
 * Request and response contracts for listing the chromosomes with expression data in a map set,
 * with a collection of sample ids also sent. MapSetId can come from the path segment or the
 * request itself, and the reply carries a ResponseStatus and the chromosome models.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Expression;
using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Expression {
    [Api("Loads a list of chromosomes with expression for the given map set.")]
    [Route("/expr/chroms")]
    [Route("/expr/chroms/{MapSetId}")]
    [DataContract]
    public class GetChromosomesWithExpression {
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }

        [DataMember(Order = 2)]
        public ICollection<NumId> SampleIds { get; set; }
    }

    [DataContract]
    public class GetChromosomesWithExpressionResponse : IApiResponse {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<NgsBaseChromModel> Results { get; set; }
    }
}
