using EvvoLia.Features;
using Qualara.Lang;
using Qualara.Lang.AbstractSyntax;
using Qualara.Lang.AbstractSyntax.Emission;
using Qualara.Lang.ConcreteSyntax;

namespace Qualara.BrowserExtensibleData
{
    /// <summary>
    /// Track kinds; since the values are implicit integers, reordering the members changes any
    /// stored numbers.
    /// </summary>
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
