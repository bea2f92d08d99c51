/*
 * Letter code for sequences: standard codes or IUPAC codes.
 */
namespace NorveRel.SnpModels
{
    public enum SequenceCode
    {
        Standard,
        Iupac
    };
}
