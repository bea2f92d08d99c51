/*
 * Draws one library's coverage lane, either as bars taken from loaded coverage tiles or as a
 * cached heat-map bitmap. Render reads the tile arguments that CoverageTrack puts in the paint
 * request under "tA"; when they are missing or not ready, it draws the ready bitmap for the
 * current height or a construction placeholder. With tile arguments, it fills each ready tile's
 * pixel span with the background and paints that tile's bars, mirrored when the lane is inverted.
 * RenderBitmap fills the cached bitmaps from the lane's low-resolution heat map, and DiscardBitmap
 * drops them so they are rendered again.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.QuantModels;
using NorveRel.Tracks;
using Qualara.Common;
using Qualara.GUI;
using LandaNor.Balloon;
using Garvanor.Elements.Bitmaps;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles.Quant;
using Garvanor.Tracks;
using Garvanor.Tracks.Quant;

namespace Garvanor.Elements.Tracks
{
    using Balloon = LandaNor.Balloon.Balloon;
    public class CoverageTrackLane : QuantTrackLane, IRepaintableBitmapLane
    {
        /// <summary>
        /// Full lane name from the coverage lane model, shown as the balloon message; null when no
        /// lane model is given.
        /// </summary>
        private readonly string FullName;

        public CoverageTrackLane(RectangleF rectInParent, IQuantLaneModel laneModel,
            QuantTrackModel trackModel, bool isGray)
            : base(rectInParent, laneModel, trackModel, isGray)
        {
            FullName = ((CoverageLaneModel)laneModel)?.FullName;
        }

        public override void Render(PaintEventArgs args)
        {
            PaintRequest e = (PaintRequest)args;
            Graphics g = e.Graphics;
            Rectangle completeRect = ScreenRect;
            Rectangle sr = ScreenRect.SafeRectV();

            CoverageTrack parent = Parent as CoverageTrack;
            // The key must match the TILE_ARGS key in CoverageTrack.RenderContents.
            TileRenderArgs tileRenderArgs = (TileRenderArgs)e["tA"];
            bool needBitmap = false;
            if (tileRenderArgs == null || !tileRenderArgs.AllTilesReady || tileRenderArgs.ChromosomeScale == null)
            {
                needBitmap = true;
                BitmapStack stack = this.BitmapStack;
                // A level of -1 leaves needBitmap true, so the placeholder is drawn later if tile
                // drawing goes ahead.
                int bitmapLevel = stack.GetLevelForBitmap(completeRect.Height);
                if (bitmapLevel != -1)
                {
                    BitmapInfo readyBitmap = stack.GetReadyBitmapAt(bitmapLevel);
                    if (readyBitmap != null && readyBitmap.IsReady)
                    {
                        needBitmap = false;
                        g.DrawImage(readyBitmap.Bitmap, completeRect);
                    }
                    else
                    {
                        // No cached image is ready for this level yet, so a placeholder narrowed
                        // by 2 pixels on each side is drawn.
                        needBitmap = false;
                        Rectangle constructionRect = completeRect;
                        constructionRect.Inflate(-2, 0);
                        g.FillConstructionRectangle(constructionRect);
                    }
                }
            }

            // Without a parent coverage track or usable tiles, only the highlight is drawn over
            // whatever the bitmap step drew.
            if (parent == null || tileRenderArgs == null ||
                tileRenderArgs.ChromosomeScale == null ||
                tileRenderArgs.TilesInRange == null)
            {
                this.RenderHighlight(g, sr);
                return;
            }

            NormScale globalScale = tileRenderArgs.ChromosomeScale;
            Interval pixRange = tileRenderArgs.PixRange;
            SmoothingPreserver sp = null;
            Brush backgroundBrush = null;
            Brush oddBrush = null;
            bool bgBrushDisposable = false;
            try
            {
                sp = g.TemporarilySwitchTo(System.Drawing.Drawing2D.SmoothingMode.HighSpeed);
                if (needBitmap)
                {
                    Rectangle constructionRect = completeRect;
                    constructionRect.Inflate(-2, 0);
                    g.FillConstructionRectangle(constructionRect);
                }

                backgroundBrush = BackBrush;
                if (backgroundBrush == null)
                {
                    backgroundBrush = new SolidBrush(BackgroundColor);
                    bgBrushDisposable = true;
                }

                oddBrush = new SolidBrush(QuantTrackLane.ODD_COLOR.LighterColor());
                // At least 1, so a lane 0 or 1 pixel wide still gets bars of nonzero width.
                int widthMinus1 = Math.Max(1, completeRect.Width - 1);
                foreach (var tileItem in tileRenderArgs.TilesInRange)
                {
                    int pixStart = tileItem.PixRange.Left;
                    int pixEnd = tileItem.PixRange.Right;
                    var tile = (CoverageTile)tileItem.Tile;
                    // Tiles are locked while being read, since a tile's readiness and lanes are
                    // checked and used within the same lock.
                    lock (tile.SyncRoot)
                    {
                        if (!tile.IsReady)
                        {
                            continue;
                        }

                        var cLane = (CoverageSubLane)tile.GetLane(LaneModel.LaneId);
                        if (cLane == null)
                        {
                            continue;
                        }
                        // For an inverted lane, bars are computed in a range starting at 0 and
                        // mirrored into place below.
                        Interval invertedPixRange = IsInverted ? new Interval(0, pixRange.Length - 1) : pixRange;
                        g.FillRectangle(backgroundBrush, new Rectangle(completeRect.X, pixStart, completeRect.Width - 1, pixEnd - pixStart + 1));
                        foreach (var bar in cLane.GetBars(parent.PixPerNuc, invertedPixRange,
                            tileRenderArgs.NucOffset, globalScale, widthMinus1))
                        {
                            // Mirrors a bar within the pixel range; with pixRange.Right 499, a bar
                            // starting at 10 with span 5 is drawn from 484.
                            int scaledStart = IsInverted ? pixRange.Right - bar.Start - bar.Span : bar.Start;
                            g.FillRectangle(oddBrush, completeRect.X, scaledStart, bar.Size, bar.Span);
                        }

                    } // end lock
                } // end for

                g.DrawRectangle(Pens.Gray, ScreenRect.SafeRectV());
            }
            finally
            {
                // BackBrush is not disposed here; only a brush created in this method is.
                if (backgroundBrush != null && bgBrushDisposable)
                {
                    backgroundBrush.Dispose();
                }

                if (sp != null)
                {
                    sp.Dispose();
                }

                if (oddBrush != null)
                {
                    oddBrush.Dispose();
                }
            }

            this.RenderHighlight(g, sr);
        }


        public override bool RenderBitmap(BitmapInfo bitmap)
        {
            if (Parent == null)
            {
                return false;
            }

            // Painting runs at below-normal priority on the calling thread.
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
            Bitmap bm = bitmap.Bitmap;
            var parent = ((CoverageTrackModel)((CoverageTrack)Parent).Model);
            // Paints the whole chromosome from the low-resolution bins, scaled by the track
            // model's chromosome sum and peak scales, in the even and odd lane colours.
            QuantUtils.PaintBmp(bm, LaneModel.LowResHeatMap.Bins,
                LaneModel.LowResHeatMap.BinSizeNucs, (int)parent.MapModel.Length,
                parent.ChromosomeSumScale, parent.ChromosomePeakScale,
                QuantTrackLane.EVEN_COLOR, QuantTrackLane.ODD_COLOR);
            return true;
        }

        public override Balloon CreateBalloon(Point mouseLocation, Balloon currentBalloon = null)
        {
            // Returns no balloon when the lane is not inside a track.
            if (!(Parent is Track track))
            {
                return null;
            }

            return BalloonExtensions.CreateMessageBalloon(mouseLocation, new MessageBalloonDto
            {
                Title = track.Name,
                Message = FullName
            }, currentBalloon);
        }

        public void DiscardBitmap()
        {
            // Disposes and forgets the stack; IsPainted is false until a stack exists again.
            bitmapStack?.Dispose();
            bitmapStack = null;
        }

        public bool IsPainted
        {
            get
            {
                return bitmapStack != null;
            }
        }
    } // end class CoverageTrackLane
}
