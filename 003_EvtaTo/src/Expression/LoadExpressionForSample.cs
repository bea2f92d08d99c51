/*
 * Request and response contracts for loading the gene expression features of one sample on one
 * genome DNA. The second route takes both ids from the path, sample first; the bare route expects
 * them elsewhere in the request. The reply carries a ResponseStatus and the features.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Expression;

using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Expression {
    [Api("Loads a list of GeneExpressionItem for the given sampleId and genomeDnaId")]
    [Route("/expr/sampl")]
    [Route("/expr/sampl/{SampleId}/{GenomeDnaId}")]    
    [DataContract]
    public class LoadExpressionForSample {
        [DataMember(Order = 1)]
        public NumId SampleId { get; set; }

        [DataMember(Order = 2)]
        public NumId GenomeDnaId { get; set; }
    }

    [DataContract]
    public class LoadExpressionForSampleResponse : IApiResponse {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<GeneExpressionFeature> Results { get; set; }
    }
}
