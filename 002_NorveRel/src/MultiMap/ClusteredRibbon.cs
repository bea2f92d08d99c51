/*
 * Holds one cluster's connectors with its bounding ribbon and converts between x and y along the
 * straight line from (XStart, YStart) to (XEnd, YEnd), which is built once in the constructor.
 * Equality and hashing use only IsDir and Bounds, so ribbons with different connector lists or
 * cluster numbers still compare equal if those match.
 */
using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Statistics.Clustering;

namespace NorveRel.MultiMap
{
    public struct ClusteredRibbon : IEquatable<ClusteredRibbon>
    {
        public readonly IList<ILineConnector> Connectors;
        public readonly bool IsDir;
        public readonly int ClusterNo;
        public readonly RibbonCoords Bounds;
        public readonly IntervalD XSpan;
        public readonly IntervalD YSpan;
        private readonly Line2D xToY;

        public ClusteredRibbon(IList<ILineConnector> connectors, bool isDir, int clusterNo,
            RibbonCoords bounds)
        {
            Connectors = connectors;
            IsDir = isDir;
            ClusterNo = clusterNo;
            Bounds = bounds;
            XSpan = new IntervalD(Bounds.XStart, Bounds.XEnd);
            YSpan = new IntervalD(Bounds.YStart, Bounds.YEnd);
            xToY = Line2D.FromPoints(
                new PlotPoint(Bounds.XStart, Bounds.YStart),
                new PlotPoint(Bounds.XEnd, Bounds.YEnd));
        }

        /// <summary>
        /// A vertical line has no single y for a given x, so YSpan.Left is returned instead of
        /// calling GetY.
        /// </summary>
        public double GetY(double x)
        {
            return xToY.IsVertical ? YSpan.Left : xToY.GetY(x);
        }

        /// <summary>
        /// This mirrors GetY: a horizontal line gives XSpan.Left for every y.
        /// </summary>
        public double GetX(double y)
        {
            return xToY.IsHorizontal ? XSpan.Left : xToY.GetX(y);
        }

        public bool Equals(ClusteredRibbon other)
        {
            return IsDir == other.IsDir && Bounds.Equals(other.Bounds);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is ClusteredRibbon && Equals((ClusteredRibbon)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (IsDir.GetHashCode() * 397) ^ Bounds.GetHashCode();
            }
        }
    }
}
