using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garvanor.Elements.Bitmaps;
using Garvanor.Elements.Tiles;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;
using NorveRel.CommonModels;
using Qualara.Common;
using Qualara.GUI;

namespace Garvanor.Elements.Tracks
{
    /// <summary>
    /// One genotype's lane of a SNP track. Zoomed out it shows the lane's low-resolution SNP
    /// bitmap, which the SNP controller paints; a lane whose bitmap is not ready asks the track
    /// to have it painted first. Zoomed in past the low-resolution bins it draws the SNPs of the
    /// loaded tiles, one coloured strip a pixel row.
    /// </summary>
    public class SnpTrackLane : BitmapTrackLane
    {
        /// <summary>The strip colours, in the order of SnpPixelStrip's flags.</summary>
        private static readonly Brush[] STRIP_BRUSHES = { Brushes.Red, Brushes.Blue, Brushes.Green, Brushes.Gray };

        public SnpChromLaneModel LaneModel { get; }

        public GenotypeLabelElement LabelElement { get; set; }

        public override object LaneKey => LaneModel;

        public SnpTrackLane(RectangleF rectInParent, SnpChromLaneModel laneModel, bool isGray)
            : base(rectInParent, isGray)
        {
            LaneModel = laneModel;
            Name = laneModel.Name;
        }

        /// <summary>
        /// True once a tile spans more pixels than it has low-resolution bins, so that the bitmap
        /// has no more detail to show and the tiles' own SNPs are drawn instead.
        /// </summary>
        internal static bool CanDrawSingleSnps(SnpTrack track)
        {
            var model = track.Model as SnpTrackModel;
            if (model?.TileProvider == null)
                return false;
            var tileSize = model.TileProvider.TileSize;
            var pixPerTile = Math.Abs(track.FromModelToScreenYd(tileSize) - track.FromModelToScreenYd(0));
            return pixPerTile >= (double)tileSize / Snps.SNP_BIN_SIZE;
        }

        public override BitmapConfig GetBitmapConfig()
        {
            return new BitmapConfig(1, Math.Max(1, (int)Width), true, GetInitialBitmapHeight(), "SnpTrackLane");
        }

        /// <summary>Paints the lane's low-resolution SNPs with the track's colouring.</summary>
        public override bool RenderBitmap(BitmapInfo bmp)
        {
            var options = (Parent as SnpTrack)?.SnpRenderOptions;
            if (options == null || LaneModel.LowResChunks == null)
                return false;
            return !float.IsNaN(SnpRenderUtils.CalcAndRenderSnps(LaneModel, bmp.Bitmap, options, 0));
        }

        public override void Render(PaintEventArgs e)
        {
            var g = e.Graphics;
            var sr = ScreenRect;
            var request = e as PaintRequest;
            var tileArgs = request?["tA"] as TileRenderArgs;
            if (tileArgs != null && tileArgs.AllTilesReady && Parent is Track track)
            {
                using (var back = new SolidBrush(BackgroundColor))
                    g.FillRectangle(back, sr);
                RenderTileSnps(g, sr, tileArgs, track);
            }
            else if (!PrepareAndRenderBitmap(g, sr) && request != null)
            {
                // Lanes still unpainted are named in the request, and the track has the
                // controller paint them first.
                if (!(request[SnpTrack.LANES_TO_RENDER] is HashSet<Qualara.Db.NumId> toRender))
                    request[SnpTrack.LANES_TO_RENDER] = toRender = new HashSet<Qualara.Db.NumId>();
                toRender.Add(LaneModel.DnaLibId);
            }
            if (IsSelected)
                g.DrawRectangle(Pens.YellowGreen, sr.SafeRectV());
            RenderHighlight(g, sr.SafeRectV());
        }

        private void RenderTileSnps(Graphics g, Rectangle sr, TileRenderArgs tileArgs, Track track)
        {
            foreach (var tile in tileArgs.ReadyTilesInRange.Select(t => t.Tile).OfType<SnpTrackTile>())
            {
                var snps = (tile.GetLane(LaneModel.DnaLibId) as SnpTileLane)?.GetSnps(tile.NucRange);
                if (snps == null)
                    continue;
                foreach (var strip in SnpRenderUtils.GetSnpPixelStrips(snps, nuc => track.FromModelToScreenY(nuc)))
                {
                    if (strip.Pos < sr.Top || strip.Pos > sr.Bottom)
                        continue;
                    var colours = Enumerable.Range(0, STRIP_BRUSHES.Length).Where(i => strip.Colors[i]).ToList();
                    if (colours.Count == 0)
                        continue;
                    // The colours present share the lane's width.
                    var width = (float)sr.Width / colours.Count;
                    for (var i = 0; i < colours.Count; i++)
                        g.FillRectangle(STRIP_BRUSHES[colours[i]], sr.Left + i * width, strip.Pos, width, 1);
                }
            }
        }

        public void Invert()
        {
            InvertElements();
        }

        /// <summary>Stops the lane's pending renders and frees its bitmaps.</summary>
        public override void Dispose()
        {
            CancelBitmapRendering();
            DiscardBitmap();
            base.Dispose();
        }

        public void DiscardBitmap()
        {
            bitmapStack?.Dispose();
            bitmapStack = null;
        }
    }
}
