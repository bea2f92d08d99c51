/*
 * Builds functions that map animation progress between 0 and 1 onto a sequence of key states by
 * blending neighbouring points linearly. Each builder wraps the points and a pairwise interpolator
 * in a private StateFunction and returns its Interpolate method as a delegate. ElementState is a
 * value type holding position and zoom, with its own interpolation and value equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.GUI.Animation {

    public static class AnimationUtils {

        public static Func<Double, ElementState> BuildLinearInterpolation(IEnumerable<ElementState> points) {
            return new StateFunction<ElementState>(points, ElementState.LinearInterpolate).Interpolate;
        }

        public static Func<Double, T> BuildLinearInterpolation<T>(IEnumerable<T> points, Func<T, T, Double, T> interpolator) {
            return new StateFunction<T>(points, interpolator).Interpolate;
        }

        /// <summary>
        /// The cast truncates toward zero: from 10 to 20 at t 0.25 the blend is 12.5, returned as
        /// 12.
        /// </summary>
        public static Func<Double, Int32> BuildLinearInterpolation(IEnumerable<Int32> points) {
            return new StateFunction<Int32>(points, delegate (Int32 p1, Int32 p2, Double t) {
                return (Int32)((p2 - p1) * t + p1);
            }).Interpolate;
        }

        private class StateFunction<T> {

            private readonly T[] pointsArray;
            private readonly Func<T, T, double, T> interpolator;

            public StateFunction(IEnumerable<T> points, Func<T, T, Double, T> interpolator) {
                // An array argument is kept as it is rather than copied, so later changes to it
                // show up in the results.
                this.pointsArray = points as T[] ?? points.ToArray();
                this.interpolator = interpolator;
            }

            /// <summary>
            /// Needs at least two points for t strictly between 0 and 1; t at or past either end
            /// returns the first or last point unchanged.
            /// </summary>
            public T Interpolate(Double t) {
                if (t <= 0) {
                    return pointsArray[0];
                }
                if (t >= 1) {
                    return pointsArray[pointsArray.Length - 1];
                }

                // Splits t into a segment index and a fraction within that segment: with 5 points
                // and t 0.6, scaled is 2.4, so points 2 and 3 are blended at 0.4.
                Double scaled = t * (pointsArray.Length - 1);
                Int32 p = (Int32)scaled;
                Double relative = scaled - p;

                return interpolator(pointsArray[p], pointsArray[p + 1], relative);
            }
        }
    }

    public struct ElementState : IEquatable<ElementState> {

        public readonly Double X;
        public readonly Double Y;
        public readonly Double Zoom;

        public ElementState(Double x, Double y, Double zoom) {
            this.X = x;
            this.Y = y;
            this.Zoom = zoom;
        }

        public static ElementState LinearInterpolate(ElementState a, ElementState b, Double factor) {
            // Factors 0 and 1 return the endpoints exactly, with no floating rounding from the
            // blend.
            if (factor == 0) {
                return a;
            }
            if (factor == 1) {
                return b;
            }
            return new ElementState((b.X - a.X) * factor + a.X, (b.Y - a.Y) * factor + a.Y, (b.Zoom - a.Zoom) * factor + a.Zoom);
        }

        #region Equality members

        public Boolean Equals(ElementState other) {
            // Double.Equals treats NaN as equal to NaN, unlike the == operator.
            return this.X.Equals(other.X) && this.Y.Equals(other.Y) && this.Zoom.Equals(other.Zoom);
        }

        public override Boolean Equals(Object obj) {
            if (obj == null) {
                return false;
            }
            return obj is ElementState && Equals((ElementState)obj);
        }

        public override int GetHashCode() {
            unchecked {
                Int32 hashCode = this.X.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Y.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Zoom.GetHashCode();
                return hashCode;
            }
        }
        #endregion

        public override string ToString() {
            return string.Format("({0}, {1}, {2})", this.X, this.Y, this.Zoom);
        }

    }
}
