/*
 * Holds per-pixel SNP counts at a position for blue, red, gray and green. Total adds the four
 * shorts as ints, so their sum cannot overflow.
 */
namespace Garvanor.Tiles.Snp
{
    public struct SnpPixelColor
    {
        public readonly int Pos;
        public readonly short Blues;
        public readonly short Reds;
        public readonly short Grays;
        public readonly short Greens;

        public int Total { get { return Blues + Reds + Greens + Grays; } }

        public SnpPixelColor(int pos, short blues, short reds, short grays, short greens)
        {
            Pos = pos;
            Blues = blues;
            Reds = reds;
            Grays = grays;
            Greens = greens;
        }
    }
}
