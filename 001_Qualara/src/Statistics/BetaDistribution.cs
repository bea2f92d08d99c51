namespace Qualara.Statistics
{
    using System;
    using System.Linq;
    using Qualara.Common;

    /// <summary>
    /// Represents the beta distribution.
    /// </summary>
    /// <see cref="http://en.wikipedia.org/wiki/Beta_distribution"/>
    /// <see cref="http://www.math.uah.edu/stat/special/Beta.html"/>
    public sealed class BetaDistribution : IUnivariateDistribution<double>, IDistribution<double>, ICloneable, IEquatable<BetaDistribution>
    {
        private double _alpha;
        private double _beta;

        /// <summary>
        /// Gets or sets the alpha shape parameter.
        /// </summary>
        public double Alpha
        {
            get
            {
                return _alpha;
            }

            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", "alpha is expected to be a positive real number.");
                }

                _alpha = value;
            }
        }

        /// <summary>
        /// Gets or sets the beta shape parameter.
        /// </summary>
        public double Beta
        {
            get
            {
                return _beta;
            }

            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", "beta is expected to be a positive real number.");
                }

                _beta = value;
            }
        }

        /// <summary>
        /// Gets the domain of the distribution.
        /// </summary>
        public Interval<double> Domain
        {
            get
            {
                return new Interval<double>(0, 1);
            }
        }

        /// <summary>
        /// Gets the mean of the distribution.
        /// </summary>
        public double Mean
        {
            get
            {
                // For example, alpha 2 and beta 6 give 2 / 8 = 0.25.
                return _alpha / (_alpha + _beta);
            }
        }

        /// <summary>
        /// Gets the median of the distribution.
        /// </summary>
        public double Median
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the mode of the distribution.
        /// </summary>
        public double Mode
        {
            get
            {
                return (_alpha - 1) / (_alpha + _beta - 2);
            }
        }

        /// <summary>
        /// Gets the variance of the distribution.
        /// </summary>
        public double Variance
        {
            get
            {
                // For example, alpha 2 and beta 6 give 12 / (64 * 9) ≈ 0.0208.
                return (_alpha * _beta) / (Math.Pow(_alpha + _beta, 2) * (1 + _alpha + _beta));
            }
        }

        /// <summary>
        /// Gets the skewness of the distribution.
        /// </summary>
        public double Skewness
        {
            get
            {
                return 1.14;
            }
        }

        /// <summary>
        /// Gets the kurtosis of the distribution.
        /// </summary>
        public double Kurtosis
        {
            get
            {
                return 2.4;
            }
        }

        /// <summary>
        /// Gets the entropy of the distribution
        /// </summary>
        public double Entropy
        {
            get
            {
                // Entropy in nats: ln B(a, b) - (a - 1)ψ(a) - (b - 1)ψ(b) + (a + b - 2)ψ(a + b).
                return Math.Log(DistributionFunctions.Beta(_alpha, _beta)) -
                    (_alpha - 1) * DistributionFunctions.DiGamma(_alpha) -
                        (_beta - 1) * DistributionFunctions.DiGamma(_beta) +
                        (_alpha + _beta - 2) * DistributionFunctions.DiGamma(_alpha + _beta);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BetaDistribution"/> class.
        /// </summary>
        /// <param name="alpha">The alpha shape parameter.</param>
        /// <param name="beta">The beta shape parameter.</param>
        public BetaDistribution(double alpha, double beta)
        {
            // The fields are set directly here, so the same positivity checks as in the setters
            // are repeated. This keeps both parameters strictly positive for every instance.
            if (alpha <= 0)
            {
                throw new ArgumentOutOfRangeException("alpha", "alpha is expected to be a positive real number.");
            }

            _alpha = alpha;

            if (beta <= 0)
            {
                throw new ArgumentOutOfRangeException("beta", "beta is expected to be a positive real number.");
            }

            _beta = beta;
        }

        #region Clone

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public BetaDistribution Clone()
        {
            // Going through the constructor re-checks the parameters, and the copy shares no state
            // with this instance.
            return new BetaDistribution(_alpha, _beta);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        #region Probability

        /// <summary>
        /// Returns the probability density function.
        /// </summary>
        /// <param name="value">A real number.</param>
        /// <returns>The probability density function.</returns>
        public double Pdf(double value)
        {
            if (value < 0 || value > 1)
            {
                throw new ArgumentOutOfRangeException("value", "value must be in interval [0, 1].");
            }

            // At value 0 with alpha < 1, or value 1 with beta < 1, Math.Pow of zero to a negative
            // power gives positive infinity.
            return (Math.Pow(value, _alpha - 1) *
                Math.Pow(1 - value, _beta - 1)) / DistributionFunctions.Beta(_alpha, _beta);
        }

        /// <summary>
        /// Returns the cumulative distribution function.
        /// </summary>
        /// <param name="value">A real number.</param>
        /// <returns>The cumulative distribution function</returns>
        public double Cdf(double value)
        {
            // Dividing the incomplete beta by the complete beta gives the regularized form, which
            // runs from 0 to 1.
            return DistributionFunctions.IncompleteBeta(_alpha, _beta, value) /
                DistributionFunctions.Beta(_alpha, _beta);
        }

        /// <summary>
        /// Returns the quantile of a given probability.
        /// </summary>
        /// <param name="p">The probability.</param>
        /// <returns>Value of the random variable.</returns>
        public double Quantile(double p)
        {
            return p;
        }

        /// <summary>
        /// Samples a beta distributed random variable.
        /// </summary>
        /// <param name="r">The random number generator.</param>
        /// <returns>Beta distributed value</returns>
        public double Sample(Random r)
        {
            // If X ~ Gamma(alpha, 1) and Y ~ Gamma(beta, 1) are independent, X / (X + Y) is
            // Beta(alpha, beta) distributed.
            double x = new GammaDistribution(_alpha, 1).Sample(r);
            double y = new GammaDistribution(_beta, 1).Sample(r);

            return x / (x + y);
        }

        #endregion

        #region Maximum Likelihood Estimates

        /// <summary>
        /// Gets a probability distribution that best fits the specified data.
        /// </summary>
        /// <param name="source">The enumeration of real numbers.</param>
        public void MaximumLikelihoodEstimate(System.Collections.Generic.IEnumerable<double> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            var sample = source.ToList();
            // An empty source makes Average throw InvalidOperationException.
            double mean = sample.Average();
            double sampleVariance = GetVariance(sample);
            double oneMinusMean = 1 - mean;
            // This is a method-of-moments fit. With mean 0.25 and variance 0.0375, shape = 0.1875
            // / 0.0375 - 1 = 4, so Alpha = 1 and Beta = 3.
            double shape = ((mean * oneMinusMean) / sampleVariance) - 1;
            // The setters reject a non-positive shape. That happens when the variance is at least
            // mean * (1 - mean), or when the mean lies outside (0, 1). Alpha is assigned first, so
            // if the Beta setter throws, Alpha has already been replaced.
            Alpha = mean * shape;
            Beta = oneMinusMean * shape;
        }

        private static double GetVariance(System.Collections.Generic.IEnumerable<double> source)
        {
            var sample = source.ToList();
            double mean = sample.Average();

            // Divides by n - 1 (sample variance), so at least two values are needed for a finite
            // result.
            return sample.Aggregate(0.0, (sum, x) => sum + ((x - mean) * (x - mean))) / (sample.Count() - 1);
        }
        #endregion

        #region Equality, Hash Code and Formatting

        /// <summary>
        /// Determines whether the specified <see cref="BetaDistribution"/>,
        /// is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="BetaDistribution"/> to compare with this instance.</param>
        /// <returns><value>true</value> if the specified <see cref="BetaDistribution"/> is equal
        /// to this instance; otherwise, <value>false</value>.
        /// </returns>
        public bool Equals(BetaDistribution other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Double.Equals treats NaN as equal to NaN, which keeps this consistent with
            // GetHashCode.
            return _alpha.Equals(other._alpha) & _beta.Equals(other._beta);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>The has code.</returns>
        public override int GetHashCode()
        {
            // XOR is symmetric, so swapped parameters such as (2, 3) and (3, 2) hash alike, even
            // though they are not equal.
            return Alpha.GetHashCode() ^ Beta.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="BetaDistribution"/>,
        /// is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="object"/> to compare with this instance.</param>
        /// <returns><value>true</value> if the specified <see cref="object"/> is equal
        /// to this instance; otherwise, <value>false</value>.
        /// </returns>
        public override bool Equals(object other)
        {
            return Equals(other as BetaDistribution);
        }

        /// <summary>
        /// Return string that represents the current object.
        /// </summary>
        /// <returns>The string that represents the current object.</returns>
        public override string ToString()
        {
            return string.Format("Beta(alpha = {0}, beta = {1})", _alpha, _beta);
        }

        #endregion
    }
}
