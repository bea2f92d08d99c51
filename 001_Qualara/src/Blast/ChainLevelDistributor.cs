/*
 * Groups HSP chains into clusters of touching genomic spans. PlaceChain wraps each chain in a
 * TaggedInterval, then either grows the current cluster or opens a new one. Only the most recent
 * cluster is compared, so chains should arrive ordered along the genome for touching chains to
 * share a cluster.
 */
using System;
using System.Collections.Generic;
using Qualara.Common;

namespace Qualara.Blast
{
  public class ChainLevelDistributor
  {
    public IList<Cluster> Clusters = new List<Cluster>();

    private Cluster currentCluster;

    public void PlaceChain(HspChain<IExonHsp> chain)
    {
      // The tag keeps the chain itself, and the integer score falls back to the genomic length
      // when the chain has no score, e.g. a null score over 1200 bases gives 1200.
      var taggedInterval = new TaggedInterval(chain.GdnaSpan.ToOri(Common.ORI.DIR), chain, (int) (chain.Score ?? chain.GdnaSpan.Length));
      if (currentCluster == null || !currentCluster.Span.Touches(taggedInterval))
      {
        // A copy of the first interval's bounds is used as the span and then the interval is added,
        // so the span grows from its own bounds.
        currentCluster = new Cluster {Span = new Common.Interval(taggedInterval.Start, taggedInterval.End)};
        currentCluster.AddInterval(taggedInterval);
        Clusters.Add(currentCluster);
        return;
      }

      currentCluster.AddInterval(taggedInterval);
    }
  }

  public class Cluster
  {
    public Common.Interval Span;
    public IList<TaggedInterval> Intervals = new List<TaggedInterval>();

    public void AddInterval(TaggedInterval chain)
    {
      Intervals.Add(chain);
      Span.GrowOri(chain.ToOri(Common.ORI.DIR));
    }

    public void SortCluster(Func<TaggedInterval, TaggedInterval, int> sortingFunc)
    {
      Intervals.Sort((c1, c2) => sortingFunc(c1, c2));
    }
  }

  public class TaggedInterval : Common.Interval
  {
    public object Tag;
    public int Score;
    public int Rank;

    public TaggedInterval(Common.Interval iv, object tag, int score)
      : base(iv.Start, iv.End)
    {
      Tag = tag;
      Score = score;
    }
  }
}
