/*
 * Draws a dot-plot cell in ribbon style. For each non-empty cluster it uses the pen for the
 * cluster's color index, draws an optional bounding rectangle for the ribbon, then one line per
 * point from its start coordinates to its end coordinates. Mapping to screen positions, the
 * cluster list and the colors come from the base cell.
 */
using Qualara.Statistics.Clustering;
using TorleNex.GraphicsDX;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TorleNex.MatrixChart
{
    public class RibbonCell2D : DotPlotCell2D<RibbonCoords>
    {
        #region RibbonCell2D Members

        private Point[][] preparedPoints; // for speedup

        public override object Render(GraphicsDX.GraphicsDX g, Rectangle screenRect, bool forceOffScreen,
            Qualara.Threading.ICancellableTask status = null)
        {
            // The array is reallocated only when it is missing or the cluster count has changed.
            if (this.preparedPoints == null || this.preparedPoints.Length != _clusters.Count)
            {
                this.preparedPoints = new Point[_clusters.Count][];
            }
            // Starts at -1 and is incremented before the skip, so it matches each cluster's
            // position even when null or empty clusters are skipped.
            int clusterIndex = -1;
            using (var colors = this.ClusterColors.GetColorAssets(g))
            {
                foreach (var cluster in _clusters)
                {
                    ICollection<RibbonCoords> points = (cluster != null) ? cluster.Points : null;
                    clusterIndex++;
                    if (points == null || points.Count == 0)
                        continue;
                    bool antialiasing = g.Antialiasing;
                    var pen = colors.GetPen(cluster.ColorIndex);
                    g.Pen = pen;
                    var ribbonCluster = cluster as IRibbonPointCluster<RibbonCoords>;
                    // The rectangle is drawn without antialiasing. Adding 1 makes the size
                    // inclusive: p0.X=10 and p1.X=19 give width 10.
                    if (ribbonCluster != null && !ribbonCluster.RibbonBounds.IsEmpty)
                    {
                        g.Antialiasing = false;
                        Point p0 = ModelToScreen(ribbonCluster.RibbonBounds.XStart, ribbonCluster.RibbonBounds.Top, screenRect);
                        Point p1 = ModelToScreen(ribbonCluster.RibbonBounds.XEnd, ribbonCluster.RibbonBounds.Bottom, screenRect);
                        int width = p1.X - p0.X + 1;
                        int height = p1.Y - p0.Y + 1;
                        g.DrawRectangle(pen, p0.X, p0.Y, width, height);
                    }
                    // Point lines are drawn antialiased with float coordinates. The saved setting
                    // is restored after each cluster.
                    g.Antialiasing = true;
                    foreach (var pt in points)
                    {
                        PointF p0 = ModelToScreenF(pt.XStart, pt.YStart, screenRect);
                        PointF p1 = ModelToScreenF(pt.XEnd, pt.YEnd, screenRect);
                        g.DrawLine(p0.X, p0.Y, p1.X, p1.Y);
                    }
                    // Cancellation is checked once per cluster, after its lines are drawn.
                    if (status != null && status.IsCancelled())
                    {
                        return null;
                    }
                    g.Antialiasing = antialiasing;
                }
            }
            return null;
        }

        #endregion
    } // class RibbonCell2D
} // namespace TorleNex.MatrixChart
