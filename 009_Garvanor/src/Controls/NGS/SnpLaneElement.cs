/*
 * Draws one fixed-width SNP lane inside a chromosome element and defines the data passed when a
 * SNP is clicked. The lane's SNP image is drawn off-screen into a single-layer bitmap through
 * GetBitmapConfig and RenderBitmap. Render then paints the background, copies that layer into the
 * screen rectangle once it is ready, outlines the lane, and marks it if its library matches a
 * parent chosen in the render options.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Db;
using Garvanor.Elements;
using Garvanor.Elements.Bitmaps;
using Garvanor.Elements.Tracks;
using Garvanor.Controls.Snp;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;

namespace Garvanor.Controls.NGS
{
    public class SnpLaneElement : BaseLaneElement
    {
        public const int MIN_WIDTH = 35;
        
        public const int BETWEEN_TRACKS = 3;

        public const int SLIDING_WINDOW_PEN_WIDTH = 15;

        /// <summary>
        /// Horizontal step from one lane to the next: 35 wide plus a 3 gap gives 38.
        /// </summary>
        public static int Pitch { get { return MIN_WIDTH + BETWEEN_TRACKS; } }

        public override int LaneWidth { get { return MIN_WIDTH; } }

        /// <summary>
        /// Alpha 100 out of 255 makes a partly transparent white.
        /// </summary>
        public static readonly Color HIGHLIGHT_COLOR = Color.FromArgb(100, Color.White);
        public static readonly Pen PenHighlight = new Pen(HIGHLIGHT_COLOR);
        
        public Color BackgroundColor
        {
            get
            {
                // The lane model's color wins, and white is used when none is set.
                if (LaneModel.BackgroundColor.HasValue)
                {
                    return LaneModel.BackgroundColor.Value;
                }

                return Color.White;
            }
        }

        public SnpLaneElement(SnpChromLaneModel laneModel, int y, SnpChromElement par) : base(par, laneModel)
        {
            X = 0;
            Y = y;
        }

        public override BitmapConfig GetBitmapConfig()
        {
            // The layer is as wide as the lane and as tall as its screen rectangle, so Render
            // draws it into ScreenRect at the same size.
            return new BitmapConfig
            {
                NumLayers = 1,
                BitmapHeight = ScreenRect.Height,
                BitmapWidth = MIN_WIDTH,
                FallThrough = true,
                ScaleFactor = 1,
                Name = "SnpLaneElement",
            };
        }

        public override bool RenderBitmap(BitmapInfo bmpInfo)
        {
            // A NaN result from the SNP renderer counts as a failed render, and any other value
            // counts as success.
            return !float.IsNaN(SnpRenderUtils.CalcAndRenderSnps(LaneModel, bmpInfo.Bitmap, Parent.SnpRenderOptions, 10));
        }

        public bool Render(PaintEventArgs e)
        {
            bool retVal;
            Graphics gr = e.Graphics;
            Rectangle screenRect = ScreenRect;
                
            using(var brush = new SolidBrush(BackgroundColor))
            {
                gr.FillRectangle(brush, screenRect);
            }

            BitmapInfo bitmapInfo = BitmapStack.GetBitmapAt(0);
            // Until layer 0 exists and is ready, a construction pattern fills the lane and false
            // tells the caller the lane is not finished.
            if (bitmapInfo == null || !bitmapInfo.IsReady)
            {
                gr.FillConstructionRectangle(screenRect);
                retVal = false;
            }
            else
            {
                gr.DrawImage(bitmapInfo.Bitmap, screenRect);
                retVal = true;
            }
            // The gray border is drawn in both cases, after the image so it stays on top.
            gr.DrawRectangle(Pens.Gray, screenRect);

            bool matchesParent1 = false;
            bool matchesParent2 = false;

            SnpRenderOptions options = Parent.SnpRenderOptions;
            if (options != null)
            {
                // Without render options, neither flag is set and no marker is drawn.
                matchesParent1 = options.Parent1Id.HasValue && (options.Parent1Id.Value == DnaLibId);
                matchesParent2 = options.Parent2Id.HasValue && (options.Parent2Id.Value == DnaLibId);
            }
            if (matchesParent1 || matchesParent2)
            {
                // A small downward-pointing triangle sits on the top edge; with X=0 and Width=35
                // its points are (17,y-8), (25,y-8) and (21,y).
                Point[] points = new[]
                {
                    new Point(screenRect.X + screenRect.Width / 2, screenRect.Y - 8),
                    new Point(screenRect.X + 8 + screenRect.Width / 2, screenRect.Y - 8),
                    new Point(screenRect.X + 4 + screenRect.Width / 2, screenRect.Y),
                };
                // Blue marks the first parent and red the second, and blue is used if both ids
                // match.
                gr.FillPolygon(matchesParent1 ? Brushes.Blue : Brushes.Red, points);
            }

            return retVal;
        }
    }

    /// <summary>
    /// The constructor sets only the position and lane id, so the offset fields stay zero until the
    /// caller assigns them.
    /// </summary>
    public class SnpClickedEventArgs : EventArgs
    {
        public int NucPos;
        public readonly NumId LaneId;
        
        public int OffsetX;
        public int OffsetIncrement;

        public SnpClickedEventArgs(int nucPos, NumId laneId)
        {
            NucPos = nucPos;
            LaneId = laneId;
        }
    }
}
