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

		/// <summary>True for the origin, which the plot hands out when no cell is under the mouse.</summary>
		public bool IsEmpty => X == 0 && Y == 0;

		public override string ToString() {
			return $"({X}, {Y})";
		}
	}
}
