/*
 * An axis-aligned box in k dimensions, stored as per-dimension minimum and maximum corner points
 * and used to clamp a query point onto the box. Setting either corner copies the given array, so
 * later changes to the caller's array do not affect the box. The getters, however, return the
 * internal arrays directly.
 */
using System;
using System.Runtime.CompilerServices;

namespace Qualara.Statistics.Clustering.KDTree
{
    public struct HyperRect<T> where T : IComparable<T>
    {
        private T[] minPoint;
        private T[] maxPoint;

        /// <summary>
        /// Gets or sets the min point.
        /// </summary>
        /// <value>The min point.</value>
        public T[] MinPoint
        {
            get { return minPoint; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // The value is copied on set, and a null value throws here.
                minPoint = new T[value.Length];
                value.CopyTo(minPoint, 0);
            }
        }

        /// <summary>
        /// Gets or sets the max point.
        /// </summary>
        /// <value>The max point.</value>
        public T[] MaxPoint
        {
            get { return maxPoint; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                maxPoint = new T[value.Length];
                value.CopyTo(maxPoint, 0);
            }
        }
        
        /// <summary>
        /// Dimensions must be non-negative. For example, 2 dimensions with ±infinity give a min of
        /// [-inf, -inf] and a max of [inf, inf]. The corners are filled through the getters, which
        /// return the stored copies.
        /// </summary>
        public static HyperRect<T> Infinite(int dimensions, T positiveInfinity, T negativeInfinity)
        {
            var huberRect = new HyperRect<T>()
            {
                MinPoint = new T[dimensions],
                MaxPoint = new T[dimensions],
            };

            for (var i = 0; i < dimensions; i++)
            {
                huberRect.MinPoint[i] = negativeInfinity;
                huberRect.MaxPoint[i] = positiveInfinity;
            }

            return huberRect;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T[] GetClosestPoint(T[] toPoint)
        {
            var closestPoint = new T[toPoint.Length];

            for (var d = 0; d < toPoint.Length; d++)
            {
                // Each coordinate is clamped into [min, max]. With a box of [0, 10], a point of 15
                // gives 10, -3 gives 0, and 4 stays 4. The loop runs over the length of toPoint,
                // so the box needs at least that many dimensions.
                if (minPoint[d].CompareTo(toPoint[d]) > 0)
                {
                    closestPoint[d] = minPoint[d];
                }
                else if (maxPoint[d].CompareTo(toPoint[d]) < 0)
                {
                    closestPoint[d] = maxPoint[d];
                }
                else
                {
                    closestPoint[d] = toPoint[d];
                }
            }

            return closestPoint;
        }

        public HyperRect<T> Clone()
        {
            // Passing the current corners through the setters copies them, so the clone shares no
            // arrays with the original.
            var result = new HyperRect<T>()
            {
                MinPoint = MinPoint,
                MaxPoint = MaxPoint
            };
            return result;
        }
    }
}
