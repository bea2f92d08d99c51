/*
 * Pairs a span of doubles with a color packed into an int, where zero means uncolored; the
 * ColorRGB constructor packs via ToArgb(255).
 */
using Qualara.Common;

namespace Qualara.Statistics {
	public struct ColorDoubleInterval {
		public const int NO_COLOR = 0;

		public readonly DoubleLightInterval Span;
		public readonly int Color;

		public ColorDoubleInterval(DoubleLightInterval span, int color) {
			Span = span;
			Color = color;
		}

		public ColorDoubleInterval(double start, double end, int color) {
			Span = new DoubleLightInterval(start, end);
			Color = color;
		}

		public ColorDoubleInterval(double start, double end, ColorRGB color) {
			Span = new DoubleLightInterval(start, end);
			Color = color.ToArgb(255);
		}

		public bool HasColor {
			get { return Color != NO_COLOR; }
		}
	}
}
