/*
 * Pairs a position with a boolean Colors array that is held by reference.
 */
namespace Garvanor.Tiles.Snp
{
    public struct SnpPixelStrip
    {
        public readonly bool[] Colors;
        public readonly int Pos;

        public SnpPixelStrip(bool[] colors, int pos)
        {
            Colors = colors;
            Pos = pos;
        }
    }
}
