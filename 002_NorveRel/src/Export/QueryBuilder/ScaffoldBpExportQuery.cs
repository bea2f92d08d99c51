using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorveRel.Export.QueryBuilder
{
    /// <summary>
    /// Builds queries for Export data for scaffold base pair mappings.
    /// </summary>
    public class ScaffoldBpExportQuery : BaseExportQuery
    {
        /// <summary>
        /// Scaffold map id column.
        /// </summary>
        internal static readonly string SCAFFOLD_MAP_ID_COLUMN = "scaffold_map_id";

        /// <summary>
        /// Scaffold map name column.
        /// </summary>
        internal static readonly string SCAFFOLD_MAP_NAME_COLUMN = "scaffold_map_name";

        /// <summary>
        /// Start position column.
        /// </summary>
        internal static readonly string START_POSITION_COLUMN = "start_pos";

        /// <summary>
        /// End position column.
        /// </summary>
        internal static readonly string END_POSITION_COLUMN = "end_pos";

        /// <summary>
        /// Map name column.
        /// </summary>
        internal static readonly string MAP_NAME_COLUMN = "map_name";

        /// <summary>
        /// Map set name column.
        /// </summary>
        internal static readonly string MAP_SET_NAME_COLUMN = "map_set_name";

        /// <summary>
        /// Track name column.
        /// </summary>
        internal static readonly string TRACK_NAME_COLUMN = "track_name";

        /// <summary>
        /// Private, unlike the other column constants; it is always selected first when not
        /// counting rows.
        /// </summary>
        private const string MAPPING_ID_COLUMN = "sm.mapping_id";
        /// <summary>
        /// Scaffold map id column which is selected.
        /// </summary>
        internal static readonly string SCAFFOLD_MAP_ID_COLUMN_SELECT = "sm." + SCAFFOLD_MAP_ID_COLUMN;

        /// <summary>
        /// Scaffold map name column which is selected.
        /// </summary>
        internal static readonly string SCAFFOLD_MAP_NAME_COLUMN_SELECT = $"m1.map_name as {SCAFFOLD_MAP_NAME_COLUMN}";

        /// <summary>
        /// Start position column which is selected.
        /// </summary>
        internal static readonly string START_POSITION_COLUMN_SELECT = "sm." + START_POSITION_COLUMN + " as elem_start";

        /// <summary>
        /// End position column which is selected.
        /// </summary>
        internal static readonly string END_POSITION_COLUMN_SELECT = "sm." + END_POSITION_COLUMN + " as elem_end";

        /// <summary>
        /// Map name column which is selected.
        /// </summary>
        internal static readonly string MAP_NAME_COLUMN_SELECT = "m2." + MAP_NAME_COLUMN;

        /// <summary>
        /// Map set name column which is selected.
        /// </summary>
        internal static readonly string MAP_SET_NAME_COLUMN_SELECT = $"ms2.display_name as {MAP_SET_NAME_COLUMN}";

        /// <summary>
        /// Track name column which is selected.
        /// </summary>
        internal static readonly string TRACK_NAME_COLUMN_SELECT = TRACK_NAME_COLUMN;

        /// <summary>
        /// whereClause to filter by region (the placement's own positions: the joined maps have
        /// start_pos and end_pos too).
        /// </summary>
        private static readonly string TRACK_REGION_CLAUSE = $"and {BuildRangeClause("sm." + START_POSITION_COLUMN, "sm." + END_POSITION_COLUMN, ":leftPos", ":rightPos")}";

        /// <summary>
        /// Template for building sql for basic columns for a map set export source type.
        /// </summary>
        private static readonly string SQL_BASIC_COLUMNS_MAP_SET = @"
select {0}
from scaffold_map_bp sm
join track using (track_id)
join mk_map m1 on m1.map_id = sm.scaffold_map_id
join mk_map m2 on m2.map_id = track.map_id
join map_set ms2 on ms2.map_set_id = m2.map_set_id
where track_name = :trackName and ms2.map_set_id = :mapSetId
order by sm.mapping_id".Trim();

        /// <summary>
        /// Template for building sql for basic columns for a single track export source type.
        /// </summary>
        private static readonly string SQL_BASIC_COLUMNS_SINGLE_TRACK = @"
select {0}
from scaffold_map_bp sm
join track using (track_id)
join mk_map m1 on m1.map_id = sm.scaffold_map_id
join mk_map m2 on m2.map_id = track.map_id
join map_set ms2 on ms2.map_set_id = m2.map_set_id
where track_id = :trackId {1}
order by sm.mapping_id".Trim();

        /// <summary>
        /// Template for building sql for basic columns for an id list export source type.
        /// </summary>
        private static readonly string SQL_BASIC_COLUMNS_ID_LIST = @"
select {0}
from scaffold_map_bp sm
join track using (track_id)
join mk_map m1 on m1.map_id = sm.scaffold_map_id
join mk_map m2 on m2.map_id = track.map_id
join map_set ms2 on ms2.map_set_id = m2.map_set_id
where sm.scaffold_map_id in (:itemIds<list(numid)>)
order by sm.mapping_id".Trim();
        /// <summary>
        /// Initializes a new instance of the <see cref="ScaffoldBpExportQuery"/> class.
        /// </summary>
        public ScaffoldBpExportQuery()
        {
            // build sql columns
            SqlColumnName["ScaffoldMapId"] = SCAFFOLD_MAP_ID_COLUMN_SELECT;
            // m1 is the scaffold's own map, while m2 is the map the track belongs to.
            SqlColumnName["ScaffoldMapName"] = SCAFFOLD_MAP_NAME_COLUMN_SELECT;
            SqlColumnName["Start"] = START_POSITION_COLUMN_SELECT;
            SqlColumnName["End"] = END_POSITION_COLUMN_SELECT;
            SqlColumnName["MapName"] = MAP_NAME_COLUMN_SELECT;
            SqlColumnName["MapSetName"] = MAP_SET_NAME_COLUMN_SELECT;
            SqlColumnName["TrackName"] = TRACK_NAME_COLUMN_SELECT;
        }

        #region protected Methods
        /// <summary>
        /// Builds the sql needed to export basic columns.
        /// </summary>
        /// <returns>The sql needed to export basic columns.</returns>
        public override string BuildSqlForBasicColumns()
        {
            // A row count query gets only the default select list, with no mapping id and no
            // fields.
            if(!RowCountMode)
            {
                // Mapping id comes before the requested fields and is also the sort key in every
                // template; the scaffold map id is the row's key, so it is always selected too.
                SelectBasicColumn(MAPPING_ID_COLUMN);
                SelectBasicColumn(SCAFFOLD_MAP_ID_COLUMN_SELECT);
                AddFields();
            }
                 
            switch (SourceType)
            {
            
                // Each template has {0} for the column list; only the single-track one also has
                // {1} for the optional region filter.
                case ExportSourceType.MAP_SET:
                    return string.Format(SQL_BASIC_COLUMNS_MAP_SET, SqlColumnListString);

                case ExportSourceType.SINGLE_TRACK:
                    // The region filter compares the placement's raw start_pos and end_pos with
                    // :leftPos and :rightPos, not the aliased columns.
                    return string.Format(SQL_BASIC_COLUMNS_SINGLE_TRACK, SqlColumnListString, MapRegionIsSpecified ? TRACK_REGION_CLAUSE : string.Empty);

                case ExportSourceType.ID_LIST:
                    // Ids in the list are scaffold map ids, not mapping ids, so one id can return
                    // several placement rows.
                    return string.Format(SQL_BASIC_COLUMNS_ID_LIST, SqlColumnListString);

                default:
                    // An unknown source type gives an empty string here instead of throwing.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the qualifier table name.
        /// </summary>
        /// <returns>The qualifier table name.</returns>
        public override string GetQualifierTableName()
        {
            // Qualifiers hang off the scaffold's map, not off the placement row.
            return "map_qualifier";
        }

        /// <summary>
        /// Gets the qualifier name column name.
        /// </summary>
        /// <returns>The qualifier name column name.</returns>
        public override string GetQualifierNameColumn()
        {
            return "qual_name";
        }

        /// <summary>
        /// Gets the qualifier value column name.
        /// </summary>
        /// <returns>The qualifier value column name.</returns>
        public override string GetQualifierValueColumn()
        {
            return "qual_value";
        }

        /// <summary>
        /// Builds the SQL join needed based on the export source to select distinct qualifier names.
        /// </summary>
        /// <param name="source">The export source.</param>
        /// <returns>The SQL join needed based on the export source to select distinct qualifier names.</returns>
        public override string BuildDistinctQualifierJoin(IExportSourceInfo source)
        {
            // Qualifiers are joined on the scaffold map, so one scaffold placed on several tracks
            // shares the same names.
            var sqlBuilder = new StringBuilder("select distinct qual_name ");
            switch (source.SourceType)
            {
                case ExportSourceType.MAP_SET:
                    sqlBuilder.Append(@"
from scaffold_map_bp sm
join map_qualifier mq on mq.map_id = sm.scaffold_map_id
join track using (track_id)
join mk_map m1 on m1.map_id = sm.scaffold_map_id
join mk_map m2 on m2.map_id = track.map_id
join map_set ms2 on ms2.map_set_id = m2.map_set_id
where ms2.map_set_id = :mapSetId and track_name= :trackName".Trim());
                    break;
                // The map set table is not joined here because the track id alone picks out the
                // rows.
                case ExportSourceType.SINGLE_TRACK:
                    sqlBuilder.Append(@"
from scaffold_map_bp sm
join map_qualifier mq on mq.map_id = sm.scaffold_map_id
join track using (track_id)
join mk_map m1 on m1.map_id = sm.scaffold_map_id
join mk_map m2 on m2.map_id = track.map_id
where track_id = :trackId".Trim());
                    break;
                case ExportSourceType.ID_LIST:
                    // The id list filter is on mq.map_id, which the join makes equal to the
                    // scaffold map id.
                    sqlBuilder.Append(@"
from scaffold_map_bp sm
join map_qualifier mq on mq.map_id = sm.scaffold_map_id
where mq.map_id in (:itemIds<list(numid)>)".Trim());
                    break;
                default:
                    throw new ArgumentException($"Unsupported source type: {source.SourceType}");
            };
            return sqlBuilder.ToString();
        }
        #endregion
        #region QueryBuilder functions
        /// <summary>
        /// Sets up select clause, qual name clause, and sort clause for building a qualifier query.
        /// </summary>
        /// <param name="qualNames">The list of qualifier names to filter by.</param>
        /// <param name="distinctNamesOnly">If the query should be for only distinct qualifier names.</param>
        public override void InitSqlBuilderForQualifiers(IEnumerable<string> qualNames, bool distinctNamesOnly)
        {
            DistinctNamesOnly = distinctNamesOnly;
            if (distinctNamesOnly)
            {
                // Distinct-name mode drops the name filter and sort, and binds no list.
                SelectClause = "distinct qual_name";
                QualNameClause = string.Empty;
                SortClause = string.Empty;
            }
            else
            {
                // Rows are keyed by scaffold map id, so qualifiers repeat for each placement of
                // the same scaffold.
                SelectClause = "sm.scaffold_map_id, qual_name, qual_value";
                QualNameClause = "and qual_name in (:qualNames<list(varchar)>) ";
                // The sort matches the basic column query's ordering by mapping id.
                SortClause = "order by sm.mapping_id";
                // Binds the names for :qualNames; an empty list leaves an empty IN list.
                BindVariables[QUAL_LIST_BIND_VAR] = qualNames.ToArray();
            }
        }

        /// <summary>
        /// Builds the qualifier row query for a single track export source.
        /// </summary>
        /// <returns>The SQL for the qualifier row query for a single track export source.</returns>
        public override string BuildSqlForQualTrack()
        {
            // No region filter is applied here, unlike the single-track basic query, so qualifiers
            // can cover placements outside the region.
            return $@"
select {SelectClause}
from scaffold_map_bp sm
join map_qualifier mq on mq.map_id = sm.scaffold_map_id
join track using (track_id)
join mk_map m1 on m1.map_id = sm.scaffold_map_id
join mk_map m2 on m2.map_id = track.map_id
where track_id = :trackId {QualNameClause}
{SortClause}".Trim();
        }

        /// <summary>
        /// Builds the qualifier row query for a map set export source.
        /// </summary>
        /// <returns>The SQL for the qualifier row query for a map set export source.</returns>
        public override string BuildSqlForQualMapSet()
        {
            // Same joins as the basic map-set query, plus the qualifier join on the scaffold map.
            return $@"
select {SelectClause}
from scaffold_map_bp sm
join map_qualifier mq on mq.map_id = sm.scaffold_map_id
join track using (track_id)
join mk_map m1 on m1.map_id = sm.scaffold_map_id
join mk_map m2 on m2.map_id = track.map_id
join map_set ms2 on ms2.map_set_id = m2.map_set_id
where ms2.map_set_id = :mapSetId and track_name= :trackName {QualNameClause}
{SortClause}".Trim();
        }

        /// <summary>
        /// Builds the qualifier row query for an id list export source.
        /// </summary>
        /// <returns>The SQL for the qualifier row query for an id list export source.</returns>
        public override string BuildSqlForQualIdList()
        {
            // Returns one row per placement of each listed scaffold that has a qualifier, so a
            // scaffold placed twice lists its qualifiers twice.
            return $@"
select {SelectClause}
from scaffold_map_bp sm
join map_qualifier mq on mq.map_id = sm.scaffold_map_id
where mq.map_id in (:itemIds<list(numid)>) {QualNameClause}
{SortClause}".Trim();
        }
        #endregion
    }
}
