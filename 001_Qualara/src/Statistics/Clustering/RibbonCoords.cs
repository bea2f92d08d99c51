/*
 * Immutable box given by a start and end corner, whose ends may be in either order; its center
 * serves as an IPlotPoint. Predicates test containment and equality whichever way the corners run,
 * and helpers reorient the box.
 */
using System;
using System.Linq;

namespace Qualara.Statistics.Clustering {
	public struct RibbonCoords : IEquatable<RibbonCoords>, IPlotPoint {
		public static readonly RibbonCoords EMPTY = new RibbonCoords(0d, 0d, 0d, 0d);

		public readonly double XStart, YStart;
		public readonly double XEnd, YEnd;

		public RibbonCoords(double xStart, double yStart, double xEnd, double yEnd) {
			XStart = xStart;
			YStart = yStart;
			XEnd = xEnd;
			YEnd = yEnd;
		}

		public double X {
			get { return (XStart + XEnd) / 2d; }
		}

		public double Y {
			get { return (YStart + YEnd) / 2d; }
		}

		/// <summary>
		/// True when Y runs upward from start to end, or is level.
		/// </summary>
		public bool IsDirect{
			get { return YEnd >= YStart; }
		}

		public double Top {
			get { return Math.Min(YStart, YEnd); }
		}

		public double Bottom {
			get { return Math.Max(YStart, YEnd); }
		}

		public double XLength {
			get { return Math.Abs(XEnd - XStart); }
		}

		public double YLength {
			get { return Math.Abs(YEnd - YStart); }
		}

		public RibbonCoords InvertY() {
			return new RibbonCoords(XStart, YEnd, XEnd, YStart);
		}

		public bool IsEmpty {
			// True for any box whose four coordinates are all zero, as with EMPTY.
			get { return (XStart == 0) && (YStart == 0) && (XEnd == 0) && (YEnd == 0); }
		}

		/// <summary>
		/// Swaps the X and Y axes, ordering ends so the new X range ascends; (1, 5, 3, 2) becomes
		/// (2, 3, 5, 1).
		/// </summary>
		public RibbonCoords Flip() {
			return YStart <= YEnd ? new RibbonCoords(YStart, XStart, YEnd, XEnd) : new RibbonCoords(YEnd, XEnd, YStart, XStart);
		}

		/// <summary>
		/// Same result as InvertY.
		/// </summary>
		public RibbonCoords FlipY() {
			return new RibbonCoords(XStart, YEnd, XEnd, YStart);
		}

		public bool Equals(RibbonCoords other) {
			return XStart.Equals(other.XStart) && YStart.Equals(other.YStart) && XEnd.Equals(other.XEnd) && YEnd.Equals(other.YEnd);
		}

		public override bool Equals(object obj) {
			if(ReferenceEquals(null, obj)) {
				return false;
			}
			return obj is RibbonCoords && Equals((RibbonCoords)obj);
		}

		public override int GetHashCode() {
			unchecked {
				var hashCode = XStart.GetHashCode();
				// Combines the four hashes with multiplier 397, wrapping on overflow.
				hashCode = (hashCode * 397) ^ YStart.GetHashCode();
				hashCode = (hashCode * 397) ^ XEnd.GetHashCode();
				hashCode = (hashCode * 397) ^ YEnd.GetHashCode();
				return hashCode;
			}
		}

		/// <summary>
		/// Inclusive bounds test that handles each axis whichever way its ends run.
		/// </summary>
		public bool ContainsPoint(double x, double y) {
			if(XStart <= XEnd) {
				if(x < XStart || x > XEnd) {
					return false;
				}
			}
			else if(x < XEnd || x > XStart) {
				return false;
			}

			if(YStart <= YEnd) {
				if(y < YStart || y > YEnd) {
					return false;
				}
			}
			else if(y < YEnd || y > YStart) {
				return false;
			}
			return true;
		}

		public override string ToString() {
			return string.Format("{0:N} {1:N} {2:N} {3:N}", XStart, YStart, XEnd, YEnd);
		}

		/// <summary>
		/// Also matches b when it equals a with X and Y swapped.
		/// </summary>
		public static bool EqualsSymmetrical(RibbonCoords a, RibbonCoords b) {
			if(
				a.XStart.Equals(b.XStart) && a.YStart.Equals(b.YStart) && a.XEnd.Equals(b.XEnd) && a.YEnd.Equals(b.YEnd) ||
				// Symmetrical
				a.YStart.Equals(b.XStart) && a.XStart.Equals(b.YStart) && a.YEnd.Equals(b.XEnd) && a.XEnd.Equals(b.YEnd)) {
				return true;
			}

			return false;
		}
	}
}
