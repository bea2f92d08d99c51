/*
 * Request and response contracts for loading the sample items tied to one annotation. AnnotId can
 * come from the route path or the request itself, and ToString renders the request as its type
 * name plus the id, for example GetExpressionValues:AnnotId=42 when the id prints as 42.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.Utils;
using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Expression {
    [Api("Loads a list of values for the given annotation.")]
    [Route("/exprval")]
    [Route("/exprval/{AnnotId}")]
    [DataContract]
    public class GetExpressionValues {
        [DataMember(Order = 1)]
        public NumId AnnotId { get; set; }

        public override string ToString() {
            return string.Format("{0}:AnnotId={1}", GetType().Name, AnnotId);
        }
    }

    [DataContract]
    public class GetExpressionValuesResponse : IApiResponse {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public IList<NorveRel.Expression.SampleItem> Results { get; set; }
    }
}
