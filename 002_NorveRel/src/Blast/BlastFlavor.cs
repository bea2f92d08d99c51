/*
 * Enumerates two BLAST implementations, with explicit values 0 and 1.
 */
namespace NorveRel.Blast {
    public enum BlastFlavor {
        NcbiBlast = 0,
        WuBlast = 1
    }
}
