/*
 * Runs the expression queries against the sample, gene_expression, gdna_annot, mk_map and map_set
 * tables and turns each result row into a SampleItem, GeneExpressionFeature, AverageBin or
 * NgsMapSet. Most queries reach expression values by joining gene_expression to gdna_annot on
 * transcript_id, so only annotated transcripts with stored values appear. AssignExpressionValues
 * works purely in memory, copying values from one sample list onto another by sample id.
 */
using System.Collections.Generic;
using Qualara.Db;
using System.Linq;
using NorveRel.CommonModels;
using JetBrains.Annotations;

namespace NorveRel.Expression
{
    /// <summary>
    /// Static query helpers; each overload without a QualaraDb opens its own Oracle managed connection
    /// and delegates to the overload that takes one.
    /// </summary>
    public class ExprDb : MapDb
    {
        /// <summary>
        /// Decimal places passed to round() on norm_value in LoadExpressionForSample and
        /// GetAvgGeneExpressionForSamples; it is concatenated into the SQL text.
        /// LoadAllExpressionForSample hard-codes 3 places and GetExpressionValues 10.
        /// </summary>
        private const int PRECISION = 8;

        /// <summary>
        /// Lists every sample row ordered by id, with no map set filter and an expression value of
        /// 0 on each item.
        /// </summary>
        public static IList<SampleItem> LoadSamples()
        {
            var result = new List<SampleItem>();
            using (var db = new QualaraDb(ConnectionString, false, "Oracle.ManagedDataAccess.Client")) {
                using (var rs = db.SelectB("select sample_id, sample_name,tissue,stage,individual_id from sample order by sample_id")) {
                    while (rs.NextRow()) {
                        var item = new SampleItem(rs.GetNumId("sample_id"), rs.GetString("sample_name"), rs.GetString("tissue"), rs.GetString("stage"), 0);
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        public static IList<SampleItem> LoadSamples(NumId mapSetId)
        {
            using (var db = new QualaraDb(ConnectionString, false, "Oracle.ManagedDataAccess.Client")) {
                return LoadSamples(db, mapSetId);
            }
        }

        /// <summary>
        /// Returns each sample once, through distinct, when it has an expression row for a
        /// transcript annotated on genome DNA of a map in the set; the ordered hint asks Oracle to
        /// join in FROM order. ExprValue is 0 because the query reads no values.
        /// </summary>
        public static IList<SampleItem> LoadSamples(QualaraDb db, NumId mapSetId)
        {
            var result = new List<SampleItem>();
            using (var rs = db.SelectB(@"SELECT /*+ ordered */ distinct s.sample_id,
                     sample_name,
                     tissue,
                     stage
                  FROM sample s
join gene_expression ge on ge.sample_id=s.sample_id
join gdna_annot ga on ga.transcript_id=ge.transcript_id
join mk_map mp on mp.genome_dna_id=ga.genome_dna_id
where mp.map_set_id=:mapSetId
            ORDER BY s.sample_id", "mapSetId", mapSetId)) {
                while (rs.NextRow()) {
                    var item = new SampleItem(rs.GetNumId("sample_id"), rs.GetString("sample_name"), rs.GetString("tissue"), rs.GetString("stage"), 0);
                    result.Add(item);
                }
            }
            return result;
        }

        public static IList<GeneExpressionFeature> LoadExpressionForSample(NumId sampleId, NumId genomeDnaId)
        {
            using (var db = new QualaraDb(ConnectionString, false, "Oracle.ManagedDataAccess.Client")) {
                return LoadExpressionForSample(db, sampleId, genomeDnaId);
            }
        }

        public static IList<GeneExpressionFeature> LoadExpressionForSample(QualaraDb db, NumId sampleId, NumId genomeDnaId)
        {
            var result = new List<GeneExpressionFeature>();
            // Rows come back by ascending annot_start, so features follow their position along the
            // genome DNA.
            var sqlStr = @"select   GA.ANNOT_ID, round(norm_value, " + PRECISION.ToString() + ") expr,   ga.annot_start, ga.annot_end from gene_expression ge " +
                         "join gdna_annot ga using(transcript_id) where sample_id=:sampleId" +
                         "   and genome_dna_id=:genomeDnaId order by ga.annot_start";
            using (var rs = db.SelectB(sqlStr, "sampleId", sampleId, "genomeDnaId", genomeDnaId)) {
                while (rs.NextRow()) {
                    // Both positions are lowered by one, so a stored annot_start of 1 and
                    // annot_end of 100 become 0 and 99; the rounded double value is narrowed to
                    // float.
                    var item = new GeneExpressionFeature(rs.GetNumId("annot_Id"), (float)rs.GetDouble("expr"), rs.GetInt32("annot_start")-1, rs.GetInt32("annot_end")-1);
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Loads every annotated value of the sample across all genome DNA, reading columns by
        /// ordinal. Positions are set to 0 because the query does not select them, and values are
        /// rounded to 3 places.
        /// </summary>
        public static IEnumerable<GeneExpressionFeature> LoadAllExpressionForSample(QualaraDb db, NumId sampleId)
        {
            var result = new List<GeneExpressionFeature>();
            using (var rs = db.SelectB(@"select ga.annot_id, round(norm_value, 3) expr 
               from gene_expression ge
               join gdna_annot ga using(transcript_id)
               where sample_id = :sampleId", "sampleId", sampleId)) {
                while (rs.NextRow()) {
                    var item = new GeneExpressionFeature(rs.GetNumId(0), rs.GetFloat(1), 0, 0);
                    result.Add(item);
                }
            }
            return result;
        }
        
        public static IEnumerable<GeneExpressionFeature> LoadAllExpressionForSample(NumId sampleId)
        {
            using (var db = new QualaraDb(ConnectionString, false, "Oracle.ManagedDataAccess.Client")) {
                return LoadAllExpressionForSample(db, sampleId);
            }
        }

        [NotNull]
        public static IList<SampleItem> GetExpressionValues(NumId annotId)
        {
            using (var db = new QualaraDb(ConnectionString, false, "Oracle.ManagedDataAccess.Client")) {
                return GetExpressionValues(db, annotId);
            }
        }

        [NotNull]
        public static List<SampleItem> GetExpressionValues(QualaraDb db, NumId annotId)
        {
            var result = new List<SampleItem>();
            // Yields one item per sample row that has a value for this annotation, carrying its
            // norm_value rounded to 10 places; an annotation with no rows gives an empty list.
            using (var rs = db.SelectB(@"select sample_id, sample_name, s.tissue, s.stage, round(norm_value,10) norm_value
                  from gene_expression ge
                  join gdna_annot using(transcript_id)
                  join sample s using(sample_id)
                  where annot_id=:annotId", "annotId", annotId)) {
                while (rs.NextRow()) {
                    var item = new SampleItem(rs.GetNumId("sample_id"), rs.GetString("sample_name"), rs.GetString("tissue"), rs.GetString("stage"), (float)rs.GetDouble("norm_value"));
                    result.Add(item);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Overwrites ExprValue in place on the selected items for each loaded sample with the same
        /// id. Selected samples with no match keep their value and unmatched loaded ones are
        /// ignored; if ids repeat, the last selected item and the last loaded value for an id win.
        /// </summary>
        public static void AssignExpressionValues(IList<SampleItem> selectedSamples, IList<SampleItem> loadedSamples)
        {
            var sampleIdsWithExprValues = new Dictionary<NumId, SampleItem>();
            foreach (var sample in selectedSamples) {
                sampleIdsWithExprValues[sample.SampleId] = sample;
            }
            foreach (var sample in loadedSamples) {
                SampleItem item;
                if (sampleIdsWithExprValues.TryGetValue(sample.SampleId, out item)) {
                    item.ExprValue = sample.ExprValue;
                }
            }
        }

        public static IDictionary<NumId, AverageBin> GetAvgGeneExpressionForSamples(QualaraDb db, ICollection<NumId> sampleIds)
        {
            var result = new Dictionary<NumId, AverageBin>();
            // For each annotation, sums norm_value over the given samples and counts the rows, so
            // two samples at 1.5 and 2.5 give Sum 4 and Count 2. Order by 3 sorts by
            // max(annot_start), though the rows land in a Dictionary.
            var stmt = "select   ga.annot_id,   round(sum(norm_value), " + PRECISION.ToString() + ") expr,   max(ga.annot_start) astart,   max(ga.annot_end) aend,   count(1) cnt " +
                       "from gene_expression join gdna_annot ga using(transcript_id) where sample_id in (:sampleIds<list(numid)>) group by ga.annot_id order by 3";
            // All ids are bound as one list in a single statement, unlike the chunked filter in
            // CrsDbExpressionDao.
            using (var rs = db.SelectB(stmt, "sampleIds", sampleIds)) {
                while (rs.NextRow()) {
                    var annotId = rs.GetNumId("annot_id");
                    var item = new AverageBin() {
                        FeatureId = annotId, Count = rs.GetInt32("cnt"), Sum = (float)rs.GetDouble("expr")
                    };
                    result[annotId] = item;
                }
            }
            return result;
        }

        public static IDictionary<NumId, AverageBin> GetAvgGeneExpressionForSamples(ICollection<NumId> sampleIds)
        {
            using (var db = new QualaraDb(ConnectionString, false, "Oracle.ManagedDataAccess.Client")) {
                return GetAvgGeneExpressionForSamples(db, sampleIds);
            }
        }

        public static List<NgsMapSet> GetExpressionMapSets()
        {
            using (var db = new QualaraDb(ConnectionString, false, "Oracle.ManagedDataAccess.Client")) {
                return GetExpressionMapSets(db);
            }
        }

        public static List<NgsMapSet> GetExpressionMapSets(QualaraDb db) {
            var result = new List<NgsMapSet>();
            // Selects Physical map sets that have at least one expression value on a transcript
            // annotated on genome DNA of one of their maps; the hints only guide Oracle's plan.
            var stmt = @"select /*+leading(gdna_annot)*/ distinct display_name, o.name, ms.map_set_id  
                  from map_set ms 
                  join organism o on o.id=MS.ORGANISM_ID
                  where map_type='Physical' 
                  and exists
                  (select /*+ first_rows */ 1 FROM gene_expression 
                    JOIN gdna_annot ga USING (transcript_id)
                    JOIN mk_map mm on ga.genome_dna_id=MM.GENOME_DNA_ID
                    where mm.map_set_id = ms.map_set_id)";
            // When HideSensitiveData is set, map sets carrying an IS_SENSITIVE qualifier are left
            // out.
            if (HideSensitiveData) {
                stmt += " and not exists (select 1 from map_set_qualifier msq  where msq.map_set_id=ms.map_set_id and qual_name='IS_SENSITIVE')";
            }
            using (var rs = db.SelectB(stmt)) {
                while (rs.NextRow()) {
                    // Labels each set with its display name followed by the organism name in
                    // square brackets.
                    result.Add(new NgsMapSet(rs.GetNumId("map_set_id"), rs.GetString("display_name")+" ["+rs.GetString("name")+"]"));
                }
            }
            return result;
        }
    }
}
