using System.Drawing;

namespace Qualara.GUI
{
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// Draws the line as given, or with x and y swapped when <paramref name="swapXY"/> is set,
        /// so one drawing serves both orientations.
        /// </summary>
        public static void DrawLine(this Graphics g, Pen pen, int x1, int y1, int x2, int y2, bool swapXY)
        {
            if (swapXY) g.DrawLine(pen, y1, x1, y2, x2);
            else g.DrawLine(pen, x1, y1, x2, y2);
        }

        /// <summary>
        /// Fills the rectangle as given, or with x and y (and width and height) swapped when
        /// <paramref name="swapXY"/> is set.
        /// </summary>
        public static void FillRectangle(this Graphics g, Brush brush, int x, int y, int width, int height, bool swapXY)
        {
            if (swapXY) g.FillRectangle(brush, y, x, height, width);
            else g.FillRectangle(brush, x, y, width, height);
        }

        /// <summary>
        /// Outlines the rectangle as given, or with x and y (and width and height) swapped when
        /// <paramref name="swapXY"/> is set.
        /// </summary>
        public static void DrawRectangle(this Graphics g, Pen pen, int x, int y, int width, int height, bool swapXY)
        {
            if (swapXY) g.DrawRectangle(pen, y, x, height, width);
            else g.DrawRectangle(pen, x, y, width, height);
        }
    }
}
