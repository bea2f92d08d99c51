/*
 * Represents a line in the general form A·x + B·y + C = 0, with det = √(A² + B²) cached at
 * construction for point distances. Equality and hashing compare A, B and C exactly, so lines that
 * are scaled copies of each other are not equal.
 */
using System;

namespace Qualara.Statistics.Clustering
{
    public struct Line2D
    {
        public readonly double A;
        public readonly double B;
        public readonly double C;
        private readonly double det;

        public double Slope => - A / B;
        public double Intercept => - C / B;

        public double XOffset => -C / A;

        public bool IsVertical => Math.Abs(B) < double.Epsilon;
        public bool IsHorizontal => Math.Abs(A) < double.Epsilon;

        public Line2D(double a, double b, double c)
        {
            A = a;
            B = b;
            C = c;
            det = Math.Sqrt(A * A + B * B);
        }

        /// <summary>
        /// Builds y = slope·x + intercept as slope·x − y + intercept = 0; Slope and Intercept then
        /// return the same two values.
        /// </summary>
        public Line2D(double slope, double intercept) : this(slope, -1, intercept)
        {
        }
        
        /// <summary>
        /// For a vertical line, 0 is returned, since no single y exists.
        /// </summary>
        public double GetY(double x)
        {
            if (IsVertical)
            {
                return 0;
            }
            return (-A * x - C) / B;
        }

        /// <summary>
        /// For a horizontal line, 0 is returned, since no single x exists.
        /// </summary>
        public double GetX(double y)
        {
            if (IsHorizontal)
            {
                return 0;
            }
            return (-B * y - C) / A;
        }

        /// <summary>
        /// The coefficients come from the step (dx, dy) between the points: for (0,0) and (1,1)
        /// they are A = 1, B = −1, C = 0, which is x − y = 0.
        /// </summary>
        public static Line2D FromPoints(IPlotPoint p0, IPlotPoint p1)
        {
            return new Line2D(
                p1.Y - p0.Y,
                -(p1.X - p0.X),
                p1.X * p0.Y - p0.X * p1.Y);
        }

        public double DistanceToPoint(IPlotPoint point)
        {
            // Perpendicular distance: the point's value in the line equation divided by the cached
            // det; for x − y = 0 and the point (1,0) it is 1 / √2.
            return Math.Abs(A * point.X + B * point.Y + C) / det;
        }

        public bool IsEmpty
        {
            get
            {
                return A.Equals(0) && B.Equals(0) && C.Equals(0);
            }
        }

        public bool Equals(Line2D other) => A.Equals(other.A) && B.Equals(other.B) && C.Equals(other.C);

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is Line2D && Equals((Line2D)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = A.GetHashCode();
                hashCode = (hashCode * 397) ^ B.GetHashCode();
                hashCode = (hashCode * 397) ^ C.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"({A}x + {B}y + {C} = 0)";
        }

        public static readonly Line2D EMPTY = new Line2D(0, 0, 0);
    }
}
