/*
 * Builds Oracle SQL text for exporting annotation rows from gdna_annot. Every query is limited to
 * active rows that are not flagged wrong, and its shape follows the export source: one track, a
 * map set plus a track name, or a list of annotation ids. TrackIdExistsInAnnotTable chooses
 * between two join layouts: a direct join on ga.track_id, or reaching track through mk_map by
 * genome_dna_id and then by map_id and method. The Build methods read flags set either by the
 * constructor or by Setup, whichever ran last. The qualifier builders format clauses that
 * InitSqlBuilderForQualifiers stores, and the basic, sequence and qualifier queries share one
 * ordering on genome_dna_id, lft and annot_id.
 */
using System;
using System.Linq;
using Qualara.Db;
using JetBrains.Annotations;
using System.Collections.Generic;
using Qualara.Common;

namespace NorveRel.Export.QueryBuilder
{
    public class AnnotExportQuery : BaseExportQuery
    {
        public const string ANNOT_ID_COLUMN = "ga.annot_id";
        /// <summary>
        /// Takes the smaller of the two coordinates, so ordering follows the leftmost position
        /// whichever way round start and end are stored; start 500 and end 200 give lft 200.
        /// </summary>
        public const string LEFT_COLUMN = "least(annot_start, annot_end) as lft";
        public const string GENOME_DNA_ID_COLUMN = "ga.genome_dna_id";
        public const string METHOD_COLUMN = "method";

        /// <summary>
        /// Orders by the lft alias, so any query using it must also select LEFT_COLUMN or the same
        /// least() expression under that name; annot_id as the last key keeps rows of one
        /// annotation together.
        /// </summary>
        private static readonly string SORT_CLAUSE = "order by ga.genome_dna_id, lft, ga.annot_id";
        /// <summary>
        /// Starts with "and" so it can follow an existing WHERE condition; it compares annot_start
        /// and annot_end against the :leftPos and :rightPos binds through the base
        /// BuildRangeClause, and is used only when MapRegionIsSpecified.
        /// </summary>
        private static readonly string TRACK_REGION_CLAUSE = "and " + BuildRangeClause("annot_start", "annot_end", ":leftPos", ":rightPos");
        private const string TRACK_MAP_MAPSET_JOIN_CLAUSE = @"INNER JOIN mk_map ON ga.genome_dna_id = mk_map.genome_dna_id 
         JOIN track USING(map_id, method)
         JOIN map_set ms on ms.map_set_id = mk_map.map_set_id";

        /// <summary>
        /// When true, queries join track directly on ga.track_id; when false they reach mk_map by
        /// genome_dna_id and then track by map_id and method.
        /// </summary>
        public bool TrackIdExistsInAnnotTable { get; private set; }
        
        /// <summary>
        /// When true, the sequence query joins storage_config and selects storage_type and
        /// config_value.
        /// </summary>
        public bool StorageInfoExists { get; private set; }
        
        /// <summary>
        /// When true, the basic query also selects the method column.
        /// </summary>
        public bool SelectMethod { get; private set; }

        /// <summary>
        /// Maps each export column name to the SQL select expression used for it; MapSetName reads
        /// the ms alias, which every basic query variant joins as map_set, and Start and End come
        /// out as elem_start and elem_end.
        /// </summary>
        public AnnotExportQuery(bool trackIdExistsInAnnotTable, bool storageInfoExists, bool loadCdsMethod) : base()
        {
            TrackIdExistsInAnnotTable = trackIdExistsInAnnotTable;
            StorageInfoExists = storageInfoExists;
            SelectMethod = loadCdsMethod;

            SqlColumnName["AnnotId"] = ANNOT_ID_COLUMN;
            SqlColumnName["TrackName"] = "track_name";
            SqlColumnName["MapSetName"] = "ms.display_name as map_set_name";
            SqlColumnName["MapName"] = "map_name";
            SqlColumnName["Start"] = "annot_start as elem_start";
            SqlColumnName["End"] = "annot_end as elem_end";
            SqlColumnName["Strand"] = "ga.strand";
            SqlColumnName["CdsStart"] = "cds_start";
            SqlColumnName["CdsEnd"] = "cds_end";
        }

        /// <summary>
        /// All three flags start false, so until Setup runs, queries use the mk_map join layout, no
        /// storage join and no method column.
        /// </summary>
        public AnnotExportQuery() : this(false, false, false)
        {
        }

        /// <summary>
        /// Recomputes all three flags from the live schema and the request, replacing whatever the
        /// constructor set.
        /// </summary>
        public override void Setup(IQualaraDbConnection conn, IExportRequest req)
        {
            TrackIdExistsInAnnotTable = AnnotDb.CanLoadByTrackId(conn.Db);
            //storage info exists if: 1) genome_dna_vw.storage_id exists and 2) the storage_config and storage_type tables exist
            StorageInfoExists = QualaraDbHelper.TablesExist(conn.Db, new []{"storage_config", "storage_type"}) &&
                                QualaraDbHelper.ColumnExists(conn.Db, "genome_dna_vw", "storage_id", false);
            // The method column is needed only when a requested column is named exactly CdsLength;
            // string equality here is case-sensitive.
            SelectMethod = req.Columns.Any(c => Equals(c.Name, "CdsLength"));
        }

        /// <summary>
        /// Returns one SELECT for the current SourceType. In RowCountMode it adds no columns and no
        /// sort; otherwise it selects annot_id, lft and genome_dna_id first, then method if
        /// SelectMethod, then the requested fields through AddFields, and orders by SORT_CLAUSE.
        /// </summary>
        public override string BuildSqlForBasicColumns()
        {
            string sortClause = RowCountMode ? string.Empty : SORT_CLAUSE;
            if (!RowCountMode) {
                SelectBasicColumn(ANNOT_ID_COLUMN);
                SelectBasicColumn(LEFT_COLUMN);
                SelectBasicColumn(GENOME_DNA_ID_COLUMN);
                if (SelectMethod) {
                    SelectBasicColumn(METHOD_COLUMN);
                }
                AddFields();
            }

            switch (SourceType) {
                case ExportSourceType.SINGLE_TRACK:
                    // The region filter is applied only to single-track exports with a map region;
                    // the map-set and id-list variants never restrict by position.
                    string trackClause = MapRegionIsSpecified ? TRACK_REGION_CLAUSE : "";
                    if (!TrackIdExistsInAnnotTable) {
                        // Placeholders: {0} is the column list, {1} the optional region clause,
                        // {2} the sort clause, which is empty in row-count mode.
                        return string.Format(@"select {0}
FROM gdna_annot ga
INNER JOIN mk_map ON ga.genome_dna_id = mk_map.genome_dna_id 
         JOIN track USING(map_id, method)
         JOIN map_set ms on ms.map_set_id = mk_map.map_set_id
WHERE track_id = :trackId
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0) {1}
{2}", SqlColumnListString, trackClause, sortClause);
                    } else {
                        return string.Format(@"
select {0}
from gdna_annot ga
join track tr on  tr.track_id = ga.track_id
join mk_map mmp on mmp.map_id = tr.map_id
join map_set ms on ms.map_set_id = mmp.map_set_id
WHERE tr.track_id = :trackId
AND ga.is_active = 1 AND (ga.is_wrong is null or ga.is_wrong = 0) {1}
{2}", SqlColumnListString, trackClause, sortClause).Trim();
                    }
                // Filters by map set and track name rather than track id, so annotations from
                // every track of that name on any map in the set are returned.
                case ExportSourceType.MAP_SET:
                    if (!TrackIdExistsInAnnotTable) {
                        return string.Format(@"
select {0}
FROM gdna_annot ga
INNER JOIN mk_map ON ga.genome_dna_id = mk_map.genome_dna_id 
JOIN track USING(map_id, method)
JOIN map_set ms on ms.map_set_id = mk_map.map_set_id
WHERE mk_map.map_set_id = :mapSetId AND track_name= :trackName
AND ga.is_active = 1 AND (ga.is_wrong is null or ga.is_wrong = 0)
{1}", SqlColumnListString, sortClause).Trim();
                    } else {
                        return
                            string.Format(@"
select {0}
from gdna_annot ga
join track tr on  tr.track_id = ga.track_id
join mk_map mmp on mmp.map_id = tr.map_id
join map_set ms on ms.map_set_id = mmp.map_set_id
WHERE ms.map_set_id = :mapSetId AND track_name= :trackName
AND ga.is_active = 1 AND (ga.is_wrong is null or ga.is_wrong = 0)
{1}", SqlColumnListString, sortClause);
                    }
                // The map and track joins are inner joins, so an id whose annotation has no
                // matching track, map or map set yields no row.
                case ExportSourceType.ID_LIST:
                    if (!TrackIdExistsInAnnotTable) {
                        return string.Format(@"
select {0}
FROM gdna_annot ga
INNER JOIN mk_map ON ga.genome_dna_id = mk_map.genome_dna_id 
         JOIN track USING(map_id, method)
         JOIN map_set ms on ms.map_set_id = mk_map.map_set_id
WHERE ga.is_active = 1 AND (ga.is_wrong is null or ga.is_wrong = 0)
AND ga.annot_id IN (:itemIds<list(numid)>)
{1}", SqlColumnListString, sortClause).Trim();
                    } else {
                        return string.Format(@"
select {0}
from gdna_annot ga
join track tr on  tr.track_id = ga.track_id
join mk_map mmp on mmp.map_id = tr.map_id
join map_set ms on ms.map_set_id = mmp.map_set_id
WHERE ga.is_active = 1 AND (ga.is_wrong is null or ga.is_wrong = 0)
AND ga.annot_id IN (:itemIds<list(numid)>)
{1}", SqlColumnListString, sortClause).Trim();    
                    }
                default:
                    // Any other source type is rejected here.
                    throw new ExportException("Unexpected SourceType " + SourceType + " in " + GetType().Name);
            }
        }

        /// <summary>
        /// Builds a query returning one row per fragment of each annotation, through the join to
        /// gdna_annot_frag. Each row carries the annotation coordinates, seq_len from
        /// genome_dna_vw, the CDS bounds, the fragment bounds as estart and eend, and storage_type
        /// and config_value when StorageInfoExists. It ignores RowCountMode and always sorts, so
        /// all fragment rows of one annotation are adjacent, though the sort does not fix their
        /// order among themselves.
        /// </summary>
        public string BuildSqlForSequences()
        {
            List<string> hints = new List<string>();

            List<string> selectColumns = new List<string>
            {
                GENOME_DNA_ID_COLUMN,
                LEFT_COLUMN,
                ANNOT_ID_COLUMN,
                "annot_start",
                "annot_end",
                "gdv.seq_len",
            };
            if (StorageInfoExists) {
                selectColumns.Add("storage_type");
                selectColumns.Add("config_value");
            }

            selectColumns.AddRange(new[] {
                "cds_start",
                "cds_end",
                "gaf.start_pos estart",
                "gaf.end_pos eend"
            });
            // The fragment index hint is always added because every variant joins gdna_annot_frag
            // as gaf.
            hints.Add("index(gaf gdna_annot_frag_annot_idx)");
            string exonClause = "join gdna_annot_frag gaf on gaf.annot_id = ga.annot_id";

            if (SourceType == ExportSourceType.MAP_SET || SourceType == ExportSourceType.SINGLE_TRACK) {
                if (!TrackIdExistsInAnnotTable) {
                    // Only the mk_map layout reaches gdna_annot by genome_dna_id, so only there is
                    // the ga index hint added.
                    hints.Add("index(ga gdna_annot_gd_idx)");
                }
            }

            // Because the CountRows() that is called by the interface is done without including the Columns, the selected columns
            // might get wrong
            if (SourceType == ExportSourceType.ID_LIST && !selectColumns.Contains(METHOD_COLUMN)) {
                // ID_LIST queries select method as well.
                selectColumns.Add(METHOD_COLUMN);
            }

            string hintClause = hints.Count > 0 ? "/*+ " + hints.JoinString(" ") + "*/ " : string.Empty;
            string selectClause = "select " + hintClause + selectColumns.JoinString(", ");
            string fromClause;
            string whereClause;
            List<string> joinClause = new List<string>();
            string queryWhereClause;
            // Each case fills fromClause, joinClause and whereClause; the activity filter and the
            // sort are appended after the switch for every case.
            switch (SourceType) {
                case ExportSourceType.SINGLE_TRACK:
                    string trackClause = MapRegionIsSpecified ? TRACK_REGION_CLAUSE : string.Empty;
                    if (TrackIdExistsInAnnotTable) {
                        fromClause = "FROM gdna_annot ga";
                        joinClause.Add("join genome_dna_vw gdv on gdv.genome_dna_id = ga.genome_dna_id");
                        if (StorageInfoExists) {
                            joinClause.Add("join storage_config sc on sc.storage_id = gdv.storage_id");
                        }
                        joinClause.Add("join track tr on tr.track_id = ga.track_id");
                        if (!string.IsNullOrEmpty(exonClause)) { 
                            joinClause.Add(exonClause);    
                        }
                        // Trim drops the trailing space when no region clause is present.
                        whereClause = ("where tr.track_id = :trackId " + trackClause).Trim();
                    } else {
                        // In this layout the query starts from mk_map and joins track last on
                        // map_id and method, after gdna_annot and its fragments have been joined.
                        fromClause = "FROM mk_map";
                        joinClause.Add("join gdna_annot ga on ga.genome_dna_id = mk_map.genome_dna_id");
                        joinClause.Add("join genome_dna_vw gdv on gdv.genome_dna_id = ga.genome_dna_id");
                        if (StorageInfoExists) {
                            joinClause.Add("join storage_config sc on sc.storage_id = gdv.storage_id");
                        }
                        if (!string.IsNullOrEmpty(exonClause)) {
                            joinClause.Add(exonClause);
                        }
                        joinClause.Add("join track using(map_id, method)");
                        whereClause = ("where track_id = :trackId " + trackClause).Trim();
                    }
                    break;
                case ExportSourceType.MAP_SET:
                    // No map_set join is needed because only map_set_id is filtered, and the basic
                    // query shows mk_map carrying that column.
                    whereClause = "where map_set_id = :mapSetId AND track_name = :trackName";
                    if (TrackIdExistsInAnnotTable) {
                        fromClause = "FROM gdna_annot ga";
                        joinClause.Add("join genome_dna_vw gdv on gdv.genome_dna_id = ga.genome_dna_id");
                        if (StorageInfoExists) {
                            joinClause.Add("join storage_config sc on sc.storage_id = gdv.storage_id");
                        }
                        joinClause.Add("join track tr on tr.track_id = ga.track_id");
                        joinClause.Add("join mk_map mmp on mmp.map_id = tr.map_id");
                        if (!string.IsNullOrEmpty(exonClause)) {
                            joinClause.Add(exonClause);
                        }
                    } else {
                        fromClause = "from mk_map";
                        joinClause.Add("join gdna_annot ga on ga.genome_dna_id = mk_map.genome_dna_id");
                        joinClause.Add("join genome_dna_vw gdv on gdv.genome_dna_id = ga.genome_dna_id");
                        if (StorageInfoExists) {
                            joinClause.Add("join storage_config sc on sc.storage_id = gdv.storage_id");
                        }
                        if (!string.IsNullOrEmpty(exonClause)) {
                            joinClause.Add(exonClause);
                        }
                        joinClause.Add("join track using(map_id, method)");
                    }
                    break;
                case ExportSourceType.ID_LIST:
                    // The id-list variant joins no track or map, so annotations are found without
                    // any track check.
                    whereClause = "where ga.annot_id IN (:itemIds<list(numid)>)";

                    fromClause = "FROM gdna_annot ga";
                    joinClause.Add("join genome_dna_vw gdv on gdv.genome_dna_id = ga.genome_dna_id");
                    if (StorageInfoExists) {
                        joinClause.Add("join storage_config sc on sc.storage_id = gdv.storage_id");
                    }
                    if (!string.IsNullOrEmpty(exonClause)) {
                        joinClause.Add(exonClause);
                    }
                    break;
                default:
                    throw new ExportException("Unexpected SourceType " + SourceType + " in " + GetType().Name);
            }

            // nvl(is_wrong, 0) = 0 is the same test as the "is null or = 0" form used in the other
            // queries.
            queryWhereClause = whereClause + " and ga.is_active = 1 and nvl(is_wrong, 0) = 0";
            // Parts are separated by CRLF and join lines by Environment.NewLine; Trim removes the
            // leading CRLF and the one after SORT_CLAUSE.
            return ("\r\n"
        + selectClause + "\r\n"
        + fromClause + "\r\n"
        + joinClause.JoinString(Environment.NewLine) + "\r\n"
        + queryWhereClause + "\r\n"
        + SORT_CLAUSE + "\r\n")
            .Trim();
        }

        /// <summary>
        /// Returns a query for the method of the exported track. For MAP_SET it yields one row per
        /// matching active annotation without distinct, so the same method can repeat. SINGLE_TRACK
        /// reads the track row directly, and any other source type throws ArgumentException.
        /// </summary>
        public string BuildSqlForTrackMethod()
        {
            switch (SourceType) {
                case ExportSourceType.MAP_SET:
                    if (!TrackIdExistsInAnnotTable) {
                        return string.Format(@"
select tr.method from
mk_map mmp
JOIN gdna_annot ga ON ga.genome_dna_id = mmp.genome_dna_id
JOIN track tr on tr.map_id = mmp.map_id and tr.method = ga.method
WHERE map_set_id = :mapSetId AND track_name = :trackName
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)").Trim();
                    } else {
                        return string.Format(@"
select tr.method from
gdna_annot ga
join track tr on tr.track_id = ga.track_id
join mk_map mmp on mmp.map_id = tr.map_id
WHERE map_set_id = :mapSetId AND track_name = :trackName
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)").Trim();
                    }
                case ExportSourceType.SINGLE_TRACK:
                    return "select method from track where track_id = :trackId";
                default:
                    throw new ArgumentException("Unsupported SourceType: " + SourceType);
            }
        }

        /// <summary>
        /// Returns a query listing each qualifier name found on the source's active, not-wrong
        /// annotations; it switches on the argument's SourceType, not on the SourceType property,
        /// and applies no region filter.
        /// </summary>
        public override string BuildDistinctQualifierJoin(IExportSourceInfo source)
        {
            switch (source.SourceType) {
                case ExportSourceType.MAP_SET:
                    if (!TrackIdExistsInAnnotTable) {
                        return string.Format(@"
select distinct qualifier
from genbank_annot_qualifier gaq
JOIN gdna_annot ga on ga.annot_id = gaq.annot_id
JOIN mk_map ON mk_map.genome_dna_id = ga.genome_dna_id 
JOIN track USING(map_id, method)
WHERE map_set_id = :mapSetId and track_name= :trackName
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)").Trim();
                    } else {
                        return string.Format(@"
select distinct qualifier
from genbank_annot_qualifier gaq
JOIN gdna_annot ga on ga.annot_id = gaq.annot_id
JOIN track tr on tr.track_id = ga.track_id
join mk_map mmp on mmp.map_id = tr.map_id
WHERE map_set_id = :mapSetId and track_name= :trackName
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)").Trim();
                    }

                case ExportSourceType.SINGLE_TRACK:
                    if (!TrackIdExistsInAnnotTable) {
                        return string.Format(@"
select distinct qualifier
from genbank_annot_qualifier gaq
JOIN gdna_annot ga on ga.annot_id = gaq.annot_id
JOIN mk_map ON mk_map.genome_dna_id=ga.genome_dna_id 
JOIN track USING(map_id, method)
where track.track_id = :trackId
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)").Trim();
                    } else {
                        return string.Format(@"
select distinct qualifier
from genbank_annot_qualifier gaq
JOIN gdna_annot ga on ga.annot_id = gaq.annot_id
JOIN track tr on tr.track_id = ga.track_id
where tr.track_id = :trackId
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)").Trim();
                    }
                case ExportSourceType.ID_LIST:
                    return string.Format(@"
select distinct qualifier
from genbank_annot_qualifier gaq
JOIN gdna_annot ga on ga.annot_id = gaq.annot_id
WHERE ga.annot_id in (:itemIds<list(numid)>)
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)").Trim();
                default:
                    throw new ArgumentException(string.Format("Unsupported source type: {0}", source.SourceType));
            }
        }

        /// <summary>
        /// These names match the qualifier table and its name and value columns as they appear in
        /// this class's queries.
        /// </summary>
        public override string GetQualifierTableName()
        {
            return "genbank_annot_qualifier";
        }

        public override string GetQualifierNameColumn()
        {
            return "qualifier";
        }

        public override string GetQualifierValueColumn()
        {
            return "value";
        }

        /// <summary>
        /// Stores the select, name-filter and sort clauses that BuildSqlForQualTrack,
        /// BuildSqlForQualMapSet and BuildSqlForQualIdList format in, so it must be called before
        /// them.
        /// </summary>
        public override void InitSqlBuilderForQualifiers(IEnumerable<string> qualNames, bool distinctNamesOnly)
        {
            DistinctNamesOnly = distinctNamesOnly;
            // Name-only mode selects distinct qualifier names with no name filter and no sort, and
            // also suppresses the region clause in BuildSqlForQualTrack.
            if (distinctNamesOnly) {
                SelectClause = string.Format("distinct qualifier");
                QualNameClause = string.Empty;
                SortClause = string.Empty;
            } else {
                // Repeats LEFT_COLUMN's expression inline so SORT_CLAUSE can order by lft, giving
                // qualifier rows the same ordering as basic and sequence rows.
                SelectClause = "ga.genome_dna_id, least(annot_start, annot_end) as lft, ga.annot_id, qualifier, value";
                QualNameClause = "and qualifier in (:qualNames<list(varchar)>) ";
                // qualNames is enumerated once into an array for the :qualNames list bind; a null
                // qualNames throws here.
                BindVariables[QUAL_LIST_BIND_VAR] = qualNames.ToArray();
                SortClause = SORT_CLAUSE;
            }
        }

        /// <summary>
        /// Placeholders: {1} is the region clause, {2} the qualifier-name filter and {3} the sort
        /// clause; each may be empty.
        /// </summary>
        public override string BuildSqlForQualTrack()
        {
            string trackClause = MapRegionIsSpecified && !DistinctNamesOnly ? TRACK_REGION_CLAUSE : string.Empty;
            if (TrackIdExistsInAnnotTable) {
                return string.Format(@"
select {0}
from genbank_annot_qualifier gaq
JOIN gdna_annot ga on ga.annot_id = gaq.annot_id
JOIN track tr on tr.track_id = ga.track_id
WHERE tr.track_id = :trackId {1} {2}
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)
{3}
", SelectClause, trackClause, QualNameClause, SortClause).Trim();    
            } else {
                return string.Format(@"
select {0}
from genbank_annot_qualifier gaq
JOIN gdna_annot ga on ga.annot_id = gaq.annot_id
JOIN mk_map ON mk_map.genome_dna_id=ga.genome_dna_id 
JOIN track USING(map_id, method)
WHERE track_id = :trackId {1} {2}
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)
{3}", SelectClause, trackClause, QualNameClause, SortClause).Trim();
            }
        }

        /// <summary>
        /// Same shape as the track version, but filtered by map set and track name, with no region
        /// clause.
        /// </summary>
        public override string BuildSqlForQualMapSet()
        {
            if (TrackIdExistsInAnnotTable) {
                return string.Format(@"
select {0}
from genbank_annot_qualifier gaq
JOIN gdna_annot ga on ga.annot_id = gaq.annot_id
JOIN track tr on tr.track_id = ga.track_id
join mk_map mmp on mmp.map_id = tr.map_id
WHERE map_set_id = :mapSetId AND track_name= :trackName {1}
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)
{2}
", SelectClause, QualNameClause, SortClause).Trim();
            } else {
                return string.Format(@"
select {0}
from genbank_annot_qualifier gaq
JOIN gdna_annot ga on ga.annot_id = gaq.annot_id
JOIN mk_map ON mk_map.genome_dna_id=ga.genome_dna_id 
JOIN track USING(map_id, method)
WHERE map_set_id = :mapSetId AND track_name= :trackName {1}
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)
{2}", SelectClause, QualNameClause, SortClause).Trim();
            }
        }

        /// <summary>
        /// Filters by the :itemIds list and joins no track, so the layout flag does not affect this
        /// query.
        /// </summary>
        public override string BuildSqlForQualIdList()
        {
            return string.Format(@"
select {0}
from genbank_annot_qualifier gaq
JOIN gdna_annot ga on ga.annot_id = gaq.annot_id
WHERE ga.annot_id in (:itemIds<list(numid)>) {1}
AND ga.is_active = 1 AND (is_wrong is null or is_wrong = 0)
{2}
", SelectClause, QualNameClause, SortClause).Trim();
        }
    }
}
