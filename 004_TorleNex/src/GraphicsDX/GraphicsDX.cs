/*
 * Defines the abstract drawing surface that back ends implement, plus the value types and resource
 * interfaces they exchange. GraphicsDX holds shared state: background color, current brush and
 * pen, antialiasing, scissor flag and size. The setters for background, brush, pen and
 * antialiasing call a protected hook so a subclass can react. Many public Draw/Fill overloads take
 * ints, floats, Points or Rectangles and reduce them to a small set of protected float-based
 * primitives, copying Point arrays into new PointF arrays on the way. Pens, brushes, bitmaps,
 * polygons and rectangle sets come from the back end's Create and Prepare methods and are
 * IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

using Qualara;
using Qualara.IO;

using JetBrains.Annotations;

using TorleNex.Common;

namespace TorleNex.GraphicsDX
{
    public abstract class GraphicsDX : IDisposable
    {
        /// <summary>
        /// Default background.
        /// </summary>
        public static Color DEFAULT_BG_COLOR = Color.White;

        /// <summary>
        /// Default line color.
        /// </summary>
        public static Color DEFAULT_LINE_COLOR = Color.Black;

        /// <summary>
        /// Default line width.
        /// </summary>
        public const float DEFAULT_LINE_WIDTH = 1.0f;

        /// <summary>
        /// Optional layout passed to DrawString; DrawVerticalString fills it with a 90-degree
        /// rotation and the same Near or Far alignment on both axes.
        /// </summary>
        public struct StringRenderOptions {
            public StringAlignment HorizontalAlignment;
            public StringAlignment VerticalAlignment;
            public float RotationDegree;
        }

        /// <summary>
        /// The initializers give every subclass a white background with antialiasing and scissor
        /// testing on, without calling any change hook for these starting values.
        /// </summary>
        private Color _bgColor = DEFAULT_BG_COLOR;
        private bool _antialiasing = true;
        private bool _scissorTest = true;

        /// <summary>
        /// The WinForms control this surface serves; set only by the constructor and readable by
        /// subclasses.
        /// </summary>
        protected System.Windows.Forms.Control control;

        /// <summary>
        /// The color outside polygons and other objects.
        /// </summary>
        public virtual Color BgColor {
            get => _bgColor;
            set {
                // The value is stored before the hook runs, so an override of onBgColorChanged
                // sees the new color; the hook fires even when the color is unchanged.
                _bgColor = value;
                onBgColorChanged();
            }
        }

        /// <summary>
        /// Empty in the base class; a subclass may override it to rebuild anything that depends on
        /// the background.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual void onBgColorChanged() {}
        
        /// <summary>
        /// No initializer assigns a brush, so Brush is null until a caller sets it.
        /// </summary>
        private IBrushDX _brush;

        /// <summary>
        /// The current brush for drawing text etc.
        /// </summary>
        public IBrushDX Brush {
            get => _brush;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set {
                // There is no null check: assigning null is accepted and still calls
                // onBrushChanged.
                _brush = value;
                onBrushChanged();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual void onBrushChanged() {}
        
        private IPenDX _pen;

        /// <summary>
        /// Primary pen.
        /// </summary>
        /// <remarks>Can be null</remarks>
        public virtual IPenDX Pen {
            get => _pen;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set {
                // Same pattern as Brush: stored first, then onPenChanged runs, with null allowed.
                _pen = value;
                onPenChanged();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual void onPenChanged() {}

        /// <summary>
        /// A value indicating whether anti-aliasing should be used when drawing lines.
        /// </summary>
        public virtual bool Antialiasing {
            get => _antialiasing;
            set {
                // Stored before onAntialiasingChanged runs, so a subclass reading Antialiasing in
                // the hook gets the new value.
                _antialiasing = value;
                onAntialiasingChanged();
            }
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual void onAntialiasingChanged() {}
        
        /// <summary>
        /// Nothing in this class sets or reads the logger, so it stays null unless a caller assigns
        /// one.
        /// </summary>
        public IMessageLogger MessageLogger { get; set; }

        /// <summary>
        /// A plain flag with no change hook, unlike the other settings; it starts out true.
        /// </summary>
        public bool ScissorTest {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _scissorTest;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => _scissorTest = value;
        }

        /// <summary>
        /// Width and Height stay 0 here; they get values only when Resize is called.
        /// </summary>
        protected GraphicsDX(System.Windows.Forms.Control control) {
            this.control = control; }

        /// <summary>
        /// Both frame brackets are empty in the base, which also ignores the overlay flag.
        /// </summary>
        public virtual void BeginDraw(bool overlay = false) {}

        public virtual void EndDraw() {}

        /// <summary>
        /// Each shape has a pair of primitives: one taking an explicit pen or brush and one
        /// without. The public overloads below convert their arguments to floats and call one of
        /// these.
        /// </summary>
        protected abstract void drawLine(IPenDX pen, float x1, float y1, float x2, float y2);
        protected abstract void drawLine(float x1, float y1, float x2, float y2);
        
        protected abstract void drawEllipse(float x, float y, float width, float height);
        protected abstract void drawEllipse(IPenDX pen, float x, float y, float width, float height);
        
        protected abstract void drawRectangle(float x, float y, float width, float height);
        protected abstract void drawRectangle(IPenDX pen, float x, float y, float width, float height);
        
        protected abstract void drawPolygon(PointF[] points);
        protected abstract void drawPolygon(IPenDX pen, PointF[] points);
        
        protected abstract void fillRectangle(float x, float y, float width, float height);
        protected abstract void fillRectangle(IBrushDX brush, float x, float y, float width, float height);
        
        protected abstract void fillEllipse(float x, float y, float width, float height);
        protected abstract void fillEllipse(IBrushDX brush, float x, float y, float width, float height);
        
        protected abstract void fillPolygon(PointF[] points);
        protected abstract void fillPolygon(IBrushDX brush, PointF[] points);

        protected abstract void drawImage(Image image, float x, float y);
        protected abstract void drawImage(Image image, Rectangle targetRect);

        /// <summary>
        /// The default width of 1.0 equals DEFAULT_LINE_WIDTH.
        /// </summary>
        public abstract IPenDX CreatePen(Color color, float width = 1.0f);
        /// <summary>
        /// RenderShiftSelectionRectangle passes two points that share x = 0, which gives a gradient
        /// that changes only along y.
        /// </summary>
        public abstract IPenDX CreateGradientPen(Point pointStart, Point pointEnd, Color colorStart, Color colorEnd, float width = 1.0f);
        
        public abstract IBrushDX CreateBrush(Color color);
        public abstract IBrushDX CreateGradientBrush(Point pointStart, Point pointEnd, Color colorStart, Color colorEnd);

        /// <summary>
        /// Clears screen with specified background color.
        /// </summary>
        public abstract void Clear(Color color);

        #region Draw/Fill string

        public abstract void DrawString(string str, Font font, Color color, float x, float y, StringRenderOptions? renderOptions = null);
        public abstract void DrawString(string str, Font font, IBrushDX brush, float x, float y, StringRenderOptions? renderOptions = null);
        /// <summary>
        /// Draws a batch with one font and brush; each DrawStringInfo carries its own text and
        /// position.
        /// </summary>
        public abstract void DrawStrings(DrawStringInfo[] strings, Font font, IBrushDX brush);

        public virtual void DrawVerticalString(string str, Font font, Color color, int x, int y, bool anchorTop)
        {
            // The int coordinates widen to float. anchorTop = true selects Near for both
            // alignments, anchorTop = false selects Far for both.
            DrawString(str, font, color, x, y,
                new StringRenderOptions {
                    RotationDegree = 90,
                    HorizontalAlignment = anchorTop ? StringAlignment.Near : StringAlignment.Far,
                    VerticalAlignment = anchorTop ? StringAlignment.Near : StringAlignment.Far });
        }

        /// <summary>
        /// Measure size of rendered string.
        /// </summary>
        /// <param name="str">Text to measure size.</param>
        /// <param name="font">Rendered font.</param>
        /// <returns>Size of rendered string.</returns>
        public abstract SizeF MeasureString(string str, Font font);

        #endregion
        
        #region Clipping

        public abstract void PushClip(RectangleF newClip);
        public abstract void PopClip();

        /// <summary>
        /// Works with TemporarilyClipTo: Dispose calls PopClip once. The struct is boxed when
        /// returned as IDisposable, and each Dispose call on that box pops again.
        /// </summary>
        private readonly struct ClipRestorer: IDisposable
        {
            private readonly GraphicsDX parent;

            public ClipRestorer(GraphicsDX parent) {
                this.parent = parent; }

            public void Dispose() {
                parent.PopClip(); }
        }

        public IDisposable TemporarilyClipTo(Rectangle rect) {
            // The Rectangle converts implicitly to RectangleF. Dispose the result once, in nesting
            // order, e.g. using (g.TemporarilyClipTo(r)) { ... }, so every push is matched by a
            // pop.
            PushClip(rect);
            return new ClipRestorer(this);
        }

        #endregion

        #region Transformation

        /// <summary>
        /// Translation takes whole pixels, matching the int offsets reported by TransformOffsetX
        /// and TransformOffsetY.
        /// </summary>
        public abstract void TranslateTransform(int dx, int dy);
        public abstract void ScaleTransform(float sx, float sy);
        public abstract void ResetTransform();

        public abstract int TransformOffsetX { get; }
        public abstract int TransformOffsetY { get; }

        #endregion

        /// <summary>
        /// Set by Resize and zero before the first call; CompositeRenderer takes its bitmap size
        /// and clip rectangle from these values.
        /// </summary>
        public int Width { get; protected set; }
        public int Height { get; protected set; }

        /// <summary>
        /// This method is called when rendering control is resized.
        /// </summary>
        /// <param name="width">Visible region width.</param>
        /// <param name="height">Visible region height.</param>
        public virtual void Resize(int width, int height) {
            // The base only records the size, so an override that skips base.Resize leaves Width
            // and Height unchanged.
            Width = width;
            Height = height; }

        /// <summary>
        /// Abstract, so each subclass decides what it releases.
        /// </summary>
        public abstract void Dispose();
        
        public void DrawLine(float x1, float y1, float x2, float y2) { drawLine(x1, y1, x2, y2); }

        /// <summary>
        /// Each int coordinate widens to float, so this overload and the float one reach the same
        /// primitive.
        /// </summary>
        public void DrawLine(int x1, int y1, int x2, int y2) { drawLine(x1, y1, x2, y2); }

        public void DrawLine(Point pt1, Point pt2) { drawLine(pt1.X, pt1.Y, pt2.X, pt2.Y); }

        public void DrawLine(PointF pt1, PointF pt2) { drawLine(pt1.X, pt1.Y, pt2.X, pt2.Y); }


                /// <summary>
                /// The pen overloads pass the given pen through unchanged; whatever is in the Pen
                /// property is not involved at this level.
                /// </summary>
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawLine(IPenDX pen, Point pt1, Point pt2) { drawLine(pen, pt1.X, pt1.Y, pt2.X, pt2.Y); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawLine(IPenDX pen, PointF pt1, PointF pt2) { drawLine(pen, pt1.X, pt1.Y, pt2.X, pt2.Y); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawLine(IPenDX pen, int x1, int y1, int x2, int y2) { drawLine(pen, x1, y1, x2, y2); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawLine(IPenDX pen, float x1, float y1, float x2, float y2) { drawLine(pen, x1, y1, x2, y2); }

        /// <summary>
        /// Reads the array as separate pairs, not a connected line: [p0, p1, p2, p3] draws p0-p1
        /// and p2-p3. Integer division drops an odd last point, e.g. 5 points give 2 segments, and
        /// an array of 0 or 1 points draws nothing.
        /// </summary>
        public virtual void DrawLines(PointF[] points)
        {
            for (var i = 0; i < points.Length / 2; i++)
            {
                var a = points[i * 2];
                var b = points[i * 2 + 1];
                drawLine(a.X, a.Y, b.X, b.Y);
            }
        }


        /// <summary>
        /// Draws ellipse. X and Y denote top-left corner of the bounding rectangle.
        /// </summary>
        /// <param name="x">X-coordinate of the left boundary of bounding rectangle.</param>
        /// <param name="y">Y-coordinate of the top boundary of bounding rectangle.</param>
        /// <param name="width">Width of bounding rectangle.</param>
        /// <param name="height">Height of bounding rectangle.</param>
        public void DrawEllipse(int x, int y, int width, int height) { drawEllipse(x, y, width, height); }

        public void DrawEllipse(float x, float y, float width, float height) { drawEllipse(x, y, width, height); }

        /// <summary>
        /// The rectangle's Left, Top, Width and Height become the ellipse's bounding box, as the
        /// summary above describes.
        /// </summary>
        public void DrawEllipse(RectangleF rect) { drawEllipse(rect.Left, rect.Top, rect.Width, rect.Height); }

        public void DrawEllipse(Rectangle rect) { drawEllipse(rect.Left, rect.Top, rect.Width, rect.Height); }



        public void DrawEllipse(IPenDX pen, int x, int y, int width, int height) { drawEllipse(pen, x, y, width, height); }

        public void DrawEllipse(IPenDX pen, float x, float y, float width, float height) { drawEllipse(pen, x, y, width, height); }

        public void DrawEllipse(IPenDX pen, RectangleF rect) { drawEllipse(pen, rect.Left, rect.Top, rect.Width, rect.Height); }

        public void DrawEllipse(IPenDX pen, Rectangle rect) { drawEllipse(pen, rect.Left, rect.Top, rect.Width, rect.Height); }

        /// <summary>
        /// Draws rectangle.
        /// </summary>
        /// <param name="x">X-coordinate of the left boundary.</param>
        /// <param name="y">Y-coordinate of the top boundary.</param>
        /// <param name="width">Width of bounding rectangle.</param>
        /// <param name="height">Height of bounding rectangle.</param>
        public void DrawRectangle(int x, int y, int width, int height) { drawRectangle(x, y, width, height); }

        public void DrawRectangle(float x, float y, float width, float height) { drawRectangle(x, y, width, height); }

        public void DrawRectangle(Rectangle rect) { drawRectangle(rect.Left, rect.Top, rect.Width, rect.Height); }

        public void DrawRectangle(RectangleF rect) { drawRectangle(rect.Left, rect.Top, rect.Width, rect.Height); }

        
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawRectangle(IPenDX pen, int x, int y, int width, int height) { drawRectangle(pen, x, y, width, height); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawRectangle(IPenDX pen, float x, float y, float width, float height) { drawRectangle(pen, x, y, width, height); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawRectangle(IPenDX pen, Rectangle rect) { drawRectangle(pen, rect.Left, rect.Top, rect.Width, rect.Height); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawRectangle(IPenDX pen, RectangleF rect) { drawRectangle(pen, rect.Left, rect.Top, rect.Width, rect.Height); }

        /// <summary>
        /// Each rectangle goes in array order to the pen-less primitive; an empty array draws
        /// nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DrawRectangles(Rectangle[] rects) {
            foreach (var rect in rects)
                drawRectangle(rect.Left, rect.Top, rect.Width, rect.Height);
        }


        /// <summary>
        /// Draws polygon with specified point coordinates.
        /// </summary>
        /// <param name="points">Polygon vertices.</param>
        public void DrawPolygon(Point[] points) { drawPolygon(points.Select(static p => new PointF(p.X, p.Y)).ToArray()); }

        /// <summary>
        /// The PointF array passes through as is, with no copy.
        /// </summary>
        public void DrawPolygon(PointF[] points) { drawPolygon(points); }


        /// <summary>
        /// Point arrays are copied into a new PointF array through LINQ on every call, so the int
        /// overloads allocate while the PointF ones do not.
        /// </summary>
        public void DrawPolygon(IPenDX pen, Point[] points) { drawPolygon(pen, points.Select(static p => new PointF(p.X, p.Y)).ToArray()); }
        
        public void DrawPolygon(IPenDX pen, PointF[] points) { drawPolygon(pen, points); }


        /// <summary>
        /// Fills rectangle, taken corners of bounding rectangle.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(Rectangle rect) { fillRectangle(rect.Left, rect.Top, rect.Width, rect.Height); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(RectangleF rect) { fillRectangle(rect.Left, rect.Top, rect.Width, rect.Height); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(float x, float y, float width, float height) { fillRectangle(x, y, width, height); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(int x, int y, int width, int height) { fillRectangle(x, y, width, height); }


                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(IBrushDX brush, Rectangle rect) { fillRectangle(brush, rect.Left, rect.Top, rect.Width, rect.Height); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(IBrushDX brush, RectangleF rect) { fillRectangle(brush, rect.Left, rect.Top, rect.Width, rect.Height); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(IBrushDX brush, float x, float y, float width, float height) { fillRectangle(brush, x, y, width, height); }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void FillRectangle(IBrushDX brush, int x, int y, int width, int height) { fillRectangle(brush, x, y, width, height); }


        /// <summary>
        /// Draws rectangle and fills it.
        /// </summary>
        public virtual void DrawFilledRectangle([CanBeNull] IPenDX pen, [CanBeNull] IBrushDX brush, Rectangle rect)
        {
            // Either pen or brush may be null, which skips that part. The fill is drawn before the
            // outline, so the whole stroke stays on top of it.
            if (brush != null)
                fillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
            if (pen != null)
                drawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Fills array of rectangles taken with current brush.
        /// </summary>
        /// <param name="rects">Rectangles to be filled.</param>
        /// <param name="rectsCount">Number of rectangles to be filled; -1 for the entire array.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual void FillRectangles(Rectangle[] rects, int rectsCount = -1)
        {
            // A negative count, such as the default -1, means the whole array. A count above
            // rects.Length throws IndexOutOfRangeException once i passes the end. E.g. ten
            // rectangles with rectsCount 4 fill rects[0] to rects[3].
            if (rectsCount < 0)
                rectsCount = rects.Length;
            for (var i = 0; i < rectsCount; i++)
                fillRectangle(rects[i].Left, rects[i].Top, rects[i].Width, rects[i].Height);
        }


        /// <summary>
        /// Color.Empty stands for "no color" and yields null, which suits the null-tolerant pen
        /// parameters such as DrawFilledRectangle's. Color.Transparent is not Empty and still
        /// creates a pen.
        /// </summary>
        public IPenDX CreatePenOrNull(Color color, float width = 1.0f) {
            if (!color.IsEmpty)
                return CreatePen(color, width);
            return null;
        }
        /// <summary>
        /// Same rule as CreatePenOrNull: Color.Empty gives null instead of a brush.
        /// </summary>
        public IBrushDX CreateBrushOrNull(Color color) {
            if (!color.IsEmpty)
                return CreateBrush(color);
            return null;
        }

        public abstract void DrawEllipse(Color color, Rectangle rect, float lineWidth = 1f);

        /// <summary>
        /// Draws filled polygon.
        /// </summary>
        /// <param name="brush">Brush for fill.</param>
        /// <param name="pen">Pen for stroke.</param>
        /// <param name="points">Polygon vertices positions.</param>
        public abstract void DrawFilledPolygon([CanBeNull] IBrushDX brush, [CanBeNull] IPenDX pen, [NotNull] Point[] points);

        /// <summary>
        /// Builds geometry once so DrawFilledPolygon, FillPolygon and IPolygonDX.ContainsPoint can
        /// reuse it; the result is IDisposable.
        /// </summary>
        public abstract IPolygonDX PreparePolygon(Point[] points);

        /// <summary>
        /// Draws filled polygon using prepare geometry.
        /// </summary>
        /// <param name="brush">Brush for fill.</param>
        /// <param name="pen">Pen for stroke.</param>
        /// <param name="polygon">Polygon geometry created with PreparePolygon method.</param>
        public abstract void DrawFilledPolygon([CanBeNull] IBrushDX brush, [CanBeNull] IPenDX pen, [NotNull] IPolygonDX polygon);

        /// <summary>
        /// Fills polygon using prepared geometry.
        /// </summary>
        /// <param name="brush">Brush to fill polygon with.</param>
        /// <param name="polygon">Polygon geometry created with PreparePolygon method.</param>
        public abstract void FillPolygon(IBrushDX brush, IPolygonDX polygon);
        
        /// <summary>
        /// Fills rectangle by specified color.
        /// </summary>
        public abstract void FillRectangle(Color color, Rectangle rect);
        /// <summary>
        /// Prepares geometry for array of rectangles.
        /// </summary>
        /// <param name="rects">Rectangles geometry.</param>
        /// <param name="fill">Prepare for fill.</param>
        /// <param name="outline">Prepare for outline.</param>
        /// <param name="rectsCount">Rectangles to prepare.</param>
        public abstract IRectanglesDX PrepareRectangles(Rectangle[] rects, bool fill = true, bool outline = false, int rectsCount = -1);

        /// <summary>
        /// Prepares geometry from points (e.g. for snap points render).
        /// </summary>
        public abstract IRectanglesDX PreparePoints(Point[] points, int radius);

        /// <summary>
        /// Fills rectangles using prepared geometry.
        /// </summary>
        /// <param name="brush">Brush to fill rectangles with.</param>
        /// <param name="rectangles">Rectangles geometry.</param>
        /// <param name="outlinePen">Outline pen (or null for no outline)</param>
        public abstract void FillRectangles([CanBeNull] IBrushDX brush, IRectanglesDX rectangles, IPenDX outlinePen = null);

        /// <summary>
        /// The brush-less overloads convert any rectangle or int form to floats for the same
        /// primitive.
        /// </summary>
        public void FillEllipse(Rectangle rect) { fillEllipse(rect.Left, rect.Top, rect.Width, rect.Height); }
        public void FillEllipse(RectangleF rect) { fillEllipse(rect.Left, rect.Top, rect.Width, rect.Height); }
        public void FillEllipse(float x, float y, float width, float height) { fillEllipse(x, y, width, height); }
        public void FillEllipse(int x, int y, int width, int height) { fillEllipse(x, y, width, height); }

        /// <summary>
        /// The brush argument goes through unchanged, as with the pen overloads above.
        /// </summary>
        public void FillEllipse(IBrushDX brush, Rectangle rect) { fillEllipse(brush, rect.Left, rect.Top, rect.Width, rect.Height); }
        public void FillEllipse(IBrushDX brush, RectangleF rect) { fillEllipse(brush, rect.Left, rect.Top, rect.Width, rect.Height); }
        public void FillEllipse(IBrushDX brush, float x, float y, float width, float height) { fillEllipse(brush, x, y, width, height); }
        public void FillEllipse(IBrushDX brush, int x, int y, int width, int height) { fillEllipse(brush, x, y, width, height); }
        
        /// <summary>
        /// Fills each rectangle's ellipse in array order with the brush-less primitive; an empty
        /// array fills nothing.
        /// </summary>
        public virtual void FillEllipses(RectangleF[] rects) {
            foreach (var rect in rects)
                fillEllipse(rect.Left, rect.Top, rect.Width, rect.Height);
        }
        
        
        public void FillPolygon(PointF[] points) { fillPolygon(points); }
        /// <summary>
        /// The same per-call Point-to-PointF copy as DrawPolygon(Point[]).
        /// </summary>
        public void FillPolygon(Point[] points) { fillPolygon(points.Select(static r => new PointF(r.X, r.Y)).ToArray()); }
        public void FillPolygon(IBrushDX brush, PointF[] points) { fillPolygon(brush, points); }
        public void FillPolygon(IBrushDX brush, Point[] points) { fillPolygon(brush, points.Select(static r => new PointF(r.X, r.Y)).ToArray()); }

        /// <summary>
        /// Draws image.
        /// </summary>
        /// <param name="image">Image to be drawn in x, y coordinates.</param>
        public void DrawImage(Image image, float x, float y) { drawImage(image, x, y); }

        /// <summary>
        /// CompositeRenderer uses the (x, y) form of DrawImage to place its GDI bitmap at the
        /// origin.
        /// </summary>
        public void DrawImage(Image image, Rectangle targetRect) {
            drawImage(image, targetRect);
        }

        /// <summary>
        /// These overloads take an IBitmapDX, which comes from PrepareImage or GetBitmap.
        /// </summary>
        public abstract void DrawImage(IBitmapDX image, Rectangle targetRect);
        public abstract void DrawImage(IBitmapDX image, Rectangle targetRect, Rectangle sourceRect);
        
        /// <summary>
        /// Returns another GraphicsDX, so the same drawing calls can target an off-screen surface.
        /// </summary>
        public abstract GraphicsDX CreateOffScreenBitmap(int width, int height);
        public abstract IBitmapDX PrepareImage(Image image);
        public abstract IBitmapDX GetBitmap();

        public abstract void DrawRoundedRectanlge([CanBeNull] IBrushDX brush, [CanBeNull] IPenDX pen, Rectangle rect, int radius);

        /// <summary>
        /// Renders shift-selection rectangle with a Cyan-to-DarkBlue gradient border.
        /// </summary>
        public void RenderShiftSelectionRectangle(Rectangle rect, IBrushDX fillBrush = null)
        {
            // needDispose records whether the brush was made here, so the finally block disposes
            // only that brush and leaves a caller's brush alone.
            bool needDispose = false;
            if (fillBrush == null) {
                fillBrush = CreateBrush(TorleNex.Common.RenderExtensions.SHIFT_ZOOM_COLOR);
                needDispose = true;
            }
            try {
                // The fill is drawn before the outline, so the border stays on top.
                FillRectangle(fillBrush, rect);
                // The gradient runs from one pixel above rect.Y to one below rect.Bottom, e.g. Y =
                // 10 and height 20 give y 9 to y 31. The pen is disposed as soon as the outline is
                // drawn.
                using (IPenDX borderPen = CreateGradientPen(
                    new Point(0, rect.Y-1), new Point(0, rect.Bottom+1), 
                    Color.Cyan, Color.DarkBlue))
                    DrawRectangle(borderPen, rect);
            }
            finally
            {
                if (needDispose)
                    fillBrush.Dispose();
            }
        }
        
        public abstract void DrawFilledRectangleWithShadow(IPenDX pen, IBrushDX brush, Rectangle rect, int offset = 3, int cornerRadius = 0);

        /// <summary>
        /// Empty in the base; a subclass may override it to act on the control's Paint event.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual void HandlePaintEvent(System.Windows.Forms.PaintEventArgs e) {}
    }

    /// <summary>
    /// Four ints forming two start/end pairs, one per side; nothing in this file reads them.
    /// </summary>
    public readonly struct RibbonSpec
    {
        public readonly int Side1Start;
        public readonly int Side1End;
        public readonly int Side2Start;
        public readonly int Side2End;

        public RibbonSpec(int side1Start, int side1End, int side2Start, int side2End) {
            Side1Start = side1Start;
            Side1End = side1End;
            Side2Start = side2Start;
            Side2End = side2End;
        }
    }

    /// <summary>
    /// One entry in a DrawStrings batch; the font and brush come from that call, not from the
    /// entry.
    /// </summary>
    public readonly struct DrawStringInfo
    {
        public readonly string Text;
        public readonly float X;
        public readonly float Y;

        public DrawStringInfo(string text, float x, float y) {
            Text = text;
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// CompositeRenderer decides its path by checking the GraphicsDXGDI type, not by reading this
    /// value.
    /// </summary>
    public enum GraphicsDXMode
    {
        Direct2D,
        GDI
    }

    /// <summary>
    /// Factory for color assets, which use a list of colors.
    /// </summary>
    public interface IColorListDX
    {
        /// <summary>
        /// List of base colors.
        /// </summary>
        IList<Color> Colors { get; }

        /// <summary>
        /// Number of base colors.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Color to be used when accessing wrong indexes.
        /// </summary>
        Color DefaultColor { get; }

        /// <summary>
        /// Number of alpha shades.
        /// </summary>
        int AlphaLevels { get; }

        /// <summary>
        /// Limit intensity of transparency.
        /// </summary>
        int MinAlpha { get; }

        /// <summary>
        /// Takes the surface to build the assets for; the result is IDisposable, separately from
        /// the list.
        /// </summary>
        IColorAssetsDX GetColorAssets(GraphicsDX g);
    }

    public interface IColorAssetsDX : IDisposable
    {
        /// <summary>
        /// Number of colors the assets serve.
        /// </summary>
        int Count { get; }

        IBrushDX GetBrush(int colorIndex);

        /// <summary>
        /// A variant of GetBrush whose alphaRatio argument is a double.
        /// </summary>
        IBrushDX GetBrush(int colorIndex, double alphaRatio);

        IPenDX GetPen(int colorIndex);

        /// <summary>
        /// Returns lists of pens or brushes for a single colorIndex.
        /// </summary>
        IList<IPenDX> GetAlphaPens(int colorIndex);

        IList<IBrushDX> GetAlphaBrushes(int colorIndex);

        int ResolveColorIndex(int colorIndex);
    }

    public interface IPolygonDX : IDisposable
    {
        /// <summary>
        /// Prepared polygons can also answer point hit tests.
        /// </summary>
        bool ContainsPoint(Point p);

        /// <summary>
        /// Bounds come back as a float rectangle, although PreparePolygon takes int Points.
        /// </summary>
        RectangleF Bounds { get; }
    }

    // ----------------------------------------------------------------------------------------------------------------

    public interface IBitmapDX : IDisposable
    {
        /// <summary>
        /// Pixel size of a bitmap made by the back end.
        /// </summary>
        int Width { get; }

        int Height { get; }
    }

    // ----------------------------------------------------------------------------------------------------------------

    public interface ITextDX : IDisposable
    {
        /// <summary>
        /// Holds the text together with the Font given for it.
        /// </summary>
        string Text { get; }

        Font Font { get; }
    }

    // ----------------------------------------------------------------------------------------------------------------

    public interface IPenDX : IDisposable, IEquatable<IPenDX>
    {
        /// <summary>
        /// A pen exposes its brush and width; IEquatable lets two pens be compared.
        /// </summary>
        IBrushDX Brush { get; }

        float Width { get; }
    }

    // ----------------------------------------------------------------------------------------------------------------

    /// <summary>
    /// A brush made by a GraphicsDX back end; brushes compare equal by what they paint.
    /// </summary>
    public interface IBrushDX : IDisposable, IEquatable<IBrushDX>
    {
    }

    /// <summary>
    /// Rectangles prepared once by a GraphicsDX back end (PrepareRectangles, PreparePoints) and filled with FillRectangles.
    /// </summary>
    public interface IRectanglesDX : IDisposable
    {
    }
}
