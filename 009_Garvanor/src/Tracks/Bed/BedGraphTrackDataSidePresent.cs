/*
 * Lists which sides of a bed-graph track hold data.
 */
namespace Garvanor.Tracks.Bed
{
    public enum BedGraphTrackDataSidePresent
    {
        NONE_SIDE_DATA = 0,
        POSITIVE_SIDE_DATA_PRESENT = 1,
        NEGATIVE_SIDE_DATA_PRESENT = 2,
        /// <summary>
        /// Value 3 is the bitwise OR of 1 and 2.
        /// </summary>
        BOTH_SIDE_DATA_PRESENT = 3
    }
}
