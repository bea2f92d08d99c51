/*
 * Static helpers for the multi-map display: colour palettes, track-type sets, filling one matrix
 * plot cell with connector clusters, running DBSCAN ribbon clustering, drawing checkboxes, drawing
 * Venn-style count diagrams, ordering lines, comparing map names and moving ribbon densities
 * between option objects. PopulateMatrixCell takes the ribbons and noise that ClusterConnectors
 * produces, by way of a connector set, and orients them with FlipIfNeeded so they match the cell's
 * axes. Colour choices go through ClusterColors objects built here from the palette fields.
 * Checkbox rendering shares one lazily built static bitmap cache. The SetManualClusteringOptions
 * overloads store ribbon densities under categorized track types, and RestoreClusteringOptions
 * reads one of those densities back into a controller's SearchRadius.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Statistics.Clustering;
using NorveRel.Config;
using NorveRel.MultiMap;
using TorleNex.GraphicsDX;
using JetBrains.Annotations;
using TrackType = NorveRel.CommonModels.Maps.TrackType;

namespace Garvanor.Controls.MultiMap
{
    //=========================================================================
    //
    // Garvanor.Controls.MultiMap.MultiMapUtils (class)
    //
    //! Static utilities for the Multi Map display for plotted horizontal lines.
    //
    //=========================================================================
    public static class MultiMapUtils
    {
#region fields ////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Palette for ribbons whose orientation is direct (ORI.DIR); OPP_COLORS is the counterpart
        /// for opposite ribbons. Both are used by the multi-colour ClusterColorSpec and by
        /// PrepareClusterColors.
        /// </summary>
        public static readonly Color[] DIR_COLORS =
        {
            Color.Green, Color.DodgerBlue, Color.Turquoise
        };

        public static readonly Color[] OPP_COLORS =
        {
            Color.DarkOrange, Color.Red, Color.FromArgb(153,0,0)
        };

        /// <summary>
        /// Shared noise colour, used by both ColorList instances, the multi-colour spec and,
        /// through NOISE_COLORS_LOW[0], the single-colour spec.
        /// </summary>
        public static readonly Color NOISE_COLOR = Color.Gray;

        /// <summary>
        /// Single-element set, so IsAnnotTrack is true only for TrackType.ANNOT_TRACK.
        /// </summary>
        public static readonly TrackType[] ANNOT_TRACKS =
        {
            TrackType.ANNOT_TRACK,
        };

        public static readonly TrackType[] MARKER_TRACKS = NorveRel.CommonModels.Maps.MARKER_TRACKS.ToArray();

        /// <summary>
        /// Static initializers run in textual order, so this line must stay below ANNOT_TRACKS and
        /// MARKER_TRACKS; above them it would see null arrays and the type initializer would throw.
        /// </summary>
        public static readonly TrackType[] ALL_MULTI_MAP_TRACKS = ANNOT_TRACKS.Concat(MARKER_TRACKS).ToArray();

        /// <summary>
        /// Single-entry palettes with alpha 192 of 255, used by CreateClusterColors when
        /// multi-colour mode is switched off.
        /// </summary>
        public readonly static Color[] DIR_COLORS_LOW = { Color.FromArgb(192, Color.Blue) };
        public readonly static Color[] OPP_COLORS_LOW = { Color.FromArgb(192, Color.DarkOrange) };
        public readonly static Color[] NOISE_COLORS_LOW = { NOISE_COLOR };

        /// <summary>
        /// Fill colour of a checkbox that is neither checked nor highlighted.
        /// </summary>
        private static readonly Color CHECK_UNCHECKED_COLOR = Color.FromArgb(255, 50, 50, 50);

        /// <summary>
        /// Eight checkbox bitmaps, indexed by faded&lt;&lt;2 | highlighted&lt;&lt;1 | checked. The
        /// field stays null until the first RenderCheckbox call builds the cache.
        /// </summary>
        private static Bitmap[] checkBitmapCache = null;
        private static IBitmapDX[] checkBitmapCacheDX = null;

        /// <summary>
        /// Static brushes for RenderVennCounts: red for the missing parts and blue for the
        /// connected part, each with alpha 192.
        /// </summary>
        public static readonly Brush VENN_BRUSH_MISSING = new SolidBrush(Color.FromArgb(192, Color.Red));
        public static readonly Brush VENN_BRUSH_CONNECTED = new SolidBrush(Color.FromArgb(192, Color.Blue));

        // The track types that are used for ribbons, after
        // doing TrackTypeCategory conversion.
        private static readonly ICollection<TrackType> DISTINCT_TRACK_TYPES =
            new HashSet<TrackType>(
                ALL_MULTI_MAP_TRACKS.Select(CategorizeTrackType));
#endregion

#region constants /////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// N_OPAQUE_LEVELS and MIN_ALPHA are passed together to ColorList.PrepareAlpha when
        /// PrepareClusterColors is called with useAlpha.
        /// </summary>
        public const int N_OPAQUE_LEVELS = 32;          // used for pre-rendering bitmap
        public const int MIN_ALPHA = 5;                 // used for alpha blending calcs
        public const int SMALL_POINT_COUNT = 10000;     //!< threshold used for deciding which array rendering method to use
        /// <summary>
        /// Sets both the drawn checkbox rectangle and the cached bitmap size. The check-mark
        /// vertices are derived from these values, so the mark scales with them.
        /// </summary>
        public const int CHECK_WIDTH = 12;
        public const int CHECK_HEIGHT = 12;

        /// <summary>
        /// In proportional mode the shorter outer side is raised to at least this many pixels and
        /// then capped by the rect size.
        /// </summary>
        private const int VENN_MIN_LENGTH = 5;          //!< pixels. A non-empty line will get this min Venn length even if it's small

        public const string MAP_SET_NAME = "Line.MapSetName";
        public const string MAP_NAME = "Line.MapName";
        public const string TRACK_NAME = "Line.TrackName";
        public const string FEATURE_COUNT = "Line.FeatureCount";
        public const string COMMON_FEATURE_COUNT = "Line.CommonFeatureCount";
        public const string RELATED_FEATURE_COUNT = "RelatedFeatureCount";
#endregion

#region static helpers /////////////////////////////////////////////////////////////////////////////

        /// Whether trackType is a marker track.
        public static bool IsMarkerTrack(this TrackType trackType)
        {
            // Linear search of MARKER_TRACKS. CategorizeTrackType relies on it, and so does the
            // DISTINCT_TRACK_TYPES initializer.
            return MARKER_TRACKS.Contains(trackType);
        }

        /// Whether trackType is a genetic annotation track.
        public static bool IsAnnotTrack(TrackType trackType)
        {
            return ANNOT_TRACKS.Contains(trackType);
        }

        /// Group features by global ID, such as for an ML set
        public static IDictionary<NumId, IEnumerable<ILineFeature>> IndexFeaturesByGlobalId
            (IEnumerable<ILineFeature> features)
        {
            // Each feature is added under its own GlobalId. The result is returned through the
            // general dictionary interface that maps an id to a sequence of features.
            var res = new SparseMultiDictionary<NumId, ILineFeature>();
            foreach (var f in features)
            {
                res.Add(f.GlobalId, f);
            }
            return res;
        }

        /// Prepare common cluster colors
        public static void PrepareClusterColors(Control parentControl,
                                                out ColorList dirConnectorColors, out ColorList oppConnectorColors,
                                                bool useAlpha = false)
        {
            // Both out lists are always assigned and share the noise colour and parent control.
            // The alpha tables are prepared only when useAlpha is set.
            dirConnectorColors = new ColorList(DIR_COLORS, NOISE_COLOR, parentControl);
            oppConnectorColors = new ColorList(OPP_COLORS, NOISE_COLOR, parentControl);
            if (useAlpha)
            {
                dirConnectorColors.PrepareAlpha(MIN_ALPHA, N_OPAQUE_LEVELS);
                oppConnectorColors.PrepareAlpha(MIN_ALPHA, N_OPAQUE_LEVELS);
            }
        }


        /// <summary>
        /// A null multiColor counts as true. Multi-colour uses the full direct and opposite
        /// palettes; otherwise the one-colour low palettes are used. The default colour is teal in
        /// both cases.
        /// </summary>
        public static ClusterColors CreateClusterColors(bool? multiColor)
        {
            if (multiColor ?? true)
            {
                return new ClusterColors(
                    new ClusterColorSpec
                        {
                            DirColors = DIR_COLORS,
                            OppColors = OPP_COLORS,
                            DefaultColor = Color.Teal,
                            NoiseColor = NOISE_COLOR,
                        });
            }
            else
            {
                return new ClusterColors(
                    new ClusterColorSpec
                        {
                            DirColors = DIR_COLORS_LOW,
                            OppColors = OPP_COLORS_LOW,
                            DefaultColor = Color.Teal,
                            NoiseColor = NOISE_COLORS_LOW[0],
                        });
            }
        }


        /// Populate one plot (matrix cell) for a connector set.
        /// Note: plots are transposed!
        public static bool PopulateMatrixCell(
            [NotNull] IRelatedLineCell plot,
            [NotNull] ConnectorSet set,
            IVarietyLine xLine,
            IVarietyLine yLine,
            bool enableRibbons,
            ClusterColors clusterColors)
        {
            // Every false return happens before any plot property is written, so a cell that is
            // not involved keeps its current state.
            if (!set.IsConnectedTo(xLine))
            {
                return false;   // not involved
            }

            // deciding whether to flip is equivalent to asking
            // whether to use the forward or reverse connectors

            bool flip;
            // If xLine is the set's FromLine, connectors are used as stored. If xLine is its
            // ToLine, each connector and each ribbon bound is flipped, so the end belonging to the
            // x line lands in the same place in both cases.
            if (Equals(xLine, set.FromLine) && Equals(yLine, set.ToLine))
            {
                flip = false;
            }
            else if (Equals(yLine, set.FromLine) && Equals(xLine, set.ToLine))
            {
                flip = true;
            }
            else
            {
                // Reached when the set touches xLine but its other end is not yLine in either
                // role, for example a set between xLine and a third line.
                return false;   // not involved, even though "involved" above!
            }

            // transposes axes to match orientation of grid
            // this cannot be undone, so bear in mind any side effects

            plot.RenderInBackground = false;
            plot.FallbackToDirectRendering = true;      // ribbons needs direct rendering, so that the ribbon kernel can be locked

            // Ribbon mode has two layouts. When ribbons have been computed, the cell gets an
            // optional noise cluster numbered -1 plus one RibbonPointCluster per ribbon. When they
            // have not, it gets one cluster holding every connector of the set.
            if (enableRibbons)
            {
                var ribbonPointClusters =
                    new List<IPointCluster<ILineConnector>>();

                // construct plot

                if (set.Ribbons != null)
                {
                    // add ribbons to plot
                    if (set.NoiseConnectors != null)
                    {
                        // add noise
                        ribbonPointClusters.Add(
                            new PointCluster<ILineConnector>(FlipIfNeeded(set.NoiseConnectors, flip), -1)
                                {
                                });
                    }

                    // Each ribbon keeps its ClusterNo, and its colour index is chosen from that
                    // number and its orientation. This makes a direct ribbon and an opposite
                    // ribbon with the same number get colours from different palettes.
                    foreach (var ribbon in set.Ribbons)
                    {
                        var ribbonCluster =
                            new RibbonPointCluster<ILineConnector>
                            {
                                ClusterNo = ribbon.ClusterNo,
                            };

                        // centralize the color codes
                        if (ribbon.IsDir)
                        {
                            ribbonCluster.ColorIndex = clusterColors.TranslateRibbonColor(ribbon.ClusterNo, ORI.DIR);
                        }
                        else
                        {
                            ribbonCluster.ColorIndex = clusterColors.TranslateRibbonColor(ribbon.ClusterNo, ORI.OPP);
                        }

                        ribbonCluster.Points = FlipIfNeeded(ribbon.Connectors, flip);
                        // The bounds are flipped together with the points so the ribbon outline
                        // stays aligned with the transposed connectors.
                        ribbonCluster.RibbonBounds = !flip ? ribbon.Bounds : ribbon.Bounds.Flip();
                        ribbonPointClusters.Add(ribbonCluster);
                    }
                }
                else
                {
                    // ribbons not computed, so default to non-ribbon clusters, which show all connectors of the set
                    ribbonPointClusters.Add(new PointCluster<ILineConnector>(FlipIfNeeded(set.Connectors, flip), -1));
                }
                plot.ClusterColors = clusterColors.PackedColorList;
                plot.Clusters = ribbonPointClusters;
            }
            else
            {
                // simple rendering, all one color
                plot.ClusterColors = clusterColors.PackedColorList;
                // Non-ribbon mode puts every connector in a single cluster coloured with
                // TranslateNonRibbonColor(0, false).
                var ribbonPointCluster =
                    new RibbonPointCluster<ILineConnector>
                        {
                            ColorIndex = clusterColors.TranslateNonRibbonColor(0, false),
                            Points = FlipIfNeeded(set.Connectors, flip),
                        };
                plot.Clusters = new[] { ribbonPointCluster };
            }

            return true;
        }


        /// <summary>
        /// Without a flip, the caller's collection instance is returned as-is. With a flip, the
        /// input is wrapped in a SelectingCollection that maps each connector through c.Flip().
        /// </summary>
        public static ICollection<ILineConnector> FlipIfNeeded(ICollection<ILineConnector> ribbonConnectors, bool flip)
        {
            if (!flip)
            {
                return ribbonConnectors;
            }
            return
                new SelectingCollection<ILineConnector, ILineConnector>(ribbonConnectors, c => c.Flip());
        }


        /// <summary>
        /// Run clustering algorithm on connectors, producing sub clusters and
        /// also noise connectors.
        /// </summary>
        /// <param name="points">The connectors to be clustered</param>
        public static ClusterConnectorsResult ClusterConnectors(ConnectorClusteringOptions options,
                                                                ICollection<ILineConnector> points)
        {
            // The connectors are seen as IPlotPoint through a CastingCollection and made read-only
            // before the DBSCAN ribbon builder runs on them.
            var result = new ConnectorRibbonBuilder
                           {
                               Options = options,
                               InputPoints =
                                   QualaraUtil.MakeReadOnly(
                                       new CastingCollection<ILineConnector, IPlotPoint>(points)),
                           }.BuildRibbonsDbscan();

            // Stays null when the builder returns no ribbon list, which is different from an empty
            // list. Capacity is the builder's ribbon count, but ribbons with null or empty point
            // lists are dropped, so fewer entries may be added.
            IList<ClusteredRibbon> clusteredRibbons = null;
            if (result.ClusteredRibbons != null)
            {
                clusteredRibbons = new List<ClusteredRibbon>(result.ClusteredRibbons.Count);

                foreach (var ribbon in result.ClusteredRibbons)
                {
                    if (ribbon.Points != null && ribbon.Points.Count > 0)
                    {
                        var centralLine = ribbon.CentralLine;

                        // The direct flag is true when the central line is empty or vertical, or
                        // its slope is zero or more. For example, slope 0.5 gives a direct ribbon
                        // and slope -2 gives an opposite ribbon.
                        var r = new ClusteredRibbon(ribbon.Points.Cast<ILineConnector>().ToList(),
                                                    centralLine.IsEmpty || centralLine.IsVertical || centralLine.Slope >= 0,
                                                    ribbon.ClusterNo, ribbon.Bounds);
                        clusteredRibbons.Add(r);
                    }
                }
            }
            // Null when the builder reported no noise list, so ClusterConnectorsResult.Noise may
            // be null.
            var list = result.NoisePoints?.Cast<ILineConnector>().ToList();
            return new ClusterConnectorsResult(clusteredRibbons, list);
        }


        /// Compute total number of points, where clusters are present in preference to direct enumeration of the points
        public static int CalculateTotalPointCount(IReadOnlyCollection<IPointCluster<ILineConnector>> clusters,
                                                   IReadOnlyCollection<ILineConnector> points)
        {
            // Null clusters and clusters with null Points are skipped. The points count is used
            // only when the cluster sum is 0, which also covers clusters that are present but all
            // empty. For example, clusters of 3 and 0 points give 3; an empty cluster set with 7
            // points gives 7; both null give 0.
            var pointCount = 0;
            if (clusters != null)
            {
                pointCount = clusters.Select(c => new {c, p = c?.Points}).Where(a => a.p != null).Sum(a => a.p.Count);
            }
            if (pointCount == 0)
            {
                pointCount = points?.Count ?? 0;
            }
            return pointCount;
        }


        /// <summary>
        /// Fill colour: highlighted and checked gives yellow, highlighted only gives dim grey,
        /// checked only gives dark orange, and neither gives CHECK_UNCHECKED_COLOR. Faded drawing
        /// uses alpha 64 instead of 255 through the GdiFilter.
        /// </summary>
        public static void DrawCheckbox(Graphics g, int x, int y, bool isChecked, bool isHighlighted, bool isFaded)
        {
            var rect = new Rectangle(x, y, CHECK_WIDTH, CHECK_HEIGHT);

            var g1 = isHighlighted
                         ? (isChecked
                                ? Color.Yellow
                                : Color.DimGray)
                         : (isChecked
                                ? Color.DarkOrange
                                : CHECK_UNCHECKED_COLOR);
            var p1 = new FilterParameters {Alpha = isFaded ? 64 : 255,};
            // The black check pen comes from the same filter as the button and is disposed before
            // the filter.
            using (var filter = new GdiFilter(p1))
            {
                g.DrawShinyButton(rect, g1, 1, "", filter);
                if (isChecked)
                {
                    using (var p = filter.GetPen(Color.Black, 2))
                    {
                        // A 2-pixel V. For the 12x12 cache bitmap at 0,0 its vertices are (1,3),
                        // (6,8) and (11,3).
                        g.DrawLines(p,
                                    new[]
                                    {
                                        new Point(rect.X + 1, rect.Y + 3), new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2 + 2),
                                        new Point(rect.Right - 1, rect.Y + 3)
                                    });
                    }
                }
            }
        }


        /// <summary>
        /// Builds all eight state combinations once. The field is assigned only after every bitmap
        /// is drawn, so a non-null field always holds a complete array. Example index: checked, not
        /// highlighted and faded gives 4|0|1 = 5.
        /// </summary>
        private static void PrepareCheckBitmapCache()
        {
            if (checkBitmapCache != null)
            {
                return;
            }
            var cache = new Bitmap[8];
            for (int isChecked = 0; isChecked <= 1; ++isChecked)
            {
                for (int isHighlighted = 0; isHighlighted <= 1; ++isHighlighted)
                {
                    for (int isFaded = 0; isFaded <= 1; ++isFaded)
                    {
                        var bm = new Bitmap(CHECK_WIDTH, CHECK_HEIGHT);
                        using (var g = Graphics.FromImage(bm))
                        {
                            DrawCheckbox(g, 0, 0, isChecked == 1, isHighlighted == 1, isFaded == 1);
                        }
                        cache[(isFaded << 2) | (isHighlighted << 1) | isChecked] = bm;
                    }
                }
            }
            checkBitmapCache = cache;
        }


        /// <summary>
        /// The index bits must match the layout used when the cache is filled. The cached bitmap is
        /// drawn unscaled instead of being redrawn with DrawCheckbox.
        /// </summary>
        public static void RenderCheckbox(Graphics g, int x, int y, bool isChecked, bool isHighlighted, bool isFaded = false)
        {
            PrepareCheckBitmapCache();
            int n = isChecked ? 1 : 0;
            if (isHighlighted) n |= 2;
            if (isFaded) n |= 4;
            g.DrawImageUnscaled(checkBitmapCache[n], x, y);
        }


        /// <summary>
        /// The DirectX overload draws the same GDI bitmaps from checkBitmapCache.
        /// </summary>
        public static void RenderCheckbox(TorleNex.GraphicsDX.GraphicsDX g, int x, int y, bool isChecked, bool isHighlighted, bool isFaded = false)
        {
            PrepareCheckBitmapCache();
            int n = isChecked ? 1 : 0;
            if (isHighlighted) n |= 2;
            if (isFaded) n |= 4;
            g.DrawImage(checkBitmapCache[n], x, y);
        }


        /// Render cardinalities using a venn diagram.
        /// See ConnectorCounts for explanation of how cardinalities are interpreted.
        /// @param proportional Whether to scale the circle by feature count. The circles cannot be closer than max(W/N, H/N).
        /// If the venn diagram needs distance greater than N, the cirlces are set to 0 and the empty dimension is used to
        /// draw a line showing how much of the longest feature is connected by the shortest one.
        public static void RenderVennCounts(Graphics g, Rectangle rect, ConnectorCounts counts, bool proportional)
        {
            // Nothing is drawn for empty counts or for a rect less than one pixel wide or tall.
            if (counts.IsEmpty)
            {
                return;
            }

            if (rect.Width < 1 || rect.Height < 1)
            {
                return;
            }

            int outerWidth, outerHeight;
            int diameterX, diameterY;
            int dx;
            int dy;

            // The line with more features gets the full side s, the smaller side of the rect. The
            // other side is scaled by the feature ratio in long arithmetic to avoid overflow.
            // Example: rect 100x60, ref 200 features, to 50 features: s=60, outerWidth=60,
            // outerHeight=min(60, max(5, 50*60/200)) = 15, dx = Left+40, dy = Top.
            if (proportional)
            {
                // use integral multiplcations because floating point projections was not visually consistent

                var s = Math.Min(rect.Width, rect.Height);
                // the outer parts of the venn diagram are set to fit the overall rect
                if (counts.RefFeatureCount > counts.ToFeatureCount)
                {
                    outerWidth = s;
                    outerHeight = Math.Min(rect.Height, (int)Math.Max(VENN_MIN_LENGTH, ((long)counts.ToFeatureCount * s) / counts.RefFeatureCount));
                }
                else
                {
                    outerWidth = Math.Min(rect.Width, (int)Math.Max(VENN_MIN_LENGTH, ((long)counts.RefFeatureCount) * s / counts.ToFeatureCount));
                    outerHeight = s;
                }

                // In this branch dx and dy are rect.Left and rect.Top shifted by the leftover space.
                dx = rect.Left + rect.Width - s;
                dy = rect.Top + rect.Height - s;
            }
            else
            {
                outerWidth = rect.Width;
                outerHeight = rect.Height;
                dx = rect.Left;
                dy = rect.Top;
            }

            // Each value is the coordinate where the connected share ends along its edge.
            // Continuing the example with 50 ref connectors: 40 + 50*60/200 = 55 pixels from Left.
            diameterX = GetVennOffset(dx, outerWidth, counts.RefFeatureCount, counts.RefConnectorCount);
            diameterY = GetVennOffset(dy, outerHeight, counts.ToFeatureCount, counts.ToConnectorCount);

            // If connectors exist but both offsets rounded down to the edges, the longer side is
            // pushed out by one pixel so the blue polygon still has area. Example: width 60 with
            // 10000 features and 1 connector gives 60/10000 = 0.
            if (counts.RefConnectorCount > 0 || counts.ToConnectorCount > 0)
            {
                if (diameterX == dx &&
                    diameterY == dy)
                {
                    if (outerWidth >= outerHeight && outerWidth > 1)
                    {
                        diameterX = dx + 1;
                    }
                    else if (outerHeight > 1)
                    {
                        diameterY = dy + 1;
                    }
                }
            }

            // The three polygons tile the area from (dx,dy) to the bottom-right corner. Two red
            // triangles run from each offset to the far corner, and a blue quadrilateral joins the
            // top-left corner, both offsets and the bottom-right corner. Smoothing is switched
            // back when the using block ends.
            using (g.TemporarilySwitchTo(SmoothingMode.HighQuality))
            {
                g.FillPolygon(VENN_BRUSH_MISSING,
                              new[]
                                  {
                                      new Point(diameterX, dy),                          new Point(rect.Right, dy),       new Point(rect.Right, rect.Bottom),
                                  });
                g.FillPolygon(VENN_BRUSH_MISSING,
                              new[]
                                  {
                                     new Point(dx, diameterY),                          new Point(dx, rect.Bottom),       new Point(rect.Right, rect.Bottom)
                                  });
                g.FillPolygon(
                    VENN_BRUSH_CONNECTED, new[]
                        {
                            new Point(dx, dy),                    new Point(diameterX, dy), new Point(rect.Right, rect.Bottom),
                            new Point(dx, diameterY)
                        });
            }
        }

        /// <summary>
        /// A zero feature count returns the edge itself and avoids dividing by zero. Capping
        /// connectors at the feature count keeps the result within edge + width.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int GetVennOffset(int edge,
                                         int width,
                                         int featureCount, int connectorCount)
        {
            if (featureCount == 0)
            {
                return edge;
            }
            return edge + (int)(((long)Math.Min(featureCount, connectorCount)) * width / featureCount);
        }

        /// Checks whether two sets of connector set keys contain both in the same orientation.
        public static bool ContainsSameElementsWithOrientation(ICollection<ConnectorSetKey> a,
                                                               ICollection<ConnectorSetKey> b)
        {
            // Returns false if either side is null, even when both are. Returns false if the
            // counts differ. After that, every key in b must have a key in a with the same
            // FromLine and ToLine, so a reversed key does not match.
            if (a == null || b == null)
            {
                return false;
            }

            if (a.Count != b.Count)
            {
                return false;
            }

            foreach (var key in b)
            {
                if (!a.Any(k => Equals(k.FromLine, key.FromLine) && Equals(k.ToLine, key.ToLine)))
                {
                    return false;
                }
            }

            return true;
        }


        /// Sort lines by commonFeatureCount, decreasing.
        public static int CompareLinesByCommonFeatureCount(IVarietyLine lineA, IVarietyLine lineB)
        {
            // A null line or null count sorts after lines that have a value, and two such lines
            // compare equal. Larger counts come first; for example, 9 sorts before 5. Ties are
            // broken by LineId descending, which is reached only when both lines are non-null.
            var a = lineA?.CommonFeatureCount;
            var b = lineB?.CommonFeatureCount;

            if (!a.HasValue)
            {
                if (b.HasValue)
                {
                    return 1;
                }
                return 0;
            }
            if (!b.HasValue)
            {
                return -1;
            }
            var n = b.Value.CompareTo(a.Value);
            if (n != 0)
            {
                return n;
            }
            return lineB.LineId.CompareTo(lineA.LineId);
        }

        /// Remove the specified prefix from the map name if possible.
        [CanBeNull]
        public static string RemovePrefix(string mapName, [CanBeNull] string prefix)
        {
            // Only prefix.Length is used: that many leading characters are cut. For example, a
            // 3-character prefix on a 7-character name returns the last 4 characters. A prefix as
            // long as the name or longer leaves the name unchanged, so a non-empty name never
            // becomes empty.
            if (string.IsNullOrEmpty(prefix) || string.IsNullOrEmpty(mapName))
            {
                return mapName;
            }
            int prefixLength = prefix.Length;
            if (prefix.Length >= mapName.Length)
            {
                // prefix is too long, so abort!
                return mapName;
            }
            return mapName.Substring(prefixLength);
        }

        /// maps may have different prefix lengths that should be ignored in a comparison
        public static bool MapNamesWithoutPrefixEqual([CanBeNull] string mapA, int prefixLengthA,
                                                      [CanBeNull] string mapB, int prefixLengthB)
        {
            // Negative prefix lengths, or a null or empty name, fall back to ordinary string
            // equality. Otherwise the parts after each prefix must be the same length and match
            // character by character. For example, "abXY" with 2 and "cdeXY" with 3 both compare
            // "XY" and give true.
            if (prefixLengthA < 0 || prefixLengthB < 0 ||
                string.IsNullOrEmpty(mapA) || string.IsNullOrEmpty(mapB))
            {
                return Equals(mapA, mapB);
            }
            int lenA = mapA.Length, lenB = mapB.Length;
            if ((lenA - prefixLengthA) != (lenB - prefixLengthB))
            {
                return false;
            }
            int a = prefixLengthA;
            int b = prefixLengthB;
            while (a < lenA)
            {
                if (mapA[a] != mapB[b])
                {
                    return false;
                }
                ++a;
                ++b;
            }
            return true;
        }
        #endregion

#region static methods /////////////////////////////////////////////////////////////////////////////

        /// Restore one part of the clustering options back into a MultiMapController
        public static void RestoreClusteringOptions(this IMultiMapControllerBase multiMapController,
                                                    MultiMapClusteringOptions clusteringOptions,
                                                    TrackType trackType)
        {
            // EnableRibbons is always copied. ClusteringOptions is replaced only for a known track
            // type that has a stored positive density, and the new options carry just
            // SearchRadius. trackType is used as the lookup key exactly as passed.
            if (multiMapController == null || clusteringOptions == null)
            {
                return;
            }
            multiMapController.EnableRibbons = clusteringOptions.EnableRibbons;
            double density;
            if (trackType != TrackType.Unknown &&
                clusteringOptions.RibbonDensity.TryGetValue(trackType, out density) && density > 0)
            {
                multiMapController.ClusteringOptions = new ConnectorClusteringOptions
                    {
                        SearchRadius = density,
                    };
            }
        }


        /// <summary>
        /// Any member of MARKER_TRACKS maps to TrackType.MARKER_TRACK, and every other type, such
        /// as ANNOT_TRACK, is returned unchanged. The DISTINCT_TRACK_TYPES initializer calls this
        /// method, which is safe because MARKER_TRACKS is initialized above it.
        /// </summary>
        public static TrackType CategorizeTrackType(TrackType trackType)
        {
            // All marker track types collapse to TrackType.MARKER_TRACK, so ribbon density is stored
            // once per category.
            return IsMarkerTrack(trackType) ? TrackType.MARKER_TRACK : trackType;
        }


        /// <summary>
        /// The gene density is stored under the annotation category and the marker density under
        /// the marker category. A missing section leaves its existing entry as it was.
        /// </summary>
        public static void SetManualClusteringOptions(this MultiMapClusteringOptions options,
                                                      TrackClusteringOptionsConfig defaultsByTrack)
        {
            if (defaultsByTrack == null)
            {
                return;
            }
            var genes = defaultsByTrack.Genes;
            if (genes != null)
            {
                options.RibbonDensity[CategorizeTrackType(TrackType.ANNOT_TRACK)] = genes.Density;
            }
            var markers = defaultsByTrack.Markers;
            if (markers != null)
            {
                options.RibbonDensity[CategorizeTrackType(TrackType.MARKER_TRACK)] = markers.Density;
            }
        }

        /// <summary>
        /// RibbonDensity is created if absent. Only the categorized keys in DISTINCT_TRACK_TYPES
        /// are read from defaultsByTrack, and missing or null entries leave existing densities
        /// alone. The SearchRadius stored here as a density is what RestoreClusteringOptions turns
        /// back into SearchRadius.
        /// </summary>
        public static void SetManualClusteringOptions(this MultiMapClusteringOptions options,
                                                      IDictionary<TrackType, ConnectorClusteringOptions>
                                                          defaultsByTrack)
        {
            if (defaultsByTrack == null)
            {
                return;
            }
            if (options.RibbonDensity == null)
            {
                options.RibbonDensity = new Dictionary<TrackType,double>();
            }
            foreach (var trackType in DISTINCT_TRACK_TYPES)
            {
                ConnectorClusteringOptions o;
                if (defaultsByTrack.TryGetValue(trackType, out o) && o != null)
                {
                    options.RibbonDensity[trackType] = o.SearchRadius;
                }
            }
        }
#endregion
    }

    //=========================================================================
    //
    // Garvanor.Controls.MultiMap.ClusterConnectorsResult
    //
    //! Result of ClusterConnectors (structure).
    //=========================================================================
    public struct ClusterConnectorsResult
    {
        /// <summary>
        /// Either field may be null, as ClusterConnectors passes them through. A
        /// default-constructed value has both set to null.
        /// </summary>
        public readonly IList<ClusteredRibbon> Ribbons;
        public readonly IList<ILineConnector> Noise;

        public ClusterConnectorsResult(IList<ClusteredRibbon> ribbons, IList<ILineConnector> noise)
        {
            Ribbons = ribbons;
            Noise = noise;
        }
    }
}
