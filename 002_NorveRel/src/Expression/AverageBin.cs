/*
 * Accumulates a running sum and count of float values for one transcript and reports their mean as
 * the feature's expression. Bins can be merged by adding their sums and counts.
 */
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using System;

namespace NorveRel.Expression
{
  public class AverageBin : IExpressionFeature
  {

    public float Sum { get; set; }
    public int Count { get; set; }

    public NumId TranscriptId { get; private set; }

    public float Mean
    {
      get
      {
        // An empty bin gives NaN. Adding 2 and 4 gives Sum 6, Count 2 and Mean 3.
        if (Count != 0)
          return Sum / Count;
        else
          return Single.NaN;
      }
    }

    public AverageBin()
    {
      Sum = 0.0f;
      Count = 0;
      TranscriptId = NumId.INVALID_ID;
    }

    public AverageBin(NumId transcriptId)
      : this()
    {
      TranscriptId = transcriptId;
    }

    public void Add(float value)
    {
      Sum += value;
      Count++;
    }
    /// <summary>
    /// Merging pools the raw totals, so every value is weighted equally rather than averaging the
    /// two means.
    /// </summary>
    public void Add(AverageBin bin)
    {
      Sum += bin.Sum;
      Count += bin.Count;
    }

    public NumId FeatureId
    {
      get
      {
        return TranscriptId;
      }
      set
      {
        TranscriptId = value;
      }
    }
    public string FeatureName
    {
      get
      {
        return TranscriptId.ToString();
      }
    }
    public float Expression
    {
      get
      {
        return Mean;
      }
    }
  }
}
