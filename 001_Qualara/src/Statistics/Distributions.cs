/*
 * Defines sampling and univariate-distribution interfaces, special functions built on a Lanczos
 * log-gamma, and a gamma distribution that uses them. LogGamma underlies Gamma, Beta,
 * IncompleteGamma and IncompleteBeta. GammaDistribution.Cdf calls IncompleteGamma, and Quantile
 * bisects on Cdf.
 */
using System;
using Qualara.Common;

namespace Qualara.Statistics
{
    /// <summary>
    /// A probability distribution that can be sampled.
    /// </summary>
    public interface IDistribution<T>
    {
        T Sample(Random r);
    }

    /// <summary>
    /// A distribution of one variable: its domain, moments, density, cumulative distribution
    /// and quantiles.
    /// </summary>
    public interface IUnivariateDistribution<T> where T : IComparable, IComparable<T>, IEquatable<T>
    {
        Interval<T> Domain { get; }
        T Mean { get; }
        T Median { get; }
        T Mode { get; }
        T Variance { get; }
        T Skewness { get; }
        T Kurtosis { get; }
        T Entropy { get; }
        T Pdf(T value);
        T Cdf(T value);
        T Quantile(T p);
    }

    /// <summary>
    /// The special functions that the distributions are computed with.
    /// </summary>
    public static class DistributionFunctions
    {
        /// <summary>
        /// Coefficients of the Lanczos sum in LogGamma; the loop there reads all nine.
        /// </summary>
        private static readonly double[] LANCZOS =
        {
            0.99999999999980993, 676.5203681218851, -1259.1392167224028, 771.32342877765313,
            -176.61502916214059, 12.507343278686905, -0.13857109526572012, 9.9843695780195716e-6,
            1.5056327351493116e-7
        };

        /// <summary>
        /// EPSILON is the relative tolerance that ends each series or continued fraction;
        /// MAX_ITERATIONS caps them if the tolerance is never met.
        /// </summary>
        private const double EPSILON = 1e-15;
        private const int MAX_ITERATIONS = 1000;

        /// <summary>
        /// The natural logarithm of the gamma function, for x &gt; 0.
        /// </summary>
        public static double LogGamma(double x)
        {
            if (x < 0.5)
            {
                // Reflection formula Γ(x)Γ(1−x) = π/sin(πx), taken in absolute value so this
                // returns log|Γ(x)|; 1 − x is above 0.5, so it recurses only once.
                return Math.Log(Math.PI / Math.Abs(Math.Sin(Math.PI * x))) - LogGamma(1 - x);
            }

            x -= 1;
            var a = LANCZOS[0];
            var t = x + 7.5;
            for (var i = 1; i < 9; i++)
            {
                a += LANCZOS[i] / (x + i);
            }

            return 0.5 * Math.Log(2 * Math.PI) + (x + 0.5) * Math.Log(t) - t + Math.Log(a);
        }

        public static double Gamma(double x)
        {
            if (x < 0.5)
            {
                // The same reflection without the absolute value, so Gamma keeps the sign for
                // arguments below 0.5.
                return Math.PI / (Math.Sin(Math.PI * x) * Gamma(1 - x));
            }

            return Math.Exp(LogGamma(x));
        }

        /// <summary>
        /// The derivative of the logarithm of the gamma function.
        /// </summary>
        public static double DiGamma(double x)
        {
            var result = 0.0;
            // The recurrence ψ(x) = ψ(x+1) − 1/x raises x to at least 6 before the asymptotic
            // series; for x = 2 it subtracts 1/2, 1/3, 1/4 and 1/5 and evaluates at 6.
            while (x < 6)
            {
                result -= 1 / x;
                x += 1;
            }

            var f = 1 / (x * x);
            return result + Math.Log(x) - 0.5 / x
                   - f * (1.0 / 12 - f * (1.0 / 120 - f * (1.0 / 252 - f * (1.0 / 240 - f / 132))));
        }

        public static double Beta(double a, double b)
        {
            // Worked in logarithms so that large arguments do not overflow the gamma values.
            return Math.Exp(LogGamma(a) + LogGamma(b) - LogGamma(a + b));
        }

        /// <summary>
        /// The regularized lower incomplete gamma function P(a, x).
        /// </summary>
        public static double IncompleteGamma(double a, double x)
        {
            if (x <= 0)
            {
                return 0;
            }

            if (double.IsPositiveInfinity(x))
            {
                return 1;
            }

            // Log of x^a·e^(−x)/Γ(a), the factor shared by both branches below.
            var logPrefix = a * Math.Log(x) - x - LogGamma(a);
            // The series converges quickly when x < a + 1; otherwise the continued fraction for
            // the upper part is used. With a = 2, x = 1 takes the series and x = 5 the fraction.
            if (x < a + 1)
            {
                // Series.
                double sum = 1 / a, term = sum;
                // Each term is x^n/(a(a+1)…(a+n)); the loop stops once a term is below EPSILON
                // relative to the sum.
                for (var n = 1; n < MAX_ITERATIONS; n++)
                {
                    term *= x / (a + n);
                    sum += term;
                    if (Math.Abs(term) < Math.Abs(sum) * EPSILON)
                    {
                        break;
                    }
                }

                return sum * Math.Exp(logPrefix);
            }

            // Continued fraction for the upper part.
            double b = x + 1 - a, c = 1 / double.Epsilon, d = 1 / b, h = d;
            // Modified Lentz evaluation of the upper function Q, so P = 1 − Q at the end. c starts
            // huge, and any denominator near zero is replaced by double.Epsilon, the smallest
            // positive double.
            for (var i = 1; i < MAX_ITERATIONS; i++)
            {
                var an = -i * (i - a);
                b += 2;
                d = an * d + b;
                if (Math.Abs(d) < double.Epsilon) d = double.Epsilon;
                c = b + an / c;
                if (Math.Abs(c) < double.Epsilon) c = double.Epsilon;
                d = 1 / d;
                var delta = d * c;
                h *= delta;
                if (Math.Abs(delta - 1) < EPSILON)
                {
                    break;
                }
            }

            return 1 - Math.Exp(logPrefix) * h;
        }

        /// <summary>
        /// The regularized incomplete beta function I_x(a, b).
        /// </summary>
        public static double IncompleteBeta(double a, double b, double x)
        {
            if (x <= 0)
            {
                return 0;
            }

            if (x >= 1)
            {
                return 1;
            }

            var front = Math.Exp(LogGamma(a + b) - LogGamma(a) - LogGamma(b) + a * Math.Log(x) + b * Math.Log(1 - x));
            // The symmetry I_x(a,b) = 1 − I_(1−x)(b,a) picks the side where the fraction converges
            // fast; for a = 2, b = 3 the switch is at 3/7, so x = 0.3 is computed directly and x =
            // 0.6 through the symmetry.
            return x < (a + 1) / (a + b + 2)
                ? front * BetaContinuedFraction(a, b, x) / a
                : 1 - front * BetaContinuedFraction(b, a, 1 - x) / b;
        }

        private static double BetaContinuedFraction(double a, double b, double x)
        {
            // Lentz evaluation of the beta continued fraction; each iteration applies an
            // even-numbered step and then an odd-numbered one, with the same near-zero guards.
            double qab = a + b, qap = a + 1, qam = a - 1, c = 1, d = 1 - qab * x / qap;
            if (Math.Abs(d) < double.Epsilon) d = double.Epsilon;
            d = 1 / d;
            var h = d;
            for (var m = 1; m < MAX_ITERATIONS; m++)
            {
                var m2 = 2 * m;
                var aa = m * (b - m) * x / ((qam + m2) * (a + m2));
                d = 1 + aa * d;
                if (Math.Abs(d) < double.Epsilon) d = double.Epsilon;
                c = 1 + aa / c;
                if (Math.Abs(c) < double.Epsilon) c = double.Epsilon;
                d = 1 / d;
                h *= d * c;
                aa = -(a + m) * (qab + m) * x / ((a + m2) * (qap + m2));
                d = 1 + aa * d;
                if (Math.Abs(d) < double.Epsilon) d = double.Epsilon;
                c = 1 + aa / c;
                if (Math.Abs(c) < double.Epsilon) c = double.Epsilon;
                d = 1 / d;
                var delta = d * c;
                h *= delta;
                if (Math.Abs(delta - 1) < EPSILON)
                {
                    break;
                }
            }

            return h;
        }
    }

    /// <summary>
    /// The gamma distribution of the given shape and scale.
    /// </summary>
    public sealed class GammaDistribution
    {
        private readonly double shape;
        private readonly double scale;

        public GammaDistribution(double shape, double scale)
        {
            // Written with negation, so NaN is rejected as well as zero and negative values.
            if (!(shape > 0) || !(scale > 0))
            {
                throw new ArgumentOutOfRangeException(nameof(shape), "Shape and scale must be positive.");
            }

            this.shape = shape;
            this.scale = scale;
        }

        public double Cdf(double value)
        {
            // Dividing by scale reduces this to the unit-scale case; values at or below zero give
            // 0.
            return DistributionFunctions.IncompleteGamma(shape, value / scale);
        }

        /// <summary>
        /// The value below which the probability is p, found by bisection on the distribution.
        /// </summary>
        public double Quantile(double p)
        {
            if (!(p > 0))
            {
                return 0;
            }

            if (p >= 1)
            {
                return double.PositiveInfinity;
            }

            // The bracket starts at max(1, shape)·scale and doubles until it contains p; shape 2,
            // scale 3 starts at 6, then tries 12, 24 and so on.
            double low = 0, high = Math.Max(1, shape) * scale;
            while (Cdf(high) < p)
            {
                high *= 2;
            }

            // Bisection ends after 200 halvings or when the bracket is narrower than 1e-12 of its
            // upper end; the midpoint is returned.
            for (var i = 0; i < 200 && high - low > 1e-12 * high; i++)
            {
                var mid = (low + high) / 2;
                if (Cdf(mid) < p)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }

            return (low + high) / 2;
        }

        /// <summary>
        /// A random value of the distribution (Marsaglia and Tsang's method).
        /// </summary>
        public double Sample(Random r)
        {
            if (shape < 1)
            {
                // Marsaglia and Tsang's method needs shape ≥ 1, so a sample of shape + 1 is
                // multiplied by U^(1/shape).
                return new GammaDistribution(shape + 1, scale).Sample(r) * Math.Pow(r.NextDouble(), 1 / shape);
            }

            var d = shape - 1.0 / 3;
            var c = 1 / Math.Sqrt(9 * d);
            while (true)
            {
                double x, v;
                do
                {
                    // A Box–Muller normal variate; 1 − NextDouble lies in (0, 1], so its logarithm
                    // is finite.
                    x = Math.Sqrt(-2 * Math.Log(1 - r.NextDouble())) * Math.Cos(2 * Math.PI * r.NextDouble());
                    v = 1 + c * x;
                } while (v <= 0);

                v = v * v * v;
                var u = r.NextDouble();
                // Acceptance test log u < x²/2 + d − d·v + d·log v; an accepted d·v is a
                // unit-scale sample, scaled on return.
                if (Math.Log(u) < 0.5 * x * x + d - d * v + d * Math.Log(v))
                {
                    return d * v * scale;
                }
            }
        }
    }
}
