/*
 * Accumulates linked HSP nodes into one chain with growing cDNA and genomic spans and a score, and
 * orders chains by that score. The score is taken from the first node added, which AttachToChain
 * makes the head of the best path, so it carries the whole path's accumulated score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace Qualara.Blast
{
  public class HspChain<T> : IComparable<HspChain<T>>, IComparable where T : IExonHsp
  {
    public Interval CdnaSpan = new Interval();
    public Interval GdnaSpan = new Interval();
    public double? Score;
    public IList<HspNode<T>> NodeList = new List<HspNode<T>>();
    public string Name;

    public void Add(HspNode<T> node)
    {
      NodeList.Add(node);
      CdnaSpan.GrowOri(node.CdnaSpan);
      GdnaSpan.GrowOri(node.GdnaSpan);
      if (Score == null)
      {
        Score = node.CalculatedScore;
      }
    }

    public bool IntersectQ(HspChain<T> other)
    {
      return GdnaSpan.Touches(other.GdnaSpan);
    }

    public bool IntersectS(HspChain<T> other)
    {
      return CdnaSpan.Touches(other.CdnaSpan);
    }

    public double CdnaCoverage(int cdnaLength)
    {
      var level = new LevelDistributorForSorted();

      foreach (var hsp in NodeList)
      {
        level.PlaceInterval(new IntervalD(hsp.CdnaSpan), true);
      }
      // Coverage sums the lengths of the clusters the level distributor forms from the node cDNA
      // spans, then divides by cdnaLength.
      return level.SavedClusters.Sum(clust => clust.Length) / cdnaLength;
    }

    public int CompareTo(HspChain<T> other)
    {
      // A chain with no score compares equal to anything.
      return Score == null ? 0 : Score.Value.CompareTo(other.Score);
    }

    public override string ToString()
    {
      return NodeList.Count + "  " + GdnaSpan + "  " + CdnaSpan;
    }

    public int CompareTo(object obj)
    {
      if (obj is HspChain<T> other)
      {
        return Score == null ? 0 : Score.Value.CompareTo(other.Score);
      }
      throw new Exception("Cannot compare HspChain to object");
    }
  }
}
