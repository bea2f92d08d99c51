/*
 * Read-only cDNA and gDNA spans of one exon hit, with its Hsp score, complexity, identity
 * percentage and consensus length.
 */
using Qualara.Common;

namespace Qualara.Blast
{
    public interface IExonHsp
    {
        Interval CdnaSpan { get; }
        Interval GdnaSpan { get; }

        double HspScore { get; }

        double HspComplexity { get; }

        double HspIdentityPct { get; }

        int HspConsensusLength { get; }
    }
}
