using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace NorveRel.MultiMap
{
    public static class MultiMapUtils
    {
        public const int DEFAULT_NUMBER_BINS = 100;
        public const double DEFAULT_CUTOFF = 0.9;

        /// <remarks>
        /// Returns the densest section (interval) that contains cutOff% of all points
        /// (anchorPoints) given.  In the simplest terms, this method returns the
        /// smallest interval that contains at least cutOff% of all the coordinates.
        /// </remarks>
        public static IntervalD FindCoreInterval(
            IEnumerable<double> anchorPoints,
            int numberOfBins = DEFAULT_NUMBER_BINS,
            double cutOff = DEFAULT_CUTOFF)
        {
            // A cutoff out of the range (0, 1] falls back to 0.9.
            if (cutOff <= 0 || cutOff > 1)
            {
                cutOff = DEFAULT_CUTOFF;
            }

            // Zero bins is not replaced here; it gives an infinite delta, and the allocation below
            // then has a single bin.
            if (numberOfBins < 0)
            {
                numberOfBins = DEFAULT_NUMBER_BINS;
            }

            var leftMap = double.MaxValue;
            var rightMap = double.MinValue;
            var total = 0;
            foreach (var location in anchorPoints)
            {
                if (location < leftMap) leftMap = location;
                if (location > rightMap) rightMap = location;
                total++;
            }

            // divide into bins;
            var delta = (rightMap - leftMap) / numberOfBins;
            // Fewer than two distinct points, or no points at all, give an empty interval.
            if (delta <= 0) return new IntervalD();

            // One extra bin holds the maximum point, whose index equals numberOfBins; with 100
            // bins over 0..10, delta is 0.1 and 10 falls into bin 100.
            var dense = new BinCounter[numberOfBins + 1];
            for (var i = 0; i < numberOfBins + 1; i++) dense[i].Index = i;
            foreach (var location in anchorPoints)
            {
                var i = (int) ((location - leftMap) / delta);
                dense[i].Count++;
            }

            // find left and rightmost bins that contain cut of the items
            var throttle = total * cutOff;
            var left = dense.Length - 1;
            var right = 0;
            // Bins are taken fullest first until more than the cutoff share is used up, widening
            // left and right to cover them; empty bins between them are included in the span.
            foreach (var bin in dense.OrderByDescending(b => b.Count))
            {
                throttle -= bin.Count;
                if (left > bin.Index) left = bin.Index;
                if (right < bin.Index) right = bin.Index;
                if (throttle < 0) break;
            }

            // return the range that contains the cutOff share of the points
            return new IntervalD(leftMap + delta*left, leftMap + delta*(right + 1));
        }

        private struct BinCounter
        {
            public int Index;
            public int Count;

            public override string ToString()
            {
                return string.Format("Index:{0} Count:{1}", Index, Count);
            }
        }
    }
}
