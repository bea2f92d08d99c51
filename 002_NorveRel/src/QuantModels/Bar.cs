/*
 * Two immutable value types describe a bar in pixel space by its start, width (span) and height
 * (size). The ExtractBars and GetBars methods build Bar values; FatBar also carries a magnitude
 * and the first and last nucleotide it covers.
 */
using Qualara.Common.Axis;

namespace NorveRel.QuantModels
{
    public struct Bar : IBar
    {
        private readonly int start;
        private readonly int span;
        private readonly int size;

        public int Start { get { return start; } }

        public int Span { get { return span; } }

        public int Size { get { return size; } }

        /// <summary>
        /// The third argument is stored as Size. No range check is made, so zero or negative spans
        /// and heights pass through unchanged.
        /// </summary>
        public Bar(int start, int span, int height)
        {
            this.start = start;
            this.span = span;
            this.size = height;
        }

        public override string ToString()
        {
            // The printed range is inclusive: Start 10, Span 3 and Size 5 print "10..12: 5".
            return $"{Start}..{Start + Span - 1}: {Size}";
        }
    }

    public struct FatBar : IBar
    {
        private readonly int start;
        private readonly int span;
        private readonly int size;

        public readonly double Magnitude;
        public readonly int StartNuc;
        public readonly int EndNuc;


        public int Start { get { return start; } }

        public int Span { get { return span; } }

        public int Size { get { return size; } }

        public FatBar(int start, int span, int height,
                      double magnitude,
                      int startNuc,
                      int endNuc)
        {
            this.start = start;
            this.span = span;
            this.size = height;

            // Only int.MinValue is changed, raised by one, which keeps Size in the range where
            // negation and Math.Abs do not overflow.
            if (this.size == int.MinValue)
            {
                ++this.size;
            }

            this.Magnitude = magnitude;
            this.StartNuc = startNuc;
            this.EndNuc = endNuc;
        }
    }
}
