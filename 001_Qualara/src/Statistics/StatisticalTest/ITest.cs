namespace Qualara.Statistics.StatisticalTest {
	/// <summary>
	/// Which side of the null value the alternative hypothesis lies on.
	/// </summary>
	public enum TestType {
		TwoSided,
		Upper,
		Lower
	}

	/// <summary>
	/// A statistical test at significance level Alpha against a null value.
	/// </summary>
	public interface ITest {
		TestType Type { get; }
		double Alpha { get; set; }
		double NullValue { get; }
		double TestStatistic { get; }
		double PValue { get; }
		bool IsSignificant { get; }
	}

	public interface IConfidenceIntervalEstimator {
		ConfidenceInterval ConfidenceInterval { get; }
	}
}
