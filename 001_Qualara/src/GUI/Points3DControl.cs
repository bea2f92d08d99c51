using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using static System.Math;
using static System.String;

namespace Qualara.GUI
{
    /// <summary>
    /// User control for visualizing High Dimensional Data
    /// </summary>
    [Description("Visualizes a cloud of 3D points, allowing for rotation and scaling")]
    public partial class Points3DControl : UserControl
    {
        /// <summary>
        /// Negative, so it can never be a real cluster index.
        /// </summary>
        public const int AUTO_CLUSTER = int.MinValue;

        /// <summary>
        /// Differences below this count as no change and skip the rescale or redraw.
        /// </summary>
        private const double EPSILON = 1e-9;

        // true to display point with the 3rd dimension scaled with perspective
        private bool is3D;

        // points of the X, Y, and Z axes to draw
        private readonly Point3D[] e3;

        // A list of Point3D's to draw, whether or not the control is in 3D mode
        private IList<Point3D> pts3D;

        // cached copy of the 3d points sorted by Z location
        private List<Point3D> sortedPoints;

        // current rotation in radians for each axes
        private double rx, ry, rz;

        // Current scaling factor, used for zoom.
        private double scaling;

        // true to display point labels
        private bool showLabels;

        // true to display cluster numbers
        private bool showClusterNumbers;

        // collection of colors to draw points (if they have a cluster value)
        // the colors repeat with "striping" as we go through multiple processions
        private IList<Color> clusterColors;

        // size of the point, either a diameter of 2D data or a side of a cube for 3D data
        private double pointSize;

        private int lassoCluster;

        private Font labelFont;

        private Font clusterFont;

        // pen for the X, Y, and Z axes
        private readonly Pen pPen;

        // x, y coordinates of the center of the display
        private int x0;
        private int y0;

        // maximum point abscissa and ordinate in the data set
        private double xMax;
        private double yMax;

        // attribute that stores the point where the mouse button
        // was clicked to enable drag-rotate feature
        private Point dragStartPoint;
        /// <summary>
        /// Angles captured at mouse down. Drag rotation is measured from these.
        /// </summary>
        private double lastAngleX;
        private double lastAngleY;

        /// <summary>
        /// Last position seen by MouseMove, used to drop repeated events.
        /// </summary>
        private Point lastMousePoint;

        /// <summary>
        /// The point under the mouse, kept so Enter and Leave fire in pairs.
        /// </summary>
        private Point3D highlightedPoint3D;

        private static readonly StringFormat LABEL_FORMAT;

        /// <summary>
        /// Rotate one degree per pixel dragged
        /// </summary>
        private const double MOUSE_ROTATION_SPEED = PI / 180;

        /// <summary>
        /// Drag offsets smaller than this many pixels are ignored.
        /// </summary>
        private const int MOUSE_ROTATION_JITTER = 1;

        /// <summary>
        /// Normal for "detents" on most two-finger touchpads
        /// </summary>
        private const int WHEEL_ZOOM_FACTOR = 120;

        [Description("If false, display a 2D projection of the 3D point cloud")]
        public bool Is3D
        {
            get { return is3D; }
            set
            {
                if (is3D == value) return;
                is3D = value;
                // Entering 3D shrinks by 0.9 and leaving divides by 0.9, so a round trip restores
                // the scale. The Scaling change already forces a rotation; the points' scale
                // factors are then redone for the new mode and rotation is forced again.
                if (is3D)
                    Scaling *= 0.9;
                else
                    Scaling /= 0.9;
                foreach (var p in pts3D)
                    p.CalcScaleFactor(p.Z, is3D);
                SetRotation(rx, ry, rz, true);
                // Screen positions have moved, so the lasso is reset.
                lasso.Open(null);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<Point3D> Points
        {
            get { return pts3D; }
            set
            {
                if (pts3D == value) return;
                // Detach from the old list first, so its later changes no longer rebuild this
                // control.
                if(pts3D is IObservableList observedList1)
                    observedList1.ListChanged -= HandleRebuildPoints;
                pts3D = value;
                if (pts3D is IObservableList observedList2)
                    observedList2.ListChanged += HandleRebuildPoints;
                RebuildPoints();
            }
        }

        [Description("Rotation around the X-axis (in radians)")]
        public double AngleX
        {
            get { return rx; }
            set { SetRotation(value, ry, rz); }
        }

        [Description("Rotation around the Y-axis (in radians)")]
        public double AngleY
        {
            get { return ry; }
            set { SetRotation(rx, value, rz); }
        }

        [Description("Rotation around the Z-axis (in radians)")]
        public double AngleZ
        {
            get { return rz; }
            set { SetRotation(rx, ry, value); }
        }

        [Description("Scales the point cloud equally around each axis")]
        public double Scaling
        {
            get { return scaling; }
            set { SetScaling(value); }
        }

        [Description("If true, display point names next to points")]
        [DefaultValue(false)]
        public bool ShowLabels
        {
            get { return showLabels; }
            set
            {
                if (showLabels == value) return;
                showLabels = value;
                Refresh();
            }
        }

        [Description("If true, display cluster numbers next to points")]
        [DefaultValue(false)]
        public bool ShowClusterNumbers
        {
            get { return showClusterNumbers; }
            set
            {
                if (showClusterNumbers == value) return;
                showClusterNumbers = value;
                Refresh();
            }
        }

        /// <summary>
        /// The number of clusters selected by the user
        /// </summary>
        [Description("The number of clusters selected by the user")]
        public int NumClusters { get; private set; }

        [Description("The colors for point clusters. Colors will stripe if there are more clusters than colors.")]
        public IList<Color> ClusterColors
        {
            get { return clusterColors; }
            set
            {
                if (clusterColors == value) return;
                if (clusterColors is IObservableList observedList)
                    observedList.ListChanged -= HandleRecolorClusters;
                clusterColors = value;
                if (clusterColors is IObservableList observedList2)
                    observedList2.ListChanged += HandleRecolorClusters;
                RecolorClusters();
            }
        }
        
        [Description("Size of the data points, in pixels")]
        public double PointSize
        {
            get { return pointSize; }
            set
            {
                // The EPSILON tolerance avoids redraws from rounding noise.
                if (Abs(pointSize - value) < EPSILON) return;
                pointSize = value;
                Refresh();
            }
        }

        /// <summary>
        /// The next time points are selected with the lasso,
        /// they will be assigned to this cluster.
        /// Set this to AUTO_CLUSTER to choose the cluster automatically.
        /// </summary>
        [Description("The next time points are selected with the lasso," +
                     " they will be assigned to this cluster." +
                     " Set this to AUTO_CLUSTER to choose the cluster automatically.")]
        public int LassoCluster
        {
            get { return lassoCluster; }
            set
            {
                // There is no equality check; the lasso color is refreshed only when a color list
                // exists.
                lassoCluster = value;
                if(ClusterColors != null)
                    lasso.SetColor(GetClusterColor(value));
            }
        }

        [Description("The font to use for labels.")]
        public Font LabelFont
        {
            get { return labelFont; }
            set
            {
                if (labelFont == value) return;
                labelFont = value;
                Refresh();
            }
        }

        [Description("The font to use for cluster numbers.")]
        public Font ClusterFont
        {
            get { return clusterFont; }
            set
            {
                if (clusterFont == value) return;
                clusterFont = value;
                Refresh();
            }
        }

        [Description("If true, keep the lasso on screen even when it is disabled.")]
        [DefaultValue(false)]
        public bool PersistentLasso
        {
            get { return lasso.Persistent; }
            set { lasso.Persistent = value; }
        }

        /// <summary>
        /// Fires when points are selected with the lasso tool
        /// </summary>
        [Description("Fires when points are selected with the lasso tool")]
        public event PointsSelectedHandler PointsSelected;

        /// <summary>
        /// Fires when the mouse begins hovering over a point
        /// </summary>
        [Description("Fires when the mouse begins hovering over a point")]
        public event Point3DHandler MousePoint3DEnter;

        /// <summary>
        /// Fires when the mouse stops hovering over a point
        /// </summary>
        [Description("Fires when the mouse stops hovering over a point")]
        public event Point3DHandler MousePoint3DLeave;

        /// <summary>
        /// If false, lasso selection will be disabled.
        /// If true, interacting with points will add the points to the current lasso cluster,
        /// or toggle the visibility of the lasso if mouse doesn't move.
        /// </summary>
        [Description("If false, lasso selection will be disabled.")]
        public bool LassoEnabled
        {
            get { return lasso.Enabled; }
            set { lasso.Enabled = value; }
        }


        public Points3DControl()
        {
            lastMousePoint = Point.Empty;
            pts3D = new List<Point3D>();

            // This runs before InitializeComponent creates the lasso. It only works because
            // ClusterColors is still null here, so the setter skips lasso.SetColor; with a color
            // list already set, the setter would touch a lasso that doesn't exist yet.
            LassoCluster = AUTO_CLUSTER;
            labelFont = new Font("Verdana", 10);
            clusterFont = new Font("Verdana", 9, FontStyle.Bold);
            showClusterNumbers = false;
            InitializeComponent();
            // label the axis endpoints
            e3 = new Point3D[3];
            e3[0] = new Point3D(50, 0, 0, is3D, null) { Label = "X" };
            e3[1] = new Point3D(0, 50, 0, is3D, null) { Label = "Y" };
            e3[2] = new Point3D(0, 0, 50, is3D, null) { Label = "Z" };
            Scaling = 1;
            NumClusters = 0;
            // default to somewhat-reasonable point size
            pointSize = 8;
            // create a blue pen for the X, Y, and Z axes
            pPen = new Pen(Color.DarkBlue, 1);
            // set the center of the viewing axes
            x0 = this.ClientRectangle.Width / 2;
            y0 = this.ClientRectangle.Height / 2;

            ClusterColors = new ObservableList<Color>(new[]
            {
                Color.Brown, Color.Green, Color.Orange,
                Color.LightBlue, Color.Gold, Color.Blue,
                Color.Violet, Color.Pink, Color.Purple,
                Color.Chocolate
            });
            MouseWheel += Points3DControl_MouseWheel;
            lasso.HookMouseEvents(this);
        }


        private void HandleRecolorClusters(object sender, ListChangedEventArgs e)
        {
            RecolorClusters();
        }

        private void RecolorClusters()
        {
            if(ClusterColors != null)
                lasso.SetColor(GetClusterColor(LassoCluster));
            Refresh();
        }

        private void HandleRebuildPoints(object sender, ListChangedEventArgs e)
        {
            RebuildPoints();
        }

        private void RebuildPoints()
        {
            // ReScale must run first: it fills xMax and yMax, which the fit depends on. The forced
            // calls then reapply the current angles and scale to the new point set.
            ReScale();
            SetRotation(rx, ry, rz, true);
            SetScaling(scaling, true);
        }

        // Set the rotation, passing in the rotation in radians
        // around each axis. Rotations are done about the view's origin,
        // so if the data's centroid has been translated so that it is
        // closest to the origin, this will tend to rotate it about its
        // centroid.
        public void SetRotation(double angleX, double angleY, double angleZ, bool force = false)
        {
            // Tolerates calls during construction, before the axis points exist.
            if (pts3D == null || e3 == null) return;
            if (!force && 
                Abs(rx - angleX) < EPSILON &&
                Abs(ry - angleY) < EPSILON &&
                Abs(rz - angleZ) < EPSILON)
                return;
            // rotate the points and redraw
            rx = angleX;
            ry = angleY;
            rz = angleZ;
            foreach (Point3D p in pts3D)
                p.Rotate(rx, ry, rz, Is3D);
            for (int i = 0; i < 3; ++i)
                e3[i].Rotate(rx, ry, rz, Is3D);
            // Any rotation changes depths, so the depth-sorted cache is rebuilt on the next paint.
            sortedPoints = null;
            lasso?.Open(null);
            Refresh();

        }

        /// <summary>
        /// Size the representation on the screen to a certain scale
        /// </summary>
        /// <param name="scale">The new scale</param>
        /// <param name="force">Redraw everything even if the scale didn't change</param>
        public void SetScaling(double scale, bool force = false)
        {
            if (!force && Abs(scale - scaling) < EPSILON) return;
            scaling = scale;
            // scale the points and redraw
            foreach (Point3D p in pts3D)
                p.X2 = p.X1 = scaling * p.X;
            foreach (Point3D p in pts3D)
                p.Y2 = p.Y1 = scaling * p.Y;
            foreach (Point3D p in pts3D)
                p.Depth = p.Z1 = scaling * p.Z;
            // The angles did not change, so SetRotation is forced to reapply them to the freshly
            // scaled coordinates.
            SetRotation(rx, ry, rz, true);
            lasso.Open(null);
            Refresh();
        }

        /// <summary>
        /// Examine the data, determine the max magnitudes of [x, y], then compute the correct
        /// scaling factor.
        /// </summary>
        private void ReScale()
        {
            // determine the max & min of the x & y axes
            xMax = 0.0d; yMax = 0.0d;
            foreach (Point3D p in pts3D) {
                double ax = Abs(p.X), ay = Abs(p.Y);
                if (ax > xMax) xMax = ax;
                if (ay > yMax) yMax = ay;
            }
            // compute the scaling factor
            scaling = -1;
            ComputeScaling();
        }

        /// <summary>
        /// When the user resizes the control, we need to ensure that the data is still centered,
        /// and we don't overflow the control. So compute a scaling factor that enables this. Maintain
        /// current rotation so the user doesn't have to reposition the data to look at it.
        /// </summary>
        public void ComputeScaling()
        {
            // Compute the x and y center of the view

            var r = this.ClientRectangle;

            x0 = r.Width / 2;
            y0 = r.Height / 2;

            // The smaller axis ratio wins, with a 0.85 margin. For a 400x300 area with xMax 10 and
            // yMax 5: sx = 200/10 = 20, sy = 150/5 = 30, so the scale is 0.85 * 20 = 17. With no
            // points both maxima are 0, so the ratios become infinite, or NaN when a half-size is
            // also 0.
            var scale = GetScaling(x0,y0);
            Scaling = scale;
        }

        /// <summary>
        /// Compute the best scaling factor to display a cartesian point centered at the origin.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private double GetScaling(int x, int y)
        {
            // Compute the x and y maxima from the origin
            double sx = x / xMax, sy = y / yMax;
            // Fit the smaller ratio, leaving a margin
            return 0.85 * Min(sx, sy);
        }

        public void ResetView()
        {
            // ReScale refits to the current control size. The rotation is then zeroed and skipped
            // if it is already zero.
            ReScale();
            // no rotation
            SetRotation(0, 0, 0);
        }

        /// <summary>
        /// Respond to the user pressing certain keys with commands
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Points3DKeyDown(object sender, KeyEventArgs e)
        {
            // WASD rotation works only in 3D. The +/- steps are not inverses: 1.1 * 0.9 = 0.99, so
            // a zoom in followed by a zoom out leaves the view 1% smaller.
            if (Is3D && e.KeyCode == Keys.S) AngleX += 0.05;
            else if (Is3D && e.KeyCode == Keys.W) AngleX -= 0.05;
            else if (Is3D && e.KeyCode == Keys.D) AngleY -= 0.05;
            else if (Is3D && e.KeyCode == Keys.A) AngleY += 0.05;
            else if (e.KeyCode == Keys.Escape) ResetView();
            else if (e.KeyCode == Keys.Add) Scaling *= 1.1;
            else if (e.KeyCode == Keys.Subtract) Scaling *= 0.9;
            else if (e.KeyCode == Keys.Space) ShowLabels = !ShowLabels;
        }

        static Points3DControl()
        {
            LABEL_FORMAT = new StringFormat();
            // Text is vertically centered on the y coordinate it is drawn at.
            LABEL_FORMAT.LineAlignment = StringAlignment.Center;
        }

        private void Points3DControl_Paint(object sender, PaintEventArgs e)
        {
            // compute the center of the view
            var r = ClientRectangle;
            x0 = r.Width / 2;
            y0 = r.Height / 2;
            // draw the axes and labels (if any)
            var size = Is3D ? pointSize : pointSize * 6/8; 
            var g = e.Graphics;
            g.FillRectangle(Brushes.White, r);
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            g.SmoothingMode = SmoothingMode.HighQuality;
            // draw the data points with label and color by cluster
            IEnumerable<Point3D> points;
            if (Is3D)
            {
                for (int i = 0; i < 3; ++i)
                {
                    int x = Convert.ToInt32(x0 + e3[i].X2);
                    int y = Convert.ToInt32(y0 - e3[i].Y2);
                    // Axes whose end falls outside or on the client edge are not drawn.
                    if (x > 0 && x < r.Width && y > 0 && y < r.Height)
                    {
                        g.DrawLine(pPen, x0, y0, x, y);

                        // Font throws on a size of zero or less, so the axis label is skipped when
                        // the scale factor is not positive.
                        if (e3[i].ScaleFactor > 0)
                            using (var f = new Font(FontFamily.GenericSansSerif, (float)(8.0 * e3[i].ScaleFactor), FontStyle.Regular))
                                g.DrawString(e3[i].Label, f, Brushes.Red, x, y, LABEL_FORMAT);
                    }
                }
                // Sorting is expensive, so we do it lazily and cache it.
                // We sort it back-to-front so we can draw from furthest points to closest points 
                if (sortedPoints == null)
                {
                    // A separate copy, so sorting never reorders the caller's list.
                    sortedPoints = new List<Point3D>(pts3D.Count());
                    foreach (var p in pts3D)
                        sortedPoints.Add(p);

                    // Ascending Depth, so points with higher Depth are painted last and cover
                    // earlier ones. The cache stays valid until SetRotation clears it.
                    sortedPoints.Sort((a, b) => a.Depth.CompareTo(b.Depth));
                }
                points = sortedPoints;
            }
            else
            {
                points = pts3D;
            }
            foreach (Point3D p in points)
            {
                var x = x0 + p.X2;
                var y = y0 - p.Y2;
                float pointDiameter = (float) (size * p.ScaleFactor),
                    d2 = (float) (pointDiameter / 2),
                    dx = (float) (x - d2),
                    dy = (float) (y - d2);
                // Skips points whose bounding square lies wholly outside the client area.
                if (dx + pointDiameter > 0 && dx < r.Width &&
                    dy + pointDiameter > 0 && dy < r.Height)
                {
                    var color = GetClusterColor(p.Cluster);
                    // Negative clusters draw as a ring: a filled circle with a white disc of half
                    // the diameter. Other clusters take their shape from Cluster % 4: 0 circle, 1
                    // square, 2 diamond, 3 triangle. With 10 colors, shape and color pairs repeat
                    // every 20 clusters.
                    if (pointDiameter > 0)
                        using (var brush = new SolidBrush(color))
                            if (p.Cluster < 0)
                            {
                                g.FillEllipse(brush, dx, dy, pointDiameter, pointDiameter);
                                g.FillEllipse(Brushes.White,
                                    dx + pointDiameter / 4, dy + pointDiameter / 4,
                                    pointDiameter / 2, pointDiameter / 2);

                            }
                            else
                                switch (p.Cluster % 4)
                                {
                                    case 1: //square
                                        g.FillRectangle(brush, dx, dy, pointDiameter, pointDiameter);
                                        break;
                                    case 2: //diamond
                                        g.FillPolygon(brush, new PointF[]
                                        {
                                            new PointF(dx + pointDiameter/2, dy),
                                            new PointF(dx + pointDiameter, dy + pointDiameter/2),
                                            new PointF(dx + pointDiameter/2, dy + pointDiameter),
                                            new PointF(dx, dy + pointDiameter/2)
                                        });
                                        break;
                                    case 3: //triangle
                                        g.FillPolygon(brush, new[]
                                        {
                                            new PointF(dx + pointDiameter/2,dy),
                                            new PointF(dx + pointDiameter, dy + pointDiameter),
                                            new PointF(dx, dy + pointDiameter)
                                        });
                                        break;
                                    default:
                                        g.FillEllipse(brush, dx, dy, pointDiameter, pointDiameter);
                                        break;
                                }

                    if (!ShowLabels && !ShowClusterNumbers) continue;
                    // The same rule applies here: the label fonts below are sized by ScaleFactor.
                    if (p.ScaleFactor <= 0) continue;
                    // In 3D the alpha is 180 * ScaleFactor clamped to [10, 255]. For example, 0.5
                    // gives 90 and 2 gives 255. In 2D labels are opaque.
                    int alpha = (byte) (is3D ? (Min(255, Max(10, 180 * p.ScaleFactor))) : 255);
                    using (var brush = new SolidBrush(Color.FromArgb(alpha, color)))
                    {
                        if (ShowLabels)
                            using (var F1 = new Font(labelFont.FontFamily,
                                (float) (labelFont.Size * p.ScaleFactor),
                                labelFont.Style))
                                g.DrawString(p.Label, F1, brush,
                                    (int) (x + pointDiameter), (int) y, LABEL_FORMAT);
                        if (ShowClusterNumbers && p.Cluster >= 0)
                            using (var F1 = new Font(clusterFont.FontFamily,
                                (float) (clusterFont.Size * p.ScaleFactor),
                                clusterFont.Style))
                                g.DrawString(
                                    p.Cluster.ToString(CultureInfo.InvariantCulture),
                                    F1, brush,
                                    (int) (x), (int) (y + pointDiameter + 1), LABEL_FORMAT);
                    }
                }
            }

            lasso.Render(g);
        }

        /// <summary>
        /// When the user presses the mouse button down, record the location
        /// from which it was dragged in case they decide to perform a
        /// rotate drag gesture.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Points3DControl_MouseDown(object sender, MouseEventArgs e)
        {
            dragStartPoint = e.Location;
            // Angles at press time let a drag set an absolute offset from the start, instead of
            // adding up per move event.
            lastAngleX = AngleX;
            lastAngleY = AngleY;
            if (lasso.Enabled && e.Button == MouseButtons.Left)
            {
                lasso.SetColor(GetClusterColor(LassoCluster));
                Refresh();
            }
        }

        /// <summary>
        /// When the user releases the mouse button, forget the drag
        /// starting position since the mouse is no longer down.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Points3DControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Point.Empty marks "no drag in progress" for MouseMove.
            dragStartPoint = Point.Empty;
        }

        public IEnumerable<Point3D> GetPointsInLasso()
        {
            if (!lasso.Enabled && !lasso.Persistent) return null;
            // At least three lasso points are needed to enclose an area.
            if (lasso.PointsCount < 3) return null;
            // This must use the same screen mapping as Paint, so the selection matches what is
            // drawn.
            return lasso.Filter(pts3D, p3 => new PointF((float) (p3.X2 + x0), (float) (y0 - p3.Y2)));
        }

        /// <summary>
        /// When the lasso closes, assign it a new cluster
        /// </summary>
        private void lasso_LassoClosed(object sender, EventArgs e)
        {
            if (!lasso.Enabled) return;
            // Auto mode takes the next unused index, NumClusters.
            var clusterToAssign = LassoCluster == AUTO_CLUSTER ? NumClusters : LassoCluster;
            var changed = false;
            foreach (var p3D in GetPointsInLasso())
                if (p3D.Cluster != clusterToAssign)
                {
                    changed = true;
                    p3D.Cluster = clusterToAssign;
                }
                
            // Auto mode counts a new cluster even if no point changed. An explicit cluster keeps
            // NumClusters one above the highest used; e.g. assigning 7 when it is 3 gives 8.
            if (LassoCluster == AUTO_CLUSTER)
                NumClusters++;
            else
                NumClusters = Math.Max(NumClusters, clusterToAssign + 1);
            Refresh();
            // Raised only when at least one point actually moved to another cluster.
            if(changed)
                OnPointsSelected(new EventArgs());
        }
        

        /// <summary>
        /// Rotates the points when the user performs a drag gesture with the mouse.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Points3DControl_MouseMove(object sender, MouseEventArgs e)
        {
            // While lasso selection is on, the mouse draws the lasso only, with no rotation or
            // hover.
            if (LassoEnabled) return;
            // Repeat events at the same position are ignored.
            if (lastMousePoint.Equals(e.Location)) return;

            lastMousePoint = e.Location;

            // If the user control is currently in a dragging state
            // perform the necessary 3D rotation operations.
            if (is3D && !dragStartPoint.IsEmpty && e.Button == MouseButtons.Left)
            {
                int diffX = e.Location.X - dragStartPoint.X;
                int diffY = e.Location.Y - dragStartPoint.Y;
                // Offsets under MOUSE_ROTATION_JITTER pixels count as no movement.
                if (Abs(diffX) < MOUSE_ROTATION_JITTER) diffX = 0;
                if (Abs(diffY) < MOUSE_ROTATION_JITTER) diffY = 0;
                // Vertical motion turns about X and horizontal motion about Y, one degree per
                // pixel. A 90-pixel drag adds PI/2.
                AngleX = lastAngleX + diffY * MOUSE_ROTATION_SPEED;
                AngleY = lastAngleY + diffX * MOUSE_ROTATION_SPEED;
            }

            Point3D newHighlight = null;
            // Hover tests are skipped while the left button is held, so newHighlight stays null
            // and any current highlight is left.
            if (e.Button != MouseButtons.Left) //disabling the tooltip while drawing is weird and unnecessary
            {
                //find if the mouse is hovering over a point
                foreach (var p in pts3D)
                {
                    double xDiff = e.X - (p.X2 + x0);
                    double yDiff = e.Y - (y0 - p.Y2);
                    // The hit box is ±5 pixels across and ±2 down. The first match in list order
                    // wins, not the one drawn on top.
                    if (Abs(xDiff) < 5 && Abs(yDiff) < 2) //for each point near the mouse
                    {
                        newHighlight = p;
                        break;
                    }
                }
            }

            //If the mouse just went over / off of a point, show / hide the tooltip
            if (newHighlight != highlightedPoint3D)
            {
                // Leave for the old point always fires before Enter for the new one.
                if (highlightedPoint3D != null)
                    OnMousePoint3DLeave(highlightedPoint3D);
                highlightedPoint3D = newHighlight;
                if (newHighlight != null)
                {
                    toolTipPoint.Active = true;
                    toolTipPoint.SetToolTip(this, newHighlight.Label);
                    OnMousePoint3DEnter(newHighlight);
                }
                else
                {
                    // Only deactivated; the tooltip text stays set until the next point.
                    toolTipPoint.Active = false;
                }
            }

        }

        private void Points3DControl_MouseWheel(object sender, MouseEventArgs e)
        {
            if (!is3D) return;
            // Each started multiple of 120 in Delta counts as one step. A Delta of 240 gives 1.1 *
            // 1.1 = 1.21, and a Delta of 60 still gives one step.
            if (e.Delta > 0)
                for (int i = 0; i < e.Delta; i += WHEEL_ZOOM_FACTOR)
                    Scaling *= 1.1;
            else if (e.Delta < 0)
                for (int i = e.Delta; i < 0; i += WHEEL_ZOOM_FACTOR)
                    Scaling *= 0.9;
        }

        /// <summary>
        /// This function handles resizing of the control. If the control is resized,
        /// we need to update the scaling factor. No need to change rotation.
        /// 
        /// We simply call the ComputeScaling function when the user resizes the form.
        /// </summary>
        private void Points3DControl_Resize(object sender, EventArgs e)
        {
            ComputeScaling();
        }

        // We copy the event delegate to prevent a null reference exception
        // if another thread were to unlink the event between the null check
        // and the invocation.
        protected virtual void OnPointsSelected(EventArgs e)
        {
            PointsSelectedHandler tempEvent = PointsSelected;
            if (tempEvent != null)
                tempEvent(this, e);
        }
        private Color GetClusterColor(int cluster)
        {
            // Any negative cluster number, and a null color list, gives DimGray.
            if (ClusterColors == null || cluster < 0) return Color.DimGray;
            if (cluster == AUTO_CLUSTER)
                cluster = NumClusters;
            // Colors stripe by modulo. With the default 10 colors, cluster 12 gets index 2
            // (Orange). An empty color list makes this modulo throw DivideByZeroException.
            return ClusterColors[cluster % clusterColors.Count];
        }
        protected internal void OnMousePoint3DEnter(Point3D point)
        {
            var tempEvent = MousePoint3DEnter;
            if (tempEvent != null)
                tempEvent(this, point);
        }

        protected virtual void OnMousePoint3DLeave(Point3D point)
        {
            var tempEvent = MousePoint3DLeave;
            if (tempEvent != null)
                tempEvent(this, point);
        }
    }
}
