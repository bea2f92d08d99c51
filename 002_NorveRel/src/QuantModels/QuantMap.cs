/*
 * Reduces coverage or rectangle data to a sparse sorted list of bins, each covering BinSizeNucs
 * nucleotides. Each bin holds the value the comparer ranks highest among everything that fell into
 * it. Populate and Append only raise bins and widen SpanNucs; Clear empties both. Sample walks the
 * bins under a dirty pixel region plus a margin, merges bins that land on the same pixel, and
 * spreads each value over the pixels its bin spans. GetBars hands those samples to
 * QuantUtils.ExtractBars.
 */
using System;
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.Axis;
using NorveRel.SnpModels;
using JetBrains.Annotations;

namespace NorveRel.QuantModels {
    /// <summary>
    /// Quantitative map that keeps the winning value per bin of fixed nucleotide size
    /// </summary>
    public class QuantMap : QuantMapBase, IQuantMap {
        /// <summary>
        /// Keyed by bin index, which is the nucleotide position divided by BinSizeNucs.
        /// </summary>
        protected readonly SparseSortedList<double> bins;

        public int BinSizeNucs { get; private set; }

        public Interval SpanNucs { get; private set; }

        public QuantMap( int binSizeNucs, IComparer<double> valueComparer = null ) : base( valueComparer ) {
            BinSizeNucs = binSizeNucs;
            bins = new SparseSortedList<double>();
            SpanNucs = new Interval();
        }

        public void Populate( INucQuantCollection coverage, Interval spanNucs ) {
            double existing = 0;
            foreach( KeyValuePair<int, double> item in coverage.GetCoverage<double>( spanNucs ) ) {
                // Example: with bin size 100, nucleotide 250 falls in bin 2.
                int bin = item.Key / BinSizeNucs;
                // A bin is written when it is empty or when its current value ranks lower than the
                // new one. On a tie the existing value stays.
                if( !bins.TryGetValue( bin, out existing ) || ValueComparer.Compare( existing, item.Value ) < 0 ) {
                    bins[bin] = item.Value;
                }
            }
            SpanNucs.GrowOri( spanNucs );
        }

        public void Populate( IEnumerable<IQuantRectangle> rectangles ) {
            foreach( IQuantRectangle rect in rectangles ) {
                Append( rect );
            }
        }

        public void Append( IQuantRectangle rect ) {
            // A rectangle raises every bin it touches, inclusive at both ends. Example: start 150
            // and end 420 with bin size 100 touch bins 1 to 4.
            int firstBin = rect.StartNuc / BinSizeNucs;
            int lastBin = rect.EndNuc / BinSizeNucs;
            double existing = 0;
            for( int bin = firstBin; bin <= lastBin; bin++ ) {
                if( !bins.TryGetValue( bin, out existing ) || ValueComparer.Compare( existing, rect.Value ) < 0 ) {
                    bins[bin] = rect.Value;
                }
            }
            // The first rectangle sets the span; later ones only widen it.
            if( !SpanNucs.IsValid ) {
                SpanNucs.Set( rect.StartNuc, rect.EndNuc );
                return;
            }
            SpanNucs.Set( Math.Min( SpanNucs.Left, rect.StartNuc ), Math.Max( SpanNucs.Right, rect.EndNuc ) );
        }

        public IEnumerable<KeyValuePair<int, double>> Sample( double pixPerNuc, [NotNull] Interval dirtyRegionPix, double nucOffset ) {
            if( bins.Count <= 0 ) {
                yield break;
            }
            double pixPerBin = pixPerNuc * BinSizeNucs;
            // The region is padded by at least one pixel, or by one bin's width when that is
            // larger. This lets bins straddling the edges still be found.
            int marginPix = Math.Max( 1, (int)pixPerBin );
            int leftPix = dirtyRegionPix.Left - marginPix;
            int rightPix = dirtyRegionPix.Right + marginPix;
            int lastIndex = bins.Count - 1;
            // Both bin indexes are clamped to the last index, so ItemAt stays in range at the top
            // end.
            int leftBinIndex = Math.Min( lastIndex, bins.SafeIndexOfKey( (int)( leftPix / pixPerNuc + nucOffset ) / BinSizeNucs ) );
            int rightBinIndex = Math.Min( lastIndex, bins.SafeIndexOfKey( (int)( ( rightPix + 1 ) / pixPerNuc + nucOffset ) / BinSizeNucs ) );
            int currentPix = leftPix;
            double maxMag = double.NaN;
            for( int bin = leftBinIndex; bin <= rightBinIndex; bin++ ) {
                KeyValuePair<int, double> kvp = bins.ItemAt( bin );
                int binStartNuc = kvp.Key * BinSizeNucs;
                // The pixel where this bin starts.
                int pix = (int)( ( binStartNuc - nucOffset ) * pixPerNuc );
                if( pix > rightPix ) {
                    break;
                }
                // A bin starting right of currentPix first flushes the held value over pixels
                // currentPix to currentPix + pixPerBin - 1, covering at least one pixel. Example:
                // pixPerBin 2.5 and currentPix 10 fill pixels 10 and 11.
                if( pix > currentPix ) {
                    // Nothing is flushed before the first bin has set maxMag.
                    if( !double.IsNaN( maxMag ) && currentPix >= leftPix ) {
                        int lastPix = Math.Max( currentPix, (int)( currentPix + pixPerBin ) - 1 );
                        for( int i = currentPix; i <= lastPix; i++ ) {
                            yield return new KeyValuePair<int, double>( i, maxMag );
                        }
                    }
                    maxMag = kvp.Value;
                    currentPix = pix;
                } else if( double.IsNaN( maxMag ) || ValueComparer.Compare( kvp.Value, maxMag ) > 0 ) {
                    maxMag = kvp.Value;
                }
            }
            // The last held value is flushed only if its pixel lies inside the padded region.
            if( !double.IsNaN( maxMag ) && currentPix >= leftPix && currentPix <= rightPix ) {
                int lastPix = Math.Max( currentPix, (int)( currentPix + pixPerBin ) - 1 );
                for( int i = currentPix; i <= lastPix; i++ ) {
                    yield return new KeyValuePair<int, double>( i, maxMag );
                }
            }
        }

        /// <summary>
        /// BinSizeNucs and the comparer are kept, so the map can be repopulated at the same
        /// resolution.
        /// </summary>
        public void Clear() {
            bins.Clear();
            SpanNucs = new Interval();
        }

        public IEnumerable<Bar> GetBars( double pixPerNuc, Interval dirtyRegionPix, double nucOffset, double minSample, double maxSample, int maxHeightPixels ) {
            return QuantUtils.ExtractBars( Sample( pixPerNuc, dirtyRegionPix, nucOffset ), dirtyRegionPix, pixPerNuc, minSample, maxSample, maxHeightPixels );
        }
    }
}
