/*
 * Reads DNA library (genotype) records, their qualifiers, SNP counts, per-position significance
 * scores, map sets and chromosome rows from a Qualara database, and builds the models used by the
 * genotype and SNP track displays. Many public methods come as a pair: one runs the SQL on a
 * caller-supplied QualaraDb, and the other opens a connection from MapDb.ConnectionString,
 * delegates to it and disposes the connection. Several queries add a UNION with a VCF-based
 * version of the same SQL, but only when SnpDao reports that the VCF tables exist. Long ID lists
 * are cut into chunks, either by QueryUtils.SplitInClause or by CLAUSE_LIMIT, before they are
 * bound as IN lists. Decoding of SNPs and tiles for a single library is left to SnpDao.
 */
using NorveRel.CommonModels;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using JetBrains.Annotations;
using System.Text;
using System.Diagnostics;
using EvvoLia;
using Qualara.Cache;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.Threading;
using NorveRel.Common;
using static NorveRel.CommonModels.Maps;
using NorveRel.Snp;
using NorveRel.SnpModels;

namespace NorveRel
{
    /// <summary>
    /// Stateless helper class. Each method gets its own connection or is given one, so no state is
    /// shared between calls apart from the constant SQL texts below.
    /// </summary>
    public static class NgsDb
    {
        /// <summary>
        /// Binds a varchar list to the IN clause. GetIdsForDnaLibraryNames passes one SplitInClause
        /// section at a time. Trim removes the newline that the verbatim string starts with.
        /// </summary>
        private static readonly string SELECT_IDS_FROM_LIBRARY_NAMES = @"
SELECT DNA_LIBRARY_ID, LIB_NAME FROM DNA_LIBRARY WHERE LIB_NAME IN (:NameList<list(varchar)>)".Trim();

        /// <summary>
        /// The inner join returns rows only for qualifiers that exist, so a library with no
        /// qualifier rows yields nothing, not a row of nulls.
        /// </summary>
        private static readonly string SELECT_DNA_LIBRARY_QUALIFIER_INFO_FOR_LIBRARY_ID =
            @"
SELECT DL.LIB_NAME, DLQ.QUAL_NAME, DLQ.QUAL_VALUE
FROM   DNA_LIBRARY DL
INNER  JOIN DNA_LIBRARY_QUALIFIER DLQ ON DLQ.DNA_LIBRARY_ID = DL.DNA_LIBRARY_ID
WHERE  DL.DNA_LIBRARY_ID = :DnaLibraryId".Trim();

        /// <summary>
        /// Same shape as the query by id, but it filters on LIB_NAME. If several libraries share a
        /// name, their qualifiers all come back in one result.
        /// </summary>
        private static readonly string SELECT_DNA_LIBRARY_QUALIFIER_INFO_FOR_LIBRARY_NAME =
            @"
SELECT DL.LIB_NAME, DLQ.QUAL_NAME, DLQ.QUAL_VALUE
FROM   DNA_LIBRARY DL
INNER  JOIN DNA_LIBRARY_QUALIFIER DLQ ON DLQ.DNA_LIBRARY_ID = DL.DNA_LIBRARY_ID
WHERE  DL.LIB_NAME = :DnaLibraryName".Trim();

        /// <summary>
        /// Batch size used by GetGenotypeSnpCounts. With 1,201 ids it runs three count queries, of
        /// 500, 500 and 201 ids.
        /// </summary>
        private const int CLAUSE_LIMIT = 500;
        /// <summary>
        /// Caps how many names GetGenotypesJoin returns in longestGenotypeNames. It also serves as
        /// the progress total (100) in GetSnpTilesForGenotypes.
        /// </summary>
        public const int LONGEST_GENOTYPE_NAMES_MAX_LENGTH = 100;

        //Checks if either VCF tables exists
        private static bool VCFTablesExists(QualaraDb db) => SnpDao.VCFTablesExists(db);
        //Gets the QualaraDb
        private static QualaraDb CreateQualaraDb(bool readOnly = false) =>
            new QualaraDb(
                connectionString: MapDb.ConnectionString,
                readOnly: readOnly,
                commandTextCache: null
            );

        #region dna_library/snp_bin functions where getting information related to dna_library and metadata

        /// <summary>
        /// Runs in two phases. First it loads the distinct libraries for the map set, ordered by
        /// dna_library_id. Then, chunk by chunk, it loads their non-null qualifiers, also ordered
        /// by dna_library_id, and merges them onto the matching GenotypeItem by walking both sorted
        /// sequences in step. The out list holds at most LONGEST_GENOTYPE_NAMES_MAX_LENGTH library
        /// names, taken from the front of the length-ordered set.
        /// </summary>
        public static IList<GenotypeItem> GetGenotypesJoin(QualaraDb db, NumId mapSetId,out ICollection<string> longestGenotypeNames)
        {
            // Ordered by StringExtension.StringLengthComparer. The enumeration further down takes
            // the first entries in that order, not the first in query order.
            SortedSet<string> lenGenotypeNames = new SortedSet<string>(StringExtension.StringLengthComparer);
            List<GenotypeItem> genotypes = new List<GenotypeItem>();
            const string GENOTYPE_SELECT_BASE = @"
select distinct
   dl.dna_library_id
   , dl.lib_name
   , dl.description
from lib_genome_pair lgp
   join dna_library dl on dl.dna_library_id=lgp.dna_library_id
   join mk_map mm on mm.genome_dna_id=lgp.genome_dna_id
where map_set_id = :mapSetId";
            const string GENOTYPE_SELECT_BASE_VCF = @"
select distinct
   dl.dna_library_id
   , dl.lib_name
   , dl.description
from vcf_record vr
   join vcf_line_head vlh on vlh.vcf_id = vr.vcf_id
   join vcf_tile vt on vt.head_id = vlh.head_id
   join dna_library dl on dl.dna_library_id = vt.dna_library_id
where map_set_id = :mapSetId";
            // With VCF tables present, the two sources are joined by UNION, which also removes
            // identical rows. The ORDER BY is appended after the union, so it sorts the combined
            // rows. The merge loop relies on that sort by dna_library_id.
            string query = VCFTablesExists(db) ? GENOTYPE_SELECT_BASE+" UNION "+GENOTYPE_SELECT_BASE_VCF : GENOTYPE_SELECT_BASE;
            query += " order by dna_library_id, lib_name, description";
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db,query, "mapSetId", mapSetId))
            {
                while (rs.MoveNext())
                {
                    string name = rs.GetString("lib_name");
                    lenGenotypeNames.Add(name);
                    GenotypeItem item=new GenotypeItem(
                        name, rs.GetNumId("dna_library_id"), rs.GetString("description")
                    );


                    genotypes.Add(item);
                   
                   
                }
            }
            // The number of names to copy out. With 250 names, l is 100. With 3 names, l is 3, and
            // the list is given exactly that capacity.
            var l = Math.Min(lenGenotypeNames.Count, LONGEST_GENOTYPE_NAMES_MAX_LENGTH);
            longestGenotypeNames = new List<string>(l);
            var enumerator = lenGenotypeNames.GetEnumerator();
            // MoveNext is evaluated before the l check, and l counts down, so the loop stops after
            // l names or when the set runs out.
            while (enumerator.MoveNext() && l > 0)
            {
                l--;
                longestGenotypeNames.Add(enumerator.Current);
            }
            var iterator = genotypes.GetEnumerator();
            // With no libraries, the method returns at once, so the merge below never reads
            // Current from an empty enumerator.
            if (!iterator.MoveNext())
            {
                return genotypes;
            }
            // The merge cursor. It only moves forward, so qualifier rows must arrive in the same
            // ascending id order as the genotypes list.
            GenotypeItem currentGenotype = iterator.Current;
            //Get props//
            foreach (var ids in QueryUtils.SplitInClause(genotypes.Select(g => g.Id)))
            {
                // Each chunk from SplitInClause is listed once, so both queries for the chunk bind
                // the same ids.
                var idList = ids.ToList();
                // The FROM/WHERE tail is shared, so the length probe and the data query look at
                // exactly the same rows. Null values are excluded in both.
                var rest = "from dna_library_qualifier where dna_library_id in (:ids<list(numid)>) and qual_value is not null ";
                var maxKeyLength = 0;
                var maxValLength = 0;
                // First pass. It measures the longest qualifier name and value in this chunk, and
                // those widths feed the substr calls of the second query.
                using (var rs = QualaraDbHelper.SelectB(db, "select max(length(qual_name)), max(length(qual_value)) "+rest, "ids", idList))
                {

                    // Aggregates always return one row, but the max is null when the chunk has no
                    // non-null qualifiers. `continue` skips the chunk, and the using block still
                    // disposes the result set.
                    if (!rs.NextRow() || rs.IsDBNull(0))
                    {
                        continue;
                    }
                    maxKeyLength = rs.GetInt32(0);
                    maxValLength = rs.GetInt32(1);
                }
                // The substr widths come from the probe above. The rows are sorted by
                // dna_library_id, so the merge below can advance one way through the genotypes.
                using (var rs = QualaraDbHelper.SelectB(db, string.Format(@"select
    dna_library_id,
    substr(qual_name, 1, {0}),
    substr(qual_value, 1, {1})
   " + rest + "order by dna_library_id", maxKeyLength, maxValLength), "ids", idList))
                {
                    foreach (var result in rs)
                    {
                        NumId dnaLibId = result.GetNumId(0);
                        // Advances the cursor until it reaches the row's library. With genotype
                        // ids [3, 5, 9] and qualifier rows for 5, 5 and 9, the cursor skips 3,
                        // takes both rows for 5, then moves to 9. If the genotypes run out first,
                        // the method returns with whatever has been attached so far.
                        while (currentGenotype.Id != dnaLibId)
                        {
                            if (!iterator.MoveNext())
                            {
                                return genotypes;
                            }
                            currentGenotype = iterator.Current;
                        }
                        // The indexer assigns rather than adds, so a repeated qualifier name for
                        // the same library keeps the last value read.
                        currentGenotype.Qualifiers[result.GetString(1)] = result.GetString(2);
                    }
                }
            }
            return genotypes;
        }

        /// <summary>
        /// Extracts genotype data from the given <paramref name="mapSetId"/> to be used
        /// by the Genotypes info displays.
        /// </summary>
        /// <param name="mapSetId">The map set id</param>
        /// <param name="longestGenotypeNames">A list of longest genotype names</param>
        public static IList<GenotypeItem> GetGenotypesJoin(NumId mapSetId, out ICollection<string> longestGenotypeNames)
        {
            // Read-only connection, disposed once the overload taking a QualaraDb returns.
            using (QualaraDb db = CreateQualaraDb(true))
                return GetGenotypesJoin(db,mapSetId, out longestGenotypeNames);
        }

        /// <summary>
        /// Creates <see cref="GenotypeItem"/> and gets its attributes<br/>
        /// associated with the given <paramref name="mapSetId"/>.
        /// </summary>
        /// <param name="mapSetId">The map set id</param>
        /// <returns>A list of <see cref="GenotypeItem"/></returns>
        public static IEnumerable<GenotypeItem> GetGenotypes(NumId mapSetId)
        {
            // NOTE: the SQL ORDER BY is important. This query will
            // have several rows for each genotype.  We need to
            // aggregate those rows into one SampleGenotype
            using (QualaraDb db = CreateQualaraDb(true))
            using (
                QualaraResultSet results =
                    QualaraDbHelper.SelectB(db,
                        @"select distinct dna_library_id, lib_name, dna_library.description, qual_name, qual_value 
                 from dna_library
                  join lib_genome_pair using(dna_library_id) 
                  join mk_map using(genome_dna_id)
                  left outer join dna_library_qualifier using(dna_library_id)
                  where map_set_id=:mapSetId
                  order by dna_library_id, lib_name, dna_library.description, qual_name, qual_value",
                        "mapSetId", mapSetId))
            {
                // AggregateByGroup starts a new GenotypeItem whenever lib_name or dna_library_id
                // differs from the current item. This is why the ORDER BY keeps each library's
                // rows together. ToList forces the whole enumeration while the result set and
                // connection are still open in the using blocks.
                return
                    QueryUtils.AggregateByGroup(results,
                        rs =>
                            new GenotypeItem(
                                rs.GetString("lib_name"), rs.GetNumId("dna_library_id"),
                                rs.GetString("description")
                            ),
                        (rs, item) =>
                            string.Equals(rs.GetString("lib_name"), item.Name)
                            && Equals(rs.GetNumId("dna_library_id"), item.Id),
                        (item, rs) =>
                        {
                            // The left outer join yields one row with a null qual_value for a
                            // library without qualifiers. Null and empty values are skipped, so
                            // such a library ends up with an empty Qualifiers map.
                            string value = rs.GetString("qual_value");
                            if (!string.IsNullOrEmpty(value))
                            {
                                // A null qual_name is stored under the empty-string key.
                                item.Qualifiers[rs.GetString("qual_name") ?? string.Empty] = value;
                            }
                            return item;
                        }).ToList();
            }
        }

        /// <summary>
        /// Buffers ids into batches of CLAUSE_LIMIT, and each batch runs one query into the shared
        /// results dictionary. Libraries with no SNP rows get no entry.
        /// </summary>
        public static IDictionary<NumId, int> GetGenotypeSnpCounts(QualaraDb db, IEnumerable<NumId> dnaLibraryIds)
        {
            IDictionary<NumId, int> results = new Dictionary<NumId, int>();
            List<NumId> ids = new List<NumId>();

            foreach (NumId id in dnaLibraryIds)
            {
                ids.Add(id);
                if (ids.Count >= CLAUSE_LIMIT)
                {
                    GetGenotypeCounts(db, results, ids);
                    // Clearing after the flush lets the same list be reused for the next batch.
                    ids.Clear();
                }
            }

            // Flushes the partial last batch. With empty input, no query runs and an empty
            // dictionary is returned.
            if (ids.Count > 0)
            {
                GetGenotypeCounts(db, results, ids);
            }
            return results;
        }

        public static IDictionary<NumId, int> GetGenotypeSnpCounts(IEnumerable<NumId> dnaLibraryIds)
        {
            // Uses the default CreateQualaraDb, which opens a read-write connection.
            using (var db = CreateQualaraDb())
                return GetGenotypeSnpCounts(db,dnaLibraryIds);
        }

        /// <summary>
        /// Adds one sum of snp_count per library in ids to results. If the library already has an
        /// entry from an earlier batch, this replaces it.
        /// </summary>
        private static void GetGenotypeCounts(QualaraDb db, IDictionary<NumId, int> results, IEnumerable<NumId> ids)
        {
            const string
                query = @"
select
   dna_library_id
   , sum(snp_count) as cnt
from dna_library
   join lib_genome_pair using(dna_library_id)
   join snp_bin using (lib_genome_pair_id)
where dna_library_id in (:ids<list(numid)>)
group by dna_library_id";
            const string queryVCF = @"
select
   vt.dna_library_id
   , sum(snp_count) as cnt
from vcf_tile vt
where vt.dna_library_id in (:ids<list(numid)>)
group by vt.dna_library_id";
            // UNION removes identical (id, count) rows. A library that has different counts in the
            // snp_bin and VCF sources returns two rows, and whichever is read last stays in the
            // dictionary.
            var loadQuery=VCFTablesExists(db) ? query + " UNION " + queryVCF : query;
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, loadQuery, "ids", ids))
            {
                while (rs.NextRow())
                {
                    results[rs.GetNumId(0)] = rs.GetInt32(1);
                }
            }
        }
        #endregion


        #region inf_snp,stat and dna_library/stat functions


        /// <summary>
        /// Gets the -log10 significance score for each SNP position across the selected genotypes.
        /// </summary>
        /// <param name="genomeDnaId">The id of the genome</param>
        /// <param name="dnaLibraryIds">A collection of selected samples</param>
        /// <param name="minGenotypesCount">Positions need more rows than this count to be scored.</param>
        /// <returns>The sparse sorted list of SNP scores.</returns>
        public static IDictionary<int, float> GetGenotypeScores(QualaraDb db, NumId genomeDnaId, string qualName, ICollection<NumId> dnaLibraryIds,  bool isNumeric, int minGenotypesCount = 10)
        {
            // Entries are added with AddLast in the order the rows arrive. This depends on the
            // SQL's `order by pos`, which keeps positions ascending.
            var scores = new SparseSortedList<float>();
            string query;
            // Numeric qualifiers are scored with a one-way ANOVA significance
            // (STATS_ONE_WAY_ANOVA), where the allele groups the qualifier values. Categorical
            // qualifiers use a chi-square significance over the allele/qualifier crosstab
            // (STATS_CROSSTAB). With the default of 10, a position needs at least 11 joined rows
            // to be scored. `tscore > 0` keeps log from receiving zero. A significance of 0.001
            // becomes a score of 3.
            if (isNumeric)
            {
                query =
                     $@"select pos, round(-log(10, tscore), 15) as lscore from ( 
select pos, {"stats_one_way_anova(var1,qual_value,'SIG')"} as tscore from(
   select var1, var2, qual_value, pos, genome_dna_id
   from inf_snp
   join lib_genome_pair using(lib_genome_pair_id)
   join DNA_LIBRARY_QUALIFIER using(dna_library_id)
   where qual_name=:qualName
   and genome_dna_id = :genomeDnaId
   and dna_library_id in (:dnaLibIds<list(numid)>)
) group by pos having count(0) > {minGenotypesCount}
) where tscore > 0 order by pos";
            }
            else
            {
                query =
                     $@"select pos, round(-log(10, tscore), 15) as lscore from ( 
select pos, {"stats_crosstab (var1,qual_value,'CHISQ_SIG')"} as tscore from(
   select var1, var2, qual_value, pos, genome_dna_id
   from inf_snp
   join lib_genome_pair using(lib_genome_pair_id)
   join DNA_LIBRARY_QUALIFIER using(dna_library_id)
   where qual_name=:qualName
   and genome_dna_id = :genomeDnaId
   and dna_library_id in (:dnaLibIds<list(numid)>)
) group by pos having count(0) > {minGenotypesCount}
) where tscore > 0 order by pos";
            }
            // dnaLibraryIds is bound as a single IN list here, with no chunking.
            using (QualaraResultSet rs =
                QualaraDbHelper.SelectB(db,
                    query,
                    "qualName", qualName, "genomeDnaId", genomeDnaId, "dnaLibIds", dnaLibraryIds))
            {
                foreach (var result in rs)
                {
                    // Rows with a null score are dropped, which leaves that position absent from
                    // the sparse list.
                    if (!result.IsDBNull(1))
                    {
                        int i = result.GetInt32(0);
                        double l;
                        // If the direct read fails, the fallback is tried. If that fails too, the
                        // position is logged through Trace and skipped, and the remaining rows are
                        // still read.
                        try
                        {
                            l = result.GetDouble(1);
                        }
                        catch
                        {
                            try
                            {
                                l = double.Parse(result.GetDouble(1).ToString());
                            }
                            catch (Exception e)
                            {
                                Trace.TraceError(
                                    "Skipping SNP score at genome_dna {0} position {1} due to {2}", genomeDnaId,
                                    i, e);
                                continue;
                            }
                        }

                        // The double score is narrowed to float when stored.
                        scores.AddLast(new KeyValuePair<int, float>(i, (float)l));
                    }
                }
            }
            return scores;
        }

        public static IDictionary<int, float> GetGenotypeScores(NumId genomeDnaId, string qualName, ICollection<NumId> dnaLibraryIds, bool isNumeric, int minGenotypesCount = 10)
        {
            // Read-only connection, disposed after the scores are read.
            using (var db = CreateQualaraDb(true))
            { return GetGenotypeScores(db,genomeDnaId,qualName,dnaLibraryIds,isNumeric, minGenotypesCount); }
        }
        #endregion

        /* Qualifier functions */
        public static IList<QualifierInfo> GetGenotypeQualifiers(QualaraDb db)
        {
            // The qual_table filter is added only when the qualifier_display table has that
            // column. It keeps rows with no qual_table or with the DNA library qualifier table. A
            // null is_shown_first is read as 1. Rows sort case-insensitively by display name,
            // falling back to qual_name.
            var querystr =
                $@"select qual_name, display_name, nvl(is_shown_first, 1) is_shown_first, data_type, value_format
   from qualifier_display {(QualifierDb.QualifierDisplayQualTableExists(db) ? $@"where (qual_table is null or qual_table = '{QualifierTables.DNA_LIBRARY_QUALIFIER}')" : "")} 
   order by lower(nvl(display_name, qual_name))";
            using (var rs = db.SelectB(querystr))
            {
                // Turning rows into QualifierInfo objects is handled by
                // QualifierDb.CollectQualifierInfos while the result set is open.
                return QualifierDb.CollectQualifierInfos(rs);
            }
        }

        public static IList<QualifierInfo> GetGenotypeQualifiers()
        {
            // Opens a read-write connection directly rather than through CreateQualaraDb, with the
            // same settings as its default.
            using (QualaraDb db = new QualaraDb(
                connectionString: MapDb.ConnectionString,
                readOnly: false,
                commandTextCache: null))
            {
                return GetGenotypeQualifiers(db);
            }
        }

        public static IList<NgsMapSet> GetNgsMapSets()
        {
            using (var db = new QualaraDb(
                connectionString: MapDb.ConnectionString,
                readOnly: false,
                commandTextCache: null))
            {
                return GetNgsMapSets(db);
            }
        }

        public static IList<NgsMapSet> GetNgsMapSets(QualaraDb db)
        {
            List<NgsMapSet> mapSets = new List<NgsMapSet>();
            // Each entry's label is the map set's display name followed by its organism name in
            // square brackets. A map set "Set1" of organism "Rice" shows as "Set1 [Rice]". Only
            // physical and scaffold map types are listed.
            var mapSetScript =
                $@"
select distinct 
   concat(concat(ms.display_name, ' ['), concat(o.name,']')) as display_name
   , ms.map_set_id
from lib_genome_pair lgp
   join mk_map mm on lgp.genome_dna_id=mm.genome_dna_id
   join map_set ms on ms.map_set_id=mm.map_set_id
   join organism o on o.id=ms.organism_id
where map_type in ('{MapType.Physical}', '{MapType.Scaffold}')";
            // The VCF branch takes map_set_id from vcf_record rather than through mk_map. Its
            // columns match the first branch so the two can be unioned.
            var mapSetScriptVCF =
                $@"
select distinct 
   concat(concat(ms.display_name, ' ['), concat(o.name,']')) as display_name
   , ms.map_set_id
from vcf_record vr
   join vcf_line_head vlh on vr.vcf_id=vlh.vcf_id
   join map_set ms on ms.map_set_id=vr.map_set_id
   join organism o on o.id=ms.organism_id
where map_type in ('{MapType.Physical}', '{MapType.Scaffold}')";
            // The same NOT EXISTS filter is appended to both branches, so map sets with an
            // IS_SENSITIVE qualifier are hidden whether or not the VCF branch is used.
            if (MapDb.HideSensitiveData)
            {
                mapSetScript +=
                    @"
and not exists(
select 1
from map_set_qualifier msq
where msq.map_set_id=ms.map_set_id and qual_name='IS_SENSITIVE')";
                mapSetScriptVCF +=
                    @"
and not exists(
select 1
from map_set_qualifier msq
where msq.map_set_id=ms.map_set_id and qual_name='IS_SENSITIVE')";
            }
            // The union is wrapped in a derived table aliased Combined, so the ORDER BY appended
            // next sorts the combined rows by their display_name column.
            string query = VCFTablesExists(db) ? $@"
select *
from ({mapSetScript} UNION {mapSetScriptVCF}) Combined " : mapSetScript;
            query += " order by lower(display_name)";
            using (var results = QualaraDbHelper.SelectB(db, query))
            {
                // Results come back in case-insensitive label order, and UNION has already removed
                // map sets found in both sources.
                while (results.NextRow())
                {
                    mapSets.Add(
                        new NgsMapSet(results.GetNumId("map_set_id"), results.GetString("display_name")));
                }
            }
            return mapSets;
        }


        /// <summary>
        /// Gets a dictionary of <see cref="SnpModel"/> by position
        /// </summary>
        /// <param name="dnaLibId">The dna library id</param>
        /// <param name="genomeDnaId">The id of an associated genome</param>
        public static void PopulateSnpChromTrack(out IDictionary<int, SnpModel> snps, NumId dnaLibId, NumId genomeDnaId,
            string name)
        {

            // snps is assigned an empty dictionary before any database work. The out parameter is
            // therefore set even when no lib_genome_pair row exists and the method returns early.
            snps = new Dictionary<int, SnpModel>();
            using (QualaraDb db = new QualaraDb(
                connectionString: MapDb.ConnectionString,
                readOnly: false,
                commandTextCache: null))
            {
                NumId libGenomePairId;
                using (var rs = QualaraDbHelper.SelectB(db,
                    @"select lib_genome_pair_id from lib_genome_pair where dna_library_id=:dnaLibId and genome_dna_id=:genomeDnaId",
                    "dnaLibId", dnaLibId, "genomeDnaId", genomeDnaId))
                {
                    // Only the first matching pair row is used. SnpDao.DecodeSnpsForOneLibPair
                    // then replaces snps with its own output.
                    if (rs.NextRow())
                    {
                        libGenomePairId = rs.GetNumId(0);
                        SnpDao.DecodeSnpsForOneLibPair(db, libGenomePairId, out snps);

                    } else
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the SNP visualization data for ngs groups tracks.
        /// </summary>
        /// <param name="dnaLibs">A list of dna libraries that should be included in the chart.</param>
        /// <param name="genomeDnaId">The chromosome id for the track.</param>
        /// <param name="lowRes">Whether or not the track is meant to be low res, that is 20x.
        /// When the groups track is in low res mode, all data are labeled "D1"
        /// By switching this parameter to false, the track can be viewed in high resolution.</param>
        /// <param name="region">Only load SNPs in this region.</param>
        /// <param name="reporter">The cancellable task to allow report progress and allow cancellation.</param>
        [CanBeNull]
        public static IDictionary<NumId, LowResSnpModel> GetSnpTilesForGenotypes(ICollection<NumId> dnaLibs,
            NumId genomeDnaId, bool lowRes = false, Interval region = null, ICancellableTask reporter = null)
        {
            // Read-only connection, held for the whole loop over libraries.
            using (QualaraDb db = new QualaraDb(
                connectionString: MapDb.ConnectionString,
                readOnly: true,
                commandTextCache: null))
            {
                return GetSnpTilesForGenotypes(db, dnaLibs, genomeDnaId, lowRes, region, reporter);
            }
        }

        [CanBeNull]
        public static IDictionary<NumId, LowResSnpModel> GetSnpTilesForGenotypes(QualaraDb db,
            ICollection<NumId> dnaLibs, NumId genomeDnaId, bool lowRes = false, Interval region = null,
            ICancellableTask reporter = null)
        {
            // One entry per library, keyed by its id. A repeated id in dnaLibs is fetched again
            // and overwrites the earlier entry.
            Dictionary< NumId, LowResSnpModel > results = new Dictionary<NumId, LowResSnpModel>();
            int currentDna = 0;
            foreach (NumId dnaLib in dnaLibs)
            {
                // Cancellation is checked before each library, and a cancelled run returns null
                // rather than partial results. Progress uses integer arithmetic out of 100: with 4
                // libraries, the second one reports 2 * 100 / 4 = 50.
                if (reporter != null)
                {
                    if (reporter.IsCancelled())
                    {
                        return null;
                    }

                    // Just set the progress to something other than the default.
                    reporter.Progress = new ProgressInfo(++currentDna * LONGEST_GENOTYPE_NAMES_MAX_LENGTH / dnaLibs.Count, LONGEST_GENOTYPE_NAMES_MAX_LENGTH);
                }

                // Each library needs its own SnpDao.GetTiles call on the shared connection, using
                // the same region and resolution flag.
                results[dnaLib] = SnpDao.GetTiles(db, dnaLib, genomeDnaId, lowRes, region);
            }
            return results;
        }

        /// <summary>
        /// Loads chromosome data based on a map set (and optionally based on a collection of libraries)
        /// </summary>
        /// <param name="mapSetId">The ID of the map set</param>
        /// <param name="dnaLibIds">The optional list of libraries</param>
        public static IList<NgsBaseChromModel> GetChromosomesForMapSet(QualaraDb db, NumId mapSetId, [CanBeNull] 
            ICollection<NumId> dnaLibIds = null)
        {
            // Chromosomes from snp_bin-based data. The join to chromosome limits the rows to
            // genome_dna_vw entries that have a chromosome_id match.
            SimpleQueryBuilder firstQuery = new SimpleQueryBuilder(@"
select distinct
   gdv.genome_dna_id
   , mm.end_pos
   , mm.map_name
   , mm.map_id
   , mm.order_no
from mk_map mm
   join genome_dna_vw gdv on gdv.genome_dna_id = mm.genome_dna_id
   join chromosome c on c.chromosome_id = gdv.chromosome_id");
            // The two queries are combined into one statement with one parameter array. This is
            // why each uses its own parameter names (mapSetId1, mapSetId2, dnaLibIds1,
            // dnaLibIds2).
            firstQuery.AddWhere("mm.map_set_id = :mapSetId1",
                "mapSetId1", mapSetId);
            SimpleQueryBuilder secondQuery = new SimpleQueryBuilder(@"
select distinct
   vlh.genome_dna_id
   , mm.end_pos
   , mm.map_name
   , mm.map_id
   , mm.order_no
from vcf_record vr
   join vcf_line_head vlh on vlh.vcf_id = vr.vcf_id
   join vcf_tile vt on vt.head_id = vlh.head_id
   join dna_library dl on dl.dna_library_id = vt.dna_library_id
   join mk_map mm on mm.genome_dna_id=vlh.genome_dna_id");
            secondQuery.AddWhere("mm.map_set_id = :mapSetId2",
                "mapSetId2", mapSetId);

            // Null means no library filter. An empty collection returns an empty list without
            // querying, since nothing can match an empty selection.
            if (dnaLibIds != null)
            {
                if (dnaLibIds.Count == 0)
                {
                    return new List<NgsBaseChromModel>();
                }

                // Keeps a chromosome only if one of the selected libraries has snp_bin rows for
                // it.
                firstQuery.AddWhere(@"
exists (
   select 1 
   from lib_genome_pair lgp
      join snp_bin sb on lgp.lib_genome_pair_id=sb.lib_genome_pair_id
   where
      lgp.genome_dna_id = gdv.genome_dna_id
      and
      lgp.dna_library_id in (:dnaLibIds1<list(numid)>))",
                    "dnaLibIds1", dnaLibIds);
                // This exists clause keeps a VCF chromosome only when one of its line heads has a
                // tile from a selected library.
                secondQuery.AddWhere(@"
exists (
   select 1
   from vcf_tile vt2
   where vt2.head_id = vlh.head_id
      and vt2.dna_library_id in (:dnaLibIds2<list(numid)>))",
                    "dnaLibIds2", dnaLibIds);
            }
            else
            {
                // Without a library list, the snp_bin branch still requires at least one
                // lib_genome_pair for the genome. The VCF branch gets no extra filter here.
                firstQuery.AddWhere(@"
exists (
   select 1
   from lib_genome_pair p 
   where p.genome_dna_id = gdv.genome_dna_id)");
            }

            
            // Both queries get the same ordering, which keeps the rows in map order_no, then
            // map_name.
            firstQuery.OrderBy = "mm.order_no, mm.map_name";
            secondQuery.OrderBy = "mm.order_no, mm.map_name";

            string query;
            object[] parameters;
            List<SimpleQueryBuilder> queries = new List<SimpleQueryBuilder>();
            queries.Add(firstQuery);
            // The VCF query is included only when the VCF tables exist. Otherwise the union holds
            // just the first query.
            if (VCFTablesExists(db))
                queries.Add(secondQuery);
            SimpleQueryBuilder.UnionQueries(queries, out query, out parameters);

            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, query, parameters))
            {
                // ToList materialises the models before the result set is disposed.
                return
                    rs.Select(r => CreateNgsBaseChromModel(r, requireChromNo: true)).ToList();
            }
        }


        public static IList<NgsBaseChromModel> GetChromosomesForMapSet(NumId mapSetId, [CanBeNull] ICollection<NumId> dnaLibIds = null)
        {
            // Uses the default CreateQualaraDb, which opens a read-write connection.
            using (var db = CreateQualaraDb())
                return GetChromosomesForMapSet(db,mapSetId,dnaLibIds);
        }

        /// <summary>
        /// Gets the lib_genome_pair id
        /// </summary>
        /// <param name="genomeDnaId">The id of the genome.</param>
        /// <param name="dnaLibraryId">The id of the library.</param>
        /// <returns>Returns lib_genome_pair_id if the row exists; otherwise <see cref="EvvoLia.BioConstants.UNKNOWN_ID"/></returns>
        public static NumId GetLibGenomePairId(NumId genomeDnaId, NumId dnaLibraryId)
        {
            NumId librGenomePairId;
            using (QualaraDb db = new QualaraDb(
                connectionString: MapDb.ConnectionString,
                readOnly: false,
                commandTextCache: null))
            {
                // SelectScalarNumIdB reports through its return value whether a row was found.
                // When it returns false, BioConstants.UNKNOWN_ID is returned rather than an unset
                // id.
                if (!QualaraDbHelper.SelectScalarNumIdB(db,
                    @"select lib_genome_pair_id from lib_genome_pair where genome_dna_id = :genomeDnaId and dna_library_id = :dnaLibraryId",
                    out librGenomePairId, "genomeDnaId", genomeDnaId, "dnaLibraryId", dnaLibraryId))
                {
                    return BioConstants.UNKNOWN_ID;
                }
            }
            return librGenomePairId;
        }

       

        /// <summary>
        /// Gets the dna_library_id based on the given lib_genome_pair_id.
        /// </summary>
        /// <param name="libGenomePairId">The id of the one to one mapping of a library and a genome.</param>
        /// <returns>Returns dna_library_id if the row exists; otherwise <see cref="EvvoLia.BioConstants.UNKNOWN_ID"/></returns>
        public static NumId GetDnaLibraryId(NumId libGenomePairId)
        {
            NumId dnaLibraryId;
            // Same lookup pattern as GetLibGenomePairId. A missing pair row gives
            // BioConstants.UNKNOWN_ID.
            using (QualaraDb db = CreateQualaraDb())
            {
                if (!QualaraDbHelper.SelectScalarNumIdB(db,
                    @"select dna_library_id from lib_genome_pair where lib_genome_pair_id = :libGenomePairId", out dnaLibraryId, "libGenomePairId", libGenomePairId))
                    return BioConstants.UNKNOWN_ID;
            }
            return dnaLibraryId;
        }


        /// <summary>
        /// Gets the SNPs that are located within the specified range of a genome.
        /// </summary>
        /// <param name="region">A specific range of a genome.</param>
        /// <param name="genomeDnaId">The id of a genome.</param>
        public static QualaraDictionary<int, HashSet<char>> GetSnpsInRegion(Interval region, NumId genomeDnaId)
        {
            // Maps each zero-based position to the set of allele letters seen there across all
            // libraries on the genome. Being a HashSet, each letter is stored once per position.
            QualaraDictionary<int, HashSet<char>> results = new QualaraDictionary<int, HashSet<char>>();
            using (QualaraDb db = new QualaraDb(
                connectionString: MapDb.ConnectionString,
                readOnly: false,
                commandTextCache: null))
            {
                // The interval is zero-based and pos is one-based, so both ends are shifted by one
                // into an inclusive BETWEEN. A region of 0..99 reads pos 1..100.
                using (
                    var rs = QualaraDbHelper.SelectB(db,
                        @"select pos, var1, var2 from inf_snp 
               join lib_genome_pair using(lib_genome_pair_id)
               where genome_dna_id=:genomeDnaId
               and pos between :st and :en",
                        "genomeDnaId", genomeDnaId, "st", region.Left + 1, "en", region.Right + 1))
                {

                    while (rs.NextRow())
                    {
                        int position = rs.GetInt32("pos") - 1; // Make it zero based.
                        string var1 = rs.GetString("var1");
                        string var2 = rs.GetString("var2");
                        // Only the upper-cased first character of each allele is kept, and null
                        // alleles are skipped. "a" and "A" therefore count as one letter.
                        if (var1 != null)
                        {
                            results[position].Add(var1.ToUpper()[0]);
                        }

                        if (var2 != null)
                        {
                            results[position].Add(var2.ToUpper()[0]);
                        }
                    }
                }
            }
            return results;
        }



        /// <summary>
        /// Reads the five named columns that both the chromosome and the contig queries select.
        /// </summary>
        public static NgsBaseChromModel CreateNgsBaseChromModel(QualaraResultSet rs, bool requireChromNo = false)
        {
            var chromModel = new NgsBaseChromModel(rs.GetNumId("genome_dna_id")) {
                OrderNo = rs.GetInt32("order_no"),
                Name = rs.GetString("map_name"),
                MapId = rs.GetNumId("map_id"),
                Length = rs.GetInt32("end_pos")
            };

            return chromModel;
        }

        /// <summary>
        /// Loads <see cref="Contig"/> data based on the given collection of <paramref name="genomeDnaIds"/>
        /// </summary>
        /// <param name="genomeDnaIds">The genome_dna_ids</param>
        public static IList<NgsBaseChromModel> LoadContigs(QualaraDb db, ICollection<NumId> genomeDnaIds)
        {
            // A null or empty id collection returns an empty list without querying.
            if (genomeDnaIds == null || genomeDnaIds.Count < 1)
            {
                return new List<NgsBaseChromModel>();
            }

            // The query has no ORDER BY, so the order of the models follows whatever order the
            // database returns.
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, @"select gdv.genome_dna_id, end_pos, map_name, m.map_id, order_no from mk_map m
  join genome_dna_vw gdv on gdv.genome_dna_id = m.genome_dna_id
  where gdv.genome_dna_id in (:genomeDnaIds<list(numid)>)", "genomeDnaIds", genomeDnaIds))
            {
                return rs.Select(r => CreateNgsBaseChromModel(r)).ToList();
            }
        }

        public static IDictionary<string, NumId> GetIdsForDnaLibraryNames(QualaraDb db, ICollection<string> dnaLibraryNames)
        {
            // Null is rejected up front. An empty collection is allowed, and it is passed to
            // QueryUtils.SplitInClause like any other.
            if (dnaLibraryNames == null)
            {
                throw new ArgumentNullException("dnaLibraryNames");
            }

            Dictionary<string, NumId> idsByName = new Dictionary<string, NumId>();
            // Each section is bound as a separate IN list and queried separately, while all
            // results go into one dictionary.
            foreach (IEnumerable<string> section in
                QueryUtils.SplitInClause(dnaLibraryNames))
            {
                using (QualaraResultSet results =
                    db.SelectB(SELECT_IDS_FROM_LIBRARY_NAMES, "NameList", section.ToArray()))
                {
                    while (results.Read())
                    {
                        // Dictionary.Add throws if the same LIB_NAME comes back twice, such as two
                        // libraries sharing a name. Names with no matching library are simply
                        // absent from the result.
                        idsByName.Add(results["LIB_NAME"].ToString(),
                            new NumId(results["DNA_LIBRARY_ID"]));
                    }
                }
            }

            return idsByName;
        }

        /// <summary>
        /// Returns one entry per qualifier row, in database order. A library with no qualifiers, or
        /// an unknown id, gives an empty list.
        /// </summary>
        public static IList<DnaLibraryQualifierInfo> GetDnaLibraryQualifiersForDnaLibrary(QualaraDb db, NumId dnaLibraryId)
        {
            List<DnaLibraryQualifierInfo> result = new List<DnaLibraryQualifierInfo>();
            using (QualaraResultSet results =
                db.SelectB(SELECT_DNA_LIBRARY_QUALIFIER_INFO_FOR_LIBRARY_ID, "DnaLibraryId", dnaLibraryId))
            {
                while (results.NextRow())
                {
                    result.Add(new DnaLibraryQualifierInfo
                    {
                        DnaLibraryName = results.GetString("LIB_NAME"),
                        QualifierName = results.GetString("QUAL_NAME"),
                        QualifierValue = results.GetString("QUAL_VALUE")
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Matches by library name instead of id. Every library with that name contributes its
        /// qualifiers, each tagged with LIB_NAME.
        /// </summary>
        public static IList<DnaLibraryQualifierInfo> GetDnaLibraryQualifiersForDnaLibrary(QualaraDb db, string dnaLibraryName)
        {
            List<DnaLibraryQualifierInfo> result = new List<DnaLibraryQualifierInfo>();
            using (QualaraResultSet results =
                db.SelectB(SELECT_DNA_LIBRARY_QUALIFIER_INFO_FOR_LIBRARY_NAME, "DnaLibraryName",
                    dnaLibraryName))
            {
                while (results.NextRow())
                {
                    result.Add(new DnaLibraryQualifierInfo
                    {
                        DnaLibraryName = results.GetString("LIB_NAME"),
                        QualifierName = results.GetString("QUAL_NAME"),
                        QualifierValue = results.GetString("QUAL_VALUE")
                    });
                }
            }

            return result;
        }
    }
}
