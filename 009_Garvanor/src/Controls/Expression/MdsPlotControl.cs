/*
 * Wraps a Points3DControl plot of MDS points with a toolbar for 2D/3D, labels, view reset and
 * lasso clustering, and keeps a ClusterPalette in step with the plot's lasso cluster and colours.
 * Each point's Tag holds a SampleItem. Lasso selections and palette actions write cluster numbers
 * back into those samples, and a negative cluster is stored as null. Holding Ctrl turns the lasso
 * on, and mouse hover and lasso events on points are raised again as sample-level events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.GUI;
using NorveRel.Expression;

namespace Garvanor.Controls.Expression
{
    public partial class MdsPlotControl : UserControl
    {
        private readonly ClusterPalette clusterPalette;

        public MdsPlotControl() {
            // The palette is created before InitializeComponent and used after it, once
            // Points3DControl exists, so the property setters below can reach both.
            clusterPalette = new ClusterPalette();
            InitializeComponent();

            ClusterColors = clusterPalette.ClusterColors;

			clusterPalette.CurrentClusterChanged += (s, e) => { LassoCluster = clusterPalette.CurrentCluster; };
			// Setting LassoCluster to -1 also pushes -1 into the palette, which the recolor then
			// reads, so samples in the lasso lose their cluster.
			clusterPalette.CurrentClusterCleared += (s, e) => {
				LassoCluster = -1;
				ReColorSamplesInLasso();
			};
            LassoCluster = 0;

            // The palette's buttons go onto the existing toolbar, and a click on one recolors the
            // samples currently in the lasso.
            clusterPalette.AttachToolstrip(toolStripMds, toolStripLabelLasso, true);
            clusterPalette.ToolStripButtonClicked += toolStripMds_buttonClick;

            Points3DControl.ResetView();
        }

        [Description("Fires when points are selected with the lasso in the MDS plot")]
        public event PointsSelectedHandler SamplesSelected;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<Point3D> MdsPoints {
            get { return Points3DControl.Points; }
            // A new point set takes the current state of the 3D button, and the view is reset for
            // it.
            set {
                Points3DControl.Points = value;
                Points3DControl.Is3D = toolStripButton3d.Checked;
                Points3DControl.ResetView();
            }
        }

        [Description("Cluster colors for the MDS plot")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<Color> ClusterColors {
            get { return Points3DControl.ClusterColors; }
            // The plot and the palette get the same list, so their colours stay in step.
            set {
                Points3DControl.ClusterColors = value;
                clusterPalette.ClusterColors = value;
            }
        }

        [Description("When the lasso is closed, all points within will be labeled with this cluster")]
        [DefaultValue(0)]
        public int LassoCluster {
            get { return Points3DControl.LassoCluster; }
            set {
                Points3DControl.LassoCluster = value;
                clusterPalette.CurrentCluster = value;
            }
        }

        private void toolStripButton3d_CheckedChanged(object sender, EventArgs e) {
            Points3DControl.Is3D = toolStripButton3d.Checked;
            toolStripButton3d.Image = Points3DControl.Is3D ? Properties.Resources.on3d : Properties.Resources.off3d;
        }

        private void toolStripButtonLabels_CheckedChanged(object sender, EventArgs e) {
            Points3DControl.ShowLabels = toolStripButtonLabels.Checked;
            toolStripButtonLabels.Image = Points3DControl.ShowLabels ? Properties.Resources.labelsOn : Properties.Resources.labelsOff;
        }

        private void toolStripButtonResetView_Click(object sender, EventArgs e) {
            Points3DControl.ResetView();
        }

        private void toolStripMds_buttonClick(object sender, EventArgs e) {
            ReColorSamplesInLasso();
        }

        /// <summary>
        /// Applies the palette's current cluster to every sample in the lasso, or null when that
        /// cluster is negative, then repaints the plot; with no lasso, only the repaint happens.
        /// </summary>
        private void ReColorSamplesInLasso() {
            var selSamples = GetSamplesInLasso();
            var currCluster = clusterPalette.CurrentCluster;

            if (selSamples != null) {
                foreach (var smp in selSamples)
                    smp.Cluster = currCluster >= 0 ? currCluster : null;
            }

            Points3DControl.Refresh();
        }

        /// <summary>
        /// Returns null rather than an empty sequence when the plot reports no lasso; the sequence
        /// is lazy and casts each Tag to SampleItem as it is enumerated.
        /// </summary>
        public IEnumerable<SampleItem> GetSamplesInLasso() {
            var res = Points3DControl.GetPointsInLasso();
            if (res != null) return res.Select(p => (SampleItem)p.Tag);
            return null;
        }

        /// <summary>
        /// Copies the cluster of every point, not only the points just selected, into its sample
        /// before SamplesSelected is raised, so handlers see all samples up to date.
        /// </summary>
        private void points3DControl_PointsSelected(object sender, EventArgs e) {
            // Update the cluster info in the associated samples
            var pts = Points3DControl.Points;
            foreach (var pt in pts) {
                var smp = (SampleItem)pt.Tag;
                smp.Cluster = pt.Cluster >= 0 ? pt.Cluster : null;
            }
            OnSamplesSelected(e);
        }

        protected virtual void OnSamplesSelected(EventArgs e) {
            PointsSelectedHandler handler = SamplesSelected;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Evaluated lazily over the current Points, so the result reflects clusters as they are
        /// when it is enumerated.
        /// </summary>
        public IEnumerable<SampleItem> ClusterSamples(int clusterIndex) {
            return Points3DControl.Points.Where(point => point.Cluster == clusterIndex).Select(point => (SampleItem)point.Tag);
        }

        /// <summary>
        /// KeyDown and KeyUp of both this control and the plot land here, so the lasso is on
        /// exactly while Ctrl is held, and the hint label turns lighter during that time.
        /// </summary>
        private void MdsPlotControl_KeyToggle(object sender, KeyEventArgs e) {
            Points3DControl.LassoEnabled = e.Control;
            toolStripLabelCtrl.ForeColor = e.Control ? System.Drawing.Color.LightGray : System.Drawing.Color.DimGray;
        }

        #region Mouse on point events

        [Description("Fires when the mouse enters a point")]
        public event MouseSampleItemHandler MouseSampleItemEnter;
        [Description("Fires when the mouse leaves a point")]
        public event MouseSampleItemHandler MouseSampleItemLeave;

        internal protected virtual void OnMouseSampleItemEnter(SampleItem sample) {
            MouseSampleItemHandler handler = MouseSampleItemEnter;
            if (handler != null) handler(this, sample);
        }

        internal protected virtual void OnMouseSampleItemLeave(SampleItem sample) {
            MouseSampleItemHandler handler = MouseSampleItemLeave;
            if (handler != null) handler(this, sample);
        }

        #endregion

        private void points3DControl_MousePoint3DEnter(object sender, Point3D point) {
            OnMouseSampleItemEnter((SampleItem)point.Tag);
        }

        private void points3DControl_MousePoint3DLeave(object sender, Point3D point) {
            OnMouseSampleItemLeave((SampleItem)point.Tag);
        }

        /// <summary>
        /// Draws the vertical "MDS Plot" caption near the top-left corner of the plot, with
        /// smoothing and ClearType text.
        /// </summary>
        private void points3DControl_Paint(object sender, PaintEventArgs e) {
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            g.DrawVerticalString("MDS Plot", Font, System.Drawing.Brushes.Gray, 3, 3, true);
        }
    }
}
