using System;
using System.Collections.Generic;

namespace Qualara.Statistics.Clustering
{
    /// <summary>
    /// Random sample consensus
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Ransac2D<T> where T : IPlotPoint
    {
        private Random rnd;
        public int    // Number of iterations for RANSAC algorithm
            MaxIterations { get; set; }
        public double // Maximum distance of a point to a line to be considered as an inlier
            DistanceThreshold{ get; set; }
        public double // Minimum ratio of inliers to count the location as a true line
            InlierRatio { get; set; }

        public int TooFewPoints { get; set; }
        private int _randomSeed;
        public int RandomSeed
        {
            get => _randomSeed;
            set
            {
                _randomSeed = value; rnd = new Random(value);
            }
        }

        public Ransac2D()
        {
            MaxIterations = 1000;
            DistanceThreshold = 0.1;
            InlierRatio = .3;
            TooFewPoints = 50;

            rnd = new Random();
        }

        /// <summary>
        /// Fits a line through the given points
        /// </summary>
        /// <param name="points"></param>
        public Line2D? Run(IList<T> points)
        {
            // Null or fewer than 2 points give no line; small sets up to TooFewPoints use
            // Theil–Sen instead of random sampling.
            if (points == null)
                return null;

            int count = points.Count;
            if (count < 2)
                return null;
            if (count <= TooFewPoints)
                return LinearRegression.TheilSen(points);

            // Truncated toward zero, so with 120 points and a ratio of 0.3, the requirement is 36
            // inliers.
            int requiredInliers = (int)(InlierRatio * count);

            var inlierCandidates = new List<T>();
            for (int iter = 0; iter < MaxIterations; iter++)
            {
                var sampleIndex = rnd.Next(count);
                var otherIndex = rnd.Next(count);
                // A colliding second index is moved to the next point, wrapping to 0, so the two
                // samples always differ because count is at least 2.
                if (otherIndex == sampleIndex)
                {
                    otherIndex++;
                    if (otherIndex >= count)
                        otherIndex = 0;
                }
                var line = Line2D.FromPoints(points[sampleIndex], points[otherIndex]);

                // Extract inliers
                inlierCandidates.Clear();
                foreach (T point in points)
                {
                    double distance = line.DistanceToPoint(point);
                    if (distance <= DistanceThreshold)
                    {
                        inlierCandidates.Add(point);
                    }
                }

                if (inlierCandidates.Count < requiredInliers) continue;

                // The first sample that reaches the inlier count wins; no better sample is
                // searched for. The fit is refined by least squares on those inliers.
                return LinearRegression.LeastSquaresFit2D(inlierCandidates).Line2D;
            }

            // Returns null when no sample reached the inlier requirement within MaxIterations.
            return null;
        }
    }
}
