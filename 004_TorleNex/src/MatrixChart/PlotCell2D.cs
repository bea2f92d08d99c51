/*
 * A plot cell with an X and a Y PlotAxis, mapping between model coordinates and pixels inside a
 * screen rectangle. Each axis scales by width or height divided by its Length, truncates to whole
 * pixels where needed, and counts from the far edge when its Invert flag is set. SetInverted is
 * the only member here that changes the axes and clears the cached bitmap.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using Qualara.Statistics.Clustering;
using JetBrains.Annotations;

namespace TorleNex.MatrixChart
{
    /// <summary>
    /// The axes are replaced whole, since PlotAxis is a read-only struct.
    /// </summary>
    public class PlotCell2D : PlotCell, IInvertiblePlotCell
    {
        [PublicAPI]
        public PlotAxis XAxis { get; set; }

        [PublicAPI]
        public PlotAxis YAxis { get; set; }

        /// <summary>
        /// Flips only the axes whose flag differs, and clears the cached bitmap once if either one
        /// changed.
        /// </summary>
        public void SetInverted(bool invertX, bool invertY)
        {
            bool changed = false;
            if (invertX != XAxis.Invert)
            {
                XAxis = XAxis.Flip();
                changed = true;
            }

            if (invertY != YAxis.Invert)
            {
                YAxis = YAxis.Flip();
                changed = true;
            }

            if (changed)
            {
                ClearBitmap();
            }
        }

        public bool InvertX => XAxis.Invert;
        public bool InvertY => YAxis.Invert;

        #region Model to Screen conversion

        /// <returns>The screen coordinate given the spcified model point.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point ModelToScreen(double x, double y, Rectangle screenRect)
        {
            // With the default 0..1 base-pair axis, Length is 2; on a 100-pixel width, x = 0.5
            // gives 25 and x = 1 gives 50. The int cast truncates toward zero.
            int xPixDist = (int)((x - XAxis.MinValue) * screenRect.Width / XAxis.Length);
            int yPixDist = (int)((y - YAxis.MinValue) * screenRect.Height / YAxis.Length);
            // When inverted, the pixel is measured back from Right, which is one past the last
            // pixel inside.
            return new Point(XAxis.Invert ? screenRect.Right - xPixDist : xPixDist + screenRect.Left,
                YAxis.Invert ? screenRect.Bottom - yPixDist : yPixDist + screenRect.Top);
        }

        /// <returns>The screen coordinate given the spcified model point (floating point precision).</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PointF ModelToScreenF(double x, double y, Rectangle screenRect)
        {
            // Same mapping as ModelToScreen, but without truncation.
            float xPixDist = (float)((x - XAxis.MinValue) * screenRect.Width / XAxis.Length);
            float yPixDist = (float)((y - YAxis.MinValue) * screenRect.Height / YAxis.Length);
            return new PointF(XAxis.Invert ? screenRect.Right - xPixDist : xPixDist + screenRect.Left,
                YAxis.Invert ? screenRect.Bottom - yPixDist : yPixDist + screenRect.Top);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int ModelToScreenX(double x, int left, int width)
        {
            var xDist = (int)((x - XAxis.MinValue) * width / XAxis.Length);
            if (XAxis.Invert)
            {
                // Unlike ModelToScreen, the inverted distance is taken from the last pixel inside,
                // left + width - 1, so distance 0 stays in the rectangle.
                return left + width - 1 - xDist;
            }

            return xDist + left;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int ModelToScreenY(double y, int top, int height)
        {
            // Truncated to whole pixels like the X mapping.
            int yDist = (int)((y - YAxis.MinValue) * height / YAxis.Length);


            if (YAxis.Invert)
            {
                return top + height - 1 - yDist;
            }
            return yDist + top;
        }

        /// <returns>The model coordinate give the specified screen coordinate.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PlotPoint ScreenToModel(int x, int y, Rectangle screenRect)
        {
            // Pixel offset times model units per pixel; 50 pixels on a 100-pixel width with Length
            // 2 gives 1.
            double xDist = (x - screenRect.Left) * XAxis.Length / screenRect.Width;
            double yDist = (y - screenRect.Top) * YAxis.Length / screenRect.Height;

            // Inverted axes count down from MaxValue; others count up from MinValue.
            return new PlotPoint(XAxis.Invert ? XAxis.MaxValue - xDist : xDist + XAxis.MinValue,
                YAxis.Invert ? YAxis.MaxValue - yDist : yDist + YAxis.MinValue);
        }

        #endregion

        public PlotCell2D()
        {
            // The base-pair flag makes a 0 to 1 range span Length 2.
            XAxis = new PlotAxis(0, 1, true, false);
            YAxis = new PlotAxis(0, 1, true, false);
        }
    }
}
