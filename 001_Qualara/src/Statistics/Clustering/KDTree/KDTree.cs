using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Statistics.Clustering.KDTree.Utilities;

namespace Qualara.Statistics.Clustering.KDTree
{
    /// <summary>
    /// A k-d tree of points, each with a node value, kept in arrays as a balanced binary tree
    /// (children of index i at 2i+1 and 2i+2; unused places stay empty). Searches prune a subtree
    /// when the metric from the target to the nearest point of the subtree's region is too large,
    /// so the metric must not shrink as coordinates move apart. The search window bounds the
    /// region of the root; a bound left at its default value stands for the type's extreme.
    /// </summary>
    public class KDTree<TDimension, TNode> where TDimension : IComparable<TDimension>
    {
        public int Dimensions { get; }
        public int Count { get; }
        public TDimension[][] InternalPointArray { get; }
        public TNode[] InternalNodeArray { get; }
        public Func<TDimension[], TDimension[], double> Metric { get; }
        public TDimension MinValue { get; }
        public TDimension MaxValue { get; }

        private readonly bool[] used;

        public KDTree(int dimensions, TDimension[][] points, TNode[] nodes, Func<TDimension[], TDimension[], double> metric,
            TDimension searchWindowMinValue = default(TDimension), TDimension searchWindowMaxValue = default(TDimension))
        {
            Dimensions = dimensions;
            Count = points.Length;
            Metric = metric;
            MinValue = IsDefault(searchWindowMinValue) ? Extreme("MinValue", searchWindowMinValue) : searchWindowMinValue;
            MaxValue = IsDefault(searchWindowMaxValue) ? Extreme("MaxValue", searchWindowMaxValue) : searchWindowMaxValue;

            var size = 1;
            while (size < Count + 1)
            {
                size *= 2;
            }

            InternalPointArray = new TDimension[size - 1][];
            InternalNodeArray = new TNode[size - 1];
            used = new bool[size - 1];
            Build(Enumerable.Range(0, Count).ToArray(), points, nodes, 0, 0);
        }

        private static bool IsDefault(TDimension value) => EqualityComparer<TDimension>.Default.Equals(value, default(TDimension));

        private static TDimension Extreme(string name, TDimension fallback)
        {
            var field = typeof(TDimension).GetField(name);
            return field != null ? (TDimension) field.GetValue(null) : fallback;
        }

        private void Build(int[] indexes, TDimension[][] points, TNode[] nodes, int place, int depth)
        {
            if (indexes.Length == 0)
            {
                return;
            }

            var axis = depth % Dimensions;
            var sorted = indexes.OrderBy(i => points[i][axis], Comparer<TDimension>.Create((a, b) => a.CompareTo(b))).ToArray();
            var median = sorted.Length / 2;
            InternalPointArray[place] = points[sorted[median]];
            InternalNodeArray[place] = nodes[sorted[median]];
            used[place] = true;
            Build(sorted.Take(median).ToArray(), points, nodes, BinaryTreeNavigation.LeftChildIndex(place), depth + 1);
            Build(sorted.Skip(median + 1).ToArray(), points, nodes, BinaryTreeNavigation.RightChildIndex(place), depth + 1);
        }

        private bool Exists(int place) => place < used.Length && used[place];

        /// <summary>
        /// The k points nearest to the target, nearest first.
        /// </summary>
        public Tuple<TDimension[], TNode>[] NearestNeighbors(TDimension[] point, int neighbors)
        {
            var list = new BoundedPriorityList<int, double>(neighbors);
            Search(0, point, HyperRect<TDimension>.Infinite(Dimensions, MaxValue, MinValue), 0, list, double.MaxValue);
            return list.ToResultSet(this);
        }

        /// <summary>
        /// The points whose metric from the center is at most radius, nearest first; at most
        /// neighbors of them, or all with -1.
        /// </summary>
        public Tuple<TDimension[], TNode>[] RadialSearch(TDimension[] center, double radius, int neighbors = -1)
        {
            var list = new BoundedPriorityList<int, double>(neighbors == -1 ? Math.Max(1, Count) : neighbors);
            Search(0, center, HyperRect<TDimension>.Infinite(Dimensions, MaxValue, MinValue), 0, list, radius);
            return list.ToResultSet(this);
        }

        private void Search(int place, TDimension[] target, HyperRect<TDimension> rect, int depth, BoundedPriorityList<int, double> found, double maxMetric)
        {
            if (!Exists(place))
            {
                return;
            }

            var axis = depth % Dimensions;
            var point = InternalPointArray[place];
            var leftRect = rect.Clone();
            leftRect.MaxPoint[axis] = point[axis];
            var rightRect = rect.Clone();
            rightRect.MinPoint[axis] = point[axis];

            var targetLeft = target[axis].CompareTo(point[axis]) <= 0;
            var nearPlace = targetLeft ? BinaryTreeNavigation.LeftChildIndex(place) : BinaryTreeNavigation.RightChildIndex(place);
            var farPlace = targetLeft ? BinaryTreeNavigation.RightChildIndex(place) : BinaryTreeNavigation.LeftChildIndex(place);
            var farRect = targetLeft ? rightRect : leftRect;

            Search(nearPlace, target, targetLeft ? leftRect : rightRect, depth + 1, found, maxMetric);

            var metric = Metric(point, target);
            if (metric <= maxMetric)
            {
                found.Add(place, metric);
            }

            var bound = found.IsFull ? Math.Min(maxMetric, found.MaxPriority) : maxMetric;
            if (Metric(farRect.GetClosestPoint(target), target) <= bound)
            {
                Search(farPlace, target, farRect, depth + 1, found, maxMetric);
            }
        }
    }
}

namespace Qualara.Statistics.Clustering.KDTree.Utilities
{
    /// <summary>
    /// At most capacity elements, kept in ascending order of priority: an element of a higher
    /// priority than all of a full list's is not added, and adding pushes out the highest.
    /// </summary>
    public class BoundedPriorityList<TElement, TPriority> where TPriority : IComparable<TPriority>
    {
        private readonly List<TElement> elements = new List<TElement>();
        private readonly List<TPriority> priorities = new List<TPriority>();

        public BoundedPriorityList(int capacity)
        {
            Capacity = capacity;
        }

        public int Capacity { get; }
        public int Count => elements.Count;
        public bool IsFull => Count >= Capacity;
        public TElement this[int index] => elements[index];
        public TPriority MaxPriority => priorities[priorities.Count - 1];

        public void Add(TElement element, TPriority priority)
        {
            if (IsFull && priority.CompareTo(MaxPriority) >= 0)
            {
                return;
            }

            var index = priorities.Count;
            while (index > 0 && priorities[index - 1].CompareTo(priority) > 0)
            {
                index--;
            }

            elements.Insert(index, element);
            priorities.Insert(index, priority);
            if (Count > Capacity)
            {
                elements.RemoveAt(Count - 1);
                priorities.RemoveAt(priorities.Count - 1);
            }
        }
    }
}
