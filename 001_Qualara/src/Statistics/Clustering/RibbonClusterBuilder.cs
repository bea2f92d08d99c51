/*
 * Groups ribbons into clusters by how close they lie in the plane. Prepare must run first. It
 * splits the ribbons into a direct and an opposite set by direction and records the data extent
 * and an optional map extent. For each set it builds normalized four-value boxes and a k-d tree
 * index over them. Cluster turns a pixel gap into a normalized search radius and clusters both
 * sets, in parallel above a size limit. It uses a density-based expansion, or a coarse grid for
 * wide gaps on large sets, and pools every unclassified ribbon into one trailing cluster. Flatten
 * and Clear work on that output and on the prepared state.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Qualara.Common;
using Qualara.Collections.Generic;
using System.Diagnostics;
using Qualara.Threading;

namespace Qualara.Statistics.Clustering
{
    public class RibbonClusterBuilder
    {
        /// <summary>
        /// Minimum neighborhood size, as returned by the spatial index search, for a ribbon to seed
        /// a cluster or to extend one; a seed with fewer neighbors is left unclassified.
        /// </summary>
        public int MinRibbonsPerCluster { get; set; } = 2;

        /// <summary>
        /// Extent used by Cluster to convert pixel sizes into normalized units; taken from the
        /// caller's map bounds, or from the data extent when none or an empty interval is given.
        /// </summary>
        private DoubleLightInterval xMap = DoubleLightInterval.EMPTY, yMap = DoubleLightInterval.EMPTY;
        /// <summary>
        /// Extent of all ribbon coordinates seen by the last Prepare, over both direction sets;
        /// used for normalization and for the small-extent shortcut in Cluster.
        /// </summary>
        private DoubleLightInterval xBounds, yBounds;

        /// <summary>
        /// Prepared state of the two direction sets, filled by Prepare and reset by Clear.
        /// </summary>
        private PreparedRibbons dirPreparedRibbons, oppPreparedRibbons;

        /// <summary>
        /// Total ribbon count above which the two sets are prepared and clustered through PLINQ.
        /// </summary>
        private const int MID_POINT_COUNT = 1000;

        /// <summary>
        /// Default gap in pixels; Cluster doubles it for the whole-extent shortcut and scales it
        /// into the search radius.
        /// </summary>
        public const int MAX_GAP_PIX = 3;
        
        /// <summary>
        /// Number given to every cluster built by CollectAll: from the shortcut, from a grid cell,
        /// or from a neighborhood that covers every ribbon.
        /// </summary>
        public const int DEFAULT_CLUSTER_INDEX = 0;
        
        /// <summary>
        /// Minimum elapsed time between two cancellation checks in RunDbScan.
        /// </summary>
        private const long CANCEL_PERIOD_MILLIS = 1000L;

        /// <summary>
        /// The coarse grid in DoCluster has BIN_COUNT by BIN_COUNT cells.
        /// </summary>
        private const int BIN_COUNT = 5;
        /// <summary>
        /// The grid is used only for sets of more than this many ribbons.
        /// </summary>
        private const int LARGE_RIBBON_COUNT = 100;


        public void Prepare([NotNull]IEnumerable<RibbonCoords> ribbons,
            DoubleLightInterval? xMapBounds = null, DoubleLightInterval? yMapBounds = null)
        {
            IList<RibbonCoords> pureDirect, pureOpposite;
            // Only a collection exposes its count up front, so only then are the two lists
            // pre-sized, each to half of it.
            if (!(ribbons is ICollection<RibbonCoords> ribbonCol))
            {
                pureDirect = new List<RibbonCoords>();
                pureOpposite = new List<RibbonCoords>();
            }
            else
            {
                pureDirect = new List<RibbonCoords>(ribbonCol.Count / 2);
                pureOpposite = new List<RibbonCoords>(ribbonCol.Count / 2);
            }

            bool xIsEmpty, yIsEmpty;

            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;

            if (xMapBounds == null || xMapBounds.Value.IsEmpty)
            {
                xIsEmpty = true;
            }
            else
            {
                xIsEmpty = false;
                xMap = xMapBounds.Value;
            }

            if (yMapBounds == null || yMapBounds.Value.IsEmpty)
            {
                yIsEmpty = true;
            }
            else
            {
                yIsEmpty = false;
                yMap = yMapBounds.Value;
            }

            foreach (RibbonCoords rb in ribbons)
            {
                // A ribbon whose X and Y both increase goes into the direct set; one whose X
                // increases while Y does not goes into the opposite set.
                if (rb.XEnd > rb.XStart)
                {
                    if (rb.YEnd > rb.YStart)
                        pureDirect.Add(rb);
                    else
                        pureOpposite.Add(rb);
                }
                else
                {
                    // When X does not increase, the ribbon is rebuilt from its end coordinates
                    // followed by its start coordinates. So falling X with rising Y counts as
                    // opposite, and falling in both counts as direct.
                    if (rb.YEnd > rb.YStart)
                        pureOpposite.Add(new RibbonCoords(rb.XEnd, rb.YEnd, rb.XStart, rb.YStart));
                    else
                        pureDirect.Add(new RibbonCoords(rb.XEnd, rb.YEnd, rb.XStart, rb.YStart));
                }

                // The extent is taken over the original coordinates of every ribbon in both sets,
                // so both sets are normalized against the same bounds. With no ribbons the minima
                // stay at double.MaxValue and the maxima at double.MinValue.
                if (rb.XStart < minX) minX = rb.XStart;
                if (rb.XEnd < minX) minX = rb.XEnd;

                if (rb.XStart > maxX) maxX = rb.XStart;
                if (rb.XEnd > maxX) maxX = rb.XEnd;

                if (rb.YStart < minY) minY = rb.YStart;
                if (rb.YEnd < minY) minY = rb.YEnd;

                if (rb.YStart > maxY) maxY = rb.YStart;
                if (rb.YEnd > maxY) maxY = rb.YEnd;
            }

            xBounds = new DoubleLightInterval(minX, maxX);
            yBounds = new DoubleLightInterval(minY, maxY);

            // Without usable map bounds, the map extent equals the data extent.
            if (xIsEmpty) xMap = xBounds;
            if (yIsEmpty) yMap = yBounds;

            var prepare = new[]
            {
                new PrepareRibbonsArgs(xMap, yMap, xBounds, yBounds, pureDirect),
                new PrepareRibbonsArgs(xMap, yMap, xBounds, yBounds, pureOpposite)
            };

            // Only the total count chooses parallel or sequential preparation; prep[0] is then
            // read as the direct set and prep[1] as the opposite set.
            var prep = (pureDirect.Count + pureOpposite.Count) > MID_POINT_COUNT ? 
                prepare.AsParallel().Select(PrepareRibbons).ToList() : 
                prepare.Select(PrepareRibbons).ToList();

            dirPreparedRibbons = prep[0];
            oppPreparedRibbons = prep[1];
        }

        public IList<RibbonCluster> Cluster(double xMapUnitsPerPix, double yMapUnitsPerPix, double maxGapPixels = MAX_GAP_PIX, ICancellableTask s = null)
        {
            // Shortcut: when the data extent spans at most twice the gap in pixels on both axes,
            // each direction set becomes a single cluster. Example: a gap of 3 gives 6 pixels, and
            // an X extent of 50 units at 10 units per pixel spans 5 pixels, so with a small Y
            // extent no search runs.
            var finalGap = maxGapPixels * 2;
            if (xBounds.Length / xMapUnitsPerPix <= finalGap && yBounds.Length / yMapUnitsPerPix <= finalGap)
                return new[] { CollectAll(dirPreparedRibbons), CollectAll(oppPreparedRibbons) };

            // One pixel as a fraction of the map extent on each axis; the radius uses the larger.
            // Example: 1000 units wide at 2 units per pixel gives 0.002 and 500 high at 2 gives
            // 0.004, so a 3-pixel gap becomes 0.012.
            double xPixelToNorm = xMapUnitsPerPix / xMap.Length;
            double yPixelToNorm = yMapUnitsPerPix / yMap.Length;
            double mGp = maxGapPixels * Math.Max(xPixelToNorm, yPixelToNorm);

            var clusterGen = new[]
            {
                new ClusterRibbonArgs(dirPreparedRibbons, mGp, s),
                new ClusterRibbonArgs(oppPreparedRibbons, mGp, s)
            };

            var t = dirPreparedRibbons.Count + oppPreparedRibbons.Count > MID_POINT_COUNT ? 
                clusterGen.AsParallel().Select(DoCluster).ToList() : 
                clusterGen.Select(DoCluster).ToList();

            // DoCluster yields null only when RunDbScan sees cancellation, and then the whole
            // result is empty.
            if (t[0] == null || t[1] == null)
                return new List<RibbonCluster>();

            var clusters = new List<RibbonCluster>(t[0].Count + t[1].Count);
            var uncs = new List<RibbonCoords>();
            // Clusters of both sets are merged in turn, and numbers are assigned per set, so one
            // number can occur once from each. Ribbons of clusters numbered -1 were not classified
            // and are pooled.
            foreach (RibbonCluster c in t.SelectMany(c => c))
            {
                var cur = c.SubRibbons;
                if (cur == null || cur.Count == 0)
                    continue;

                if (c.ClusterNo == -1)
                {
                    uncs.AddRange(cur);
                    continue;
                }

                clusters.Add(c);
            }

            // The pooled ribbons become one cluster numbered -1 with their union as block,
            // appended last, which Flatten relies on.
            if (uncs.Count > 0)
            {
                var b = ClusteringUtils.UnionAll(uncs);
                clusters.Add(new RibbonCluster(b, uncs, -1));
            }
            
            return clusters;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private RibbonCluster CollectAll(PreparedRibbons p)
        {
            return CollectAll(p.RawRibbons, p.Block);
        }

        /// <summary>
        /// Wraps all given ribbons in one cluster; an empty block is replaced by the union of the
        /// ribbons.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private RibbonCluster CollectAll(ICollection<RibbonCoords> ribbons, RibbonCoords block)
        {
            if (block.IsEmpty)
                block = ClusteringUtils.UnionAll(ribbons);

            return new RibbonCluster(block, ribbons, DEFAULT_CLUSTER_INDEX);
        }

        /// <summary>
        /// Yields one block per cluster, except that a trailing cluster numbered -1 contributes
        /// each of its ribbons on its own.
        /// </summary>
        public IEnumerable<RibbonCoords> Flatten(IList<RibbonCluster> clusters)
        {
            if (clusters.Count == 0)
                return Enumerable.Empty<RibbonCoords>();
            if (clusters[clusters.Count - 1].ClusterNo == -1)
            {
                return clusters.Take(clusters.Count - 1)
                    .Select(c => c.ClusteredRibbon)
                    .Concat(clusters[clusters.Count - 1].SubRibbons);
            }
            return clusters.Select(c => c.ClusteredRibbon);
        }
        
        /// <summary>
        /// Ribbon in normalized coordinates. Vector holds start X, start Y, end X and end Y, each
        /// axis ordered ascending. Index is the ribbon's position in its prepared list and keys the
        /// visited array in RunDbScan.
        /// </summary>
        private struct NormalizedRibbon
        {
            public readonly double[] Vector;
            public readonly RibbonCoords Ribbon;
            public readonly int Index;

            public NormalizedRibbon(double[] vector, RibbonCoords ribbon, int index)
            {
                Vector = vector;
                Ribbon = ribbon;
                Index = index;
            }

            /// <summary>
            /// Midpoint of the normalized X span, used to pick a grid column.
            /// </summary>
            public double CenterX
            {
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get { return (Vector[0] + Vector[2]) / 2; }
            }

            public double CenterY
            {
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get { return (Vector[1] + Vector[3]) / 2; }
            }
        }

        private struct PrepareRibbonsArgs
        {
            public readonly DoubleLightInterval XMap;
            public readonly DoubleLightInterval YMap;
            public readonly DoubleLightInterval XBounds;
            public readonly DoubleLightInterval YBounds;
            public readonly ICollection<RibbonCoords> Ribbons;

            public PrepareRibbonsArgs(DoubleLightInterval xMap, DoubleLightInterval yMap,
                DoubleLightInterval xBounds, DoubleLightInterval yBounds, 
                ICollection<RibbonCoords> ribbons)
            {
                XMap = xMap;
                YMap = yMap;
                XBounds = xBounds;
                YBounds = yBounds;
                Ribbons = ribbons;
            }
        }

        /// <summary>
        /// Result of PrepareRibbons for one direction set. RawRibbons exposes the original ribbons
        /// by selecting Ribbon from each normalized entry. The default value set by Clear has a
        /// null list, so IsEmpty is true and Count is zero.
        /// </summary>
        private struct PreparedRibbons
        {
            public readonly IList<NormalizedRibbon> NormalizedRibbons;
            public readonly ISpatialIndex<NormalizedRibbon> SpatialIndex;
            public readonly RibbonCoords Block;
            public readonly ICollection<RibbonCoords> RawRibbons;

            public PreparedRibbons(IList<NormalizedRibbon> normalizedRibbons, 
                ISpatialIndex<NormalizedRibbon> spatialIndex, 
                RibbonCoords block)
            {
                NormalizedRibbons = normalizedRibbons;
                SpatialIndex = spatialIndex;
                Block = block;
                RawRibbons = new SelectingCollection<RibbonCoords, NormalizedRibbon>(NormalizedRibbons, n => n.Ribbon);
            }

            public bool IsEmpty => NormalizedRibbons == null || NormalizedRibbons.Count == 0;
            public int Count => NormalizedRibbons?.Count ?? 0;
        }

        private struct ClusterRibbonArgs
        {
            public readonly PreparedRibbons PreparedRibbons;
            public readonly double GapNorm;
            public readonly ICancellableTask Status;

            public ClusterRibbonArgs(PreparedRibbons preparedRibbons, 
                double gapNorm, 
                ICancellableTask status)
            {
                PreparedRibbons = preparedRibbons;
                GapNorm = gapNorm;
                Status = status;
            }
        }


        private PreparedRibbons PrepareRibbons(PrepareRibbonsArgs a)
        {
            var ribbons = new List<NormalizedRibbon>(a.Ribbons.Count);

            // For an empty set no index is built and Block is RibbonCoords.EMPTY; DoCluster
            // returns no clusters for it.
            if (a.Ribbons.Count == 0)
                return new PreparedRibbons(ribbons, null, RibbonCoords.EMPTY);

            // Each coordinate is shifted by the bounds start and divided by the span plus one.
            // This keeps the divisor positive when all ribbons share one coordinate and keeps
            // results within the bounds below 1. Example: X bounds 0 to 99 divide by 100, so X 99
            // maps to 0.99.
            var xMapStart = a.XBounds.Start;
            var normMapWidth = a.XBounds.Length + 1.0;

            var yMapStart = a.YBounds.Start;
            var normMapHeight = a.YBounds.Length + 1.0;

            foreach (RibbonCoords rb in a.Ribbons)
            {
                double xnStart = (rb.XStart - xMapStart) / normMapWidth;
                double ynStart = (rb.YStart - yMapStart) / normMapHeight;
                double xnEnd = (rb.XEnd - xMapStart) / normMapWidth;
                double ynEnd = (rb.YEnd - yMapStart) / normMapHeight;

                // Ordering each axis makes the vector a box, as IntervalDistance expects start not
                // above end.
                if (xnStart > xnEnd)
                {
                    var tmp = xnStart;
                    xnStart = xnEnd;
                    xnEnd = tmp;
                }

                if (ynStart > ynEnd)
                {
                    var tmp = ynStart;
                    ynStart = ynEnd;
                    ynEnd = tmp;
                }

                var normRib = new NormalizedRibbon(new []{xnStart, ynStart, xnEnd, ynEnd}, rb, ribbons.Count);
                ribbons.Add(normRib);
            }

            var tree = CreateSpatialIndex();
            tree.Build(ribbons);

            // Block is the union of the original ribbons, not of the normalized ones.
            return new PreparedRibbons(ribbons, tree, ClusteringUtils.UnionAll(a.Ribbons));
        }

        /// <summary>
        /// Four-dimensional k-d tree keyed by each ribbon's normalized vector, with
        /// RibbonVectorDistance as its distance.
        /// </summary>
        private static ISpatialIndex<NormalizedRibbon> CreateSpatialIndex()
        {
            return new KdTreeSpatialIndex<NormalizedRibbon>(4, RibbonToVector, RibbonVectorDistance);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double[] RibbonToVector(NormalizedRibbon p)
        {
            return p.Vector;
        }

        /// <summary>
        /// Sum of the gap between the X spans and the gap between the Y spans, where an overlapping
        /// axis adds zero. Example: X spans 0.1 to 0.2 and 0.25 to 0.3 with overlapping Y spans
        /// give 0.05.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double RibbonVectorDistance(double[] a, double[] b)
        {
            var aXs = a[0];
            var aYs = a[1];
            var aXe = a[2];
            var aYe = a[3];
            var bXs = b[0];
            var bYs = b[1];
            var bXe = b[2];
            var bYe = b[3];
            return IntervalDistance(aXs, aXe, bXs, bXe) + IntervalDistance(aYs, aYe, bYs, bYe);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double IntervalDistance(double aStart, double aEnd, double bStart, double bEnd)
        {
            if (bEnd < aStart)
                return aStart - bEnd;

            if (bStart > aEnd)
                return bStart - aEnd;

            return 0.0;
        }


        /// <summary>
        /// Each unvisited ribbon with a large enough neighborhood seeds a cluster numbered by the
        /// current output count. The queue potNeighbors grows while visited neighbors with large
        /// neighborhoods add theirs. neighborSet keeps an index from being queued twice within one
        /// cluster. Returns null on cancellation.
        /// </summary>
        private ICollection<RibbonCluster> RunDbScan(IList<NormalizedRibbon> list, 
            ISpatialIndex<NormalizedRibbon> tree, 
            double searchRadius, 
            PreparedRibbons preparedRibbons, 
            ICancellableTask status)
        {
            var output = new List<RibbonCluster>();

            // Indexed by NormalizedRibbon.Index, which equals the position in list.
            var visitedSet = new bool[list.Count];

            var unclass = new List<RibbonCoords>();

            var potNeighbors = new List<NormalizedRibbon>();

            var neighborSet = new HashSet<int>();

            Stopwatch timer = null;
            if (status != null)
                 timer = Stopwatch.StartNew();


            foreach (NormalizedRibbon p in list)
            {
                if (visitedSet[p.Index])
                    continue;

                potNeighbors.Clear();

                neighborSet.Clear();

                // Neighbors within searchRadius as measured by RibbonVectorDistance.
                var secondNbhd = tree.FindNearest(p, searchRadius);
                foreach (NormalizedRibbon n in secondNbhd)
                {
                    potNeighbors.Add(n);
                    neighborSet.Add(n.Index);
                }

                // A seed with too few neighbors is set aside as unclassified without being marked
                // visited.
                if (potNeighbors.Count < MinRibbonsPerCluster)
                {
                    unclass.Add(p.Ribbon);
                    continue;
                }


                var cluster = new RibbonCluster(RibbonCoords.EMPTY, new List<RibbonCoords>(), output.Count);
                cluster.SubRibbons.Add(p.Ribbon);

                // potNeighbors grows inside this loop, so its count is read again on each pass.
                for (int index = 0; index < potNeighbors.Count; index++)
                {
                    var potNeighbor = potNeighbors[index];
                    // A neighbor already visited by this or an earlier cluster is added without
                    // its neighborhood being searched again.
                    if (visitedSet[potNeighbor.Index])
                    {
                        cluster.SubRibbons.Add(potNeighbor.Ribbon);
                        continue;
                    }

                    visitedSet[potNeighbor.Index] = true;

                    var fourthNbhd = QualaraUtil.CastList<NormalizedRibbon>(tree.FindNearest(potNeighbor, searchRadius));
                    // The timer exists only when status does, and IsCancelled is queried at most
                    // once per CANCEL_PERIOD_MILLIS rather than for every neighbor.
                    if (status != null && timer.ElapsedMilliseconds > CANCEL_PERIOD_MILLIS)
                    {
                        if (status.IsCancelled())
                            return null;

                        timer.Restart();
                    }

                    if (fourthNbhd.Count >= MinRibbonsPerCluster)
                    {
                        // A neighborhood as large as the whole set ends the search at once: every
                        // ribbon goes into one cluster.
                        if (fourthNbhd.Count >= list.Count) return new []{CollectAll(preparedRibbons)};

                        foreach (NormalizedRibbon fNeighbor in fourthNbhd)
                        {
                            if (neighborSet.Add(fNeighbor.Index))
                                potNeighbors.Add(fNeighbor);
                        }
                    }

                    cluster.SubRibbons.Add(potNeighbor.Ribbon);
                }

                output.Add(cluster);
            }

            // Blocks are computed only after every cluster is complete. The union is already
            // inverted for a cluster of opposite ribbons, so it is used as it is.
            for (int i = 0; i < output.Count; i++)
            {
                var clstr = output[i];
                var block = ClusteringUtils.UnionAll(clstr.SubRibbons);
                output[i] = new RibbonCluster(block, 
                    clstr.SubRibbons, 
                    clstr.ClusterNo);
            }

            if (unclass.Count != 0)
            {
                // Unclassified ribbons get an empty block and number -1; Cluster pools them and
                // computes their union.
                output.Add(new RibbonCluster(RibbonCoords.EMPTY, unclass, -1));
            }

            return output;
        }

        private ICollection<RibbonCluster> DoCluster(ClusterRibbonArgs args)
        {
            if (args.PreparedRibbons.IsEmpty)
                return new List<RibbonCluster>();

            double gap = args.GapNorm;
            var list = args.PreparedRibbons.NormalizedRibbons;

            var tree = args.PreparedRibbons.SpatialIndex;

            // When the radius exceeds 0.2 of the normalized extent on more than LARGE_RIBBON_COUNT
            // ribbons, a coarse grid replaces the search. Ribbons are binned by the center of
            // their normalized box.
            if (gap > 0.2 && list.Count > LARGE_RIBBON_COUNT)
            {
                var grid = new IList<RibbonCoords>[BIN_COUNT, BIN_COUNT];

                for (int i = 0; i < BIN_COUNT; i++)
                {
                    for (int j = 0; j < BIN_COUNT; j++)
                    {
                        grid[i, j] = new List<RibbonCoords>();
                    }
                }

                foreach (NormalizedRibbon n in list)
                {
                    // Normalized values lie in [0, 1), so cell indexes run from 0 to 4. Example:
                    // center (0.47, 0.93) goes to cell [2, 4].
                    var xi = (int)(n.CenterX * BIN_COUNT);
                    var yi = (int)(n.CenterY * BIN_COUNT);

                    grid[xi, yi].Add(n.Ribbon);
                }

                var finalClusters = new List<RibbonCluster>();

                // Each non-empty cell becomes one cluster, taken in row-major order of the cells.
                foreach (IList<RibbonCoords> r in grid)
                {
                    if (r.Count == 0) continue;

                    finalClusters.Add(CollectAll(r, RibbonCoords.EMPTY));
                }

                return finalClusters;
            }

            return RunDbScan(list, tree, gap, args.PreparedRibbons, args.Status);
        }

        /// <summary>
        /// Drops the prepared state of both sets; the bounds and map extents keep their values.
        /// </summary>
        public void Clear()
        {
            dirPreparedRibbons = default(PreparedRibbons);
            oppPreparedRibbons = default(PreparedRibbons);
        }

    }
}
