using System;
using System.Runtime.CompilerServices;

namespace Qualara.Statistics.Clustering.KDTree.Utilities
{
    /// <summary>
    /// Array-backed binary tree with the root at 0. For example, node 3 has children 7 and 8, and
    /// (7-1)/2 and (8-1)/2 both give 3.
    /// </summary>
    public static class BinaryTreeNavigation
    {
        /// <summary>
        /// Gets the index of the right child.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int RightChildIndex(int index)
        {
            return 2 * index + 2;
        }

        /// <summary>
        /// Gets the index of the left child.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int LeftChildIndex(int index)
        {
            return 2 * index + 1;
        }

        /// <summary>
        /// Gets the index of the parent of the node.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ParentIndex(int index)
        {
            // Integer division truncates toward zero, so index 0 maps to 0 instead of -1. Callers
            // must check for the root themselves.
            return (index - 1) / 2;
        }
    }

    /// <summary>
    /// Lightweight cursor over parallel point and node arrays. Each move allocates a new navigator
    /// and never changes the arrays.
    /// </summary>
    public class BinaryTreeNavigator<TPoint, TNode>
    {
        private readonly TPoint[] pointArray;
        private readonly TNode[] nodeArray;

        /// <summary>
        /// Gets the index of the current node.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Gets the left child.
        /// </summary>
        /// <value>The left.</value>
        public BinaryTreeNavigator<TPoint, TNode> Left
        {
            get
            {
                // A child exists only when its index passes this bound. Otherwise the result is
                // null, which the traversal treats as the end of the branch.
                if (BinaryTreeNavigation.LeftChildIndex(Index) >= pointArray.Length - 1)
                {
                    return null;
                }
                return new BinaryTreeNavigator<TPoint, TNode>(pointArray, nodeArray, BinaryTreeNavigation.LeftChildIndex(Index));
            }
        }

        /// <summary>
        /// Gets the right child.
        /// </summary>
        /// <value>The right.</value>
        public BinaryTreeNavigator<TPoint, TNode> Right
        {
            get
            {
                if (BinaryTreeNavigation.RightChildIndex(Index) >= pointArray.Length - 1)
                {
                    return null;
                }
                return new BinaryTreeNavigator<TPoint, TNode>(pointArray, nodeArray, BinaryTreeNavigation.RightChildIndex(Index));
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public BinaryTreeNavigator<TPoint, TNode> Parent
        {
            get
            {
                // The root has no parent. ParentIndex(0) would return 0 and loop forever.
                if (Index != 0)
                {
                    return new BinaryTreeNavigator<TPoint, TNode>(pointArray, nodeArray, BinaryTreeNavigation.ParentIndex(Index));
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the point of the current node.
        /// </summary>
        public TPoint Point => pointArray[Index];

        /// <summary>
        /// Gets the node of the current point.
        /// </summary>
        public TNode Node => nodeArray[Index];

        /// <summary>
        /// Both arrays must be indexed the same way, so the point and the node at a given index
        /// belong together.
        /// </summary>
        public BinaryTreeNavigator(TPoint[] pointArray, TNode[] nodeArray, int index = 0)
        {
            Index = index;
            this.pointArray = pointArray;
            this.nodeArray = nodeArray;
        }
    }
}
