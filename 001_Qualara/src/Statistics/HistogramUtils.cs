/*
 * Turns colored intervals into one histogram per color and reduces it to a per-bin split of
 * binWidth among the colors with the largest peaks. ClipBinPeaks picks each color's cap from its
 * sorted bin values, ignoring a few isolated high bins at the top. BuildMultiColorHistogram first
 * spreads every interval over the bins it covers, then ranks colors other than 0 by their caps and
 * keeps the top ones. Each bin's width is then shared among the kept colors in proportion to their
 * capped values, and rounding shortfall goes to the first color present. Bins that hold any kept
 * color are removed from the color-0 histogram before everything is passed to MultiColorHistogram.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Qualara.Common;
using Qualara.Collections.Generic;

namespace Qualara.Statistics
{
    using SafeDictionaryMap = SafeDictionary<int, SafeDictionary<int, double>>;
    using PeaksMap = SafeDictionary<int, double>;

    public static class HistogramUtils
    {
        public const double DEFAULT_PERCENTILE_CUTOFF = 0.9;
        public const double DEFAULT_PEAK_FACTOR = 0.6;

        public static double ClipBinPeaks(IList<double> sortedBinValues,
            double percentileCutoff = DEFAULT_PERCENTILE_CUTOFF,
            double peakFactor = DEFAULT_PEAK_FACTOR)
        {
            // Null or empty input yields 1 rather than 0.
            if (sortedBinValues == null || sortedBinValues.Count == 0)
            {
                return 1;
            }
            // Only the sorted values at or above this index are searched, so the cap never drops
            // below roughly the percentileCutoff percentile.
            var largestAllowedClippedBinIndex = (int)(sortedBinValues.Count * percentileCutoff);
            var clippedBinValue = sortedBinValues[sortedBinValues.Count - 1];
            var prevBinValue = clippedBinValue;
            // Walks downward from the second-largest value; each time a value is below peakFactor
            // times the one above it, that value becomes the cap, so the lowest such drop in the
            // searched range wins. For twenty sorted values ending in 9 and 20, only index 18 is
            // checked, 9 / 20 = 0.45 is below 0.6, and the result is 9.
            for (int i = sortedBinValues.Count - 2; i >= largestAllowedClippedBinIndex; i--)
            {
                var currentBinValue = sortedBinValues[i];
                if (currentBinValue / prevBinValue < peakFactor)
                {
                    clippedBinValue = currentBinValue;
                }
                prevBinValue = currentBinValue;
            }

            return clippedBinValue;
        }

        public static int ClipBinPeaks(IList<int> sortedBinValues,
            double percentileCutoff = DEFAULT_PERCENTILE_CUTOFF,
            double peakFactor = DEFAULT_PEAK_FACTOR)
        {
            if (sortedBinValues == null || sortedBinValues.Count == 0)
            {
                return 1;
            }
            var largestAllowedClippedBinIndex = (int)(sortedBinValues.Count * percentileCutoff);
            var clippedBinValue = sortedBinValues[sortedBinValues.Count - 1];
            var prevBinValue = clippedBinValue;
            for (int i = sortedBinValues.Count - 2; i >= largestAllowedClippedBinIndex; i--)
            {
                var currentBinValue = sortedBinValues[i];
                // The cast to double keeps the ratio from being an integer division, where 3 / 5
                // would be 0 and every step would count as a drop.
                if (currentBinValue / (double)prevBinValue < peakFactor)
                {
                    clippedBinValue = currentBinValue;
                }
                prevBinValue = currentBinValue;
            }

            return clippedBinValue;
        }

        public static MultiColorHistogram BuildMultiColorHistogram(double startOffset,
            double length,
            int binCount,
            int binWidth,
            int topColorsToKeep,
            IEnumerable<ColorDoubleInterval> intervals,
            double percentileCutoff = DEFAULT_PERCENTILE_CUTOFF,
            double peakFactor = DEFAULT_PEAK_FACTOR)
        {
            SafeDictionaryMap histByColor = new SafeDictionaryMap(() => new PeaksMap());
            // Bin size is a double, so bin indices come from truncating each offset divided by it.
            var binSize = length / binCount;
            foreach (var cr in intervals)
            {
                var left = cr.Span.Left - startOffset;
                var right = cr.Span.Right - startOffset;
                var leftBin = (int)(left / binSize);
                var rightBin = (int)(right / binSize);
                var hist = histByColor[cr.Color];
                // An interval that starts and ends in the same bin adds a whole 1 there, whatever
                // its length.
                if (leftBin == rightBin)
                {
                    hist[leftBin] += 1;
                }
                else
                {
                    // Bins are credited with the share they cover: with binSize 10, an interval
                    // from 25 to 47 adds 0.5 to bin 2, 1 to bin 3 and 0.7 to bin 4.
                    hist[leftBin] += (leftBin * binSize + binSize - left) / binSize;
                    for (int translatedBin = leftBin + 1; translatedBin < rightBin; translatedBin++)
                    {
                        hist[translatedBin]++;
                    }
                    hist[rightBin] += (right - rightBin * binSize) / binSize;
                }
            }

            PeaksMap maxesByColor = new PeaksMap();
            // A NaN in either clipping parameter switches to each color's plain largest bin value
            // instead of the clipped cap.
            if (!double.IsNaN(percentileCutoff)
                && !double.IsNaN(peakFactor))
            {
                foreach (var kvp in histByColor)
                {
                    List<double> values = kvp.Value.Values.ToList();
                    values.Sort();
                    maxesByColor[kvp.Key] = ClipBinPeaks(values, percentileCutoff, peakFactor);
                }
            }
            else
            {
                foreach (var kvp in histByColor)
                {
                    maxesByColor[kvp.Key] = kvp.Value.Values.MaxOrDefault(0.0);
                }
            }

            // Color 0 is left out of the ranking; the remaining colors are ordered by cap and the
            // first topColorsToKeep are kept, and their position in this list is their slot in
            // every per-bin array below.
            var sortedColorMaxesKvps = maxesByColor.Where(kvp => kvp.Key != 0).OrderByDescending(kvp => kvp.Value).Take(topColorsToKeep).ToList();
            var mainHists = sortedColorMaxesKvps.Select(kvp=>histByColor[kvp.Key]).ToArray();
            PeaksMap combinedMainHist = new PeaksMap();
            foreach (var hist in mainHists)
            {
                foreach (var kvp in hist)
                {
                    // Per-bin total over the kept colors only, used as the denominator for
                    // splitting each bin's width.
                    combinedMainHist[kvp.Key] += kvp.Value;
                }
            }
            var defaultMax = maxesByColor[0];

            SafeDictionary<int, int[]> binWithColorFraction = new SafeDictionary<int, int[]>(() => new int[topColorsToKeep]);
            for (int i = 0; i< sortedColorMaxesKvps.Count; i++)
            {
                var color = sortedColorMaxesKvps[i].Key;
                var hist = histByColor[color];
                var max = maxesByColor[color];
                foreach (var kvp in hist)
                {
                    var bin = kvp.Key;
                    // Values above the color's cap count as the cap, so clipped peaks get no more
                    // than the cap's share.
                    var cappedVal = Math.Min(kvp.Value, max);

                    // Every present color gets at least 1: with binWidth 10, values 3 and 1 and a
                    // bin total of 4, the widths are 7 and 2 after truncation.
                    var correctedSplitWidth = Math.Max(1, (int)(cappedVal * binWidth / combinedMainHist[bin]));
                    binWithColorFraction[bin][i] = correctedSplitWidth;
                }
            }

            //Resize for rounding
            foreach (var splitArr in binWithColorFraction.Values)
            {
                int firstColorBin = -1;
                int sumSplits = 0;
                for (int i = 0; i < splitArr.Length; i++)
                {
                    var curSplit = splitArr[i];
                    if (curSplit != 0)
                    {
                        if (firstColorBin == -1)
                        {
                            firstColorBin = i;
                        }
                        sumSplits += curSplit;
                    }
                }
                if (firstColorBin != -1)
                {
                    if (sumSplits < binWidth)
                    {
                        // Truncation can leave the split short of binWidth; the shortfall goes to
                        // the first nonzero slot, turning 7 and 2 into 8 and 2. Sums above
                        // binWidth, caused by caps or the minimum of 1, are left as they are.
                        splitArr[firstColorBin] += (binWidth - sumSplits);
                    }
                }
            }

            var defaultHist = histByColor[0];
            foreach(var binkvp in binWithColorFraction)
            {
                // Bins that now have a color split are removed from the color-0 histogram, so each
                // bin is described by only one of the two.
                defaultHist.Remove(binkvp.Key);
            }

            return new MultiColorHistogram(binCount, binWidth, sortedColorMaxesKvps.Select(kvp => kvp.Key).ToArray(), defaultHist, defaultMax, binWithColorFraction);
        }
    }
}
