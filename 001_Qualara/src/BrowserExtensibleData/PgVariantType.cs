/*
 * Variant kinds: single nucleotide change, insertion or deletion.
 */
namespace Qualara.BrowserExtensibleData
{
    public enum PgVariantType
    {
        Snp, Insertion, Deletion
    }
}
