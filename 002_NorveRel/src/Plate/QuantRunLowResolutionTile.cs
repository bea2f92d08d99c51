/*
 * Low-resolution tile over a start-to-end range holding minimum and maximum values, with an
 * optional line count.
 */
using NorveRel.Bed;

namespace NorveRel.Plate
{
    public class QuantRunLowResolutionTile : BedGraphTileBase
    {
        public int? LineCount { get; set; }

        public QuantRunLowResolutionTile(int start, int end, double min, double max)
        {
            Start = start;
            End = end;
            MinValue = min;
            MaxValue = max;
        }

        public QuantRunLowResolutionTile() { }
    }
}
