/*
 * Chi-square test comparing counts of each distinct observed value in the observed and expected
 * sequences, upper-tailed with k - 1 degrees of freedom for k distinct values. Observed {a, a, b}
 * and expected {a, b, b} give counts [2, 1] and [1, 2], so chi2 = 1 + 0.5 = 1.5 with one degree of
 * freedom.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Statistics.StatisticalTest {
	public sealed class OneSampleChiSquareTest<T> : OneSampleTestBase<T> where T : IEquatable<T> {
		private readonly T[] _values;
		private readonly int _degreesOfFreedom;
		private readonly int[] _cObs;
		private readonly int[] _cExp;

		public override double TestStatistic {
			get {
				var chi2 = 0d;
				for(var i = 0; i <= _degreesOfFreedom; ++i) {
					var cO = _cObs[i];
					var cE = _cExp[i];

					// An observed value missing from expected gives cE 0 and an infinite term.
					chi2 += Math.Pow(cO - cE, 2) / cE;
				}
				return chi2;
			}
		}

		public OneSampleChiSquareTest(double alpha, IEnumerable<T> observed, IEnumerable<T> expected)
			: base(TestType.Upper, alpha, double.NaN, observed) {
			if(observed == null) {
				throw new ArgumentNullException("observed");
			}
			if(expected == null) {
				throw new ArgumentNullException("expected");
			}

			var oSample = observed.ToArray();
			var eSample = expected.ToArray();

			// Categories come only from observed, so values seen only in expected are not counted.
			_values = oSample.Distinct().ToArray();
			_degreesOfFreedom = _values.Length - 1;
			_cObs = new int[_degreesOfFreedom + 1];
			_cExp = new int[_degreesOfFreedom + 1];
			for(var i = 0; i <= _degreesOfFreedom; ++i) {
				_cObs[i] = oSample.Count(x => x.Equals(_values[i]));
				_cExp[i] = eSample.Count(x => x.Equals(_values[i]));
			}

			Distribution = new ChiSquareDistribution(_degreesOfFreedom);
		}

		/// <summary>
		/// Throws, so the base ConfidenceInterval fails here; PValue still works because
		/// TestStatistic is overridden.
		/// </summary>
		protected override double PointEstimate() {
			throw new Exception("Point estimate is undefined for chi square test.");
		}

		protected override double PointEstimateStandardError() {
			throw new Exception("Point estimate standard error is undefined for chi square test.");
		}

		public override string ToString() {
			return string.Format("Chi^2 Test (Chi^2 = {0}, p-value = {1:G3}): {2}", TestStatistic, PValue,
				IsSignificant ? "Reject H0" : "Accept H0");
		}
	}
}
