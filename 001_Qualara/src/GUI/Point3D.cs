/*
 * Holds one plotted point with its source coordinates, working coordinates and screen projection.
 * Rotate reads X1, Y1 and Z1, turns them about the x, y and z axes in that order, and writes the
 * perspective-scaled result into X2, Y2 and Depth.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace Qualara.GUI {
    [Serializable()]
    public class Point3D {
        public const int NO_CLUSTER = -1;
        public readonly double X;
        public readonly double Y;
        public readonly double Z;
        public double X1;
        public double Y1;
        public double Z1;
        public double X2;
        public double Y2;
        public double Depth;
        public string Label;
        public double ScaleFactor { get; private set; }
        public object Tag { get; set; }
        public int Cluster = NO_CLUSTER;
        public double FocalLength = 300;

        public Point3D() {
        }

        /// <summary>
        /// NaN coordinates become 0, and FocalLength is already 300 here because field initializers
        /// run before this body.
        /// </summary>
        public Point3D(double x, double y, double z, bool is3d, string label = null) {
            if (double.IsNaN(x)) x = 0;
            if (double.IsNaN(y)) y = 0;
            if (double.IsNaN(z)) z = 0;

            X = X1 = X2 = x;
            Y = Y1 = Y2 = y;
            Z = Z1 = Depth = z;

            CalcScaleFactor(z, is3d);
            Label = label;
        }

        /// <summary>
        /// Each call starts from X1, Y1 and Z1 and never writes them, so the angles are absolute
        /// and do not add to earlier calls.
        /// </summary>
        public void Rotate(double rx, double ry, double rz, bool is3d) {
            var sinx = Math.Sin(rx);
            var cosx = Math.Cos(rx);
            var siny = Math.Sin(ry);
            var cosy = Math.Cos(ry);
            var sinz = Math.Sin(rz);
            var cosz = Math.Cos(rz);

            var x = X1;
            var y = Y1;
            var z = Z1;

            var y1 = cosx * y - sinx * z;
            var z1 = sinx * y + cosx * z;

            var z2 = cosy * z1 - siny * x;
            var x2 = siny * z1 + cosy * x;

            var x3 = cosz * x2 - sinz * y1;
            var y3 = sinz * x2 + cosz * y1;

            // Scale uses the depth after the y-axis turn, because the z-axis turn leaves depth
            // unchanged.
            CalcScaleFactor(z2, is3d);
            x = x3 * ScaleFactor;
            y = y3 * ScaleFactor;
            z = z2;

            X2 = x;
            Y2 = y;
            Depth = -z;
        }

        /// <summary>
        /// With FocalLength 300 and yz 100, ScaleFactor is 300 / 400 = 0.75, so a negative yz
        /// enlarges the point.
        /// </summary>
        public void CalcScaleFactor(double yz, bool is3d) {
            if (is3d)
                ScaleFactor = FocalLength / (FocalLength + yz);
            else
                ScaleFactor = 1;
        }
    }
}
