/*
 * Holds the sample list and the control/treatment cluster choice for a differential expression
 * view, and builds 3D MDS points and an XY chart model from them. LoadMdsPoints replaces Samples
 * and asks ExpressionDao for coordinates and per-group averages. It pairs each point with its
 * sample, keeps the point's cluster in step with the sample, and fills ChartModel when both
 * average sets are non-empty. LoadChartModel fills ChartModel from an expression plot instead, and
 * skips the load when a chart is already cached. Changing the cluster selection, or replacing the
 * selection model, clears that cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NorveRel.CommonModels;
using NorveRel.Expression;
using JetBrains.Annotations;

namespace Garvanor.Forms.NGS {
    public class DifferentialExpressionModel {

        /// <summary>
        /// Passed unchanged to ExpressionDao.GetMdsPoints on every MDS request.
        /// </summary>
        private const double MIN_SIGMA = 2d;

        private ClusterSelectionModel clusterSelectionModel;

        public IList<Qualara.GUI.Point3D> MdsPoints { get; private set; }

        public XYChartModel ChartModel { get; private set; }

        public IList<SampleItem> Samples { get; private set; }

        public IEnumerable<SampleItem> Controls
        {
            get
            {
                return Samples.Where (s => s.Cluster == ClusterSelectionModel.ControlCluster);
            }
        }

        public IEnumerable<SampleItem> Treatments
        {
            get
            {
                return Samples.Where (s => s.Cluster == ClusterSelectionModel.TreatmentCluster);
            }
        }

        /// <summary>
        /// Requires a sample list, two distinct chosen clusters, and at least one sample in each.
        /// These are the same conditions LoadChartModel asserts before loading.
        /// </summary>
        public bool CanShowScatterPlot
        {
            get
            {
                return Samples != null &&
                    ClusterSelectionModel.ControlCluster != null &&
                    ClusterSelectionModel.TreatmentCluster != null &&
                    ClusterSelectionModel.ControlCluster != ClusterSelectionModel.TreatmentCluster &&
                    Controls.Any () &&
                    Treatments.Any ();
            }
        }

        /// <summary>
        /// Must not be null, because the setter subscribes to the new value without a check. The
        /// handler moves from the old model to the new one, so only the current model can clear the
        /// chart. The chart is then cleared because it belonged to the old selection.
        /// </summary>
        [NotNull]
        public ClusterSelectionModel ClusterSelectionModel
        {
            get
            {
                return clusterSelectionModel;
            }
            set
            {
                if (clusterSelectionModel == value)
                    return;

                if (clusterSelectionModel != null)
                    clusterSelectionModel.ClustersChanged -= HandleClusterChanged;

                clusterSelectionModel = value;

                clusterSelectionModel.ClustersChanged += HandleClusterChanged;

                InvalidateCachedChartModel ();
            }
        }

        public IExpressionDao ExpressionDao { get; set; }

        /// <summary>
        /// Going through the property setter subscribes to ClustersChanged. The DAO comes from the
        /// container, but callers can replace it through ExpressionDao before loading.
        /// </summary>
        public DifferentialExpressionModel (IList<SampleItem> samples)
        {
            ClusterSelectionModel = new ClusterSelectionModel ();
            MdsPoints = null;
            ChartModel = null;
            Samples = samples;
            ExpressionDao = IoC.Hades.Get<IExpressionDao> ( );
        }

        public void LoadMdsPoints (IEnumerable<SampleItem> sampleItems, Qualara.Threading.ICancellableTask task)
        {
            // Samples and MdsPoints are reset before the cancellation check, so a cancelled call
            // still leaves them replaced and empty.
            Samples = sampleItems.ToList ();
            MdsPoints = new List<Qualara.GUI.Point3D> ();
            Dictionary<Qualara.Db.NumId, SampleItem> items = new Dictionary<Qualara.Db.NumId, SampleItem> ();
            if (task?.IsCancelled () == true)
                return;
            // Indexed by SampleId; if two samples share an id, the later one wins.
            foreach (SampleItem item in Samples)
                items[item.SampleId] = item;

            int pulseCount = 0;
            // Each returned point must carry the id of a sample sent here, because the indexer
            // lookup below has no fallback.
            MdsPointsResult result = ExpressionDao.GetMdsPoints (
                Samples.Select (s => new SampleItemInfo { SampleId = s.SampleId, Cluster = s.Cluster }).ToList (),
                ClusterSelectionModel.ControlCluster,
                ClusterSelectionModel.TreatmentCluster,
                3, MIN_SIGMA, task);

            foreach (SamplePoint point in result.Points) {
                SampleItem sample = items[point.SampleId];
                double [] p = point.Coordinates;
                // Only the first three coordinates are used, as x, y and z.
                Qualara.GUI.Point3D visualPoint = new Qualara.GUI.Point3D (p[0], p[1], p[2], true, sample.SampleName);
                if (sample.Cluster != null)
                    visualPoint.Cluster = sample.Cluster.Value;
                // Keeps the point's cluster in step with later changes to the sample; a cleared
                // cluster becomes -1.
                sample.PropertyChanged += (s, e) => visualPoint.Cluster = sample.Cluster ?? -1;
                visualPoint.Tag = sample;
                MdsPoints.Add (visualPoint);
                // Cancellation is polled once every 500 points. On cancel, MdsPoints keeps the
                // points added so far and ChartModel is left as it was.
                if (task != null && ++pulseCount >= 500) {
                    if (task.IsCancelled ())
                        return;
                    pulseCount = 0;
                }
            }
            IDictionary<Qualara.Db.NumId, AverageBin> controlAverages = result.ControlAverages;
            IDictionary<Qualara.Db.NumId, AverageBin> treatmentAverages = result.TreatmentAverages;
            // If either group has no averages, ChartModel keeps its previous value, which may be
            // null.
            if (controlAverages.Count > 0 && treatmentAverages.Count > 0) {
                ChartModel = new XYChartModel ();
                ChartModel.Populate (controlAverages, treatmentAverages);
                ChartModel.CalcMinMax ();
            }
        }

        public void InvalidateCachedChartModel ()
        {
            ChartModel = null;
        }

        /// <summary>
        /// Reports 0, or 100 at once on a cached chart. An empty group trips the debug assert and
        /// returns with no chart. A load cancelled mid-way is discarded, and a cancellation
        /// exception is swallowed, so ChartModel stays null.
        /// </summary>
        public void LoadChartModel (Qualara.Threading.ICancellableTask task)
        {
            try {
                Qualara.Threading.TaskUtils.ReportProgress (task, 0);
                if (ChartModel != null) {
                    Qualara.Threading.TaskUtils.ReportProgress (task, 100);
                    return;
                }

                List<Qualara.Db.NumId> controlIds = Controls.Select (s => s.SampleId).ToList ();
                Debug.Assert (controlIds.Count > 0);
                if (controlIds.Count < 1)
                    return;
                List<Qualara.Db.NumId> treatmentsIds = Treatments.Select (s => s.SampleId).ToList ();
                Debug.Assert (treatmentsIds.Count > 0);
                if (treatmentsIds.Count < 1)
                    return;
                XYChartModel chartModel = new XYChartModel ();
                chartModel.Populate (ExpressionDao.LoadExpressionPlot (controlIds, treatmentsIds, task));
                if (task?.IsCancelled () == true)
                    return;
                ChartModel = chartModel;
                if (task != null)
                    task.Progress = new Qualara.Threading.ProgressInfo (100, 100);
            }
            catch (Qualara.Threading.TaskCancelledException) {
            }
        }

        /// <summary>
        /// Fires for any cluster change, so the next LoadChartModel reloads.
        /// </summary>
        private void HandleClusterChanged (object sender, EventArgs e)
        {
            InvalidateCachedChartModel ();
        }

    }
}
