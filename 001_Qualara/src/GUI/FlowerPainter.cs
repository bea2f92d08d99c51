/*
 * Draws an animated six-petal flower around a given center, one frame per Paint call. Petal
 * outlines are fixed point lists drawn for radius 18 and scaled by OuterRadius / 18. With Rotate
 * on, each Paint call turns the flower a little. Every third call either advances the highlighted
 * petal or, when Wither is on, shrinks the current petal until it vanishes before moving on, and
 * CompletelyWithered is set after the sixth petal. Gradient brushes are made on the first Paint
 * and released by Dispose, and the caller's Graphics transform is saved and restored around the
 * drawing.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;

namespace Qualara.GUI
{
    public class FlowerPainter : IDisposable
    {
        #region fields

        /// <summary>
        /// The radius the petal point lists are drawn for; scale is measured against it.
        /// </summary>
        private const int ORIGINAL_RADIUS = 18;
        private const int NPETALS = 6;
        /// <summary>
        /// These brushes and this pen are static and shared by all instances; Dispose releases only
        /// the per-instance gradient brushes.
        /// </summary>
        private static readonly Brush CENTER_BRUSH = Brushes.Orange;
        private static readonly Brush PETAL_BRUSH = Brushes.Red;
        private static readonly Pen PEN_OUTLINE = new Pen(Color.DarkRed, 0.1f);

        /// <summary>
        /// Petal outlines are in unscaled coordinates with the origin at the flower center. Each
        /// list starts where the previous one ends, so together the six trace the whole flower
        /// outline.
        /// </summary>
        private Point[] vert1 = {
            // starting
            new Point(0,-6),
            new Point(0,-12),
            // Large curve
            new Point(0,-17),
            new Point(2,-17),
            new Point(7,-16),
            new Point(8,-16),
            new Point(10,-14),
            new Point(12,-12),
            new Point(12,-9),
            new Point(10,-6),
            // turn
            new Point(5,-3),
        };

        private Point[] vert2 = {
            // turn
            new Point(5,-3),
            // line
            new Point(12,-7),
            // Largest outside curve
            new Point(15,-7),
            new Point(17,-4),
            new Point(16,-1),
            new Point(17,1),
            new Point(16,6),
            new Point(13,6),
            new Point(8,4),
            // turn
            new Point(5,2),
        };

        private Point[] vert3 = {
            // turn
            new Point(5,2),
            // Line
            new Point(12,6),
            // Outside curve
            new Point(13,9),
            new Point(10,13),
            new Point(7,16),
            new Point(4,16),
            new Point(1,14),
            new Point(0,6),
            // Finish
        };

        private Point[] vert4 = {
            new Point(0,6), // start
            // Outside curve
            new Point(2,12),
            new Point(0,15),
            new Point(-4,17),
            new Point(-8,15),
            new Point(-11,13),
            new Point(-13,9),
            new Point(-9,5),
            // Turn
            new Point(-5,2),
        };

        private Point[] vert5 = {
            // Line
            new Point(-5,2),
            new Point(-13,7),
            // Outside curve
            new Point(-16,6),
            new Point(-18,1),
            new Point(-16,-1),
            new Point(-17,-5),
            new Point(-15,-7),
            new Point(-13,-7),
            // Turn
            new Point(-5,-2),
        };

        private readonly Point[] vert6 = {
            // Turn
            new Point(-5,-2),
            // Line
            new Point(-11,-7),
            // Outside curve
            new Point(-13,-12),
            new Point(-9,-14),
            new Point(-4,-16),
            new Point(-1,-15),
            new Point(0,-10),
            // finish
            new Point(0,-6)
        };
        private Brush[] brushes = new Brush[NPETALS];
        private readonly Random rand = new Random();

        #endregion fields

        /// <summary>
        /// A radius of 36 gives a scale of 2.0, which doubles every petal point. Wither starts off
        /// and Cycle starts on.
        /// </summary>
        public FlowerPainter(int radius = ORIGINAL_RADIUS)
        {
            OuterRadius  = radius;
            petals = new[] { vert1, vert2, vert3, vert4, vert5, vert6 };

            // Assuming that scale is one when painting with standard radius.
            scale = OuterRadius * 1.0 / ORIGINAL_RADIUS;
            Cycle = true;
            Rotate = false;
            WitherSpeed = 0.2;
        }

        /// <summary>
        /// Replaced by OuterRadius / 3 on the first Paint, which gives a center disc of radius 6 at
        /// the default radius of 18.
        /// </summary>
        private int innerRadius = 1;
        public bool Rotate { get; set; }
        public bool Cycle { get; set; }
        public bool Wither { get; set; }
        public double WitherSpeed { get; set; }
        public bool CompletelyWithered { get; private set; }

        /// <summary>
        /// Counts Paint calls since the last animation step; activePetal is the petal that is
        /// highlighted or withering.
        /// </summary>
        private int frame;
        private int activePetal;
        readonly Point [][] petals;
        public readonly int OuterRadius;

        private float angle;
        private double scale = 1;

        // For the active petal it will contain a value that is linearly dependent on the frame-counter.
        private double[] witherFraction;

        public void Paint(Graphics gr, Point center)
        {
            // Brushes are built lazily on the first Paint, which also sets innerRadius before the
            // center is drawn.
            if(brushes[0] == null)
                InitBrushes();

            if(Rotate) {
                // Adds two degrees per call, so a full turn takes 180 calls.
                angle += 2.0f;
            }

            // Every petal starts at full size 1.0 the first time Wither is found on.
            if(Wither && witherFraction == null) {
                witherFraction = new double[petals.Length];
                for(var i = 0; i < petals.Length; i++) {
                    witherFraction[i] = 1.0;
                }
            }

            // The frame counter goes 1, 2, 3, fires on the third call and then resets, so the
            // animation steps once every three Paint calls.
            if(++frame > 2) {
                if(Wither) {
                    // With the default WitherSpeed of 0.2 the fraction drops 1.0, 0.8, 0.6 and so
                    // on, and the next petal is taken up only once it reaches zero or below.
                    witherFraction[activePetal] -= WitherSpeed;
                    if(witherFraction[activePetal] <= 0)
                        activePetal += 1;
                } else {
                    activePetal += 1;
                }

                // Wrapping past the last petal while withering marks the flower done; without
                // Wither the highlight simply cycles.
                if(activePetal >= NPETALS) {
                    activePetal = 0;
                    if(Wither) {
                        CompletelyWithered = true;
                    }
                }
                frame = 0;
            }
            // Saved so that the translate and rotate below do not stay on the caller's Graphics.
            var currMatrix = gr.Transform;

            using (gr.TemporarilySwitchTo(SmoothingMode.AntiAlias)) {
                // First transform to center
                gr.TranslateTransform(center.X, center.Y);

                if(Rotate) {
                    gr.RotateTransform(angle);
                }

                //Center
                gr.FillEllipse(CENTER_BRUSH, -innerRadius, -innerRadius, 2 * innerRadius, 2 * innerRadius);

                for(var i = 0; i < NPETALS; i++) {
                    DrawLeaf(petals[i], gr, i);
                }
            }

            gr.Transform = currMatrix;
        }
   
        /// <summary>
        /// Draws one petal and skips it entirely once its wither fraction has reached zero.
        /// </summary>
        private void DrawLeaf(Point[] points, Graphics gr, int petalNo)
        {
            var fraction = 0.0;
            var useWitherFraction = Wither && witherFraction != null;

            if(useWitherFraction) {
                fraction = witherFraction[petalNo];
                if(fraction <= 0)
                    return;
            }

            var sc = scale;
            var animate = Cycle && activePetal == petalNo;
            if(animate) {
                // The active petal's scale jitters by up to 1/15 per frame, which makes it pulse,
                // and it is painted with the plain red brush instead of its gradient.
                sc += rand.NextDouble() / 15;
            }

            // Limit decimals for increased performance
            var pts = points.Select(pp => new Point((int)(pp.X * sc), (int)(pp.Y * sc))).ToArray();

            var brush = animate ? PETAL_BRUSH : brushes[petalNo];
            if(brush != null) {
                if(useWitherFraction) {
                    var currMatrix = gr.Transform;
                    // The wither center sits at 0.75 × OuterRadius along angle 2π(petalNo − 1)/6;
                    // petal 1 at radius 18 gets angle 0 and center (13, 0). Scaling between the
                    // two translations shrinks the petal toward that point instead of toward the
                    // flower center.
                    var angle = 2 * Math.PI * (petalNo - 1) / petals.Length;
                    var centerPetal = new Point((int)(OuterRadius * 0.75 * Math.Cos(angle)), (int)(OuterRadius * 0.75 * Math.Sin(angle)));

                    // Wither toward its (virtual) center
                    gr.TranslateTransform(centerPetal.X, centerPetal.Y);
                    gr.ScaleTransform((float)fraction, (float)fraction);
                    gr.TranslateTransform(-centerPetal.X, -centerPetal.Y);

                    gr.FillPolygon(brush, pts);
                    gr.DrawPolygon(PEN_OUTLINE, pts);
                    // Restores the transform so the wither scale does not carry over to the next
                    // petal.
                    gr.Transform = currMatrix;
                } else {
                    gr.FillPolygon(brush, pts);
                    gr.DrawPolygon(PEN_OUTLINE, pts);
                }
            }
        }

        private void InitBrushes()
        {
            // Each entry is the corner of one petal's gradient rectangle, and the last two entries
            // are equal.
            var upperLeftPoints  = new[] {
                new Point(0, -OuterRadius),
                new Point(OuterRadius/10, -OuterRadius),
                new Point(0, OuterRadius/10),
                new Point(-OuterRadius, OuterRadius/10),
                new Point(-OuterRadius, -OuterRadius),
                new Point(-OuterRadius, -OuterRadius),
            };
            for(var i = 0; i < NPETALS; i++) {
                // Gradient angles run -30, 30, 90 and so on up to 270 degrees, 60 apart, one per
                // petal.
                brushes[i] = new LinearGradientBrush(new Rectangle(upperLeftPoints[i].X, upperLeftPoints[i].Y, OuterRadius, OuterRadius),
                    Color.OrangeRed, Color.DarkRed, -30 + 60 * i);
            }
            innerRadius = OuterRadius / 3;
        }

        /// <summary>
        /// Paint must not follow Dispose, because brushes is null afterwards and Paint indexes it.
        /// </summary>
        public void Dispose()
        {
            if(brushes != null) {
                foreach(var b in brushes) {
                    b?.Dispose();
                }
                brushes = null;
            }
        }
    }
}
