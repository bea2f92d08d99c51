/*
 * Request and response contracts for loading the gene expression features of a single sample,
 * addressed by path or request. ToString formats the request as its type name and id, such as
 * LoadSampleExpression:SampleId=7 for an id that prints as 7.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using ServiceStack;

using ServiceStack.Text;
using EvtaTo.Rest;

namespace EvtaTo.Expression {
    [Api("Loads expression for a sample.")]
    [Route("/expr")]
    [Route("/expr/{SampleId}")]        
    [DataContract]
    public class LoadSampleExpression {
        [DataMember(Order = 1)]
        public NumId SampleId { get; set; }
        public override string ToString() {
            return string.Format("{0}:SampleId={1}", GetType().Name, SampleId);
        }
    }

    [DataContract]
    public class LoadSampleExpressionResponse :  IApiResponse {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<NorveRel.Expression.GeneExpressionFeature> Results { get; set; }
    }
}
