using System;
// ReSharper disable CompareOfFloatsByEqualityOperator

namespace Qualara.Statistics
{
    using static System.Math;
    using static DistributionFunctions;

    /// <summary>
    /// Chi squared distribution.
    /// </summary>
    public sealed class ChiSquareDistribution : IUnivariateDistribution<System.Double>, System.ICloneable, System.IEquatable<ChiSquareDistribution>
    {
        /// <summary>
        /// _halfNu always holds _nu / 2.0. Every path that sets _nu also sets it, because Pdf, Cdf,
        /// Quantile and Entropy read only the cached half.
        /// </summary>
        int _nu;
        double _halfNu;

        /// <summary>
        /// The degree of freedom, more typically represented by k
        /// </summary>
        public int Nu
        {
            get { return _nu; }
            set
            {
                // Same check as the constructor, so no instance can hold a nu of zero or below.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException( nameof(value), "nu is expected to be a positive integer." );
                }
                _nu = value;
                // Dividing by 2.0 keeps the fraction: nu = 3 gives 1.5, where integer division
                // would give 1.
                _halfNu = value / 2.0;
            }
        }

        /// <summary>
        /// The support of this distribution is (0, +Inf).
        /// </summary>
        public Qualara.Common.Interval<double> Domain => new Qualara.Common.Interval<double>( 0, double.PositiveInfinity );

        /// <summary>
        /// Returns the mean of the distribution (the degree of freedom).
        /// </summary>
        public double Mean => _nu;

        /// <summary>
        /// Gets the median of this distribution.
        /// </summary>
        public double Median => _nu * Math.Pow( 1 - 2.0 / (9 * _nu), 3 );

        /// <summary>
        /// Returns the mode of the distribution, Max(nu - 2, 0).
        /// </summary>
        public double Mode => Max( _nu - 2, 0 );

        /// <summary>
        /// Gets the variance (2 * nu) of this distribution.
        /// </summary>
        public double Variance => 2 * _nu;

        /// <summary>
        /// Returns the skewness of the distribution, Sqrt(8 / nu).
        /// </summary>
        public double Skewness => Sqrt( 8.0 / _nu );

        /// <summary>
        /// Returns the kurtosis of the distribution, 12 / nu.
        /// </summary>
        public double Kurtosis => 12.0 / _nu;

        /// <summary>
        /// Gets the entropy of the distribution.
        /// </summary>
        public double Entropy => _halfNu + Log( 2.0 * Gamma( _halfNu ) ) + (1.0 - _halfNu) * DiGamma( _halfNu );

        /// <summary>
        /// Constructs a Chi-Square distribution with a given
        /// degree of freedom nu.
        /// </summary>
        public ChiSquareDistribution( int nu )
        {
            if (nu <= 0)
            {
                throw new ArgumentOutOfRangeException( nameof(nu), "nu is expected to be a positive integer." );
            }
            _nu = nu;
            _halfNu = nu / 2.0;
        }

        /// <summary>
        /// Creates a copy of this distribution.
        /// </summary>
        public ChiSquareDistribution Clone()
        {
            // Going through the constructor re-derives _halfNu from nu.
            return new ChiSquareDistribution( _nu );
        }
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Computes the probability density function for this distribution.
        /// </summary>
        /// <param name="value">A single point in the distribution range.</param>
        /// <returns>
        /// A density value for the given <paramref name="value"/>.
        /// </returns>
        public double Pdf( double value )
        {
            // The negated comparison also sends NaN here, so NaN, zero and negative inputs all
            // give density 0.
            if ( !(value > 0.0) ) return 0.0;

            // Density e^(-x/2) x^(k/2-1) / (Gamma(k/2) 2^(k/2)) with k = nu. For nu = 2 this is
            // e^(-x/2) / 2, so x = 2 gives about 0.184.
            return Exp( -value / 2.0 ) * Pow( value, _halfNu - 1 )
                 / Gamma( _halfNu ) / Pow( 2, _halfNu );
        }

        /// <summary>
        /// Computes the cumulative distribution function (cdf) for this
        /// distribution. NIST provides a test value for confirmation:
        /// ChiSquare(nu=2).ChiSquareDistributionTo(x=1.3862944) = 0.5.
        /// </summary>
        /// <param name="value">A single point in the distribution range.</param>
        /// <returns>
        /// A probability for the given <paramref name="value"/>.
        /// </returns>
        public double Cdf( double value )
        {
            // Chi-square with nu degrees of freedom is a gamma distribution with shape nu/2 and
            // scale 2, hence the halved argument. For nu = 2 the cdf is 1 - e^(-x/2), so x =
            // 1.3862944 gives 0.5, the test value above.
            return IncompleteGamma( _halfNu, value / 2 );
        }

        /// <summary>
        /// Computes the inverse of the cumulative distribution function (icdf) for this
        /// distribution.
        /// </summary>
        /// <param name="p">A single point in the distribution range.</param>
        /// <returns>
        /// A location for the given <paramref name="p"/>.
        /// </returns>
        public double Quantile( double p )
        {
            // Only p exactly equal to 1.0 bypasses the gamma quantile; values merely close to 1
            // still go through it.
            if ( !p.Equals( 1.0 ) )
            {
                // Doubling turns a quantile of the gamma distribution with parameters nu/2 and 1
                // into a chi-square quantile, the same scale-2 relation the cdf uses.
                return 2 * new GammaDistribution( _halfNu, 1 ).Quantile( p );
            }

            // The upper end of the support is reported as the largest finite double rather than
            // infinity.
            return Double.MaxValue;
        }

        /// <summary>
        /// Determines whether the specified <see cref="ChiSquareDistribution"/> distribution
        /// is equal to the current <see cref="ChiSquareDistribution"/> distribution.
        /// </summary>
        /// <param name="other">
        /// The <see cref="ChiSquareDistribution"/> distribution that is to be
        /// compared with the current <see cref="ChiSquareDistribution"/> distribution.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the specified <see cref="ChiSquareDistribution"/> distribution
        /// is equal to the current <see cref="ChiSquareDistribution"/> distribution;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public bool Equals( ChiSquareDistribution other )
        {
            // Only nu is compared; _halfNu is derived from it, so it cannot differ between equal
            // instances.
            return other != null && _nu.Equals( other._nu );
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms
        /// and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return Nu.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> distribution
        /// is equal to the current <see cref="ChiSquareDistribution"/> distribution.
        /// </summary>
        /// <param name="other">
        /// The <see cref="ChiSquareDistribution"/> object that is to be
        /// compared with the current <see cref="ChiSquareDistribution"/> distribution.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the specified <see cref="object"/> distribution
        /// is equal to the current <see cref="ChiSquareDistribution"/> distribution;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public override bool Equals( object other )
        {
            return Equals( other as ChiSquareDistribution );
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return "Chi-Square(nu = " + _nu + ")";
        }
    }
}
