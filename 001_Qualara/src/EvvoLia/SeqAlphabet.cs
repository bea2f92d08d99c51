/*
 * Sequence alphabets coded as the characters 'n', 'r' and 'p', with Unknown as zero.
 */
namespace EvvoLia
{
    public enum SeqAlphabet : int
    {
        DNA = 'n',
        RNA = 'r',
        Protein = 'p',
        Unknown = 0
    }
}
