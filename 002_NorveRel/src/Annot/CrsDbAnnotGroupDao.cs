/*
 * Reads active gene annotations from annotation tracks, clusters them into annotation groups, and
 * writes the groups, their member links and their names back to the database. UpdateGroups drives
 * the work: it counts candidate annotations, walks each map set, then each track from
 * GetTrackIdListForGroups, then both strands through GetAnnotationsWithNamesForTrack, and feeds
 * the sorted annotations one by one into an AnnotationGroup until that group refuses one. Finished
 * groups pass through AddGroup, which checks their layout, and StoreGroupsToDb writes them with a
 * commit after each full batch. EraseOldGroups removes groups again. The last two methods count
 * and fill in groups that have no primary name row. Most queries take organism, map set accession
 * and track name filters through AnnotTrackQuery.SetTrackClause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.IO;
using Qualara.Threading;
using JetBrains.Annotations;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Annot {
    /// <summary>
    /// Each public method opens its own connection through the base class. The lazy iterators keep
    /// theirs open until enumeration ends or the enumerator is disposed.
    /// </summary>
    public class CrsDbAnnotGroupDao : CrsDbDao, IAnnotGroupDao {
        /// <summary>
        /// Minimum gap in stopwatch milliseconds between two progress reports. Every report site
        /// compares the elapsed time with lastLogTime and resets it after reporting, so a long run
        /// reports roughly once per second rather than once per annotation.
        /// </summary>
        private const int PROGRESS_UPDATE_DELAY_MILLIS = 1000;
        /// <summary>
        /// Serves as the term limit of the group bulk insert and as the batch size in UpdateGroups.
        /// Once 500 finished groups have piled up, they are handed to StoreGroupsToDb together.
        /// </summary>
        private const int MAX_GROUPS_IN_ONE_INSERT = 500;

        /// <summary>
        /// FROM fragment shared by the counting and track-listing queries. The gene-name view is
        /// left outer joined, so annotations that have no name row still match.
        /// </summary>
        private static readonly string ANNOT_JOIN =
            "map_set ms\r\n" +
            "   join mk_map mm on mm.map_set_id = ms.map_set_id\r\n" +
            "   join track t on t.map_id = mm.map_id\r\n" +
            "   join gdna_annot ga on ga.genome_dna_id = mm.genome_dna_id \r\n" +
            "   join organism o on o.id = ms.organism_id\r\n" +
            "   left outer join (" + OrganismConfigDb.GENE_NAME_VIEW + ") gn on gn.annot_id = ga.annot_id ";

        /// <summary>
        /// Selects active, not-flagged annotations on annotation-type tracks. The ga.method =
        /// t.method test ties each annotation to the track whose method produced it, and nvl makes
        /// a NULL is_wrong count as 0, so such rows are not wrong.
        /// </summary>
        private static readonly string ANNOT_TRACK_CLAUSE =
            " ms.is_active = 1 \r\n" +
            "         and ga.is_active = 1 \r\n" +
            "         and nvl(ga.is_wrong, 0) = 0  and ga.method = t.method \r\n" +
            "    and t.track_type = '" + TrackType.ANNOT_TRACK.ToString() + "' ";

        private static readonly string IS_ACTIVE_CLAUSE =
            " ms.is_active = 1 \r\n" +
            "         and ga.is_active = 1 \r\n" +
            "         and nvl(ga.is_wrong, 0) = 0 ";

        private static readonly string ORGANISM_CONFIG_CLAUSE =
            " (" + OrganismConfigDb.GENE_NAME_VIEW + ") gn on gn.annot_id = ga.annot_id ";

        private static readonly string QUERY_BASE =
            "select \r\n" +
            "   t.track_id\r\n" +
            "   , ga.annot_id as annot_id\r\n" +
            "   , ga.annot_start as start_pos\r\n" +
            "   , ga.annot_end as end_pos\r\n" +
            "   , ga.strand\r\n" +
            "   , {0} as annot_name\r\n" +
            "   , {1} as annot_name_qual\r\n" +
            "from \r\n" +
            "   gdna_annot ga\r\n" +
            "   join mk_map mm on ga.genome_dna_id = mm.genome_dna_id\r\n" +
            "   join map_set ms on mm.map_set_id = ms.map_set_id\r\n" +
            "   join track t on t.map_id = mm.map_id \r\n" +
            "   {2} join " + ORGANISM_CONFIG_CLAUSE;

        /// <summary>
        /// Optional sink for progress and error messages. Every use goes through ?., so leaving it
        /// null silences all messages without changing the results.
        /// </summary>
        public IMessageLogger ErrorLogger { get; set; }

        /// <summary>
        /// Maps the enum to the physical table name that is spliced into DML and COUNT statements.
        /// Any other enum value yields an empty string.
        /// </summary>
        public static string GetTableName(AnnotGroupTable table) {
            switch (table) {
                case AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP:
                    return "GDNA_ANNOT_GROUP";
                case AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP_NAME:
                    return "GDNA_ANNOT_GROUP_NAME";
            }
            return "";
        }

        /// <summary>
        /// With no filter, this clears every group. With any filter, it only clears groups that are
        /// referenced by annotations on matching annotation tracks.
        /// </summary>
        public void EraseOldGroups(string organismName = null, string mapSetAccession = null, string trackName = null) {
            if (!string.IsNullOrEmpty(mapSetAccession) || !string.IsNullOrEmpty(organismName) || !string.IsNullOrEmpty(trackName)) {
                // The filtered path first collects the distinct group ids used by the matching
                // annotations, reading them on a connection that is closed before the deletes
                // start.
                var query = new AnnotTrackQuery(
                    "select distinct ga.group_id from gdna_annot ga\r\n" +
                    "join track t using(track_id)\r\n" +
                    "join mk_map using(map_id)\r\n" +
                    "join map_set ms using(map_set_id)\r\n" +
                    "join organism o on o.id=ms.organism_id", $@"ms.is_active = 1 
            and ga.is_active = 1
            and nvl(ga.is_wrong,0) = 0 
            and t.track_type = '{TrackType.ANNOT_TRACK}' 
and ga.group_id is not null");
                // Blank or null filter arguments are passed through as they are. Only the
                // non-empty ones are expected to narrow the query.
                query.SetTrackClause(organismName, mapSetAccession, trackName);
                var groupIds = new List<NumId>();
                using (var conn = OpenConnection(false))
                using (var rs = conn.Db.SelectB(query.BuildSql(), query.BuildBindVars())) {
                    while (rs.MoveNext())
                        groupIds.Add(rs.GetNumId("group_id"));
                }
                ErrorLogger?.WriteLine($"{groupIds.Count:N0} to delete");
                if (groupIds.Count > 0) {
                    // SplitInClause cuts the id list into chunks for the list-bound IN clause.
                    // CommitAndBegin commits each chunk, so a failure rolls back only the chunk in
                    // progress and leaves earlier chunks deleted.
                    using (var conn = OpenConnection(false))
                        try {
                            conn.Db.BeginTransaction();

                            foreach (var ids in groupIds.SplitInClause()) {
                                // Annotation references are cleared first so that no annotation is
                                // left pointing at a removed group. The name rows, which carry the
                                // group_id, go before the group rows they belong to.
                                conn.Db.DmlB("update gdna_annot SET group_id = NULL where group_id in (:groupIdList<list(numid)>)",
                                             "groupIdList", ids);
                                conn.Db.DmlB("delete from " + GetTableName(AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP_NAME) +
                                             " where group_id in (:groupIdList<list(numid)>)", "groupIdList", ids);
                                conn.Db.DmlB("delete from " + GetTableName(AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP) +
                                             " where group_id in (:groupIdList<list(numid)>)", "groupIdList", ids);
                                conn.Db.CommitAndBegin();
                            }
                            conn.Db.Commit();
                        } catch {
                            conn.Db.Rollback();
                            throw;
                        }
                }
            }
            else {
                // Unfiltered path: it detaches every annotation and empties both group tables in
                // one try block.
                using (var conn = OpenConnection(false)) {
                    try {
                        conn.BeginTransaction();
                        conn.Db.DmlB("UPDATE gdna_annot SET group_id = NULL");
                        conn.Db.DmlB("TRUNCATE TABLE " + GetTableName(AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP_NAME));
                        conn.Db.DmlB("delete from " + GetTableName(AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP));
                        conn.Commit();
                    } catch {
                        conn.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Counts distinct annotations through ANNOT_JOIN, so the track method must match. With
        /// replace false, only annotations not yet in a group are counted. It returns 0 when no row
        /// comes back.
        /// </summary>
        public int GetAnnotationCount(string organismName = null, string mapSetAccession = null, string trackName = null, bool replace = false) {
            using (var conn = OpenConnection(false)) {
                var query = new AnnotTrackQuery(
                    "select count(distinct ga.annot_id) as c from " + ANNOT_JOIN,
                    ANNOT_TRACK_CLAUSE + (replace ? string.Empty : " and ga.group_id is NULL"));
                query.SetTrackClause(organismName, mapSetAccession, trackName);
                using (var rs = conn.Db.SelectB(query.BuildSql(), query.BuildBindVars())) {
                    if (rs.MoveNext())
                        return rs.GetInt32(0);
                }
            }

            return 0;
        }

        /// <summary>
        /// Same count as GetAnnotationCount, but tracks are joined by track_id with no method
        /// match, over its own join. UpdateGroups uses this variant for its TotalItems.
        /// </summary>
        public int GetAnnotationCount1(string organismName = null, string mapSetAccession = null, string trackName = null, bool replace = false) {
            using (var conn = OpenConnection(true)) {
                var query = new AnnotTrackQuery(
                    "select count(distinct ga.annot_id) from gdna_annot ga\r\n" +
                    "join track t using(track_id)\r\n" +
                    "join mk_map using(map_id)\r\n" +
                    "join map_set ms using(map_set_id)\r\n" +
                    "join organism o on o.id=ms.organism_id", $@"ms.is_active = 1 
            and ga.is_active = 1
            and nvl(ga.is_wrong,0) = 0 
            and t.track_type = '{TrackType.ANNOT_TRACK}' " + (replace ? string.Empty : " and ga.group_id is NULL"));
                query.SetTrackClause(organismName, mapSetAccession, trackName);
                using (var rs = conn.Db.SelectB(query.BuildSql(), query.BuildBindVars())) {
                    if (rs.MoveNext())
                        return rs.GetInt32(0);
                }
            }

            return 0;
        }

        /// <summary>
        /// Lists the matching annotation tracks together with their map set and map. DISTINCT
        /// collapses the per-annotation rows of ANNOT_JOIN to one row per track and map.
        /// </summary>
        public IEnumerable<TrackShortInfo> GetTrackShortInfoList(string organismName = null, string mapSetAccession = null, string trackName = null) {
            var query = new AnnotTrackQuery($@"
select 
   distinct t.track_id
   , t.track_name
   , ms.map_set_id
   , ms.display_name as map_set_name
   , ms.accession_no as map_set_accession
   , mm.map_id
   , mm.map_name
   , mm.accession_no as map_accession
from " + ANNOT_JOIN, ANNOT_TRACK_CLAUSE);
            query.SetTrackClause(organismName, mapSetAccession, trackName);
            using (var conn = OpenConnection(false))
            using (var rs = conn.Db.SelectB(query.BuildSql(), query.BuildBindVars()))
            while (rs.MoveNext()) {
                var result = new TrackShortInfo {
                    TrackId = rs.GetNumId("track_id"),
                    Name = rs.GetString("track_name"),
                    MapSetAccession = rs.GetString("map_set_accession"),
                    MapSetName = rs.GetString("map_set_name"),
                    MapSetId = rs.GetNumId("map_set_id"),
                    MapAccession = rs.GetString("map_accession"),
                    MapName = rs.GetString("map_name"),
                    MapId = rs.GetNumId("map_id")
                };

                // When a map set or map has no accession number, its display name is returned in
                // its place, so callers always get an identifier when a name exists.
                if (result.MapSetAccession == null)
                    result.MapSetAccession = result.MapSetName;

                if (result.MapAccession == null)
                    result.MapAccession = result.MapName;

                yield return result;
            }
        }

        /// <summary>
        /// Overload that filters by names. It delegates with a null map set id, so the name-based
        /// track clause is used.
        /// </summary>
        public IEnumerable<NumId> GetTrackIdList(string organismName = null, string mapSetAccession = null, string trackName = null, bool whereGroupIsNull = true) {
            return GetTrackIdListInternal(organismName, mapSetAccession, null, trackName, whereGroupIsNull);
        }

        /// <summary>
        /// Overload that filters by map set id. The organism and accession filters are dropped in
        /// favour of the id.
        /// </summary>
        public IEnumerable<NumId> GetTrackIdList(NumId mapSetId, string trackName = null, bool whereGroupIsNull = true) {
            return GetTrackIdListInternal(null, null, mapSetId, trackName, whereGroupIsNull);
        }

        /// <summary>
        /// Returns the distinct annotation tracks through ANNOT_JOIN. When whereGroupIsNull is set,
        /// only tracks that still have ungrouped annotations are returned. A non-null mapSetId
        /// takes priority over the name filters.
        /// </summary>
        private IEnumerable<NumId> GetTrackIdListInternal([CanBeNull] string organismName, [CanBeNull] string mapSetAccession, NumId? mapSetId, [CanBeNull] string trackName, bool whereGroupIsNull) {
            var query = new AnnotTrackQuery("select distinct t.track_id from " + ANNOT_JOIN, ANNOT_TRACK_CLAUSE);
            if (whereGroupIsNull)
                query.AddWhere(" ga.group_id is NULL ");
            if (mapSetId != null)
                query.SetTrackClause(mapSetId.Value, trackName);
            else
                query.SetTrackClause(organismName, mapSetAccession, trackName);
            using (var conn = OpenConnection(false))
            using (var rs = conn.Db.SelectB(query.BuildSql(), query.BuildBindVars()))
            while (rs.MoveNext())
               yield return rs.GetNumId("track_id");
        }

        /// <summary>
        /// Track list that UpdateGroups uses. It joins annotations by track_id and also requires
        /// t.method = ga.method. With whereGroupIsNull set, a track appears only while it still
        /// holds ungrouped annotations.
        /// </summary>
        public IEnumerable<NumId> GetTrackIdListForGroups(string organismName = null, string mapSetAccession = null, string trackName = null, bool whereGroupIsNull = true) {
            var query = new AnnotTrackQuery(
                "select distinct track_id from track t\r\n" +
                "join gdna_annot ga using(track_id)\r\n" +
                "join mk_map mp using(map_id)\r\n" +
                "join map_set ms using(map_set_id)\r\n" +
                "join organism o on o.id=ms.organism_id", $@"ms.is_active = 1 
            and ga.is_active = 1
            and nvl(ga.is_wrong,0) = 0 
            and t.track_type = '{TrackType.ANNOT_TRACK}' and t.method=ga.method");
            if (whereGroupIsNull)
                query.AddWhere(" ga.group_id is NULL ");
            query.SetTrackClause(organismName, mapSetAccession, trackName);
            using (var conn = OpenConnection(false))
            using (var rs = conn.Db.SelectB(query.BuildSql(), query.BuildBindVars()))
            while (rs.MoveNext())
                yield return rs.GetNumId("track_id");
        }

        /// <summary>
        /// Reads the primary annotation id and primary name of each stored group on a track.
        /// ORI.DIR and ORI.OPP narrow the rows by coordinate order, and any other value returns all
        /// of them.
        /// </summary>
        public IList<AnnotNameInfo> LoadGroupsForTrack(NumId trackId, ORI strand = ORI.NO) {
            var query = new SimpleQueryBuilder("select primary_annot_id, primary_name from gdna_annot_group ");
            query.AddWhere("track_id = :trackId", "trackId", trackId);
            switch (strand) {
                case ORI.DIR:
                    // Strand is inferred from coordinate order: start not greater than end means
                    // forward, end less than start means reverse. ORI.NO applies no strand
                    // filter.
                    query.AddWhere("start_pos <= end_pos");
                    break;
                case ORI.OPP:
                    query.AddWhere("end_pos < start_pos");
                    break;
            }

            using (var conn = OpenConnection(true)) {
                var result = new List<AnnotNameInfo>();
                using (var rs = conn.Db.SelectB(query.BuildSql(), query.BuildBindVars())) {
                    while (rs.NextRow()) {
                        result.Add(new AnnotNameInfo {
                            PrimaryAnnotId = rs.GetNumId("primary_annot_id"),
                            Name = rs.GetString("primary_name")
                        });
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Streams one AnnotShortInfo per annotation on one track and strand, with the name
        /// qualifiers collected from the qualifier table. With an empty qualifier list, the join
        /// has no qualifier filter and every qualifier of the annotation is collected.
        /// </summary>
        public IEnumerable<AnnotShortInfo> GetAnnotationsWithNamesForTrack(NumId trackId, ORI strand, [NotNull] IList<string> geneNameQualifiers, bool whereGroupIsNull = true) {
            var nameClauseExists = geneNameQualifiers.Any();
            var trackClause = $@"ms.is_active = 1
and ga.is_active = 1
and nvl(ga.is_wrong,0) = 0
and track_type = '{TrackType.ANNOT_TRACK}' ";
            // The qualifier table is left outer joined, so an annotation with no matching
            // qualifier still yields one row, with null name and qualifier.
            var query = new AnnotTrackQuery($@"select
track_id
   , ga.annot_id as annot_id
   , ga.annot_start as start_pos
   , ga.annot_end as end_pos
   , ga.strand
   , gaq.value as annot_name
   , gaq.qualifier as annot_name_qual
from
   gdna_annot ga
join track t using(track_id)
join mk_map mm using(map_id)
join map_set ms using(map_set_id) 
left outer join genbank_annot_qualifier gaq on (gaq.annot_id = ga.annot_id" + 
(nameClauseExists ? " and gaq.qualifier in (:qn<list(varchar)>))" : ")"), trackClause);

            if (whereGroupIsNull)
                query.AddWhere(" ga.group_id is NULL ");

            query.AddWhere(" track_id = :trackId ", "trackId", trackId);
            // The strand is compared with the character value of the ORI enum, so ga.strand must
            // hold that same single character.
            query.AddWhere(" ga.strand = :strand ", "strand", (char)strand);
            if (nameClauseExists)
                query.BindVars["qn"] = geneNameQualifiers;
            // Ordering by annot_id keeps all qualifier rows of one annotation next to each other,
            // which the merge loop below depends on.
            query.OrderBy = " ga.annot_id ";

            using (var conn = OpenConnection(true))
            using (var rs = conn.Db.SelectB(query.BuildSql(), query.BuildBindVars())) {
                // A placeholder with null Qualifiers marks that no annotation has been started
                // yet. Rows for the same id are appended to the current item. A new id yields the
                // finished item and starts a fresh one. Example: rows (5, gene, abcA), (5,
                // locus_tag, b0001), (6, null, null) give annotation 5 with two qualifiers and
                // annotation 6 with an empty list.
                var currentDetails = new AnnotShortInfo();

                while (rs.MoveNext()) {
                    var id = rs.GetNumId("annot_id");

                    if (currentDetails.Qualifiers != null) {
                        if (id == currentDetails.AnnotId) {
                            currentDetails.Qualifiers.Add(new KeyValuePair<string, string>(rs.GetString("annot_name_qual"), rs.GetString("annot_name")));
                            continue;
                        }
                        yield return currentDetails;
                    }
                    currentDetails = new AnnotShortInfo();
                    if (currentDetails.Qualifiers == null) {
                        currentDetails.TrackId = rs.GetNumId("track_id");
                        currentDetails.AnnotId = id;
                        currentDetails.StartPos = rs.GetInt32("start_pos");
                        currentDetails.EndPos = rs.GetInt32("end_pos");
                        currentDetails.Strand = Interval.ParseOri(rs.GetString("strand"));
                        currentDetails.Qualifiers = new List<KeyValuePair<string, string>>();
                        var qualifier = rs.GetString("annot_name_qual");
                        var name = rs.GetString("annot_name");
                        // The first row of an annotation adds its qualifier only when both the
                        // name and the qualifier are non-blank. This keeps the all-null row of the
                        // outer join out of the list.
                        if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(qualifier))
                            currentDetails.Qualifiers.Add(new KeyValuePair<string, string>(qualifier, name));
                    }
                }
                // Yields the last annotation, which the loop only holds. A result set with no rows
                // yields nothing.
                if (currentDetails.Qualifiers != null)
                    yield return currentDetails;
            }
        }

        /// <summary>
        /// Lists map set accession numbers, optionally limited to one organism by name. Map sets
        /// whose accession is null are skipped, so they never reach UpdateGroups.
        /// </summary>
        private IEnumerable<string> GetMapSetAccessionsList(string organismName) {
            var sql = "\r\n" +
                      "select ms.accession_no \r\n" +
                      "from \r\n" +
                      "	map_set ms \r\n" +
                      "	join organism o on o.id = ms.organism_id ";
            if (!string.IsNullOrEmpty(organismName))
                sql += " where o.name = :organismName";
            using (var conn = OpenConnection(false))
            using (var rs = conn.Db.SelectB(sql, "organismName", organismName))
            while (rs.MoveNext()) {
                var item = rs.GetString("accession_no");
                if (item != null)
                    yield return item;
            }
        }

        //если параметр не строка или число, подставляем его как переменную, чтобы избежать sql injection.
        private string VariableAsBindVariable(object value, List<string> paramsList) {
            var useBindVar = false;
            var strValue = value.ToString();
            if (!(value is sbyte) && !(value is byte) && !(value is short) && !(value is ushort) && !(value is int) && !(value is uint) && !(value is long) && !(value is ulong)
                && !(value is float) && !(value is double) && !(value is decimal) && !(value is NumId)) {
                if (value is string && RX_VALID_VALUE.IsMatch((string)value))
                    strValue = "'" + value + "'";
                else useBindVar = true;
            }

            if (useBindVar) {
                var bindVar = $"var{paramsList.Count}";
                paramsList.Add(bindVar);
                paramsList.Add(strValue);
                
                return ":" + bindVar;
            }
            return strValue;
        }
        private static readonly Regex RX_VALID_VALUE = new Regex("^[a-zA-Z0-9_:,\\.]+$", RegexOptions.Compiled);

        /// <summary>
        /// Writes one list of groups inside a transaction. Each group gets a group row, an update
        /// that points its annotations at it, and one name row per distinct name. All three bulk
        /// operations are executed and committed whenever any one of them is full.
        /// </summary>
        private void StoreGroupsToDb(IEnumerable<AnnotationGroup> groups, ref ThroughputProgressInfo result, ref long lastLogTime, Stopwatch stopwatch, ICancellableTask status = null) {
            using (var conn = OpenConnection(false)) {
                conn.Db.BeginTransaction();
                try {
                    // New ids continue from the current maximum of each table, read inside this
                    // transaction. Example: with a maximum GROUP_ID of 120, the first group stored
                    // here gets 121 and the next 122.
                    var maxGroupId = QualaraDbHelper.GetMaxFieldValue(conn.Db, GetTableName(AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP), "GROUP_ID");
                    var maxGroupNameId = QualaraDbHelper.GetMaxFieldValue(conn.Db, GetTableName(AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP_NAME), "GROUP_NAME_ID");
                    var grOperation = new BulkInsertSqlOperation(
                        conn.Db, "gdna_annot_group",
                        new[] { "GROUP_ID", "PRIMARY_NAME", "PRIMARY_ANNOT_ID", "START_POS", "END_POS", "TRACK_ID" }) {
                        MaxTermsCount = MAX_GROUPS_IN_ONE_INSERT
                    };

                    var gaOperation = new BulkUpdateConditionSqlOperation(conn.Db, "gdna_annot", "group_id", "annot_id");
                    var ganOperation = new BulkInsertSqlOperation(
                        conn.Db, "gdna_annot_group_name",
                        new[] { "GROUP_NAME_ID", "GROUP_ID", "IS_PRIMARY", "GROUP_NAME", "NAME_TYPE" });

                    BulkSqlOperation[] operations = {
                        grOperation, gaOperation, ganOperation
                    };
                    foreach (var group in groups) {
                        var groupId = ++maxGroupId;
                        var groupName = group.GetName();

                        // The check runs before the group is added, so a group's rows are never
                        // split across two flushes. FlushAll empties the command text cache after
                        // each commit.
                        if (!gaOperation.CanAdd() || !grOperation.CanAdd() || !ganOperation.CanAdd()) {
                            foreach (var operation in operations)
                                operation.Execute(conn.Db);
                            conn.Db.CommitAndBegin();
                            conn.Db.CommandTextCache.FlushAll();
                            if (status != null) {
                                // On cancellation, it returns right after a commit. The current
                                // group and the remaining groups of the list are not written.
                                if (status.IsCancelled()) return;
                                var currentTime = stopwatch.ElapsedMilliseconds;
                                if (currentTime - lastLogTime > PROGRESS_UPDATE_DELAY_MILLIS) {
                                    result.UpdateTime(stopwatch.ElapsedMilliseconds);
                                    result.ReportProgress(status);
                                    lastLogTime = currentTime;
                                }
                            }
                        }

                        grOperation.Add(
                            groupId, groupName, group.PrimaryAnnot.AnnotId, group.StartPos, group.EndPos,
                            group.TrackId);
                        // Collects each annotation id once, in first-seen order. Example:
                        // annotations with ids 7, 7, 9 give the update list [7, 9].
                        var annotationIds = new List<object>();
                        foreach (
                            var annotGroup in group.Annots.Where(annotGroup => !annotationIds.Contains(annotGroup.AnnotId)))
                            annotationIds.Add(annotGroup.AnnotId);
                        gaOperation.AddUpdate(groupId, annotationIds);

                        // Names are deduplicated case-insensitively within a group, so "abcA" and
                        // "ABCA" give one name row, which keeps the first spelling. The primary
                        // flag uses exact, case-sensitive equality with the group name.
                        var nameSet = new HashSet<string>();

                        foreach (var details in group.Annots)
                            foreach (var qualifier in details.Qualifiers) {
                                var name = qualifier.Value;
                                if (nameSet.Add(name.ToLower())) {
                                    var nameId = ++maxGroupNameId;
                                    var isPrimary = groupName == name;
                                    ganOperation.Add(nameId, groupId, isPrimary ? "1" : "0", name, qualifier.Key);
                                }
                            }
                    }
                    foreach (var operation in operations)
                        operation.Execute(conn.Db);
                    conn.Db.Commit();
                } catch {
                    conn.Db.Rollback();
                    throw;
                }
            }
        }

        public string GetMapSetAccession(NumId mapSetId) {
            using (var connection = OpenConnection(true)) {
                return MapDb.GetMapSetAccessionById(connection.Db, mapSetId);
            }
        }

        /// <summary>
        /// Counts candidates, then groups annotations per map set, per track and per strand. Unless
        /// readOnly is set, it stores each batch of 500 groups and the remainder of every map set.
        /// The returned progress counts processed annotations and created groups. An empty
        /// candidate set returns Success with nothing done.
        /// </summary>
        public ThroughputProgressInfo UpdateGroups(IList<string> geneNameQualifiers = null, string groupNameQualifier = "", string organismName = null, string mapSetAccession = null, string trackName = null, bool lenient = false, bool replace = false, bool readOnly = false, ICancellableTask status = null) {
            var result = new ThroughputProgressInfo() {
                TotalItems = GetAnnotationCount1(organismName, mapSetAccession, trackName, replace)
            };

            if (result.TotalItems <= 0) {
                ErrorLogger?.WriteLine(MessageType.Error, "Could not find any genes for this combination of the map set, organism and track name");
                if (!string.IsNullOrWhiteSpace(mapSetAccession) ) { 
                    using (var conn = OpenConnection(true)) {
                        // Only when the lookup returns an id whose Value is 0 does it add the hint
                        // that the accession itself does not exist.
                        if (MapDb.GetMapSetByAccession(conn.Db, mapSetAccession).Value == 0)
                            ErrorLogger?.WriteLine("Map set '" + mapSetAccession +"' was not found");
                    }
                }
                result.Success = true;
                return result;
            }

            ErrorLogger?.WriteLine(MessageType.Info, $"Found {result.TotalItems:N0} gene models to group");

            //Поиск генов по map_set_accession делается только по выбранной сборке
            if (!string.IsNullOrEmpty(mapSetAccession))
                organismName = null;

            // An explicit accession processes just that map set. Otherwise, every map set of the
            // organism is processed, or every map set when the organism name is empty as well.
            var mapSetList = !string.IsNullOrEmpty(mapSetAccession) ? new List<string> { mapSetAccession } : GetMapSetAccessionsList(organismName).ToList();

            // Only passed to AddGroup. curGroup is shared across all tracks and strands and is
            // replaced after each finished group.
            var groupNames = new HashSet<string>();
            var annotationGroups = new List<AnnotationGroup>();
            AnnotationGroup curGroup = new AnnotationGroup(geneNameQualifiers, groupNameQualifier, ErrorLogger);

            var stopwatch = Stopwatch.StartNew();
            var lastLogTime = stopwatch.ElapsedMilliseconds;

            // The set is never cleared, so qualifier names gathered for earlier map sets stay in
            // the list used for later ones. The group-name qualifier is always included when it is
            // given.
            var allQualNames = new HashSet<string>();
            if (!string.IsNullOrWhiteSpace(groupNameQualifier))
                allQualNames.Add(groupNameQualifier);

            foreach (var mapSet in mapSetList) {
                allQualNames.AddRange(GetGeneNameQualifiers(mapSet));
                allQualNames.AddRange(geneNameQualifiers);

				// ToList ends the track query and releases its connection before the per-strand
				// queries open their own. With replace set, already-grouped annotations are
				// included.
				foreach (var trackId in GetTrackIdListForGroups(organismName, mapSet, trackName, !replace).ToList()) {

					// Pass 0 reads the forward strand (ORI.DIR) and pass 1 the reverse strand
					// (ORI.OPP) of the same track, using the same curGroup.
					for (var ori = 0; ori < 2; ++ori) {
                        var positions = GetAnnotationsWithNamesForTrack(trackId, ori == 1 ? ORI.OPP : ORI.DIR, allQualNames.ToList(), !replace).ToList();

                        if (positions.Count == 0)
                            continue;

                        // Without a group-name qualifier, annotations are sorted by their lower
                        // coordinate, which handles reverse-strand rows whose end is below their
                        // start. Example: (300,250) sorts as 250 before (260,400).
                        if (string.IsNullOrWhiteSpace(groupNameQualifier))
                            positions.Sort((a, b) => Math.Min(a.StartPos, a.EndPos) - Math.Min(b.StartPos, b.EndPos));
                        else {
                            var mainQualName = groupNameQualifier;
                            // With a group-name qualifier, annotations are sorted by that
                            // qualifier's value using natural comparison, so "gene2" comes before
                            // "gene10". Annotations that lack the qualifier go to the end. When
                            // the key appears more than once, the last occurrence is used.
                            positions.Sort((a, b) => {
                                var aQualIndex = -1;
                                for (var i = 0; i < a.Qualifiers.Count; i++)
                                    if (a.Qualifiers[i].Key == mainQualName)
                                        aQualIndex = i;
                                var bQualIndex = -1;
                                for (var i = 0; i < b.Qualifiers.Count; i++)
                                    if (b.Qualifiers[i].Key == mainQualName)
                                        bQualIndex = i;
                                if (aQualIndex == -1 && bQualIndex == -1)
                                    return 0;
                                if (aQualIndex == -1)
                                    return 1;
                                if (bQualIndex == -1)
                                    return -1;
                                return QualaraUtil.NaturalCompare(a.Qualifiers[aQualIndex].Value, b.Qualifiers[bQualIndex].Value);
                            });
                        }

                        if (status != null) {
                            var currentTime = stopwatch.ElapsedMilliseconds;
                            if (currentTime - lastLogTime > PROGRESS_UPDATE_DELAY_MILLIS) {
                                // This break leaves the strand loop for the current track, and the
                                // track is then closed off below.
                                if (status.IsCancelled()) break;
                                result.UpdateTime(currentTime);
                                result.ReportProgress(status);
                                lastLogTime = currentTime;
                            }
                        }

                        foreach (var item in positions) {
                            result.ProcessedItems++;
                            // An annotation that the group refuses closes the group. If the group
                            // is still empty, the annotation is skipped, and it still counts as
                            // processed.
                            if (!curGroup.TryAddAnnotation(item)) {
                                if (curGroup.IsEmpty)
                                    continue;
                                AddGroup(curGroup, annotationGroups, groupNames, lenient, ref result);

                                // In readOnly mode, a full batch is only reported and discarded,
                                // so nothing is written.
                                if (annotationGroups.Count >= MAX_GROUPS_IN_ONE_INSERT) {
                                    if (!readOnly)
                                        StoreGroupsToDb(annotationGroups, ref result, ref lastLogTime, stopwatch, status);
                                    else
                                        if (status != null) {
                                            result.ReportProgress(status);
                                        }
                                    annotationGroups.Clear();
                                }

                                curGroup = new AnnotationGroup(geneNameQualifiers, groupNameQualifier, ErrorLogger);
                                //если предыдущий TryAddAnnotation не смог добавить из-за разных ориентаций, то нужно добавить еще раз
                                curGroup.TryAddAnnotation(item);
                            }

                            
                            if (status != null) {
                                var currentTime = stopwatch.ElapsedMilliseconds;
                                if (currentTime - lastLogTime > PROGRESS_UPDATE_DELAY_MILLIS) {
                                    // This break leaves only the annotation loop. The check at 569
                                    // then leaves the strand loop.
                                    if (status.IsCancelled()) break;
                                    result.UpdateTime(currentTime);
                                    result.ReportProgress(status);
                                    lastLogTime = currentTime;
                                }
                            }
                        }
                        if (status != null && status.IsCancelled()) break;
                    }

                    // A group is never carried from one track to the next. Whatever is open after
                    // both strands is closed here.
                    if (!curGroup.IsEmpty) {
                        AddGroup(curGroup, annotationGroups, groupNames, lenient, ref result);
                        curGroup = new AnnotationGroup(geneNameQualifiers, groupNameQualifier, ErrorLogger);
                    }
                    // This break leaves the track loop of the current map set, and the store at
                    // 582 is skipped.
                    if (status != null && status.IsCancelled()) break;
                }

                // Remaining groups are stored once per map set, but only when the run was not
                // cancelled. A cancelled run therefore drops up to 499 pending groups instead of
                // writing them. The next map set starts with an empty list.
                if (annotationGroups.Count > 0)
                    if (!((status != null) && status.IsCancelled())) 
                        if (!readOnly)
                             StoreGroupsToDb(annotationGroups, ref result, ref lastLogTime, stopwatch, status);
                        else if (status != null)
                            result.ReportProgress(status);
                annotationGroups.Clear();
            }

            result.Success = true;
            return result;
        }

        [NotNull]
        private IList<string> GetGeneNameQualifiers(string mapSet) {
            using (var connection = OpenConnection(true)) {
                if (connection?.Db == null)
                    throw new Exception("GetGeneNameQualifiers: Cannot open the database connection");
                var db = connection.Db;
                var mapSetId = MapDb.GetMapSetByAccession(db, mapSet);
                return OrganismConfigDb.GetGeneNameQualifiersForMapSet(db, mapSetId);
            }
        }

        /// <summary>
        /// Sorts the group's annotations by lower coordinate and sweeps the furthest end reached so
        /// far. Any annotation that starts past that end is logged as lying outside the group, but
        /// the group is still added. Example: [100,200], [150,300], [400,500] reach 300 and then
        /// log the third annotation.
        /// </summary>
        private void AddGroup(AnnotationGroup group, IList<AnnotationGroup> groupList, ISet<string> groupNames, bool lenient, ref ThroughputProgressInfo result) {
            if (group.IsEmpty)
                return;
            if (group.Annots.Count > 0) {
                group.Annots.Sort((a, b) => Math.Min(a.StartPos, a.EndPos) - Math.Min(b.StartPos, b.EndPos));
                var lastEnd = -1;
                foreach (var annot in group.Annots) {
                    var end = Math.Max(annot.StartPos, annot.EndPos);
                    if (lastEnd >= 0 && lastEnd < Math.Min(annot.StartPos, annot.EndPos))
                        ErrorLogger?.WriteLine(MessageType.Error, $"\nGene model \"" + group.GetName() + "\" (" + annot.AnnotId + ") is outside of group by location");
                    if (lastEnd < end)
                        lastEnd = end;
                }
            }
            groupList.Add(group);
            result.UpdatedItems++;
        }

        [CanBeNull]
        public string GetOrganismName(NumId orgId) {
            using (var connection = OpenConnection(true)) {
                return OrganismDb.GetOrganismFromOrganismId(connection.Db, orgId)?.Name;
            }
        }

        /// <summary>
        /// Anti-join: counts groups that have no name row with is_primary = 1, which is exactly the
        /// set PopulateMissingAnnotGroupsNames fills.
        /// </summary>
        public int GetNumberOfAnnotGroupsWithoutPrimaryNames() {
            using (var conn = OpenConnection(true)) {
                var gaTable = GetTableName(AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP);
                var gaName = GetTableName(AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP_NAME);
                return conn.Db.SelectScalarB<int>(@"
SELECT COUNT(1)
FROM " + gaTable + @" g
LEFT OUTER JOIN " + gaName + @" gn ON (gn.group_id=g.group_id AND gn.is_primary=1)
WHERE gn.group_id IS null");
            }
        }
        
        /// <summary>
        /// Inserts a primary name row for each group that lacks one, copying primary_name from the
        /// group row. It commits and returns the count that DmlB reports.
        /// </summary>
        public int PopulateMissingAnnotGroupsNames() {
            using (var conn = OpenConnection(false)) {
                var gaTable = GetTableName(AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP);
                var gaName = GetTableName(AnnotGroupTable.TABLE_GDNA_ANNOT_GROUP_NAME);
                var result = conn.Db.DmlB(@"
INSERT INTO " + gaName + @" (group_id, is_primary, group_name)
SELECT g.group_id, 1, g.primary_name
FROM " + gaTable + @" g
LEFT OUTER JOIN " + gaName + @" gn ON (gn.group_id=g.group_id AND gn.is_primary=1)
WHERE gn.group_id IS null");
                conn.Db.Commit();
                return result;
            }
        }
    }
}
