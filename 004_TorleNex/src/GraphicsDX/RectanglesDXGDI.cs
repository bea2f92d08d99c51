/*
 * Holds the rectangles that the GDI+ FillRectangles loops over: either a caller's array, kept by
 * reference with a count, or squares built around points.
 */
using System.Drawing;

namespace TorleNex.GraphicsDX
{
    struct RectanglesDXGDI : IRectanglesDX
    {
        internal readonly Rectangle[] Rectangles;
        internal readonly int Count;

        public RectanglesDXGDI(Rectangle[] rectangles, int count)
        {
            Rectangles = rectangles;
            // A negative count means the whole array, and a null array then gives 0.
            Count = count >= 0 ? count : rectangles != null ? rectangles.Length : 0;
        }

        public RectanglesDXGDI(Point[] points, int radius)
        {
            Count = points.Length;
            Rectangles = new Rectangle[Count];
            // Example: radius 5 gives halfRadius 2, so the point (10, 10) becomes a 5 by 5 square
            // starting at (8, 8).
            int halfRadius = radius / 2;
            for (int i = 0; i < Count; i++)
            {
                Point p = points[i];
                Rectangles[i] = new Rectangle(p.X - halfRadius, p.Y - halfRadius, radius, radius);
            }
        }

        public void Dispose()
        {

        }
    }
}
