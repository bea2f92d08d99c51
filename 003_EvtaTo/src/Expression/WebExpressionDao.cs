/*
 * Implements the expression data-access contract by forwarding each call to a web service through
 * Send, mostly as one request with one typed response. Several lookups replace a null result list
 * with an empty one. GetMdsPoints instead reads a raw stream: a run of protobuf SamplePoint
 * objects, then two length-prefixed dictionaries of control and treatment averages, with progress
 * updates and cancellation checks between the stages. Cancelled calls return null.
 */
using System.Collections.Generic;
using System.IO;
using EvtaTo.Util;
using NorveRel;
using NorveRel.CommonModels;
using NorveRel.Expression;
using Qualara.Db;
using Qualara.GUI;
using ProtoBuf;
using Qualara.Threading;
using Qualara.Collections.Generic;
using System.Linq;

namespace EvtaTo.Expression
{
    public class WebExpressionDao : QualaraWebDao, NorveRel.Expression.IExpressionDao
    {
        #region IExpressionDao implementations

        public IList<NgsMapSet> GetExpressionMapSets()
        {
            return Send<GetExpressionMapSetsResponse, GetExpressionMapSets>(new GetExpressionMapSets()).Results;
        }

        public IList<NgsBaseChromModel> GetChromosomesWithExpression(NumId mapSetId, ICollection<NumId> sampleIds = null)
        {

            return Send<GetChromosomesWithExpressionResponse, GetChromosomesWithExpression>(new GetChromosomesWithExpression
            {
                MapSetId = mapSetId,
                SampleIds = sampleIds
            }).Results;
        }

        public IEnumerable<GeneExpressionFeature> LoadAllExpressionForSample(NumId sampleId)
        {

            return Send<LoadSampleExpressionResponse, LoadSampleExpression>(new LoadSampleExpression
            {
                SampleId = sampleId
            }).Results;
        }

        public IDictionary<NumId, AverageBin> GetAvgGeneExpressionForSamples(ICollection<NumId> sampleIds)
        {
            throw new System.NotImplementedException("Not implemented");
        }

        public ICollection<NamedPoint> LoadExpressionPlot(ICollection<NumId> controlSampleIds, ICollection<NumId> treatmentSampleIds, ICancellableTask task = null)
        {
            // Cancellation is checked only once, before the request is sent; after that the call
            // runs to completion, and callers must tell a null return apart from a result.
            if (task != null && task.IsCancelled())
                return null;

            return Send<LoadExpressionPlotResponse, LoadExpressionPlot>(new LoadExpressionPlot
            {
                ControlSampleIds = controlSampleIds,
                TreatmentSampleIds = treatmentSampleIds
            }).Results;
        }

        public MdsPointsResult GetMdsPoints(IList<SampleItemInfo> samples, int? controlClusterNo, int? treatmentClusterNo, int dimensions = 3, double minSigma = 2, ICancellableTask task = null)
        {
            // An empty or null sample list returns null without contacting the server.
            if (samples == null || samples.Count == 0)
                return null;

            if (task != null && task.IsCancelled())
                return null;

            // The stream must be read in a fixed order, points, then control averages, then
            // treatment averages, because each part begins where the previous one ended.
            var response = Send<Stream, CalcMds>(new CalcMdsStream
            {
                Samples = samples,
                ControlClusterNo = controlClusterNo,
                TreatmentClusterNo = treatmentClusterNo,
                Dimensions = dimensions,
                MinSigma = minSigma
            });

            var result = new MdsPointsResult
            {
                Points = new List<SamplePoint>()
            };
            int max;
            using (response)
            using (var samplePoints = new ProtobufObjectInputStream<SamplePoint>(response))
            {
                // The progress total is the point count plus two steps for the dictionaries. With
                // 10 points, max is 12: progress goes 1 to 10 over the points, 11 after the
                // control averages and 12 at the end.
                max = samplePoints.Count + 2;

                foreach (var point in samplePoints)
                {
                    result.Points.Add(point);
                    if (task != null)
                    {
                        task.Progress = new ProgressInfo(result.Points.Count, max);
                        // A cancel during point reading returns null, and the using blocks dispose
                        // the stream.
                        if (task.IsCancelled())
                            return null;
                    }
                }
                
                // Read from the same response stream, starting where the point reader stopped,
                // with a base-128 length prefix in front of the dictionary.
                result.ControlAverages = Serializer.DeserializeWithLengthPrefix<IDictionary<NumId, AverageBin>>(response, PrefixStyle.Base128);
                if (task != null)
                {
                    task.Progress = new ProgressInfo(max-1, max);
                    if (task.IsCancelled())
                        return null;
                }
                
                result.TreatmentAverages = Serializer.DeserializeWithLengthPrefix<IDictionary<NumId, AverageBin>>(response, PrefixStyle.Base128);
            }
            // Missing dictionaries become empty ones, so callers can index the result without null
            // checks.
            if (result.ControlAverages == null)
                result.ControlAverages = new Dictionary<NumId, AverageBin>();

            if (result.TreatmentAverages == null)
                result.TreatmentAverages = new Dictionary<NumId, AverageBin>();
            
            if (task != null)
                task.Progress = new ProgressInfo(max, max);
            
            return result;
        }

        public IList<SampleItem> LoadSamples(NumId mapSetId)
        {

            // A null Results list is replaced with an empty one, so callers get an empty list
            // instead of null; the two methods below do the same.
            return Send<LoadSamplesResponse, LoadSamples>(new LoadSamples
            {
                MapSetId = mapSetId
            }).Results ?? new List<SampleItem>();
        }

        public IList<SampleItem> GetExpressionValues(NumId annotId)
        {

            return Send<GetExpressionValuesResponse, GetExpressionValues>(new GetExpressionValues
            {
                AnnotId = annotId
            }).Results ?? new List<SampleItem>();
        }

        public IList<GeneExpressionFeature> LoadExpressionForSample(NumId sampleId, NumId genomeDnaId)
        {

            return Send<LoadExpressionForSampleResponse, LoadExpressionForSample>(new LoadExpressionForSample
            {
                SampleId = sampleId,
                GenomeDnaId = genomeDnaId
            }).Results ?? new List<GeneExpressionFeature>();
        }

        #endregion // IExpressionDao implementations
    }
}
