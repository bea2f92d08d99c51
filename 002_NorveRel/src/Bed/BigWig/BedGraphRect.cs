/*
 * One run of positions, StartNuc to EndNuc, with a single value.
 */
namespace NorveRel.Bed.BigWig
{
    public class BedGraphRect
    {
        public int StartNuc;
        public int EndNuc;
        public double Value;
    }
}
