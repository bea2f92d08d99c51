/*
 * Holds the request and the result for each background GC bitmap render task. The request names
 * the owning track, the nucleotide range, the target pixel height and whether it covers the whole
 * map. The result pairs the rendered bitmap with the nucleotide range it actually covers. Value
 * equality on the request lets the track compare a new visible-range request with the previous one
 * and skip an identical render.
 */
using System; 
using System.Drawing;

using Qualara.Common;
using static NorveRel.Sequence.GcHistogram;

namespace Garvanor.Elements.Tracks
{
    public partial class GcTrack
    {
        /// <summary>
        /// A task's argument object. The task queue also matches it by ParentTrack and IsWholeMap
        /// when it cancels pending renders.
        /// </summary>
        private class RenderGcBitmapArgs : IEquatable<RenderGcBitmapArgs>
        {
            public readonly Track  ParentTrack;
            /// <summary>
            /// This is the requested range. The generated bitmap can cover a wider, step-rounded
            /// range, which is returned in the result.
            /// </summary>
            public readonly Interval NucRange; 
            public readonly int PixelHeight; 
            /// <summary>
            /// Chooses which stored bitmap the result replaces, and whether a null result marks GC
            /// content as unavailable. Non-destructive queue clearing leaves these tasks alone.
            /// </summary>
            public readonly bool IsWholeMap;

            public RenderGcBitmapArgs(Track parentTrack, Interval nucRange, int pixelHeight, bool isWholeMap = false)
            {
                ParentTrack = parentTrack; 
                NucRange = nucRange;
                PixelHeight = pixelHeight;
                IsWholeMap = isWholeMap;
            }

            /// <summary>
            /// IsWholeMap takes no part in equality. A whole-map request and a visible-range
            /// request with the same track, range and height therefore compare equal, and
            /// GetHashCode agrees with this.
            /// </summary>
            public bool Equals(RenderGcBitmapArgs other)
            {
                return Equals(ParentTrack, other.ParentTrack) &&  
                       Equals(NucRange, other.NucRange) && 
                       PixelHeight == other.PixelHeight;
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                return ReferenceEquals(this, obj) || obj is RenderGcBitmapArgs && Equals((RenderGcBitmapArgs) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Uses the usual multiply-by-397 and XOR combination. The unchecked block lets
                    // overflow wrap instead of throwing in a checked build.
                    var hashCode = ParentTrack != null ? ParentTrack.GetHashCode() : 0;
                    hashCode = (hashCode * 397) ^ (NucRange != null ? NucRange.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ PixelHeight;
                    return hashCode;
                }
            }
        }
        
        private class RenderGcBitmapResult : IEquatable<RenderGcBitmapResult>
        {
            /// <summary>
            /// The caller takes this bitmap over. The track stores it as its visible-range or
            /// whole-map bitmap and flips it to the current orientation.
            /// </summary>
            public readonly Bitmap Bitmap;
            /// <summary>
            /// The range covered by the bitmap rows, from the fragment start through start + step *
            /// count - 1. The renderer maps screen rows back to coordinates against this range.
            /// </summary>
            public readonly Interval NucRange;
             
            public RenderGcBitmapResult(Bitmap bitmap, Interval nucRange) 
            {
                Bitmap = bitmap;
                NucRange = nucRange;
            }
            
            public bool Equals(RenderGcBitmapResult other) 
            {
                return Equals(Bitmap, other.Bitmap) &&
                       Equals(NucRange, other.NucRange);
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                return ReferenceEquals(this, obj) || obj is RenderGcBitmapResult && Equals((RenderGcBitmapResult) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    return ((Bitmap != null ? Bitmap.GetHashCode() : 0) * 397) ^ (NucRange != null ? NucRange.GetHashCode() : 0);
                }
            }
        }
    }
}
