/*
 * Wraps Direct2D resources built from plain data so that they can be rebuilt when the window
 * render target changes. Prepared2DXData records the target, its window handle and its factory
 * pointer. Each subclass keeps its source data (pixel bytes, font and text, polygon points,
 * rectangles or points) and builds its device object in ResetData. Callers pass the current target
 * to CheckTarget before use, and a changed handle or factory makes the wrapper record the new
 * target and rebuild. Rectangles2DX turns rectangles or points into triangle meshes and outline
 * geometry, and sends large inputs to a worker pool.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
using Bitmap = SharpDX.Direct2D1.Bitmap;
using Factory = SharpDX.Direct2D1.Factory;
using Font = System.Drawing.Font;
using FontStyle = SharpDX.DirectWrite.FontStyle;
using Image = System.Drawing.Image;
using PixelFormat = SharpDX.Direct2D1.PixelFormat;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace TorleNex.GraphicsDX;

public abstract class Prepared2DXData : IDisposable
{
    /// <summary>
    /// Handle and factory pointer captured by SetNewTarget; CheckTarget compares them against the
    /// target it is given.
    /// </summary>
    protected IntPtr targetHwnd;
    protected IntPtr factory2DHwnd;
    protected Factory factory2D;

    protected RenderTarget currentTarget { get; set; }

    /// <summary>
    /// The base constructor only records the target. Each subclass calls ResetData at the end of
    /// its own constructor, after the fields that ResetData reads have been set.
    /// </summary>
    public Prepared2DXData(RenderTarget target) => SetNewTarget(target);

    private void SetNewTarget(RenderTarget target)
    {
        currentTarget = target;
        targetHwnd = ((target as WindowRenderTarget)?.Hwnd) ?? System.IntPtr.Zero;
        factory2D = target.Factory;
        factory2DHwnd = target.Factory.NativePointer;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void CheckTarget(RenderTarget target)
    {
        WindowRenderTarget window = target as WindowRenderTarget;
        // Only window render targets are checked; any other target leaves the cached resources as
        // they are.
        if (window == null)
            return;

        if (window.Hwnd != targetHwnd ||
            factory2DHwnd != target.Factory.NativePointer)
        {
            // The new target has to be recorded before ResetData, because every ResetData builds
            // against currentTarget.
            SetNewTarget(target);
            ResetData();
        }
    }

    protected abstract void ResetData();

    public abstract void Dispose();
}

public class Bitmap2DX : Prepared2DXData, IBitmapDX2D
{
    /// <summary>
    /// The source pixels are kept so that ResetData can rebuild the bitmap for a new target.
    /// </summary>
    private byte[] RGBADataSource;
    private int stride;

    public Bitmap Bitmap { get; private set; }

    public int Width { get; private set; }

    public int Height { get; private set; }

    internal Bitmap2DX(RenderTarget target, System.Drawing.Image image) : base(target)
    {
        RGBADataSource = ImageToRGBAData(image, out stride);
        Width = image.Width;
        Height = image.Height;
        ResetData();
    }

    /// <summary>
    /// The given array is kept as the rebuild source, and stride stays 0 on this path.
    /// </summary>
    internal Bitmap2DX(RenderTarget target, byte[] RGBAData, int width, int height) : base(target)
    {
        RGBADataSource = RGBAData;
        Width = width;
        Height = height;
        ResetData();
    }

    public static Bitmap WindowsImageToBitmap(RenderTarget target, System.Drawing.Image image)
    {
        byte[] RGBAData = ImageToRGBAData(image, out int stride);

        return BitmapFromRGBAData(target, RGBAData, stride, image.Width, image.Height);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static byte[] ImageToRGBAData(System.Drawing.Image image, out int stride)
    {
        // An image that is not already a System.Drawing.Bitmap is drawn into a temporary Bitmap,
        // which the finally block disposes.
        bool disposeBitmap = false;
        System.Drawing.Bitmap bitmap = image as System.Drawing.Bitmap;
        BitmapData bitmapData = null;

        if (bitmap == null)
        {
            bitmap = new System.Drawing.Bitmap(image);
            disposeBitmap = true;
        }

        try
        {
            int bitsPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat);
            int bytesPerPixel = bitsPerPixel / 8;

            // Only 4 bytes per pixel are accepted; a 24 bpp image gives 3 and throws before
            // LockBits is called.
            if (bytesPerPixel != 4)
                throw new ArgumentException("Unsupported bit depth: " + bitsPerPixel + "; only 32 bpp is supported.");

            var rectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadOnly, bitmap.PixelFormat);

            // The copy is Width*Height*4 bytes read from Scan0 onward; for example, 10 x 5 pixels
            // gives 200 bytes.
            var data = new byte[bitmap.Width * bitmap.Height * bytesPerPixel];
            System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, data, 0, data.Length);

            stride = bitmapData.Stride;

            return data;
        }
        finally
        {
            // Unlocking also runs when a later step throws, but only if LockBits succeeded.
            if (bitmapData != null)
                bitmap.UnlockBits(bitmapData);

            if (disposeBitmap)
                bitmap.Dispose();
        }
    }

    private static Bitmap BitmapFromRGBAData(RenderTarget target, byte[] source, int stride, int width, int height)
    {
        using (DataStream stream = new DataStream(source.Length, true, true))
        {
            stream.WriteRange(source, 0, source.Length);
            // Position is reset to 0 after writing so that the Bitmap reads from the first byte.
            stream.Position = 0;

            BitmapProperties bmp = new BitmapProperties(new PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied));
            // Each row is read as width*4 bytes in the B8G8R8A8 layout with premultiplied alpha;
            // for example, 10 pixels wide gives a 40-byte pitch.
            return new Bitmap(target, new Size2(width, height), stream, width * 4, bmp);
        }
    }

    public static Bitmap ImageToBitmap2D(RenderTarget target, System.Drawing.Image image)
    {
        byte[] RGBAData = ImageToRGBAData(image, out int stride);
        return BitmapFromRGBAData(target, RGBAData, stride, image.Width, image.Height);
    }

    protected override void ResetData()
    {
        // The bitmap built for the previous target is released before the new one is built; during
        // construction Bitmap is still null.
        Bitmap?.Dispose();
        Bitmap = BitmapFromRGBAData(currentTarget, RGBADataSource, stride, Width, Height);
    }

    public override void Dispose() => Bitmap?.Dispose();
}

public class Text2DX : Prepared2DXData, ITextDX
{
    /// <summary>
    /// The font, text and DirectWrite factory are kept so that ResetData can rebuild the layout for
    /// a new target.
    /// </summary>
    private readonly Font fontSource;
    private readonly string textSource;
    private readonly SharpDX.DirectWrite.Factory factoryText;

    public TextLayout TextLayout { get; private set; }

    public Text2DX(RenderTarget target, SharpDX.DirectWrite.Factory factoryText, Font font, string text) : base(target)
    {
        this.factoryText = factoryText;
        fontSource = font;
        textSource = text;
        ResetData();
    }

    /// <summary>
    /// The size comes from the layout metrics, so it reflects the wrapping to the target's pixel
    /// size done at the last ResetData.
    /// </summary>
    public SizeF GetSize() => new SizeF(TextLayout.Metrics.Width, TextLayout.Metrics.Height);

    public static TextFormat FontToTextFormat(SharpDX.DirectWrite.Factory factoryText, Font font)
    {
        // Only the Bold and Italic style flags reach the format; OriginalFontName is used in place
        // of Name when it is set, and font.Size is passed unconverted.
        return new TextFormat(
            factoryText,
            (font.OriginalFontName ?? font.Name), // fontfamily
            (font.Style.HasFlag(System.Drawing.FontStyle.Bold)) ? FontWeight.Bold : FontWeight.Regular, // fontweight
            (font.Style.HasFlag(System.Drawing.FontStyle.Italic)) ? FontStyle.Italic : FontStyle.Normal, // fontstyle
            font.Size // fontsize
            );
    }

    protected override void ResetData()
    {
        TextLayout?.Dispose();

        // The TextFormat only serves to build the layout and is disposed afterwards. The layout's
        // maximum box is the target's pixel size, so line wrapping follows the target width.
        using (TextFormat tformat = FontToTextFormat(factoryText, fontSource))
            TextLayout = new TextLayout(factoryText, textSource, tformat,
                currentTarget.PixelSize.Width, currentTarget.PixelSize.Height);
    }

    public override void Dispose() => TextLayout?.Dispose();

    public string Text => textSource;

    public System.Drawing.Font Font => fontSource;
}

public class PolygonDX2D : Prepared2DXData, IPolygonDX
{
    private readonly Point[] points;

    internal PathGeometry Geometry;

    public PolygonDX2D(RenderTarget target, Point[] points) : base(target)
    {
        this.points = points;
        ResetData();
    }

    /// <summary>
    /// Tests the point against the filled interior of the path geometry, using the point's integer
    /// coordinates.
    /// </summary>
    public bool ContainsPoint(System.Drawing.Point p) => Geometry.FillContainsPoint(new RawPoint(p.X, p.Y));

    public System.Drawing.RectangleF Bounds
    {
        // Converts the geometry's left, top, right and bottom bounds into a RectangleF.
        get { RawRectangleF bounds = Geometry.GetBounds(); return System.Drawing.RectangleF.FromLTRB(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom); }
    }

    protected override void ResetData()
    {
        Geometry?.Dispose();
        // The geometry is rebuilt from the stored points for the current target.
        Geometry = GraphicsDX2D.CreateGeometry(currentTarget, points);
    }

    public override void Dispose()
    {
        Geometry?.Dispose();
        // Cleared so that a second Dispose or a later ResetData skips the disposed geometry.
        Geometry = null;
    }
}

public class Rectangles2DX : Prepared2DXData, IRectanglesDX
{
    /// <summary>
    /// Inputs of at most this many rectangles or points are built on the calling thread; larger
    /// inputs go to the worker pool.
    /// </summary>
    public const int SMALL_RECT_COUNT = 10000;

    /// <summary>
    /// Each segment is one worker's output; the single-thread path holds at most one segment of
    /// each kind.
    /// </summary>
    private readonly System.Collections.Generic.IList<Triangle[]> triangleSegments;
    private readonly System.Collections.Generic.IList<Rectangle[]> rectangleSegments;

    public Mesh MeshData { get; private set; }

    public PathGeometry GeometryData { get; private set; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal Rectangles2DX(RenderTarget target, Rectangle[] rects,
        int rectsCount, bool scissorTest, RectWorkerPool workerPool, bool fill, bool outline) : base(target)
    {
        // Culling bounds come from the target's Size. It can be read here because the base
        // constructor has already recorded the target.
        float width = currentTarget.Size.Width;
        float height = currentTarget.Size.Height;

        if (rectsCount <= SMALL_RECT_COUNT)
        {
            // One args value covers the whole range 0..rectsCount and has no latch, because no
            // worker takes part.
            var result = BuildTriangles(new RectWorkerArgs(rects, null, 0, 0, rectsCount, null, scissorTest, width, height, fill, outline));

            if(result.Triangles != null)
                triangleSegments = new Triangle[][] { result.Triangles };
            if(result.Rectangles != null)
                rectangleSegments = new Rectangle[][] { result.Rectangles };
        }
        else
        {
            var results = workerPool.BuildTriangles(rects, rectsCount, scissorTest, width, height, fill, outline);
            triangleSegments = new System.Collections.Generic.List<Triangle[]>(results.Count);
            rectangleSegments = new System.Collections.Generic.List<Rectangle[]>(results.Count);
            // Null or empty arrays from the workers are skipped, so ResetData receives only
            // non-empty segments.
            foreach (var result in results)
            {
                if(result.Rectangles != null && result.Rectangles.Length > 0)
                    rectangleSegments.Add(result.Rectangles);
                if(result.Triangles != null && result.Triangles.Length > 0)
                    triangleSegments.Add(result.Triangles);
            }
        }

        ResetData();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal Rectangles2DX(RenderTarget target, Point[] points,
        int radius, bool scissorTest, RectWorkerPool workerPool) : base(target)
    {
        float width = currentTarget.Size.Width;
        float height = currentTarget.Size.Height;

        if (points.Length <= SMALL_RECT_COUNT)
        {
            // Points become filled squares only; no outline is ever produced for points.
            var result = BuildTriangles(new RectWorkerArgs(null, points, radius, 0, points.Length, null, scissorTest, width, height, true, false));

            if (result.Triangles != null)
                triangleSegments = new Triangle[][] { result.Triangles };
            if (result.Rectangles != null)
                rectangleSegments = new Rectangle[][] { result.Rectangles };
        }
        else
        {
            var results = workerPool.BuildTriangles(points, radius, scissorTest, width, height);
            triangleSegments = new System.Collections.Generic.List<Triangle[]>(results.Count);
            foreach (var result in results)
            {
                if (result.Triangles != null && result.Triangles.Length > 0)
                    triangleSegments.Add(result.Triangles);
            }

            // A null rectangleSegments makes ResetData build no outline geometry.
            rectangleSegments = null;
        }

        ResetData();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static BuildTrianglesResult BuildTriangles(RectWorkerArgs args)
    {
        Triangle[] triangleResult = null;
        Rectangle[] rectangleResult = null;

        int index = 0;
        int added = 0;
        Rectangle[] rects = args.Rects;
        float width = args.Width;
        float height = args.Height;
        bool scissorTest = args.ScissorTest;
        bool outline = args.Outline;
        // Exclusive end of this call's slice; for example, StartIndex 20 and Count 10 cover
        // indices 20 to 29.
        int maxIndexInc = args.StartIndex + args.Count;

        if (args.Rects != null)
        {
            if (args.Fill)
            {
                // Sized for two triangles per rectangle; any culled rectangles leave an unused
                // tail that the resize below trims.
                triangleResult = new Triangle[args.Count * 2];

                // Outlines keep only their own culled copy when culling can drop items; otherwise
                // this worker's slice is copied below.
                if (args.Outline && args.ScissorTest)
                    rectangleResult = new Rectangle[args.Count];

                for (int i = args.StartIndex; i < maxIndexInc; i++)
                {
                    Rectangle rect = args.Rects[i];

                    // The scissor test drops rectangles that lie wholly outside 0..width by
                    // 0..height. With width 800, a rect with Left 900 is dropped, while one whose
                    // Right is exactly 0 is kept.
                    if (scissorTest && (rect.Left > width || rect.Top > height || rect.Right < 0 || rect.Bottom < 0))
                        continue;

                    if (rectangleResult != null)
                        rectangleResult[added++] = rect;

                    // The two triangles split the rectangle along its top-right to bottom-left
                    // diagonal.
                    triangleResult[index++] = new Triangle()
                    {
                        Point1 = new RawVector2(rect.Left, rect.Top),
                        Point2 = new RawVector2(rect.Right, rect.Top),
                        Point3 = new RawVector2(rect.Left, rect.Bottom)
                    };

                    triangleResult[index++] = new Triangle()
                    {
                        Point1 = new RawVector2(rect.Right, rect.Top),
                        Point2 = new RawVector2(rect.Left, rect.Bottom),
                        Point3 = new RawVector2(rect.Right, rect.Bottom)
                    };
                }

                // Shrinks only when something was culled; with no culling, added equals Count and
                // both arrays are already full.
                if (index < triangleResult.Length)
                {
                    Array.Resize(ref triangleResult, index);
                    
                    if (rectangleResult != null)
                        Array.Resize(ref rectangleResult, added);
                }

                // Outlines without culling use every input rectangle in this worker's
                // StartIndex..Count slice.
                if (outline && rectangleResult == null)
                {
                    rectangleResult = new Rectangle[args.Count];
                    Array.Copy(rects, args.StartIndex, rectangleResult, 0, args.Count);
                }
            }
            else
            {
                triangleResult = null;

                if (outline)
                {
                    if(scissorTest)
                    {
                        // This branch walks only the slice of the rects array given by
                        // StartIndex and Count.
                        rectangleResult = new Rectangle[args.Count];
                        for (int i = args.StartIndex; i < maxIndexInc; i++)
                        {
                            Rectangle rect = rects[i];
                            if (rect.Left > width || rect.Top > height || rect.Right < 0 || rect.Bottom < 0)
                                continue;

                            rectangleResult[added++] = rect;
                        }
                        // Unlike the fill branch, this array is resized every time, even when
                        // nothing was culled.
                        Array.Resize(ref rectangleResult, added);
                    }
                    else
                    {
                        rectangleResult = new Rectangle[args.Count];
                        Array.Copy(rects, args.StartIndex, rectangleResult, 0, args.Count);
                    }
                }
            }
        }
        else
        {
            Point[] points = args.Points;
            // Each point becomes a square with side Radius whose corner is offset by Radius/2. For
            // example, Radius 5 at (10,10) gives left and top 8 and right and bottom 13.
            int r = args.Radius / 2;
            int diameter = args.Radius;
            triangleResult = new Triangle[args.Count * 2];

            for (int i = args.StartIndex; i < maxIndexInc; i++)
            {
                Point p = points[i];
                int left = p.X - r;
                int top = p.Y - r;
                int right = left + diameter;
                int bottom = top + diameter;

                if (scissorTest && (left > width || top > height || right < 0 || bottom < 0))
                    continue;

                triangleResult[index++] = new Triangle()
                {
                    Point1 = new RawVector2(left, top),
                    Point2 = new RawVector2(right, top),
                    Point3 = new RawVector2(left, bottom)
                };

                triangleResult[index++] = new Triangle()
                {
                    Point1 = new RawVector2(right, top),
                    Point2 = new RawVector2(left, bottom),
                    Point3 = new RawVector2(right, bottom)
                };
            }

            if (index < triangleResult.Length)
                Array.Resize(ref triangleResult, index);
            rectangleResult = null;
        }

        return new BuildTrianglesResult(triangleResult, rectangleResult);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override void ResetData()
    {
        MeshData?.Dispose();
        // A single segment goes straight to the Mesh constructor; several segments are streamed
        // into one mesh through its sink.
        if (triangleSegments != null && triangleSegments.Count == 1)
        {
            var triangles = triangleSegments[0];
            // A single empty segment builds no new mesh.
            if (triangles.Length > 0)
                MeshData = new Mesh(currentTarget, triangles);
        }
        else if (triangleSegments != null && triangleSegments.Count > 0)
        {
            MeshData = new Mesh(currentTarget);
            using (var sink = MeshData.Open())
            {
                foreach (var triangles in triangleSegments)
                    sink.AddTriangles(triangles);

                sink.Close();
            }
        }

        // Outline geometry is built whenever rectangleSegments exists, even when it holds no
        // rectangles.
        if (rectangleSegments != null)
        {
            GeometryData?.Dispose();
            GeometryData = new PathGeometry(currentTarget.Factory);
            // One three-point buffer is refilled for every figure.
            RawVector2[] points = new RawVector2[3];
            using (var sink = GeometryData.Open())
            {
                foreach (var rects in rectangleSegments)
                {
                    foreach (System.Drawing.Rectangle rect in rects)
                    {
                        // Corners are moved to pixel centres; a rect at X 3 with width 4 runs from
                        // 3.5 to 7.5.
                        var left = rect.X + 0.5f;
                        var top = rect.Y + 0.5f;
                        var right = rect.Right + 0.5f;
                        var bottom = rect.Bottom + 0.5f;
                        // Hollow, closed figures give one stroked outline per rectangle with no
                        // fill area.
                        sink.BeginFigure(new RawVector2(left, top), FigureBegin.Hollow);
                        points[0] = new RawVector2(right, top);
                        points[1] = new RawVector2(right, bottom);
                        points[2] = new RawVector2(left, bottom);
                        sink.AddLines(points);
                        sink.EndFigure(FigureEnd.Closed);
                    }
                }

                sink.Close();
            }
        }
    }

    /// <summary>
    /// The mesh and GeometryData are both released here.
    /// </summary>
    public override void Dispose()
    {
        MeshData?.Dispose();
        // Both are cleared so that later Dispose calls skip them.
        MeshData = null;
        GeometryData?.Dispose();
        GeometryData = null;
    }
}
