/*
 * Describes one gapless aligned block by its start on the top and bottom sequences and a shared
 * length.
 */
namespace NorveRel.Bam
{
    public struct AlignmentMatch
    {
        public int TopStart;
        public int BottomStart;
        public int Length;

        /// <summary>
        /// Ends are inclusive: a start of 10 with length 5 gives 14.
        /// </summary>
        public int TopEnd { get {
            return TopStart + Length - 1;
        }}
        public int BottomEnd { get {
            return BottomStart + Length - 1;
        }}

        public override string ToString()
        {
            return string.Format("({0}-{1})x({2}-{3})", TopStart, TopEnd, BottomStart, BottomEnd);
        }
    }
}
