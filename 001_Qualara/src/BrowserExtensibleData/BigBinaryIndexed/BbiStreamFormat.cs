
/*
 * Byte-sized kind of big binary indexed stream: BigBed or BigWig, with Unknown as the zero
 * default.
 */
namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
    public enum BbiStreamFormat : byte
    {
        Unknown, BigBed, BigWig
    }
}
