/*
 * Holds a polygon as a GDI+ path with winding fill, built once from its points, for repeated
 * filling, outlining, hit-testing and bounds queries.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorleNex.GraphicsDX
{
    public class PolygonDXGdi : IPolygonDX
    {
        internal readonly GraphicsPath Path;

        public PolygonDXGdi(Point[] points)
        {
            Path = new GraphicsPath(FillMode.Winding);
            Path.AddPolygon(points);
        }

        public bool ContainsPoint(Point p)
        {
            return Path.IsVisible(p);
        }

        public RectangleF Bounds => Path.GetBounds();

        public void Dispose()
        {
            Path.Dispose();
        }
    }
}
