/*
 * Byte-sized enum of BED variants, with Unknown as the zero default.
 */
namespace Qualara.BrowserExtensibleData
{
    public enum BedFormat : byte
    {
        Unknown, Basic, Standard, Detail, Custom
    }
}
