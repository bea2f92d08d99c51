/*
 * Kinds of track data as int values, starting at zero with Bam and ending with Wig.
 */
using EvvoLia.Features;

namespace Qualara.BrowserExtensibleData
{
    public enum TrackType : int
    {
        Bam,
        BedDetail,
        BedGraph,
        BigBed,
        BigWig,
        BroadPeak,
        NarrowPeak,
        Microarray,
        Vcf,
        Wig
    }
}
