using System;

namespace Qualara.Statistics.Clustering
{
    /// <summary>
    /// Connector clustering option object.
    /// </summary>
    public class ConnectorClusteringOptions : ICloneable, IEquatable<ConnectorClusteringOptions>
    {
        /// <summary>
        /// Gets or sets the search radius (search distance).
        /// </summary>
        public double SearchRadius { get; set; }

        /// <summary>
        /// Gets the search radius (search distance) squared.
        /// </summary>
        public double SearchRadiusSquared
        {
            // Computed on every read, so it always follows SearchRadius; with the default 0.008 it
            // yields 0.000064.
            get { return SearchRadius * SearchRadius; }
        }

        /// <summary>
        /// Gets or sets the min points per cluster/search radius ratio.
        /// </summary>
        public double MinPointsPerClusterRatio { get; set; }

        /// <summary>
        /// Gets or sets the line tolerance.
        /// </summary>
        public double LineTolerance { get; set; }

        /// <summary>
        /// Gets or sets the line distance.
        /// </summary>
        public double LineDistanceThreshold { get; set; }

        /// <summary>
        /// Gets or sets the line inlier ratio.
        /// </summary>
        public double LineInlierRatio { get; set; }

        /// <summary>
        /// Gets or sets the ellipse eccentricity ratio.
        /// </summary>
        public double EllipseEccentricityRatio { get; set; }

        /// <summary>
        /// Gets or sets the Xi parameter
        /// </summary>
        public double Xi { get; set; }

        /// <summary>
        /// Gets or sets the maximum iterations.
        /// </summary>
        public int MaxIterations { get; set; }

        /// <summary>
        /// Gets or sets the check multicolor flag.
        /// </summary>
        public bool MultiColor { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectorClusteringOptions"/> class.
        /// </summary>
        public ConnectorClusteringOptions()
        {
            SearchRadius = 0.008;
            LineTolerance = 0.05;
            LineDistanceThreshold = 0.01;
            LineInlierRatio = 0.5;
            MinPointsPerClusterRatio = 0.002;
            EllipseEccentricityRatio = 0.1;
            Xi = 0.2;
            MaxIterations = 500;
            MultiColor = true;
        }

        public object Clone()
        {
            // A shallow copy is fully independent here because every property is a value type.
            return MemberwiseClone();
        }

        public bool Equals(ConnectorClusteringOptions other)
        {
            if (other is null)
                return false;
            
            if (ReferenceEquals(this, other))
                return true;

            // Compares every property. Any new setting must be added both here and in GetHashCode,
            // or equal objects could hash differently. Double.Equals treats NaN as equal to NaN.
            return SearchRadius.Equals(other.SearchRadius) && MinPointsPerClusterRatio.Equals(other.MinPointsPerClusterRatio) &&
                   LineTolerance.Equals(other.LineTolerance) && LineDistanceThreshold.Equals(other.LineDistanceThreshold) &&
                   LineInlierRatio.Equals(other.LineInlierRatio) && EllipseEccentricityRatio.Equals(other.EllipseEccentricityRatio) &&
                   Xi.Equals(other.Xi) && MaxIterations == other.MaxIterations && MultiColor == other.MultiColor;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            
            if (ReferenceEquals(this, obj))
                return true;
            
            // Requires the exact runtime type, so a derived instance never equals a base instance
            // through this overload.
            if (obj.GetType() != GetType())
                return false;
            
            return Equals((ConnectorClusteringOptions)obj);
        }

        /// <summary>
        /// Every property is mutable, so changing one after the instance is used as a dictionary or
        /// set key changes its hash and the entry can no longer be found.
        /// </summary>
        public override int GetHashCode()
        {
            // Multiplying by 397 overflows int for ordinary hashes. Unchecked makes it wrap
            // instead of throwing when built with overflow checking.
            unchecked
            {
                var hash = SearchRadius.GetHashCode();
                hash = (hash * 397) ^ MinPointsPerClusterRatio.GetHashCode();
                hash = (hash * 397) ^ LineTolerance.GetHashCode();
                hash = (hash * 397) ^ LineDistanceThreshold.GetHashCode();
                hash = (hash * 397) ^ LineInlierRatio.GetHashCode();
                hash = (hash * 397) ^ EllipseEccentricityRatio.GetHashCode();
                hash = (hash * 397) ^ Xi.GetHashCode();
                hash = (hash * 397) ^ MaxIterations;
                hash = (hash * 397) ^ MultiColor.GetHashCode();

                return hash;
            }
        }
    }
}
