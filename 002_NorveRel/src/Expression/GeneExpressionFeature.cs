/*
 * Carries one transcript's expression value, its start and end positions, and a z-score. It maps
 * these onto IExpressionFeature by exposing TranscriptId as FeatureId and its text as FeatureName.
 */
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Expression
{
  public class GeneExpressionFeature : IExpressionFeature
  {
    public NumId TranscriptId { get; set; }
    /// <summary>
    /// Represents expression of the feature.
    /// </summary>
    public float ExpressionValue { get; set; }
    public int Start { get; set; }
    public int End { get; set; }
    public float ZScore { get; set; }

    /// <summary>
    /// The annotId argument becomes TranscriptId, and ZScore is not set by either constructor so it
    /// stays 0.
    /// </summary>
    public GeneExpressionFeature(NumId annotId, float expressionValue, int start, int end)
    {
      End = end;
      Start = start;
      ExpressionValue = expressionValue;
      TranscriptId = annotId;
    }

    public GeneExpressionFeature()
    {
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

    public float Expression
    {
      get
      {
        return ExpressionValue;
      }
    }

    public string FeatureName
    {
      get
      {
        return FeatureId.ToString();
      }
    }
  }
}
