/*
 * Holds the input for one BuildTriangles call: either a rectangle array or, when Rects is null, a
 * point array with Radius. It also carries the StartIndex/Count slice, the culling bounds and the
 * fill and outline flags. A RectWorker signals CompleteLatch when its slice is done; the
 * single-thread path passes null.
 */
using System.Drawing;
using System.Threading;

namespace TorleNex.GraphicsDX;

internal struct RectWorkerArgs
{
    public readonly Rectangle[] Rects;
    public readonly Point[] Points;
    public readonly int Radius;
    public readonly CountdownEvent CompleteLatch;
    public readonly bool ScissorTest;
    public readonly float Width;
    public readonly float Height;
    public readonly int StartIndex;
    public readonly int Count;
    public readonly bool Fill;
    public readonly bool Outline;

    public RectWorkerArgs(Rectangle[] rects, Point[] points, int radius, int startIndex, int count, CountdownEvent completeLatch, bool scissorTest, float width, float height, bool fill, bool outline)
    {
        this.Rects = rects;
        this.Points = points;
        Radius = radius;
        this.StartIndex = startIndex;
        this.Count = count;
        this.CompleteLatch = completeLatch;
        this.ScissorTest = scissorTest;
        this.Width = width;
        this.Height = height;
        this.Fill = fill;
        this.Outline = outline;
    }
}
