/*
 * Draws a narrow vertical heat-map strip of GC content for a sequence map, with shading that grows
 * darker as the content rises, and with poly-N regions shaded blue instead. On its first paint,
 * Render enqueues one whole-map bitmap render. Once the histogram base step is known, it also
 * enqueues a finer render for the visible range, sized to the content height. Both renders run on
 * the shared task queue through GenerateBitmap, which takes a step-rounded histogram part and
 * paints one shaded row band per value. The completion callback stores the bitmaps and
 * invalidates. RenderBitmaps then draws the whole-map bitmap, with the sharper visible-range
 * bitmap over it. gcHistogramBaseStep, written by the worker and read by Render, is the state the
 * two sides share.
 */
using System;
using System.Collections.Generic;
using System.Drawing; 
using System.Windows.Forms; 
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Sequence;
using static NorveRel.Sequence.GcHistogram;
using NorveRel.Tree;
using DevExpress.Utils;
using LandaNor.Balloon;
using LandaNor.EngineLib; 
using Garvanor.Controls.Collapse;
using Garvanor.IoC;
using Garvanor.Tracks;
     
namespace Garvanor.Elements.Tracks
{ 
    using Balloon = LandaNor.Balloon.Balloon;
    [DefaultWidth(10)]
    [MapType(MapType.Unknown)]
    [SupportedDisplayModes(DisplayMode.HEAT_MAP)]
    public partial class GcTrack : Track 
    {
        public const int TRACK_WIDTH = 10;
        /// <summary>
        /// The whole-map request height. GenerateBitmap rounds the height down to a whole number of
        /// rows per value. For example, 8192 with 3000 values gives 2 rows each, or 6000 rows.
        /// </summary>
        private const int DEFAULT_BITMAP_HEIGHT = 8192;
        /// <summary>
        /// Both palettes get the same minimum alpha and number of levels, so GC shading and poly-N
        /// shading use one scale.
        /// </summary>
        private const int ALPHA_MIN = 5;
        private const int ALPHA_LEVELS = 64;
        /// <summary>
        /// The visible range is rounded to the nucleotides covered by this many pixels, so small
        /// scrolls produce equal request args and no new render.
        /// </summary>
        private const int PIX_PER_HISTOGRAM_REFRESH = 100;
        private static readonly Color GC_COLOR = Color.Black;
        private static readonly Color POLY_N_COLOR = Color.Blue;
        private const string NO_CONTENT_STR = "no gc content";
    
        private readonly SequenceStore sequenceStore;
        private readonly TreeStore treeStore;
        private readonly ColorList gcColorAssets;
        private readonly ColorList polyNColorAssets;
        
        /// <summary>
        /// Set by the completion callback when a whole-map task returns no histogram, or when any
        /// task does so before the base step is known. No method here resets it, and while it is
        /// set Render shows only the message.
        /// </summary>
        private bool gcContentIsNotAvailable;
        /// <summary>
        /// The step of the full stored histogram, written in GetGcContentFragment on the worker.
        /// Zero means no histogram has loaded yet, and Render sends no visible-range request until
        /// it is non-zero.
        /// </summary>
        private byte gcHistogramBaseStep; 
        private Bitmap gcBitmap;
        /// <summary>
        /// The range covered by gcBitmap. A null value makes RenderBitmaps use only the whole-map
        /// bitmap.
        /// </summary>
        private Interval gcBitmapNucRange;
        /// <summary>
        /// The last visible-range request sent. Render compares new args against it to avoid
        /// duplicate renders.
        /// </summary>
        private RenderGcBitmapArgs lastBitmapRequestArgs;
        
        /// <summary>
        /// Until this arrives, RenderBitmaps draws only a construction placeholder.
        /// </summary>
        private Bitmap gcBitmapWholeMap;
        private Interval gcBitmapWholeMapNucRange;
        /// <summary>
        /// Makes sure the whole-map render is enqueued only once, on the first Render call that
        /// gets past the unavailable check.
        /// </summary>
        private bool wholeMapBitmapRequested;
        /// <summary>
        /// The orientation the stored bitmaps are currently in. RenderBitmaps flips both when
        /// IsInverted changes, and the callback flips each new result to match.
        /// </summary>
        private bool bitmapInverted;
          
        private readonly ITaskQueue taskQueue;
 
        public GcTrack(RectangleF rect, GcTrackModel model)
            : base(rect)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
            Name = model.Name;

            sequenceStore = Hades.Get<SequenceStore>();
            treeStore = Hades.Get<TreeStore>();
           
            gcColorAssets = new ColorList(new List<Color> { GC_COLOR });
            gcColorAssets.PrepareAlpha(ALPHA_MIN, ALPHA_LEVELS);
            
            polyNColorAssets = new ColorList(new List<Color> { POLY_N_COLOR });
            polyNColorAssets.PrepareAlpha(ALPHA_MIN, ALPHA_LEVELS);

            taskQueue = Hades.Get<ITaskQueue>();
        }
         
        public override void Dispose()
        {
            // Each palette's assets and both bitmaps are disposed first. Every pending task of
            // this track is then cancelled, the whole-map render included.
            gcColorAssets?.Dispose();
            polyNColorAssets?.Dispose();
            
            gcBitmap?.Dispose();
            gcBitmapWholeMap?.Dispose();
            
            ClearRenderingQueue(true);
      
            base.Dispose();
        }
        
        private void ClearRenderingQueue(bool completely)
        {
            // Only matches tasks whose ParentTrack is this instance. With completely false, a
            // pending whole-map render survives while outdated visible-range renders are dropped.
            taskQueue.CancelByArgs<RenderGcBitmapArgs>(t => t.ParentTrack == this && (completely || !t.IsWholeMap));
        } 

        public override void CreateLowResElements()
        {
        }

        protected override void InvertElements()
        {
        }
        
        #region GC Section
        
        public override Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null) 
        {
            // The text is the same wherever the mouse is.
            return mouseLocation.CreateMessageBalloon(new MessageBalloonDto
            {       
                Title = Name,       
                Message = "PolyN regions are blue"   
            }, balloon);
        }
 
        public override void Render(PaintEventArgs args) 
        {
            var gr = args.Graphics;
            var rect = ScreenRect;
            // Limits drawing to the rows the drawing control actually shows, so bitmap rows are
            // mapped only onto visible screen space.
            var contentRect = Rectangle.Intersect(rect, new Rectangle(rect.X, 0, rect.Width, DrawingControl.Height));

            if (gcContentIsNotAvailable)
            {
                gr.DrawVerticalStringCentered(NO_CONTENT_STR, Globals.FixedFontLabel, Globals.HINT_BRUSH, contentRect.X, contentRect.CenterY());
                return;
            }
 
            // Runs before the height check, so the whole-map request over MinCoord..MaxCoord goes
            // out even when nothing is visible yet.
            if (!wholeMapBitmapRequested)
            {
                wholeMapBitmapRequested = true;
                EnqueueBitmapRenderTask(new RenderGcBitmapArgs(this, new Interval((int)Model.MapModel.MinCoord, (int)Model.MapModel.MaxCoord), DEFAULT_BITMAP_HEIGHT, true));
            }
            
            if (contentRect.Height <= 0)
            {
                return;
            } 
            
            RenderBitmaps(gr, contentRect); 

            
            // Visible-range requests wait until the whole-map worker has loaded the histogram and
            // set the base step.
            if (gcHistogramBaseStep > 0)
            {       
                // The nucleotides spanned by 100 screen pixels. For example, at 50 nucleotides per
                // pixel this is 5000, and with a base step of 100 the visible range is rounded to
                // 5000-nucleotide boundaries plus one step of padding on each side.
                var pixInterval = (int)Math.Round(FromScreenSizeToModelSizeD(PIX_PER_HISTOGRAM_REFRESH));
                
                var interval = GetGcRoundedNucInterval(TrackLoadUtils.GetVisibleNucRange(this, 0), Math.Max(pixInterval, gcHistogramBaseStep), (int)Model.MapModel.MinCoord, (int)Model.MapModel.MaxCoord);
                var bitmapArgs = new RenderGcBitmapArgs(this, interval, contentRect.Height);
                
                if (!Equals(lastBitmapRequestArgs, bitmapArgs))
                {
                    lastBitmapRequestArgs = bitmapArgs;
                    
                    // Cancels pending visible-range renders before the newest is enqueued, so only
                    // the latest viewport gets rendered.
                    ClearRenderingQueue(false);
                    EnqueueBitmapRenderTask(bitmapArgs);
                }
            }
        }
        
        private void RenderBitmaps(Graphics gr, Rectangle contentRect)
        {
            if (gcBitmapWholeMap == null)
            {
                gr.FillConstructionRectangle(contentRect);
                return;
            }
             
            // Flips lazily, once per change of IsInverted. Rotate180FlipX is a vertical flip, so
            // applying it twice restores the bitmap.
            if (bitmapInverted != IsInverted)
            {
                bitmapInverted = IsInverted;
                
                gcBitmap?.RotateFlip(RotateFlipType.Rotate180FlipX);
                gcBitmapWholeMap?.RotateFlip(RotateFlipType.Rotate180FlipX);
            }

            var needsToUseOnlyWholeMapBitmap = gcBitmapNucRange == null;
            if (gcBitmapNucRange != null)
            {
                // Compares nucleotides per bitmap row using integer division. If the whole map is
                // finer, it is drawn alone. For example, 1,000,000 nucleotides over 8000 rows
                // gives 125 per row, and 200,000 over 1000 rows gives 200, so the whole map wins.
                needsToUseOnlyWholeMapBitmap = gcBitmapWholeMapNucRange.Length / gcBitmapWholeMap.Height < gcBitmapNucRange.Length / gcBitmap.Height;
            }

            if (needsToUseOnlyWholeMapBitmap)
            {
                RenderBitmapPart(gr, contentRect, gcBitmapWholeMap, gcBitmapWholeMapNucRange);
                return;
            }
             
            var upperPart = FromModelToScreenY(gcBitmapNucRange.Start);
            var lowerPart = FromModelToScreenY(gcBitmapNucRange.End);
             
            // The screen strip above the visible-range bitmap, filled from the whole-map bitmap.
            // When inverted, the range end is on top.
            var topHeight = (IsInverted ? lowerPart : upperPart) - contentRect.Y;
            if (topHeight > 0) 
            {
                RenderBitmapPart(gr, new RectangleF(contentRect.X, contentRect.Y, contentRect.Width, topHeight), gcBitmapWholeMap, gcBitmapWholeMapNucRange);
            }

            // The strip below the visible-range bitmap, down to the last content row.
            var bottomHeight = contentRect.Bottom - 1 - (IsInverted ? upperPart : lowerPart);
            if (bottomHeight > 0) 
            {
                RenderBitmapPart(gr, new RectangleF(contentRect.X, (IsInverted ? upperPart : lowerPart), contentRect.Width, bottomHeight), gcBitmapWholeMap, gcBitmapWholeMapNucRange);
            }

            // Passes the whole content rect. RenderBitmapPart clamps the destination to this
            // bitmap's own range, so only its span is covered.
            RenderBitmapPart(gr, contentRect, gcBitmap, gcBitmapNucRange);
        }
        
        /// <summary>
        /// Maps the destination rectangle to model coordinates clamped to the bitmap's range, turns
        /// those into proportional source rows, and draws them scaled. For example, with a 1000-row
        /// bitmap over 10000 nucleotides starting at 0, a rectangle covering 2500..4999 reads
        /// source rows 250 through 499.
        /// </summary>
        private void RenderBitmapPart(Graphics gr, 
                                      RectangleF dstScrRect, 
                                      Bitmap bitmap, 
                                      Interval bitmapNucRange) 
        {
            var upperModelCoord = FromScreenToModelY(dstScrRect.Y).Clamp(bitmapNucRange.Start, bitmapNucRange.End);
            var lowerModelCoord = FromScreenToModelY(dstScrRect.Bottom - 1).Clamp(bitmapNucRange.Start, bitmapNucRange.End);

            var srcUpperY = ((IsInverted ? upperModelCoord : lowerModelCoord) - bitmapNucRange.Start) / bitmapNucRange.Length * bitmap.Height;
            var srcHeight = (Math.Abs(upperModelCoord - lowerModelCoord) + 1) / bitmapNucRange.Length * bitmap.Height;
 
            // The bitmap range's ends on screen, clamped to the rectangle. The image is therefore
            // stretched only over the part of the rectangle that the bitmap covers.
            var upperDstCoord = FromModelToScreenY(bitmapNucRange.Start).Clamp(dstScrRect.Y, dstScrRect.Bottom);
            var lowerDstCoord = FromModelToScreenY(bitmapNucRange.End).Clamp(dstScrRect.Y, dstScrRect.Bottom);
 
            // An inverted bitmap is stored flipped vertically, so the source offset is measured
            // from the bottom.
            if (IsInverted)
            {
                srcUpperY = bitmap.Height - srcUpperY - srcHeight; 
            }
            
            gr.DrawImage(bitmap,
                         new RectangleF(dstScrRect.X, Math.Min(upperDstCoord, lowerDstCoord), dstScrRect.Width, Math.Abs(lowerDstCoord - upperDstCoord) + 1),
                         new RectangleF(0, srcUpperY, bitmap.Width, srcHeight), 
                         GraphicsUnit.Pixel);
        }

        private void EnqueueBitmapRenderTask(RenderGcBitmapArgs args)
        { 
            // GenerateBitmap runs as the work step. The lambda handles the result, and
            // DrawingControl is passed along with it.
            var task = new WorkTaskInfo<RenderGcBitmapArgs, RenderGcBitmapResult>(GenerateBitmap,
                                                                                  null, 
                                                                                  (arg, result) =>
                                                                                  {
                                                                                      // A null result means no histogram, unless a cancelled
                                                                                      // visible-range task returned it after the base step was known.
                                                                                      if (result == null) 
                                                                                      {
                                                                                          if (args.IsWholeMap || gcHistogramBaseStep == 0)
                                                                                          {
                                                                                              gcContentIsNotAvailable = true;
                                                                                          }
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                          if (args.IsWholeMap)
                                                                                          {
                                                                                              gcBitmapWholeMap = result.Bitmap;
                                                                                              gcBitmapWholeMapNucRange = result.NucRange;
                                                                                          }
                                                                                          else
                                                                                          {
                                                                                              // The previous visible-range bitmap is disposed
                                                                                              // before it is replaced.
                                                                                              gcBitmap?.Dispose();
                                                                                              gcBitmap = result.Bitmap;
                                                                                              gcBitmapNucRange = result.NucRange;    
                                                                                          }
                                                                      
                                                                                          // A newly generated bitmap is always top-down. It is
                                                                                          // flipped here so it matches the orientation of the
                                                                                          // stored bitmaps and is not flipped twice later by
                                                                                          // RenderBitmaps.
                                                                                          if (bitmapInverted)
                                                                                          {
                                                                                              result.Bitmap?.RotateFlip(RotateFlipType.Rotate180FlipX);
                                                                                          }
                                                                                      } 

                                                                                      // Repaints on every completion, including null
                                                                                      // results, so the message or new bitmap appears.
                                                                                      Invalidate();
                                                                                  },
                                                                                  null,
                                                                                  DrawingControl);
            
            taskQueue.EnqueueTask(task, args);
        }
         
        /// <summary>
        /// Returns null when no histogram exists or the task is cancelled. A partially painted
        /// bitmap is disposed before the null is returned.
        /// </summary>
        private RenderGcBitmapResult GenerateBitmap(RenderGcBitmapArgs args, ITaskStatus taskStatus)
        {
            var fragment = GetGcContentFragment(Model.MapModel.MapItem.GenomeDnaId, args.NucRange, args.PixelHeight, taskStatus);
            if (fragment?.Histogram == null)
            {
                return null;
            }
            
            if (taskStatus.IsCancelled())
            {
                return null;
            }
            
            // Whole rows per histogram value, at least one. For a 600-pixel request, 250 values
            // give 2 rows each and a 500-row bitmap. 900 values give 1 row each and a 900-row
            // bitmap.
            var heightPerValue = Math.Max(1, args.PixelHeight / fragment.Count);
            
            var bitmapWidth = (int)Width;
            var bitmapHeight = fragment.Count * heightPerValue;
           
            var bitmap = new Bitmap(bitmapWidth, bitmapHeight);
            
            using (var grp = Graphics.FromImage(bitmap))
            {
                var step = fragment.Step;

                // With two or more rows per value, each value is filled as a band. Otherwise each
                // row is drawn as a single line.
                if (heightPerValue >= 2)
                {
                    for (var i = 0; i < fragment.Count; i++)
                    { 
                        if (i % 32 == 31) // Checking cancellation once in 32 steps to reduce overhead
                        {
                            if (taskStatus.IsCancelled())
                            {
                                bitmap.Dispose();
                                return null;
                            }
                        }
                        
                        Brush brush = null;

                        var val = fragment.Histogram[i];
                        if (val > 0)
                        {
                            // The shade comes from the value divided by the step. Positive values
                            // use the GC palette, negative values use the poly-N palette by
                            // magnitude, and zero leaves the band transparent.
                            brush = gcColorAssets.GetAssets().GetBrush(0, ((double)val / step)); 
                        }
                        else if (val < 0)
                        {
                            brush = polyNColorAssets.GetAssets().GetBrush(0, (double)(-val) / step); 
                        }
                   
                        if (brush != null)
                        {
                            grp.FillRectangle(brush, 0, i * heightPerValue, bitmapWidth, heightPerValue);
                        }
                    }
                }
                else
                {
                    // Here heightPerValue is 1, so bitmap rows and histogram indices coincide.
                    for (var i = 0; i < bitmapHeight; i++)
                    {
                
                        if (i % 128 == 127) // Checking cancellation once in 128 steps to reduce overhead
                        {
                            if (taskStatus.IsCancelled())
                            {
                                bitmap.Dispose();
                                return null;
                            }
                        }
                        
                        Pen pen = null;

                        var val = fragment.Histogram[i];
                        if (val > 0)
                        {
                            pen = gcColorAssets.GetAssets().GetPen(0, ((double)val / step));
                        }
                        else if (val < 0)
                        {
                            pen = polyNColorAssets.GetAssets().GetPen(0, (double)(-val) / step); 
                        }

                        if (pen != null)  
                        {  
                            grp.DrawLine(pen, 0, i, bitmapWidth, i);
                        }
                    }
                }
            }
            
            // The covered range, e.g. start 1000, step 50 and count 20 give 1000..1999.
            return new RenderGcBitmapResult(bitmap, new Interval(fragment.Start, fragment.Start + (fragment.Step * fragment.Count) - 1));
        }

        private GcHistogramPart GetGcContentFragment(NumId genomeDnaId, 
                                                     Interval nucSpan, 
                                                     int elementsCount, 
                                                     ITaskStatus taskStatus)
        {  
            // GetMap already throws unless exactly one map matches. A null start throws here as
            // well.
            var mapStart = GetMap(genomeDnaId)?.Start;
            if (mapStart == null)
            {
                throw new InvalidOperationException("cannot get valid map start");
            }

            // An empty or missing histogram yields null, which the callback reads as no GC
            // content.
            var allGcContent = sequenceStore.GetGcContent(genomeDnaId);
            if (allGcContent?.Histogram == null || allGcContent.Histogram.Length == 0)
            {
                return null;
            }
  
            // Written from the worker thread. Render reads it to decide when visible-range
            // requests may start.
            gcHistogramBaseStep = allGcContent.Step;

            if (taskStatus.IsCancelled())
            {
                return null;
            }
            
            // Nucleotides per requested row. A span of 1,000,000 over 8192 rows gives 122; with
            // base step 50 it floors to 100. An estimate of 30 is raised to 50, so the step is
            // never finer than the stored histogram.
            var estimatedStep = nucSpan.Length / elementsCount;
            
            // Making destination step adjusted to gc histogram step
            var step = estimatedStep > gcHistogramBaseStep ? (estimatedStep / gcHistogramBaseStep) * gcHistogramBaseStep : gcHistogramBaseStep;
             
            // Round requested nuc span to histogram step
            var extNucSpan = GetGcRoundedNucInterval(nucSpan, step, (int)Model.MapModel.MinCoord, (int)Model.MapModel.MaxCoord);
           
            // Build evenly distributed gc-content histogram measured in 'step' nucleotides,
            // this histogram is not more compact than number of pixel on screen
            var count = extNucSpan.Length / step;
            
            // The count is the span divided by the step, so the part has at most about one value
            // per requested row plus padding.
            return allGcContent.GetPart(extNucSpan, count, allGcContent.PolyNPercentage);
        } 
        
        #endregion
 
        
        #region evaluate precise gc-content histogram members
         
        private MapGridViewItem GetMap(NumId genomeDnaId)
        { 
            // Requires exactly one map for the id, and otherwise throws ArgumentException.
            var mapList = treeStore.GetMapsByGenomeDnaId(new[] { genomeDnaId });
            if (mapList == null || mapList.Maps.Count != 1) 
            {
                throw new ArgumentException($"Unable to find sequence in database: genomeDnaId = {genomeDnaId}");
            }

            return mapList.Maps[0];
        }

        /// <summary>
        /// Snaps the start down to a step boundary and the end up to one before a boundary, then
        /// pads one step each side within the map. For example, 1234..5678 with step 100 gives
        /// 1200..5699, then 1100..5799 if the map allows.
        /// </summary>
        private static Interval GetGcRoundedNucInterval(Interval nucSpan, int histogramStep, int mapStart, int mapEnd)
        {
            var actSt = nucSpan.Start / histogramStep * histogramStep;
            var actEnd = nucSpan.End / histogramStep * histogramStep - 1;
            if (actEnd < nucSpan.End)
            {
                actEnd += histogramStep;
            }
 
            actSt = Math.Max(mapStart, actSt - histogramStep);
            actEnd = Math.Min(mapEnd, actEnd + histogramStep);

            return new Interval(actSt, actEnd);
        }
        
        #endregion
    }
}
