using System.Collections.Generic;

namespace Qualara.Statistics.Clustering {
	/// <summary>
	/// A group of points found by clustering, with its number and the colour index it is drawn
	/// with.
	/// </summary>
	public interface IPointCluster<T> {
		ICollection<T> Points { get; }
		int ClusterNo { get; }
		int ColorIndex { get; }
	}

	/// <summary>
	/// A cluster of ribbons, with the ribbon that bounds them all.
	/// </summary>
	public interface IRibbonPointCluster<T> : IPointCluster<T> {
		RibbonCoords RibbonBounds { get; }
	}

	/// <summary>
	/// A cluster that is a run of points, StartIndex to EndIndex inclusive, of an ordering.
	/// </summary>
	public interface IRangePointCluster<T> : IPointCluster<T> {
		int StartIndex { get; }
		int EndIndex { get; }
	}

	/// <summary>
	/// A range cluster holding the smaller clusters found inside it.
	/// </summary>
	public interface INestedPointCluster<T> : IRangePointCluster<T> {
		ICollection<INestedPointCluster<T>> ChildClusters { get; }
		void AddChildCluster(INestedPointCluster<T> child);
		bool Contains(INestedPointCluster<T> cluster);
	}

	/// <summary>
	/// A point in the cluster ordering of OPTICS: its reachability distance and its cluster.
	/// </summary>
	public interface IOrderedPoint {
		double ReachabilityDistance { get; }
		short ClusterNo { get; set; }
	}

	public interface IOrderedPoint<out T> : IOrderedPoint {
		T Item { get; }
	}

	/// <summary>
	/// Finds the points near a point, within a radius.
	/// </summary>
	public interface ISpatialIndex<T> {
		void Build(IEnumerable<T> points);
		IEnumerable<T> FindNearest(T target, double radius);
	}

	/// <summary>
	/// Groups points into clusters of at least minPointsPerCluster points.
	/// </summary>
	public interface IClusteringAlgorithm<TCluster, in T> {
		ICollection<TCluster> FindClusters(IEnumerable<T> points, int minPointsPerCluster, int count = -1);
	}
}
