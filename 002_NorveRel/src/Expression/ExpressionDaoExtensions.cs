/*
 * Builds MDS coordinates for a list of samples while averaging expression per transcript for a
 * control cluster and a treatment cluster. CalcMdsPoints hands the lazy triplet stream of
 * LoadSamplePoints to Matrix.MdsCoord. The two average dictionaries are filled as a side effect
 * while that stream is enumerated, so they hold only what MdsCoord has read. Cancellation is
 * checked between samples in the stream and every 500 points in the coordinate loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Qualara;
using Qualara.Db;
using Qualara.Statistics;
using Qualara.Threading;

namespace NorveRel.Expression
{
    public static class ExpressionDaoExtensions
    {
        public static MdsPointsResult CalcMdsPoints(this IExpressionDao dao,
            IList<SampleItemInfo> samples, int? controlClusterNo, int? treatmentClusterNo,
            int dimensions=3, double minSigma=2, Qualara.Threading.ICancellableTask task=null)
        {
            var controlSamples = new Dictionary<NumId, AverageBin>();
            var treatmentSamples = new Dictionary<NumId, AverageBin>();
            var points = new List<SamplePoint>();
            var progress = 0;
            foreach (var kvp in Qualara.Statistics.Matrix.MdsCoord(LoadSamplePoints(dao, samples, controlClusterNo, treatmentClusterNo, controlSamples, treatmentSamples, task), dimensions, minSigma)) {
                points.Add(new SamplePoint() {
                    SampleId = kvp.Key, Coordinates = kvp.Value
                });
                if (task != null) {
                    if (++progress >= 500) {
                        if (task.IsCancelled()) {
                            return null;
                        } 
                        progress = 0;
                    }
                }
            }
            // LoadSamplePoints stops early on cancellation without signalling it, so this final
            // check returns null rather than coordinates from a partial sample set.
            if (task != null && task.IsCancelled()) {
                return null;
            }
            return new MdsPointsResult() {
                Points = points,
                ControlAverages = controlSamples,
                TreatmentAverages = treatmentSamples
            };
        }
       
        public static IEnumerable<ExpressionTriplet> LoadSamplePoints(this IExpressionDao dao,
            IList<SampleItemInfo> sampleArgs, int? controlCluster, int? treatmentCluster,
            IDictionary<NumId, AverageBin> controlSamples, IDictionary<NumId, AverageBin> treatmentSamples, ICancellableTask task=null)
        {
            int numSamples = sampleArgs.Count;
            var progress = 0;
            foreach (var sample in sampleArgs) {
                if (task != null) {
                    if (task.IsCancelled()) break;
                    // Percent done counts finished samples, so with 4 samples the third reports
                    // 2*100/4 = 50; an empty list never enters the loop, so there is no division
                    // by zero.
                    task.Progress = new ProgressInfo(progress*100/numSamples, 100);
                }
                foreach (var gef in dao.LoadAllExpressionForSample(sample.SampleId)) {
                    IDictionary<NumId, AverageBin> avgSamples = null;
                    // A sample matching both cluster numbers is averaged as control only. One
                    // matching neither, or any sample when a cluster argument is null, still
                    // yields triplets but adds to no average.
                    if (controlCluster.HasValue && sample.Cluster == controlCluster) {
                        avgSamples = controlSamples;
                    } else if (treatmentCluster.HasValue && sample.Cluster == treatmentCluster) {
                        avgSamples = treatmentSamples;
                    }
                    if (avgSamples != null) {
                        AverageBin avg;
                        if (!avgSamples.TryGetValue(gef.TranscriptId, out avg)) {
                            avg = new AverageBin(gef.TranscriptId);
                            avgSamples.Add(gef.TranscriptId, avg);
                        }
                        avg.Add(gef.ExpressionValue);
                    }
                    yield return new ExpressionTriplet(sample.SampleId, gef.TranscriptId, gef.ExpressionValue);
                }
                ++progress;
            }
        }
    }
}
