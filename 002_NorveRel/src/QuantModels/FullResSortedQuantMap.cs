/*
 * Holds one sparse sorted list of nucleotide positions and values, and turns the part of it that
 * falls in a pixel window into screen data: Sample yields pixel/value pairs and GetBars yields
 * runs of equal-height bars. Populate and Clear replace the single coverage reference that the
 * other methods read. While it is null, Sample and GetBars yield nothing. Sample and both bar
 * builders first call SetViewport on that shared list and then enumerate its viewport, so the
 * viewport set by the last call stays on the list. GetBars picks a builder by zoom: GetBarsFlat at
 * one or more pixels per nucleotide, GetBarsDirect below that.
 */
using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.Axis;
using NorveRel.SnpModels;

namespace NorveRel.QuantModels
{
    public class FullResSortedQuantMap<T> : QuantMapBase, IQuantMap
    {
        private ISparseSortedList coverage;

        /// <summary>
        /// Fixed at 1 because the list is read per nucleotide position and never grouped into bins
        /// here.
        /// </summary>
        public int BinSizeNucs { get { return 1; } }

        public FullResSortedQuantMap(IComparer<double> valueComparer) : base(valueComparer)
        {
            coverage = null;
        }

        public FullResSortedQuantMap() : this(null)
        {
        }

        public void Populate(INucQuantCollection newCoverage, Interval spanNucs)
        {
            // Only RawCoverage is kept and spanNucs is not read. The cast throws
            // InvalidCastException if RawCoverage is an object that is not an ISparseSortedList.
            coverage = (ISparseSortedList)newCoverage.RawCoverage;
        }

        public void Populate(ISparseSortedList list)
        {
            coverage = list;
        }

        // samples are sorted by pixel value
        public IEnumerable<KeyValuePair<int, double>> Sample(double pixPerNuc, Interval dirtyRegionPix, double nucOffset)
        {
            if (coverage != null)
            {
                // The viewport starts at the truncated offset and spans as many nucleotides as the
                // window is wide. Offset 100.5, a 50-pixel region and 2 pixels per nucleotide give
                // nucleotides 100 to 125.
                int startNuc = (int)nucOffset;
                int endNuc = (int)(nucOffset + dirtyRegionPix.Length / pixPerNuc);
                coverage.SetViewport(startNuc, endNuc);
                int xMaxPix = dirtyRegionPix.Right;

                if (pixPerNuc >= 1)
                {
                    // one pixel per nuc or higher resolution: nuc = pix/pixPerNuc + offset
                    // one or more samples per pixel
                    foreach (var p in coverage.GetPairsInViewport<T>())
                    {
                        // Pixels here are relative to the window's left edge, because pixLeft is
                        // not added as it is in GetBars. A nucleotide equal to the offset maps to
                        // pixel 0.
                        int xPix = (int)((p.Key - nucOffset) * pixPerNuc);
                        // Stopping at the first pair past the right edge relies on the viewport
                        // pairs arriving in ascending position.
                        if (xPix > xMaxPix)
                        {
                            break;
                        }
                        yield return new KeyValuePair<int, double>(xPix, Convert.ToDouble(p.Value));
                    }
                }
                else
                {
                    // many nucs per pixel: xPix = (nuc - offset) / pixPerNuc
                    // need to combine multiple nucs per pixel
                    bool hadValue = false;
                    double maxmag = double.NaN;
                    int currBin = -1;

                    foreach (var p in coverage.GetPairsInViewport<T>())
                    {
                        int nuc = p.Key;
                        double mag = Convert.ToDouble(p.Value);
                        // Consecutive nucleotides that truncate to the same pixel form one group,
                        // and the group's largest value is emitted. At 0.25 pixels per nucleotide
                        // and offset 100, nucleotides 100 to 103 all fall on pixel 0.
                        int xPix = (int)((nuc - nucOffset) * pixPerNuc);

                        if (!hadValue)
                        {
                            maxmag = mag;
                            currBin = xPix;
                            hadValue = true;
                        }
                        else if (xPix != currBin)
                        {
                            // A change of pixel flushes the previous group before the new one
                            // starts, so each pixel is yielded once as long as positions ascend.
                            yield return new KeyValuePair<int, double>(currBin, maxmag);
                            maxmag = mag;
                            currBin = xPix;
                        }
                        else if (maxmag < mag)
                        {
                            maxmag = mag;
                        }
                    }

                    if (hadValue)
                    {
                        // No later pixel change flushes the last group, so it is emitted here. An
                        // empty viewport leaves hadValue false and yields nothing.
                        yield return new KeyValuePair<int, double>(currBin, maxmag);
                    }
                }
            }
        }

        public void Clear()
        {
            coverage = null;
        }

        // warning! do not modify the returned list
        public IEnumerable<Bar> GetBars(double pixPerNuc,
                                        Interval dirtyRegionPix,
                                        double nucOffset,
                                        double minSample,
                                        double maxSample,
                                        int maxHeightPixels)
        {
            // At one or more pixels per nucleotide each position gets its own pixels, so
            // GetBarsFlat runs. Below that, several positions share a pixel and GetBarsDirect
            // merges them.
            if (pixPerNuc >= 1)
            {
                return GetBarsFlat<T>(pixPerNuc, dirtyRegionPix, nucOffset, minSample, maxSample, maxHeightPixels);
            }

            return GetBarsDirect(pixPerNuc, dirtyRegionPix, nucOffset, minSample, maxSample, maxHeightPixels);
        }

        // warning! do not modify the returned list
        private IEnumerable<Bar> GetBarsDirect(double pixPerNuc,
                                               IInterval dirtyRegionPix,
                                               double nucOffset,
                                               double minSample,
                                               double maxSample,
                                               int maxHeightPixels)
        {
            // Like GetBarsFlat, this path tolerates a map that was never populated or was
            // cleared.
            if (coverage == null)
            {
                yield break;
            }

            // a region of consecutive pixels have the same height
            int barStartPix;
            int barEndPix;
            int height = 0;

            // Heights are the value minus minSample, scaled so that maxSample reaches
            // maxHeightPixels. A NaN range skips everything, and a range within 1e-10 of zero
            // stops before it would be divided by.
            double fullScale = maxSample - minSample;
            if (!double.IsNaN(fullScale))
            {
                if (Math.Abs(fullScale - 0) < 1e-10)
                {
                    yield break;
                }

                int startNuc = (int)nucOffset;
                int endNuc = (int)(dirtyRegionPix.Length / pixPerNuc + nucOffset);
                // Used to skip ahead: at 0.1 pixels per nucleotide each bar step covers 10
                // positions.
                double nucsPerPixel = 1.0 / pixPerNuc;

                coverage.SetViewport(startNuc, endNuc);

                int pixLeft = dirtyRegionPix.Left;
                int pixRight = dirtyRegionPix.Right;
                int nextBarNuc = startNuc;
                barStartPix = -1;
                barEndPix = -1;

                // do some preprocessing, remove stuff that's not visible, move buckets to pixels
                var maxBar = double.MinValue;
                // Values are read as double whatever T is, and minSample is subtracted before any
                // height is computed.
                foreach (var p in coverage.GetPairsInViewport<double>())
                {
                    int nuc = p.Key;
                    double mag = p.Value - minSample;

                    if (nuc >= nextBarNuc)
                    {
                        // we have a bar that spans one or more pixels
                        // get the pixel location of the nucid
                        int xPix = (int)((nuc - nucOffset) * pixPerNuc) + pixLeft;

                        if (xPix > pixRight)
                        {
                            // we are to the right of the visible region
                            break;
                        }

                        // we will consider any nucid "covered" the line from this point forward
                        nextBarNuc = (int)(nuc + Math.Max(1, nucsPerPixel));

                        // is this the first bar of this bin?
                        if (barStartPix == -1)
                        {
                            barStartPix = xPix;
                            maxBar = mag;
                            height = (int)(mag * maxHeightPixels / fullScale);
                        }
                        // start over when we have bars in non-consecutive pixels -- there will be a gap between them
                        else if (xPix - barEndPix > 1)
                        {
                            // The closed bar uses the largest value seen since it started, and a
                            // positive value that rounds to zero pixels is still drawn 1 pixel
                            // high.
                            height = (int)(maxBar * maxHeightPixels / fullScale);

                            if (height == 0 && maxBar > 0)
                            {
                                height = 1;
                            }

                            if (height > 0)
                            {
                                // Width runs from the bar's start through its last placed pixel,
                                // cut off where the new bar begins.
                                int barWidth = Math.Min(xPix - barStartPix, barEndPix - barStartPix + 1);
                                yield return new Bar(barStartPix, barWidth, height);
                            }

                            barStartPix = xPix;
                            maxBar = mag;
                            height = (int)(mag * maxHeightPixels / fullScale);
                        }
                        else // new bar is adjacent -- same height?
                        {
                            // An adjacent pixel extends the current bar only when its own height
                            // matches. Otherwise the current bar is emitted and a new one starts
                            // at this pixel.
                            int h = (int)(mag * maxHeightPixels / fullScale);

                            if (h == 0 && mag > 0)
                            {
                                h = 1;
                            }

                            if (height != h)
                            {
                                // new bar: output previous one
                                if (height > 0)
                                {
                                    int barWidth = Math.Min(xPix - barStartPix, barEndPix - barStartPix + 1);
                                    yield return new Bar(barStartPix, barWidth, height);
                                }

                                height = h;
                                barStartPix = xPix;
                                maxBar = mag;
                            }
                            else if (mag > maxBar)
                            {
                                maxBar = mag;
                            }
                        }

                        // The last placed pixel is kept here for the gap and width calculations
                        // above.
                        barEndPix = xPix;
                    }
                    else if (mag > maxBar)
                    {
                        maxBar = mag;
                    }
                }

                // The final bar is flushed only if it started inside the window and has height.
                // Its width is at least one pixel.
                if (barStartPix != -1 && barStartPix <= pixRight && height > 0)
                {
                    int width = Math.Max(1, barEndPix - barStartPix + 1);
                    yield return new Bar(barStartPix, width, height);
                }
            }
        }

        // warning! do not modify the returned list
        private IEnumerable<Bar> GetBarsFlat<T2>(double pixPerNuc,
                                                 Interval dirtyRegionPix,
                                                 double nucOffset,
                                                 double minSample,
                                                 double maxSample,
                                                 int maxHeightPixels)
        {
            // A map that was never populated or was cleared yields no bars.
            if (coverage == null)
            {
                yield break;
            }

            int startNuc = (int)nucOffset;
            int endNuc = (int)(dirtyRegionPix.Length / pixPerNuc + nucOffset);

            coverage.SetViewport(startNuc, endNuc);

            int pixLeft = dirtyRegionPix.Left;
            int pixRight = dirtyRegionPix.Right;
            int barBeginNuc = -1;
            int barBeginPix = -1;
            int barLastNuc = -1;
            int height = 0;

            // A zero or NaN range is filtered here as it is in GetBarsDirect, since height
            // comes from a division by fullScale.
            double fullScale = maxSample - minSample;
            if (double.IsNaN(fullScale) || Math.Abs(fullScale - 0) < 1e-10)
            {
                yield break;
            }

            foreach (var p in coverage.GetPairsInViewport<T2>())
            {
                int nuc = p.Key;
                // Unlike Sample, pixLeft is added here, so bars are in the window's own pixel
                // coordinates.
                int xPix = (int)((nuc - nucOffset) * pixPerNuc + pixLeft);

                if (xPix > pixRight)
                {
                    break;
                }

                // PairValueGetter converts each value to float, so this one path serves any T that
                // converts to float.
                float mag = PairValueGetter<T2>.GetFloatValue(p);
                int h = (int)((mag - minSample) * maxHeightPixels / fullScale);

                // A positive value that scales to less than one pixel is drawn 1 pixel high
                // instead of being dropped.
                if (h == 0 && mag > 0)
                {
                    h = 1;
                }

                // A bar ends when positions stop being consecutive or the height changes. At 3
                // pixels per nucleotide, positions 10 to 12 of equal height make one bar.
                if (nuc - barLastNuc > 1 || height != h)
                {
                    if (barBeginNuc != -1 && height > 0)
                    {
                        // Width is the number of covered positions times pixels per nucleotide,
                        // rounded up, but it never reaches past the new bar's start. Three
                        // positions at 3 pixels give 9.
                        int w = Math.Min(xPix - barBeginPix, (int)Math.Ceiling((barLastNuc - barBeginNuc + 1) * pixPerNuc));
                        yield return new Bar(barBeginPix, w, height);
                    }

                    barBeginNuc = nuc;
                    barBeginPix = xPix;
                }

                barLastNuc = nuc;
                height = h;
            }

            // The last bar has no later start to limit it, so it gets its full rounded-up width if
            // it starts inside the window.
            if (barBeginNuc != -1 && barBeginPix <= pixRight && height > 0)
            {
                int width = (int)Math.Ceiling((barLastNuc - barBeginNuc + 1) * pixPerNuc);
                yield return new Bar(barBeginPix, width, height);
            }
        }
    }
}
