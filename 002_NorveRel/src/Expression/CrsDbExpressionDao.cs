/*
 * Serves expression data per call: it opens a connection with OpenConnection(true), hands its Db
 * to the matching ExprDb static query and disposes the connection before returning. Only
 * GetChromosomesWithExpression writes its own SQL, and it splits a long sample filter into several
 * queries. LoadExpressionPlot chains two sample-average loads into scatter points while reporting
 * progress, and GetMdsPoints forwards to the CalcMdsPoints extension. Results are built as lists
 * or dictionaries before the using block ends, so callers never enumerate rows over a closed
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Statistics;
using Qualara.Threading;
using NorveRel.CommonModels;

namespace NorveRel.Expression
{
    public class CrsDbExpressionDao : CrsDbDao, IExpressionDao
    {
        public CrsDbExpressionDao() { }

        public IList<NgsMapSet> GetExpressionMapSets() {
            using(var conn = OpenConnection(true)) {
                return ExprDb.GetExpressionMapSets(conn.Db);
            }
        }
        
        public IList<NgsBaseChromModel> GetChromosomesWithExpression(NumId mapSetId, ICollection<NumId> sampleIds=null)
        {
            using (var conn = OpenConnection(true)) {
                var db = conn.Db;
                // Returns each map of the set whose genome DNA sits on a chromosome and carries an
                // annotated transcript with at least one gene_expression row. The joins serve only
                // as filters, and distinct folds the many expression rows per map into one.
                var stmt = @"select distinct gdv.genome_dna_id, end_pos, map_name, m.map_id, order_no 
                      from mk_map m 
                   join genome_dna_vw gdv on gdv.genome_dna_id = m.genome_dna_id 
                   join chromosome c on c.chromosome_id = gdv.chromosome_id 
join gdna_annot ga on ga.genome_dna_id=gdv.genome_dna_id
join gene_expression ge on ge.transcript_id=ga.transcript_id
                   where m.map_set_id  = :mapSetId
and gdv.chromosome_id is not null ";
                // Flat name/value pairs for SelectB; the sample-id list sits at index 3, which the
                // chunk loop below overwrites.
                var @params = new List<object> { "mapSetId", mapSetId };
                if (sampleIds != null && sampleIds.Count > 0) {
                    stmt += " and ge.sample_id in (:sampleIds<list(numid)>) order by m.order_no, m.map_name";
                    @params.Add("sampleIds");
                    @params.Add(sampleIds);
                    var result = new LinkedSet<NgsBaseChromModel>();
                    var paramsArr = @params.ToArray();
                    // SplitInClause breaks the ids into chunks that run as separate queries;
                    // distinct and the order by apply only within one chunk, so rows from every
                    // chunk are gathered into one LinkedSet.
                    var splitted = sampleIds.SplitInClause();
                    foreach (var sampleIdsArr in splitted) {
                        paramsArr[3] = sampleIdsArr.ToArray();
                        using (var rs = db.SelectB(stmt, paramsArr)) {
                            result.AddRange(rs.Select(rs1 => NgsDb.CreateNgsBaseChromModel(rs1, false)));
                        }
                    }
                    return result;
                } else {
                    stmt += " order by m.order_no, m.map_name";
                    using (var rs = db.SelectB(stmt, @params.ToArray())) {
                        return rs.Select(rs1 => NgsDb.CreateNgsBaseChromModel(rs1, false)).ToList();
                    }
                }
            }
        }

        public IEnumerable<GeneExpressionFeature> LoadAllExpressionForSample(NumId sampleId)
        {
            using (var conn = OpenConnection(true)) {
                return ExprDb.LoadAllExpressionForSample(conn.Db, sampleId);
            }
        }

        public IDictionary<NumId, AverageBin> GetAvgGeneExpressionForSamples(ICollection<NumId> sampleIds)
        {
            if (sampleIds == null) throw new ArgumentNullException("sampleIds");
            using (var conn = OpenConnection(true)) {
                // Passes through collections that also implement non-generic ICollection and
                // copies any other into a List before the query.
                var sampleIdsCol = sampleIds is System.Collections.ICollection ? sampleIds : sampleIds.ToList();
                return ExprDb.GetAvgGeneExpressionForSamples(conn.Db, sampleIdsCol);
            }
        }

        public ICollection<NamedPoint> LoadExpressionPlot(ICollection<NumId> controlSampleIds, ICollection<NumId> treatmentSampleIds, ICancellableTask task = null)
        {
            // Progress steps 0, 33, 66 and 100 mark the two average loads and the scatter
            // calculation. A TaskCancelledException from any step returns null rather than a
            // partial plot, while other exceptions, such as ArgumentNullException for a null id
            // list, propagate.
            try {
                TaskUtils.ReportProgress(task, 0);
                var control = GetAvgGeneExpressionForSamples(controlSampleIds);
                TaskUtils.ReportProgress(task, 33);
                var treatment = GetAvgGeneExpressionForSamples(treatmentSampleIds);
                TaskUtils.ReportProgress(task, 66);
                var result = XYChartModel.CalcScatterPoints(control, treatment);
                TaskUtils.ReportProgress(task, 100);
                return result; 
            } catch (TaskCancelledException) {
                return null;
            }
        }

        public MdsPointsResult GetMdsPoints(IList<SampleItemInfo> samples, int? controlClusterNo, int? treatmentClusterNo, int dimensions=3, double minSigma=2, ICancellableTask task = null)
        {
            return this.CalcMdsPoints(samples, controlClusterNo, treatmentClusterNo, dimensions, minSigma, task);
        }

        public IList<SampleItem> LoadSamples(NumId mapSetId) {
            using (var conn = OpenConnection(true)) {
                return ExprDb.LoadSamples(conn.Db, mapSetId);
            }
        }

        public IList<SampleItem> GetExpressionValues(NumId annotId)
        {
            using (var conn = OpenConnection(true)) {
                return ExprDb.GetExpressionValues(conn.Db, annotId);
            }
        }

        public IList<GeneExpressionFeature> LoadExpressionForSample(NumId sampleId, NumId genomeDnaId)
        {
            using (var conn = OpenConnection(true)) {
                return ExprDb.LoadExpressionForSample(conn.Db, sampleId, genomeDnaId);
            }
        }
    }
}
