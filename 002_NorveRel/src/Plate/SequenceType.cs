/*
 * Kind of sequence data: protein, nucleotide, or Unknown.
 */
namespace NorveRel.Plate
{
    public enum SequenceType
    {
        Protein,
        Nucleotide,
        Unknown
    }
}
