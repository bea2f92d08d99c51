/*
 * Defines the request and response contracts for computing multidimensional-scaling point
 * coordinates from a set of samples, in a plain and a streamed variant, and sets up the
 * protobuf-net model for the expression types they carry. Both request types take their defaults
 * from CalcMdsBase, and the stream variant redeclares every property. ExpressionProto pins each
 * listed member to a fixed protobuf field number, and that numbering is the wire contract for
 * anything already serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using NorveRel.Expression;
using EvtaTo.Rest;
using Qualara.GUI;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Expression {

    /// <summary>
    /// Abstract and holding only constants, so both request types read the same defaults of three
    /// dimensions and a minimum sigma of 2.0.
    /// </summary>
    [DataContract]
    public abstract class CalcMdsBase {
        public const int DEFAULT_DIMENSIONS = 3;
        public const double DEFAULT_MIN_SIGMA = 2.0d;
    }

    [Api("Calculates 3d point coordinates for the MDS plot.")]
    [Route("/mds")]
    [DataContract]
    public class CalcMds : CalcMdsBase {
        [DataMember(Order = 1)]
        public IList<SampleItemInfo> Samples { get; set; }

        [DataMember(Order = 2, IsRequired = false)]
        public int? ControlClusterNo { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        public int? TreatmentClusterNo { get; set; }

        [DataMember(Order = 4, IsRequired = false)]
        public int Dimensions { get; set; }

        [DataMember(Order = 5, IsRequired = false)]
        public double MinSigma { get; set; }

        /// <summary>
        /// A caller that omits Dimensions or MinSigma gets 3 and 2.0 only when the object is built
        /// through this constructor; a serializer that skips constructors leaves 0 instead.
        /// </summary>
        public CalcMds() {
            Dimensions = DEFAULT_DIMENSIONS;
            MinSigma = DEFAULT_MIN_SIGMA;
        }
    }

    //can't use the JsonReply scheme here bc need to return multiple objects for MDS
    [DataContract]
    public class CalcMdsResponse : IApiResponse {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public MdsPointsResult Result { get; set; }
    }



    [Api("Calculates 3d point coordinates for the MDS plot; streams back the results in a Garvanor-specific format.")]
    [Route("/stream/mds")]
    [DataContract]
    public class CalcMdsStream : CalcMds {
        /// <summary>
        /// Each property is redeclared with new, so it has storage apart from the CalcMds property
        /// of the same name; code that holds this object through a CalcMds reference reads the base
        /// copies, which are set only by the base constructor.
        /// </summary>
        [DataMember(Order = 1)]
        public new IList<SampleItemInfo> Samples { get; set; }

        [DataMember(Order = 2, IsRequired = false)]
        public new int? ControlClusterNo { get; set; }

        [DataMember(Order = 3, IsRequired = false)]
        public new int? TreatmentClusterNo { get; set; }

        [DataMember(Order = 4, IsRequired = false)]
        public new int Dimensions { get; set; }

        [DataMember(Order = 5, IsRequired = false)]
        public new double MinSigma { get; set; }

        /// <summary>
        /// Runs after the CalcMds constructor has set the base copies; this sets the redeclared
        /// Dimensions and MinSigma to the same defaults.
        /// </summary>
        public CalcMdsStream() {
            Dimensions = DEFAULT_DIMENSIONS;
            MinSigma = DEFAULT_MIN_SIGMA;
        }
    }

#pragma warning disable disposable

    public class ExpressionProto : Util.ProtoConfigurator {

        /// <summary>
        /// Lets types not listed here be added when first met and lets types that parse from
        /// strings be written as strings. SampleItem is added with default behaviour off, so only
        /// its six fields given here form its contract; every other type passes true, so
        /// protobuf-net's default attribute handling applies to it as well.
        /// </summary>
        public override void Configure(ProtoBuf.Meta.RuntimeTypeModel model) {
            model.AutoAddMissingTypes = true;
            model.AllowParseableTypes = true;
            var sampleItem = model.Add(typeof(SampleItem), false);
            sampleItem.AddField(1, "SampleId").IsRequired = true;
            sampleItem.AddField(2, "SampleName").IsRequired = true;
            sampleItem.AddField(3, "Tissue").IsRequired = false;
            sampleItem.AddField(4, "Stage").IsRequired = false;
            sampleItem.AddField(5, "Cluster").IsRequired = false;
            sampleItem.AddField(6, "ExprValue").IsRequired = false;
            var averageBin = model.Add(typeof(AverageBin), true);
            averageBin.AddField(1, "FeatureId").IsRequired = true;
            averageBin.AddField(2, "Sum").IsRequired = false;
            averageBin.AddField(3, "Count").IsRequired = false;
            var geneExpressionFeature = model.Add(typeof(GeneExpressionFeature), true);
            geneExpressionFeature.AddField(1, "FeatureId").IsRequired = true;
            geneExpressionFeature.AddField(2, "ExpressionValue").IsRequired = true;
            geneExpressionFeature.AddField(3, "Start").IsRequired = true;
            geneExpressionFeature.AddField(4, "End").IsRequired = false;
            geneExpressionFeature.AddField(5, "ZScore").IsRequired = false;
            var sampleItemInfo = model.Add(typeof(SampleItemInfo), true);
            sampleItemInfo.AddField(1, "SampleId").IsRequired = true;
            sampleItemInfo.AddField(2, "Cluster").IsRequired = false;
            var samplePoint = model.Add(typeof(SamplePoint), true);
            samplePoint.AddField(1, "SampleId").IsRequired = true;
            samplePoint.AddField(2, "Coordinates");
            // MdsPointsResult is the payload of CalcMdsResponse.Result.
            var mdsPointsResult = model.Add(typeof(MdsPointsResult), true);
            mdsPointsResult.AddField(1, "Points");
            mdsPointsResult.AddField(2, "ControlAverages");
            mdsPointsResult.AddField(3, "TreatmentAverages");
            // NamedPoint is also the item type of the expression scatter plot response.
            var scatter = model.Add(typeof(NamedPoint), true);
            scatter.AddField(1, "X").IsRequired = true;
            scatter.AddField(2, "Y").IsRequired = true;
            scatter.AddField(3, "Id").IsRequired = false;
        }
    }
}
