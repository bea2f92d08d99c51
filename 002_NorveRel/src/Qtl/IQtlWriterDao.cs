/*
 * Write-side data access for QTLs: inserts QTLs, their qualifiers and confidence intervals, and
 * rebuilds the QTL qualifier index. Each kind of insert has its own commit method: one for QTLs,
 * one for qualifiers and one for confidence intervals. The three Supported properties report
 * whether peak markers, peak positions and open-ended QTLs are supported.
 */
using Qualara.Db;
using NorveRel.Common;

namespace NorveRel.Qtl
{
    public interface IQtlWriterDao : IDao
    {
        void RebuildQtlQualifiersIndex();
        void InsertOrUpdateQtlConfidenceInterval(NumId mappingId, double? leftMost, double? rightMost, double? peak);
        /// <summary>
        /// Returns the new QTL's id; the marker ids, skewness, average LOD and term id are nullable
        /// and can be passed as null.
        /// </summary>
        NumId InsertQtl(NumId studyId,
                        string qtlName,
                        string accessionNo,
                        string description,
                        NumId? leftMarkerId,
                        NumId? rightMarkerId,
                        NumId? peakMarkerId,
                        double? peakSkewness,
                        double? avgLod,
                        NumId runId,
                        NumId? termId,
                        QtlModels.QtlModel.OpenEndType openEndedType);
        void InsertQtlQualifier(NumId qtlId, string qualifierName, string qualifierValue, AddMode addMode = AddMode.AddAnyway);
        bool PeakMarkerSupported { get; }
        bool PeakPositionSupported { get; }
        bool OpenEndedSupported { get; }

        void CommitInsertedQtls();
        void CommitInsertedQualifiers();
        void CommitInsertedConfidenceIntervals();

        bool IsBulkCommandNeedToBeExecuted();
    }
}
