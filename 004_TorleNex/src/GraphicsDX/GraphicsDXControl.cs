/*
 * Hosts a GraphicsDX drawing backend inside a DevExpress user control and draws each paint through
 * the Render delegate. SetGraphicsMode runs from the constructor and from the DrawingMode setter.
 * It releases the previous backend (DisposeAssets first, then the backend itself) and builds a
 * Direct2D or GDI+ one, carrying over BgColor and MessageLogger. A paint runs OnRender, which
 * calls HandlePaintEvent, BeginDraw, Render and EndDraw in that order; isFrameRendering blocks
 * re-entry, and a backend that was disposed is rebuilt when needed. When RefreshCooldownMillis is
 * positive, RefreshIfNeeded throttles forced repaints using a stopwatch and a one-shot timer.
 */
using Qualara;
using Qualara.GUI.Animation;
using Qualara.IO;
using Qualara.Threading;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace TorleNex.GraphicsDX
{
    public class GraphicsDXControl : DevExpress.XtraEditors.XtraUserControl, IRefreshCapable
    {
        private GraphicsDXMode _drawingMode;
        private long _refreshCooldownMillis;
        /// <summary>
        /// Called just before the backend is disposed or replaced, so anything created from it
        /// (brushes, pens, prepared bitmaps) can be released while it still exists.
        /// </summary>
        public Action DisposeAssets;

        protected IContainer components;

        [DefaultValue(typeof(GraphicsDXMode), "Direct2D")]
        [Description("Drawing mode.")]
        public GraphicsDXMode DrawingMode
        {
            get { return _drawingMode; }
            set
            {
                // Assigning the current mode does nothing, so the backend is not rebuilt and
                // DisposeAssets is not called.
                if (Equals(_drawingMode, value))
                    return;

                SetGraphicsMode(value);
            }
        }

        [Description("If positive, will not refresh the control more often than this many millisecodnds; this cuts down on unnecessary rendering and flicker. Default is 0 (disable this feature)")]
        [DefaultValue(0)]
        public long RefreshCooldownMillis
        {
            get => _refreshCooldownMillis;
            // Zero or negative removes the timer and the stopwatch, so RefreshIfNeeded always
            // repaints at once. The first positive value creates them, and a later positive value
            // only changes the interval and restarts the stopwatch.
            set
            {
                if (_refreshCooldownMillis != value)
                {
                    _refreshCooldownMillis = value;
                    if (value <= 0)
                    {
                        if (refreshTimer != null)
                        {
                            refreshTimer.Elapsed -= refreshTimer_Elapsed;
                            refreshTimer.Dispose();
                        }
                        refreshTimer = null;
                        refreshWatch = null;
                    }
                    else if (refreshTimer == null)
                    {
                        refreshTimer = new QualaraTimer(value, null) { AutoReset = false };
                        refreshTimer.Elapsed += refreshTimer_Elapsed;
                        // A new Stopwatch is not running and reads 0 ms, so the first
                        // RefreshIfNeeded after enabling goes through the timer; DoRefresh then
                        // starts the stopwatch.
                        refreshWatch = new Stopwatch();
                    }
                    else
                    {
                        refreshTimer.Interval = value;
                        refreshWatch.Restart();
                    }
                }
            }
        }

        /// <summary>
        /// Order matters here. Assets are released before the backend they came from, and the field
        /// is set before the switch, which reads it back through DrawingMode.
        /// </summary>
        private void SetGraphicsMode(GraphicsDXMode value)
        {
            DisposeAssets?.Invoke();
            graphicsDX?.Dispose();

            _drawingMode = value;

            switch (DrawingMode)
            {
                case GraphicsDXMode.Direct2D:
                    // The Direct2D backend starts at 0 by 0; OnResize, or OnRender's rebuild,
                    // gives it the client size once a handle exists.
                    graphicsDX = new GraphicsDX2D(this, 0, 0);
                    break;

                case GraphicsDXMode.GDI:
                    graphicsDX = new GraphicsDXGDI(this);
                    break;
            }

            // Copying these keeps the background color and the logger across mode changes.
            graphicsDX.BgColor = BackColor;
            graphicsDX.MessageLogger = _messageLogger;
        }

        private IMessageLogger _messageLogger;
        public IMessageLogger MessageLogger
        {
            get { return _messageLogger; }
            set {
                // Kept in the field so that a backend built later by SetGraphicsMode receives it
                // too.
                _messageLogger = value;
                if (graphicsDX != null)
                    graphicsDX.MessageLogger = _messageLogger;
            }
        }
        [Description("Main Graphics object for grawing ")]
        [Browsable(false)]
        public GraphicsDX GraphicsDX
        {
            get { return graphicsDX; }
        }

        private GraphicsDX graphicsDX;

        [Description("If true, controls will be calculate average time for frame")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CalculateTimePerFrame { get; set; }

        [Description("If CalculateTimePerFrame is true, then contain average time for frame")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long MillisecondsPerFrameAverage { get; set; }

        [Description("If CalculateTimePerFrame is true, then contain drawing time of current frame")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long CurrentFrameDrawingTime
        {
            get
            {
                if (CalculateTimePerFrame && sw != null)
                    return sw.ElapsedMilliseconds;

                return 0;
            }
        }
        const int TIMED_FRAMES_COUNT = 32;
        Stopwatch sw;

        readonly long[] framesTime = new long[TIMED_FRAMES_COUNT];
        int currentCalculateFrame;

        /// <summary>
        /// True while OnRender is drawing; while it is set, OnRender returns early and DoRefresh
        /// skips its repaint.
        /// </summary>
        private bool isFrameRendering;

        private Stopwatch refreshWatch;
        private QualaraTimer refreshTimer;

        public GraphicsDXControl()
        {
            InitializeComponent();
            // Direct2D exists on Windows only; elsewhere the GDI+ drawing is used.
            SetGraphicsMode(Environment.OSVersion.Platform == PlatformID.Win32NT ? GraphicsDXMode.Direct2D : GraphicsDXMode.GDI);
            Disposed += this_Disposed;
            BackColorChanged += this_BackColorChanged;

            isFrameRendering = false;
            _refreshCooldownMillis = 0;
            refreshWatch = null;
            refreshTimer = null;
        }

        private void this_BackColorChanged(object sender, EventArgs e)
        {
            if(graphicsDX != null)
                graphicsDX.BgColor = BackColor;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Before the handle exists, the base painting runs and Render is not called.
            if (!IsHandleCreated)
            {
                base.OnPaint(e);
                return;
            }

            OnRender(e);
        }

        private void OnRender(PaintEventArgs e)
        {
            // Prevent recursive calling
            if (Render == null || isFrameRendering)
                return;

            // DisposeGraphicsDX leaves the backend null, so the next paint rebuilds it in the
            // stored mode and sizes it to the client area.
            if (graphicsDX == null)
            {
                SetGraphicsMode(_drawingMode);
                if (!DesignMode && IsHandleCreated)
                    graphicsDX?.Resize(ClientSize.Width, ClientSize.Height);
            }

            isFrameRendering = true;

            try
            {
                // The backend sees this paint's arguments before any drawing; the GDI+ backend
                // takes e.Graphics as its drawing surface here.
                graphicsDX.HandlePaintEvent(e);

                graphicsDX.BeginDraw();

                Render.Invoke(this, graphicsDX);

                // Exceptions from EndDraw are swallowed, so a failed frame does not escape
                // OnPaint. Exceptions from BeginDraw or Render still propagate, and the finally
                // block clears isFrameRendering either way.
                try
                {
                    graphicsDX.EndDraw();
                }
                catch
                {
                }
            }
            finally
            {
                isFrameRendering = false;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // GDI+ draws without a handle (Direct2D's target makes one), so its size follows from the start
            if (!DesignMode && (IsHandleCreated || _drawingMode == GraphicsDXMode.GDI))
                graphicsDX?.Resize(ClientSize.Width, ClientSize.Height);
        }

        /// <summary>
        /// The backend is released through DisposeGraphicsDX so that DisposeAssets runs before the
        /// backend goes.
        /// </summary>
        private void this_Disposed(object sender, EventArgs e)
        {
            Disposed -= this_Disposed;
            BackColorChanged -= this_BackColorChanged;
            refreshTimer?.Dispose();
            DisposeGraphicsDX();
        }

        /// <summary>
        /// Left empty so the base class paints no background; all drawing is left to OnRender.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread. Example with a 50 ms cooldown: a call 20 ms after the last
        /// refresh starts the timer, and its full 50 ms interval then triggers DoRefresh. A call 60
        /// ms after the last refresh repaints at once.
        /// </summary>
        public void RefreshIfNeeded()
        {
            this.UIThread(() =>
            {
                if(refreshWatch != null && refreshWatch.ElapsedMilliseconds < _refreshCooldownMillis)
                {
                    refreshTimer?.Start();
                }
                else
                {
                    DoRefresh();
                }
            });                                 
        }

        private void refreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.UIThread(DoRefresh);
        }

        /// <summary>
        /// Invalidate followed by Update paints synchronously. The stopwatch restarts even when the
        /// repaint is skipped, so the cooldown counts from this attempt.
        /// </summary>
        private void DoRefresh()
        {
            if (!isFrameRendering)
            {
                Invalidate();
                Update();
            }
            refreshWatch?.Restart();
        }

        /// <summary>
        /// Called once per painted frame with this control and the backend, between BeginDraw and
        /// EndDraw; while it is null nothing is drawn.
        /// </summary>
        public EventHandler<GraphicsDX> Render;

        public void DisposeGraphicsDX()
        {
            this.DisposeAssets?.Invoke();
            graphicsDX?.Dispose();
            // Setting the field to null, rather than leaving a disposed object, is what makes
            // OnRender rebuild the backend.
            graphicsDX = null;            
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; the backend is released by the
            // Disposed handler.
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is virtual and is called from the constructor before the backend exists, so
        /// an override runs before SetGraphicsMode.
        /// </summary>
        protected virtual void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "SharpDXControl";
            Size = new Size(572, 535);
            ResumeLayout(false);
        }
    }
}
