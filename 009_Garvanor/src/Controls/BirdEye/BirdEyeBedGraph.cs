/*
 * Builds a bird's-eye bedGraph track for one map. The constructor takes the non-null tiles of the
 * supplied BedGraphMaps and splits them into maximum (positive) and minimum (negative) rectangles.
 * It records the largest value as the scale and groups the rectangles into bins sized so the map
 * span holds about 1200 of them. RenderBar draws a vertical axis, and RenderContents maps the map
 * span onto screen pixels through the parent control, drawing maximum bins to the right of the
 * axis and minimum bins to the left. Brushes and the pen are created lazily on first draw and
 * dropped when TrackStyle changes or the object is disposed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Qualara;
using Qualara.Common;
using Qualara.Common.Axis;
using Qualara.GUI;
using Qualara.IO;
using NorveRel.Bed;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Plate;
using NorveRel.QuantModels;
using Garvanor.IoC;
using Garvanor.Tracks;
using Garvanor.Tracks.Bed;
using System.Linq;
using System;
using Garvanor.Files;
using Qualara.Db;

namespace Garvanor.Controls.BirdEye
{
    public class BirdEyeBedGraph : BirdEyeChromosome
    {
        /// <summary>
        /// Setting this disposes the current brushes so the next render recreates them in the new
        /// colours; assigning null installs a default style with red elements and blue alternates.
        /// </summary>
        public TrackStyle TrackStyle
        {
            get => trackStyle;
            set
            {
                trackStyle = value ?? new TrackStyle
                {
                    ElementColor = Color.Red,
                    AltElementColor = Color.Blue
                };
                DisposeBrushes();
            }
        }

        public override string DistanceUnit => "bp";

        public BirdEyeBedGraph(IMapItem map,
                               string originalFileName,
                               IList<ExternalMapInfo> externalMaps,
                               IBedGraphDao bedGraphDao,
                               TrackStyle trackStyle = null) : base(map)
        {
            // When no external maps were supplied, RenderContents returns without drawing
            // anything.
            hasMatches = externalMaps.Count > 0;
            // Assigned through the property so a null style is replaced by the default before any
            // drawing happens.
            TrackStyle = trackStyle;

            this.bedGraphDao = bedGraphDao;

            this.originalFileName = originalFileName;

            // assuming there's just one external map
            this.originalMapName = externalMaps.Select(m => m.MapName).FirstOrDefault();

            // Cast throws InvalidCastException while PopulateBins enumerates it if any external
            // map is not a BedGraphMap.
            PopulateBins(externalMaps.Cast<BedGraphMap>());
            
        }

        /// <summary>
        /// Fills posRects, negRects, chromosomeScale, mapStart, mapEnd and both bin lists;
        /// rendering and CreateTrackModels read these fields, so this must run first.
        /// </summary>
        private void PopulateBins(IEnumerable<BedGraphMap> maps)
        {
            chromosomeScale = 0;
            int maxMapEnd = 0;
            chromosomeScale = 0;

            posRects = new List<BedRectangleInt>();
            negRects = new List<BedRectangleInt>();

            foreach (var tile in GetTiles(maps))
            {
                // Tiles that begin beyond the map's declared end are dropped; when the map has no
                // end, every tile is kept.
                if (Map.End != null)
                {
                    int end = (int)Map.End.Value;
                    if (tile.Start > end)
                        continue;
                }

                // A NaN maximum or minimum means that side has no value for the tile, so only a
                // side with a value yields a rectangle.
                if (!double.IsNaN(tile.MaxValue))
                {
                    posRects.Add(new BedRectangleInt(tile.Start, tile.End, tile.MaxValue));
                    chromosomeScale = Math.Max(chromosomeScale, tile.MaxValue);
                }

                if (!double.IsNaN(tile.MinValue))
                {
                    negRects.Add(new BedRectangleInt(tile.Start, tile.End, tile.MinValue));
                    chromosomeScale = Math.Max(chromosomeScale, tile.MinValue);
                }

                // Tracks the furthest tile end so a map without a declared end still gets a finite
                // span.
                maxMapEnd = Math.Max(maxMapEnd, tile.End);
            }

            mapStart = (int)(Map.Start != null ? Map.Start.Value : 0);
            // Without a declared end the span runs one past the largest tile end, so tiles ending
            // at 5000 give mapEnd 5001.
            mapEnd = (int)(Map.End != null ? Map.End.Value : (maxMapEnd + 1));

            // Adding 0.5 before rounding pushes the width up so the span fits in about MAX_BINS
            // bins: 0..1,000,000 gives 1,000,001 / 1200 = 833.33, plus 0.5 rounds to 834.
            int quantBinWidth = (int)Math.Round((mapEnd - mapStart + 1) / (double)MAX_BINS + .5);

            posBins = QuantUtils.MakeBins<BedRectangleInt>(posRects, quantBinWidth).ToList();
            negBins = QuantUtils.MakeBins<BedRectangleInt>(negRects, quantBinWidth).ToList();
        }

        /// <summary>
        /// Flattens the tiles of every map into one sequence, skipping null tiles.
        /// </summary>
        private static IEnumerable<BedGraphTileBase> GetTiles(IEnumerable<BedGraphMap> maps) =>
            maps.SelectMany(bgMap => bgMap.Tiles, (bgMap, tile) => new {bgMap, tile})
                            .Where(a => a.tile != null)
                            .Select(a => a.tile);

        protected override void RenderBar(Graphics g,
                                          Rectangle sr)
        {
            CreateBrushesIfNeeded();

            // The axis sits one pixel left of the horizontal centre of the bar rectangle.
            int m = (sr.Left + sr.Right) / 2 - 1;
            g.DrawLine(axisPen, m, sr.Top, m, sr.Bottom);
        }

        protected override void RenderContents(Graphics gr,
                                               float xOffset)
        {
            // With no matches, or a scale within EPSILON of zero, there is nothing to scale bars
            // against, so nothing is drawn.
            if (!hasMatches || Math.Abs(chromosomeScale) < EPSILON)
                return;

            CreateBrushesIfNeeded();

            Rectangle r = TranslateScreenRect(ScreenRect);
            // Bars grow out from an axis 5 pixels right of the translated rectangle's left edge
            // plus the horizontal offset.
            int mid = (int)(r.X + xOffset + 5.0f);

            var mapSpan = new Interval(mapStart,
                                       mapEnd);

            // The pixel span comes from the parent control's model-to-screen mapping, so bars line
            // up with the rest of the view.
            var pixSpan = new Interval(ParentControl.ModelToScreenY(mapStart),
                                       ParentControl.ModelToScreenY(mapEnd));
            RenderBars(gr, posBrush, posBins, pixSpan, mapSpan, mid, true);
            RenderBars(gr, negBrush, negBins, pixSpan, mapSpan, mid, false);
        }

        /// <summary>
        /// QuantUtils turns the bins into pixel bars over the value range 0 to chromosomeScale, and
        /// they are filled with anti-aliasing switched off. faceRight chooses whether each bar
        /// extends rightwards from mid or sits to the left of it.
        /// </summary>
        private void RenderBars(Graphics g,
                                Brush brush,
                                IEnumerable<IQuantRectangle> bins,
                                Interval pixSpan,
                                Interval mapSpan,
                                int mid,
                                bool faceRight)
        {
            using (g.TemporarilySwitchTo(SmoothingMode.None))
            {
                IEnumerable<Bar> bars = QuantUtils.ExtractBars(bins,
                                                               pixSpan,
                                                               mapSpan,
                                                               0.0,
                                                               chromosomeScale,
                                                               Math.Max(1, 6));

                if (faceRight)
                {
                    foreach (Bar bar in bars)
                        g.FillRectangle(brush,
                                        mid,
                                        bar.Start,
                                        bar.Size,
                                        bar.Span);
                }
                else
                {
                    // A left-facing bar starts at mid - Size - 1, so its last filled column is mid
                    // - 2 and it stops short of mid.
                    foreach (Bar bar in bars)
                        g.FillRectangle(brush,
                                        mid - bar.Size - 1,
                                        bar.Start,
                                        bar.Size,
                                        bar.Span);
                }
            }
        }

        /// <summary>
        /// The two brushes and the pen are created and disposed together, so checking posBrush
        /// alone tells whether all three exist.
        /// </summary>
        private void CreateBrushesIfNeeded()
        {
            if (posBrush == null)
            {
                posBrush = new SolidBrush(trackStyle.ElementColor);
                negBrush = new SolidBrush(trackStyle.AltElementColor);
                axisPen = new Pen(Color.Black);
            }
        }

        /// <summary>
        /// Each object is nulled after disposal so CreateBrushesIfNeeded rebuilds it and a repeated
        /// call does nothing.
        /// </summary>
        private void DisposeBrushes()
        {
            if (posBrush != null)
            {
                posBrush.Dispose();
                posBrush = null;
            }

            if (negBrush != null)
            {
                negBrush.Dispose();
                negBrush = null;
            }

            if (axisPen != null)
            {
                axisPen.Dispose();
                axisPen = null;
            }
        }

        public override IEnumerable<FileParseMessage> Validate() => new FileParseMessage[0];

        /// <summary>
        /// Returns an empty array when no tile produced a rectangle. Otherwise it returns one
        /// loaded model on a newly generated local track id, whose quant run carries the current
        /// TrackStyle, the minimum rectangles as MinLowResRectangles and the maximum rectangles as
        /// MaxLowResRectangles.
        /// </summary>
        public override IList<TrackModel> CreateTrackModels()
        {
            if (posRects.Count == 0 && negRects.Count == 0)
                return new TrackModel[0];

            var bgtrak = new BedGraphTrackModel(new TrackInfo
            {
                IsShownFirst = true,
                MapId = Map.MapId,
                Name = null,
                OrderNo = 100,
                TrackId = ExternalFileManager.GenerateNextLocalTrackId(),
                TrackType = TrackType.Unknown.ToString()
            }, null, bedGraphDao, Hades.GetFileBucket(null))
            {
                // The source file and map names travel with the model; IsLoaded is set because the
                // rectangle data is merged in directly below.
                OriginalFileName = originalFileName, OriginalMapName = originalMapName, IsLoaded = true
            };

            // merge track data
            bgtrak.MergeTrackData(new QuantRunTrackData
            {
                QuantRun = new QuantRun
                {
                    QuantRunId = new NumId(-200),
                    RenderType = RenderType.ONE_VALUED,
                    TrackStyle = TrackStyle
                },
                QuantRunPair = new QuantRunPair
                {
                    OriginalMapName = originalMapName,
                    QuantPairId = new NumId(-201),
                    TrackId = NumId.INVALID_ID
                },
                MinLowResRectangles = negRects,
                MaxLowResRectangles = posRects
            });

            return new TrackModel[] {bgtrak};
        }

        public override void Dispose()
        {
            // Base disposal runs first, then the brushes and pen this class owns are released.
            base.Dispose();
            DisposeBrushes();
        }

        #region fields

        /// <summary>
        /// Largest tile value seen in PopulateBins; it is the upper end of the value range bars are
        /// drawn against.
        /// </summary>
        private double chromosomeScale;
        private readonly bool hasMatches;
        private IList<BedRectangleInt> negRects;
        private IList<BedRectangleInt> posRects;
        private TrackStyle trackStyle;
        private readonly IBedGraphDao bedGraphDao;
        private Brush posBrush;
        private Brush negBrush;
        private Pen axisPen;
        /// <summary>
        /// Bins built from posRects and negRects at the width chosen in PopulateBins; these, not
        /// the raw rectangles, are what gets drawn.
        /// </summary>
        private IList<IQuantRectangle> posBins;
        private IList<IQuantRectangle> negBins;
        /// <summary>
        /// Integer map bounds used both for bin width and for the screen mapping.
        /// </summary>
        private int mapStart;
        private int mapEnd;
        private readonly string originalFileName;
        private readonly string originalMapName;

        /// <summary>
        /// Approximate number of bins per map span, used to derive the bin width.
        /// </summary>
        private const int MAX_BINS = 1200;

        private const double EPSILON = 0.000001;
        #endregion
    }
}
