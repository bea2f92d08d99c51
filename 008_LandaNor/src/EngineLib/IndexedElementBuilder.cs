using System;

namespace LandaNor.EngineLib
{
  public abstract partial class IndexedElementBuilder<TE, TM, TC>
  {
    /// <summary>
    /// The intervals are in order of their left ends. The top index is that of the last interval
    /// that starts before the top edge, so an item reaching into view from above is not cut off;
    /// it is the first interval when none starts before the edge.
    /// </summary>
    private void FindTopIndex(TC topModelCoord)
    {
      int lo = 0;
      int hi = intervals.Count;
      // First interval whose left end is at or past the top edge.
      while (lo < hi)
      {
        int mid = lo + (hi - lo) / 2;
        if (intervals[mid].Left.CompareTo(topModelCoord) < 0)
          lo = mid + 1;
        else
          hi = mid;
      }
      topIndex = Math.Max(0, lo - 1);
    }
  }
}
