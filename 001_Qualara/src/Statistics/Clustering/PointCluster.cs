/*
 * Plain cluster containers that hold a point collection and a cluster number. The constructors
 * that take points also set the color index equal to that number, and the ribbon variant adds
 * ribbon bounds.
 */
using System.Collections.Generic;

namespace Qualara.Statistics.Clustering
{
    public class PointCluster<T> : IPointCluster<T>
    {
        public ICollection<T> Points { get; set; }
        public int ClusterNo { get; set; }

        public int ColorIndex { get; set; }

        /// <summary>
        /// Leaves Points null and ClusterNo and ColorIndex at zero.
        /// </summary>
        public PointCluster()
        {
            
        }

        /// <summary>
        /// Stores the given collection itself rather than a copy.
        /// </summary>
        public PointCluster(ICollection<T> points, int clusterNo = 0)
        {
            this.Points = points;
            this.ClusterNo = clusterNo;
            this.ColorIndex = clusterNo;
        }

        public PointCluster(IReadOnlyCollection<T> points, int clusterNo = 0)
        {
            // If the collection does not implement ICollection<T>, its items are copied into a new list.
            this.Points = points as ICollection<T> ?? (points == null ? null : new List<T>(points));
            this.ClusterNo = clusterNo;
            this.ColorIndex = clusterNo;
        }
    }

    public class RibbonPointCluster<T> : PointCluster<T>, IRibbonPointCluster<T>
    {
        public RibbonCoords RibbonBounds { get; set; }
        public RibbonPointCluster()
        {
        }
    }
}
