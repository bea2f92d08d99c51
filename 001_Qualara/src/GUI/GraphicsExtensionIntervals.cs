using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace Qualara.GUI
{
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// The intervals as they can be drawn in the window from first to last (both included):
        /// each is cut to the window, intervals that overlap or lie less than minSize apart are
        /// joined into one, and any shorter than minSize is widened to minSize, so that every one
        /// covers at least a pixel when minSize is the number of positions a pixel holds. The
        /// result runs left to right, each interval in forward direction.
        /// </summary>
        public static IEnumerable<IntLightInterval> CutAndSplitIntervals(IEnumerable<IntLightInterval> intervals, int first, int last, int minSize)
        {
            minSize = Math.Max(1, minSize);
            int? left = null, right = null;
            foreach (var interval in intervals.Where(i => i.Right >= first && i.Left <= last).OrderBy(i => i.Left))
            {
                int l = Math.Max(interval.Left, first), r = Math.Min(interval.Right, last);
                if (right.HasValue && l - right.Value - 1 < minSize)
                {
                    right = Math.Max(right.Value, r);
                    continue;
                }
                if (left.HasValue)
                    yield return new IntLightInterval(left.Value, Math.Max(right.Value, left.Value + minSize - 1));
                left = l;
                right = r;
            }
            if (left.HasValue)
                yield return new IntLightInterval(left.Value, Math.Max(right.Value, left.Value + minSize - 1));
        }
    }
}
