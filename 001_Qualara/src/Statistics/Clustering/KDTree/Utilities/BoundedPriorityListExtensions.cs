using System;
using System.Runtime.CompilerServices;

namespace Qualara.Statistics.Clustering.KDTree.Utilities
{
    /// <summary>
    /// The list stores indices into the tree's internal arrays, not the points themselves.
    /// </summary>
    public static class BoundedPriorityListExtensions
    {
        /// <summary>
        /// Converts the result set to a resultset (Tuple of point and node).
        /// </summary>
        /// <returns>The result set.</returns>
        /// <param name="tree">The instance of KdTree used to create the resultset.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Tuple<TDimension[], TNode>[] ToResultSet<TPriority, TDimension, TNode>(this BoundedPriorityList<int, TPriority> list, KDTree<TDimension, TNode> tree)
            where TPriority : IComparable<TPriority>
            where TDimension : IComparable<TDimension>
        {
            // The result keeps the list's order. Each entry pairs the point and the node found at
            // the same index.
            var result = new Tuple<TDimension[], TNode>[list.Count];
            for (var i = 0; i < list.Count; i++)
            {
                result[i] = new Tuple<TDimension[], TNode>(tree.InternalPointArray[list[i]], tree.InternalNodeArray[list[i]]);
            }

            return result;
        }
    }
}
