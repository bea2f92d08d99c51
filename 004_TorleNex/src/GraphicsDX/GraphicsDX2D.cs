/*
 * Draws 2D graphics into a Windows Forms control through a Direct2D window render target,
 * implementing the GraphicsDX drawing surface on top of SharpDX. Callers bracket each frame with
 * BeginDraw and EndDraw, and issue line, shape, text and image calls in between. Brushes and pens
 * are cached in lists so repeated requests for the same colour reuse one Direct2D resource. When
 * Direct2D reports that the target was lost, EndDraw drops the target. The next BeginDraw then
 * builds a new factory and target and rebinds every cached brush to it. Prepared objects
 * (polygons, rectangle batches, bitmaps, text layouts) are given the current target through
 * CheckTarget before their Direct2D data is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Qualara.IO;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
using DXColor4 = SharpDX.Mathematics.Interop.RawColor4;
using Factory = SharpDX.Direct2D1.Factory;
using TextAntialiasMode = SharpDX.Direct2D1.TextAntialiasMode;

namespace TorleNex.GraphicsDX
{
    public class GraphicsDX2D : GraphicsDX
    {
        /// <summary>
        /// HRESULT that Direct2D returns from EndDraw when the device is lost; EndDraw matches it
        /// to decide between dropping the target and rethrowing.
        /// </summary>
        private const uint D2DERR_RECREATE_TARGET = 0x8899000C;
        /// <summary>
        /// Direct2D pixel centres sit at half-integer coordinates, so shifting a stroke by 0.5
        /// centres a 1-pixel line on one pixel row or column instead of smearing it across two.
        /// </summary>
        public const float LINE_PIXEL_OFFSET = 0.5f;
        /// <summary>
        /// Lower bound for each side of the window target, so a minimized or zero-sized control
        /// still gets a 64x64 surface instead of an empty one.
        /// </summary>
        private const int MIN_SIZE_RENDER_TARGET = 64;

        /// <summary>
        /// Fixed at 96 DPI so device-independent units equal pixels, with premultiplied BGRA to
        /// match the bitmaps uploaded in DrawWindowsBitmap.
        /// </summary>
        private readonly RenderTargetProperties renderProp;
        /// <summary>
        /// Replaced on every RecreateTarget, so code holding the old factory keeps a disposed
        /// object.
        /// </summary>
        public Factory Factory2D;
        protected SharpDX.DirectWrite.Factory FactoryText;
        /// <summary>
        /// Shared scratch brush that the colour-based calls recolour before each use; it is
        /// separate from the cached brushes and is disposed on its own.
        /// </summary>
        private SolidColorBrush currentColorBrush;
        /// <summary>
        /// Every brush made through FindOrCreateColorBrush or FindOrCreateGradientBrush is kept
        /// here, so RebuildBrushes can rebind them to a new target and Dispose can release them.
        /// </summary>
        private readonly System.Collections.Generic.IList<IBrushDX2D> brushes;
        /// <summary>
        /// Pen cache; each pen's brush also lives in the brushes list, which is how pens survive a
        /// target rebuild without being walked themselves.
        /// </summary>
        private readonly System.Collections.Generic.IList<PenDx2d> pens;
        /// <summary>
        /// Raw Direct2D brush taken from the current Brush, used by the fill overloads that take no
        /// brush argument.
        /// </summary>
        private SharpDX.Direct2D1.Brush fillBrush;
        /// <summary>
        /// Raw Direct2D brush taken from the current Pen, used by the draw overloads that take no
        /// pen argument.
        /// </summary>
        private SharpDX.Direct2D1.Brush lineBrush;
        /// <summary>
        /// Last antialias setting pushed to the target, so onAntialiasingChanged touches the target
        /// only when the requested value differs.
        /// </summary>
        private bool currentAntiAliasFlag;

        /// <summary>
        /// Background colour already converted for Direct2D, cached so BeginDraw can clear without
        /// converting each frame.
        /// </summary>
        private DXColor4 _bgColorDx;

        /// <summary>
        /// True between BeginDraw and EndDraw; antialias changes are pushed to the target only
        /// while this is set.
        /// </summary>
        private bool frameIsDrawing;
        private int _transformOffsetX;
        private int _transformOffsetY;
        private float transformScaleX = 1f;
        private float transformScaleY = 1f;

        /// <summary>
        /// Brush used to draw polygons and text.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void onBrushChanged()
        {
            // The cast yields null when no brush is set, leaving fillBrush null as well.
            fillBrush = ((IBrushDX2D)Brush)?.Brush;
        }
        /// <summary>
        /// Pen used to draw lines.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void onPenChanged()
        {
            // Reads through the pen's brush wrapper, so a pen and a brush of the same colour end
            // up with the same Direct2D brush object.
            lineBrush = ((PenDx2d)Pen)?.BrushDx2d.Brush;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void onAntialiasingChanged()
        {
            // Changes requested outside a frame are held back and applied by the next BeginDraw
            // that is not an overlay.
            if (frameIsDrawing && currentAntiAliasFlag != Antialiasing)
            {
                currentAntiAliasFlag = Antialiasing;
                // Geometry uses per-primitive antialiasing, while text is switched separately
                // between ClearType and aliased.
                Target.AntialiasMode = Antialiasing ? AntialiasMode.PerPrimitive : AntialiasMode.Aliased;
                Target.TextAntialiasMode = Antialiasing ? TextAntialiasMode.Cleartype : TextAntialiasMode.Aliased;
            }
        }
        public RenderTarget Target { get; protected set; }

        public GraphicsDX2D(Control control, int width = 0, int height = 0) : base(control)
        {
            // The caches must exist before RecreateTarget, because RebuildBrushes iterates the
            // brushes list.
            brushes = new System.Collections.Generic.List<IBrushDX2D>();
            pens = new System.Collections.Generic.List<PenDx2d>();
            // Width and Height store the requested logical size; the target itself is sized from
            // the control's client area in RecreateTarget.
            this.Width = width;
            this.Height = height;

            renderProp = new RenderTargetProperties
            {
                DpiX = 96.0f,
                DpiY = 96.0f,
                MinLevel = FeatureLevel.Level_DEFAULT,
                PixelFormat = new SharpDX.Direct2D1.PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied),
                Type = RenderTargetType.Default,
                Usage = RenderTargetUsage.None
            };

            FactoryText = new SharpDX.DirectWrite.Factory();
            // The target has to exist before CreateDefaultBrushes, which returns early without
            // one.
            RecreateTarget();
            CreateDefaultBrushes();
            workerPool = null;
        }

        protected void CreateDefaultBrushes()
        {
            if (Target == null)
                return;
            // The default pen and brush share one colour, so the second call finds the colour
            // brush the pen just created.
            Pen = CreatePen(DEFAULT_LINE_COLOR, 1f);
            Brush = CreateBrush(DEFAULT_LINE_COLOR);
        }

        protected virtual void RecreateTarget()
        {
            // The target is disposed before the factory that created it, then both are rebuilt
            // together.
            Target?.Dispose();
            Factory2D?.Dispose();

            Factory2D = new SharpDX.Direct2D1.Factory();

            HwndRenderTargetProperties hrtProperties = new HwndRenderTargetProperties
            {
                Hwnd = control.Handle,
                PixelSize = new SharpDX.Size2(Math.Max(control.ClientSize.Width, MIN_SIZE_RENDER_TARGET), Math.Max(control.ClientSize.Height, MIN_SIZE_RENDER_TARGET)),
                PresentOptions = PresentOptions.Immediately
            };
            WindowRenderTarget windowRenderTarget = new WindowRenderTarget(Factory2D, renderProp, hrtProperties);
            this.Target = windowRenderTarget;
            windowRenderTarget.Resize(hrtProperties.PixelSize);
            // Every cached brush was bound to the old target and must be moved to the new one
            // before drawing.
            RebuildBrushes();
        }

        protected void RebuildBrushes()
        {
            currentColorBrush?.Dispose();
            // The scratch brush cannot be rebound, so it is recreated on the new target with the
            // default colour.
            currentColorBrush = new SolidColorBrush(Target, c2c(DEFAULT_LINE_COLOR));
            // Reads the new target's actual mode so that the next onAntialiasingChanged compares
            // against real state.
            currentAntiAliasFlag = Target.AntialiasMode == AntialiasMode.PerPrimitive;
            foreach (var brush in brushes)
            {
                brush.ResetTarget(Target);
            }

            // The wrappers may now hold new Direct2D brushes, so fillBrush and lineBrush are read
            // again from the current Brush and Pen.
            onBrushChanged();
            onPenChanged();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static DXColor4 c2c(System.Drawing.Color color)
        {
            // Scales each 0–255 channel to 0–1; for example, a channel value of 51 becomes 0.2.
            return new DXColor4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static System.Drawing.Color c2c(DXColor4 color)
        {
            // The int cast truncates toward zero, so a channel that comes out just under a whole
            // number drops by one.
            return System.Drawing.Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
        }

        public override System.Drawing.Color BgColor
        {
            get => base.BgColor;
            set
            {
                // The converted colour is stored first so the next BeginDraw clears with it.
                _bgColorDx = c2c(value);
                base.BgColor = value;
            }
        }

        public override void Resize(int width, int height)
        {
            try
            {
                base.Resize(width, height);
                // Only window targets are resized here; a target of any other type keeps its size.
                if (Target is WindowRenderTarget hwndTarget)
                {
                    // Clamped like RecreateTarget, so a request for 10x10 produces a 64x64 target.
                    width = Math.Max(width, MIN_SIZE_RENDER_TARGET);
                    height = Math.Max(height, MIN_SIZE_RENDER_TARGET);
                    hwndTarget.Resize(new SharpDX.Size2(width, height));
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public override void BeginDraw(bool overlay = false)
        {
            if (Target == null)
            {
                // A null target means EndDraw dropped a lost device, so a fresh factory, target
                // and brush set are built before drawing.
                RecreateTarget();
                MessageLogger?.WriteLine(MessageType.Debug, "ReCreate new render");
            }
            // Set before the antialias sync below so onAntialiasingChanged will apply a pending
            // change.
            frameIsDrawing = true;
            Target.BeginDraw();
            // An overlay frame draws on top of what is already there, so it skips both the clear
            // and the antialias sync.
            if (!overlay)
            {
                Target.Clear(_bgColorDx);
                onAntialiasingChanged();
            }
        }
        public override void EndDraw()
        {
            try
            {
                // Cleared before EndDraw so the flag is false even when EndDraw throws.
                frameIsDrawing = false;
                Target.EndDraw();
            }
            catch (SharpDXException ex)
            {
                MessageLogger?.WriteLine(MessageType.Error, "Exception:" + ex.Message);
                // Only a lost-device error is absorbed: the target is released and set to null so
                // BeginDraw rebuilds it; any other Direct2D error is rethrown after logging.
                if (ex.HResult == unchecked((int)D2DERR_RECREATE_TARGET))
                {
                    Target.Dispose();
                    Target = null;
                }
                else
                {
                    throw;
                }
            }
        }

        void drawLine(float x1, float y1, float x2, float y2, SharpDX.Direct2D1.Brush lineBrush, float lineWidth)
        {
            if (ScissorTest)
            {
                // Skips the line only when both ends lie past the same edge of the Width x Height
                // area; a line that crosses the area is still drawn. Coordinates are compared
                // before any transform.
                if (x1 > Width && x2 > Width || y1 > Height && y2 > Height || (x1 < 0 && x2 < 0) || (y1 < 0 && y2 < 0))
                    return;
            }
            // Whichever endpoint has the larger coordinate on each axis is moved 0.1 further out,
            // and equal coordinates are left alone. For example, (0,0)-(10,0) becomes
            // (0.5,0.5)-(10.6,0.5) after the pixel offset.
            if (x1 > x2)
                x1 = x1 + 0.1f;
            else if (x2 > x1)
                x2 = x2 + 0.1f;
            if (y1 > y2)
                y1 = y1 + 0.1f;
            else if (y2 > y1)
                y2 = y2 + 0.1f;

            Target.DrawLine(
                new RawVector2(x1 + LINE_PIXEL_OFFSET, y1 + LINE_PIXEL_OFFSET),
                new RawVector2(x2 + LINE_PIXEL_OFFSET, y2 + LINE_PIXEL_OFFSET), lineBrush, lineWidth);
        }

        protected override void drawLine(float x1, float y1, float x2, float y2)
        {
            // Uses the cached lineBrush together with the width of the current Pen.
            drawLine(x1, y1, x2, y2, lineBrush, Pen.Width);
        }

        protected override void drawLine(IPenDX pen, float x1, float y1, float x2, float y2)
        {
            // The pen has to be a PenDx2d; its brush is read directly instead of lineBrush.
            drawLine(x1, y1, x2, y2, ((PenDx2d)pen).BrushDx2d.Brush, pen.Width);
        }

        void drawEllipse(float x, float y, float width, float height, SharpDX.Direct2D1.Brush lineBrush, float lineWidth)
        {
            if (ScissorTest)
            {
                // Culls by the bounding box, so an ellipse is skipped only when its whole box lies
                // outside the drawing area.
                if (x > Width || y > Height || x + width < 0 || y + height < 0)
                    return;
            }
            // The box is turned into a centre and radii; for example, x=10 and width=20 give
            // centre 20 and radius 10. No half-pixel offset is applied to ellipses.
            float rx = width / 2;
            float ry = height / 2;
            Target.DrawEllipse(new Ellipse(new RawVector2(x + rx, y + ry),
                rx, ry), lineBrush, lineWidth);
        }

        protected override void drawEllipse(float x, float y, float width, float height)
        {
            drawEllipse(x, y, width, height, lineBrush, Pen.Width);
        }

        protected override void drawEllipse(IPenDX pen, float x, float y, float width, float height)
        {
            drawEllipse(x, y, width, height, ((PenDx2d)pen).BrushDx2d.Brush, pen.Width);
        }

        public override void DrawEllipse(System.Drawing.Color color, System.Drawing.Rectangle rect, float lineWidth = 1)
        {
            // Recolours the shared scratch brush, so the colour holds only for this call.
            currentColorBrush.Color = c2c(color);
            int x = rect.X;
            int y = rect.Y;
            int width = rect.Width;
            int height = rect.Height;
            if (ScissorTest)
            {
                if (x > Width || y > Height || x + width < 0 || y + height < 0)
                    return;
            }
            // Dividing by 2f keeps fractions from the integer rectangle, so width 5 gives radius
            // 2.5.
            float rx = width / 2f;
            float ry = height / 2f;
            Target.DrawEllipse(new Ellipse(new RawVector2(x + rx, y + ry),
                rx, ry), currentColorBrush, lineWidth);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void drawRectangle(float x, float y, float width, float height, SharpDX.Direct2D1.Brush brush, float lineWidth)
        {
            if (ScissorTest)
            {
                if (x > Width || y > Height || x + width < 0 || y + height < 0)
                    return;
            }
            // Grows positive sizes by 0.1 to match the endpoint extension in drawLine; for
            // example, (0,0,10,5) is stroked as (0.5,0.5)-(10.6,5.6).
            if (width > 0)
                width += 0.1f;
            if (height > 0)
                height += 0.1f;
            Target.DrawRectangle(new RawRectangleF(x + LINE_PIXEL_OFFSET, y + LINE_PIXEL_OFFSET,
                                    x + width + LINE_PIXEL_OFFSET, y + height + LINE_PIXEL_OFFSET), brush, lineWidth);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void drawRectangle(float x, float y, float width, float height)
        {
            drawRectangle(x, y, width, height, lineBrush, Pen.Width);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void drawRectangle(IPenDX pen, float x, float y, float width, float height)
        {
            drawRectangle(x, y, width, height, ((PenDx2d)pen).BrushDx2d.Brush, pen.Width);
        }

        protected override void drawPolygon(System.Drawing.PointF[] points)
        {
            // Draws each pair of consecutive points; with fewer than two points the loop does not
            // run.
            for (int i = 0; i < points.Length - 1; i++)
            {
                drawLine(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y);
            }
            // Two points make one open segment; a closing edge from the last point back to the
            // first is added only from three points up.
            if (points.Length < 3)
                return;
            drawLine(points[0].X, points[0].Y, points[points.Length - 1].X, points[points.Length - 1].Y);
        }
        protected override void drawPolygon(IPenDX pen, System.Drawing.PointF[] points)
        {
            for (int i = 0; i < points.Length - 1; i++)
            {
                drawLine(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, ((PenDx2d)pen).BrushDx2d.Brush, pen.Width);
            }
            if (points.Length < 3)
                return;
            drawLine(points[0].X, points[0].Y, points[points.Length - 1].X, points[points.Length - 1].Y, ((PenDx2d)pen).BrushDx2d.Brush, pen.Width);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void fillRectangle(float x, float y, float width, float height, SharpDX.Direct2D1.Brush brush)
        {
            if (ScissorTest)
            {
                if (x > Width || y > Height || x + width < 0 || y + height < 0)
                    return;
            }
            // Fills carry no half-pixel offset, so a fill covers whole pixels from x to x+width.
            Target.FillRectangle(new RawRectangleF(x, y, x + width, y + height), brush);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void fillRectangle(float x, float y, float width, float height)
        {
            fillRectangle(x, y, width, height, fillBrush);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void fillRectangle(IBrushDX brush, float x, float y, float width, float height)
        {
            fillRectangle(x, y, width, height, ((IBrushDX2D)brush).Brush);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void FillRectangle(System.Drawing.Color color, System.Drawing.Rectangle rect)
        {
            currentColorBrush.Color = c2c(color);
            fillRectangle(rect.X, rect.Y, rect.Width, rect.Height, currentColorBrush);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void fillEllipse(float x, float y, float width, float height, SharpDX.Direct2D1.Brush brush)
        {
            if (ScissorTest)
            {
                if (x > Width || y > Height || x + width < 0 || y + height < 0)
                    return;
            }
            float rx = width / 2;
            float ry = height / 2;
            Target.FillEllipse(new Ellipse(new RawVector2(x + rx, y + ry), rx, ry), brush);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override IRectanglesDX PrepareRectangles(System.Drawing.Rectangle[] rects, bool fill = true, bool outline = false, int rectsCount = -1)
        {
            // A negative rectsCount means the whole array is used.
            return RectanglesToRectangles2DX(rects, fill, outline, rectsCount);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override IRectanglesDX PreparePoints(System.Drawing.Point[] points, int radius)
        {
            return RectanglesToRectangles2DX(points, radius);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void FillRectangles(IBrushDX brush, IRectanglesDX rectangles, IPenDX outlinePen = null)
        {
            // A missing brush or outline pen becomes a null Direct2D brush, and FillRectangles2DX
            // skips whichever part has none.
            FillRectangles2DX((Rectangles2DX)rectangles, ((IBrushDX2D)brush)?.Brush, ((PenDx2d)outlinePen)?.BrushDx2d?.Brush);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void fillEllipse(float x, float y, float width, float height)
        {
            fillEllipse(x, y, width, height, fillBrush);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void fillEllipse(IBrushDX brush, float x, float y, float width, float height)
        {
            fillEllipse(x, y, width, height, ((IBrushDX2D)brush).Brush);
        }

        void fillPolygon(RawVector2[] points, SharpDX.Direct2D1.Brush brush)
        {
            // Fewer than three points cannot enclose an area, so nothing is drawn.
            if (points == null || points.Length < 3)
                return;
            // The path is built on Factory2D, which is the factory that created the current
            // target.
            var path = new PathGeometry(Factory2D);
            var sink = path.Open();
            sink.BeginFigure(points[0], FigureBegin.Filled);
            for (int i = 1; i < points.Length; i++)
                sink.AddLine(points[i]);
            sink.EndFigure(FigureEnd.Closed);
            // The sink must be closed before the geometry can be filled; both are released right
            // after the fill.
            sink.Close();
            Target.FillGeometry(path, brush);
            sink.Dispose();
            path.Dispose();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void fillPolygon(System.Drawing.PointF[] points)
        {
            // Each call copies the points into a new RawVector2 array and builds a new geometry.
            fillPolygon(points.Select(p => new RawVector2(p.X, p.Y)).ToArray(),
                fillBrush);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void fillPolygon(IBrushDX brush, System.Drawing.PointF[] points)
        {
            fillPolygon(points.Select(p => new RawVector2(p.X, p.Y)).ToArray(), ((IBrushDX2D)brush).Brush);
        }

        public override void DrawFilledPolygon(IBrushDX brush, IPenDX pen, System.Drawing.Point[] points)
        {
            if (points == null || points.Length < 3)
                return;
            // The geometry is disposed after drawing; the outline is stroked with the pen's brush
            // at Direct2D's default stroke width.
            using (PathGeometry path = CreateGeometry(Target, points))
            {
                if (brush != null)
                    Target.FillGeometry(path, ((IBrushDX2D)brush).Brush);
                if (pen != null)
                    Target.DrawGeometry(path, ((PenDx2d)pen).BrushDx2d.Brush);
            }
        }
        public override void DrawFilledPolygon(IBrushDX brush, IPenDX pen, IPolygonDX polygon)
        {
            // The prepared polygon must be a PolygonDX2D; it receives the current target before
            // its stored Geometry is used, because RecreateTarget can replace the target.
            PolygonDX2D p = (PolygonDX2D)polygon;
            p.CheckTarget(Target);
            if (brush != null)
                Target.FillGeometry(p.Geometry, ((IBrushDX2D)brush).Brush);
            if (pen != null)
                Target.DrawGeometry(p.Geometry, ((PenDx2d)pen).BrushDx2d.Brush);
        }
        public override void FillPolygon(IBrushDX brush, IPolygonDX polygon)
        {
            PolygonDX2D p = (PolygonDX2D)polygon;
            p.CheckTarget(Target);
            // The brush here is not checked for null, unlike in DrawFilledPolygon.
            Target.FillGeometry(p.Geometry, ((IBrushDX2D)brush).Brush);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static PathGeometry CreateGeometry(RenderTarget target, System.Drawing.Point[] points)
        {
            // Uses the factory that owns the given target, and reads points[0] without checking,
            // so callers must supply at least one point.
            PathGeometry path = new PathGeometry(target.Factory);
            using (GeometrySink sink = path.Open())
            {
                System.Drawing.Point p = points[0];
                sink.BeginFigure(new RawVector2() { X = p.X, Y = p.Y },
                                        FigureBegin.Filled);
                for (int i = 1; i < points.Length; i++)
                {
                    p = points[i];
                    sink.AddLine(new RawVector2() { X = p.X, Y = p.Y });
                }
                sink.EndFigure(FigureEnd.Closed);
                sink.Close();
            }
            return path;
        }
        public override IPolygonDX PreparePolygon(System.Drawing.Point[] points)
        {
            // The polygon is tied to the target current at the time it is prepared.
            return new PolygonDX2D(Target, points);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void drawImage(System.Drawing.Image image, float x, float y)
        {
            if (ScissorTest)
            {
                // Culls by the image's own pixel size placed at (x,y).
                if (x > Width || y > Height || x + image.Width < 0 || y + image.Height < 0)
                    return;
            }
            DrawWindowsBitmap(image, x, y, image.Width, image.Height);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected override void drawImage(System.Drawing.Image image, System.Drawing.Rectangle targetRect)
        {
            if (ScissorTest)
            {
                // The target rectangle's Right and Bottom are exclusive edges, so a rectangle
                // ending exactly at 0 is still drawn.
                if (targetRect.X > Width || targetRect.Y > Height || targetRect.Right < 0 || targetRect.Bottom < 0)
                    return;
            }
            DrawWindowsBitmap(image, targetRect.X, targetRect.Y, targetRect.Width, targetRect.Height);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void DrawWindowsBitmap(System.Drawing.Image image, float left, float top, float width, float height)
        {
            // Direct2D rectangles take edges, not sizes; left 10 with width 30 gives right edge
            // 40.
            RawRectangleF targetRect = new RawRectangleF(left, top, left + width, top + height);
            bool disposeImage = false;
            System.Drawing.Bitmap bmp = image as System.Drawing.Bitmap;
            System.Drawing.Imaging.BitmapData sourceArea = null;
            // Anything that is not a 32 bpp Bitmap is copied into a new Bitmap, which the finally
            // block later disposes.
            if (bmp == null || System.Drawing.Image.GetPixelFormatSize(bmp.PixelFormat) != 32)
            {
                bmp = new System.Drawing.Bitmap(image);
                disposeImage = true;
            }

            try
            {
                // PixelFormat.Format32bppArgb = 32 bits per pixel in ARGB (each 8 bit) format
                int bitmapComponentByteSize = System.Drawing.Image.GetPixelFormatSize(bmp.PixelFormat);

                int bytesPerPixel = bitmapComponentByteSize / 8;
                if (bytesPerPixel != 4) throw new ArgumentException("Unsupported bit depth: " + bitmapComponentByteSize + "; only 32 bpp is supported.");

                // lock all pixels into memory
                System.Drawing.Rectangle sourceRectangle = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
                // Requesting Format32bppPArgb makes GDI+ hand over premultiplied pixels whose
                // bytes are laid out B, G, R, A in memory, which matches the B8G8R8A8
                // premultiplied format given to Direct2D below.
                sourceArea = bmp.LockBits(sourceRectangle, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

                // Rows of 32 bpp data need no padding, so the size is width x height x 4; for
                // example, a 100x50 image gives 20000 bytes and a pitch of 400.
                int bufferSize = bmp.Width * bmp.Height * bytesPerPixel;
                System.IntPtr scan = sourceArea.Scan0;

                var bitmapProperties = new BitmapProperties(new SharpDX.Direct2D1.PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied));

                // A new Direct2D bitmap is uploaded and disposed on every call; PrepareImage keeps
                // an uploaded copy for reuse instead.
                using (var d2DBitmap = new SharpDX.Direct2D1.Bitmap(Target, new SharpDX.Size2(image.Width, image.Height),
                                new DataPointer(scan, bufferSize),
                                bmp.Width * 4,
                                bitmapProperties
                            ))
                {
                    Target.DrawBitmap(d2DBitmap, targetRect, 1, BitmapInterpolationMode.Linear);
                }
            }
            finally
            {
                // Pixels are unlocked before any temporary copy is disposed, and this runs even
                // when the upload or draw throws.
                if (sourceArea != null)
                    bmp.UnlockBits(sourceArea);

                // A temporary Bitmap is made only for non-Bitmap images or bitmaps that are not
                // 32 bpp, and only that copy is disposed here.
                if (disposeImage)
                    bmp.Dispose();
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override IPenDX CreatePen(System.Drawing.Color color, float width = 1)
        {
            ColorBrushDX2D cb = null;
            PenDx2d p;
            // A colour brush found on any pen is remembered even when the width differs, so a new
            // pen of another width shares that brush.
            for (int i = 0; i < pens.Count; i++)
            {
                p = pens[i];
                if (p.BrushDx2d is ColorBrushDX2D cbc && 
                    cbc.Equals(color))
                {
                    cb = cbc;
                    // Widths are compared as boxed floats, so only exactly equal widths match. For
                    // example, with a red 1-pixel pen cached, CreatePen(red, 2) reuses the red
                    // brush but adds a new pen.
                    if (Equals(width, p.Width))
                        return p;
                }
            }
            // When no pen had this colour, the brush cache is searched next, and only then is a
            // brush created.
            p = new PenDx2d(cb ?? FindOrCreateColorBrush(color), width);
            // Pens are never removed from the cache while the object is alive.
            pens.Add(p);
            return p;
        }
        public override IPenDX CreateGradientPen(System.Drawing.Point pointStart, System.Drawing.Point pointEnd, System.Drawing.Color colorStart, System.Drawing.Color colorEnd, float width = 1)
        {
            for (int i = 0; i < pens.Count; i++)
            {
                var p = pens[i];
                // A cached gradient pen is reused only when both colours, both points and the
                // width all match.
                if (p.BrushDx2d is GradientBrushDX2D gb &&
                    gb.Equals(colorStart, colorEnd, pointStart, pointEnd) && 
                    Equals(width, p.Width))
                        return p;
            }
            // The gradient brush may already exist from CreateGradientBrush, in which case the new
            // pen shares it.
            var x = new PenDx2d(FindOrCreateGradientBrush(pointStart, pointEnd, colorStart, colorEnd), width);
            pens.Add(x);
            return x;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override IBrushDX CreateBrush(System.Drawing.Color color)
        {
            return FindOrCreateColorBrush(color);
        }

        /// <summary>
        /// Find or create a color brush
        /// </summary>
        /// <param name="color"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IBrushDX2D FindOrCreateColorBrush(System.Drawing.Color color)
        {
            // Linear search through all cached brushes, so the cost grows with the number of
            // distinct colours.
            for (int i = 0; i < brushes.Count; i++)
            {
                if (brushes[i] is ColorBrushDX2D cb &&
                    cb.Equals(color))
                    return cb;
            }

            // The new brush is bound to the current target and added to the cache, so
            // RebuildBrushes and Dispose will see it.
            ColorBrushDX2D newCb = new ColorBrushDX2D(Target, color);
            brushes.Add(newCb);
            return newCb;
        }
        public override IBrushDX CreateGradientBrush(System.Drawing.Point pointStart, System.Drawing.Point pointEnd, System.Drawing.Color colorStart, System.Drawing.Color colorEnd)
        {
            return FindOrCreateGradientBrush(pointStart, pointEnd, colorStart, colorEnd);
        }
        /// <summary>
        /// Find or create a gradient brush
        /// </summary>
        /// <param name="pointStart"></param>
        /// <param name="pointEnd"></param>
        /// <param name="colorStart"></param>
        /// <param name="colorEnd"></param>
        GradientBrushDX2D FindOrCreateGradientBrush(System.Drawing.Point pointStart, System.Drawing.Point pointEnd, System.Drawing.Color colorStart, System.Drawing.Color colorEnd)
        {
            for (int i = 0; i < brushes.Count; i++)
            {
                if (brushes[i] is GradientBrushDX2D gb &&
                    gb.Equals(colorStart, colorEnd, pointStart, pointEnd))
                    return gb;
            }
            // Gradient brushes are cached on the same terms as colour brushes and bound to the
            // current target.
            GradientBrushDX2D newGb = new GradientBrushDX2D(Target, pointStart, pointEnd, colorStart, colorEnd);
            brushes.Add(newGb);
            return newGb;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void Clear(System.Drawing.Color color)
        {
            // Does nothing while the target is null after a lost-device EndDraw.
            Target?.Clear(c2c(color));
        }
        public Text2DX TextToText2DX(string text, System.Drawing.Font font)
        {
            // The caller owns the returned layout and has to dispose it, as DrawString does.
            return new Text2DX(Target, FactoryText, font, text);
        }
        public void DrawText2DX(Text2DX text2DX, System.Drawing.Color color, float x, float y, StringRenderOptions? renderOptions = null)
        {
            // Recolours the shared scratch brush, then draws with it.
            currentColorBrush.Color = c2c(color);
            DrawText2DX(text2DX, currentColorBrush, x, y, renderOptions);
        }
        void DrawText2DX(Text2DX text2DX, SharpDX.Direct2D1.Brush brush, float x, float y, StringRenderOptions? renderOptions = null)
        {
            if (ScissorTest)
            {
                // Text extent is unknown at this point, so only text starting past the right or
                // bottom edge is culled.
                if (x > Width || y > Height)
                    return;
            }
            // The layout is moved to the current target before use.
            text2DX.CheckTarget(Target);
            float rotationDegree = renderOptions?.RotationDegree ?? 0;
            bool needsRotation = System.Math.Abs(rotationDegree) > Single.Epsilon;
            var oldTransform = Target.Transform;
            // Degrees are converted to radians and the rotation pivots on (x,y); it is multiplied
            // in front of the existing transform, so translation and scale still apply. For
            // example, 90 degrees becomes π/2.
            if (needsRotation)
                Target.Transform = Matrix3x2.Rotation((float)((rotationDegree / 180.0) * Math.PI), new Vector2(x, y)) * Target.Transform;

            float correctionX = 0f;
            float correctionY = 0f;
            if (renderOptions != null)
            {
                // Layout metrics are read only when some axis is aligned other than Near.
                if (renderOptions.Value.HorizontalAlignment != System.Drawing.StringAlignment.Near ||
                    renderOptions.Value.VerticalAlignment != System.Drawing.StringAlignment.Near)
                {
                    TextMetrics m = text2DX.TextLayout.Metrics;
                    // Moves the anchor left by half or all of the text width; for example, text 80
                    // wide with Center at x=100 starts at x=60.
                    if (renderOptions.Value.HorizontalAlignment == System.Drawing.StringAlignment.Center)
                        correctionX = -m.Width / 2;
                    else if (renderOptions.Value.HorizontalAlignment == System.Drawing.StringAlignment.Far)
                        correctionX = -m.Width;
                    // The vertical correction works the same way using the layout height.
                    if (renderOptions.Value.VerticalAlignment == System.Drawing.StringAlignment.Center)
                        correctionY = -m.Height / 2;
                    else if (renderOptions.Value.VerticalAlignment == System.Drawing.StringAlignment.Far)
                        correctionY = -m.Height;
                }
            }

            Target.DrawTextLayout(new RawVector2(x + correctionX, y + correctionY), text2DX.TextLayout, brush);

            // The saved transform is put back only when a rotation was applied.
            if (needsRotation)
                Target.Transform = oldTransform;
        }

        public override void DrawString(string text, System.Drawing.Font font, System.Drawing.Color color, float x, float y, StringRenderOptions? renderOptions = null)
        {
            if (ScissorTest)
            {
                // The check is repeated here so that off-screen text never builds a layout.
                if (x > Width || y > Height)
                    return;
            }

            // A layout is built and disposed on every call.
            using (Text2DX t2d = TextToText2DX(text, font))
            {
                DrawText2DX(t2d, color, x, y, renderOptions);
            }
        }
        public override void DrawString(string text, System.Drawing.Font font, IBrushDX brush, float x, float y, StringRenderOptions? renderOptions = null)
        {
            if (ScissorTest)
            {
                if (x > Width || y > Height)
                    return;
            }

            using (Text2DX t2d = TextToText2DX(text, font))
            {
                // Same as the colour overload, but draws with the given wrapper's Direct2D brush
                // instead of recolouring the scratch brush.
                DrawText2DX(t2d, ((IBrushDX2D)brush).Brush, x, y, renderOptions);
            }
        }
        public override void DrawStrings(DrawStringInfo[] strings, System.Drawing.Font font, IBrushDX brush)
        {
            // With no brush given, the scratch brush is used with whatever colour it was last set
            // to.
            SharpDX.Direct2D1.Brush b = ((IBrushDX2D)brush)?.Brush ?? currentColorBrush;
            // One text format is shared by every string in the batch and disposed at the end.
            using (TextFormat textFormat = Text2DX.FontToTextFormat(FactoryText, font))
            {
                if (!ScissorTest)
                {
                    foreach (DrawStringInfo ds in strings)
                    {
                        // The layout box reaches to int.MaxValue, so text is neither wrapped nor
                        // clipped by it.
                        Target.DrawText(ds.Text, textFormat, new SharpDX.Mathematics.Interop.RawRectangleF(ds.X, ds.Y, int.MaxValue, int.MaxValue), b, DrawTextOptions.None);
                    }
                }
                else
                {
                    foreach (DrawStringInfo ds in strings)
                    {
                        // Each string is culled on its own by its start point.
                        if (ds.X > Width || ds.Y > Height)
                            continue;
                        Target.DrawText(ds.Text, textFormat, new SharpDX.Mathematics.Interop.RawRectangleF(ds.X, ds.Y, int.MaxValue, int.MaxValue), b, DrawTextOptions.None);
                    }
                }
            }
        }

        public Bitmap2DX ImageToBitmap2DX(System.Drawing.Image image)
        {
            return new Bitmap2DX(Target, image);
        }
        public void DrawBitmap2DX(Bitmap2DX bitmap, float x, float y, float opacity = 1f)
        {
            if (ScissorTest)
            {
                if (x > Width || y > Height || x + bitmap.Width < 0 || y + bitmap.Height < 0)
                    return;
            }
            bitmap.CheckTarget(Target);
            // Draws at the bitmap's own size, so the destination box is x,y to x+Width,y+Height.
            Target.DrawBitmap(bitmap.Bitmap, new RawRectangleF(x, y, x + bitmap.Width, y + bitmap.Height), opacity, BitmapInterpolationMode.Linear);
        }
        /// <summary>
        /// No culling is done here; the destination rectangle is used exactly as given.
        /// </summary>
        public void DrawBitmap2DX(Bitmap2DX bitmap, RawRectangleF targetRect, float opacity = 1f)
        {
            bitmap.CheckTarget(Target);
            Target.DrawBitmap(bitmap.Bitmap, targetRect, opacity, BitmapInterpolationMode.Linear);
        }

        /// <summary>
        /// Batch size from which the shared worker pool is created.
        /// </summary>
        private const int parallelRectsMinimum = 10000;
        /// <summary>
        /// Created on the first large batch and then passed to every later Rectangles2DX, including
        /// small ones, until Dispose.
        /// </summary>
        private RectWorkerPool workerPool = null;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Rectangles2DX RectanglesToRectangles2DX(
            System.Drawing.Rectangle[] rects, bool fill = true, bool outline = false, int rectsCount = -1)
        {
            if (rectsCount < 0)
                rectsCount = rects.Length;
            // For example, a batch of 12000 rectangles creates the pool if none exists, while a
            // batch of 500 uses whatever pool already exists, which may be null.
            if (rectsCount >= parallelRectsMinimum && workerPool == null)
            {
                workerPool = new RectWorkerPool(2);
            }
            // The ScissorTest value at this moment is handed to the batch.
            return new Rectangles2DX(Target, rects, rectsCount, ScissorTest, workerPool, fill, outline);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Rectangles2DX RectanglesToRectangles2DX(System.Drawing.Point[] points, int radius)
        {
            // Uses the same threshold as the rectangle overload, counted in points.
            if (points.Length >= parallelRectsMinimum && workerPool == null)
            {
                workerPool = new RectWorkerPool(2);
            }
            return new Rectangles2DX(Target, points, radius, ScissorTest, workerPool);
        }

        internal void FillRectangles2DX(Rectangles2DX rects, SharpDX.Direct2D1.Brush brush = null, SharpDX.Direct2D1.Brush outlinePen = null)
        {
            // With neither a fill nor an outline there is nothing to draw.
            if (brush == null && outlinePen == null)
                return;

            // Direct2D's FillMesh requires aliased mode, so antialiasing is switched off for the
            // batch and back on afterward.
            if (Antialiasing)
                Target.AntialiasMode = AntialiasMode.Aliased;

            rects.CheckTarget(Target);

            // The mesh and the outline geometry are each drawn only when the batch built them.
            if (brush != null && rects.MeshData != null)
            {
                Target.FillMesh(rects.MeshData, brush);
            }
            if (outlinePen != null && rects.GeometryData != null)
            {
                Target.DrawGeometry(rects.GeometryData, outlinePen);
            }
            if (Antialiasing)
                Target.AntialiasMode = AntialiasMode.PerPrimitive;
        }
        public override void DrawFilledRectangle(IPenDX pen, IBrushDX brush, System.Drawing.Rectangle rect)
        {
            if (ScissorTest)
            {
                if (rect.X > Width || rect.Y > Height || rect.Right < 0 || rect.Bottom < 0)
                    return;
            }
            // The fill covers the exact integer rectangle, while the outline below is offset by
            // half a pixel and grown by 0.1 like drawRectangle, so it sits on the fill's edge
            // pixels.
            if (brush != null)
                Target.FillRectangle(new RawRectangleF(rect.X, rect.Y, rect.Right, rect.Bottom), ((IBrushDX2D)brush).Brush);
            if (pen != null)
            {
                float width = rect.Width;
                float height = rect.Height;
                if (width > 0)
                    width += 0.1f;
                if (height > 0)
                    height += 0.1f;
                var r = new RawRectangleF(rect.X + LINE_PIXEL_OFFSET, rect.Y + LINE_PIXEL_OFFSET, rect.X + width + LINE_PIXEL_OFFSET, rect.Y + height + LINE_PIXEL_OFFSET);
                Target.DrawRectangle(r, ((PenDx2d)pen).BrushDx2d.Brush, pen.Width);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void FillRectangles(System.Drawing.Rectangle[] rects, int rectsCount = -1)
        {
            // A batch is built and disposed per call, filled with the current fillBrush.
            using (Rectangles2DX rects2DX = RectanglesToRectangles2DX(rects, true, false, rectsCount))
                FillRectangles2DX(rects2DX, fillBrush);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override System.Drawing.SizeF MeasureString(string str, System.Drawing.Font font)
        {
            // The size comes from a layout that is built and then disposed.
            using (Text2DX t2d = TextToText2DX(str, font))
                return t2d.GetSize();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void DrawRoundedRectanlge(IBrushDX brush, IPenDX pen, System.Drawing.Rectangle rect, int radius)
        {
            // Fill and outline share one rectangle shifted by half a pixel, and the same radius is
            // used on both axes.
            var roundedRect = new RoundedRectangle
            {
                Rect = new RawRectangleF(rect.X + LINE_PIXEL_OFFSET, rect.Y + LINE_PIXEL_OFFSET, rect.Right + LINE_PIXEL_OFFSET, rect.Bottom + LINE_PIXEL_OFFSET),
                RadiusX = radius,
                RadiusY = radius
            };
            // No culling is done; the outline uses Direct2D's default stroke width.
            if (brush != null)
                Target.FillRoundedRectangle(roundedRect, ((IBrushDX2D)brush).Brush);
            if (pen != null)
                Target.DrawRoundedRectangle(roundedRect, ((PenDx2d)pen).BrushDx2d.Brush);
        }

        public override void DrawFilledRectangleWithShadow(IPenDX pen, IBrushDX brush, System.Drawing.Rectangle rect, int offset = 3, int cornerRadius = 0)
        {
            // A zero width or height is skipped before any gradient is built.
            if (rect.Width == 0 || rect.Height == 0)
                return;
            // The shadow is shifted right by offset and down by twice offset; with offset 3 and
            // rect (10,20,100,50) it spans (13.5,26.5)-(113.5,76.5).
            int offset2 = offset * 2;
            float x1 = rect.X + offset + LINE_PIXEL_OFFSET;
            float y1 = rect.Y + offset2 + LINE_PIXEL_OFFSET;
            float x2 = rect.Right + offset + LINE_PIXEL_OFFSET;
            float y2 = rect.Bottom + offset2 + LINE_PIXEL_OFFSET;

            // A translucent dim grey with alpha 100 is used for the solid part of the shadow.
            var c = c2c(System.Drawing.Color.FromArgb(100, System.Drawing.Color.DimGray));
            using (var stops = new GradientStopCollection(Target,
                new[] { new GradientStop() { Color = c, Position = 0 },
                                new GradientStop() { Color = c , Position = Math.Max(0, 1f - offset * 2f / rect.Height) },
                                new GradientStop() { Color = new DXColor4(0f, 0f, 0f, 0f), Position = 1f }}))
            using (var shadowBrush = new LinearGradientBrush(Target, new LinearGradientBrushProperties { StartPoint = new RawVector2(x1, y1), EndPoint = new RawVector2(x1, y2) }, stops))
                Target.FillRoundedRectangle(new RoundedRectangle { Rect = new RawRectangleF(x1, y1, x2, y2), RadiusX = cornerRadius, RadiusY = cornerRadius }, shadowBrush);

            // The rectangle is drawn after the shadow so it covers the shadow's overlapping part.
            DrawRoundedRectanlge(brush, pen, rect, cornerRadius);
        }

        public override void PushClip(System.Drawing.RectangleF newClip)
        {
            RawRectangleF cr = new RawRectangleF(newClip.Left, newClip.Top, newClip.Right, newClip.Bottom);
            // The clip is aliased and axis-aligned, and each push must be matched by PopClip
            // within the same BeginDraw/EndDraw pair.
            Target.PushAxisAlignedClip(cr, AntialiasMode.Aliased);
        }
        public override void PopClip()
        {
            Target.PopAxisAlignedClip();
        }
        public override void TranslateTransform(int dx, int dy)
        {
            // Replaces the whole matrix while keeping the stored scale. The translation is applied
            // after scaling, so with scale 2 and dx 5 the point (10,0) lands at (25,0).
            Target.Transform = new Matrix3x2(transformScaleX, 0, 0, transformScaleY, dx, dy);
            _transformOffsetX = dx;
            _transformOffsetY = dy;
        }
        public override void ScaleTransform(float sx, float sy)
        {
            // Keeps the stored offsets, and overwrites any other transform that was set on the
            // target.
            Target.Transform = new Matrix3x2(sx, 0, 0, sy, _transformOffsetX, _transformOffsetY);
            transformScaleX = sx;
            transformScaleY = sy;
        }
        public override void ResetTransform()
        {
            // Returns to identity and clears the stored scale and offsets that TranslateTransform
            // and ScaleTransform combine.
            Target.Transform = new Matrix3x2(1, 0, 0, 1, 0, 0);
            transformScaleX = 1;
            transformScaleY = 1;
            _transformOffsetX = 0;
            _transformOffsetY = 0;
        }

        public override int TransformOffsetX
        {
            get { return _transformOffsetX; }
        }

        public override int TransformOffsetY
        {
            get { return _transformOffsetY; }
        }

        public override GraphicsDX CreateOffScreenBitmap(int width, int height)
        {
            // The off-screen surface is given this object as its parent.
            return new OffScreenGraphicsDX2D(this, width, height);
        }

        public override IBitmapDX PrepareImage(System.Drawing.Image image)
        {
            // The image is uploaded once to the current target so it can be drawn many times.
            return ImageToBitmap2DX(image);
        }

        public override void DrawImage(IBitmapDX image, System.Drawing.Rectangle targetRect)
        {
            (image as Prepared2DXData)?.CheckTarget(Target);
            // Only Prepared2DXData instances receive the current target; the image must also be an
            // IBitmapDX2D for the cast.
            Target.DrawBitmap(((IBitmapDX2D)image).Bitmap,
                new RawRectangleF(targetRect.X, targetRect.Y, targetRect.Right, targetRect.Bottom),
                1, BitmapInterpolationMode.Linear);
        }

        public override void DrawImage(IBitmapDX image, System.Drawing.Rectangle targetRect, System.Drawing.Rectangle sourceRect)
        {
            (image as Prepared2DXData)?.CheckTarget(Target);
            // The source rectangle selects a region in the bitmap's own pixels, which is stretched
            // into the target rectangle.
            Target.DrawBitmap(((IBitmapDX2D)image).Bitmap,
                new RawRectangleF(targetRect.X, targetRect.Y, targetRect.Right, targetRect.Bottom),
                1, BitmapInterpolationMode.Linear,
                new RawRectangleF(sourceRect.X, sourceRect.Y, sourceRect.Right, sourceRect.Bottom));
        }
        public override IBitmapDX GetBitmap()
        {
            // This window-backed surface offers no bitmap, so callers always get null.
            return null;
        }

        public override void Dispose()
        {
            // The worker pool is released first, before the resources that batches may still refer
            // to.
            workerPool?.Dispose();
            // Pens share these Direct2D brushes, so clearing the pen list after disposing the
            // brushes is enough for pens.
            foreach (IBrushDX2D brush in brushes)
                brush.Brush?.Dispose();
            brushes.Clear();
            pens.Clear();
            // The target is disposed before the factory that created it.
            Target?.Dispose();
            Factory2D?.Dispose();
            FactoryText?.Dispose();
            // The scratch brush is not in the brushes list, so it is disposed separately.
            currentColorBrush?.Dispose();
        }
    }
}
