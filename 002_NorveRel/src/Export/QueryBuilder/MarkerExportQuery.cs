/*
 * Specializes the export query builder for markers. It maps basic field names to marker SQL
 * expressions and builds the basic-column, other-name, sequence and qualifier queries for each of
 * the three source types. Every builder reads the SourceType and bind variables left by an earlier
 * filter call. For map-set sources it keeps only rows with is_active = 1 on the named track. For
 * single-track sources it appends the region overlap clause when a region was bound, but never to
 * distinct-name queries. When full values are requested, the sequence and qualifier builders add
 * their name lists to BindVariables, so BuildBindVars must be called after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Qualara.Common;
using Qualara.Db;

// ReSharper disable BuiltInTypeReferenceStyle

namespace NorveRel.Export.QueryBuilder
{
    public class MarkerExportQuery : BaseExportQuery
    {
        /// <summary>
        /// Appended after mk_mapping so that track, map and map-set columns, and with them the
        /// map-set filters, can be used. The left-join variant keeps markers that have no mapping.
        /// </summary>
        internal static readonly string TRACK_MAP_MAPSET_JOIN_CLAUSE =
            @"join track t using(track_id)
join mk_map using(map_id)
join map_set ms using(map_set_id)".Trim();

        internal static readonly string TRACK_MAP_MAPSET_LEFT_JOIN_CLAUSE =
            @"left join track t using(track_id)
left join mk_map using(map_id)
left join map_set ms using(map_set_id)".Trim();

        /// <summary>
        /// A mapping without an end position is tested as a point; start 120 with a null end is
        /// checked as 120..120 against :leftPos..:rightPos.
        /// </summary>
        internal static readonly string TRACK_REGION_CLAUSE =
            $"and {BuildRangeClause("map_start_pos", "nvl(map_end_pos, map_start_pos)", ":leftPos", ":rightPos")}";

        private const string MAPPING_ID_COLUMN = "mapping_id";
        private const string MARKER_ID_COLUMN = "marker_id";
        private const string SQL_START_COL_NAME = "map_start_pos as elem_start";
        private const string SQL_END_COL_NAME = "nvl(map_end_pos, map_start_pos) as elem_end";
        private const string SQL_TRACK_COL_NAME = "track_name";
        private const string SEQ_LIST_BIND_VAR = "seqTypes";

        /// <summary>
        /// Mapping-level fields; requesting any of them makes the map-set and ID-list queries join
        /// mappings, returning one row per mapping instead of per marker.
        /// </summary>
        private static readonly string[] TRACK_COLUMNS = new[] { "MappingId", "TrackName", "MapSetName", "MapName", "Start", "End", "Score" };

        public MarkerExportQuery()
        {
            // TrackName and MapSetName take effect only for ID-list sources, because AddFields
            // drops those fields otherwise; Start and End carry the elem_start/elem_end aliases.
            SqlColumnName["TrackName"] = SQL_TRACK_COL_NAME;
            SqlColumnName["MapSetName"] = "ms.display_name as map_set_name";
            SqlColumnName["MapName"] = "map_name";
            SqlColumnName["Start"] = SQL_START_COL_NAME;
            SqlColumnName["End"] = SQL_END_COL_NAME;
            SqlColumnName["Description"] = "m.description";
            SqlColumnName["SourceOrganism"] = "o.name as source_organism";
            SqlColumnName["SourceId"] = "m.source_id";
            SqlColumnName["MarkerId"] = MARKER_ID_COLUMN;
            SqlColumnName["MappingId"] = MAPPING_ID_COLUMN;
            SqlColumnName["PrimaryName"] = "primary_name";
            SqlColumnName["MarkerType"] = "marker_type";
            SqlColumnName["SourceId"] = "m.source_id";
            SqlColumnName["Score"] = "score";
            SqlColumnName["AssayType"] = "assay_type";
        }

        public override string BuildSqlForBasicColumns()
        {
            string orderByClause = string.Empty;
            var hasTracksFields = BasicFields.Any(f => TRACK_COLUMNS.Contains(f));

            // In row-count mode the select list stays count(*) and no ORDER BY is added.
            if (!RowCountMode)
            {
                // These additions stay in BasicFields for later calls. The sort keeps each
                // marker's rows adjacent, and nvl sorts unmapped ID-list rows (null mapping_id) as
                // 0.
                SelectBasicColumn(MARKER_ID_COLUMN, true);
                if (SourceType == ExportSourceType.SINGLE_TRACK || hasTracksFields)
                {
                    SelectBasicColumn(MAPPING_ID_COLUMN, true);
                    orderByClause = "ORDER BY marker_id, nvl(mapping_id, 0)";
                }
                else
                {
                    orderByClause = "ORDER BY marker_id";
                }

                AddFields();
            }

            string whereClause;
            switch (SourceType)
            {
                case ExportSourceType.SINGLE_TRACK:
                    // With no bound region whereClause is null, and the interpolation adds
                    // nothing.
                    whereClause = MapRegionIsSpecified ? TRACK_REGION_CLAUSE : null;
                    var qs =
                        $@"
SELECT {SqlColumnListString}
FROM mk_mapping
JOIN marker m USING (marker_id)
LEFT JOIN organism o ON o.id = source_organism_id
WHERE track_Id = :trackId {whereClause}
{orderByClause}";
                    return qs.Trim();
                case ExportSourceType.MAP_SET:
                    // With mapping fields, each active mapping on the track is a row. Otherwise
                    // the IN subquery returns each matching marker once, even if it has several
                    // mappings.
                    if (hasTracksFields)
                    {
                        var qm =
                            $@"
SELECT /*+ first_rows */ {SqlColumnListString}
FROM mk_mapping
JOIN marker m USING (marker_id)
LEFT JOIN organism o ON o.id = source_organism_id {TRACK_MAP_MAPSET_JOIN_CLAUSE}
WHERE is_active = 1 AND map_set_id = :mapSetId AND track_name = :trackName
{orderByClause}";
                        return qm.Trim();
                    }
                    else
                    {
                        var qm2 =
                            $@"
SELECT {SqlColumnListString}
FROM marker m
LEFT JOIN organism o ON o.id = source_organism_id 
WHERE marker_id IN (
   select marker_id
   FROM mk_mapping
   JOIN marker m USING (marker_id) {TRACK_MAP_MAPSET_JOIN_CLAUSE}
   WHERE is_active = 1 AND map_set_id = :mapSetId AND track_name = :trackName)
{orderByClause}";
                        return qm2.Trim();
                    }
                case ExportSourceType.ID_LIST:
                    // Left joins keep markers with no mapping, and nvl(is_active, 1) lets their
                    // null rows through while excluding inactive mappings.
                    if (hasTracksFields)
                    {
                        var qm =
                            $@"
select {SqlColumnListString}
FROM marker m
LEFT OUTER JOIN mk_mapping using(marker_id)
LEFT OUTER JOIN organism o on o.id = source_organism_id {TRACK_MAP_MAPSET_LEFT_JOIN_CLAUSE}
WHERE nvl(is_active, 1) = 1 AND marker_id IN (:{ID_LIST_BIND_VAR}<list(numid)>)
{orderByClause}";
                        return qm.Trim();
                    }
                    else
                    {
                        var qm2 =
                            $@"
select {SqlColumnListString}
FROM marker m
LEFT OUTER JOIN organism o on o.id = source_organism_id
WHERE marker_id IN (:{ID_LIST_BIND_VAR}<list(numid)>)
{orderByClause}";
                        return qm2.Trim();
                    }

                default:
                    throw new ExportException("Unexpected SourceType " + SourceType + " in " + GetType().Name);
            }
        }

        /// <summary>
        /// Returns the distinct non-primary names of the selected markers, sorted by marker_id; the
        /// single-track form applies the region clause when one is bound.
        /// </summary>
        public string BuildSqlForOtherNames()
        {
            switch (SourceType)
            {
                case ExportSourceType.SINGLE_TRACK:
                    var whereClause1 = MapRegionIsSpecified ? TRACK_REGION_CLAUSE : null;
                    var query =
                        $@"
select distinct marker_name_id,marker_id,name_type, mn.display_name
from mk_mapping
left outer join marker_name mn using(marker_id)
where track_id = :trackId and mn.is_primary = 0 {whereClause1}
order by marker_id";
                    return query.Trim();
                case ExportSourceType.MAP_SET:
                    var query2 =
                        $@"
select distinct marker_name_id,marker_id,name_type, mn.display_name
from mk_mapping {TRACK_MAP_MAPSET_JOIN_CLAUSE}
left outer join marker_name mn using(marker_id)
where is_active = 1 and
  map_set_id = :mapSetId and
   track_name= :trackName and
   mn.is_primary = 0
order by marker_id";
                    return query2.Trim();
                case ExportSourceType.ID_LIST:
                    var query3 = $@"
select distinct marker_name_id,m.marker_id,name_type, display_name
from marker m
left outer join marker_name mn on mn.marker_id = m.marker_id
where m.marker_id in (:{ID_LIST_BIND_VAR}<list(numid)>)
   and is_primary = 0
order by m.marker_id";
                    return query3.Trim();
                default:
                    throw new ExportException("Unexpected SourceType " + SourceType + " in " + GetType().Name);
            }
        }

        public string BuildSqlForSequences(IEnumerable<string> seqTypes, bool distinctNamesOnly)
        {
            string columnNameClause;
            string seqTypeClause;
            string orderingClause;

            // Distinct mode only lists the sequence types present, with no type filter, region or
            // sort; full mode returns marker_id, type and sequence for the requested types.
            if (distinctNamesOnly)
            {
                columnNameClause = "distinct seq_type";
                seqTypeClause = string.Empty;
                orderingClause = string.Empty;
            }
            else
            {
                columnNameClause = "marker_id, seq_type, seq";
                seqTypeClause = $"and seq_type in (:{SEQ_LIST_BIND_VAR}<list(varchar)>) ";
                orderingClause = "order by marker_id";
                // Added without clearing, so it joins the filter's variables already bound; the
                // filter must have been applied before this call.
                BindVariables[SEQ_LIST_BIND_VAR] = seqTypes.ToArray();
            }

            switch (SourceType)
            {
                case ExportSourceType.SINGLE_TRACK:
                    var whereClause1 = MapRegionIsSpecified && !distinctNamesOnly ? TRACK_REGION_CLAUSE : null;
                    var query1 =
                        $@"select {
                            columnNameClause
                        }
                  from mk_mapping
                  join marker_sequence using(marker_id)
                  where track_id = :trackId {
                      whereClause1
                  } {
                      seqTypeClause
                  }
                  {
                      orderingClause
                  }";
                    return query1;
                case ExportSourceType.MAP_SET:
                    var query =
                     $@"select {
                            columnNameClause
                        }
                  from mk_mapping {TRACK_MAP_MAPSET_JOIN_CLAUSE}
                  join marker_sequence using(marker_id)
                  where is_active = 1 and map_set_id = :mapSetId and track_name= :trackName { seqTypeClause }
                  {
                      orderingClause
                  }";
                    return query;
                case ExportSourceType.ID_LIST:
                    return
                        $@"select {columnNameClause}
                  from marker_sequence
                  where marker_id in (:{ID_LIST_BIND_VAR}<list(numid)>) {seqTypeClause}
                  {orderingClause}";
                default:
                    throw new ExportException("Unexpected SourceType " + SourceType + " in " + GetType().Name);
            }
        }

        /// <summary>
        /// Lists the qualifier names present for the source, without any region filter; it switches
        /// on the given source instead of SourceType, and BuildDistinctQualifierQuery wraps it.
        /// </summary>
        public override string BuildDistinctQualifierJoin(IExportSourceInfo source)
        {
            switch (source.SourceType)
            {
                case ExportSourceType.SINGLE_TRACK:
                    return @"
select distinct qual_name
from mk_mapping
join marker_qualifier using(marker_id)
where track_id = :trackId
".Trim();
                case ExportSourceType.MAP_SET:
                    return @"
select distinct qual_name
from mk_mapping mp
join marker_qualifier using (marker_id)
join track using (track_id)
join mk_map using (map_id)
join map_set using (map_set_id)
where map_set_id = :mapSetId
and is_active = 1 and track_name = :trackName
".Trim();
                case ExportSourceType.ID_LIST:
                    return @"
select distinct qual_name
from marker_qualifier
where marker_id in (:itemIds<list(numid)>)
".Trim();

                default:
                    throw new ArgumentException("Unsupported source type: " + source.SourceType);
            }
        }

        public override string GetQualifierTableName()
        {
            return "MARKER_QUALIFIER";
        }

        public override void InitSqlBuilderForQualifiers(IEnumerable<string> qualNames, bool distinctNamesOnly)
        {
            DistinctNamesOnly = distinctNamesOnly;
            if (distinctNamesOnly)
            {
                SelectClause = "distinct qual_name";
                // The always-true condition keeps "where {QualNameClause}" and "and
                // {QualNameClause}" valid when no name list is bound.
                QualNameClause = "1 = 1 ";
                SortClause = string.Empty;
            }
            else
            {
                SelectClause = "marker_id, qual_name, qual_value";
                QualNameClause = $"qual_name in (:{QUAL_LIST_BIND_VAR}<list(varchar)>) ";
                SortClause = "order by marker_id";
                // Stored without clearing, alongside the filter's variables.
                BindVariables[QUAL_LIST_BIND_VAR] = qualNames.ToArray();
            }
        }

        /// <summary>
        /// The inner distinct subquery gives each marker once even when it has several mappings on
        /// the track, so its qualifier rows are not repeated.
        /// </summary>
        public override string BuildSqlForQualTrack()
        {
            // show true cutoff at the left and right edge
            var whereClause = MapRegionIsSpecified && !DistinctNamesOnly ? TRACK_REGION_CLAUSE : null;
            var sql = $@"
select {SelectClause}
from (select distinct marker_id
     from mk_mapping
     where track_id = :trackId {whereClause}) mark_ids
inner join marker_qualifier using (marker_id)
where {QualNameClause}
{SortClause}
".Trim();

            return sql;
        }

        /// <summary>
        /// As for a single track, the distinct subquery stops markers mapped more than once on the
        /// named track from duplicating qualifier rows.
        /// </summary>
        public override string BuildSqlForQualMapSet()
        {
            var sql = $@"
select {SelectClause}
from (select distinct marker_id
     from mk_mapping {TRACK_MAP_MAPSET_JOIN_CLAUSE}
     where is_active = 1 and map_set_id = :mapSetId and track_name = :trackName) mark_ids
inner join marker_qualifier using (marker_id)
where {QualNameClause}
{SortClause}
".Trim();

            return sql;
        }

        /// <summary>
        /// Reads qualifiers directly for the listed IDs; no mapping join is involved, so unmapped
        /// markers are included.
        /// </summary>
        public override string BuildSqlForQualIdList()
        {
            var sql = $@"
select {SelectClause}
from marker_qualifier
where marker_id in (:itemIds<list(numid)>) and {QualNameClause}
{SortClause}
".Trim();

            return sql;
        }
    }
}
