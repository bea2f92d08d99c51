/*
 * Base for tests over one sample: copies the sample into an array and rejects null or empty input
 * before derived constructors run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Statistics.StatisticalTest {
	public abstract class OneSampleTestBase<T> : TestBase {
		protected T[] Sample;
		protected int SampleSize;

		protected OneSampleTestBase(TestType type, double alpha, double nullValue, IEnumerable<T> sample)
			: base(type, alpha, nullValue) {
			if(sample == null) {
				throw new ArgumentNullException("sample");
			}

			Sample = sample.ToArray();
			SampleSize = Sample.Count();

			if(SampleSize == 0) {
				throw new ArgumentException("Sample is empty.", "sample");
			}
		}
	}
}
