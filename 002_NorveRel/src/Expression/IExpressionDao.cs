/*
 * Reads expression data: map sets and chromosomes that have it, samples and their values,
 * per-sample expression, average bins, plots and MDS points.
 */
using System.Collections.Generic;

using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;

using NorveRel.CommonModels;

namespace NorveRel.Expression
{
    public interface IExpressionDao : IDao
    {
        IList<NgsMapSet> GetExpressionMapSets();

        IList<NgsBaseChromModel> GetChromosomesWithExpression(NumId mapSetId, ICollection<NumId> sampleIds = null);

        /// <summary>
        /// Returns an IEnumerable for every feature of a sample. LoadExpressionForSample limits the
        /// result to one genome DNA id and returns an IList.
        /// </summary>
        IEnumerable<GeneExpressionFeature> LoadAllExpressionForSample(NumId sampleId);

        IDictionary<NumId, AverageBin> GetAvgGeneExpressionForSamples(ICollection<NumId> sampleIds);

        ICollection<NamedPoint> LoadExpressionPlot(ICollection<NumId> controlSampleIds, ICollection<NumId> treatmentSampleIds, ICancellableTask task = null);

        /// <summary>
        /// dimensions defaults to 3 and minSigma to 2.0. Both cluster numbers are nullable, so
        /// either can be left unset.
        /// </summary>
        MdsPointsResult GetMdsPoints(IList<SampleItemInfo> samples, int? controlClusterNo, int? treatmentClusterNo, int dimensions = 3, double minSigma = 2.0, ICancellableTask task = null);

        IList<SampleItem> LoadSamples(NumId mapSetId);

        IList<SampleItem> GetExpressionValues(NumId annotId);

        IList<GeneExpressionFeature> LoadExpressionForSample(NumId sampleId, NumId genomeDnaId);
    }
}
