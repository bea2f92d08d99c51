/*
 * Shows differential expression for a set of samples. A single model computes the MDS points and
 * then the control-versus-treatment chart on the Qualara task queue, and the form hands each
 * result to its plot control. LoadPlots decides which panels show, queues the MDS load and, when
 * that finishes uncancelled, queues the scatter load if it was asked for. Cluster changes requeue
 * only the scatter load. The model is shared by both tasks and the cluster selection control.
 * Clicking a gene in the scatter list shows and pins its map on MapStage.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Garvanor.Controls;
using Garvanor.Controls.Expression;
using Garvanor.IoC;
using LandaNor;
using NorveRel.CommonModels;
using NorveRel.Expression;
using NorveRel.Search;
using Qualara.Threading;

namespace Garvanor.Forms.NGS
{
    /// <summary>
    /// Differential expression of the picked samples: their MDS plot, coloured by cluster, and the
    /// scatter plot of the control cluster's expression against the treatment cluster's. A gene
    /// clicked in the scatter plot's list is shown on the map stage.
    /// </summary>
    public class MdsForm : XtraForm
    {
        /// <summary>
        /// Starts with no samples; LoadMdsPoints fills it with the samples passed to LoadPlots.
        /// </summary>
        private readonly DifferentialExpressionModel model = new DifferentialExpressionModel(new List<SampleItem>());
        private ClusterSelectionControl clusterSelectionControl;
        private SplitContainer splitContainer;
        private MdsPlotControl mdsPlotControl;
        private ScatterPlotControl scatterPlotControl;
        /// <summary>
        /// Remembered from the last LoadPlots, so cluster changes reload the chart only while the
        /// scatter panel is wanted.
        /// </summary>
        private bool showScatter;

        public MdsForm()
        {
            InitializeComponent();
            clusterSelectionControl.ClusterSelectionModel = model.ClusterSelectionModel;
            clusterSelectionControl.ClustersChanged += (s, e) => { if (showScatter) LoadScatterPlot(); };
            scatterPlotControl.ListItemClicked += scatterPlotControl_ListItemClicked;
        }

        public MdsPlotControl MdsPlot => mdsPlotControl;

        public MapBrowserControl MapBrowserControl { get; set; }

        public Garvanor.Controls.MapStage MapStage { get; set; }

        /// <summary>The control and treatment clusters, shared with the expression control.</summary>
        public ClusterSelectionModel ClusterSelectionModel
        {
            get { return model.ClusterSelectionModel; }
            set
            {
                model.ClusterSelectionModel = value;
                clusterSelectionControl.ClusterSelectionModel = value;
                // The value must not be null, since its colours are read at once. The MDS plot is
                // recoloured so it matches the new clusters.
                mdsPlotControl.ClusterColors = value.ClusterColors;
            }
        }

        /// <summary>
        /// Loads the MDS points of the samples and, when asked and the clusters allow it, the
        /// scatter plot; each plot is shown only when asked for.
        /// </summary>
        public void LoadPlots(bool mds, bool scatter, IList<SampleItem> samples)
        {
            showScatter = scatter;
            // For example, mds false and scatter true collapses the MDS panel. Mds true and
            // scatter false collapses the scatter panel.
            splitContainer.Panel1Collapsed = !mds && scatter;
            splitContainer.Panel2Collapsed = !scatter;
            var queue = Hades.Get<QualaraTaskQueue>();
            queue.EnqueueUiTask<IList<SampleItem>, bool>((items, status) =>
                {
                    // The MDS points are loaded even when only the scatter plot is asked for,
                    // because the chart is queued only after this task completes.
                    model.LoadMdsPoints(items, status);
                    return !status.IsCancelled();
                }, null, (items, done) =>
                {
                    // Skipped when the task was cancelled or the form closed while it ran.
                    if (!done || IsDisposed)
                        return;
                    mdsPlotControl.MdsPoints = model.MdsPoints;
                    if (showScatter)
                        LoadScatterPlot();
                }, samples);
        }

        private void LoadScatterPlot()
        {
            // Clusters that cannot form a scatter plot clear the chart instead of loading one.
            if (!model.CanShowScatterPlot)
            {
                scatterPlotControl.Model = null;
                return;
            }
            var queue = Hades.Get<QualaraTaskQueue>();
            queue.EnqueueUiTask<DifferentialExpressionModel, XYChartModel>((m, status) =>
                {
                    // The task fills the shared model's ChartModel and returns it for the UI step.
                    m.LoadChartModel(status);
                    return m.ChartModel;
                }, null, (m, chart) =>
                {
                    if (!IsDisposed)
                        scatterPlotControl.Model = chart;
                }, model);
        }

        private void scatterPlotControl_ListItemClicked(object sender, ListItemClickedEventArgs e)
        {
            var annot = e.Item as SelectedAnnotInfo;
            // Items that are not annotations, or that have no map, are ignored, and so is every
            // click while no MapStage is set.
            if (annot?.MapId == null || MapStage == null)
                return;
            var map = new MapItem(annot.MapId.Value, annot.ChromName);
            // An annotation without a span is shown with a null interval.
            MapStage.ShowAndPin(map, annot.Span == null ? null : new Qualara.Common.IntervalD(annot.Span.Left, annot.Span.Right));
        }

        private void InitializeComponent()
        {
            clusterSelectionControl = new ClusterSelectionControl();
            splitContainer = new SplitContainer();
            mdsPlotControl = new MdsPlotControl();
            scatterPlotControl = new ScatterPlotControl();
            splitContainer.Panel1.SuspendLayout();
            splitContainer.Panel2.SuspendLayout();
            splitContainer.SuspendLayout();
            SuspendLayout();
            clusterSelectionControl.Dock = DockStyle.Top;
            clusterSelectionControl.Name = "clusterSelectionControl";
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Name = "splitContainer";
            splitContainer.Panel1.Controls.Add(mdsPlotControl);
            splitContainer.Panel2.Controls.Add(scatterPlotControl);
            splitContainer.SplitterDistance = 480;
            mdsPlotControl.Dock = DockStyle.Fill;
            mdsPlotControl.Name = "mdsPlotControl";
            scatterPlotControl.Dock = DockStyle.Fill;
            scatterPlotControl.Name = "scatterPlotControl";
            scatterPlotControl.DisplayMapButtonVisible = false;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1000, 640);
            Controls.Add(splitContainer);
            Controls.Add(clusterSelectionControl);
            Name = "MdsForm";
            ShowIcon = false;
            Text = "Differential Expression";
            splitContainer.Panel1.ResumeLayout(false);
            splitContainer.Panel2.ResumeLayout(false);
            splitContainer.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
