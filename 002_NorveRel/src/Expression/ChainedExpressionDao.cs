/*
 * Provides the expression data access interface over a chain of DAOs. Each method wraps the same
 * call on a single IExpressionDao in a lambda and passes it to the inherited Execute. The methods
 * add no logic of their own, and results come back unchanged from whichever DAO Execute uses.
 */
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.Files;
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Expression
{
  /// <summary>
  /// Every call runs through the chained DAOs in order; which DAO answers is decided by
  /// ChainedDao.
  /// </summary>
  public class ChainedExpressionDao : ChainedDao<IExpressionDao>, IExpressionDao
  {
    public ChainedExpressionDao() : base()
    {
    }
    /// <summary>
    /// The given DAOs are passed to the base chain in argument order, while the parameterless form
    /// starts with none.
    /// </summary>
    public ChainedExpressionDao(params IExpressionDao[] daos) : base(daos)
    {
    }

    public IList<NgsMapSet> GetExpressionMapSets()
    {
      return Execute(dao => dao.GetExpressionMapSets());
    }

    public IList<NgsBaseChromModel> GetChromosomesWithExpression(NumId mapSetId, ICollection<NumId> sampleIds = null)
    {
      return Execute(dao => dao.GetChromosomesWithExpression(mapSetId, sampleIds));
    }

    public IEnumerable<GeneExpressionFeature> LoadAllExpressionForSample(NumId sampleId)
    {
      return Execute(dao => dao.LoadAllExpressionForSample(sampleId));
    }

    /// <summary>
    /// Returns the per-transcript AverageBin map from the answering DAO as is, with no merging
    /// across DAOs here.
    /// </summary>
    public IDictionary<NumId, AverageBin> GetAvgGeneExpressionForSamples(ICollection<NumId> sampleIds)
    {
      return Execute(dao => dao.GetAvgGeneExpressionForSamples(sampleIds));
    }

    public ICollection<NamedPoint> LoadExpressionPlot(ICollection<NumId> controlSampleIds, ICollection<NumId> treatmentSampleIds, ICancellableTask task = null)
    {
      return Execute(d => d.LoadExpressionPlot(controlSampleIds, treatmentSampleIds, null));
    }

    /// <summary>
    /// All arguments pass through unchanged, including the defaults of 3 dimensions and a minSigma
    /// of 2.0, and the task.
    /// </summary>
    public MdsPointsResult GetMdsPoints(IList<SampleItemInfo> samples, int? controlClusterNo, int? treatmentClusterNo, int dimensions = 3, double minSigma = 2.0, ICancellableTask task = null)
    {
      return Execute(d => d.GetMdsPoints(samples, controlClusterNo, treatmentClusterNo, dimensions, minSigma, task));
    }

    public IList<SampleItem> LoadSamples(NumId mapSetId)
    {
      return Execute(d => d.LoadSamples(mapSetId));
    }

    public IList<SampleItem> GetExpressionValues(NumId annotId)
    {
      return Execute(d => d.GetExpressionValues(annotId));
    }

    public IList<GeneExpressionFeature> LoadExpressionForSample(NumId sampleId, NumId genomeDnaId)
    {
      return Execute(d => d.LoadExpressionForSample(sampleId, genomeDnaId));
    }

  }
}
