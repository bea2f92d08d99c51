/*
 * Turns two streams of quantitative rectangles, one for positive and one for negative values, into
 * screen geometry for a plot. GetBars walks both streams by start nucleotide, maps each rectangle
 * to pixels through NucOffset and the inherited PixPerUnit, and keeps one pending bar per sign
 * that is extended, trimmed, swapped or flushed as overlapping input arrives, yielding FatBar
 * values. GetXY consumes those bars and emits DoublePoint segments tracing peaks, trapezoid
 * plateaus and baseline returns, folding runs of narrow adjacent bars when skips is positive.
 * DisplayRegion, NucOffset and the height scale are read during enumeration, so they must be set
 * before iterating.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Qualara.Common;
using Qualara.Common.Axis;
using System.Linq;

namespace NorveRel.QuantModels
{
    /// <summary>
    /// Data structure to average data with a min pixel threshold for magnitude and vet segments
    /// </summary>
    public class RangedQuantData : PlotImpl {

        private const double EPSILON = 0.000001;   // this should be so small that we care that is not equal, so we can remove all values that are zero
        private const int EXTRA_EDGE = 10;  // used to get values out of region to detect misaligning
        private const int SMALL_EXTRA_EDGE = 2;     // used for short region

        #region Constructors
        /// <summary>
        /// Both constructors only hand the span, pixels per unit and minimum magnitude in pixels to
        /// the base class; DisplayRegion and NucOffset still have to be set before drawing.
        /// </summary>
        public RangedQuantData(IntervalD modelSpan, double pixPerUnit, long minMagnitudePix) :
            base(modelSpan, pixPerUnit, minMagnitudePix) {
        }
        public RangedQuantData(Interval modelSpan, double pixPerUnit, long minMagnitudePix) :
            base(modelSpan, pixPerUnit, minMagnitudePix) {
        }
        #endregion

        #region public properties
        /// <summary>
        /// Visible range in pixels; its Left seeds the loop's end coordinate and its Right, widened
        /// by any flanking, stops the bar loop.
        /// </summary>
        public Interval DisplayRegion { get; set; }
        /// <summary>
        /// Nucleotide shown at pixel 0: nucleotide n maps to pixel (int)((n - NucOffset) *
        /// PixPerUnit), so with NucOffset 1000 and PixPerUnit 2.5 nucleotide 1010 lands on pixel
        /// 25.
        /// </summary>
        public double NucOffset { get; set; }
        private double heightScale = 1.0; // for scaling the height, it's meant to be used for averaged views

        #endregion

        /// <summary>
        /// The scale multiplies every signed value into a bar's integer size in GetBars; because it
        /// is read while enumerating, a change mid-enumeration affects only later bars.
        /// </summary>
        public void SetHeightScale(double scale) { heightScale = scale; }

        #region private static functions

        /// <summary>
        /// Inverse of the pixel mapping: pixel -10 with PixPerUnit 2 and offset 1000 gives -5 +
        /// 1000 = 995; the cast truncates toward zero.
        /// </summary>
        private static int ScreenToNuc(int pix, double localNucOffSet, double pixPerNuc) {
            return (int)(pix / pixPerNuc + localNucOffSet);
        }

        /// <summary>
        /// Exchanges two variables in place; values that are already equal are left as they are,
        /// which gives the same result as swapping them.
        /// </summary>
        public static void Swap<T>(ref T n1, ref T n2) {
            if (n1.Equals(n2)) return;
            T t = n1;
            n1 = n2;
            n2 = t;
        }

        #endregion

        #region	Public Routines
        /// <summary>
        /// Merges bars that are too thin or less than four pixels difference apart. (opposing magnitudes too)
        /// </summary>
        public IEnumerable<IBar> GetBars(IEnumerable<IQuantRectangle> dataPos, IEnumerable<IQuantRectangle> dataNeg, bool bMerge = false, bool bGetValueOutOfRegion = false) {
            // Count() enumerates the inputs here and GetEnumerator enumerates them again below, so
            // both sequences must yield the same items each time.
            if ((dataPos == null || dataPos.Count() < 1) && (dataNeg == null || dataNeg.Count() < 1)) {
                yield break;
            }
            int endCoord = DisplayRegion.Left;
            int lastPosBarSpan = 0;
            int lastNegBarSpan = 0;
            // The lastReturned values remember the bar last yielded from the main loop so an
            // identical start, span and size is not yielded twice in a row; the opposite-sign and
            // final flushes do not update them.
            int lastReturnedBarSpan = 0;

            int lastPosBarStart = 0;
            int lastNegBarStart = 0;
            int lastReturnedBarStart = 0;

            // Sizes are scaled integer heights and magnitudes are the signed raw values; the
            // negative side stores both negated.
            int lastPosBarSize = 0;
            int lastNegBarSize = 0;
            int lastReturnedBarSize = 0;

            double lastPosBarMagnitude = 0.0;
            double lastNegBarMagnitude = 0.0;

            int lastPosBarStartNuc = 0;
            int lastNegBarStartNuc = 0;

            int lastPosBarEndNuc = 0;
            int lastNegBarEndNuc = 0;

            double lastBarMagnitude = 0.0;
            int lastBarStartNuc = 0;
            int lastBarEndNuc = 0;

            bool bPositive = true;
            IQuantRectangle nextBar;

            // because in mirror view without short reads, it fails to meet the golden tests.
            // so add some more flanking.
            int regionFlanking = 0;
            // Flanking pixels let bars just outside the view take part in merging: 10 on each side
            // for regions wider than 20 pixels, otherwise 2.
            if (bGetValueOutOfRegion) {
                regionFlanking =(DisplayRegion.Right-DisplayRegion.Left+1)>20 ? EXTRA_EDGE: SMALL_EXTRA_EDGE;
            }
            int regionLeft = DisplayRegion.Left - regionFlanking;
            int regionRight = DisplayRegion.Right + regionFlanking;
            // First nucleotide of the flanked region; rectangles ending before it or before
            // NucOffset are skipped below without being drawn.
            int localNuc = ScreenToNuc(regionLeft, NucOffset, PixPerUnit);

            IEnumerator<IQuantRectangle> iterPos = null;
            IEnumerator<IQuantRectangle> iterNeg = null;

            // Advances the negative stream to its first rectangle ending inside the view; if the
            // stream runs out, the enumerator becomes null so the loop treats that side as
            // finished.
            if (dataNeg != null) {
                iterNeg = dataNeg.GetEnumerator();
                if (iterNeg.MoveNext()) {
                    nextBar = iterNeg.Current;
                    while (nextBar.EndNuc < localNuc || nextBar.EndNuc < NucOffset) {
                        if (!iterNeg.MoveNext()) {
                            iterNeg = null;
                            break;
                        }
                        nextBar = iterNeg.Current;
                    }
                }
            }

            // Same skip-ahead for the positive stream.
            if (dataPos != null) {
                iterPos = dataPos.GetEnumerator();
                if (iterPos.MoveNext()) {
                    nextBar = iterPos.Current;
                    while (nextBar.EndNuc < localNuc || nextBar.EndNuc < NucOffset) {
                        if (!iterPos.MoveNext()) {
                            iterPos = null;
                            break;
                        }
                        nextBar = iterPos.Current;
                    }
                }
            }

            // need next bar while there is data and we are still inside the region
            while ((iterPos?.Current != null || iterNeg?.Current != null) && (endCoord < regionRight)) {
                // first positive test
                if (iterPos?.Current == null) {
                    bPositive = false;// there are no more positive, must be negative
                } else if (iterNeg?.Current == null) {
                    bPositive = true; // there are no more negative, must be positive
                } else {
                    // The streams are merged by head StartNuc, so bars come out in start order
                    // only if each stream is already sorted; ties go to the negative side.
                    bPositive = (iterPos.Current.StartNuc < iterNeg.Current.StartNuc); // deduce smaller
                }

                // The lastBar values are a working copy of the chosen side's pending bar; they
                // reach that side only through the store steps below, so a continue leaves the
                // pending bar unchanged.
                int lastBarSpan;
                int lastBarStart;
                int lastBarSize;
                double signedValue;

                int startNuc;
                int endNuc;
                int startCoord;
                if (bPositive) {
                    // positive
                    nextBar = iterPos.Current;
                    // The enumerator is advanced before the bar is handled, so a continue below
                    // never sees the same rectangle again.
                    if (!iterPos.MoveNext()) {
                        iterPos = null;
                    }
                    signedValue=nextBar.Value;
                    lastBarSpan = lastPosBarSpan;
                    lastBarStart = lastPosBarStart;
                    lastBarSize = lastPosBarSize;
                    lastBarMagnitude = lastPosBarMagnitude;
                    lastBarStartNuc = lastPosBarStartNuc;
                    lastBarEndNuc = lastPosBarEndNuc;

                    startNuc = nextBar.StartNuc;
                    endNuc = nextBar.EndNuc;
                    // A rectangle ending before NucOffset would end at a negative pixel, so it is
                    // dropped.
                    if (endNuc < NucOffset) { continue; }
                    startCoord = (int)((startNuc - NucOffset) * PixPerUnit);
                    endCoord = (int)((endNuc - NucOffset) * PixPerUnit);

                    // Once the new positive bar starts at or past the last pixel of the pending
                    // negative bar, that negative bar is yielded if its negated magnitude exceeds
                    // EPSILON and then cleared.
                    if (lastNegBarSpan > 0 && startCoord >= lastNegBarStart + lastNegBarSpan - 1) {
                        // return
                        if (-lastNegBarMagnitude > EPSILON) {
                            yield return new FatBar(lastNegBarStart, lastNegBarSpan, lastNegBarSize, lastNegBarMagnitude, lastNegBarStartNuc, lastNegBarEndNuc);
                        }
                        // turn off
                        lastNegBarStart = 0;
                        lastNegBarSpan = 0;
                        lastNegBarSize = 0;
                        lastNegBarMagnitude = 0.0;
                        lastNegBarStartNuc = 0;
                        lastNegBarEndNuc = 0;
                    }
                } else {
                    // negative
                    nextBar = iterNeg.Current;
                    if (!iterNeg.MoveNext()) {
                        iterNeg = null;
                    }
                    // Values from the negative stream are negated here, so a positive Value there
                    // becomes a negative size and magnitude from this point on.
                    signedValue = -nextBar.Value;
                    lastBarSpan = lastNegBarSpan;
                    lastBarStart = lastNegBarStart;
                    lastBarSize = lastNegBarSize;
                    lastBarMagnitude = lastNegBarMagnitude;
                    lastBarStartNuc = lastNegBarStartNuc;
                    lastBarEndNuc = lastNegBarEndNuc;

                    startNuc = nextBar.StartNuc;
                    endNuc = nextBar.EndNuc;
                    if (endNuc < NucOffset) { continue; }
                    startCoord = (int)((startNuc - NucOffset) * PixPerUnit);
                    endCoord = (int)((endNuc - NucOffset) * PixPerUnit);

                    // Mirror of the flush above: a pending positive bar is yielded once the
                    // negative bar starts at or past its last pixel, provided its magnitude
                    // exceeds EPSILON.
                    if (lastPosBarSpan > 0 && startCoord >= lastPosBarStart + lastPosBarSpan - 1) {
                        // return

                        if (lastPosBarMagnitude > EPSILON) {
                            yield return new FatBar(lastPosBarStart, lastPosBarSpan, lastPosBarSize, lastPosBarMagnitude, lastPosBarStartNuc, lastPosBarEndNuc);
                        }

                        // turn off
                        lastPosBarStart = 0;
                        lastPosBarSpan = 0;
                        lastPosBarSize = 0;
                        lastPosBarMagnitude = 0.0;
                        lastPosBarStartNuc = 0;
                        lastPosBarEndNuc = 0;
                    }
                }
                double dSize = signedValue * heightScale;
                // Only overflow above int.MaxValue is clamped; a value of 3.5 with height scale
                // 2.0 gives size 7.
                int size = (dSize < int.MaxValue) ? (int)dSize : int.MaxValue;
                // Adjacent bars merge only when bMerge is set and their integer sizes match
                // exactly; otherwise the overlap rules below decide.
                bool bSameSize = (bMerge && size == lastBarSize);
                double value = signedValue;
                // we can only merge if new and old bar are contiguous (most importantly nuc, value don't matter in deciding kerning)
                if (lastBarSpan <= 0 || ((startCoord <= lastBarStart + lastBarSpan) && bSameSize)) {
                    // extend
                    if (lastBarSpan > 0) {
                        // The merged bar keeps the pending start and grows to whichever end lies
                        // further right: pending pixels 10..14 and a same-size bar at 15..19 give
                        // startCoord 10, endCoord 19 and span 10.
                        startCoord = lastBarStart;
                        startNuc = lastBarStartNuc;
                        if (endCoord < lastBarStart + lastBarSpan - 1) {
                            endCoord = lastBarStart + lastBarSpan - 1;
                            endNuc = lastBarEndNuc;
                        }
                    }
                    int span = endCoord - startCoord + 1;
                    // If the merge changed neither start nor span, the stored pending bar is
                    // already correct; otherwise the larger absolute value with its size wins and
                    // is stored on the side being processed.
                    if (lastBarStart != startCoord || lastBarSpan != span) {
                        if (Math.Abs(signedValue) <= Math.Abs(lastBarMagnitude)) {
                            value = lastBarMagnitude;
                            size = lastBarSize;
                        }
                        // store
                        if (bPositive) {
                            lastPosBarStart = startCoord;
                            lastPosBarSpan = (endCoord - startCoord + 1);
                            lastPosBarSize = size;
                            lastPosBarMagnitude = value;
                            lastPosBarStartNuc = startNuc;
                            lastPosBarEndNuc = endNuc;
                        } else {
                            lastNegBarStart = startCoord;
                            lastNegBarSpan = (endCoord - startCoord + 1);
                            lastNegBarSize = size;
                            lastNegBarMagnitude = value;
                            lastNegBarStartNuc = startNuc;
                            lastNegBarEndNuc = endNuc;
                        }
                    }
                } else {
                    // new
                    bool bOutputLast = true;
                    // With matching sizes this branch is reached only across a gap of at least one
                    // pixel, so the pending bar is simply output and replaced.
                    if (!bSameSize) {
                        // The new bar covers exactly the pending pixels: the larger absolute value
                        // survives with the pending start nucleotide, and the pending bar is not
                        // output because the merged one replaces it.
                        if (startCoord == lastBarStart && endCoord == (lastBarStart + lastBarSpan - 1)) {
                            // subsume
                            if (Math.Abs(signedValue) <= Math.Abs(lastBarMagnitude)) {
                                value = lastBarMagnitude;
                                size = lastBarSize;
                            }
                            startNuc = lastBarStartNuc;
                            bOutputLast = false;
                        } else if (startCoord <= (lastBarStart + lastBarSpan - 1)) {
                            // overlap
                            if (Math.Abs(signedValue) > Math.Abs(lastBarMagnitude)) {
                                // new wins
                                if (endCoord >= (lastBarStart + lastBarSpan - 1)) {
                                    // trim back
                                    int span = (startCoord - lastBarStart + 1);
                                    // The old bar is cut to end at the new bar's first pixel and
                                    // is output below; for pending 10..29 and new 20..35 its span
                                    // becomes 11, so both bars share pixel 20.
                                    lastBarSpan = span;
                                    lastBarEndNuc = startNuc;
                                } else {
                                    // sandwich
                                    Swap(ref lastBarStart, ref startCoord);
                                    int t = lastBarSpan;
                                    lastBarSpan = endCoord - lastBarStart + 1;
                                    endCoord = t + startCoord - 1;
                                    Swap(ref lastBarSize, ref size);
                                    Swap(ref lastBarMagnitude, ref value);
                                    Swap(ref lastBarStartNuc, ref startNuc);
                                    Swap(ref lastBarEndNuc, ref endNuc);
                                }
                            } else {
                                // old wins
                                if (endCoord <= (lastBarStart + lastBarSpan - 1)) {
                                    // The larger old bar already covers the new one, so the new
                                    // bar is dropped and the pending bar stays as stored; if the
                                    // new bar runs past it, its start moves to the pending bar's
                                    // last pixel and end nucleotide.
                                    continue;
                                }
                                // trim forward
                                startCoord = (lastBarStart + lastBarSpan - 1);
                                startNuc = lastBarEndNuc;
                            }
                        }
                    }
                    // on output
                    if (bOutputLast == true && lastBarSpan > 0 && Math.Abs(lastBarMagnitude) > EPSILON) {
                        // while output
                        if (lastBarStart != lastReturnedBarStart || lastBarSpan != lastReturnedBarSpan || lastBarSize != lastReturnedBarSize) {
                            // A pending bar with the same start, span and size as the last one
                            // yielded here is not yielded again.
                            lastReturnedBarStart = lastBarStart;
                            lastReturnedBarSpan = lastBarSpan;
                            lastReturnedBarSize = lastBarSize;
                            yield return new FatBar(lastBarStart, lastBarSpan, lastBarSize, lastBarMagnitude, lastBarStartNuc, lastBarEndNuc);
                        }
                    }

                    // finally: store incoming
                    if (endCoord >= startCoord) {
                        // The incoming bar becomes the pending bar of its own sign; the other
                        // sign's pending bar is untouched.
                        if (bPositive) {
                            lastPosBarStart = startCoord;
                            lastPosBarSpan = (endCoord - startCoord + 1);
                            lastPosBarSize = size;
                            lastPosBarMagnitude = value;
                            lastPosBarStartNuc = startNuc;
                            lastPosBarEndNuc = endNuc;
                        } else {
                            lastNegBarStart = startCoord;
                            lastNegBarSpan = (endCoord - startCoord + 1);
                            lastNegBarSize = size;
                            lastNegBarMagnitude = value;
                            lastNegBarStartNuc = startNuc;
                            lastNegBarEndNuc = endNuc;
                        }
                    } else {
                        // A bar whose end pixel lies before its start leaves no pending bar on
                        // this side.
                        if (bPositive) {
                            lastPosBarStart = 0;
                            lastPosBarSpan = 0;
                            lastPosBarSize = 0;
                            lastPosBarMagnitude = 0.0;
                            lastPosBarStartNuc = 0;
                            lastPosBarEndNuc = 0;
                        } else {
                            lastNegBarStart = 0;
                            lastNegBarSpan = 0;
                            lastNegBarSize = 0;
                            lastNegBarMagnitude = 0.0;
                            lastNegBarStartNuc = 0;
                            lastNegBarEndNuc = 0;
                        }
                    }
                }
            }
            // exit from loop
            if (lastPosBarSpan > 0 && lastPosBarMagnitude > EPSILON) {
                // After the loop, each side's pending bar is flushed only when its magnitude lies
                // beyond EPSILON in that side's sign, without checking the last yielded bar.
                yield return new FatBar(lastPosBarStart, lastPosBarSpan, lastPosBarSize, lastPosBarMagnitude, lastPosBarStartNuc, lastPosBarEndNuc);
            }
            if (lastNegBarSpan > 0 && -lastNegBarMagnitude > EPSILON) {
                yield return new FatBar(lastNegBarStart, lastNegBarSpan, lastNegBarSize, lastNegBarMagnitude, lastNegBarStartNuc, lastNegBarEndNuc);
            }
        }

        /// <summary>
        /// Converts GetBars output into line segments, each DoublePoint holding the previous point,
        /// the current point and the bar it belongs to. VirtualPoint marks added baseline points;
        /// skips above zero folds runs of one-pixel bars into one peak and also turns off GetBars'
        /// flanking.
        /// </summary>
        public IEnumerable<DoublePoint> GetXY(IEnumerable<IQuantRectangle> dataPos, IEnumerable<IQuantRectangle> dataNeg, bool bMerge, int skips) {
            if ((dataPos == null || dataPos.Count() < 1) && (dataNeg == null || dataNeg.Count() < 1)) {
                yield break;
            }
            // The X value lies far to the left and is replaced by the first bar's start at
            // baseline before any point is emitted.
            Point prevPoint = new Point(-int.MaxValue, 0);
            // Placeholder previous bar covering pixel 0 with size -1, so gaps for the first bar
            // are measured from pixel 0.
            FatBar prevBar = new FatBar(0, 1, -1, 0.0, 0, 0);
            int lastSlopeWidth = 0;
            // Half-width of a trapezoid's slope in pixels: PixPerUnit 2.4 rounds to 2 and gives 6,
            // PixPerUnit at or below 1 gives 3, and above 3 it is fixed at 2.
            int pixelForTrapezoid = ((PixPerUnit > 1) ? ((int)(PixPerUnit + 0.5)) * 3 : 3);
            if (PixPerUnit > 3) {
                pixelForTrapezoid = 2;
            }
            bool bSkippingOn = false;
            // Starting above skips makes the first bar take the reset path below, so it is never
            // folded.
            int skipping = skips + 1;
            int maxHeightForSkipping = 0;
            // Tracks whether the last emitted point is already on the baseline, so no second drop
            // to zero is emitted.
            bool bTrailingZero = false;
            bool firstPoint = true;

            // The cast holds because GetBars yields only FatBar values.
            foreach (IBar bar2 in GetBars(dataPos, dataNeg, bMerge, skips==0)) {
                FatBar bar = (FatBar)bar2;
                // trim
                if (bar.Start > DisplayRegion.Right + EXTRA_EDGE) {
                    // The first bar starting more than EXTRA_EDGE pixels past the right edge ends
                    // the drawing; breaking out also stops the GetBars iterator.
                    break;
                }
                if (firstPoint) {
                    // once
                    prevPoint = new Point(bar.Start, 0);
                }
                // Peak of folded bars, used for this bar's height when it is larger than the bar's
                // own size.
                int savedPeak = 0;
                // skipping
                if (skipping < skips && bar.Span <= 1 && bar.Start >= 0 && ((bar.Start - prevPoint.X) <= 1)) {
                    // Runs of one-pixel bars within one pixel of the last emitted point are
                    // folded: the run's first bar is drawn and switches folding on, and later ones
                    // only raise the tracked peak until skips of them are folded. With skips 3, A
                    // is drawn, B, C and D are folded, and E ends the run and may inherit their
                    // peak.
                    if (bSkippingOn) { // need to combine (it's an elipse)
                        if (Math.Abs(bar.Size) > Math.Abs(maxHeightForSkipping)) {
                            maxHeightForSkipping = bar.Size;
                        }
                        skipping++;
                        continue;
                    } else {
                        bSkippingOn = true;
                    }
                } else {
                    // Ending a run carries the folded peak into this bar only if it is larger in
                    // absolute value; the counter restarts at 0, so a later run can fold again.
                    if (bSkippingOn && skipping > 0 && Math.Abs(maxHeightForSkipping) > Math.Abs(bar.Size)) {
                        savedPeak = maxHeightForSkipping;
                    }
                    maxHeightForSkipping = 0;
                    skipping = 0;
                    bSkippingOn = false;
                }
                // Examine distance and span of this guy to decide about trapezoid
                bool bSparsed = false;
                bool bOverlapped = false;
                // Gap in pixels between this bar's start and the previous bar's last pixel; a
                // negative value means they overlap.
                int distBars = bar.Start - (prevBar.Start + prevBar.Span - 1);
                if (!firstPoint && distBars < 0) {
                    // this guy is overlapped by the last one
                    bOverlapped = true;
                }
                int halfHorizontalSpan;
                bool bTrapezoid;
                // Wide bars are drawn as trapezoids with slopes of pixelForTrapezoid pixels;
                // narrower ones peak at their middle and become trapezoids only when the gap
                // before them exceeds their span. With pixelForTrapezoid 3, a bar of span 10 has
                // plateau points at Start+3 and Start+6.
                if (bar.Span > (pixelForTrapezoid * 2)) {
                    bTrapezoid = true;
                    halfHorizontalSpan = pixelForTrapezoid;
                } else {
                    if (distBars > bar.Span) {
                        bTrapezoid = true;
                        bSparsed = true;
                    } else {
                        bTrapezoid = false;
                    }
                    // Span 1 gives a half width of 1 and span 5 gives 2; zero is raised to 1 so
                    // the peak stays right of the start.
                    halfHorizontalSpan = bar.Span <= 1 ? bar.Span : (bar.Span >> 1);
                    if (halfHorizontalSpan <= 0) {
                        halfHorizontalSpan = 1;
                    }
                }
                // A wide bar separated from the previous bar by a gap is also marked sparse, so
                // the line returns to baseline between them.
                if (bTrapezoid && (prevBar.Span > 0 || firstPoint) && !bSparsed && ((prevBar.Start + prevBar.Span - 1) < bar.Start)) {
                    // get ready to draw trapezoid, check if we need to intersperse
                    bSparsed = true;
                }
                // If this peak would fall left of the last point, or the previous bar reaches past
                // this start, the line first drops straight to zero at the last point's X.
                if (!firstPoint) {
                    // stinky drawing, likely due to PixPerUnit approaching 1.0
                    if ((bar.Start + halfHorizontalSpan < prevPoint.X) || ((prevBar.Start + prevBar.Span - 1) > bar.Start)) {
                        // hmm, some kind of overlap or intrabar stupidity
                        bOverlapped = true;
                        yield return new DoublePoint {
                            PrePoint = prevPoint,
                            CurPoint = new Point(prevPoint.X, 0),
                            Sparsed = false,
                            Overlapped = true,
                            VirtualPoint = true,
                            CurBar = prevBar
                        };
                        bTrailingZero = true;
                    }
                }
                // Between separated or overlapping bars the line passes through the baseline: for
                // a gap, a lead-out point one slope width after the last point unless the line is
                // already at zero, then in both cases a zero point at this bar's start.
                if (bOverlapped || bSparsed) {
                    // lie a little
                    if (bSparsed && !bTrailingZero) {
                        // lead in
                        yield return new DoublePoint {
                            PrePoint = prevPoint,
                            CurPoint = new Point(prevPoint.X + lastSlopeWidth, 0),
                            Sparsed = bSparsed,
                            Overlapped = bOverlapped,
                            VirtualPoint = true,
                            CurBar = prevBar
                        };
                    }
                    yield return new DoublePoint {
                        PrePoint = prevPoint,
                        CurPoint = new Point(bar.Start, 0),
                        Sparsed = bSparsed,
                        Overlapped = bOverlapped,
                        VirtualPoint = true,
                        CurBar = bar
                    };
                }
                // Height is the bar's size or the folded peak, whichever is larger in absolute
                // value.
                int barMagnitude = ((Math.Abs(bar.Size) > Math.Abs(savedPeak)) ? bar.Size : savedPeak);
                Point curPoint = new Point(bar.Start + halfHorizontalSpan, barMagnitude);
                yield return new DoublePoint {
                    PrePoint = prevPoint,
                    CurPoint = curPoint,
                    Sparsed = bSparsed,
                    Overlapped = bOverlapped,
                    VirtualPoint = false,
                    CurBar = bar
                };
                // The peak becomes the start of the next segment, and the line is no longer at
                // zero.
                prevPoint = curPoint;
                bTrailingZero = false;
                prevBar = bar;
                // trapezoid
                lastSlopeWidth = halfHorizontalSpan;
                // Second plateau point at the bar's end minus the slope width, using the bar's own
                // size without any folded peak; it is skipped when it would neither move right nor
                // change height, so no duplicate point is emitted.
                if (bTrapezoid) {
                    curPoint = new Point(bar.Start + bar.Span - 1 - halfHorizontalSpan, bar.Size);
                    if (curPoint.X > prevPoint.X || (curPoint.X == prevPoint.X && curPoint.Y != prevPoint.Y)) {
                        yield return new DoublePoint {
                            PrePoint = prevPoint,
                            CurPoint = curPoint,
                            Sparsed = bSparsed,
                            Overlapped = bOverlapped,
                            VirtualPoint = false,
                            CurBar = bar
                        };
                        prevPoint = curPoint;
                        bTrailingZero = false;
                        prevBar = bar;
                    }
                }
                if (firstPoint) {
                    firstPoint = false;
                }
            }
            // After the last bar, the line is brought down to zero one slope width past the last
            // point, unless nothing was drawn, the line already ends at zero or the last point has
            // reached the right edge.
            if (!firstPoint && !bTrailingZero && (prevPoint.X < DisplayRegion.Right)) {
                // so line goes to the end
                yield return new DoublePoint {
                    PrePoint = prevPoint,
                    CurPoint = new Point(prevPoint.X + lastSlopeWidth, 0),
                    Sparsed = true,
                    Overlapped = false,
                    VirtualPoint = true,
                    CurBar = prevBar
                };
            }
        }
        #endregion
    }
}
