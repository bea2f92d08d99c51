namespace Qualara.Statistics.Clustering {
	/// <summary>
	/// A point of a plot, in its X and Y coordinates.
	/// </summary>
	public interface IPlotPoint {
		double X { get; }
		double Y { get; }
	}

	/// <summary>
	/// A plain plot point.
	/// </summary>
	public struct PlotPoint : IPlotPoint {
		public PlotPoint(double x, double y) {
			X = x;
			Y = y;
		}

		public double X { get; }
		public double Y { get; }

		public override string ToString() {
			return $"({X}, {Y})";
		}
	}
}
