/*
 * Sample standard deviation for float and double sequences, dividing by n - 1; {1, 3} gives sqrt(2
 * / 1) = 1.414.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Statistics {
	public static class StatExtensions {
		public static float SampleStandardDeviation(this IEnumerable<float> values) {
			// Fewer than two values return 0; otherwise values is enumerated three times.
			var n = values.Count();
			if(n > 1) {
				var avg = values.Average();
				return (float)Math.Sqrt(values.Sum(v => Math.Pow(v - avg, 2)) / (n - 1));
			}
			else return 0f;
		}

		public static double SampleStandardDeviation(this IEnumerable<double> values) {
			var n = values.Count();
			if(n > 1) {
				var avg = values.Average();
				return Math.Sqrt(values.Sum(v => Math.Pow(v - avg, 2)) / (n - 1));
			}
			else return 0;
		}
	}

	/// <summary>
	/// Holds a mean and standard deviation together.
	/// </summary>
	public struct MeanStdPair<T> {
		public readonly T Mean;
		public readonly T StDev;

		public MeanStdPair(T average, T std) {
			Mean = average;
			StDev = std;
		}
	}
}
