/*
 * Holds per-bin counts for the plus and minus strands, together with the bin width they share.
 */
using System.Collections.Generic;

namespace NorveRel.Plate
{
    public class AnnotHistogram
    {
        public int BinSize { get; set; }
        public IDictionary<int, int> HistogramPlus { get; set; }
        public IDictionary<int, int> HistogramMinus { get; set; }

        /// <summary>
        /// Counts bins, not hits, across both strands; a null dictionary counts as zero.
        /// </summary>
        public int Count
        {
            get
            {
                var retval = 0;
                if (HistogramPlus != null)
                    retval += HistogramPlus.Count;
                if (HistogramMinus != null)
                    retval += HistogramMinus.Count;
                return retval;
            }
        }

        public AnnotHistogram()
        {
        }
    }
}
