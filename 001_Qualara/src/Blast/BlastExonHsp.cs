/*
 * Adapts BLAST hits to the exon-chaining interfaces, so the chaining code can ask for the cDNA and
 * genomic sides without knowing which one was the BLAST query. BlastExonHsp maps a single HSP's
 * query and subject intervals by the CdnaIs flag. BlastExonHspSet picks the cDNA name and length
 * the same way and passes the HSP list through unchanged.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Qualara.Blast
{
  /// <summary>
  /// Use as leaf element in ExonChain to hold individual Hsp data
  /// </summary>
  public class BlastExonHsp : IExonHsp
  {
    private readonly BlastHsp hsp;
    private readonly CdnaIs cdnaIs;

    public BlastExonHsp([NotNull] BlastHsp hsp, CdnaIs cdnaIs)
    {
      this.hsp = hsp;
      this.cdnaIs = cdnaIs;
    }

    /// <summary>
    /// AS_QUERY means the cDNA was the query, so the genomic side is the subject; any other CdnaIs
    /// value swaps the two sides.
    /// </summary>
    public Common.Interval CdnaSpan => cdnaIs == CdnaIs.AS_QUERY ? hsp.Query : hsp.Subj;

    public Common.Interval GdnaSpan => cdnaIs == CdnaIs.AS_QUERY ? hsp.Subj : hsp.Query;

    public double HspScore => hsp.Score;
    public double HspComplexity => hsp.Complexity;
    public double HspIdentityPct => hsp.IdentityPct;
    public int HspConsensusLength => hsp.ConsensusLength;
  }

  public class BlastExonHspSet : IExonHspSet<BlastHsp>
  {
    public string CdnaName { get; private set; }
    public int CdnaSeqLength { get; private set; }
    public IList<BlastHsp> Hsps { get; private set; }

    public BlastExonHspSet([NotNull] BlastHspSet set, CdnaIs cdnaIs)
    {
      if (cdnaIs == CdnaIs.AS_QUERY)
      {
        CdnaName = set.ParentBlast.QueryName;
        CdnaSeqLength = set.ParentBlast.QuerySize;
      }
      else
      {
        CdnaName = set.Name;
        CdnaSeqLength = set.SubjLength;
      }
      Hsps = set.HspList;
    }
  }
}
