/*
 * Holds the outcome of grouping plot points into ribbons. OrderedPlotPoint pairs a point with a
 * reachability distance and a cluster number. ClusteredConnectorRibbon groups the member points of
 * one ribbon with the line fitted through them. A ribbon made with the public constructor has no
 * ordered point list and start and end indices of -1, while the internal constructor ties the
 * ribbon to a range of an ordered list. ComputeBounds reads both Points and CentralLine, so it
 * must be called after they are set.
 */
using System.Collections.Generic;

namespace Qualara.Statistics.Clustering
{
    public struct OrderedPlotPoint : IOrderedPoint<IPlotPoint>, IOrderedPoint
    {
        public double ReachabilityDistance { get; private set; }
        public short ClusterNo { get; set; }
        public IPlotPoint Item { get; private set; }

        public OrderedPlotPoint(double reachabilityDistance, short clusterIndex, IPlotPoint item)
        {
            ReachabilityDistance = reachabilityDistance;
            ClusterNo = clusterIndex;
            Item = item;
        }
    }

    public class ClusteredConnectorRibbon : IPointCluster<IPlotPoint>
    {
        public ICollection<IPlotPoint> Points { get; internal set; }
        public int ClusterNo { get; internal set; }
        public int ColorIndex { get; internal set; }
        public RibbonCoords Bounds { get; internal set; }
        public Line2D CentralLine { get; internal set; }

        public int StartIndex { get; internal set; }
        public int EndIndex { get; internal set; }

        public ICollection<INestedPointCluster<OrderedPlotPoint>> ChildClusters { get; internal set; }

        public IList<OrderedPlotPoint> AllPoints { get; internal set; }

        internal ClusteredConnectorRibbon(
            IList<OrderedPlotPoint> allPoints,
            ICollection<IPlotPoint> points,
            Line2D centralLine,
            int startIndex,
            int endIndex)
        {
            AllPoints = allPoints;
            CentralLine = centralLine;
            StartIndex = startIndex;
            EndIndex = endIndex;
            Points = points;
            // -1 marks a ribbon that has not been numbered yet; BuildRibbon in
            // ConnectorRibbonBuilder assigns both values afterwards through the internal setters.
            ClusterNo = ColorIndex = -1;
        }

        public ClusteredConnectorRibbon(ICollection<IPlotPoint> points, Line2D centralLine)
        {
            Points = points;
            CentralLine = centralLine;
            ClusterNo = ColorIndex = -1;

            AllPoints = null;
            StartIndex = -1;
            EndIndex = -1;
        }

        public void ComputeBounds()
        {
            Bounds = ClusteringUtils.FindBounds(Points);

            // When the central line falls (negative slope), the bounds are replaced by
            // Bounds.InvertY(), so the stored box depends on the sign of the slope.
            if (CentralLine.Slope < 0)
            {
                Bounds = Bounds.InvertY();
            }
        }
    }
}
