/*
 * Turns plot points into ribbons: it normalizes the points into the bounds' box, keeping each
 * point's input position, and then works through a queue of point batches. Each batch is first
 * grouped by proximity with DBSCAN, and a line is fitted to each group with RANSAC. The group is
 * then stretched around that line and clustered again, and each resulting cluster that is large
 * enough becomes a ribbon of the caller's original points. The points left over from a group that
 * produced ribbons go back on the queue, and anything that cannot be placed goes to noise. Options
 * must be non-null and InputPoints non-empty before a Build method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Qualara.Collections.Generic;
using Qualara.Common;

namespace Qualara.Statistics.Clustering
{
    public class ConnectorRibbonBuilder
    {
        private IReadOnlyCollection<IPlotPoint> _inputPoints;

        public ConnectorClusteringOptions Options { get; set; }

        public IReadOnlyCollection<IPlotPoint> InputPoints
        {
            get => _inputPoints;
            set => _inputPoints = value;
        }

        public ConnectorRibbonResult BuildRibbons(
            IClusteringAlgorithm<IPointCluster<TransformedPlotPoint>, TransformedPlotPoint> algorithm,
            IReadOnlyCollection<IPlotPoint> pointsToCluster
        )
        {
            // Checks the InputPoints property and Options, not pointsToCluster; the two are the
            // same collection when the call comes through BuildRibbonsOptics or
            // BuildRibbonsDbscan.
            CheckArguments();
            var clusteredRibbons = new List<ClusteredConnectorRibbon>();
            // LineTolerance is applied to normalized coordinates, so it is a fraction of the
            // data's extent along each axis rather than an absolute distance.
            var ransac = new Ransac2D<TransformedPlotPoint>
            {
                MaxIterations = 1000,
                InlierRatio = Options.LineInlierRatio,
                DistanceThreshold = Options.LineTolerance
            };
            var dbScan = new DbScan<TransformedPlotPoint>(GetCoords)
            {
                SearchRadius = Options.SearchRadius,
                DistanceMetric = ClusteringUtils.EuclideanDistance2D,
                MinPointsPerClusterRatio = Options.MinPointsPerClusterRatio
            };
            // A second DBSCAN with the same settings, run on the points after they are stretched
            // around each fitted line.
            var dbScanWithEccentricity = new DbScan<TransformedPlotPoint>(GetCoords)
            {
                SearchRadius = Options.SearchRadius,
                DistanceMetric = ClusteringUtils.EuclideanDistance2D,
                MinPointsPerClusterRatio = Options.MinPointsPerClusterRatio
            };

            var optics = new Optics2D<TransformedPlotPoint>(GetCoords)
            {
                SearchRadius = 0.1,
                DistanceMetric = ClusteringUtils.EuclideanDistance2D,
                MinPointsPerClusterRatio = Options.MinPointsPerClusterRatio,
                Xi = Options.Xi
            };

            // Kept in input order, so an OriginalIndex assigned by NormalizePoints maps straight
            // back to the caller's point.
            var allPoints = pointsToCluster.CastList<IPlotPoint>();

            var transformedPoints = NormalizePoints(pointsToCluster);
            IList<IPlotPoint> noisePoints = new List<IPlotPoint>();

            // Computed once from the full point count and reused for every batch, so smaller
            // re-queued batches still need the same absolute size. Example: a ratio of 0.05 and
            // 250 points give ceil(12.5) = 13.
            var minPointsPerCluster = (int)Math.Ceiling(Options.MinPointsPerClusterRatio * transformedPoints.Count);

            // Each queue entry is a batch still to be clustered; the queue starts with every
            // normalized point and later receives the leftovers of groups that produced ribbons.
            var queue = new Queue<IList<TransformedPlotPoint>>();
            queue.Enqueue(transformedPoints);

            while (queue.Count > 0)
            {
                var queuePoints = queue.Dequeue();

                if (queuePoints.Count < minPointsPerCluster)
                {
                    AddNoise(noisePoints, queuePoints, allPoints);
                    continue;
                }

                // The first pass groups the batch by plain proximity; the cluster numbered -1
                // holds the points DbScan treated as noise.
                var ransacClusters = dbScan.FindClusters(queuePoints, minPointsPerCluster, queuePoints.Count);

                if (ransacClusters == null || ransacClusters.Count == 0)
                {
                    AddNoise(noisePoints, queuePoints, allPoints);
                    continue;
                }

                foreach (var ransacCluster in ransacClusters)
                {
                    if (ransacCluster.ClusterNo == -1)
                    {
                        AddNoise(noisePoints, ransacCluster.Points, allPoints);
                        continue;
                    }

                    // RANSAC fits the central line of this proximity group in normalized
                    // coordinates; the same line becomes the CentralLine of every ribbon built
                    // from the group.
                    var fitLine = ransac.Run(ransacCluster.Points.CastList<TransformedPlotPoint>());

                    if (!fitLine.HasValue)
                    {
                        AddNoise(noisePoints, ransacCluster.Points, allPoints);
                        continue;
                    }
                    var centralLine = fitLine.Value;

                    var bounds = ClusteringUtils.FindBounds<TransformedPlotPoint>(ransacCluster.Points);

                    // Points are rescaled about the fitted line by 1 / EllipseEccentricityRatio,
                    // with the pivot at the horizontal middle of the group's bounds; for bounds
                    // starting at 0.2 with length 0.4, the pivot is x = 0.4.
                    var adjustedPoints = ClusteringUtils.SpreadTransAroundLine(
                        ransacCluster.Points,
                        centralLine,
                        1d / Options.EllipseEccentricityRatio,
                        bounds.XStart + bounds.XLength / 2);

                    var adjustedSampCluster = dbScanWithEccentricity.FindClusters(adjustedPoints, minPointsPerCluster);

                    if (adjustedSampCluster == null || adjustedSampCluster.Count == 0)
                    {
                        AddNoise(noisePoints, ransacCluster.Points, allPoints);
                        continue;
                    }

                    // Keyed by OriginalIndex so points coming back from the stretched DBSCAN can
                    // be matched to this group. Every match is removed, so a point joins at most
                    // one ribbon, and whatever stays in the map is the group's leftover.
                    var unclusteredSampsMap = new Dictionary<int, TransformedPlotPoint>();
                    foreach (var samp in ransacCluster.Points)
                    {
                        unclusteredSampsMap[samp.OriginalIndex] = samp;
                    }

                    bool dbscanProducedNewClusters = false;
                    foreach (var dbscanCluster in adjustedSampCluster)
                    {
                        // Noise and clusters below the minimum size do not become ribbons, and
                        // their points stay in the map.
                        if (dbscanCluster.ClusterNo == -1 ||
                            dbscanCluster.Points.Count < minPointsPerCluster)
                        {
                            continue;
                        }

                        dbscanProducedNewClusters = true;

                        var unadjustedCluster = new List<TransformedPlotPoint>();
                        foreach (var dbscanSamp in dbscanCluster.Points)
                        {
                            if (unclusteredSampsMap.TryGetValue(dbscanSamp.OriginalIndex, out var _))
                            {
                                unadjustedCluster.Add(dbscanSamp);
                                unclusteredSampsMap.Remove(dbscanSamp.OriginalIndex);
                            }
                        }

                        {
                            // The list holds stretched points, but BuildRibbon reads only
                            // OriginalIndex, so the ribbon gets the caller's original points;
                            // ribbons are numbered 0, 1, 2 in creation order.
                            var clusteredConnectorRibbon = BuildRibbon(unadjustedCluster, allPoints, centralLine, clusteredRibbons.Count);
                            clusteredRibbons.Add(clusteredConnectorRibbon);
                        }
                    }

                    // Leftovers of a group that yielded at least one ribbon are clustered again as
                    // a new batch; a group with no qualifying cluster goes to noise in full.
                    if (dbscanProducedNewClusters)
                    {
                        var reclusterRansacPoints = unclusteredSampsMap.Values.ToList();
                        queue.Enqueue(reclusterRansacPoints);
                    }
                    else
                    {
                        AddNoise(noisePoints, ransacCluster.Points, allPoints);
                    }
                }
            }

            return new ConnectorRibbonResult
            {
                ClusteredRibbons = clusteredRibbons,
                NoisePoints = noisePoints.MakeReadOnly(),
            };
        }

        /// <summary>
        /// Maps each point back through OriginalIndex to the caller's point before recording it as
        /// noise.
        /// </summary>
        private void AddNoise(
            IList<IPlotPoint> noisePoints,
            IEnumerable<TransformedPlotPoint> clusterPoints,
            IList<IPlotPoint> items)
        {
            noisePoints.AddRange(clusterPoints.Select(pt => items[pt.OriginalIndex]));
        }

        /// <summary>
        /// Collects the caller's points behind the cluster points, gives the ribbon the same value
        /// as its number and color index, and computes bounds once Points and CentralLine are both
        /// set.
        /// </summary>
        private static ClusteredConnectorRibbon BuildRibbon(
            IEnumerable<TransformedPlotPoint> clusterPoints,
            IList<IPlotPoint> items,
            Line2D clusterLine,
            int clusterNo)
        {
            var clusteredConnectorRibbon = new ClusteredConnectorRibbon(
                clusterPoints.Select(pt => items[pt.OriginalIndex]).ToList(),
                clusterLine)
            {
                ClusterNo = clusterNo,
                ColorIndex = clusterNo,
            };
            clusteredConnectorRibbon.ComputeBounds();
            return clusteredConnectorRibbon;
        }

        /// <summary>
        /// Runs BuildRibbons over InputPoints, passing an Optics2D instance whose radius is
        /// Options.SearchRadiusSquared as the algorithm argument.
        /// </summary>
        public ConnectorRibbonResult BuildRibbonsOptics()
        {
            var opticsOptics = new Optics2D<TransformedPlotPoint>(GetCoords)
            {
                SearchRadius = Options.SearchRadiusSquared,
                MinPointsPerClusterRatio = Options.MinPointsPerClusterRatio,
                DistanceMetric = ClusteringUtils.EuclideanDistance2D
            };

            return BuildRibbons(opticsOptics, _inputPoints);
        }

        /// <summary>
        /// Same as BuildRibbonsOptics, but passes a DbScan instance that uses Options.SearchRadius.
        /// </summary>
        public ConnectorRibbonResult BuildRibbonsDbscan()
        {
            var dbScanWithEccentricity = new DbScan<TransformedPlotPoint>(GetCoords)
            {
                SearchRadius = Options.SearchRadius,
                MinPointsPerClusterRatio = Options.MinPointsPerClusterRatio,
                DistanceMetric = ClusteringUtils.EuclideanDistance2D, 
            };

            return BuildRibbons(dbScanWithEccentricity, _inputPoints);
        }

        /// <summary>
        /// Gives DbScan and Optics2D the point's coordinates as a new two-element array on every
        /// call.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double[] GetCoords(TransformedPlotPoint pt) => new[]
        {
            pt.X,
            pt.Y,
        };

        private void CheckArguments()
        {
            if (_inputPoints == null || _inputPoints.Count == 0)
            {
                throw new ArgumentException("No input points were specified");
            }

            if (Options == null)
            {
                throw new ArgumentException("No options were specified");
            }
        }

        /// <summary>
        /// Rescales each point relative to the bounds' XStart and YStart and their spans, and keeps
        /// the point's input position as OriginalIndex. Example: with XStart 10 and XEnd 30, x = 20
        /// becomes 0.5. An axis with zero span is divided by 1 instead, so there is no division by
        /// zero.
        /// </summary>
        private static IList<TransformedPlotPoint> NormalizePoints(IReadOnlyCollection<IPlotPoint> points)
        {
            var bounds = ClusteringUtils.FindBounds(points);

            var xLength = bounds.XEnd - bounds.XStart;
            var yLength = bounds.YEnd - bounds.YStart;

            if (Math.Abs(xLength) < Double.Epsilon)
            {
                xLength = 1;
            }
            if (Math.Abs(yLength) < Double.Epsilon)
            {
                yLength = 1;
            }


            return
                points
                    .Select((point, idx) => new TransformedPlotPoint(
                        (point.X - bounds.XStart) / xLength,
                        (point.Y - bounds.YStart) / yLength,
                        idx))
                    .ToList();
        }

        /// <summary>
        /// Rebuilds a tree of nested clusters over orderedPoints, keeping each node's start index,
        /// end index and cluster number; a null child collection returns null, which ends the
        /// recursion at the leaves.
        /// </summary>
        private ICollection<INestedPointCluster<OrderedPlotPoint>> ConvertClusters(
            ICollection<INestedPointCluster<IOrderedPoint<TransformedPlotPoint>>> childClusters,
            IList<OrderedPlotPoint> orderedPoints)
        {
            if (childClusters == null)
            {
                return null;
            }

            var list = new List<INestedPointCluster<OrderedPlotPoint>>();
            foreach (var childCluster in childClusters)
            {
                var cluster = new NestedPointCluster<OrderedPlotPoint, IPlotPoint>(
                    childCluster.StartIndex,
                    childCluster.EndIndex,
                    orderedPoints,
                    childCluster.ClusterNo)
                {
                    ChildClusters = ConvertClusters(childCluster.ChildClusters, orderedPoints)
                };
                list.Add(cluster);
            }
            return list;
        }

        /// <summary>
        /// Starts with a default options object, so only InputPoints has to be set before a Build
        /// method is called.
        /// </summary>
        public ConnectorRibbonBuilder()
        {
            Options = new ConnectorClusteringOptions();
        }
    }

    /// <summary>
    /// A normalized copy of a plot point that remembers its position in the caller's collection
    /// through OriginalIndex.
    /// </summary>
    public struct TransformedPlotPoint : IPlotPoint
    {
        public readonly double x;
        public readonly double y;
        public readonly int OriginalIndex;

        public double X => x;

        public double Y => y;

        public TransformedPlotPoint(double x, double y, int originalIndex)
        {
            this.x = x;
            this.y = y;
            OriginalIndex = originalIndex;
        }
    }

    /// <summary>
    /// The ribbons found, plus every point that went to noise in any pass.
    /// </summary>
    public struct ConnectorRibbonResult
    {
        public IReadOnlyCollection<IPlotPoint> NoisePoints { get; internal set; }
        public IReadOnlyCollection<ClusteredConnectorRibbon> ClusteredRibbons { get; internal set; }
    }
}
