using System;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI
{
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// Fills a rectangle whose end on the side <paramref name="pointTo"/> is an arrow head
        /// <paramref name="arrowWidth"/> pixels long (at most the rectangle's length that way),
        /// outlined with the pen when one is given. Any other side than Left, Right, Top or Bottom
        /// gives a plain rectangle.
        /// </summary>
        public static void FillArrowRectangle(this Graphics g, Pen pen, Brush brush, Rectangle rect, int arrowWidth, DockStyle pointTo)
        {
            int l = rect.Left, t = rect.Top, r = rect.Right - 1, b = rect.Bottom - 1;
            int cx = (l + r) / 2, cy = (t + b) / 2;
            bool across = pointTo == DockStyle.Left || pointTo == DockStyle.Right;
            int a = Math.Max(0, Math.Min(arrowWidth, across ? r - l : b - t));
            Point[] points;
            switch (pointTo)
            {
                case DockStyle.Right:
                    points = new[] { new Point(l, t), new Point(r - a, t), new Point(r, cy), new Point(r - a, b), new Point(l, b) };
                    break;
                case DockStyle.Left:
                    points = new[] { new Point(r, t), new Point(l + a, t), new Point(l, cy), new Point(l + a, b), new Point(r, b) };
                    break;
                case DockStyle.Bottom:
                    points = new[] { new Point(l, t), new Point(r, t), new Point(r, b - a), new Point(cx, b), new Point(l, b - a) };
                    break;
                case DockStyle.Top:
                    points = new[] { new Point(l, b), new Point(r, b), new Point(r, t + a), new Point(cx, t), new Point(l, t + a) };
                    break;
                default:
                    points = new[] { new Point(l, t), new Point(r, t), new Point(r, b), new Point(l, b) };
                    break;
            }

            g.FillPolygon(brush, points);
            if (pen != null) g.DrawPolygon(pen, points);
        }

        /// <summary>
        /// A horizontal arrow rectangle: the head points right when <paramref name="isDir"/>, else left.
        /// </summary>
        public static void FillArrowRectangle(this Graphics g, Pen pen, Brush brush, Rectangle rect, int arrowWidth, bool isDir)
        {
            g.FillArrowRectangle(pen, brush, rect, arrowWidth, isDir ? DockStyle.Right : DockStyle.Left);
        }
    }
}
