using System;
using System.Linq;
using Qualara.Blast;

namespace NorveRel.Blast
{
    /// <summary>
    /// Collects conversion methods around the work of blast.
    /// </summary>
    public static class BlastExtensions
    {
        /// <summary>
        /// Convert the type from the database to the type in the code.
        /// </summary>
        public static Qualara.Blast.Blast.BlastTypes ToBlastType(this BlastProgram bp)
        {
            switch (bp)
            {
                case BlastProgram.BlastP:
                    return Qualara.Blast.Blast.BlastTypes.BlastP;
                case BlastProgram.BlastX:
                    return Qualara.Blast.Blast.BlastTypes.BlastX;
                case BlastProgram.BlastN:
                    return Qualara.Blast.Blast.BlastTypes.BlastN;
                case BlastProgram.TBlastN:
                    return Qualara.Blast.Blast.BlastTypes.TBlastN;
                default:
                    // Unknown or new database values fall back to BlastN, so an unmapped program
                    // runs as a nucleotide search instead of failing.
                    return Qualara.Blast.Blast.BlastTypes.BlastN;
            }
        }

        /// <summary>
        /// Convert the type from the code to the type in the database.
        /// </summary>
        public static BlastProgram ToBlastProgram(this Qualara.Blast.Blast.BlastTypes bt)
        {
            switch (bt)
            {
                case Qualara.Blast.Blast.BlastTypes.BlastN:
                    return BlastProgram.BlastN;
                case Qualara.Blast.Blast.BlastTypes.BlastX:
                    return BlastProgram.BlastX;
                case Qualara.Blast.Blast.BlastTypes.TBlastN:
                    return BlastProgram.TBlastN;
                default:
                    // Unknown engine kinds, and BlastP itself, map to BlastP; this default differs
                    // from the one in ToBlastType, so an unmapped value can change kind on a round
                    // trip.
                    return BlastProgram.BlastP;
            }
        }

        /// <summary>
        /// Returns true if the blastProgram looks for nucleic subjects
        /// </summary>
        public static bool IsSubjectNuc(this BlastProgram bp)
        {
            // BlastN and TBlastN search nucleotide subjects; BlastP and BlastX give false.
            return bp == BlastProgram.BlastN || bp == BlastProgram.TBlastN;
        }

        /// <summary>
        /// Returns true if the blast program looks for nucleic query objects
        /// </summary>
        public static bool IsSequenceNuc(this BlastProgram bp)
        {
            // BlastX and BlastN take nucleotide queries, so TBlastN gives false even though its
            // subjects are nucleotide.
            return bp == BlastProgram.BlastX || bp == BlastProgram.BlastN;
        }
    }
}
