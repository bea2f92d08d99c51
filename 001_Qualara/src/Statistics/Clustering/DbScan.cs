/*
 * Groups points by density. DbScan grows clusters from core points, which are points whose
 * neighbourhood holds at least minPointsPerCluster points; each neighbourhood is found by a linear
 * scan of all points. The returned list always has, as its first entry, the noise under cluster
 * number -1. The two spatial index classes answer radius queries over a stored set, one by
 * filtering a list and one through a KD-tree; both return nothing until Build has stored points.
 * In every radius test, a point is a neighbour when the metric's value is at most the radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Statistics.Clustering
{
    public class DbScan<T> : IClusteringAlgorithm<IPointCluster<T>, T>
    {
        public Func<double[], double[], double> DistanceMetric { get; set; }
        public Func<T, double[]> GetCoords { get; set; }

        public double SearchRadius { get; set; }
        public double MinPointsPerClusterRatio { get; set; }
        
        public ICollection<IPointCluster<T>> FindClusters(IEnumerable<T> points, int minPointsPerCluster, int count = -1)
        {
            var clusters = new List<IPointCluster<T>>();
            // Each point gets its position in the input as Index, which the visited set below and
            // ScanPoint equality both rely on.
            var scanPoints = points.Select((pt, index) => new ScanPoint(pt, GetCoords(pt), index)).ToArray();

            var noiseList = new List<T>();
            // The noise cluster is added first, so real clusters take the numbers 1, 2, and so on
            // from the list's count.
            clusters.Add(new PointCluster<T>((ICollection<T>) noiseList, -1));
            var cur = new List<ScanPoint>(minPointsPerCluster);
            var indexes = new HashSet<int>();
            for (int i = 0; i < scanPoints.Length; i++)
            {
                var sPt = scanPoints[i];

                // Points already reached while expanding an earlier cluster are skipped as seeds.
                if (sPt.Handled) continue;

                sPt.Handled = true;
                scanPoints[i] = sPt;

                cur.Clear();
                indexes.Clear();

                // The neighbourhood includes the seed itself whenever the metric gives 0 for equal
                // coordinates, so minPointsPerCluster counts the seed too.
                foreach (var pt in FindNearestPoints(scanPoints, sPt.Coords, SearchRadius))
                {
                    cur.Add(pt);
                    indexes.Add(pt.Index);
                }

                // A point that is not a core point is recorded as noise now; should it later join
                // a cluster as a border point, it is taken out of the noise there.
                if (cur.Count < minPointsPerCluster)
                {
                    noiseList.Add(sPt.Item);
                    continue;
                }

                // Time to make a cluster
                var cluster = new PointCluster<T>((ICollection<T>) new List<T>(), clusters.Count);
                cluster.Points.Add(sPt.Item);
                sPt.ClusterNo = (short)cluster.ClusterNo;

                // cur grows while it is walked, so it is looped by index; points added later are
                // visited in the same pass, and the indexes set stops any point from being added
                // to cur twice.
                for (int j = 0; j < cur.Count; j++)
                {
                    var sampPt = cur[j];

                    if (!sampPt.Handled)
                    {
                        sampPt.Handled = true;

                        var subNeighborhoodPoints = FindNearestPoints(scanPoints, sampPt.Coords, SearchRadius);

                        // Only a point with a full neighbourhood of its own extends the frontier;
                        // a border point joins the cluster without pulling in its neighbours.
                        if (subNeighborhoodPoints.Count >= minPointsPerCluster)
                        {
                            foreach (var secondOrderNeighbor in subNeighborhoodPoints)
                            {
                                if (indexes.Add(secondOrderNeighbor.Index))
                                {
                                    cur.Add(secondOrderNeighbor);
                                }
                            }
                        }
                    }
                    else if (sampPt.ClusterNo == -1)
                    {
                        // Handled before yet in no cluster, so it was recorded as noise.
                        noiseList.Remove(sampPt.Item);
                    }

                    // The seed point is stamped above, so it is not added again here when it shows
                    // up in its own neighbourhood.
                    if (sampPt.ClusterNo == -1)
                    {
                        sampPt.ClusterNo = (short)cluster.ClusterNo;
                        cluster.Points.Add(sampPt.Item);
                    }
                }

                clusters.Add(cluster);
            }

            return clusters;
        }

        /// <summary>
        /// ScanPoint is a reference type, so setting Handled or ClusterNo through cur changes the
        /// same object held in scanPoints; Equals and GetHashCode use Index alone.
        /// </summary>
        internal class ScanPoint
        {
            public readonly T Item;
            public readonly double[] Coords;
            public bool Handled;
            public short ClusterNo;
            public readonly int Index;

            public ScanPoint(T item, double[] coords, int index)
            {
                Item = item;
                Coords = coords;
                ClusterNo = -1;
                Index = index;
            }

            protected bool Equals(ScanPoint other) => Index == other.Index;

            public override bool Equals(object obj)
            {
                if (obj is null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((ScanPoint)obj);
            }

            public override int GetHashCode()
            {
                return Index;
            }
        }

        /// <summary>
        /// Brute-force radius query that compares coords against every point. Each point is queried
        /// at most once as a seed or during expansion, so a full run costs time quadratic in the
        /// number of points.
        /// </summary>
        private ICollection<ScanPoint> FindNearestPoints(IEnumerable<ScanPoint> points, double[] coords, double searchRadius)
        {
            return points.Where(p => DistanceMetric(p.Coords, coords) <= searchRadius).ToList();
        }

        public DbScan(Func<T, double[]> getCoords, Func<double[], double[], double> distanceMetric = null)
        {
            GetCoords = getCoords;
            // Without an explicit metric, ClusteringUtils.EuclideanDistanceSquared is used, and
            // SearchRadius is compared with its value as is.
            DistanceMetric = distanceMetric ?? ClusteringUtils.EuclideanDistanceSquared;
            MinPointsPerClusterRatio = 0.1;
            SearchRadius = 0.1;
        }
    }

    /// <summary>
    /// Radius search that filters every stored point with the distance metric; the result is a lazy
    /// query over the list stored by the last Build.
    /// </summary>
    public class ListSpatialIndex<T> : ISpatialIndex<T>
    {
        private readonly Func<T, T, double> distanceMetric;
        private ICollection<T> pointsList;

        public ListSpatialIndex(Func<T, T, double> distanceMetric)
        {
            this.distanceMetric = distanceMetric;
            this.pointsList = null;
        }

        public void Build(IEnumerable<T> points)
        {
            // A null input clears the stored points, after which FindNearest returns an empty
            // sequence.
            this.pointsList = points != null ? points.ToList() : null;
        }

        public IEnumerable<T> FindNearest(T target, double radius)
        {
            if (pointsList == null)
            {
                return Enumerable.Empty<T>();
            }
            return this.pointsList.Where(p => distanceMetric(p, target) <= radius);
        }
    }

    public class KdTreeSpatialIndex<T> : ISpatialIndex<T>
    {
        private readonly Func<T, double[]> pointToVector;
        private readonly Func<double[], double[], double> vectorDistanceMetric;
        private readonly int vectorLength;
        private Qualara.Statistics.Clustering.KDTree.KDTree<double,T> tree;

        public KdTreeSpatialIndex(int vectorLength, Func<T, double[]> pointToVector, Func<double[], double[], double> vectorDistanceMetric)
        {
            this.vectorLength = vectorLength;
            this.pointToVector = pointToVector;
            this.vectorDistanceMetric = vectorDistanceMetric;
            this.tree = null;
        }

        /// <summary>
        /// A null input returns at once and keeps any earlier tree. For an ICollection, the key and
        /// value arrays are sized from Count up front; other sequences are gathered into lists
        /// first. Both paths keep keys[i] paired with values[i].
        /// </summary>
        public void Build(IEnumerable<T> points)
        {
            if (points == null) return;

            double[][] keys;
            T[] values;
            if (points is ICollection<T> collection)
            {
                keys = new double[collection.Count][];
                values = new T[collection.Count];
                var i = 0;
                foreach (var point in points)
                {
                    keys[i] = pointToVector(point);
                    values[i] = point;
                    i++;
                }
            }
            else
            {
                var keyList = new List<double[]>();
                var valueList = new List<T>();
                foreach (var point in points)
                {
                    keyList.Add(pointToVector(point));
                    valueList.Add(point);
                }
                keys = keyList.ToArray();
                values = valueList.ToArray();
            }
            this.tree = new Clustering.KDTree.KDTree<double,T>(vectorLength, keys, values, vectorDistanceMetric, 0, 0);

        }

        public IEnumerable<T> FindNearest(T target, double radius)
        {
            if (tree == null)
            {
                return Enumerable.Empty<T>();
            }

            // RadialSearch yields tuples, and only Item2, the stored item, is returned.
            return this.tree.RadialSearch(pointToVector(target), radius).Select(t => t.Item2);
        }
    }
}
