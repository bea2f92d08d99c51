using System.Drawing;

namespace Qualara.GUI
{
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// Like DrawFilledRectangle, but the outline stays inside the rectangle: DrawRectangle
        /// covers one pixel more each way, so it is drawn one pixel smaller.
        /// </summary>
        public static void DrawFilledExactRectangle(this Graphics g, Pen pen, Brush brush, Rectangle rect)
        {
            if (brush != null)
                g.FillRectangle(brush, rect);
            if (pen != null && rect.Width > 0 && rect.Height > 0)
                g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
        }
    }
}
