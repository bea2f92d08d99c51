/*
 * Static helpers that turn quantitative data into drawing input and pixels. The two ExtractBars
 * overloads merge pixel-keyed samples or nucleotide rectangles into runs of equal-height Bar
 * values. MakeBins folds sorted tiles into fixed-size nucleotide bins that keep the larger value.
 * BuildHeatMap spreads items over a fixed number of bins, and PaintBmp and PaintPeaks colour
 * bitmaps from binned values. CombineQuantNucs merges several position-sorted lanes into one group
 * per position, and its overload reduces each group to a max or mean while widening a NormScale.
 * PaintInterpolatedBitmap chains BuildHeatMap, a sort and PaintPeaks, which draws through FillBar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.Axis;
using NorveRel.Bed;
using NorveRel.SnpModels;
using Qualara.GUI;
using JetBrains.Annotations;

namespace NorveRel.QuantModels
{
    public static class QuantUtils
    {
        /// <summary>
        /// Ranges whose width is within this of zero are treated as empty before anything is
        /// divided by them.
        /// </summary>
        public const double EPSILON = 1e-10;

        // given a sequence of 2D nuc->value pairs, computes a sequence of bars with size proportional to the nuc value
        public static IEnumerable<Bar> ExtractBars(IEnumerable<KeyValuePair<int, double>> samples,
                                                   Interval range,
                                                   double pixPerNuc,
                                                   double minSample,
                                                   double maxSample,
                                                   int maxHeight)
        {
            int barStartPix = -1;
            int barEndPix = -1;
            int height = 0;
            // Each sample is taken as already in pixels and may stand for ceil(pixPerNuc) pixels,
            // so 2.5 pixels per nucleotide gives 3.
            int barWidth = (int)Math.Ceiling(pixPerNuc);

            double fullScale = maxSample - minSample;

            if (!double.IsNaN(fullScale))
            {
                if (Math.Abs(fullScale - 0) < EPSILON)
                {
                    yield break;
                }

                foreach (var s in samples)
                {
                    int xPix = s.Key;
                    // A value at minSample scales to 0 and one at maxSample to maxHeight. A
                    // positive value scaling below one pixel is raised to 1.
                    int h = (int)((s.Value - minSample) * maxHeight / fullScale);

                    if (h == 0 && s.Value > 0)
                    {
                        h = 1;
                    }

                    // A sample continues the open bar only if it lies at most one pixel after the
                    // last sample and has the same height.
                    bool barContinues = xPix - barEndPix <= 1 && height == h;

                    if (!barContinues)
                    {
                        // new bar
                        if (barStartPix != -1 && height > 0)
                        {
                            // Width counts the bar's samples times barWidth but stops at the new
                            // bar's start. Samples at 10 and 11 with barWidth 3 give 6, and a next
                            // bar at 14 cuts that to 4.
                            int w = Math.Min(xPix - barStartPix, (barEndPix - barStartPix + 1) * barWidth);
                            yield return new Bar(barStartPix, w, height);
                        }

                        barStartPix = xPix;
                    }

                    barEndPix = xPix;
                    height = h;
                }

                // The last bar is emitted only if it starts at or before range.Right and has
                // height. range is read nowhere else.
                if (barStartPix != -1 && barStartPix <= range.Right && height > 0)
                {
                    int width = (barEndPix - barStartPix + 1) * barWidth;
                    yield return new Bar(barStartPix, width, height);
                }
            }
        }

        // given a sequence of 2D nuc->value pairs, computes a sequence of bars with size proportional to the nuc value
        public static IEnumerable<Bar> ExtractBars<T>(IEnumerable<T> sortedSamples,
                                                      Interval pixSpan,
                                                      Interval mapSpan,
                                                      double minSample,
                                                      double maxSample,
                                                      int maxBarSizePix)
            where T : IQuantRectangle 
        {
            const double epsilon = 1e-10;

            double fullScale = maxSample - minSample;

            if (!double.IsNaN(fullScale))
            {
                if (Math.Abs(fullScale - 0) < epsilon)
                {
                    yield break;
                }

                // Positions map linearly from mapSpan onto pixSpan. With lengths 1000 and 200 and
                // both lefts at 0, position 250 lands on pixel 50. The long lengths keep the
                // products out of int overflow.
                long mapLength = mapSpan.Length;
                int nucOffset = mapSpan.Left;
                long pixLength = pixSpan.Length;
                int pixOffset = pixSpan.Left;

                int barStartPix = -1;
                int barEndPix = -1;
                int barMagPix = -1;

                foreach (var sample in sortedSamples)
                {
                    int barStartPix2 = (int)((sample.StartNuc - nucOffset) * pixLength / mapLength + pixOffset);
                    int barEndPix2 = (int)((sample.EndNuc - nucOffset) * pixLength / mapLength + pixOffset);
                    // Every rectangle gets at least 1 pixel of height, including values at or
                    // below minSample.
                    int barMagPix2 = Math.Max(1, (int)((sample.Value - minSample) * maxBarSizePix / fullScale));

                    if (barMagPix != -1)
                    {
                        int diffPix = barStartPix2 - barEndPix;

                        if (diffPix < 0)
                        {
                            // overlapping bars - merge
                            barMagPix = Math.Max(barMagPix, barMagPix2);
                            // The merged end becomes the new rectangle's end, even when that is
                            // before the open bar's current end.
                            barEndPix = barEndPix2;
                        }
                        else if (diffPix <= 1 && barMagPix == barMagPix2)
                        {
                            // next bar continues
                            barEndPix = barEndPix2;
                        }
                        else
                        {
                            // new bar
                            yield return new Bar(barStartPix, barEndPix - barStartPix + 1, barMagPix);
                            barStartPix = barStartPix2;
                            barEndPix = barEndPix2;
                            barMagPix = barMagPix2;
                        }
                    }
                    else
                    {
                        barStartPix = barStartPix2;
                        barEndPix = barEndPix2;
                        barMagPix = barMagPix2;
                    }
                }

                // The last bar is flushed if it starts by pixSpan.Right. Its width is the smaller
                // of its pixel extent and pixSpan.Right.
                if (barMagPix != -1 && barStartPix <= pixSpan.Right)
                {
                    yield return new Bar(barStartPix, Math.Min(pixSpan.Right, barEndPix - barStartPix + 1), barMagPix);
                }
            }
        }

        ///////////// bins //////////////

        public static IEnumerable<IQuantRectangle> MakeBins<T>(IEnumerable<T> sortedTiles, int binSizeNucs)
            where T : IQuantRectangle
        {
            int prevBinStart = -1;
            int prevBinEnd = -1;
            double prevBinValue = double.NaN;
            bool returnValues = false;

            foreach (var tile in sortedTiles)
            {
                var value = tile.Value;
                // NaN values are skipped entirely, so they neither open bins nor take part in a
                // maximum.
                if (double.IsNaN(value))
                {
                    continue;
                }
                // Integer division assigns a position to its bin, and a binSizeNucs of 0 throws
                // DivideByZeroException here.
                int binStart = tile.StartNuc / binSizeNucs;
                int binEnd = tile.EndNuc / binSizeNucs;

                if (prevBinStart == -1 && prevBinEnd == -1)
                {
                    // no previous bin, this is the first
                    prevBinStart = binStart;
                    prevBinEnd = binEnd;
                    prevBinValue = value;
                }
                else if (binStart <= prevBinEnd)
                {
                    // add to previous
                    prevBinValue = QualaraUtil.SafeMax(prevBinValue, value);
                    // Setting binStart to the old last bin makes the flush below stop just before
                    // that bin, which then carries on as the first bin of the new run.
                    binStart = prevBinEnd;
                    returnValues = binEnd > prevBinEnd;
                }
                else
                {
                    // else there's a bin gap until the new value
                    returnValues = true;
                }

                if (returnValues)
                {
                    int nucsStart = prevBinStart * binSizeNucs;
                    int nucsEnd = nucsStart + binSizeNucs - 1;

                    // return previous bins spanning the gap
                    while (prevBinStart <= prevBinEnd &&
                           prevBinStart < binStart)
                    {
                        yield return new BedRectangleInt(nucsStart, nucsEnd, prevBinValue);
                        ++prevBinStart;
                        nucsStart += binSizeNucs;
                        nucsEnd += binSizeNucs;
                    }

                    // After a flush, the run is replaced by the current tile with the tile's own
                    // value, not the merged maximum.
                    prevBinValue = value;
                    prevBinStart = binStart;
                    prevBinEnd = binEnd;
                    returnValues = false;
                }

            }

            // return the remainder
            int start = prevBinStart * binSizeNucs;
            int end = start + binSizeNucs - 1;

            while (prevBinStart <= prevBinEnd)
            {
                yield return new BedRectangleInt(start, end, prevBinValue);
                ++prevBinStart;
                start += binSizeNucs;
                end += binSizeNucs;
            }
        }

        //////////// heat map ///////////////

        public static void PaintBmp(Bitmap bmp,
                                    IDictionary<int, SumMaxBin> coverage,
                                    int binSizeNucs,
                                    int mapLength,
                                    NormScale sumScale,
                                    NormScale peakScale,
                                    Color maxColor,
                                    Color sumColor)
        {
            // Without both scales nothing is drawn, and the bitmap is left as it was.
            if (sumScale == null || peakScale == null)
            {
                return;
            }

            int xMidPix = bmp.Width / 2;
            double h1, s1, l1;
            double h2, s2, l2;

            maxColor.ToHSL(out h1, out s1, out l1);
            sumColor.ToHSL(out h2, out s2, out l2);
            // The max colour's saturation is cut to 30 percent before use.
            s1 *= 0.3;

            float min1 = sumScale.Min;
            float range1 = sumScale.FullScale;
            float min2 = peakScale.Min;
            float range2 = peakScale.FullScale;

            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);

                for (int pixRow = 0; pixRow < bmp.Height; pixRow++)
                {
                    // Rows are turned into bin indices in long arithmetic. mapLength 1,000,000,
                    // height 500 and bins of 1000 give row 0 the bins 0 and 1, looked up as keys 0
                    // and 1000.
                    int nucIdBeg = (int)((long)pixRow * mapLength / bmp.Height / binSizeNucs);
                    int nucIdEnd = (int)((long)(pixRow + 1) * mapLength / bmp.Height / binSizeNucs);

                    // When rows outnumber bins a row's range can be empty, so it is widened to the
                    // single bin it starts in.
                    if (nucIdEnd == nucIdBeg)
                    {
                        ++nucIdEnd;
                    }

                    double max = 0;
                    double sum = 0;
                    int count = 0;

                    for (int nucId = nucIdBeg; nucId < nucIdEnd; nucId++)
                    {
                        SumMaxBin v;
                        if (coverage.TryGetValue(nucId * binSizeNucs, out v))
                        {
                            max = Math.Max(max, v.Max);
                            sum += v.Sum;
                            ++count;
                        }
                    }

                    // Sum becomes the mean over the bins actually present. Missing bins are not
                    // counted, and a row with none keeps 0.
                    if (count > 1)
                    {
                        sum /= count;
                    }

                    // A half whose scale range is zero or negative is not painted and stays white
                    // from Clear.
                    if (range2 > 0)
                    {
                        double v1o = (max - min2) / range2;

                        // Normalised values above 1 would give negative lightness, so Math.Max
                        // holds it at 0, the darkest shade.
                        using (var br = new SolidBrush(GraphUtil.FromHSLA(h1, s1, Math.Max(0, 1 - v1o))))
                        {
                            g.FillRectangle(br, 0, pixRow, xMidPix, 1);
                        }
                    }

                    if (range1 > 0)
                    {
                        double v2o = (sum - min1) / range1;

                        using (var br = new SolidBrush(GraphUtil.FromHSLA(h2, s2, Math.Max(0, 1 - v2o))))
                        {
                            g.FillRectangle(br, xMidPix, pixRow, xMidPix, 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spreads items over numBins equal slices of mapLength, keyed by bin index. A null
        /// sumGetter makes the max value serve as the sum, and mapLength must be nonzero for the
        /// bin divisions.
        /// </summary>
        public static IDictionary<int, SumMaxBinF> BuildHeatMap<T>([NotNull] IEnumerable<T> items, 
                                                                   [NotNull] Func<T, int> startGetter,
                                                                   [CanBeNull] Func<T, int> endGetter,
                                                                   [NotNull] Func<T, float> maxGetter,
                                                                   [CanBeNull] Func<T, float> sumGetter,
                                                                   int mapLength, 
                                                                   int numBins)
        {
            var heatMap = new QualaraDictionary<int, SumMaxBinF>();

            if (endGetter != null)
            {
                // have sequence
                foreach (var item in items)
                {
                    int start = startGetter(item);
                    int end = endGetter(item);

                    // Reversed ranges are swapped so that start is never after end.
                    if (end < start)
                    {
                        int tmp = end;
                        end = start;
                        start = tmp;
                    }

                    float max = maxGetter(item);
                    float sum = sumGetter == null ? max : sumGetter(item);

                    // The bins are computed in long arithmetic, so start times numBins cannot
                    // overflow int.
                    int binFirst = (int)((long)start * numBins / mapLength);
                    int binLast = (int)((long)end * numBins / mapLength);

                    for (int i = binFirst; i <= binLast; i++)
                    {
                        int nucA = (int)((long)i * mapLength / numBins);
                        int nucB = (int)((long)(i + 1) * mapLength / numBins) - 1;
                        int len = Math.Max(1, nucB - nucA + 1);
                        int left = Math.Max(start, nucA);
                        int right = Math.Min(end, nucB);
                        // Each bin gets the sum in proportion to its overlap. With mapLength 1000
                        // and 10 bins, an item at 150..249 with sum 8 covers 50 of bin 1's 100
                        // positions and 50 of bin 2's, so each bin receives 4.
                        int nucs = right - left + 1;
                        // heatMap[i] is used without a prior insert, so QualaraDictionary must create
                        // missing entries.
                        heatMap[i].Update(nucs * sum / len, max);
                    }
                }
            }
            else
            {
                // simple locus
                foreach (var item in items)
                {
                    int nuc = startGetter(item);
                    float max = maxGetter(item);
                    float sum = sumGetter == null ? max : sumGetter(item);
                    // A single position goes wholly into one bin, and a position equal to
                    // mapLength gives bin index numBins.
                    int bin = (int)((long)nuc * numBins / mapLength);
                    heatMap[bin].Update(sum, max);
                }
            }

            return heatMap;
        }

        /// <summary>
        /// Merges lanes, each sorted by ascending key, into one ascending stream with a pair per
        /// distinct key that lists the key's values in lane order. Lanes [(1,a),(3,b)] and
        /// [(1,c),(2,d)] give (1,[a,c]), (2,[d]), (3,[b]). It runs lazily, advancing only the lanes
        /// consumed in the previous round.
        /// </summary>
        public static IEnumerable<KeyValuePair<int, IList<T>>> CombineQuantNucs<T>(IEnumerable<IEnumerable<KeyValuePair<int, T>>> quantNucLanes)
        {
            var laneList = quantNucLanes.Select(l => new KeyValueStream<T>(l.GetEnumerator())).ToList();

            while (laneList.Count > 0)
            {
                int nuc = -1;
                bool needInit = true;
                int lane = 0;

                while (lane < laneList.Count)
                {
                    var stream = laneList[lane];
                    var enumerator = stream.Enumerator;

                    // A lane consumed last round, or never started, is advanced first. An
                    // exhausted lane is removed, and because RemoveAt shifts the rest down, lane
                    // is not incremented.
                    if (stream.Available)
                    {
                        stream.Available = false;

                        if (!stream.Enumerator.MoveNext())
                        {
                            laneList.RemoveAt(lane);
                            continue;
                        }
                    }

                    // The smallest current head key among the live lanes becomes this round's key.
                    if (needInit)
                    {
                        nuc = enumerator.Current.Key;
                        needInit = false;
                    }
                    else if (enumerator.Current.Key < nuc)
                    {
                        nuc = enumerator.Current.Key;
                    }

                    ++lane;
                }

                // needInit stays true only when every lane ran out this round, so no empty group
                // is yielded and the outer loop then ends.
                if (!needInit)
                {
                    var qr = new List<T>();

                    foreach (var stream in laneList)
                    {
                        var p = stream.Enumerator.Current;

                        // Only lanes whose head equals the key are marked for advancing. The
                        // others keep their head for a later round.
                        if (p.Key == nuc)
                        {
                            qr.Add(p.Value);
                            stream.Available = true;
                        }
                    }

                    yield return new KeyValuePair<int, IList<T>>(nuc, qr);
                }
            }
        }

        /// <summary>
        /// Available true means the enumerator's Current is used up or was never read, so MoveNext
        /// must run before Current is read. It starts true because a new enumerator sits before its
        /// first element.
        /// </summary>
        class KeyValueStream<TV>
        {
            public bool Available;
            public readonly IEnumerator<KeyValuePair<int, TV>> Enumerator;

            public KeyValueStream(IEnumerator<KeyValuePair<int, TV>> enumerator)
            {
                Enumerator = enumerator;
                Available = true;
            }
        }

        /// <summary>
        /// Reduces each merged group to its maximum, or to its mean converted back to T, stores the
        /// result in a SparseSortedList, and widens scale with the group's minimum and maximum. The
        /// whole input is consumed before returning. For int T the mean goes through
        /// Convert.ChangeType, which rounds halves to even, so 2.5 becomes 2.
        /// </summary>
        public static IEnumerable<KeyValuePair<int, T>> CombineQuantNucs<T>(IEnumerable<IEnumerable<KeyValuePair<int, T>>> quantNucLanes, NormScale scale, bool asMax)
        {
            var type = typeof(T);
            var sample = new SparseSortedList<T>();

            foreach (var kvp in CombineQuantNucs(quantNucLanes))
            {
                var min = kvp.Value.Min();
                var max = kvp.Value.Max();
                var val = asMax ? max : (T)Convert.ChangeType(kvp.Value.Average(v => Convert.ToDouble(v)), type);

                sample[kvp.Key] = val;

                scale.Update(Convert.ToSingle(min));
                scale.Update(Convert.ToSingle(max));
            }

            return sample;
        }

        // low res: one sample (a bar) per nuc - merge nearby samples
        // high res: a bar in the center of every nuc, from its sample value to zero, plus lines between samples
        public static void PaintPeaks(Graphics g,
                                      Rectangle sr,
                                      IEnumerable<KeyValuePair<int, float>> bins,
                                      Interval nucWindow,
                                      NormScale scale,
                                      int peakWidth,
                                      Color barColor)
        {
            if (scale.IsEmpty)
            {
                return;
            }

            float scaleMin = scale.Min;
            float scaleSpan = scale.FullScale;

            int viewportNuc = nucWindow.Length;

            int right = sr.Left;
            int width = sr.Width;
            int height = sr.Height;

            // halfWidth is peakWidth positions expressed in pixels of height. peakWidth 50, height
            // 400 and a 10,000-position window give 2, which selects the wide mode below. A
            // zero-length nucWindow throws here.
            int halfWidth = (int)((long)peakWidth * height / viewportNuc);

            double barHue, barSat, barBri;
            barColor.ToHSL(out barHue, out barSat, out barBri);
            float barAlpha = barColor.A / 255f;
            // Lightness runs from 1 (white) at scale.Min to the bar colour's own lightness at the
            // top of the range, clamped on both sides. With lightness 0.4, a top value gives 1 -
            // 0.6 = 0.4.
            double barFactor = 1 - barBri;

            if (halfWidth < 2)
            {
                // render high resolution mode: bars are too narrow
                foreach (var kvp in bins)
                {
                    double b = 1 - Math.Min(1, Math.Max(0, (kvp.Value - scaleMin) * barFactor / scaleSpan));
                    // This mode paints fully opaque one-pixel rows at each bin's y, ignoring the
                    // bar colour's alpha.
                    var bc = GraphUtil.FromHSLA(barHue, barSat, b, 1);
                    int yPix = kvp.Key;

                    using (var br = new SolidBrush(bc))
                    {
                        g.FillRectangle(br, sr.Left, yPix, width, 1);
                    }
                }
            }
            else
            {
                // render low resolution mode: bars are wide
                bool isFirstBar = true;
                int prevBarPix = -1;
                Color prevColor = Color.Transparent;

                foreach (var kvp in bins)
                {
                    int yPix = kvp.Key;
                    double b = 1 - Math.Min(1, Math.Max(0, (kvp.Value - scaleMin) * barFactor / scaleSpan));
                    var bc = GraphUtil.FromHSLA(barHue, barSat, b, barAlpha);

                    if (isFirstBar)
                    {
                        // fill with nothing for the first half width
                        FillBar(g, right, width, yPix - halfWidth, yPix, Color.Transparent, bc);

                        isFirstBar = false;
                    }
                    else if (yPix - prevBarPix + 1 > halfWidth * 2)
                    {
                        // fill bar from last bin to the right half width
                        FillBar(g, right, width, prevBarPix + 1, prevBarPix + halfWidth, prevColor, Color.Transparent);
                        // fill bar from the left half width to this bin
                        FillBar(g, right, width, yPix - halfWidth, yPix, Color.Transparent, bc);
                    }
                    else
                    {
                        // Closer bins are joined by one gradient from the previous colour to this
                        // one. A key not above the previous one leaves an empty range, and FillBar
                        // draws nothing for it.
                        FillBar(g, right, width, prevBarPix + 1, yPix, prevColor, bc);
                    }

                    prevBarPix = yPix;
                    prevColor = bc;
                }

                // flush last bin
                FillBar(g, right, width, prevBarPix + 1, prevBarPix + halfWidth, prevColor, Color.Transparent);
            }
        }

        private static void FillBar(Graphics g, int x0, int w, int from, int to, Color fromColor, Color toColor)
        {
            // Fills rows from through to inclusive, in a w-wide column at x0. A range with no rows
            // draws nothing, and a single row is filled solid with toColor.
            int h = to - from + 1;

            if (h < 1)
            {
                return;
            }

            var rect = new Rectangle(x0, from, w, h);

            if (h == 1)
            {
                using (var br = new SolidBrush(toColor))
                {
                    g.FillRectangle(br, rect);
                }
            }
            else
            {
                // The gradient is laid over a rectangle 5 pixels taller at each end than the
                // filled one, so the first and last filled rows are close to fromColor and toColor
                // but not exactly on them.
                using (var br = new LinearGradientBrush(new Rectangle(x0, from - 5, w, h + 10), fromColor, toColor, LinearGradientMode.Vertical))
                {
                    g.FillRectangle(br, rect);
                }

                // Bars taller than 1000 rows also get a solid toColor band of 40 rows centred on
                // to, which reaches 20 rows past the gradient.
                if (h > 1000)
                {
                    using (var br = new SolidBrush(toColor))
                    {
                        g.FillRectangle(br, x0, to - 20, w, 40);
                    }
                }
            }
        }

        public static void PaintInterpolatedBitmap(Bitmap bmp,
                                                   IEnumerable<KeyValuePair<int, float>> scores,
                                                   int mapLength,
                                                   NormScale scale,
                                                   int peakWidth,
                                                   Color? backColor = null,
                                                   Color? foreColor = null)
        {
            var bc = backColor ?? Color.White;
            var fc = foreColor ?? Color.Navy;
            int width = bmp.Width;
            int height = bmp.Height;
            // Using the bitmap height as the bin count makes each bin index a pixel row. Only each
            // row's maximum is kept, and the sort gives PaintPeaks the ascending rows its wide
            // mode needs.
            var bins = BuildHeatMap(scores, p => p.Key, null, p => p.Value, null, mapLength, bmp.Height)
                .OrderBy(kvp => kvp.Key)
                .Select(kvp => new KeyValuePair<int, float>(kvp.Key, kvp.Value.Max))
                .ToList();

            using (var graph = Graphics.FromImage(bmp))
            {
                graph.Clear(bc);
                // The window 0..mapLength lets PaintPeaks convert peakWidth positions to rows
                // against the whole map.
                PaintPeaks(graph, new Rectangle(0, 0, width, height), bins, new Interval(0, mapLength), scale, peakWidth, fc);
            }
        }
    }
}
