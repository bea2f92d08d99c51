/*
 * Fits straight lines to 2D points in two ways. The first is an ordinary least-squares fit built
 * from running sums, which also reports the squared correlation. The second is a Theil-Sen fit,
 * which takes the median of all pairwise slopes and then the median of the intercepts those slopes
 * imply. The ICollection overload passes its Count into the sum-based fit, and RegressionResult
 * pairs the fitted Line2D with R².
 */
using System;
using System.Collections.Generic;
using Qualara.Common;
using JetBrains.Annotations;

namespace Qualara.Statistics.Clustering
{
    public static class LinearRegression
    {
        /// <summary>
        /// The points are enumerated once, and count serves as n in every formula, so it must equal
        /// the number of points the enumeration yields.
        /// </summary>
        public static RegressionResult LeastSquaresFit2D<T>([NotNull] IEnumerable<T> points, int count)
            where T : IPlotPoint
        {
            double
                sumX  = 0,
                sumY  = 0,
                sumXx = 0,
                sumYy = 0,
                sumXy = 0,
                sumXx2 = 0,
                sumX2  = 0;

            foreach (var point in points)
            {
                var x = point.X;
                var y = point.Y;

                sumXy  += x       * y;
                sumX   += x;
                sumY   += y;
                sumXx  += x     * x;
                sumYy  += y     * y;
            }

            var xSqr = sumX * sumX;
            var ySqr = sumY * sumY;
            var sumXY = sumX * sumY;
                
            // This computes Sxx = Σx² − (Σx)²/n, and sumX2 below computes Sxy = Σxy − ΣxΣy/n; the
            // slope is Sxy/Sxx. Example with (0,1), (1,3), (2,5): Sxx = 5 − 9/3 = 2 and Sxy = 13 −
            // 27/3 = 4, so the slope is 2 and the intercept is 3 − 2·1 = 1. If every x is equal,
            // Sxx is zero and the slope is not finite.
            sumXx2 = sumXx - (xSqr / count);
            var sumXy2 = count * sumXy - sumXY;
            var tmp     = ((count * sumXx) - xSqr) * ((count * sumYy) - ySqr);
            sumX2  = sumXy - (sumXY / count);

            var avgX = sumX / count;
            var avgY = sumY / count;

            var sqrt = Math.Sqrt(tmp);
            // This is Pearson r = (nΣxy − ΣxΣy)/√((nΣx² − (Σx)²)(nΣy² − (Σy)²)). For the example
            // above it is 12/√(6·24) = 1, so R² is 1.
            var rSqrd = sumXy2 / sqrt;

            return new RegressionResult(
                slope: sumX2 / sumXx2,
                intercept: avgY - (sumX2 / sumXx2) * avgX,
                rSquared: rSqrd * rSqrd
            );
        }


        public static RegressionResult LeastSquaresFit2D<T>([NotNull] ICollection<T> points)
            where T : IPlotPoint
        {
            return LeastSquaresFit2D(points, points.Count);
        }

        public static Line2D? TheilSen<T>(IList<T> points) 
            where T : IPlotPoint
        {
            // Fewer than two points give no line.
            if (points == null || points.Count < 2)
                return null;

            List<double> slopes = new List<double>(points.Count);
            bool foundOne = false;
            for (int i = 0; i < points.Count; i++)
            {
                var first = points[i];
                for (int j = i + 1; j < points.Count; j++)
                {
                    var second = points[j];
                    // handle vertical
                    var xDiff = second.X - first.X;
                    double slope;
                    // Pairs with the same x have no finite slope and are left out of the median.
                    if (Math.Abs(xDiff) < double.Epsilon)
                        continue;
                    else
                    {
                        // calculate slopes between each pair of points
                        slope = (second.Y - first.Y) / xDiff;
                        foundOne = true;
                    }

                    slopes.Add(slope);
                }
            }

            // Every pair had equal x, so the line through the first two points is returned.
            if (!foundOne)
                return Line2D.FromPoints(points[0],points[1]);

            // find the median of these slopes
            var median = Median(slopes);

            // compute for all offsets, and take their median
            // b = ( y - ax )
            slopes.Clear();
            // The slope list is reused to hold the intercept y − m·x of each point, and the median
            // of these becomes the line's intercept.
            foreach (var point in points)
                slopes.Add(point.Y - (median * point.X));

            return new Line2D(median, Median(slopes));
        }

        private static double Median(List<double> items) => StatsUtils.Median(items);
    }

    /// <summary>
    /// Slope and Intercept read through to the stored Line2D.
    /// </summary>
    public struct RegressionResult
    {
        public readonly Line2D Line2D;
        public readonly double RSquared;
        public double Slope => Line2D.Slope;
        public double Intercept =>  Line2D.Intercept;

        public RegressionResult(Line2D line2D, double rSquared)
        {
            this.Line2D = line2D;
            RSquared     = rSquared;
        }
        public RegressionResult(double slope, double intercept, double rSquared)
        {
            this = default(RegressionResult);
            this.Line2D  = new Line2D(slope,intercept);
            RSquared        = rSquared;
        }
    }
}
