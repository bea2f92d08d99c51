/*
 * Shared test logic: TestStatistic is (estimate - null value) / standard error, and PValue and
 * ConfidenceInterval read Distribution, which derived constructors must set. Upper uses the right
 * tail, Lower the left, others both.
 */
using System;
using System.Linq;

namespace Qualara.Statistics.StatisticalTest {
	public abstract class TestBase : ITest, IConfidenceIntervalEstimator {
		protected IUnivariateDistribution<double> Distribution;

		public TestType Type { get; private set; }
		public double Alpha { get; set; }
		public double NullValue { get; private set; }

		public virtual double TestStatistic {
			get { return (PointEstimate() - NullValue) / PointEstimateStandardError(); }
		}

		public virtual double PValue {
			get {
				var cdf = Distribution.Cdf(TestStatistic);
				double ret;
				switch(Type) {
				case TestType.Upper:
					ret = 1 - cdf;
					break;
				case TestType.Lower:
					ret = cdf;
					break;
				default:
					// Doubles the smaller tail; cdf 0.98 gives 0.04.
					ret = 2 * (1 - Math.Max(cdf, 1 - cdf));
					break;
				}
				return ret;
			}
		}

		public bool IsSignificant {
			// Inclusive, so a p-value equal to Alpha counts as significant.
			get { return PValue <= Alpha; }
		}

		public virtual ConfidenceInterval ConfidenceInterval {
			get {
				var pe = PointEstimate();
				switch(Type) {
				case TestType.TwoSided:
					// Two-sided bound is estimate ± quantile(1 - Alpha / 2) times the standard
					// error.
					var err = Distribution.Quantile(1 - Alpha / 2) * PointEstimateStandardError();
					return new ConfidenceInterval(pe - err, pe + err);

				case TestType.Upper:
					return new ConfidenceInterval(double.NegativeInfinity,
						pe - Distribution.Quantile(Alpha) * PointEstimateStandardError());

				default:
					return new ConfidenceInterval(pe + Distribution.Quantile(Alpha) * PointEstimateStandardError(),
						double.PositiveInfinity);
				}
			}
		}

		protected TestBase(TestType type, double alpha, double nullValue) {
			// Accepts alpha in (0, 1]; zero is rejected.
			if(alpha <= 0 || alpha > 1) {
				throw new ArgumentOutOfRangeException("alpha", "Alpha must be in interval [0, 1].");
			}

			Alpha = alpha;
			Type = type;
			NullValue = nullValue;
		}

		protected abstract double PointEstimate();
		protected abstract double PointEstimateStandardError();
	}
}
