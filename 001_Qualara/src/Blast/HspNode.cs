/*
 * Scores and links individual HSPs into the best collinear path. Callers add forward candidates
 * with AddNextNode after CanLink accepts them. CalculatedScore then recursively adds the best
 * candidate, after a log distance penalty and a per-chained-node bonus, to the node's own HSP
 * score, caching both the result and the chosen successor. AttachToChain follows those successors,
 * marking each node Used, and Reset clears links and caches for the next round.
 */
using System;
using System.Collections.Generic;

namespace Qualara.Blast
{
  public class HspNode<T> where T : IExonHsp
  {
    public readonly T Hsp;
    public int? BestScore { get; private set; }
    public bool Used { get; set; }
    public int NumberOfChainedNodes { get; set; }

    private HspNode<T> bestNext;
    private IList<HspNode<T>> candidateNodes { get; set; }
    public byte CodonSize = 0;

    private const short OVERLAP = 180; // same as old BLAT
    public const int HSPNODE_BADSCORE = -1000000;
    private const int HSPNODE_INITSCORE = -10;

    private const short DENWIN = 5;
    private const short DIST_TO_SCORE = 30;
    public const int TOOFAR = 2500000;
    public const byte SUBJ_HSP_GAP = 10;

    private const byte PERFECTMATCH_PRIZE = 2;
    private const byte POSITIVE_MATCH_PRIZE = 1;

    private const int BONUS_FOR_MANY_HSPS = 30;
    private const int LOG_MULTIPLIER_FOR_DISTANCE_PENALTY = 10;
    private double? _score = null;

    public int GdnaSpanCenter => Hsp.GdnaSpan.Center;
    public int GdnaSpanSize => Hsp.GdnaSpan.Length;
    public int CdnaSpanSize => Hsp.CdnaSpan.Length;
    public int CdnaSpanCenter => Hsp.CdnaSpan.Center;

    public Common.Interval CdnaSpan => Hsp.CdnaSpan;

    public Common.Interval GdnaSpan => Hsp.GdnaSpan;

    public HspNode(T hsp)
    {
      Hsp = hsp;
      BestScore = null;
      candidateNodes = new List<HspNode<T>>();
    }

    /// <summary>
    /// Counts plus-density in a five-character window centred on matchI, clipped to the string: '+'
    /// adds 1, any other non-space character adds 2, and a space adds nothing.
    /// </summary>
    private short CalcDensity(string match, int matchI)
    {
      var len = match.Length;
      short plusDensity = 0;
      for (var j = matchI - DENWIN / 2; j < (matchI + DENWIN / 2) + 1; j++)
      {
        if (j < 0)
        {
          continue;
        }
        if (j >= len)
        {
          break;
        }
        if (match[j] == '+')
        {
          plusDensity += 1;
        }
        else
        {
          if (match[j] != ' ')
          {
            plusDensity += 2;
          }
        }
      }
      return plusDensity;
    }

    public bool Intersect(HspNode<T> next)
    {
      if (!Collinear(next))
      {
        return false;
      }

      var center1 = CdnaSpanCenter;
      var center2 = GdnaSpanCenter;
      var center3 = next.CdnaSpanCenter;
      var center4 = next.GdnaSpanCenter;
      // Centers must advance consistently on both sequences: with both spans forward, a node
      // earlier on the cDNA but later on the genome crosses and counts as intersecting; with one
      // side reversed, the genomic order is expected to flip.
      if (CdnaSpan.IsDir)
      {
        if (GdnaSpan.IsDir)
        {
          if (center1 < center3)
          {
            if (center2 > center4)
            {
              return true;
            }
          }
          else if (center2 < center4)
          {
            return true;
          }
        }
        else
        {
          if (center1 < center3)
          {
            if (center2 < center4)
            {
              return true;
            }
          }
          else if (center2 > center4)
          {
            return true;
          }
        }
      }
      else if (GdnaSpan.IsDir)
      {
        if (center1 < center3)
        {
          if (center2 < center4)
          {
            return true;
          }
        }
        else if (center2 > center4)
        {
          return true;
        }
      }
      else
      {
        throw new NotImplementedException("Did not expect transcript/protein HSP and genome to be in reverse strand at the same time");
      }

      var maxOverlap = OVERLAP;
      // The allowed overlap is the smaller of 180 and half the shorter span, e.g. genomic lengths
      // 100 and 300 allow 50, so a 60-base overlap counts as intersecting.
      var gDnaMaxOverlap = Math.Min(maxOverlap, Math.Min(GdnaSpanSize, next.GdnaSpanSize) / 2);
      if (GdnaSpan.GetOverlap(next.GdnaSpan) > gDnaMaxOverlap)
      {
        return true;
      }
      var cDnaMaxOverlap = Math.Min(maxOverlap, Math.Min(CdnaSpanSize, next.CdnaSpanSize) / 2);
      if (CdnaSpan.GetOverlap(next.CdnaSpan) > cDnaMaxOverlap)
      {
        return true;
      }

      // Catches spans whose centers sit closer than their average length minus 180, even when the
      // direct overlap checks passed.
      return Math.Abs(center2 - center4) < (GdnaSpanSize + next.GdnaSpanSize) / 2 - maxOverlap
        || Math.Abs(center1 - center3) < (CdnaSpanSize + next.CdnaSpanSize) / 2 - maxOverlap;
    }

    public bool Collinear(HspNode<T> other)
    {
      return Hsp.GdnaSpan.Ori == other.Hsp.GdnaSpan.Ori && Hsp.CdnaSpan.Ori == other.Hsp.CdnaSpan.Ori;
    }

    public bool NotFar(HspNode<T> other)
    {
      // Two nodes count as near when their genomic centers are less than their average length plus
      // 2,500,000 apart.
      return Math.Abs(GdnaSpanCenter - other.GdnaSpanCenter) < (GdnaSpanSize + other.GdnaSpanSize) / 2 + TOOFAR;
    }

    public bool CanLink(HspNode<T> other)
    {
      if (Used == true || other.Used == true)
      {
        return false;
      }

      if (!Collinear(other))
      {
        return false;
      }

      if (Intersect(other))
      {
        return false;
      }

      if (NotFar(other))
      {
        return true;
      }
      return false;
    }

    public double? CalculatedScore
    {
      get
      {
        if (Used)
        {
          return null;
        }
        // The score stays cached until AddNextNode or Reset clears it; Used nodes give null, so
        // they are never picked again.
        if (_score != null)
        {
          return _score;
        }
        HspNode<T> bestnode = null;
        _score = Hsp.HspScore;
        double? bestnext = null;
        for (var i = candidateNodes.Count - 1; i >= 0; i--)
        {
          var nextNode = candidateNodes[i];
          var jumpPenalty = PenaltyForDistance(nextNode);
          // A candidate is only taken when its score minus the distance penalty, plus 30 per node
          // already chained behind it, stays positive; the highest such value is added to this
          // node's own HSP score.
          var multipleBonus = nextNode.NumberOfChainedNodes * BONUS_FOR_MANY_HSPS;
          var score = nextNode.CalculatedScore - jumpPenalty;
          var calciVal = score + multipleBonus;
          if (calciVal > 0)
          {
            if (bestnext == null || calciVal > bestnext)
            {
              bestnext = calciVal;
              bestnode = nextNode;
            }
          }
        }
        if (bestnext != null)
        {
          _score = _score + bestnext;
          bestNext = bestnode;
          NumberOfChainedNodes = bestnode.NumberOfChainedNodes + 1;
        }
        return _score;
      }
    }

    public void AddNextNode(HspNode<T> next)
    {
      candidateNodes.Add(next);
      _score = null;
      bestNext = null;
    }

    private int PenaltyForDistance(HspNode<T> bestnode)
      {
        // The cast applies to the logarithm before the multiply, e.g. a distance of 1000 gives ln
        // 6.9, truncated to 6, for a penalty of 60.
        return (int) Math.Log(
                       Math.Abs(bestnode.GdnaSpanCenter - GdnaSpanCenter))
                     * LOG_MULTIPLIER_FOR_DISTANCE_PENALTY;
      }

    public void AttachToChain(HspChain<T> chain)
    {
      // The node is added before being marked Used because the chain reads CalculatedScore from
      // its first node, and a Used node would return null.
      chain.Add(this);
      Used = true;
      if (bestNext != null)
      {
        bestNext.AttachToChain(chain);
      }
    }

    public void Reset()
    {
      bestNext = null;
      BestScore = null;
      _score = null;
      candidateNodes.Clear();
      NumberOfChainedNodes = 0;
    }

    public override string ToString()
    {
      return string.Format("Score:{0} NextScore:{1} {2} {3} ChainedNodes:{4}",
                           Hsp.HspScore, CalculatedScore, GdnaSpan, CdnaSpan, NumberOfChainedNodes);
    }
  }
}
