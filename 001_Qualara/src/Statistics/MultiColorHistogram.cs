using System.Collections.Generic;

namespace Qualara.Statistics {
	/// <summary>
	/// Plain holder for histogram layout: bin count and width, colors, per-bin default values with
	/// their maximum, and color bar widths keyed by int. The constructor keeps the given arrays and
	/// dictionaries by reference.
	/// </summary>
	public struct MultiColorHistogram {
		public readonly int BinCount;
		public readonly int BinWidth;
		public readonly int[] Colors;
		public readonly IDictionary<int, double> DefaultBinValues;
		public readonly double MaxDefaultValue;
		public readonly IDictionary<int, int[]> ColorBarWidths;

		public MultiColorHistogram(
			int binCount, int binWidth, int[] colors,
			IDictionary<int, double> defaultBinValues,
			double maxDefaultValue,
			IDictionary<int, int[]> colorBarWidths) {
			BinCount = binCount;
			BinWidth = binWidth;
			Colors = colors;
			DefaultBinValues = defaultBinValues;
			MaxDefaultValue = maxDefaultValue;
			ColorBarWidths = colorBarWidths;
		}
	}
}
