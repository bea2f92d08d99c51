/*
 * Draws clustered 2-D points as filled squares in a plot cell and tracks which point and which
 * cluster lie under the mouse. Render maps each cluster's model points to screen pixels and caches
 * them per cluster. When hover highlighting is on and the render is on-screen, Render also returns
 * the pixels and items as TreeArgs. OnRenderComplete hands these to a single-task executor that
 * builds a 2-D KD-tree into pointTree. MouseMove then queries that tree to pick the hovered point,
 * and Paint rings it. OnRenderBegun drops the old tree and cancels a pending build before each
 * on-screen render, so a lookup never uses pixels from an earlier layout.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Statistics.Clustering;
using Qualara.Statistics.Clustering.KDTree;
using Qualara.Threading;
using TorleNex.GraphicsDX;
using JetBrains.Annotations;

// ReSharper disable PossibleNullReferenceException

namespace TorleNex.MatrixChart
{
    /// <summary>
    /// Colors for hover feedback; both defaults are semi-transparent so the marked points stay
    /// visible beneath.
    /// </summary>
    public class DotPlotCellColors
    {
        public Color PointHighlightColor { get; set; }
        public Color ClusterHighlightColor { get; set; }

        public DotPlotCellColors()
        {
            // Alpha 192 of 255 leaves the ring about a quarter see-through.
            PointHighlightColor = Color.FromArgb(192, Color.Red);
            ClusterHighlightColor = Color.FromArgb(64, Color.Gold);
        }
    }

    /// <summary>
    /// Point type T must expose X and Y model coordinates, which Render and Paint map to pixels.
    /// </summary>
    public class DotPlotCell2D<T> : PlotCell2D where T : IPlotPoint
    {
        #region Colors

        /// <summary>
        /// Render gets color assets from this list on each draw and picks each cluster's brush by
        /// its ColorIndex; the constructor sets a one-entry blue list.
        /// </summary>
        public IColorListDX ClusterColors { get; set; }

        /// <summary>
        /// While this is null, Paint draws no hover ring even when a point is found; the
        /// constructor leaves it null.
        /// </summary>
        [CanBeNull]
        [PublicAPI]
        public DotPlotCellColors DotPlotCellColors { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Pixel gap between the edge of a point square and the hover ring.
        /// </summary>
        private const int HIGHLIGHT_MARGIN = 4;
        
        private bool _highlightPointUnderMouse;

        [PublicAPI]
        public bool HighlightPointUnderMouse
        {
            get => _highlightPointUnderMouse;
            set
            {
                // Tree data is collected during Render only while this flag is set, so the cached
                // output must be rendered again after a change.
                if (_highlightPointUnderMouse != value)
                {
                    _highlightPointUnderMouse = value;
                    InvalidateBitmap();
                }
            }
        }

        /// <summary>
        /// Takes effect only through ClusterTouches; the base version matches no cluster, so a
        /// subclass must override it.
        /// </summary>
        [PublicAPI]
        public bool HighlightClusterUnderMouse { get; set; }

        private int _pointSizePix;
        private int _halfPointSizePix;
        [PublicAPI]
        public int PointSizePix
        {
            get => _pointSizePix;
            set
            {
// ReSharper disable once ArrangeRedundantParentheses
                _pointSizePix = System.Math.Max(1, value);
                // Integer half, so size 3 gives 1 and size 1 gives 0; Paint uses it to center the
                // ring.
                _halfPointSizePix = _pointSizePix / 2;
            }
        }

        protected IReadOnlyCollection<IPointCluster<T>> _clusters;

        [CanBeNull]
        [PublicAPI]
        [UsedImplicitly]
        public virtual IReadOnlyCollection<IPointCluster<T>> Clusters
        {
            get => _clusters;
            set
            {
                // Only a new reference clears the bitmap; adding to or removing from the current
                // collection does not.
                if (!ReferenceEquals(_clusters, value))
                {
                    _clusters = value;
                    ClearBitmap();
                }
            }
        }
        
        [PublicAPI]
        [UsedImplicitly]
        public virtual IReadOnlyCollection<T> Points
        {
            // Returns only the first cluster's points, or null when no clusters are set.
            get => _clusters?.FirstOrDefault()?.Points.MakeReadOnly();
            set
            {
                if (value == null)
                {
                    if (_clusters != null)
                    {
                        _clusters = null;
                        ClearBitmap();
                    }
                }
                else
                {
                    // Any point list becomes one cluster, and Render gives it the brush for that
                    // cluster's ColorIndex.
                    _clusters = new List<IPointCluster<T>>{new PointCluster<T>(value)};
                    ClearBitmap();
                }
            }
        }
        
        #endregion

        #region View

        private const int MIN_POINT_COUNT = 100;
        private const int POINT_COUNT_FRACTION = 10;

        /// <summary>
        /// Built off the UI thread from the last on-screen render's pixels; it stays null until
        /// that build finishes, and TryGetPointAt fails meanwhile.
        /// </summary>
        private KDTree<int, T> pointTree;
        private SingleTaskExecutor<TreeArgs, KDTree<int, T>> treeExecutor;

        /// <summary>
        /// Parallel arrays: PixPoints[i] holds the {x, y} pixel of Items[i], which is the layout
        /// the KD-tree constructor receives.
        /// </summary>
        internal struct TreeArgs : System.IEquatable<TreeArgs>
        {
            public readonly int[][] PixPoints;
            public readonly T[] Items;

            public TreeArgs(int[][] pixPoints, T[] items)
            {
                PixPoints = pixPoints;
                Items = items;
            }

            public bool Equals(TreeArgs other)
            {
                return false;
            }

            public override bool Equals(object obj)
            {

                if (ReferenceEquals(null, obj)) return false;

                return obj is TreeArgs && Equals((TreeArgs) obj);
            }

            /// <inheritdoc cref="object.GetHashCode"/>
            public override int GetHashCode()
            {
                return 0;
            }
        }

        /// <summary>
        /// One pixel array per cluster, kept between renders and reused whenever the point count
        /// stays the same.
        /// </summary>
        private Point[][] preparedPoints;
        
        public override object Render(GraphicsDX.GraphicsDX g, Rectangle screenRect, bool forceOffScreen,
            Qualara.Threading.ICancellableTask status = null)
        {
            // Returning null yields no TreeArgs, so OnRenderComplete builds no tree.
            if (_clusters == null) return null;

            // The array is indexed by cluster position, so its length must follow the cluster
            // count.
            if (preparedPoints == null || preparedPoints.Length != _clusters.Count)
            {
                preparedPoints = new Point[_clusters.Count][];
            }

            object renderResult = null;
            // Off-screen renders never feed the hover tree; only on-screen renders with
            // highlighting collect tree data.
            if (!forceOffScreen && _highlightPointUnderMouse)
            {
                // Null clusters and null point lists count as zero, so the tree arrays are sized
                // to exactly the points that get filled in.
                int totalPointCount = _clusters.Select(c => c?.Points?.Count ?? 0).Sum();
                int pi = 0;
                var treeArgs = new int[totalPointCount][];
                var treeItems = new T[totalPointCount];
                int ci = -1;
                foreach (var cluster in _clusters)
                {
                    var points = cluster?.Points;
                    ci++;
                    // Emptying the slot lets the draw loop below skip this cluster and keeps the
                    // slot index in step with the cluster index.
                    if (points == null || points.Count == 0) { preparedPoints[ci] = null; continue; }

                    Point[] localPix = preparedPoints[ci];
                    // For example, a cluster that grows from 10 to 12 points gets a new array of
                    // 12; at 12 again the old array is overwritten.
                    if (localPix == null || localPix.Length != points.Count)
                    {
                        preparedPoints[ci] = localPix = new Point[points.Count];
                    }

                    int lpi = 0;
                    foreach (var ip in points)
                    {
                        var p = ModelToScreen(ip.X, ip.Y, screenRect);
                        localPix[lpi++] = p;
                        treeArgs[pi] = new[] {p.X, p.Y};
                        treeItems[pi] = ip;
                        pi++;
                    }
                    // Cancellation is checked once per cluster; returning null skips drawing and
                    // the tree.
                    if (status != null && status.IsCancelled()) return null;
                }

                // pi runs across all clusters, so tree index i joins the cluster order and the
                // point order within each cluster.
                renderResult = new TreeArgs(treeArgs, treeItems);
            }
            else
            {
                int ci = -1;
                foreach (var cluster in _clusters)
                {
                    var points = cluster?.Points;
                    ci++;
                    if (points == null || points.Count == 0) { preparedPoints[ci] = null; continue; }

                    Point[] localPix = preparedPoints[ci];
                    if (localPix == null || localPix.Length != points.Count)
                    {
                        preparedPoints[ci] = localPix = new Point[points.Count];
                    }

                    int lpi = 0;
                    foreach (var ip in points)
                    {
                        var p = ModelToScreen(ip.X, ip.Y, screenRect);
                        localPix[lpi++] = p;
                    }

                    if (status != null && status.IsCancelled()) return null;
                }
            }

            // Both mapping branches have filled preparedPoints, so drawing is shared.
            using (IColorAssetsDX ca = ClusterColors.GetColorAssets(g))
            {
                int ci = 0;
                foreach (var cluster in _clusters)
                {
                    // Empty or null clusters have no array in preparedPoints and are skipped
                    // here.
                    Point[] localPix = preparedPoints[ci++];
                    if (localPix == null || localPix.Length == 0)
                        continue;

                    // A null cluster never reaches here because its slot was emptied above.
                    var brush = ca.GetBrush(cluster.ColorIndex);
                    using (var rc = g.PreparePoints(localPix, PointSizePix))
                    {
                        g.FillRectangles(brush, rc);
                    }
                }
            }

            return renderResult;
        }

        /// <summary>
        /// The square root is skipped; for (0,0) and (3,4) this gives 25, not 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double EuclideanDistanceSquared(int[] p1, int[] p2)
        {
            var dx = p2[0] - p1[0];
            var dy = p2[1] - p1[1];
// ReSharper disable once ArrangeRedundantParentheses
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Called before Render on every path; false skips Render and OnRenderComplete.
        /// </summary>
        protected override bool OnRenderBegun(bool forceOffScreen)
        {
            if (forceOffScreen) return true;
            
            pointTree = null;
            treeExecutor?.Cancel();
            return (_clusters != null);
        }
        
        protected override void OnRenderComplete(object result, bool forceOffScreen)
        {
            if (forceOffScreen)
                return; // if this is from another thread then there is a bug here

            // With highlighting off, no tree is built, and pointTree stays null after
            // OnRenderBegun.
            if (!HighlightPointUnderMouse) return;

            // A null result, as from an off-screen or cancelled render, fails the cast and ends
            // here.
            var tree = result as TreeArgs?;
            if (!tree.HasValue) return;
            // Created on first use; the first delegate builds the tree from pixel coordinates, and
            // the second stores it in pointTree for TryGetPointAt.
            if (treeExecutor == null)
            {
                treeExecutor =
                    new SingleTaskExecutor<TreeArgs, KDTree<int, T>>(
                        a =>
                        {
                            if (a.PixPoints == null || a.PixPoints.Length == 0) return null;
                            return new KDTree<int, T>(2, a.PixPoints, a.Items, EuclideanDistanceSquared);
                        },
                        (a, r) => pointTree = r,
                        this.HostControl, null);
            }

            // Each render passes a fresh TreeArgs.
            treeExecutor.Execute(tree.Value);
        }

        /// <summary>
        /// Returns the nearest point within radiusPix of the given pixel. It fails, and result is
        /// default(T), when no tree exists or nothing lies in range.
        /// </summary>
        public bool TryGetPointAt(int mouseX, int mouseY, out T result, int radiusPix = -1)
        {
            if (pointTree == null)
            {
                result = default(T);
                return false;
            }
            var mousePix = new[] {mouseX, mouseY};

            // A negative radius means the default: point size plus one, so 4 pixels for the
            // default size 3.
            if (radiusPix < 0)
                radiusPix = PointSizePix + 1;

            // Only the single closest point is wanted.
            const int MAX_POINTS = 1;
// ReSharper disable once ArrangeRedundantParentheses
                var knn = pointTree.RadialSearch(mousePix, radiusPix, MAX_POINTS);
                // No point within the radius.
                if (knn.Length == 0)
                {
                    result = default(T);
                    return false;
                }
                // Item2 holds the T item stored with the matched pixel.
                var p = knn[0].Item2;
                {
                    result = p;
                    return true;
                }
        }

        [CanBeNull]
        [PublicAPI]
        public T PointUnderMouse { get; private set; }

        [CanBeNull]
        [PublicAPI]
        public IPointCluster<T> ClusterUnderMouse { get; private set; }

        /// <summary>
        /// Refreshes the hovered point and cluster and raises Updated once if either changed; the
        /// return value tells the caller whether anything changed.
        /// </summary>
        public override bool MouseMove(MouseEventArgs e)
        {
            PlotPoint point;
            bool changed = false;
            if (HighlightPointUnderMouse)
            {
                T p;
                // On a miss, p is default(T), so a previously hovered point is cleared as well.
                havePointUnderMouse = TryGetPointAt(e.X, e.Y, out p);
                if (!Equals(PointUnderMouse, p))
                {
                    PointUnderMouse = p;
                    changed = true;
                }
            }

            if (HighlightClusterUnderMouse)
            {
                // Cluster hit testing works in model coordinates, unlike point lookup, which works
                // in pixels.
                point = ScreenToModel(e.Location.X, e.Location.Y, ScreenRect);
                var c = _clusters?.FirstOrDefault(cluster => ClusterTouches(cluster, point));
                if (!Equals(ClusterUnderMouse, c))
                {
                    ClusterUnderMouse = c;
                    changed = true;
                }
            }

            // One Updated call covers both the point change and the cluster change.
            if (changed)
            {
                OnUpdated();
            }
            
            return changed;
        }

        private bool havePointUnderMouse;

        /// <summary>
        /// Override to decide whether the model position lies on the cluster; the first cluster for
        /// which this returns true becomes ClusterUnderMouse.
        /// </summary>
        protected virtual bool ClusterTouches(IPointCluster<T> cluster, PlotPoint point)
        {
            return false;
        }

        /// <summary>
        /// Clears both hover states when the mouse leaves and raises Updated only if something was
        /// set.
        /// </summary>
        public override bool MouseLeave(System.EventArgs e)
        {
            bool changed = false;
            // Only the flag is checked, not PointUnderMouse itself, because a hovered value can
            // equal default(T).
            if (havePointUnderMouse)
            {
                havePointUnderMouse = false;
                PointUnderMouse = default(T);
                changed = true;
            }

            if (ClusterUnderMouse != null)
            {
                ClusterUnderMouse = null;
                changed = true;
            }

            if (changed)
            {
                OnUpdated();
            }

            return changed;
        }

        private const int HIGHLIGHT_THICKNESS = 3;

        public override void Paint(GraphicsDX.GraphicsDX g, Rectangle screenRect, bool forceOffScreen)
        {
            // The ring is drawn after the base paint so it sits on top of the points.
            base.Paint(g, screenRect, forceOffScreen);
            if (!forceOffScreen)
            {
                if (havePointUnderMouse && DotPlotCellColors != null)
                {
                    var mc = ModelToScreen(PointUnderMouse.X, PointUnderMouse.Y, ScreenRect);
                    // The ring box is centered on the point's pixel; for size 3 it starts 5 pixels
                    // left of and above the center and is 11 pixels wide and high.
                    var r = new Rectangle(mc.X - _halfPointSizePix - HIGHLIGHT_MARGIN,
                        mc.Y - _halfPointSizePix - HIGHLIGHT_MARGIN, _pointSizePix + HIGHLIGHT_MARGIN * 2,
                        _pointSizePix + HIGHLIGHT_MARGIN * 2);
                    g.DrawEllipse(DotPlotCellColors.PointHighlightColor, r, HIGHLIGHT_THICKNESS);
                }
            }
        }

        #endregion

        /// <summary>
        /// Defaults: 3-pixel points in blue, no ring color, and both hover modes on.
        /// </summary>
        public DotPlotCell2D()
        {
            PointSizePix = 3;
            ClusterColors = new ColorListDX(new[] {Color.Blue}, Color.Blue);
            DotPlotCellColors = null;
            HighlightPointUnderMouse = true;
            HighlightClusterUnderMouse = true;
        }

        /// <summary>
        /// Also disposes the tree executor, which exists only after the first on-screen render with
        /// highlighting.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            treeExecutor?.Dispose();
        }
    }
}
