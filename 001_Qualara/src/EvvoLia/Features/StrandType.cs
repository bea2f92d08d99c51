/*
 * Strand of a feature: positive, negative, not stranded or unknown.
 */
namespace EvvoLia.Features
{
    public enum StrandType
    {
        Positive, Negative, NotStranded, Unknown
    }
}
