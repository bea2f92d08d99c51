/*
 * Represents one cell of a multi-map that pairs a reference line (X axis) with a connected line (Y
 * axis) and plots the connectors between them as points. The constructor builds both axes from the
 * lines' coordinates. Rendering first outlines each ribbon cluster's bounds in its cluster colour,
 * then hands off to the base dot plot. Whenever Clusters or Points is replaced, the total point
 * count is recalculated. Two cells are equal when they share the same reference line, connected
 * line and host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Statistics.Clustering;
using Qualara.Threading;
using TorleNex.MatrixChart;
using TorleNex.GraphicsDX;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    /// <summary>
    /// Encapsulates info pertaining to a cell in the multi-map, and provides
    /// a render method
    /// </summary>
    public class RelatedLineCell
        : DotPlotCell2D<ILineConnector>, IRelatedLineCell, IEquatable<RelatedLineCell>

    {
        #region Properties

        // The line which is shown horizontally in the Multi-map
        public IVarietyLine ReferenceLine { get; private set; }

        // The line which is shown vertically in the Multi-map
        public IVarietyLine ConnectedLine { get; private set; }

        /// <summary>
        /// The number of points in the cell, which can be greater
        /// than the total clustered lengths if a high error threshold was used
        /// </summary>
        private int totalPointCount;

        /// <summary>
        /// Gets the total number of points in the cell, including those not
        /// clustered due to high error threshold being set.
        /// </summary>
        public int TotalPointCount
        {
            get { return totalPointCount; }
        }

        public ConnectorCounts ConnectorCounts
        {
            get
            {
                // Either line may be null here, and each null count becomes 0. The reference
                // line's feature count goes in as the total and the connected line's as the
                // primary count.
                int totalConnectorCount = ReferenceLine?.FeatureCount ?? 0;
                int primaryConnectorCount = ConnectedLine?.FeatureCount ?? 0;

                return new ConnectorCounts(totalConnectorCount,
                    primaryConnectorCount, totalPointCount, totalPointCount);
            }
        }

        public IRelatedLineCellHost Host { get; private set; }

        #endregion

        #region Methods

        public RelatedLineCell(IVarietyLine referenceLine, IVarietyLine connectedLine,
            IRelatedLineCellHost host)
        {
            ReferenceLine = referenceLine;
            ConnectedLine = connectedLine;

            // BuildAxes reads both lines, so they must be assigned first. A null line would throw
            // inside CreateAxis.
            BuildAxes();
            totalPointCount = 0;
            PointSizePix = 2;

            Host = host;
        }

        /// <summary>
        /// Create axes for the cell.  
        /// The axes are directed from the respective lines.
        /// Unless the line has no length, the axis 
        /// extends from the line start coordinate to its end.
        /// </summary>
        public void BuildAxes()
        {
            XAxis = CreateAxis(ReferenceLine);
            YAxis = CreateAxis(ConnectedLine);
        }

        private PlotAxis CreateAxis(IVarietyLine line)
        {
            double minCoord, maxCoord, axisLength;

            axisLength = line.Length;
            // A zero or NaN length would give an axis with no span, so it is widened to 1. For
            // example, MinCoord 100 with Length 0 gives an axis from 100 to 101.
            if (Math.Abs(axisLength) < double.Epsilon || double.IsNaN(axisLength) )
            {
                axisLength = 1.0;
            }

            minCoord = line.MinCoord;
            // The upper bound comes from MinCoord plus the adjusted length, not from the line's
            // MaxCoord.
            maxCoord = line.MinCoord + axisLength;

            // The third argument is true only when the line's distance unit is BP_DU.
            return new PlotAxis(minCoord, maxCoord, line.DistanceUnit == DistanceUnitTypes.BP_DU, false);
        }

        /// <summary>
        /// Draws the cluster bounds, then the plot of Bivariate points
        /// </summary>
        public override object Render(GraphicsDX g, Rectangle screenRect, bool forceOffScreen, ICancellableTask status = null)
        {
            if (_clusters != null)
            {
                // With no host, bounds are always drawn; otherwise the host's DrawClusterBounds
                // flag decides.
                if (Host == null || Host.DrawClusterBounds)
                {
                    // The colour assets are disposed after all clusters are drawn, so every pen
                    // comes from this one set.
                    using (IColorAssetsDX colorAssets = ClusterColors.GetColorAssets(g))
                    {
                        // Only ribbon clusters have bounds to draw. Other cluster types are
                        // skipped.
                        foreach (RibbonPointCluster<ILineConnector> pointCluster in _clusters.OfType<RibbonPointCluster<ILineConnector>>())
                        {
                            // Get a pen using the colorAssets
                            if (!pointCluster.RibbonBounds.IsEmpty)
                            {
                                var pen = colorAssets.GetPen(pointCluster.ColorIndex);
                                Point ptStart = ModelToScreen(pointCluster.RibbonBounds.XStart, pointCluster.RibbonBounds.Top, screenRect);
                                Point ptEnd = ModelToScreen(pointCluster.RibbonBounds.XEnd, pointCluster.RibbonBounds.Bottom, screenRect);
                                // Adding 1 makes the end pixel inclusive. A start X of 10 and an
                                // end X of 14 give a width of 5.
                                int width = ptEnd.X - ptStart.X + 1;
                                int height = ptEnd.Y - ptStart.Y + 1;
                                g.DrawRectangle(pen, ptStart.X, ptStart.Y, width, height);
                            }
                        }    
                    }
                }
            }

            // Cancellation is checked after the bounds are drawn. A cancelled render returns null
            // and never draws the points.
            if (status != null && status.IsCancelled())
            {
                return null;
            }

            return base.Render(g, screenRect, forceOffScreen, status);
        }

        public Rectangle GetClusterBounds(IPointCluster<ILineConnector> pointCluster)
        {
            if (pointCluster is RibbonPointCluster<ILineConnector> c)
            {
                // This uses the cell's ScreenRect property rather than a rectangle passed by the
                // caller. The arithmetic matches Render, so the returned rectangle matches the
                // drawn outline.
                Point ptStart = ModelToScreen(c.RibbonBounds.XStart, c.RibbonBounds.Top, this.ScreenRect);
                Point ptEnd = ModelToScreen(c.RibbonBounds.XEnd, c.RibbonBounds.Bottom, this.ScreenRect);
                int width = ptEnd.X - ptStart.X + 1;
                int height = ptEnd.Y - ptStart.Y + 1;
                return new Rectangle(ptStart.X, ptStart.Y, width, height);
            }
            else
            {
                // Reached for a null cluster as well, because the type pattern fails on null.
                return Rectangle.Empty;
            }
        }

        public Rectangle GetClusterBounds(int clusterNo)
        {
            // If there are no clusters or no number matches, null is passed on and the result is
            // Rectangle.Empty.
            var pointCluster = _clusters?.FirstOrDefault((c) => c.ClusterNo == clusterNo);

            return GetClusterBounds(pointCluster);
        }


        protected override bool ClusterTouches(IPointCluster<ILineConnector> c, PlotPoint point)
        {
            if (c is RibbonPointCluster<ILineConnector> rpc)
            {
                // The test is done in model coordinates against the ribbon bounds, so non-ribbon
                // clusters never count as touching.
                return rpc.RibbonBounds.ContainsPoint(point.X, point.Y);
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Overrides

        public override IReadOnlyCollection<IPointCluster<ILineConnector>> Clusters
        {
            get
            {
                return base.Clusters;
            }
            set
            {
                // The base setter runs first so the count below is computed from the new clusters.
                base.Clusters = value;
                totalPointCount = MultiMapUtils.CalculateTotalPointCount(Clusters, Points);
            }
        }

        public override IReadOnlyCollection<ILineConnector> Points
        {
            get
            {
                return base.Points;
            } 
            set
            {
                base.Points = value;
                // Setting Points recomputes the count from both current collections, the same as
                // the Clusters setter.
                totalPointCount = MultiMapUtils.CalculateTotalPointCount(Clusters, Points);
            }
        }

        #endregion

        #region IEquatable

        public bool Equals(RelatedLineCell other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Each pair is compared with object.Equals, so two nulls count as equal and otherwise
            // the lines' and host's own equality is used.
            return Equals(ReferenceLine, other.ReferenceLine) && Equals(ConnectedLine, other.ConnectedLine) && Equals(Host, other.Host);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required, so an instance of a derived type is never equal to
            // a plain RelatedLineCell.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((RelatedLineCell)obj);
        }

        public override int GetHashCode()
        {
            // The hash combines the same three members used by Equals, so equal cells hash alike.
            // Overflow from multiplying by 397 is allowed to wrap.
            unchecked
            {
                int hashCode = (ReferenceLine != null ? ReferenceLine.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ConnectedLine != null ? ConnectedLine.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Host != null ? Host.GetHashCode() : 0);
                return hashCode;
            }
        }

        #endregion

        /// <summary>
        /// Explicit interface implementation that reads and writes the inherited ClusterColors,
        /// which Render uses to pick cluster pens.
        /// </summary>
        IColorListDX IRelatedLineCell.ClusterColors { get => ClusterColors; set => ClusterColors = value; }
    }
}
