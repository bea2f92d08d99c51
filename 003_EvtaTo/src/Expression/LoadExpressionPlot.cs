/*
 * Request and response contracts for the expression scatter plot: the caller sends a control and a
 * treatment collection of sample ids and gets back named X/Y points, whose protobuf layout
 * ExpressionProto registers. With one route and no path parameters, both collections travel in the
 * request itself.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using Qualara.GUI;

using ServiceStack;
using EvtaTo.Rest;

namespace EvtaTo.Expression {
    [Api("Loads a list of points for the expression scatter plot.")]
    [Route("/exprxy")]    
    [DataContract]
    public class LoadExpressionPlot {
        [DataMember(Order = 1)]
        public ICollection<NumId> ControlSampleIds { get; set; }

        [DataMember(Order = 2)]
        public ICollection<NumId> TreatmentSampleIds { get; set; }
    }

    [DataContract]
    public class LoadExpressionPlotResponse : IApiResponse {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public ICollection<NamedPoint> Results { get; set; }
    }
}
