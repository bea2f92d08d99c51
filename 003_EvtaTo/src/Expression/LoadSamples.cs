/*
 * Request and response contracts for listing the sample items in a map set; the reply uses the
 * same SampleItem type as GetExpressionValues, whose field numbers ExpressionProto pins. ToString
 * gives the type name and map set id, such as LoadSamples:MapSetId=3 for an id that prints as 3.
 */
using System.Runtime.Serialization;
using Qualara.Db;
using NorveRel.Utils;
using ServiceStack.Text;
using ServiceStack;
using EvtaTo.Rest;
using System.Collections.Generic;

namespace EvtaTo.Expression {
    /// <summary>Loads list of samples for the given map set.</summary>
    [Api("Loads a list of samples for the given map set.")]
    [Route("/sampl")]
    [Route("/sampl/{MapSetId}")]    
    [DataContract]
    public class LoadSamples {
        [DataMember(Order = 1)]
        public NumId MapSetId { get; set; }
        public override string ToString() { return string.Format("{0}:MapSetId={1}", GetType().Name, MapSetId); }
    }

    [DataContract]
    public class LoadSamplesResponse : IApiResponse {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<NorveRel.Expression.SampleItem> Results { get; set; }
    }
}
