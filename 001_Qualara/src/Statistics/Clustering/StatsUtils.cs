/*
 * Finds the median of a list of doubles in place by quickselect with a median-of-medians pivot.
 * Median asks Select for index Count/2. Select picks a pivot through Pivot, partitions the range
 * around it and narrows to the side holding the target. Pivot picks directly for up to five
 * elements through Partition5; otherwise it gathers group medians at the front and calls Select on
 * them, so the two recurse into each other. The list is reordered as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Qualara.Statistics.Clustering
{
    public static class StatsUtils
    {
        /// <summary>
        /// Returns the index of the middle value of the five elements at left to left+4 by a fixed
        /// tree of comparisons, without moving any element.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Pivot5(IList<double> list, int left)
        {
            double a0 = list[left];
            double a1 = list[left + 1];
            double a2 = list[left + 2];
            double a3 = list[left + 3];
            double a4 = list[left + 4];

            int delta =
                a1 < a0 ?
                    a3 < a2 ?
                        a1 < a3 ?
                            a0 < a4 ?
                                a0 < a3 ? (a4 < a3) ? 4 : 3
                                : (a2 < a0) ? 2 : 0
                            : (a4 < a3) ? (a0 < a3) ? 0 : 3 : (a2 < a4) ? 2 : 4
                        : (a2 < a4) ?
                            (a1 < a2) ?
                                (a0 < a2) ? 0 : 2
                                : (a4 < a1) ? 4 : 1
                            : (a1 < a4) ? (a0 < a4) ? 0 : 4 : (a2 < a1) ? 2 : 1
                    :
                        (a1 < a2) ?
                            (a0 < a4) ?
                                (a0 < a2) ?
                                    (a4 < a2) ? 4 : 2
                                    : (a3 < a0) ? 3 : 0
                                : (a4 < a2) ?
                                    (a0 < a2) ? 0 : 2
                                    : (a3 < a4) ? 3 : 4
                            :
                            (a3 < a4) ?
                                (a1 < a3) ?
                                    (a0 < a3) ? 0 : 3
                                    : (a4 < a1) ? 4 : 1
                                : (a1 < a4) ?
                                    (a0 < a4) ? 0 : 4
                                    : (a3 < a1) ? 3 : 1
                        : (a3 < a2) ?
                            (a0 < a3) ?
                                (a1 < a4) ?
                                    (a1 < a3) ?
                                        (a4 < a3) ? 4 : 3
                                        : (a2 < a1) ? 2 : 1
                                    : (a4 < a3) ?
                                        (a1 < a3) ? 1 : 3
                                        : (a2 < a4) ? 2 : 4
                                : (a2 < a4) ?
                                    (a0 < a2) ?
                                        (a1 < a2) ? 1 : 2
                                        : (a4 < a0) ? 4 : 0
                                    : (a0 < a4) ?
                                        (a1 < a4) ? 1 : 4
                                        : (a2 < a0) ? 2 : 0
                            :
                            (a0 < a2) ?
                                (a1 < a4) ?
                                    (a1 < a2) ?
                                        (a4 < a2) ? 4 : 2
                                        : (a3 < a1) ? 3 : 1
                                    : (a4 < a2) ?
                                        (a1 < a2) ? 1 : 2
                                        : (a3 < a4) ? 3 : 4
                                : (a3 < a4) ?
                                    (a0 < a3) ?
                                        (a1 < a3) ? 1 : 3
                                        : (a4 < a0) ? 4 : 0
                                    : (a0 < a4) ?
                                        (a1 < a4) ? 1 : 4
                                        : (a3 < a0) ? 3 : 0;

            return left + delta;
        }

        /// <summary>
        /// Orders each pair, drops the smallest of the four, and returns the index of the median of
        /// the other three, which is the upper of the two middle values. Example: values 1, 2, 3, 4
        /// keep 2, 3, 4 and return the index of 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Pivot4(IList<double> list, int left)
        {
            int p0 = left;
            int p1 = left + 1;
            int p2 = left + 2;
            int p3 = left + 3;

            if (list[p0] >= list[p1])
            {
                var tmp = p0;
                p0 = p1;
                p1 = tmp;
            }

            if (list[p2] >= list[p3])
            {
                var tmp = p2;
                p2 = p3;
                p3 = tmp;
            }
            // list[p0] and list[p2] are the two pair minima; after this step the smaller of them
            // is no longer referenced.
            if (list[p0] >= list[p2]) p2 = p0;

            var v = list[p1];
            var x = list[p2];
            var a4 = list[p3];

            if (v < x)
            {
                if (a4 < v) return p1;
                if (x < a4) return p2;
            }
            else
            {
                if (v < a4) return p1;
                if (a4 < x) return p2;
            }
            return p3;
        }

        /// <summary>
        /// Iterative quickselect over left to right, where n is an absolute index inside that
        /// range. It returns the index of the value that belongs at position n in sorted order.
        /// </summary>
        private static int Select(IList<double> list, int left, int right, int n)
        {
            while (true)
            {
                if (left == right) return left;
                var pivotIndex = Pivot(list, left, right);
                pivotIndex = Partition(list, left, right, pivotIndex);
                if (n == pivotIndex)
                    return n;
                if (n < pivotIndex)
                    right = pivotIndex - 1;
                else
                    left = pivotIndex + 1;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Swap(IList<double> list, int left, int right)
        {
            var tmp = list[left];
            list[left] = list[right];
            list[right] = tmp;
        }

        /// <summary>
        /// Lomuto partition: the pivot is parked at right, one pass moves smaller values to the
        /// front, and the pivot is placed after them. Values equal to the pivot end up after it,
        /// and the pivot's final position is returned.
        /// </summary>
        private static int Partition(IList<double> list, int left, int right, int pivotIndex)
        {
            double pivotValue = list[pivotIndex];
            Swap(list, pivotIndex, right);
            var storeIndex = left;
            for (int i = left; i < right; i++)
            {
                if (list[i] < pivotValue)
                {
                    Swap(list, storeIndex, i);
                    storeIndex++;
                }
            }

            Swap(list, right, storeIndex);
            return storeIndex;
        }

        /// <summary>
        /// Picks a pivot index directly for ranges of one to five elements. It returns -1 for
        /// larger ranges, so Pivot falls back to group medians.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Partition5(IList<double> list, int left, int right)
        {
            int n = right - left;
            switch (n)
            {
                case 0:
                    return left;
                case 1:
                    // Of two values the smaller is taken, or the right one when they are equal.
                    return (list[left] < list[right]) ? left : right;
                case 2:
                    int mid = left + 1;
                    double a0 = list[left];
                    double a1 = list[mid];
                    double a2 = list[right];

                    // Each return is reached only when that value lies between the other two.
                    if (a0 < a1)
                    {
                        if (a2 < a0) return left;
                        if (a1 < a2) return mid;
                    }
                    else
                    {
                        if (a0 < a2) return left;
                        if (a2 < a1) return mid;
                    }
                    return right;
                case 3:
                    return Pivot4(list, left);
                case 4:
                    return Pivot5(list, left);
                default:
                    return -1;
            }
        }

        private static int Pivot(IList<double> list, int left, int right)
        {
            int sel = Partition5(list, left, right);
            if (sel != -1) return sel;

            // Each group of five, the last possibly shorter, has its median swapped into the next
            // slot at the front, so the medians gather at left, left+1 and so on.
            for (int i = left; i <= right; i += 5)
            {
                int right5 = i + 4;
                if (right5 > right) right5 = right;

                int n2 = Partition5(list, i, right5);
                Swap(list, n2, left + (i - left) / 5);
            }
            // Selects the middle of the gathered medians. Example: left 0 and right 11 give groups
            // at 0, 5 and 10 with medians in slots 0 to 2. The range is 0 to Ceiling(11/5.0) - 1 =
            // 2, and the target is 0 + 11/10 = 1.
            return Select(list, left, left + (int)Math.Ceiling((right - left) / 5.0) - 1, left + ((right - left) / 10));
        }

        /// <summary>
        /// Returns NaN for an empty list. For an even count, index Count/2 gives the upper of the
        /// two middle values, so four values yield the third smallest.
        /// </summary>
        public static double Median(IList<double> list)
        {
            if (list.Count == 0)
                return double.NaN;

            int medIndex = Select(list, 0, list.Count - 1, list.Count / 2);
            if (medIndex != -1) return list[medIndex];

            return double.NaN;
        }
    }
}
