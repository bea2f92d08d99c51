/*
 * Interval bounds stored with Min never above Max, so (3, 1) yields Min 1 and Max 3.
 */
namespace Qualara.Statistics.StatisticalTest {
	public struct ConfidenceInterval {
		public double Min { get; private set; }
		public double Max { get; private set; }

		public ConfidenceInterval(double min, double max) : this() {
			if(max > min) {
				Min = min;
				Max = max;
			}
			else {
				Min = max;
				Max = min;
			}
		}

		public override string ToString() {
			return string.Format("[{0:0.0000}, {1:0.0000}]", Min, Max);
		}
	}
}
