/*
 * Draws a small histogram of (x, frequency) points, either as bars or as a connected line, inside
 * a plotting rectangle offset 40 pixels from the left. Assigning Points runs AdjustScale, which
 * finds the X and Y extents and turns them into pixel scale factors. The Paint handler then maps
 * each point through MinX, scaleX and scaleY. Resizing rebuilds the rectangle and rescales, and
 * Quantize can merge points into wider buckets before drawing. The fill brush and line pen come
 * from the color setters and must exist before the first paint, which the constructor ensures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Qualara.Collections.Generic;

namespace Qualara.GUI
{
    public class HistogramControl : UserControl
    {
        /// <summary>
        /// Bar width in pixels; it is also the divisor in Quantize and part of the right margin in
        /// AdjustScale.
        /// </summary>
        private const int BARW = 6;
        private const int CHARTX = 40;
        private const int CHART_BOTTOM = 30;

        /// <summary>
        /// Paint uses X as the left edge and Height as the baseline y coordinate; the rectangle's Y
        /// is not used when drawing.
        /// </summary>
        private Rectangle chartRect = new Rectangle(0, 0, 100, 100);
        private readonly Font font = new Font("Verdana", 6);
        private int minY;
        private int maxY;
        private IList<Point> points; // Point(x,freq_at_value_x)
        /// <summary>
        /// Pixels per data unit; each keeps its last computed value while a range is degenerate.
        /// </summary>
        private double scaleX = 1;
        private double scaleY = 1;

        public HistogramControl()
        {
            InitializeComponent();
            // A 100 by 100 control gives a 59 by 69 area.
            chartRect = new Rectangle(CHARTX, CHART_BOTTOM, Width - CHARTX - 1, Height - CHART_BOTTOM - 1);
            // Goes through the setter so AdjustScale runs; with an empty list it changes nothing.
            Points = new List<Point>();
            // Paint needs both fillBrush and linePen, which only the color setters create.
            SetBothColors(Color.Red);
            HistogramType = HistogramTypes.Bar;
        }

        public HistogramTypes HistogramType { get; set; }
        private Pen linePen;
        private Brush fillBrush;
        private Color fillColor;
        public Color FillColor
        {
            get => fillColor;
            set
            {
                fillColor = value;
                fillBrush = new SolidBrush(fillColor);
            }
        }
        public Color LineColor
        {
            get => lineColor;
            set
            {
                lineColor = value;
                linePen = new Pen(lineColor);
            }
        }

        /// <summary>
        /// Static, so one lock is shared by every HistogramControl instance.
        /// </summary>
        private static object locker = new object();

        public Color BothColor
        {
            // Reads back only the fill color, since the line color is derived from it.
            get => FillColor;
            set => SetBothColors(value);
        }
        public IList<Point> Points
        {
            get => points;
            set
            {
                // The new list and its rescale are applied together under the lock.
                lock (locker)
                {
                    points = value;
                    AdjustScale();
                }
            }
        }

        public string ChartTitle { get; set; }

        public string Xtitle { get; set; }

        public int MinX { get; set; }
        public int MaxX { get; set; }
        private Color lineColor;

        public void Reset()
        {
            // The setter's AdjustScale skips empty lists, so scales and X limits are reset by hand
            // afterwards.
            Points = new List<Point>();
            scaleX = 1;
            scaleY = 1;
            MaxX = 0;
            MinX = 0;
        }

        public void AdjustScale()
        {
            // An empty list leaves all extents and scales as they were.
            if (points.Count > 0)
            {
                MinX = MaxX = points[0].X;
                minY = maxY = points[0].Y;
                foreach (var tc in points)
                {
                    if (tc.X > MaxX)
                        MaxX = tc.X;
                    if (tc.X < MinX)
                        MinX = tc.X;
                    if (tc.Y > maxY)
                        maxY = tc.Y;
                    if (tc.Y < minY)
                        minY = tc.Y;
                }

                // With a single distinct X the range is widened to include 0: all X = 5 gives
                // 0..5, and all X = -3 gives -3..0. All X = 0 stays 0..0, so scaleX keeps its old
                // value.
                if (MinX == MaxX)
                {
                    if (MinX > 0)
                        MinX = 0;
                    else
                        MaxX = 0;
                }

                if (MinX < MaxX)
                    scaleX = (double) (chartRect.Width - BARW - 3) / (MaxX - MinX);

                if (minY == maxY)
                {
                    if (minY > 0)
                        minY = 0;
                    else
                        maxY = 0;
                }

                if (minY < maxY)
                    scaleY = (double) (chartRect.Height - 3) / maxY;
            }
        }

        /// <summary>
        /// Merges points into buckets k X units wide, so there are about as many buckets as bars
        /// fit across the control. It then replaces Points with one point per bucket, whose Y is
        /// that bucket's summed frequency. Width 100 gives 16 buckets, and an X range of 0..160
        /// gives k = 10, so a point at X = 37 falls in bucket 3 and is reported at X = 30.
        /// </summary>
        public void Quantize()
        {
            int pixels = Width / BARW;
            SafeDictionary<int, int> accum = new SafeDictionary<int, int>();
            int k = (MaxX - MinX) / pixels;
            // A range narrower than the bucket count gives k = 0; returning here also avoids
            // dividing by it.
            if (k == 0)
                return;
            foreach (var tc in Points)
            {
                int x1 = (tc.X - MinX) / k;
                accum[x1] += tc.Y;
            }
            List<Point> newPoints = new List<Point>();
            foreach (var d in accum)
                newPoints.Add(new Point(d.Key * k + MinX, d.Value));
            // Assigned through the setter so extents and scales are recomputed for the merged
            // points.
            Points = newPoints;
        }

        private void HistogramControl_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.FillRectangle(new SolidBrush(BackColor), CHARTX, 0, chartRect.Width - 1, chartRect.Height - 1);
            g.DrawRectangle(Pens.Gray, CHARTX, 0, chartRect.Width - 5, chartRect.Height - 1);

            var sf = new StringFormat {Alignment = StringAlignment.Far};

            if (Points.Count == 0)
            {
                var sw = (int) g.MeasureString("No data to show", font).Width;
                g.DrawString("No data to show", font, Brushes.Black, chartRect.X + (chartRect.Width - sw) / 2,
                    chartRect.Height / 2);
            }
            else
            {
                lock (Points)
                {
                    // ReSharper disable once SwitchStatementMissingSomeCases
                    switch (HistogramType)
                    {
                        case HistogramTypes.Line:
                        {
                            // Sorts a copy, so drawing follows PointComparer's order without
                            // reordering the caller's list.
                            var list = new List<Point>();
                            foreach (var p in points)
                                list.Add(p);
                            list.Sort(new PointComparer());
                            // A lone point cannot form a segment, so a small cross is drawn at its
                            // position instead.
                            if (list.Count == 1)
                            {
                                Point pc = list[0];
                                var x = (int) ((pc.X - MinX) * scaleX) + chartRect.X;
                                pc = list[0];
                                // Screen y grows downward, so the scaled frequency is subtracted
                                // from the baseline chartRect.Height.
                                var y = chartRect.Height - (int) (pc.Y * scaleY) + 1;
                                g.DrawLine(linePen, x - 2, y - 2, x + 2, y + 2);
                                g.DrawLine(linePen, x - 2, y + 2, x + 2, y - 2);
                            }
                            else
                            {
                                var p = new Point();
                                foreach (Point pc in list)
                                {
                                    var x = (int) ((pc.X - MinX) * scaleX) + chartRect.X;
                                    var y = (int) (pc.Y * scaleY);
                                    var newy = chartRect.Height - y + 1;
                                    // p starts as (0, 0), which IsEmpty reports, so the first
                                    // point only sets the start of the line.
                                    if (!p.IsEmpty)
                                        g.DrawLine(linePen, p.X, p.Y, x, newy);
                                    p.X = x;
                                    p.Y = newy;
                                }
                            }
                        }
                            break;
                        case HistogramTypes.Bar:
                        {
                            int n = Points.Count;
                            for (int i = 0; i < n; i++)
                            {
                                Point pc = Points[i];
                                var x = (int) ((pc.X - MinX) * scaleX) + chartRect.X;
                                var y = (int) (pc.Y * scaleY);
                                // A minimum height of 2 keeps zero or tiny frequencies visible as
                                // a thin bar.
                                if (y < 2)
                                    y = 2;

                                // x is the bar's left edge, so each bar extends BARW pixels to the
                                // right of its value; its top sits y + 1 pixels above the
                                // baseline.
                                g.FillRectangle(fillBrush, x, chartRect.Height - y - 1, BARW, y);
                                g.DrawRectangle(linePen, x, chartRect.Height - y - 1, BARW, y);
                            }
                        }
                            break;
                        default:
                            // Any HistogramTypes value other than Line or Bar, such as a cast
                            // integer, ends here.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                // MinX goes below the left edge and MaxX is right-aligned to the chart's right
                // edge. maxY is right-aligned just left of the chart's top.
                g.DrawString(MinX.ToString("N0"), font, Brushes.Black, CHARTX, chartRect.Height + 2);
                g.DrawString(MaxX.ToString("N0"), font, Brushes.Black, chartRect.Right, chartRect.Height + 2, sf);
                g.DrawString(maxY.ToString("N0"), font, Brushes.Black, chartRect.X - 2, 2, sf);
            }

            sf = new StringFormat {Alignment = StringAlignment.Center};
            // The X title is drawn even when there is no data.
            g.DrawString(Xtitle, font, Brushes.Black, chartRect.X + chartRect.Width / 2, Height - font.Height - 1, sf);
        }

        private void HistogramControl_SizeChanged(object sender, EventArgs e)
        {
            // SizeChanged and Resize both rebuild the rectangle so the scales follow the new size;
            // only Resize also repaints.
            chartRect = new Rectangle(CHARTX, CHART_BOTTOM, Width - CHARTX - 1, Height - CHART_BOTTOM - 1);
            AdjustScale();
        }

        private void HistogramControl_Resize(object sender, EventArgs e)
        {
            chartRect = new Rectangle(CHARTX, CHART_BOTTOM, Width - CHARTX - 1, Height - CHART_BOTTOM - 1);
            AdjustScale();
            Invalidate();
        }

        public void SetBothColors(Color fillColor)
        {
            FillColor = fillColor;
            // The outline color is derived from the fill through GraphicsExtension.DarkerColor, so
            // one call sets both.
            LineColor = GraphicsExtension.DarkerColor(fillColor);
        }

        public enum HistogramTypes { Line = 0, Bar = 1 }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // HistogramControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.DoubleBuffered = true;
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "HistogramControl";
            this.Size = new System.Drawing.Size(100, 100);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.HistogramControl_Paint);
            this.Resize += new System.EventHandler(this.HistogramControl_Resize);
            this.SizeChanged += new System.EventHandler(this.HistogramControl_SizeChanged);
            this.ResumeLayout(false);

        }

        private IContainer components;
    }
}
