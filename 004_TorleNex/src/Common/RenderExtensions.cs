/*
 * Draws the translucent selection rectangle used for a shift-drag zoom: a fill plus a gradient
 * outline.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace TorleNex.Common
{
    public static class RenderExtensions
    {
        /// <summary>
        /// Alpha 100 of 255 keeps the content under the selection visible.
        /// </summary>
        public static readonly Color SHIFT_ZOOM_COLOR = Color.FromArgb(100, 0, 150, 200);

        public static void RenderShiftSelectionRectangle(this Graphics g, Rectangle rect, Brush fillBrush = null)
        {
            var ownedBrush = false;
            // With no brush given, a default one is created here and disposed in the finally
            // block; a caller's brush is never disposed.
            if (fillBrush == null)
            {
                fillBrush = new SolidBrush(SHIFT_ZOOM_COLOR);
                ownedBrush = true;
            }

            try
            {
                g.FillRectangle(fillBrush, rect);
                // Vertical gradient from cyan at the top to dark blue at the bottom, spanning one
                // pixel beyond the rectangle so both edge colours are reached.
                using (var pen = new Pen(new LinearGradientBrush(
                    new Point(0, rect.Y - 1), new Point(0, rect.Bottom + 1), Color.Cyan, Color.DarkBlue)))
                    g.DrawRectangle(pen, rect);
            }
            finally
            {
                if (ownedBrush)
                    fillBrush.Dispose();
            }
        }

    }
}
