/*
 * Draws an animated busy indicator over a parent control. It is either a ring of rectangular
 * blades whose colors step along a two-tone gradient or, for the Flower style, a FlowerPainter. A
 * WinForms timer advances the blade offset on each tick and invalidates only the spinner's square
 * on the parent. A stopwatch started on show holds off painting for a short activation delay.
 * Subclasses decide how the parent is refreshed and when painting happens: they call ShouldPaint,
 * then either PaintSpinner directly or PaintBufferIfNeeded to reuse a cached bitmap. Setters that
 * change geometry or colors drop the cached bitmap, and style-related setters rebuild the flower
 * painter.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;

namespace Qualara.GUI
{
    public abstract class AbstractTransparentSpinnerOverlay:IDisposable
    {
        /// <summary>
        /// Resolves the Default style; being static, changing it affects every overlay, and
        /// PaintSpinner picks up the change on its next paint.
        /// </summary>
        public static TransparentSpinnerStyle DefaultStyle=TransparentSpinnerStyle.Wheel;
        
        /// <summary>
        /// Style that Default last resolved to, so PaintSpinner rebuilds the flower only when
        /// DefaultStyle has changed since then.
        /// </summary>
        private TransparentSpinnerStyle lastStyle = TransparentSpinnerStyle.Wheel;
        
        public AbstractTransparentSpinnerOverlay()
        {
            // The timer is created first because StepDelayMillis reads and writes its Interval
            // directly.
            timer=new System.Windows.Forms.Timer();
            startWatch=new Stopwatch();

            ActivationDelayMillis=150; // wait as long before painting (avoids flash on very fast ops)
            
            // Goes through the Style setter so the flower painter matches the resolved style; with
            // no parent yet, the invalidation it triggers repaints nothing.
            Style=TransparentSpinnerStyle.Default;
            BladeCount = 11;
            innerRadius = 5;
            outerRadius = 14;
            bladeThickness = 3;
            visible = false;
            doubleBuffered = false;
            Buffer = null;

            SpinGradient = new TwoToneGradient(Color.Black, Color.WhiteSmoke);           
            StepDelayMillis = 100;
            angle = 0;
            staleBuffer = true;
            // flower
            _rotateFlower = false;
            _witherFlower = false;
            witherFired = false; // paint event
            timer.Tick+=timer_Tick;
        }

        public AbstractTransparentSpinnerOverlay(Control parentControl) : this()
        {
            // Assigned after this() has run so the events are attached and auto-centering happens
            // through the ParentControl setter.
            ParentControl = parentControl;
        }
        
        // flower
        // behavioral
        public event EventHandler FlowerCompletelyWithered;
        public int StepDelayMillis
        {
            get { return timer.Interval; }
            // The WinForms Timer rejects values below 1 with ArgumentOutOfRangeException.
            set { timer.Interval = value; }
        }

        /// <summary>
        /// Milliseconds after Visible becomes true during which ShouldPaint returns false.
        /// </summary>
        public int ActivationDelayMillis { get; set; }
        public event EventHandler SpinnerRotated;
        public event EventHandler SpinnerMoved;

        public event EventHandler VisibleChanged;
        public Control ParentControl
        {
            get => parentControl;
            set
            {
                // Reassigning the same control returns early, so its handlers are not attached a
                // second time.
                if (parentControl == value) return;
                if (parentControl != null)
                    DetachEvents(parentControl);
                parentControl = value;
                if (value != null)
                {
                    AttachEvents(value);
                    AutoCenterIfNeeded();
                }
                Invalidate();
            }
        }
        public bool AutoCenter
        {
            get => autoCenter;
            set
            {
                autoCenter = value;
                AutoCenterIfNeeded();
                Invalidate();
            }
        }
        public bool Visible
        {
            get => visible;
            set
            {
                // There is no equality check: setting true again restarts the stopwatch and the
                // activation delay, and VisibleChanged is raised on every assignment.
                visible = value;
                timer.Enabled = value;
                if (value)
                {
                    startWatch.Reset();
                    startWatch.Start();
                }
                Invalidate();
                OnVisibleChanged(new EventArgs());
            }
        }
        public Rectangle ScreenRect
        {
            get
            {
                // A square of side 2×outerRadius centered on CenterPoint; e.g. center (100,50)
                // with radius 14 gives (86,36,28,28).
                var size = outerRadius * 2;
                return new Rectangle(centerPoint.X - outerRadius, centerPoint.Y - outerRadius, size, size);
            }
        }
        protected virtual void DetachEvents(Control control)
        {
            control.SizeChanged -= parentControl_sizeChanged;
        }
        protected virtual void AttachEvents(Control control)
        {
            control.SizeChanged += parentControl_sizeChanged;
        }
        protected void Invalidate(bool refresh = false) // forced update (or forced stale)
        {
            // Any invalidation marks the cached bitmap stale, so the next buffered paint redraws
            // it even when its size is unchanged.
            staleBuffer = true;
            if (parentControl != null)
            {
                Rectangle inflated = ScreenRect;
                // Adds one pixel of margin on every side, so (86,36,28,28) becomes (85,35,30,30);
                // this also covers the odd-sized buffer, which is one pixel wider and taller than
                // ScreenRect.
                inflated.Inflate(1, 1);
                RefreshParentControl(inflated, refresh);
            }
        }
        protected abstract void RefreshParentControl(Rectangle rect, bool refresh);
        public virtual bool DoubleBuffered
        {
            get => doubleBuffered;
            set
            {
                doubleBuffered = value;
                // Toggling either way discards the bitmap; it is recreated on demand.
                ClearBuffer();
            }
        }
        // behavioral
        public virtual void PaintSpinner(Graphics g, Point center)
        {
            if (!Visible || spinGradient == null)
                return;
            
            // default handling
            TransparentSpinnerStyle styleToPaint;
            // Default is resolved at paint time against the static DefaultStyle, and the flower is
            // rebuilt only when that result differs from lastStyle.
            if (style == TransparentSpinnerStyle.Default)
            {
                if (lastStyle != DefaultStyle)
                {
                    lastStyle = DefaultStyle;
                    RebuildFlower(lastStyle);
                }
                styleToPaint = lastStyle;
            }
            else
                styleToPaint = style;
            if (styleToPaint == TransparentSpinnerStyle.Flower)
            {
                flower.Paint(g,center);
                // witherFired is set to true only here, so FlowerCompletelyWithered is raised at
                // most once per overlay.
                if (!witherFired && flower.CompletelyWithered)
                {
                    FlowerCompletelyWithered?.Invoke(this, EventArgs.Empty);
                    witherFired = true;
                }
                return;
            }
            // One blade in local coordinates, pointing up from the center: with thickness 3, inner
            // radius 5 and outer radius 14 it spans x −1.5..1.5 and y −5..−13; the +1 keeps the
            // outlined edge inside the outer radius.
            float left = -BladeThickness / 2f;
            float top = -innerRadius;
            float right = BladeThickness / 2f;
            float bottom = -outerRadius;
            var transform = new Matrix();
            // Each blade is turned gap degrees past the previous one, e.g. 360/11 ≈ 32.7° for 11
            // blades.
            var gap = 360f / bladeCount;
            transform.Translate(center.X, center.Y);
            using (new SmoothingPreserver(g, SmoothingMode.HighQuality))
            {
                for (int i = 0; i < bladeCount; i++)
                {
                    // Gradient position for this blade: with 11 blades and angle 3, blade 0 gets
                    // 3/10 = 0.3 and blade 7 gets 10/10 = 1.0; each tick adds one to angle, so the
                    // color run shifts by one blade.
                    var index = ((angle + i) % BladeCount) / (float)(BladeCount - 1);
                    Color color = spinGradient.GetColorAt(index);
                    PointF[] blade =
                    {
                        new PointF(left, top),
                        new PointF(left, bottom + 1),
                        new PointF(right, bottom + 1),
                        new PointF(right, top)
                    };
                    // Points are transformed in place, which is why a fresh array is built for
                    // each blade.
                    transform.TransformPoints(blade);                    
                    using (var brush = new SolidBrush(color))
                        g.FillPolygon(brush, blade);
                    // A half-transparent outline of the same color softens the blade edges.
                    using (var pen = new Pen(color: Color.FromArgb(alpha: 128, baseColor: color), width: 1.5F))
                        g.DrawPolygon(pen, blade);
                    // Matrix.Rotate prepends by default, so the rotation applies to the points
                    // before the translation and the blades turn about the spinner center.
                    transform.Rotate(-gap);
                }
            }
        }

        protected bool ShouldPaint()
        {
            // The stopwatch runs only from the moment Visible was set true until the delay has
            // passed; once stopped, later calls return true at once. With the default 150 ms, a
            // paint at 90 ms is skipped and a later timer tick repaints.
            if (startWatch.IsRunning)
            {
                if (startWatch.ElapsedMilliseconds < ActivationDelayMillis)
                    return false;
                startWatch.Stop();
            }
            return true;
        }
        
        protected void PaintBufferIfNeeded()
        {
            if (Buffer == null)
            {
                // An odd side gives the bitmap a true center pixel: radius 14 gives Width 28 and a
                // 29×29 bitmap whose center is (14,14).
                var size = Width;
                if (size % 2 == 0) size++;
                Buffer = new Bitmap(size,size,PixelFormat.Format32bppPArgb);
                staleBuffer = true;
            }

            if (staleBuffer)
            {
                using (var g = Graphics.FromImage(Buffer))
                {
                    // Color.Empty has zero alpha, so the area around the blades stays transparent
                    // when the bitmap is drawn.
                    g.Clear(Color.Empty);
                    PaintSpinner(g,new Point(Buffer.Width/2,Buffer.Height/2));
                }
                staleBuffer = false;
            }
        }
        

        protected Bitmap Buffer;
        private bool staleBuffer;
        /// <summary>
        /// Offset 0..BladeCount−1 added to each blade's gradient position; advanced by the timer.
        /// </summary>
        private int angle;

        private void ClearBuffer()
        {
            // Setters call this when size or appearance changes; PaintBufferIfNeeded recreates the
            // bitmap lazily.
            Buffer?.Dispose();
            Buffer = null;
        }
        
        
        bool _rotateFlower;
        bool _witherFlower;
        double _witherSpeed;
        bool witherFired; // for that event

        void timer_Tick(object sender, EventArgs e) 
        {
            // Wraps modulo the blade count, so with 11 blades angle runs 0..10; Invalidate(true)
            // asks the subclass to repaint immediately instead of waiting for the message queue.
            angle = (angle + 1) % BladeCount;
            Invalidate(true);
            OnSpinnerRotated(e);
        }
        
        private void parentControl_sizeChanged(object sender, EventArgs e) 
        {
            // Keeps the spinner centered when the parent resizes, if AutoCenter is on.
            AutoCenterIfNeeded();
        }
        // behavioral

        // model
        public TransparentSpinnerStyle Style
        {
            get => style;
            set
            {
                // Unchanged values skip the buffer reset, flower rebuild and forced repaint.
                if (style != value)
                {
                    style = value;
                    ClearBuffer();
                    RebuildFlower(style);
                    Invalidate(true);
                }
            }
        }
        public Point CenterPoint
        {
            get => centerPoint;
            set
            {
                if (centerPoint == value) return;
                centerPoint = value;
                Invalidate();
                OnSpinnerMoved(new EventArgs());
            }
        }
        public int BladeCount
        {
            get => bladeCount;
            set
            {
                bladeCount = value;
                ClearBuffer();
                Invalidate();
            }
        }
        public int InnerRadius
        {
            get => innerRadius;
            set
            {
                innerRadius = value;
                ClearBuffer();
                Invalidate();
            }
        }
        public int OuterRadius
        {
            get => outerRadius;
            set
            {
                outerRadius = value;
                ClearBuffer();
                // The flower is sized from OuterRadius, so it is rebuilt as well.
                RebuildFlower(style);
                Invalidate();
            }
        }

        public int BladeThickness
        {
            get => bladeThickness;
            set
            {
                bladeThickness = value;
                ClearBuffer();
                Invalidate();
            }
        }

        /// <summary>
        /// Side of the spinner square; the buffer adds one pixel to make it odd.
        /// </summary>
        public int Width => outerRadius * 2;

        public TwoToneGradient SpinGradient
        {
            get => spinGradient;
            set
            {
                spinGradient = value;
                ClearBuffer();
                Invalidate();
            }
        }

        // Helpers to get/set individual colors
        public Color FirstBladeColor
        {
            get => spinGradient?.LeftColor ?? Color.Transparent;
            // Replaces the whole gradient, keeping the other end; with no gradient yet, both ends
            // become the new color.
            set => SpinGradient = new TwoToneGradient(value, spinGradient?.RightColor ?? value);
        }

        public Color LastBladeColor
        {
            get => spinGradient?.RightColor ?? Color.Transparent;
            set => SpinGradient = new TwoToneGradient(spinGradient?.LeftColor ?? value, value);
        }
        
        public bool RotateFlower
        {
            get => _rotateFlower;
            set
            {
                _rotateFlower = value;
                // Flower options are copied into a new FlowerPainter, so each change rebuilds it;
                // outside the Flower style this leaves flower null.
                RebuildFlower(style);
            }
        }

        public bool WitherFlower
        {
            get => _witherFlower;
            set
            {
                _witherFlower = value;
                RebuildFlower(style);
            }
        }

        public double WitherSpeed
        {
            get => _witherSpeed;
            set
            {
                _witherSpeed = value;
                RebuildFlower(style);
            }
        }

        private TransparentSpinnerStyle style;
        private FlowerPainter flower;
        private Point centerPoint;
        private int bladeCount;
        private int innerRadius;
        private int outerRadius;
        private int bladeThickness;
        private TwoToneGradient spinGradient;
        
        public TransparentSpinnerStyle ActiveStyle => Style != TransparentSpinnerStyle.Default ? Style : DefaultStyle;
        private void RebuildFlower(TransparentSpinnerStyle style)
        {
            flower?.Dispose();
            // When Style is Default the static DefaultStyle decides; otherwise the passed style
            // does. Only the Flower style keeps a painter.
            var effective = Style == TransparentSpinnerStyle.Default ? DefaultStyle : style;
            flower = effective == TransparentSpinnerStyle.Flower
                ? new FlowerPainter(OuterRadius)
                {
                    Rotate = _rotateFlower,
                    Wither = _witherFlower,
                    WitherSpeed = _witherSpeed
                }
                : null;
        }
        /// <summary>
        /// Releases the flower, timer and buffer, and detaches from the parent control.
        /// </summary>
        public void Dispose()
        {
            // Clears the field directly, so no VisibleChanged is raised and nothing is
            // invalidated.
            visible = false;
            timer.Stop();
            // Unhooking the tick handler and the parent events drops the references that tie this
            // overlay to the timer and the parent.
            timer.Tick -= timer_Tick;
            timer.Dispose();
            if (parentControl != null)
                DetachEvents(parentControl);
            parentControl = null;
            ClearBuffer();
            flower?.Dispose();
            flower = null;
        }
        // model
        private readonly System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Control parentControl;
        private bool autoCenter;
        private readonly Stopwatch startWatch;
        private bool visible;
        private bool doubleBuffered;
        protected virtual void OnSpinnerRotated(EventArgs e) {
            SpinnerRotated?.Invoke(this, e);
        }
        protected virtual void OnSpinnerMoved(EventArgs e) {
            SpinnerMoved?.Invoke(this, e);
        }
        protected virtual void OnVisibleChanged(EventArgs e) {
            VisibleChanged?.Invoke(this, e);
        }

        public virtual void AutoCenterIfNeeded()
        {
            // Goes through CenterPoint, so SpinnerMoved fires only when the center actually moves;
            // a 300×201 parent gives (150,100).
            if (autoCenter && parentControl != null)
                CenterPoint = new Point(parentControl.Width / 2, parentControl.Height / 2);
        }
    }
}
