/*
 * Groups the scale, nucleotide ranges, clipping, orientation and quality flags needed to draw one
 * map view.
 */
using Qualara.Common;

namespace Garvanor.Tracks.Bed
{
    /// <summary>
    /// As a struct, every assignment copies all fields, so changing a copy leaves the caller's
    /// value unchanged.
    /// </summary>
    public struct MapRenderInfo
    {
        public double PixPerNuc;
        public Interval NucRange;
        public Interval VisibleNucRange;
        public Interval ClipRegion;
        public double BaseOffset;
        public int MapMinCoord;
        public double ChromosomeScale;
        public Interval Selection;
        public int DrawWidth;
        public int Mid;
        public bool IsVertical;
        public bool IsInverted;
        public bool IsDrawingInHighQuality;
        public bool DynamicallyScale;
    }
}
