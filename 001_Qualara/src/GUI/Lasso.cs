#region

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

#endregion

namespace Qualara.GUI
{


    /// <summary>
    /// A class for letting the user draw an irregular shape.
    /// </summary>
    /// <remarks>For drawing lasso elements, see the Render() method.  A lasso draws to a surface, keeps an image
    /// for itself, and can be added to a UI surface's graphics.  See Render() for more details.  To build the lasso
    /// from user input, hook up input events, or call Open(), AddPoint() and Close() directly.
    /// Input events can be hooked up manually with HookMouseEvents(), or by siting the component in a control.</remarks>
    /// <see cref="Render"/>
    /// <seealso cref="Open"/>
    /// <seealso cref="Close"/>
    /// <seealso cref="HookMouseEvents"/>
    public class Lasso : Component
    {
        #region Public properties

        /// <summary>
        /// Returns a copy of all the points collected so far.
        /// </summary>
        [Description("Returns a copy of all the points collected so far.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<System.Drawing.Point> Points { get { return (new List<System.Drawing.Point>(points)); } }

        /// <summary>
        /// Returns the number of points collected so far.
        /// </summary>
        [Description("Returns the number of points collected so far.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int PointsCount { get { return points.Count; } }

        /// <summary>
        /// Returns a copy of all the points collected so far, as an array
        /// </summary>
        [Description("Returns a copy of all the points collected so far, as an array")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public System.Drawing.Point[] PointsArray { get { var p = new System.Drawing.Point[points.Count]; points.CopyTo(p, 0); return (p); } }

        /// <summary>
        /// Returns a path containing all the points collected so far.  This path can be used to
        /// test which arbitrary points fit within the lasso.
        /// </summary>
        [Description("Returns a path containing all the points collected so far. This path can be used to test which arbitrary points fit within the lasso.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GraphicsPath Path { get { if (points.Count < 2) return null; var p = new GraphicsPath(); p.AddCurve(this.PointsArray); if (!this.isOpen) p.CloseAllFigures(); return (p); } }


        /// <summary>
        /// The brush to use for filling the lasso.  This will be overriden by the Color property,
        /// if it is set.
        /// </summary>
        [Description("The brush to use for filling the lasso. This will be overriden by the Color property, if it is set.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush FillBrush
        {
            get { return fillBrush; }
            set
            {
                fillBrush = value;
                // Assigning a brush from outside hands ownership back to the caller, so SetColor
                // and Dispose will not dispose it; note the previous owned brush and pen are not
                // released here.
                disposeAssets = false;
            }
        }

        /// <summary>
        /// The pen to use for drawing the lasso.  This will be overriden by the Color property,
        /// if it is set.
        /// </summary>
        [Description("The pen to use for drawing the lasso. This will be overriden by the Color property, if it is set.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Pen LinePen
        {
            get { return linePen; }
            set
            {
                // Same ownership rule as FillBrush: once a caller supplies a pen, this component
                // no longer disposes the pen or brush.
                linePen = value;
                disposeAssets = false;
            }
        }

        /// <summary>
        /// New points will not be added unless they are farther away from the previous
        /// point than this threshold (in pixels).
        /// </summary>
        [Description("New points will not be added unless they are farther away from the previous point than this threshold (in pixels).")]
        [DefaultValue(3)]
        public int DistanceThreshold { get; set; }

        /// <summary>
        /// If true, this lasso will track mouse events (assuming HookMouseEvents was called) and collect points.
        /// If false, the lasso is inactive.
        /// </summary>
        [Description("If true, this lasso will track mouse events (assuming HookMouseEvents was called) and collect points. If false, the lasso is inactive.")]
        [DefaultValue(true)]
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    // Disabling clears the points by reopening an empty lasso, unless Persistent
                    // keeps the current shape.
                    if (!enabled && !this.Persistent) Open();
                }
            }
        }

        /// <summary>
        /// If true, setting Enabled to false will not clear the lasso.
        /// </summary>
        [Description("If true, setting Enabled to false will not clear the lasso.")]
        [DefaultValue(false)]
        public bool Persistent { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// This event fires when the lasso is closed.
        /// </summary>
        [Description("This event fires when the lasso is closed.")]
        public event EventHandler LassoClosed;

        #endregion

        #region Mouse handler properties

        /// <summary>
        /// If this value is > 0, creates a circular lasso with this radius (in pixels) when the mouse
        /// is clicked, centered on the clicked point
        /// </summary>
        [Description("If this value is > 0, creates a circular lasso with this radius (in pixels) when the mouse is clicked, centered on the clicked point")]
        [DefaultValue(4)]
        public int ClickRadius { get; set; }

        #endregion

        #region Property overrides

        /// <summary>
        /// Overrides setting the component site by hooking up mouse callbacks if the host is a control.
        /// </summary>
        /// <value>The site.</value>
        public override ISite Site
        {
            get { return base.Site; }
            set
            {
                base.Site = value;
                // Hooking only at run time keeps the designer surface from reacting to mouse
                // input.
                if (this.DesignMode || value == null)
                    return;
                var host_control = value.Container as Control;
                if (host_control != null)
                    HookMouseEvents(host_control);
            }
        }

        #endregion

        #region Public constructors

        /// <summary>
        /// Creates a new lasso with the given control and color.
        /// </summary>
        /// <param name="control">If set, input events will be hooked up to the control, so the lasso gets filled when
        /// the user drags the mouse over the control, starting with a left click.  A click on the control
        /// clears the lasso.</param>
        /// <param name="color">Sets the line and fill color.  If not specified, Color.Red is used.</param>
        /// <see cref="HookMouseEvents"/>
        /// <seealso cref="Color"/>
        public Lasso(Control control, Color? color = null)
        {

            // disposeAssets starts false so the first SetColor call below does not try to dispose
            // brushes that do not exist yet.
            disposeAssets = isOpen = false; enabled = true;
            Persistent = false;

            points = new List<System.Drawing.Point>();

            // These values differ from the DefaultValue attributes (4 and 3), so the designer will
            // serialize them as changed.
            this.ClickRadius = 3;

            this.DistanceThreshold = 4;

            this.SetColor(color ?? Color.Red);
            if (control != null) HookMouseEvents(control);
        }

        /// <summary>
        /// Override: creates a default lasso using Color.Red as the default color.
        /// </summary>
        public Lasso() : this(null, null) { }

        #endregion

        #region Public methods

        /// <summary>
        /// Clears the lasso points and creates a new lasso.
        /// </summary>
        /// <param name="location">Optional; if set, a new lasso will be created at this position.</param>
        public void Open(System.Drawing.Point? location = null)
        {
            // Reopening always discards the previous shape; the optional start point then goes
            // through AddPoint like any other.
            points.Clear(); isOpen = true;
            if (location != null)
                AddPoint(location.Value);
        }

        /// <summary>
        /// Adds a point to the lasso.
        /// </summary>
        /// <param name="location">Point to add.</param>
        public void AddPoint(System.Drawing.Point location)
        {
            if (points.Count > 0)
            {
                var p_old = points[points.Count - 1];
                var dx = location.X - p_old.X; var dy = location.Y - p_old.Y;
                // Compares squared distances to avoid a square root; with threshold 4, a move of
                // (2,3) gives 13 < 16 and is dropped. Points exactly at the threshold are kept.
                if ((dx * dx + dy * dy) < (DistanceThreshold * DistanceThreshold))
                    return;
            }
            points.Add(location);
        }

        /// <summary>
        /// Optionally adds a final point, and closes the lasso.
        /// </summary>
        /// <param name="location">Optional closing point.</param>
        public void Close(System.Drawing.Point? location = null)
        {
            if (location != null) AddPoint(location.Value);
            // The event fires even if no point was added, so handlers may see a lasso with fewer
            // than two points.
            isOpen = false;
            OnLassoClosed(new EventArgs());
        }

        /// <summary>
        /// Renders the lasso to a surface.
        /// </summary>
        /// <param name="g">Graphics surface to render to.</param>
        public void Render(Graphics g)
        {
            // A curve needs at least two points; with exactly two the shape has no area, so it is
            // drawn as an open line without fill.
            if (points.Count < 2) return;
            var points_array = PointsArray;
            if (isOpen || points.Count < 3)
                g.DrawCurve(LinePen, points_array);
            else
            {
                // The outline is drawn before the fill, and the fill is half transparent, so the
                // line shows through at half strength.
                g.DrawClosedCurve(LinePen, points_array);
                g.FillClosedCurve(FillBrush, points_array);
            }
        }

        /// <summary>
        /// Filters the given items lazily based on whether the points they transform
        /// to fall within the shape of the lasso.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        public IEnumerable<T> Filter<T>(IEnumerable<T> items, Func<T, PointF> transform)
        {
            // Nothing counts as selected while the user is still drawing.
            if (isOpen)
                return Enumerable.Empty<T>();
            var path = Path;
            if (path == null)
                return Enumerable.Empty<T>();
            // The path is captured once but the Where runs lazily; items are tested only when the
            // result is enumerated, against the path as it was when Filter was called.
            return items.Where(item => path.IsVisible(transform(item)));
        }

        /// <summary>
        /// Changes the color of the lasso.  Overrides the current FillBrush and LinePen properties
        /// by creating new brushes and pens.
        /// </summary>
        /// <param name="newColor">This lasso's new color.</param>
        public void SetColor(Color newColor)
        {
            color = newColor;

            // Only brushes and pens this component created are disposed; caller-supplied ones are
            // left alone.
            if (disposeAssets)
            {
                var b = fillBrush as SolidBrush;
                // An owned brush already in the requested color is kept, which skips rebuilding
                // both brush and pen.
                if (b != null && b.Color == newColor)
                    return;

                if (fillBrush != null)
                    fillBrush.Dispose();
                if (linePen != null)
                    linePen.Dispose();
            }

            // Alpha 128 makes the fill about half transparent so content underneath stays visible.
            fillBrush = new SolidBrush(Color.FromArgb(128, newColor));
            linePen = new Pen(GraphicsExtension.DarkerColor(newColor));
            disposeAssets = true;
        }

        /// <summary>
        /// Invalidates the object on the specified control.
        /// </summary>
        /// <param name="control"></param>
        public void Refresh(Control control)
        {
            var path = Path;
            if (path != null)
            {
                // Truncate can cut off a fractional edge, and the pen has width, so the area is
                // grown by 5 pixels on each side to cover the whole stroke.
                var bounds = Rectangle.Truncate(path.GetBounds());
                bounds.Inflate(5, 5);
                control.Invalidate(bounds);
            }
            else control.Invalidate();
            // Forces an immediate repaint so the lasso follows the mouse during a drag instead of
            // waiting for the message queue.
            control.Update();
        }

        /// <summary>
        /// Registers mouse callbacks with the given control.
        /// </summary>
        /// <param name="control">Control to hook mouse events up to.</param>
        public void HookMouseEvents(Control control)
        {
            // Calling this twice on the same control adds each handler twice, and each event would
            // then be handled twice.
            control.MouseDown += control_MouseDown;
            control.MouseMove += control_MouseMove;
            control.MouseUp += control_MouseUp;
            control.MouseClick += control_MouseClick;
            control.SizeChanged += control_SizeChanged;
        }

        /// <summary>
        /// Removes mouse callbacks to the given control; sets clicks and moves back to default behavior.
        /// </summary>
        /// <param name="control">Control to unhook mouse events from.</param>
        public void UnHookMouseEvents(Control control)
        {
            control.MouseDown -= control_MouseDown;
            control.MouseMove -= control_MouseMove;
            control.MouseUp -= control_MouseUp;
            control.MouseClick -= control_MouseClick;
            control.SizeChanged -= control_SizeChanged;
        }

        private void control_SizeChanged(object sender, EventArgs e)
        {
            // Points are in control coordinates, so a resize would leave the shape misplaced; it
            // is cleared instead.
            if (Enabled) Open();
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Callback for when the mouse button is clicked down.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void control_MouseDown(object sender, MouseEventArgs e)
        {
            // Like the other handlers this checks Enabled and the button, so only a left press
            // clears the lasso and starts a new one.
            if (!Enabled || (e.Button != MouseButtons.Left)) return;

            Open(e.Location);

            Refresh((Control)sender);
        }

        private void control_MouseMove(object sender, MouseEventArgs e)
        {
            if (!Enabled || (e.Button != MouseButtons.Left)) return;

            AddPoint(e.Location);

            Refresh((Control)sender);
        }

        private void control_MouseUp(object sender, MouseEventArgs e)
        {
            if (!Enabled || (e.Button != MouseButtons.Left)) return;

            Close(e.Location);

            Refresh((Control)sender);
        }

        private void control_MouseClick(object sender, MouseEventArgs e)
        {
            // Points.Count above 2 means a real drag produced a shape, so the click that ends the
            // drag must not replace it with a circle.
            if (!Enabled || (ClickRadius < 1) || (Points.Count > 2) || (e.Button != MouseButtons.Left)) return;

            var p = e.Location;
            // Four points at distance ClickRadius, plus the first point repeated to close the
            // loop, form a diamond that the curve drawing rounds into a circle.
            Open(new System.Drawing.Point(p.X, p.Y - ClickRadius));
            // Added directly to the list because AddPoint would drop them when ClickRadius is
            // below DistanceThreshold.
            points.Add(new System.Drawing.Point(p.X + ClickRadius, p.Y));
            points.Add(new System.Drawing.Point(p.X, p.Y + ClickRadius));
            points.Add(new System.Drawing.Point(p.X - ClickRadius, p.Y));
            points.Add(new System.Drawing.Point(p.X, p.Y - ClickRadius));
            Close();
        }

        /// <summary>
        /// This method fires the LassoClosed event, if there is one registered.  If a derived class overrides
        /// this method, it must either call the base class's method or fire the event itself.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnLassoClosed(EventArgs e)
        {
            // Copying the delegate to a local would prevent a handler removed on another thread
            // from making this call fail between the check and the call.
            if (LassoClosed != null)
                LassoClosed(this, e);
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Cleans up the lasso.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Locking on this means outside code that also locks on the instance can block
                // disposal.
                lock (this)
                {
                    if (disposeAssets)
                    {
                        if (fillBrush != null)
                            fillBrush.Dispose();
                        if (linePen != null)
                            linePen.Dispose();
                        disposeAssets = false;
                    }
                    // The base class disposes only when disposing is true here; it is skipped on
                    // the finalizer path.
                    base.Dispose(disposing);
                }
            }
        }

        #endregion

        #region Private members

        private bool disposeAssets, isOpen;

        private readonly IList<System.Drawing.Point> points;

        Brush fillBrush;

        Pen linePen;

        private bool enabled;
        private Color color;

        /// <summary>
        /// Gets or sets the color of this lasso.
        /// </summary>
        /// <value>The color.</value>
        /// <see cref="SetColor"/>
        [Description("The color of this lasso; overrides FillBrush and LinePen.")]
        public Color Color { get { return color; } set { SetColor(value); } }

        #endregion
    }
}
