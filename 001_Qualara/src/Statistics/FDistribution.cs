using System;
// ReSharper disable CompareOfFloatsByEqualityOperator

namespace Qualara.Statistics
{
    using static System.Math;
    using static DistributionFunctions;

    /// <summary>
    /// Fisher's F distribution.
    /// </summary>
    public sealed class FDistribution : IUnivariateDistribution<System.Double>, System.ICloneable, System.IEquatable<FDistribution>
    {
        int _d1;
        int _d2;

        /// <summary>
        /// Degre of freedom 1.
        /// </summary>
        public int D1
        {
            get { return _d1; }
            set { _d1 = value; }
        }

        /// <summary>
        /// Degre of freedom 2.
        /// </summary>
        public int D2
        {
            get { return _d2; }
            set { _d2 = value; }
        }

        /// <summary>
        /// The support of this distribution is (0, +Inf).
        /// </summary>
        public Qualara.Common.Interval<double> Domain => new Qualara.Common.Interval<double>( 0, double.PositiveInfinity );

        /// <summary>
        /// Returns the mean of the distribution (d2 / (d2 - 2))(for d2 > 2)
        /// </summary>
        public double Mean
        {
            get
            {
                if ( _d2 < 2 )
                {
                    throw new NotSupportedException( "Mean is defined for d2 >= 2." );
                }

                // The cast makes the division floating point: d2 = 10 gives 10 / 8 = 1.25, not 1.
                return _d2 / (double)(_d2 - 2);
            }
        }

        /// <summary>
        /// Gets the median of this distribution.
        /// </summary>
        public double Median => throw new NotSupportedException( "Median is undefined for F distribution." );

        /// <summary>
        /// Returns the mode of the distribution ((d1 - 2) * d2 / d1 / (d2 + 2)) (for d1 > 2)
        /// </summary>
        public double Mode
        {
            get
            {
                if ( _d1 < 2 )
                {
                    throw new NotSupportedException( "Mean is defined for d2 >= 2." );
                }

                // The product (d1 - 2) * d2 is formed in integers, then divided in double.
                // Example: d1 = 4, d2 = 6 gives 12 / 4 / 8 = 0.375.
                return (double)((_d1 - 2) * _d2) / _d1 / (_d2 + 2);
            }
        }

        /// <summary>
        /// Gets the variance ( 2 * d2 * d2 (d1 + d2 - 2) / (d1 * (d2 - 2)^2 (d2 - 4))}) of this generalized F-distribution (for d2 > 4).
        /// </summary>
        public double Variance
        {
            get
            {
                if ( _d2 < 4 )
                {
                    throw new NotSupportedException( "Mean is defined for d2 >= 4." );
                }

                // Example: d1 = 2, d2 = 10 gives 2000 / (2 * 64 * 6) = 2000 / 768, about 2.604.
                return 2.0 * _d2 * _d2 * (_d1 + _d2 - 2) / (_d1 * Pow( _d2 - 2, 2 ) * (_d2 - 4));
            }
        }

        /// <summary>
        /// Returns the skewness of the distribution ((2 * d1 + d2 - 2) * Sqrt (8 * (d2 - 4)) / (d2 - 6) / Sqrt (d1 * (d1 + d2 - 2)))(for d2 > 6).
        /// </summary>
        public double Skewness
        {
            get
            {
                if ( _d2 < 6 )
                {
                    throw new NotSupportedException( "Mean is defined for d2 >= 6." );
                }

                // Example: d1 = 2, d2 = 10 gives 12 * Sqrt(48) / 4 / Sqrt(20), about 4.648.
                return (2 * _d1 + _d2 - 2) * Sqrt( 8 * (_d2 - 4) ) / (_d2 - 6) / Sqrt( _d1 * (_d1 + _d2 - 2) );
            }
        }

        /// <summary>
        /// Returns the kurtosis of the distribution
        /// </summary>
        public double Kurtosis => throw new NotSupportedException( "Kurtosis is undefined for F distribution." );

        /// <summary>
        /// Gets the entropy of the distribution
        /// </summary>
        public double Entropy => throw new NotSupportedException( "Entropy is undefined for F distribution." );

        /// <summary>
        /// Constructs a F distribution with a given d1 and d2
        /// </summary>
        /// <param name="d1">Degree of freedom 1</param>
        /// <param name="d2">Degree of freedom 2</param>
        public FDistribution( int d1, int d2 )
        {
            // Both checks run before any field is assigned, so a rejected call builds no instance.
            if (d1 <= 0)
            {
                throw new ArgumentOutOfRangeException( nameof(d1), "d1 is expected to be a positive integer." );
            }

            if (d2 <= 0)
            {
                throw new ArgumentOutOfRangeException( nameof(d2), "d2 is expected to be a positive integer." );
            }

            _d1 = d1;
            _d2 = d2;
        }

        /// <summary>
        /// Creates a copy of this distribution.
        /// </summary>
        public FDistribution Clone()
        {
            // Going through the constructor applies its positivity checks to the copied values.
            return new FDistribution( _d1, _d2 );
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
            // Numerator of the density, Sqrt((d1 x)^d1 d2^d2 / (d1 x + d2)^(d1 + d2)); the density
            // is this divided by x B(d1/2, d2/2). For d1 = d2 = 2 it reduces to 1 / (x + 1)^2, so
            // x = 1 gives 0.25.
            double a = Exp( 0.5 * (_d1 * Log( _d1 * value ) + _d2 * Log( _d2 ) - ((double)_d1 + _d2) * Log( _d1 * value + _d2 )) );
            double b = value * Beta( _d1 / 2.0, _d2 / 2.0 );

            // The negated comparison also catches NaN, so NaN, zero and negative inputs give 0 and
            // the values computed above go unused.
            if ( !(value > 0.0) ) return 0.0;

            return a / b;
        }

        /// <summary>
        /// Computes the cumulative distribution function (cdf) for this
        /// distribution.
        /// </summary>
        /// <param name="value">A single point in the distribution range.</param>
        /// <returns>
        /// A probability for the given <paramref name="value"/>.
        /// </returns>
        public double Cdf( double value )
        {
            // Maps value onto d1 v / (d1 v + d2), which lies in [0, 1) for v >= 0, and evaluates
            // the incomplete beta with parameters d1/2 and d2/2 there. For d1 = d2 = 2 and v = 1
            // the argument is 0.5 and the result 0.5.
            return IncompleteBeta( _d1 / 2.0, _d2 / 2.0, _d1 * value / (_d1 * value + _d2) );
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
            // Exact endpoints are handled before the beta quantile. p = 0 maps to the lower end of
            // the support.
            if ( p.Equals( 0.0 ) )
            {
                return 0.0;
            }

            // p = 1 maps to the largest finite double rather than infinity, as in the chi-square
            // quantile.
            if ( p.Equals( 1.0 ) )
            {
                return System.Double.MaxValue;
            }

            // If B follows Beta(d1/2, d2/2), then d2 B / (d1 (1 - B)) follows F(d1, d2), and the
            // division below applies that map. For d1 = d2 = 2 and p = 0.5, B = 0.5 and the result
            // is 1, matching the cdf.
            double betaQ = new BetaDistribution( _d1 * 0.5, _d2 * 0.5 ).Quantile( p );

            if ( !(betaQ < 2.23e-308) )
            {
                return _d2 * betaQ / (1 - betaQ) / _d1;
            }
            return System.Double.MaxValue;
        }

        /// <summary>
        /// Determines whether the specified <see cref="FDistribution"/> distribution
        /// is equal to the current <see cref="FDistribution"/> distribution.
        /// </summary>
        /// <param name="other">
        /// The <see cref="FDistribution"/> distribution that is to be
        /// compared with the current <see cref="FDistribution"/> distribution.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the specified <see cref="FDistribution"/> distribution
        /// is equal to the current <see cref="FDistribution"/> distribution;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public bool Equals( FDistribution other )
        {
            return other != null && (_d1.Equals( other._d1 ) & _d2.Equals( other._d2 ));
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
            // Equal instances hash alike. Swapped pairs such as (2, 5) and (5, 2) also share a
            // hash, and Equals still tells them apart.
            return D1.GetHashCode() ^ D2.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> distribution
        /// is equal to the current <see cref="FDistribution"/> distribution.
        /// </summary>
        /// <param name="other">
        /// The <see cref="FDistribution"/> object that is to be
        /// compared with the current <see cref="FDistribution"/> distribution.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the specified <see cref="object"/> distribution
        /// is equal to the current <see cref="FDistribution"/> distribution;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public override bool Equals( object other )
        {
            return Equals( other as FDistribution );
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return $"F(d1 = {_d1}, d2 = {_d2})";
        }
    }
}
