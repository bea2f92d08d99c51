/*
 * Carries out the GraphicsDX drawing calls on a GDI+ Graphics held in FrameGraphics. FrameGraphics
 * is set by a constructor or a subclass, or replaced with each paint's Graphics by
 * HandlePaintEvent. Overloads that take an IPenDX or IBrushDX cast it to the GDI+ wrapper types
 * and draw with the wrapped object. Overloads without one use linePen and fillBrush, which
 * onPenChanged and onBrushChanged derive from the current Pen and Brush. Color-only overloads
 * recolor one shared SolidBrush or Pen instead of allocating. Each frame starts with BeginDraw,
 * which resets the clip and the clip stack and clears to BgColor; EndDraw does nothing.
 */
using Qualara.GUI;
using Qualara.Statistics;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Brush = System.Drawing.Brush;

namespace TorleNex.GraphicsDX
{
    /// <summary>
    /// Providing of GDI graphics implementation of GraphicsDX
    /// </summary>
    public class GraphicsDXGDI : GraphicsDX
    {
        /// <summary>
        /// The GDI+ brush inside the current Brush wrapper, used by the fill overloads that take no
        /// brush.
        /// </summary>
        private Brush fillBrush;
        /// <summary>
        /// An owned pen for the draw overloads that take no pen. It is created from the first
        /// PenDXGDI and afterwards updated in place, copying only Color and Width.
        /// </summary>
        private Pen linePen;

        /// <summary>
        /// Scratch objects for the Color overloads; each call overwrites the color, and for the pen
        /// the width, set by the previous call.
        /// </summary>
        private SolidBrush currentColorBrush;
        private Pen currentColorPen;

        protected override void onBrushChanged()
        {
            // A Brush that is not an IBrushDXGDI throws InvalidCastException; a null Brush leaves
            // fillBrush null.
            fillBrush = ((IBrushDXGDI)Brush)?.Brush;
        }

        protected override void onPenChanged()
        {
            // A Pen that is not a PenDXGDI leaves linePen unchanged.
            if (Pen is PenDXGDI pen)
            {
                if (linePen == null)
                    linePen = new Pen(pen.Color, pen.Width);
                else
                {
                    linePen.Color = pen.Color;
                    linePen.Width = pen.Width;
                }
            }
        }

        protected override void onAntialiasingChanged()
        {
            
            // Applies only to the current FrameGraphics. A Graphics assigned later, for example by
            // HandlePaintEvent, keeps its own text hint until this runs again, though BeginDraw
            // sets SmoothingMode on every frame.
            if (FrameGraphics != null)
            {
                FrameGraphics.SmoothingMode = Antialiasing ? SmoothingMode.HighQuality : SmoothingMode.None;
                FrameGraphics.TextRenderingHint = Antialiasing ? System.Drawing.Text.TextRenderingHint.ClearTypeGridFit : System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
            }
        }

        /// <summary>
        /// Must be set before any draw call, since every method here uses it without a check.
        /// </summary>
        public Graphics FrameGraphics { get; set; }

        /// <summary>
        /// Clips saved by PushClip. BeginDraw clears the stack so that pushes left unmatched in one
        /// frame do not carry into the next.
        /// </summary>
        private readonly Stack<Region> clipStack = new Stack<Region>();

        /// <summary>
        /// The control may be null, as for off-screen drawing; the pen and brush wrappers start at
        /// the default line color.
        /// </summary>
        public GraphicsDXGDI(Control control)
            : base(control)
        {            
            Brush = new ColorBrushDxgdi(DEFAULT_LINE_COLOR);
            Pen = new PenDXGDI(DEFAULT_LINE_COLOR);
            currentColorBrush = new SolidBrush(DEFAULT_LINE_COLOR);
            currentColorPen = new Pen(DEFAULT_LINE_COLOR);
        }

        /// <summary>
        /// Draws into a Graphics supplied by the caller, with no control.
        /// </summary>
        public GraphicsDXGDI(Graphics frameGraphics) : this((Control)null)
        {
            FrameGraphics = frameGraphics;
        }

        public override void BeginDraw(bool overlay = false)
        {
            // An overlay pass draws over the existing frame, so the clip, the clear and the
            // smoothing setting are left untouched.
            if (overlay)
            {
                return;
            }

            FrameGraphics.ResetClip(); // Reset Clip
            clipStack.Clear();
            FrameGraphics.Clear(BgColor);

            // Turn on anti-aliasing for drawing
            FrameGraphics.SmoothingMode = Antialiasing ? SmoothingMode.HighQuality : SmoothingMode.Default;
        }

        public override void EndDraw()
        {

        }

        public override void DrawString(string str, Font font, Color color, float x, float y, StringRenderOptions? renderOptions = null)
        {
            currentColorBrush.Color = color;
            DrawString(str, font, currentColorBrush, x, y, renderOptions);
        }

        public override void DrawString(string str, Font font, IBrushDX brush, float x, float y, StringRenderOptions? renderOptions = null)
        {
            DrawString(str, font, ((IBrushDXGDI)brush).Brush, x, y, renderOptions);
        }

        /// <summary>
        /// Each string is drawn at its own position with no render options, meaning near alignment
        /// and no rotation.
        /// </summary>
        public override void DrawStrings(DrawStringInfo[] strings, Font font, IBrushDX brush)
        {
            foreach (var si in strings)
            {
                DrawString(si.Text, font, brush, si.X, si.Y);
            }
        }

        private void DrawString(string str, Font font, Brush brush, float x, float y, StringRenderOptions? renderOptions = null)
        {
            // Only the origin is tested, so a string starting right of or below the surface is
            // skipped, while one starting left of or above it is still drawn.
            if (ScissorTest)
                if (x > Width || y > Height)
                    return;

            float dx = 0;
            float dy = 0;
            if(renderOptions != null)
            {
                if (renderOptions?.HorizontalAlignment != StringAlignment.Near || renderOptions?.VerticalAlignment != StringAlignment.Near)
                {
                    // Measuring happens only for non-near alignment. Example: text centered both
                    // ways, measured 40 by 10, at (100, 50) gives dx = -20 and dy = -5, so it is
                    // drawn from (80, 45).
                    var strSize = MeasureString(str, font);

                    if (renderOptions?.HorizontalAlignment == StringAlignment.Center)
                        dx = -strSize.Width / 2;
                    else if (renderOptions?.HorizontalAlignment == StringAlignment.Far)
                        dx = -strSize.Width;

                    if (renderOptions?.VerticalAlignment == StringAlignment.Center)
                        dy = -strSize.Height / 2;
                    else if (renderOptions?.VerticalAlignment == StringAlignment.Far)
                        dy = -strSize.Height;
                }
            }

            // For a rotation, the origin moves to (x, y) and the text is drawn at (dx, dy) in the
            // rotated frame, so it turns about its anchor point. The saved transform is restored
            // afterwards, so the caller's translation and scale remain.
            if (renderOptions != null && renderOptions?.RotationDegree != 0)
            {
                var graphicsTransform = FrameGraphics.Transform;

                FrameGraphics.TranslateTransform(x, y);
                FrameGraphics.RotateTransform(renderOptions?.RotationDegree ?? 0);

                FrameGraphics.DrawString(str, font, brush, dx, dy);

                FrameGraphics.Transform = graphicsTransform;
            }
            else
            {
                FrameGraphics.DrawString(str, font, brush, x + dx, y + dy);
            }
        }

        protected override void drawEllipse(float x, float y, float width, float height)
        {
            FrameGraphics.DrawEllipse(linePen, x, y, width, height);
        }

        protected override void drawEllipse(IPenDX pen, float x, float y, float width, float height)
        {
            FrameGraphics.DrawEllipse(((PenDXGDI)pen).Pen, x, y, width, height);
        }

        public override void DrawEllipse(Color color, Rectangle rect, float lineWidth = 1)
        {
            // The width set here stays on the shared pen until the next call changes it.
            currentColorPen.Color = color;
            currentColorPen.Width = lineWidth;
            FrameGraphics.DrawEllipse(currentColorPen, rect);
        }

        protected override void drawLine(float x1, float y1, float x2, float y2)
        {
            FrameGraphics.DrawLine(linePen, x1, y1, x2, y2);
        }

        protected override void drawLine(IPenDX pen, float x1, float y1, float x2, float y2)
        {
            FrameGraphics.DrawLine(((PenDXGDI)pen).Pen, x1, y1, x2, y2);
        }

        protected override void drawPolygon(PointF[] points)
        {
            FrameGraphics.DrawPolygon(linePen, points);
        }

        protected override void drawPolygon(IPenDX pen, PointF[] points)
        {
            FrameGraphics.DrawPolygon(((PenDXGDI)pen).Pen, points);
        }

        protected override void drawRectangle(float x, float y, float width, float height)
        {
            FrameGraphics.DrawRectangle(linePen, x, y, width, height);
        }

        protected override void drawRectangle(IPenDX pen, float x, float y, float width, float height)
        {
            FrameGraphics.DrawRectangle(((PenDXGDI)pen).Pen, x, y, width, height);
        }

        protected override void fillEllipse(float x, float y, float width, float height)
        {
            FrameGraphics.FillEllipse(fillBrush, x, y, width, height);
        }

        protected override void fillEllipse(IBrushDX brush, float x, float y, float width, float height)
        {
            FrameGraphics.FillEllipse(((ColorBrushDxgdi)brush).Brush, x, y, width, height);
        }

        protected override void fillPolygon(PointF[] points)
        {
            FrameGraphics.FillPolygon(fillBrush, points);
        }

        protected override void fillPolygon(IBrushDX brush, PointF[] points)
        {
            FrameGraphics.FillPolygon(((IBrushDXGDI)brush).Brush, points);
        }

        /// <summary>
        /// The fill comes before the outline so the outline stays visible on top; a null brush or
        /// pen skips that part.
        /// </summary>
        public override void DrawFilledPolygon(IBrushDX brush, IPenDX pen, System.Drawing.Point[] points)
        {
            if(brush != null)
                FrameGraphics.FillPolygon(((IBrushDXGDI)brush).Brush, points);

            if (pen != null)
                FrameGraphics.DrawPolygon(((PenDXGDI)pen).Pen, points);
        }

        /// <summary>
        /// The path is built once here, so the same polygon can be filled or outlined in many
        /// frames without being rebuilt.
        /// </summary>
        public override IPolygonDX PreparePolygon(System.Drawing.Point[] points)
        {
            return new PolygonDXGdi(points);
        }

        public override void DrawFilledPolygon(IBrushDX brush, IPenDX pen, IPolygonDX polygon)
        {
            var path = ((PolygonDXGdi)polygon).Path;
            if (brush != null)
                FrameGraphics.FillPath(((IBrushDXGDI)brush).Brush, path);

            if (pen != null)
                FrameGraphics.DrawPath(((PenDXGDI)pen).Pen, path);
        }

        public override void FillPolygon(IBrushDX brush, IPolygonDX polygon)
        {
            var path = ((PolygonDXGdi)polygon).Path;
            FrameGraphics.FillPath(((IBrushDXGDI)brush).Brush, path);
        }

        protected override void fillRectangle(float x, float y, float width, float height)
        {
            FrameGraphics.FillRectangle(fillBrush, x, y, width, height);
        }

        protected override void fillRectangle(IBrushDX brush, float x, float y, float width, float height)
        {
            FrameGraphics.FillRectangle(((IBrushDXGDI)brush).Brush, x, y, width, height);
        }

        public override void FillRectangle(Color color, Rectangle rect)
        {
            currentColorBrush.Color = color;
            FrameGraphics.FillRectangle(currentColorBrush, rect);
        }

        /// <summary>
        /// The fill and outline flags are not stored; FillRectangles decides from its brush and pen
        /// arguments. The array is kept by reference, and a rectsCount of -1 means the whole array.
        /// </summary>
        public override IRectanglesDX PrepareRectangles(Rectangle[] rects, bool fill = true, bool outline = false, int rectsCount = -1)
        {
            return new RectanglesDXGDI(rects, rectsCount);
        }

        /// <summary>
        /// Each point becomes a square whose side is radius, centered on the point.
        /// </summary>
        public override IRectanglesDX PreparePoints(System.Drawing.Point[] points, int radius)
        {
            return new RectanglesDXGDI(points, radius);
        }

        public override void FillRectangles(IBrushDX brush, IRectanglesDX rectangles, IPenDX outlinePen = null)
        {
            // One of three loops is chosen by which of brush and pen are non-null, and with both
            // null nothing is drawn. With ScissorTest set, a rectangle is drawn if it touches the
            // area from 0 to Width and 0 to Height, edges included. With Width 100, one at Left
            // 120 is skipped and one with Right 0 is drawn.
            var dxRectangles = (RectanglesDXGDI)rectangles;
            if (brush != null && outlinePen != null)
            {
                var brushGdi = ((IBrushDXGDI)brush).Brush;
                var penGdi = ((PenDXGDI)outlinePen).Pen;
                for (int rIndex = 0; rIndex < dxRectangles.Count; rIndex++)
                {
                    var rect = dxRectangles.Rectangles[rIndex];
                    if ((!ScissorTest || (rect.Right >= 0 && rect.Bottom >= 0 && rect.Left <= Width && rect.Top <= Height)))
                    {
                        FrameGraphics.FillRectangle(brushGdi, rect);
                        // The outline is drawn after the fill so the border stays on top.
                        FrameGraphics.DrawRectangle(penGdi, rect);
                    }
                }
            }
            else if (brush != null)
            {
                var brushGdi = ((IBrushDXGDI)brush).Brush;
                for (int rIndex = 0; rIndex < dxRectangles.Count; rIndex++)
                {
                    var rect = dxRectangles.Rectangles[rIndex];
                    if ((!ScissorTest || (rect.Right >= 0 && rect.Bottom >= 0 && rect.Left <= Width && rect.Top <= Height)))
                        FrameGraphics.FillRectangle(brushGdi, rect);
                }
            }
            else if (outlinePen != null)
            {
                var penGdi = ((PenDXGDI)outlinePen).Pen;
                for (int rIndex = 0; rIndex < dxRectangles.Count; rIndex++)
                {
                    var rect = dxRectangles.Rectangles[rIndex];
                    if ((!ScissorTest || (rect.Right >= 0 && rect.Bottom >= 0 && rect.Left <= Width && rect.Top <= Height)))
                        FrameGraphics.DrawRectangle(penGdi, rect);
                }
            }
        }

        protected override void drawImage(Image image, float x, float y)
        {
            FrameGraphics.DrawImage(image, x, y);
        }

        protected override void drawImage(Image image, Rectangle targetRect)
        {
            FrameGraphics.DrawImage(image, targetRect);
        }

        public override IPenDX CreatePen(Color color, float width = 1)
        {
            return new PenDXGDI(color, width);
        }

        public override IPenDX CreateGradientPen(Point pointStart, Point pointEnd, Color colorStart, Color colorEnd, float width = 1)
        {
            return new PenDXGDI(new GradientBrushDxgdi(pointStart, pointEnd, colorStart, colorEnd), width);
        }

        public override IBrushDX CreateBrush(Color color)
        {
            return new ColorBrushDxgdi(color);
        }

        public override IBrushDX CreateGradientBrush(Point pointStart, Point pointEnd, Color colorStart, Color colorEnd)
        {
            return new GradientBrushDxgdi(pointStart, pointEnd, colorStart, colorEnd);
        }

        public override void Clear(Color color)
        {
            FrameGraphics.Clear(color);
        }

        public override SizeF MeasureString(string str, Font font)
        {
            return FrameGraphics.MeasureString(str, font);            
        }
        
        public override void DrawRoundedRectanlge(IBrushDX brush, IPenDX pen, Rectangle rect, int radius)
        {
            // The as-casts pass null for a brush or pen of another type.
            FrameGraphics.FillRoundRectangle((brush as ColorBrushDxgdi)?.Brush, (pen as PenDXGDI)?.Pen, rect, radius);
        }

        public override void DrawFilledRectangleWithShadow(IPenDX pen, IBrushDX brush, Rectangle rect, int offset = 3, int cornerRadius = 0)
        {
            FrameGraphics.DrawFilledRectangleWithShadow((pen as PenDXGDI)?.Pen, (brush as ColorBrushDxgdi)?.Brush, rect, offset, cornerRadius);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void HandlePaintEvent(PaintEventArgs e)
        {
            // The paint's Graphics belongs to that paint event, so drawing through it is valid
            // only while the paint is being handled.
            FrameGraphics = e.Graphics;
        }

        public override void PushClip(RectangleF newClip)
        {
            // Graphics.Clip returns a copy, so the saved region is not changed by later clipping.
            // SetClip replaces the clip instead of intersecting it, so an inner clip can reach
            // past an outer one.
            clipStack.Push(FrameGraphics.Clip);
            FrameGraphics.SetClip(newClip);
        }

        /// <summary>
        /// Popping an empty stack throws InvalidOperationException, so each PopClip needs an
        /// earlier PushClip in the same frame.
        /// </summary>
        public override void PopClip()
        {
            // Restores the clip saved by the matching PushClip.
            FrameGraphics.Clip = clipStack.Pop();
        }

        public override void TranslateTransform(int dx, int dy)
        {
            FrameGraphics.TranslateTransform(dx, dy);
        }

        public override void ScaleTransform(float sx, float sy)
        {
            FrameGraphics.ScaleTransform(sx, sy);
        }

        public override void ResetTransform()
        {
            FrameGraphics.ResetTransform();
        }

        public override int TransformOffsetX
        {
            // The translation part of the current matrix, truncated toward zero to whole pixels.
            get{  return (int)FrameGraphics.Transform.OffsetX; }
        }

        public override int TransformOffsetY
        {
            get { return (int)FrameGraphics.Transform.OffsetY; }
        }

        /// <summary>
        /// Always a GDI+ bitmap surface, on every platform.
        /// </summary>
        public override GraphicsDX CreateOffScreenBitmap(int width, int height)
        {
            return new BitmapGraphicsDXGDI(width, height);
        }

        public override IBitmapDX PrepareImage(Image image)
        {
            // The image is wrapped, not copied; disposing the returned wrapper disposes the image.
            return new BitmapGDI(image);
        }

        public override void DrawImage(IBitmapDX image, Rectangle targetRect)
        {
            drawImage(((BitmapGDI)image).Bitmap, targetRect);
        }

        public override void DrawImage(IBitmapDX image, Rectangle targetRect, Rectangle sourceRect)
        {
            // sourceRect is measured in pixels of the image and is stretched to fill targetRect.
            FrameGraphics.DrawImage(((BitmapGDI)image).Bitmap, targetRect, sourceRect, GraphicsUnit.Pixel);
        }

        public override IBitmapDX GetBitmap()
        {
            // A surface that draws into a paint's Graphics has no bitmap to return;
            // BitmapGraphicsDXGDI overrides this.
            return null;
        }

        public override void Dispose()
        {
            // FrameGraphics is not disposed here. fillBrush is the current Brush wrapper's own
            // brush, so that brush is disposed too.
            linePen?.Dispose();
            linePen = null;

            fillBrush?.Dispose();
            fillBrush = null;

            currentColorBrush?.Dispose();
            currentColorBrush = null;

            currentColorPen?.Dispose();
            currentColorPen = null;
        }        
    }    
}
