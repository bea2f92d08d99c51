using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Qualara.Collections.PriorityQueue;
using Qualara.Common;
using Qualara.Statistics.Clustering.KDTree;

namespace Qualara.Statistics.Clustering
{
    /// <summary>
    /// Implements the OPTICS algorithm by Ankerst et al., 1999
    /// using a two-dimensional kd-tree for range queries.
    /// </summary>
    /// <typeparam name="T">The data type being stored in the points</typeparam>
    public class Optics2D<T> : IClusteringAlgorithm<IPointCluster<T>, T>
    {
        /// <summary>
        /// The search radius of a point during the initial collection
        /// sweep (collect). The search radius is used for every point
        /// generall. The search radius has a direct impact on the speed.
        /// 
        /// Warning: to optimize speed all distance measures are squared,
        ///          since this bypasses the expensive 'Sqrt' operation.
        ///          This means that this value is implicitly used squared,
        ///          and usually has to be a square number ( like '1.0 == 1*1'  or  '16 == 4*4' ...).
        /// </summary>
        public double SearchRadius { get; set; }

        /// <summary>
        /// The percentage of point that are used as the
        /// minimum for a cluster when clustering to find the 
        /// core distance; set to 1.0 to use the whole dataset
        /// </summary>
        public double MinPointsPerClusterRatio { get; set; }

        /// <summary>
        /// The distance metric of two points in 'collectPoints' and
        /// 'makeOrderedTree'. Does not influence the points in the KD-tree itself.
        /// If you want to use a more advanced metric, you will have to change
        /// the underlying KDTree.cs implementation from usually using the 'Square' function
        /// to some other function.
        /// 
        /// Note: The expected result for distance metric is 'squared' distance,
        ///       e.g. if you plan on returning '1' for a distance between two points,
        ///       what the function 'really' has to return is 1*1=1.
        /// </summary>
        public Func<double[], double[], double> DistanceMetric { get; set; }
        /// <summary>
        /// Function to convert instances of T to an array of the form [ x, y, ...] 
        /// </summary>
        public Func<T, double[]> GetCoords { get; set; }

        /// <summary>
        /// Indicator for steep areas in the reachability plot used for Xi 
        /// clustering/
        /// </summary>
        public double Xi { get; set; }

        /// <summary>
        /// Builds the OPTICS ordering: every point appears exactly once, in visiting order, with
        /// its reachability distance set. A negative count materialises the sequence once so it is
        /// not enumerated twice; otherwise count must match the number of points, or the arrays
        /// overflow or hold null slots.
        /// </summary>
        public IList<IOrderedPoint<T>> CollectPoints(IEnumerable<T> points, int minPointsPerCluster,int count)
        {
            if(count<0)
            {
                // The input is copied to an array here so that a lazy sequence is not evaluated
                // separately for counting and for the loop below.
                points = points.ToArray();
                count = points.Count();
            }
            // setup kd-tree with specified point capacity
            var pointsCoords = new double[count][];
            var coordsPoints = new OrderedPoint[count];
            var results      = new List<IOrderedPoint<T>>(count);
                
            int cnt = 0;
            foreach (var point in points)
            {
                var coords = GetCoords(point);

                pointsCoords[cnt] = coords;
                coordsPoints[cnt++] = new OrderedPoint(point,coords);
            }
            // The dimension is taken from the first point's coordinates, falling back to 2 when
            // there are no points.
            var tree = new KDTree<double, OrderedPoint>(
                pointsCoords.FirstOrDefault()?.Length ?? 2,
                pointsCoords,
                coordsPoints,
                DistanceMetric,
                0d,
                SearchRadius
            );

            // One queue is reused for every expansion; it is cleared before each new seed so
            // leftovers from an earlier expansion cannot leak in.
            var queue = new HeapPriorityQueue<OrderedPoint>(count);
            // optimized linear iteration over all points
            for (cnt = 0; cnt < count; cnt++)
            {
                // only if the point is unhandled does anything have to be done
                var point = coordsPoints[cnt];
                // Points already reached through an earlier expansion are skipped, so each point
                // enters the result list only once.
                if (point.Handled == false)
                {
                    // Get neighbouring points
                    var neighbours = tree.RadialSearch(point.Coords, SearchRadius, count);

                    // add point to list, update point status
                    point.Handled = true;
                    // A point with no defined core distance is still added, keeping its NaN
                    // reachability, which marks it as noise or as a start point in the
                    // reachability plot.
                    results.Add(point);

                    // save core distance of point 
                    var coreDistance = GetCoreDistance(point, neighbours, minPointsPerCluster);
                    if (double.IsNaN(coreDistance) == false)
                    {
                        // update the neighbours of point with coreDistance
                        queue.Clear();
                        // Only core points expand; the queue then drains in ascending reachability
                        // order, and this is what gives the ordering its meaning.
                        Update(neighbours, point, queue, coreDistance);

                        while (queue.Count > 0)
                        {
                            // point / first with smallest reachability distance
                            // get nearestNeighbour
                            var queuePoint = queue.Dequeue();

                            // Get neighbouring points
                            var queueNeighbours = tree.RadialSearch(queuePoint.Coords, SearchRadius, count);

                            // add point to list
                            queuePoint.Handled = true;
                            results.Add(queuePoint);

                            // update point status
                            var subPointCoreDistance = GetCoreDistance(queuePoint, queueNeighbours,
                                minPointsPerCluster);
                            // Points that are not core points are still emitted but do not push
                            // their neighbours into the queue.
                            if (double.IsNaN(subPointCoreDistance) == false)
                            {
                                Update(queueNeighbours, queuePoint, queue, subPointCoreDistance);
                            }
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Update of neighbours of given point according to OPTICS.
        /// Update of neighbours only changes the reachability distance, 
        /// since it is used when retrieving the smallest reachability distance point 
        /// </summary>
        /// <param name="neighbours">neighbours to update</param>
        /// <param name="p">point whom neighbours will be updated</param>
        /// <param name="seeds">sorted list of reachability distances.</param>
        /// <param name="coreDistance">Core distance / distance measure of the MinPoints'th point</param>
        private void Update(Tuple<double[],OrderedPoint>[] neighbours, OrderedPoint p, HeapPriorityQueue<OrderedPoint> seeds, double coreDistance)
        {
            // Neighbours come from the radial search and include p itself, but p is already marked
            // handled at this point, so it is skipped.
            foreach (var item in neighbours)
            {
                var currenePoint = item.Item2;
                // skip 'handled' point or central point 
                if ( currenePoint.Handled == false)
                {
                    // Reachability is never below the core distance. For example, with a core
                    // distance of 0.04 and a squared distance of 0.01, the result is 0.04.
                    double dist    = Math.Max(coreDistance, DistanceMetric(p.Coords, currenePoint.Coords));
                    // if point is one that has no reachability distance yet
                    if (double.IsNaN(currenePoint.ReachabilityDistance))
                    {
                        // update and add to list
                        currenePoint.ReachabilityDistance = dist;
                        // the priority version of adding, which sorts this point in
                        seeds.Enqueue(currenePoint, dist);

                    }
                    // default OPTICS further updates points if the 
                    // new distance is smaller than a previously one, 
                    // note that this is not the true minimum distance to 
                    // the center point p, but a previously recorded minimum
                    else if (dist < currenePoint.ReachabilityDistance)
                    {
                        currenePoint.ReachabilityDistance = dist;
                        // The reachability is kept in the queue node's priority, so both writes
                        // must stay together to keep the heap consistent.
                        seeds.UpdatePriority(currenePoint,dist);
                    }
                }
            }
        }

        /// <summary>
        /// Find the core distance of a given point
        /// </summary>
        private double GetCoreDistance(OrderedPoint p, Tuple<double[], OrderedPoint>[] neighbours, int minPointsPerCluster)
        {
            // if does not have MinPPC neighbours to the point its core distance is 
            // set to undefined (NaN)
            if (neighbours == null
                ||
                // there are no points + itself in the neighbours that fulfil
                // the minimum number of points criterion
                neighbours.Length < minPointsPerCluster)
                return double.NaN;

            // return squared distance to the MinPts-th neighbour, counting the point itself
            return neighbours
                .Select(n => DistanceMetric(n.Item2.Coords, p.Coords))
                .OrderBy(d => d)
                .ElementAt(Math.Max(0, minPointsPerCluster - 1));
        }

        /// <summary>
        /// Never below 2. For example, 150 points at a ratio of 0.01 give (int)1.5 = 1, which is
        /// raised to 2.
        /// </summary>
        public int GetMinPointsPerCluster(int count)
        {
            return Math.Max(2,(int)(count*MinPointsPerClusterRatio));
        }

        #region threshold (flat) clustering
        /// <summary>
        /// Cuts the ordering into runs of consecutive points below thresholdRatio * SearchRadius.
        /// Both values are in squared units, and NaN counts as above the threshold. Runs shorter
        /// than minPointsPerCluster are dropped.
        /// </summary>
        public IList<IRangePointCluster<IOrderedPoint<T>>> ExtractClustersThreshold(IList<IOrderedPoint<T>> points, double thresholdRatio, int minPointsPerCluster)
        {
            var result = new List<IRangePointCluster<IOrderedPoint<T>>>();
            var threshold = thresholdRatio * SearchRadius;
            // Starting as "at threshold" means a leading run below the threshold begins at index
            // 0.
            bool previousAtThreshold = true; var markedStart = 0;
            for (int i = 0; i < points.Count; i++)
            {
                var currentAtThresh = ConvertDistance(points[i]) >= threshold;
                if (currentAtThresh && previousAtThreshold == false)
                    AddCluster(result, points, markedStart, i - 1, minPointsPerCluster);
                else if(currentAtThresh == false && previousAtThreshold)
                    markedStart = i;

                previousAtThreshold = currentAtThresh;
            }

            // Closes a run that is still open when the ordering ends.
            if(previousAtThreshold==false)
                AddCluster(result, points, markedStart, points.Count-1, minPointsPerCluster);
            return result;
        }
        #endregion

        /// <summary>
        /// Xi clustering based on xi as clustering threshold using the OPTICS algorithm. 
        /// </summary>
        public IList<INestedPointCluster<IOrderedPoint<T>>> ExtractClustersXi(IList<IOrderedPoint<T>> points, double xi,int minPointsPerCluster)
        {
            // A point is steep when its neighbour differs by the factor 1 - xi. For example, with
            // xi = 0.1, a drop from 1.0 to 0.9 or lower counts as steep down.
            double invXi = 1 - xi;
            double mib = 0;

            var steepDownAreas = new List<SteepArea>();
            var clusters = new List<INestedPointCluster<IOrderedPoint<T>>>();
            int i = 0; var clusterNo = 0;
            while (i < points.Count)
            {
                var point = points[i];
                var nextPoint = i < points.Count - 1 ? points[i + 1] : null;
                
                var pointDist = ConvertDistance(point);
                // mib tracks the highest reachability seen since the last steep area ended; NaN
                // counts as MaxValue.
                if (pointDist > mib)
                    mib = pointDist;

                int steepAreaEndIndex = -1;
                if (IsSteepDown(point, nextPoint, invXi))
                {
                    UpdateAndFilterSda(steepDownAreas, mib, invXi);

                    var startInd       = i;
                    steepAreaEndIndex  = FindSteepEndIndex(points, i, IsSteepDown, invXi, minPointsPerCluster);
                    i                  = steepAreaEndIndex + 1;
                    // After the last point, mib is set to MaxValue, so the filter that follows
                    // discards every remaining steep-down area.
                    mib                = i < points.Count ? ConvertDistance(points[i]) : double.MaxValue;

                    // Only the unconverted start distance is kept; NaN carries into StartDistance,
                    // and the comparison NaN * invXi <= mib is false, so such an area is never
                    // filtered out.
                    steepDownAreas.Add(new SteepArea(startInd, steepAreaEndIndex,pointDist, 0));
                }
                else if (IsSteepUp(point, nextPoint, invXi))
                {
                    UpdateAndFilterSda(steepDownAreas, mib,  invXi);

                    var startInd      = i;
                    steepAreaEndIndex = FindSteepEndIndex(points, i, IsSteepUp, invXi, minPointsPerCluster);
                    i                 = steepAreaEndIndex + 1;
                    mib               = i < points.Count ? ConvertDistance(points[i]) : double.MaxValue;

                    // Each steep-down area still open is paired with this steep-up area, newest
                    // first, which yields nested clusters from innermost outward.
                    for (int sdaInd = steepDownAreas.Count - 1; sdaInd >= 0; sdaInd--)
                    {
                        var steepDownArea = steepDownAreas[sdaInd];

                        // The region between the two areas must stay below both ends by the xi
                        // factor; otherwise this pairing is skipped.
                        if (mib * invXi < steepDownArea.Mib)
                            continue;

                        var clusterEndSdaIndex = steepDownArea.StartIndex;

                        // end of cluster is found by detecting the reachability plot crossing over the line it either upwards or downward by a factor of 'xi' 
                        var clusterEndSuaIndex = Math.Min(steepAreaEndIndex, points.Count - 1);
                        // Trailing points with undefined reachability are trimmed from the cluster
                        // end, but never past the cluster start.
                        while (clusterEndSuaIndex > clusterEndSdaIndex && double.IsNaN(points[clusterEndSuaIndex].ReachabilityDistance))
                            clusterEndSuaIndex--;

                        double suaEndFactorDist = mib, sdaEndFactorDist = ConvertDistance(points[steepDownArea.StartIndex]);
                        // Whichever end is higher by the xi factor is trimmed back to the level of
                        // the other end, so the cluster does not include the tall edge of the
                        // steeper side.
                        if (sdaEndFactorDist * invXi >= suaEndFactorDist)
                        {
                            // SDA end has priority, thus search for the xi crossing upwards
                            while (clusterEndSdaIndex < steepDownArea.EndIndex)
                            {
                                var dst = ConvertDistance(points[clusterEndSdaIndex + 1]);
                                if (dst <= suaEndFactorDist)
                                    break;

                                clusterEndSdaIndex++;
                            }
                        }
                        else if (suaEndFactorDist * invXi >= sdaEndFactorDist)
                        {
                            // SUA end has priority, thus search for the xi crossing downwards
                            while (clusterEndSuaIndex > startInd)
                            {
                                var dst = ConvertDistance(points[clusterEndSuaIndex - 1]);
                                if (dst <= sdaEndFactorDist)
                                    break;

                                clusterEndSuaIndex--;
                            }
                        }

                        // Clusters shorter than minPointsPerCluster are discarded, even if they
                        // are valid steep-area pairs.
                        if (clusterEndSuaIndex - clusterEndSdaIndex + 1 >= minPointsPerCluster)
                        {
                            var cluster = new NestedPointCluster<IOrderedPoint<T>,T>(clusterEndSdaIndex, clusterEndSuaIndex, points,clusterNo++);

                            // insert the new cluster before the more encapsulating clusters
                            for (var j = clusters.Count - 1; j >= 0; j--)
                            {
                                var clusterCandidate = (NestedPointCluster<IOrderedPoint<T>,T>) clusters[j];
                                if (cluster.Contains(clusterCandidate))
                                {
                                    cluster.AddChildCluster(clusterCandidate);
                                    clusterCandidate.ClusterNo = cluster.ClusterNo;
                                    clusters.RemoveAt(j);
                                }
                            }

                            clusters.Add(cluster);
                        }
                    }
                }
                else
                {
                    i++;
                }
            }

            return clusters;
        }

        /// <summary>
        /// Internal class to capture areas in the reachability plot 
        /// with steep slopes (> xi).
        /// </summary>
        internal class SteepArea
        {  
            public readonly int    StartIndex;
            public readonly int    EndIndex;
            public readonly double StartDistance;
            /// <summary>
            /// Mib is the only mutable field; UpdateAndFilterSda raises it as higher reachabilities
            /// are passed.
            /// </summary>
            public double Mib;

            public SteepArea(int startIndex, int endIndex, double startDistance, double mib = 0)
            {
                StartIndex    = startIndex;
                EndIndex      = endIndex;
                Mib           = mib;
                StartDistance = startDistance;
            }
        }

        /// <summary>
        /// Drops steep-down areas whose start is no longer xi-higher than the current mib, since
        /// they can no longer open a cluster, and raises Mib on the rest.
        /// </summary>
        private void UpdateAndFilterSda(IList<SteepArea> steepDownAreas, double mib, double invXi)
        {
            for (int sdaInd = steepDownAreas.Count - 1; sdaInd >= 0; sdaInd--)
            {
                var steepDownArea = steepDownAreas[sdaInd];

                // distance is exceeded by next reachability distance, remove it from potential next clusters
                if (steepDownArea.StartDistance * invXi <= mib)
                { steepDownAreas.RemoveAt(sdaInd); continue; }

                // update mib;
                if (steepDownArea.Mib < mib)
                    steepDownArea.Mib = mib;
            }
        }

        /// <summary>
        /// Return end index of steep area, i.e. the refinement of steepdown and steepup areas. 
        /// Used to precisely find the border of a steep area
        /// 
        /// </summary>
        private int FindSteepEndIndex(IList<IOrderedPoint<T>> points, int startIdx, Func<IOrderedPoint<T>, IOrderedPoint<T>, double, bool> isSteep, double invXi, int minPointsPerCluster)
        {
            // only one point left in the input
            var steepAreaEndIndex = startIdx + 1;
            if (steepAreaEndIndex >= points.Count)
                return steepAreaEndIndex;

            var before = points[steepAreaEndIndex];
            int consSim = 0;
            for (int i = startIdx + 1; i < points.Count; i++)
            {
                var current = points[i];
                // Factor 1.0 only tests direction (non-increasing or non-decreasing). Points that
                // continue the direction but are not xi-steep are tolerated until more than
                // minPointsPerCluster of them have been counted in total, not necessarily in a
                // row.
                if (isSteep(before, current, 1.0))
                {
                    if (isSteep(before, current, invXi))
                        steepAreaEndIndex = i;
                    else
                    {
                        consSim++;
                        if (consSim > minPointsPerCluster)
                            break;

                    }

                    before = current;
                }
                else
                    break;
            }

            return steepAreaEndIndex;
        }

        /// <summary>
        /// convert reachability distance value to a double, returns the maximum value if 
        /// value is NaN
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double ConvertDistance(IOrderedPoint<T> point)
        {
            // Mapping NaN to MaxValue lets undefined reachability act as infinitely high in
            // comparisons.
            return double.IsNaN(point.ReachabilityDistance) ? double.MaxValue : point.ReachabilityDistance;
        }

        /// <summary>
        /// Predicate if given point is a point in a steepdown area in the downward
        /// direction by a factor of 'xi'
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsSteepDown(IOrderedPoint<T> point,IOrderedPoint<T> nextPoint, double invXi)
        {
            // next point rd NaN i.e. last point is never considered steep
            if (nextPoint == null || double.IsNaN(nextPoint.ReachabilityDistance))
                return false;
            // first/current point NaN means the next point is steep
            if (double.IsNaN(point.ReachabilityDistance))
                return true;
            // A NaN current point returns true before reaching here, so the multiplication only
            // ever sees defined values.
            return point.ReachabilityDistance * invXi >= nextPoint.ReachabilityDistance;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsSteepUp(IOrderedPoint<T> point, IOrderedPoint<T> nextPoint, double invXi)
        {
            // per definition, any point higher than undefined (NaN) is steep up
            if (double.IsNaN(point.ReachabilityDistance))
                return false;
            // last point always satis steep up
            if (nextPoint == null)
                return true;
            // next one is undefined means last steep up point
            if (double.IsNaN(nextPoint.ReachabilityDistance))
                return true;
            // The last point, and the point before an undefined one, always end a steep-up area,
            // so clusters can close at the end of the ordering or right before a gap.
            return point.ReachabilityDistance <= nextPoint.ReachabilityDistance * invXi;
        }

        private static void AddCluster(IList<IRangePointCluster<IOrderedPoint<T>>> results, IList<IOrderedPoint<T>> allPoints, int startIndex, int endIndex, int minPointsPerCluster)
        {
            if (endIndex - startIndex + 1 < minPointsPerCluster)
                return;

            for (var i = startIndex; i <= endIndex; i++)
                allPoints[i].ClusterNo = (short)results.Count;
                        
            results.Add(new NestedPointCluster<IOrderedPoint<T>,T>(
                startIndex, 
                endIndex, 
                allPoints, 
                results.Count)
            );
        }

        /// <summary>
        /// Runs the whole pipeline: ordering, Xi extraction, then flattening. Points that are only
        /// nested inside a child cluster still belong to the outer cluster's point slice.
        /// </summary>
        public ICollection<IPointCluster<T>> FindClusters(IEnumerable<T> points, int minPointsPerCluster, int count = -1)
        {
            IList<IOrderedPoint<T>> reachPoints = CollectPoints(points, minPointsPerCluster,count);
            var clusters = ExtractClustersXi(reachPoints, this.Xi, minPointsPerCluster);
            return FlattenClusters(reachPoints, clusters);
        }

        public static ICollection<IPointCluster<T>> FlattenClusters(IList<IOrderedPoint<T>> reachPoints, IList<INestedPointCluster<IOrderedPoint<T>>> clusters)
        {
            var results = new List<IPointCluster<T>>();
            // Points outside every cluster's index range form the noise group.
            var leftOvers = reachPoints.Where((p, i) => !clusters.Any(c => c.StartIndex <= i && i <= c.EndIndex)).ToList();
            if(leftOvers.Count>0)
                results.Add(new PointCluster<T>((ICollection<T>) leftOvers.Select(p=>p.Item).ToList(),-1));

            // Only top-level clusters are emitted; each one contains the points of its children
            // through its index slice.
            results.AddRange(clusters.Select(c => new PointCluster<T>((ICollection<T>) c.Points?.Select(p => p.Item).ToList(), c.ClusterNo)));
            return results;
        }

        /// <summary>
        /// A simple point-type for our internal iteration.
        /// It stores the distance and the point itself,
        /// as well as various other 'metrics'.
        /// </summary>
        private class OrderedPoint : PriorityQueueNode , IOrderedPoint<T>
        {
            #region oprional non-OPTICS fields and stuff
            public readonly double[] Coords;
            #endregion

            /// <summary>
            /// data associated with this point in the graph
            /// </summary>
            public T Item { get; private set; }

            /// <summary>
            /// Reachability is stored in the queue priority, so changing it outside UpdatePriority
            /// while queued breaks heap order.
            /// </summary>
            public double ReachabilityDistance
            {
                get => Priority;
                set => Priority = value;
            }

            public bool Handled;
            public short ClusterNo { get; set; }

            public OrderedPoint(T item,
                double[] coords
            )
            {
                Item = item;
                Coords = coords;
                
                ReachabilityDistance = double.NaN;
                Handled       = false;

                ClusterNo = -1;
            }
        }

        /// <summary>
        /// The default radius of 0.2 is compared against squared distances, so it acts as a radius
        /// of about 0.447.
        /// </summary>
        public Optics2D(Func<T, double[]> getCoords, Func<double[], double[], double> distanceMetric = null)
        {
            this.SearchRadius = 0.2;
            this.MinPointsPerClusterRatio = 0.01;
            this.DistanceMetric = distanceMetric ?? new Func<double[], double[], double>(ClusteringUtils.EuclideanDistance2D);
            this.GetCoords = getCoords;
        }
    }

    public class NestedPointCluster<T,TItem> : INestedPointCluster<T> 
        where T : IOrderedPoint<TItem>
    {
        public ICollection<T> Points { get; internal set; }
        public int ClusterNo { get; internal set; }
        public int ColorIndex { get; internal set; }
        public ICollection<INestedPointCluster<T>> ChildClusters { get; set; }

        private readonly int startIndex;
        public int StartIndex => startIndex;

        private readonly int endIndex;
        public int EndIndex => endIndex;

        public NestedPointCluster(int startIndex, int endIndex, IList<T> allPoints, int index)
        {
            this.startIndex = startIndex;
            this.endIndex   = endIndex;
            this.ClusterNo  = index;
            this.ColorIndex = index;
            // Points are the slice of the ordering from startIndex to endIndex; GetCount treats
            // this range as inclusive.
            this.Points     = allPoints.Slice(startIndex, endIndex);
            this.ChildClusters = null;
        }

        public void AddChildCluster(INestedPointCluster<T> child)
        {
            if(ChildClusters == null)
                ChildClusters = new List<INestedPointCluster<T>>();
            ChildClusters.Add(child);
        }

        /// <summary>
        /// Containment is decided on index ranges of the ordering alone; equal ranges count as
        /// contained.
        /// </summary>
        public bool Contains(INestedPointCluster<T> oldCluster)
        {
            return this.startIndex <= oldCluster.StartIndex && this.endIndex >= oldCluster.EndIndex;
        }
    }

    public static class IRangedPointClusterExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetCount<T>(this IRangePointCluster<T> cluster) 
        {
            return cluster.EndIndex - cluster.StartIndex + 1;
        }
    }
}
