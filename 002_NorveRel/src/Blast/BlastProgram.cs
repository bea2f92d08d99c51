/*
 * Enumerates four BLAST programs, which differ by query and database sequence type.
 */
namespace NorveRel.Blast {
    public enum BlastProgram {
        BlastP,
        BlastX,
        BlastN,
        TBlastN
    }
}
