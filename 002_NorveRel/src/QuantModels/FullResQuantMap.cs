/*
 * Keeps a reference to a nucleotide coverage collection and turns it into pixel/value pairs at
 * draw time, with one nucleotide per bin. Populate only stores the collection, and Clear drops it;
 * while none is held, Sample yields nothing. Sample reads the collection for the dirty pixel
 * region each time it is enumerated. When one pixel covers several nucleotides, it keeps the value
 * the comparer ranks highest. GetBars passes those samples to QuantUtils.ExtractBars.
 */
using System.Collections.Generic;
using Qualara.Common;
using NorveRel.SnpModels;

namespace NorveRel.QuantModels {
    /// <summary>
    /// Quantitative map that samples the coverage directly at single nucleotide resolution
    /// </summary>
    public class FullResQuantMap : QuantMapBase, IQuantMap {
        /// <summary>
        /// Null until Populate runs and again after Clear. The collection is read lazily by each
        /// enumeration of Sample.
        /// </summary>
        private INucQuantCollection coverage;

        public int BinSizeNucs {
            get { return 1; }
        }

        public FullResQuantMap() : this( null ) {
        }

        public FullResQuantMap( IComparer<double> valueComparer ) : base( valueComparer ) {
            coverage = null;
        }

        public void Populate( INucQuantCollection newCoverage, Interval spanNucs ) {
            coverage = newCoverage;
        }

        public IEnumerable<KeyValuePair<int, double>> Sample( double pixPerNuc, Interval dirtyRegionPix, double nucOffset ) {
            if( coverage == null ) {
                yield break;
            }
            // Pixel edges map to nucleotides as pix / pixPerNuc + nucOffset, truncated. Example:
            // pixPerNuc 2, offset 100, left pixel 10 gives nucleotide 105.
            int nucLeft = (int)( dirtyRegionPix.Left / pixPerNuc + nucOffset );
            int nucRight = (int)( dirtyRegionPix.Right / pixPerNuc + nucOffset );
            int pixRight = dirtyRegionPix.Right;
            double value;
            // Zoomed in, each nucleotide spans one or more pixels, so the loop walks nucleotides
            // and yields one sample per nucleotide that has data. Zoomed out, the loop walks
            // pixels instead.
            if( pixPerNuc >= 1d ) {
                for( int nuc = nucLeft; nuc <= nucRight; nuc++ ) {
                    if( coverage.TryGetValue<double>( nuc, out value ) ) {
                        // The nucleotide's left pixel. The loop stops once that pixel passes the
                        // right edge of the dirty region.
                        int pix = (int)( ( nuc - nucOffset ) * pixPerNuc );
                        if( pix > pixRight ) {
                            break;
                        }
                        yield return new KeyValuePair<int, double>( pix, value );
                    }
                }
            } else {
                // Each pixel covers nucleotides from its own left edge up to, but not including,
                // the next pixel's left edge. Example: pixPerNuc 0.25, offset 0, pixel 3 covers
                // nucleotides 12 to 15.
                for( int pix = dirtyRegionPix.Left; pix <= pixRight; pix++ ) {
                    double maxValue = double.NaN;
                    bool found = false;
                    int nucStart = (int)( pix / pixPerNuc + nucOffset );
                    int nucEnd = (int)( ( pix + 1 ) / pixPerNuc + nucOffset );
                    for( int nuc = nucStart; nuc < nucEnd; nuc++ ) {
                        if( coverage.TryGetValue<double>( nuc, out value ) ) {
                            // The first value found is taken whatever it is. After that, only a
                            // value the comparer ranks strictly higher replaces it.
                            if( !found || ValueComparer.Compare( value, maxValue ) > 0 ) {
                                maxValue = value;
                            }
                            found = true;
                        }
                    }
                    // Pixels whose nucleotides have no data yield nothing, so gaps stay gaps.
                    if( found ) {
                        yield return new KeyValuePair<int, double>( pix, maxValue );
                    }
                }
            }
        }

        public void Clear() {
            coverage = null;
        }

        public IEnumerable<Bar> GetBars( double pixPerNuc, Interval dirtyRegionPix, double nucOffset, double minSample, double maxSample, int maxHeightPixels ) {
            return QuantUtils.ExtractBars( Sample( pixPerNuc, dirtyRegionPix, nucOffset ), dirtyRegionPix, pixPerNuc, minSample, maxSample, maxHeightPixels );
        }
    }
}
