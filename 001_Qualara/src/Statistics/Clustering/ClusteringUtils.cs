/*
 * Static helpers for 2D clustering: rescaling points, stretching them across a line, distance
 * metrics and bounding boxes. SpreadAroundLine builds one System.Drawing affine matrix and both
 * typed overloads pass their points through it, then pair each result with an index. FindBounds
 * and UnionAll reduce points or boxes to a single RibbonCoords.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Qualara.Common;

namespace Qualara.Statistics.Clustering {
	public static class ClusteringUtils {
		public const int NOISE_CLUSTER_INDEX = -1;
		public const int UNKNOWN_COUNT = -1;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IEnumerable<IPlotPoint> Normalize<T>(IEnumerable<IPlotPoint> points,
			double minX, double xLength, double minY, double yLength) {
			// Maps each coordinate to (value - min) / length, lazily; minX 2, xLength 4, X 4 gives
			// 0.5, and a zero length yields infinity or NaN.
			return points.Select<IPlotPoint, IPlotPoint>(point => new PlotPoint(
				(point.X - minX) / xLength,
				(point.Y - minY) / yLength
			));
		}

		/// <summary>
		/// Scales each point's distance from the line by scaleFactor while keeping its position
		/// along the line, pivoting at the line's point at x.
		/// </summary>
		public static System.Drawing.PointF[] SpreadAroundLine(IEnumerable<System.Drawing.PointF> points, Line2D line,
			double scaleFactor, double x = 0.5) {
			var matrix = new System.Drawing.Drawing2D.Matrix();
			var yVal = line.GetY(x);
			// Line angle in degrees from the slope, within (-90, 90); slope 1 gives 45.
			var nAngle = (float)(Math.Atan2(line.Slope, 1d) * 180d / Math.PI);
			var pnt = new System.Drawing.PointF((float)x, (float)yVal);
			// Appended steps: rotate the line level about pnt, shift it to y = 0, scale y, shift
			// back, rotate back.
			matrix.RotateAt(-nAngle, pnt, System.Drawing.Drawing2D.MatrixOrder.Append);
			matrix.Translate(0, -pnt.Y, System.Drawing.Drawing2D.MatrixOrder.Append);
			matrix.Scale(1, (float)scaleFactor, System.Drawing.Drawing2D.MatrixOrder.Append);
			matrix.Translate(0, pnt.Y, System.Drawing.Drawing2D.MatrixOrder.Append);
			matrix.RotateAt(nAngle, pnt, System.Drawing.Drawing2D.MatrixOrder.Append);

			// TransformPoints rewrites the array in place, so the input is copied first; results
			// carry float precision.
			var resultsList = points.ToArray();
			matrix.TransformPoints(resultsList);

			return resultsList;
		}

		public static IEnumerable<TransformedPlotPoint> SpreadAroundLine<T>(IEnumerable<T> points, Line2D line,
			double scaleFactor, double centerX) where T : IPlotPoint {
			var pointsList = points.CastList<T>();

			var resultsList = SpreadAroundLine(pointsList.Select(pt => new System.Drawing.PointF((float)pt.X, (float)pt.Y)), line,
				scaleFactor, centerX);
			// The third argument is the point's position in the input order.
			return pointsList.Select((pt, idx) => {
				var output = resultsList[idx];
				return new TransformedPlotPoint(output.X, output.Y, idx);
			});
		}

		public static IEnumerable<TransformedPlotPoint> SpreadTransAroundLine(IEnumerable<TransformedPlotPoint> points,
			Line2D line, double scaleFactor, double centerX) {
			var pointsList = points.CastList();

			var resultsList = SpreadAroundLine(pointsList.Select(pt => new System.Drawing.PointF((float)pt.X, (float)pt.Y)), line,
				scaleFactor, centerX);
			// Carries each point's existing OriginalIndex forward, so repeated spreads still refer
			// to the first input order.
			return pointsList.Select((pt, idx) => {
				var output = resultsList[idx];
				return new TransformedPlotPoint(output.X, output.Y, pointsList[idx].OriginalIndex);
			});
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double EuclideanDistanceSquared(double[] p1, double[] p2) {
			var p21 = p2[0] - p1[0];
			var p22 = p2[1] - p1[1];
			return p21 * p21 + p22 * p22;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double EuclideanDistance2D(double[] p1, double[] p2) {
			var p21 = p2[0] - p1[0];
			var p22 = p2[1] - p1[1];
			return Math.Sqrt(p21 * p21 + p22 * p22);
		}

		/// <summary>
		/// Measures distance with the component across the line divided by scaleRatio, so with
		/// ratio 2 an offset of 2 across the line counts as 1.
		/// </summary>
		public static Func<double[], double[], double> BuildEllipseDistanceMetric(Line2D line, double scaleRatio) {
			if(line.IsVertical) {
				return delegate(double[] p0, double[] p1) {
						var dx = (p1[0] - p0[0]) / scaleRatio;
						// For a vertical line the line runs along y, so the scaling is applied to
						// dx instead.
						var dy = p1[1] - p0[1];
						return Math.Sqrt(dx * dx + dy * dy);
				};
			}
			{
				var slope = line.Slope;
				// Sine and cosine of the line angle; slope 1 gives mul 1.414 and sin = cos =
				// 0.707.
				var mul = Math.Sqrt(1 + slope * slope);
				var sin = slope / mul;
				var cos = 1 / mul;

				return delegate(double[] p0, double[] p1) {
					var dx0 = p1[0] - p0[0];
					var dy0 = p1[1] - p0[1];

					// For slope 1, a difference (1, 1) gives dx1 1.414 and dy1 0, while (1, -1)
					// gives dx1 0 and dy1 1.414 / scaleRatio.
					var dx1 = dx0 * cos + dy0 * sin;
					var dy1 = (dx0 * sin - dy0 * cos) / scaleRatio;
					return Math.Sqrt(dx1 * dx1 + dy1 * dy1);
				};
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static RibbonCoords FindBounds<T>(IEnumerable<T> points) where T : IPlotPoint {
			var minX = double.MaxValue;
			var minY = double.MaxValue;
			var maxX = double.MinValue;
			var maxY = double.MinValue;

			foreach(var p in points) {
				if(p.X < minX) {
					minX = p.X;
				}
				if(p.X > maxX) {
					maxX = p.X;
				}
				if(p.Y < minY) {
					minY = p.Y;
				}
				if(p.Y > maxY) {
					maxY = p.Y;
				}
			}
			return new RibbonCoords(minX, minY, maxX, maxY);
		}

		/// <summary>
		/// Takes extremes over both ends of every box; the result keeps YStart above YEnd only when
		/// no box runs YEnd &gt; YStart, which includes empty input.
		/// </summary>
		public static RibbonCoords UnionAll(IEnumerable<RibbonCoords> ribbons) {
			var minX = double.MaxValue;
			var minY = double.MaxValue;
			var maxX = double.MinValue;
			var maxY = double.MinValue;
			var inverted = true;

			foreach(var rb in ribbons) {
				if(rb.XStart < minX) {
					minX = rb.XStart;
				}
				if(rb.XEnd < minX) {
					minX = rb.XEnd;
				}
				if(rb.XStart > maxX) {
					maxX = rb.XStart;
				}
				if(rb.XEnd > maxX) {
					maxX = rb.XEnd;
				}
				if(rb.YStart < minY) {
					minY = rb.YStart;
				}
				if(rb.YEnd < minY) {
					minY = rb.YEnd;
				}
				if(rb.YStart > maxY) {
					maxY = rb.YStart;
				}
				if(rb.YEnd > maxY) {
					maxY = rb.YEnd;
				}
				if(rb.YEnd > rb.YStart) {
					inverted = false;
				}
			}

			if(inverted) {
				return new RibbonCoords(minX, maxY, maxX, minY);
			}
			else {
				return new RibbonCoords(minX, minY, maxX, maxY);
			}
		}
	}
}
