using System.Collections.Generic;

namespace Qualara.Statistics.Clustering
{
    /// <summary>
    /// A point cluster of ribbons
    /// </summary>
    public struct RibbonCluster : IRibbonPointCluster<RibbonCoords>
    {
        /// <summary>
        /// Ribbon that was clustered, also contains the ribbon bounds
        /// </summary>
        public readonly RibbonCoords ClusteredRibbon;
        /// <summary>
        /// Sub-ribbons that are in the cluster
        /// </summary>
        public readonly ICollection<RibbonCoords> SubRibbons;
        private readonly int clusterNo;

        public RibbonCluster(RibbonCoords clusteredRibbon, ICollection<RibbonCoords> subRibbons, int clusterNo)
        {
            ClusteredRibbon = clusteredRibbon;
            SubRibbons      = subRibbons;
            this.clusterNo  = clusterNo;
        }

        /// <summary>
        /// The sub-ribbons act as the cluster's points, and the clustered ribbon supplies the
        /// bounds; the colour index always equals the cluster number.
        /// </summary>
        public ICollection<RibbonCoords> Points => SubRibbons;
        public int ClusterNo => clusterNo;
        public int ColorIndex => clusterNo;
        public RibbonCoords RibbonBounds => ClusteredRibbon;
    }
}
