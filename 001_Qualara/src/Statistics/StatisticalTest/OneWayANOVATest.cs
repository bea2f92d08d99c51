/*
 * One-way ANOVA F test: PointEstimate gives the between-group mean square and
 * PointEstimateStandardError the within-group one, so the base TestStatistic (estimate - 0) /
 * error is F. Groups {1, 2, 3} and {4, 5, 6} give 13.5 / 1 = 13.5.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Statistics.StatisticalTest {
	public sealed class OneWayANOVATest : TestBase {
		private readonly IList<double[]> _samples;
		private readonly double[] _means;
		private readonly int _db;
		private readonly int _dw;

		public OneWayANOVATest(double alpha, IList<double[]> samples)
			: base(TestType.Upper, alpha, 0) {
			if(samples == null) {
				throw new ArgumentNullException("samples");
			}

			_samples = samples;
			_means = _samples.Select(x => x.Average()).ToArray();

			// Between-group degrees of freedom k - 1, within-group N - k.
			_db = _samples.Count - 1;
			_dw = _samples.Sum(s => s.Length - 1);

			Distribution = new FDistribution(_db, _dw);
		}

		/// <summary>
		/// Uses alpha 0.05.
		/// </summary>
		public OneWayANOVATest(double[][] sample)
			: this(0.05, sample) {
		}

		protected override double PointEstimate() {
			// Grand mean over every value in every group.
			var allMean = _samples.SelectMany(s => s).Average();
			var ssd = 0d;
			for(var i = 0; i <= _db; ++i) {
				var sample = _samples[i];
				var mean = _means[i];

				// Group size times squared distance of its mean from the grand mean; means 2 and 5
				// against 3.5 add 6.75 each.
				ssd += sample.Length * Math.Pow(mean - allMean, 2);
			}

			return ssd / _db;
		}

		protected override double PointEstimateStandardError() {
			var ssd = 0d;
			for(var i = 0; i <= _db; ++i) {
				var sample = _samples[i];
				var mean = _means[i];

				for(var j = 0; j < sample.Length; ++j) {
					// Squared deviation from the group's own mean.
					ssd += Math.Pow(sample[j] - mean, 2);
				}
			}

			return ssd / _dw;
		}

		public override string ToString() {
			return string.Format("One-way ANOVA (F-Statistic = {0:G3}, p-value = {1:G3}): {2}", TestStatistic, PValue,
				IsSignificant ? "Reject H0" : "Accept H0");
		}
	}
}
