/*
 * Holds one chromosome's lane models and computes on demand a mean and sample standard deviation
 * of expression for each transcript across all lanes. ExprChromsModel collects these chromosome
 * models by NumId.
 */
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Statistics;
using NorveRel.CommonModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Expression
{
  /// <summary>
  /// One expression chrom models with all lanes.
  /// </summary>
  public class ExprChromModel : NgsBaseChromModel
  {
    public IList<IExprChromLaneModel> LaneModels { get; private set; }

    public ClusterSelectionModel ClusterSelectionModel { get; private set; }

    public IDictionary<NumId, Qualara.Statistics.MeanStdPair<float>> AnnotMeanStd { get; private set; }

    // if sole is used for changing lane models
    public readonly object SyncRoot = new object();

    /// <summary>
    /// Creates chrom model having list of lanes.
    /// </summary>
    /// <param name="genomeDnaId">chrom map id</param>
    /// <param name="clusterSelectionModel">cluster models for lanes</param>
    public ExprChromModel(NumId genomeDnaId, ClusterSelectionModel clusterSelectionModel) : base(genomeDnaId)
    {
      LaneModels = new List<IExprChromLaneModel>();
      AnnotMeanStd = null;
      ClusterSelectionModel = clusterSelectionModel;
    }

    public void FillMeanStd()
    {
      // The result is computed once: after the first call, AnnotMeanStd is kept even if lanes
      // change later.
      if (AnnotMeanStd != null)
        return;

      AnnotMeanStd = new QualaraDictionary<NumId, MeanStdPair<float>>();
      var dict = new QualaraDictionary<NumId, List<float>>();

      // Pools the values for each TranscriptId across every lane before any statistics are taken.
      foreach (var point in LaneModels.SelectMany(m => m.GeneExpression))
        dict[point.TranscriptId].Add(point.ExpressionValue);

      foreach (var kvp in dict)
      {
        var values = kvp.Value;
        var mean = values.Average();
        var n = values.Select(point => point - mean).Select(diff => diff * diff).Sum();
        // Divides by count minus one for a sample deviation, but by 1 for a single value so it
        // yields 0 instead of dividing by zero. For example, values 1 and 3 give mean 2 and a
        // deviation of about 1.414.
        var k = Math.Max(1, values.Count - 1);
        var stdDev = (float)Math.Sqrt(n / k);

        AnnotMeanStd[kvp.Key] = new MeanStdPair<float>(mean, stdDev);
      }
    }
  }

  public class ExprChromsModel
  {
    public readonly IDictionary<NumId, ExprChromModel> Chroms;

    public ExprChromsModel()
    {
      // Created once and the field is readonly, but the entries themselves can still be added or
      // replaced.
      Chroms = new QualaraDictionary<NumId, ExprChromModel>();
    }
  }
}
