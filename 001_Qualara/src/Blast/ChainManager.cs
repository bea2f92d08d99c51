/*
 * Builds ranked chains of collinear HSPs for one cDNA and prunes overlapping ones. AddChains
 * splits HSPs by genomic strand, orders each group by genomic center and hands it to
 * CollectChains; AddChainsQuery orders by cDNA center instead and applies identity, complexity and
 * length cutoffs. Each round links every unused node to the later nodes it CanLink to, picks the
 * node with the best accumulated score, attaches its best path as a new chain and resets all
 * nodes. Rounds repeat until no node is chosen. Chains gather in AllChains, which the Eliminate
 * methods then thin out.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;

namespace Qualara.Blast
{
  public class ChainManager<T> where T : IExonHsp
  {
    public readonly IList<HspChain<T>> AllChains = new List<HspChain<T>>();
    public string m_QName;
    public int CdnaLength;

    // Guideline sizes chosen arbitrarily to speed up blasting
    public const int DNA_HSP_MIN_LENGTH = 11; // not inclusive
    public const int PROTEIN_HSP_MIN_LENGTH = 5; // not inclusive

    /// <summary>
    /// The whole list is re-sorted with SortRev after every insertion, so the order the Eliminate
    /// methods rely on holds after each call.
    /// </summary>
    public void Add(HspChain<T> chain)
    {
      AllChains.Add(chain);
      AllChains.SortRev();
    }

    public void Clear()
    {
      AllChains.Clear();
    }

    /// <summary>
    /// Earlier chains win: for each chain, every later chain whose genomic span touches it is
    /// removed. The inner loop runs backward so RemoveAt only shifts indices already visited.
    /// </summary>
    public void EliminateIntersections()
    {
      for (var i = 0; i < AllChains.Count; i++)
      {
        var thisChain = AllChains[i];
        for (var j = AllChains.Count - 1; j > i; j--)
        {
          var otherChain = AllChains[j];
          if (thisChain.IntersectQ(otherChain))
          {
            AllChains.RemoveAt(j);
          }
        }
      }
    }
    /// <summary>
    /// Same pruning as EliminateIntersections, but on cDNA spans.
    /// </summary>
    public void EliminateSubjIntersections()
    {
      for (var i = 0; i < AllChains.Count; i++)
      {
        var thisChain = AllChains[i];
        for (var j = AllChains.Count - 1; j > i; j--)
        {
          var otherChain = AllChains[j];
          if (thisChain.IntersectS(otherChain))
          {
            AllChains.RemoveAt(j);
          }
        }
      }
    }

    public void AddChainsQuery(IExonHspSet<T> set, double pctIdentityCutoff = 0.0, double complexityCutoff = 1.0, uint minLengthCutoff = 0)
    {
      var nodeList = new List<HspNode<T>>();
      var numHsps = set.Hsps.Count;
      var sorted = set.Hsps.OrderBy(hsp => hsp.CdnaSpan.Center).ToList();
      for (var i = 0; i < numHsps; i++)
      {
        var hsp = sorted[i];
        // A node is dropped when any one measure is below its cutoff; with the default complexity
        // cutoff of 1.0, an HSP of complexity 0.9 is skipped.
        if (hsp.HspComplexity < complexityCutoff || hsp.HspIdentityPct < pctIdentityCutoff || hsp.HspConsensusLength < minLengthCutoff)
        {
          continue;
        }
        var node = new HspNode<T>(hsp);
        nodeList.Add(node);
      }

      // Create HspChains by linking HSPs to their best combination of next HSP
      while (true)
      {
        // Rounds stop once more than ten chains are held, counting chains already in AllChains
        // before this call.
        if (AllChains.Count > 10)
        {
          break;
        }

        var chain = new HspChain<T> { Name = set.CdnaName };
        HspNode<T> bestHsp = null;
        for (var i = 0; i < nodeList.Count; i++)
        {
          var node = nodeList[i];
          if (node.Used)
          {
            continue;
          }

          // Links only point forward in the cDNA-center order, so every path follows the sorted
          // list.
          for (var j = i + 1; j < nodeList.Count; j++)
          {
            var nextNode = nodeList[j];
            if (node.CanLink(nextNode))
            {
              node.AddNextNode(nextNode);
            }
          }
        }
        // Keeps the highest non-null score; walking backward lets the lower index win ties.
        double? bestScore = null;
        for (var i = nodeList.Count - 1; i >= 0; i--)
        {
          var curHsp = nodeList[i];
          var score = curHsp.CalculatedScore;
          if (score != null && (bestScore == null || score >= bestScore))
          {
            bestHsp = curHsp;
            bestScore = score;
          }
        }

        if (bestHsp == null)
        {
          break;
        }
        bestHsp.AttachToChain(chain);
        Add(chain);
        // Reset clears candidate links and cached scores, so the next round relinks only the nodes
        // left unused.
        nodeList.ForEach(n => n.Reset());
      }
    }

    public void AddChains(IExonHspSet<T> set, double pctIdentityCutoff = 0.0, double complexityCutoff = 1.0, uint minLengthCutoff = 0)
    {
      // Forward-strand HSPs are sorted by ascending genomic center and reverse-strand ones by
      // descending center, so in both lists later nodes lie further along their strand.
      var posNodeGraph = set.Hsps.Where(h => h.GdnaSpan.IsDir)
        .OrderBy(hsp => hsp.GdnaSpan.Center)
        .Select(h => new HspNode<T>(h))
        .ToList();

      CollectChains(posNodeGraph, set.CdnaName, true);

      var negNodeGraph = set.Hsps.Where(h => !h.GdnaSpan.IsDir)
        .OrderByDescending(hsp => hsp.GdnaSpan.Center)
        .Select(h => new HspNode<T>(h))
        .ToList();
      
      CollectChains(negNodeGraph, set.CdnaName, false);
    }

    private void CollectChains(List<HspNode<T>> nodeList, string cdnaName, bool isDir)
    {
      // In the sorted list later centers only move away, so the inner loop can stop at the first
      // node beyond this window, e.g. a center of 1000 allows partners up to 2,501,000.
      var NO_NEARBY_HSP = 2500000;
   
      // Create HspChains by linking HSPs to their best combination of next HSP
      while (true)
      {
        var chain = new HspChain<T> { Name = cdnaName };
        HspNode<T> bestHsp = null;
        if (isDir)
        {
          for (var i = 0; i < nodeList.Count; i++)
          {
            var node = nodeList[i];
            var upperLimit = node.GdnaSpanCenter + NO_NEARBY_HSP;
            if (node.Used)
            {
              continue;
            }

            for (var j = i + 1; j < nodeList.Count; j++)
            {
              var nextNode = nodeList[j];
              if (nextNode.GdnaSpanCenter > upperLimit)
              {
                break;
              }

              if (node.CanLink(nextNode))
              {
                node.AddNextNode(nextNode);
              }
            }
          }
        }
        else
        {
          for (var i = 0; i < nodeList.Count; i++)
          {
            var node = nodeList[i];
            var lowerLimit = node.GdnaSpanCenter - NO_NEARBY_HSP;
            if (node.Used)
            {
              continue;
            }

            for (var j = i + 1; j < nodeList.Count; j++)
            {
              var nextNode = nodeList[j];
              if (nextNode.GdnaSpanCenter < lowerLimit)
              {
                break;
              }

              if (node.CanLink(nextNode))
              {
                node.AddNextNode(nextNode);
              }
            }
          }
        }

        double? bestScore = null;
        for (var i = nodeList.Count - 1; i >= 0; i--)
        {
          var curHsp = nodeList[i];
          var score = curHsp.CalculatedScore;
          if (bestScore != null && !(score > bestScore))
          {
            continue;
          }

          if (score != null)
          {
            bestHsp = curHsp;
          }
          bestScore = score;
        }

        if (bestHsp == null)
        {
          break;
        }
        bestHsp.AttachToChain(chain);
        Add(chain);
        nodeList.ForEach(n => n.Reset());
      }
    }
  }
}
