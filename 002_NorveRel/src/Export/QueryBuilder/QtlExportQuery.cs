using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NorveRel.Export.QueryBuilder
{
    /// <summary>
    /// Builds queries for Export data for QTL's.
    /// </summary>
    public class QtlExportQuery : BaseExportQuery
    {
        /// <summary>
        /// Columns for track data.
        /// </summary>
        private static readonly string[] TRACK_COLUMNS = { "MappingId", "TrackName", "MapSetName", "MapName", "Start", "End", "ConfidenceIntervalStart", "ConfidenceIntervalEnd", "Score" };

        /// <summary>
        /// Mapping id column.
        /// </summary>
        private const string MAPPING_ID_COLUMN = "mk.mapping_id";

        /// <summary>
        /// Qtl id column.
        /// </summary>
        private const string QTL_ID_COLUMN = "q.qtl_id";

        /// <summary>
        /// Left joins keep a QTL row even when its mapping has no track, map or map set, so an
        /// id-list export still lists unplaced QTLs.
        /// </summary>
        private const string TRACK_MAP_MAPSET_LEFT_JOIN_CLAUSE = @"left join track using(track_id)
      left join mk_map using(map_id)
      left join map_set ms using(map_set_id)";

        /// <summary>
        /// Inner joins that match the map set either as the original or as the physical one, so one
        /// mapping can appear once per matching map set.
        /// </summary>
        private const string TRACK_MAP_MAPSET_EXP_JOIN_CLAUSE = @"JOIN track t USING(track_id)
      JOIN mk_map USING(map_id)
      JOIN map_set ms ON (ms.map_set_id = original_map_set_id OR ms.map_set_id = physical_map_set_id)";

        /// <summary>
        /// Initializes a new instance of the <see cref="QtlExportQuery"/> class.
        /// </summary>
        public QtlExportQuery()
        {
            // build sql columns
            SqlColumnName["TrackName"] = "track_name";
            // Keys left unset here fall through to whatever defaults the base class gives
            // SqlColumnName.
            SqlColumnName["MapSetName"] = "ms.display_name as map_set_name";
            SqlColumnName["MapName"] = "map_name";
            SqlColumnName["Start"] = "mk.map_start_pos as elem_start";
            // A point mapping with no end position reports its start as its end, so elem_end is
            // never null when a start exists.
            SqlColumnName["End"] = "nvl(mk.map_end_pos, mk.map_start_pos) as elem_end";
            SqlColumnName["Description"] = "q.description";
            SqlColumnName["QtlId"] = QTL_ID_COLUMN;
            SqlColumnName["MappingId"] = MAPPING_ID_COLUMN;
            SqlColumnName["QtlName"] = "qtl_name";
            SqlColumnName["LeftMarkerName"] = "left_name";
            SqlColumnName["RightMarkerName"] = "right_name";
            SqlColumnName["PeakPos"] = "peak_pos";
            SqlColumnName["AvgLodScore"] = "avg_lod_score";
            SqlColumnName["Trait"] = @"tt.display_name as trait_name";
            // This replaces the plain "left_name" entry set above, because the marker table is
            // joined twice as m1 and m2 and the name must be qualified.
            SqlColumnName["LeftMarkerName"] = "m1.primary_name as left_name";
            SqlColumnName["RightMarkerName"] = "m2.primary_name as right_name";
            // Later assignments to the same key win; the alias is avg_lod, not avg_lod_score.
            SqlColumnName["AvgLodScore"] = "avg_lod";
            // When no confidence interval row exists, the interval collapses to the mapped start
            // position.
            SqlColumnName["ConfidenceIntervalStart"] = "nvl(qtli.ext_start_pos, mk.map_start_pos) as ext_start_pos";
            // The end falls back to map_end_pos, then map_start_pos.
            SqlColumnName["ConfidenceIntervalEnd"] = "nvl(nvl(qtli.ext_end_pos, mk.map_end_pos), map_start_pos) as ext_end_pos";
        }
        #region protected Methods
        /// <summary>
        /// Builds the sql needed to export basic columns.
        /// </summary>
        /// <returns>The sql needed to export basic columns.</returns>
        public override string BuildSqlForBasicColumns()
        {
            
            var orderAndGroupingString = string.Empty;
            // True when any requested field can only come from a mapping row; that forces the
            // joined forms below that return one row per mapping.
            var requestingMappingIdColumn = BasicFields.Any(f => TRACK_COLUMNS.Contains(f));

            // In row count mode no id or field columns are added, and the ORDER BY stays empty.
            if (!RowCountMode)
            {
                // Add ID columns: QTL always, mapping only for single track or when track columns are requested
                SelectBasicColumn(QTL_ID_COLUMN);
                // With mapping columns a QTL can yield several rows, so ordering also sorts on
                // mapping id; nvl puts rows without a mapping first as 0.
                if (SourceType == ExportSourceType.SINGLE_TRACK || requestingMappingIdColumn)
                {
                    SelectBasicColumn(MAPPING_ID_COLUMN);
                    orderAndGroupingString = "ORDER BY q.qtl_id, nvl(mk.mapping_id, 0)";
                }
                else
                {
                    orderAndGroupingString = "ORDER BY q.qtl_id";
                }

                // AddFields runs after the id columns, so they come first in the select list.
                AddFields();
            }

            // Every branch binds its own parameters: :trackId, or :mapSetId and :trackName, or
            // :itemIds.
            switch (SourceType)
            {
                case ExportSourceType.SINGLE_TRACK:
                    return $@"
select {SqlColumnListString}
FROM qtl q
JOIN mk_mapping mk on mk.qtl_id = q.qtl_id
LEFT JOIN marker m1 ON m1.marker_id=left_marker_id
LEFT JOIN marker m2 ON m2.marker_id=right_marker_id
LEFT JOIN trait_term tt USING(term_id)
LEFT JOIN study USING (study_id)
LEFT JOIN qtl_confidence_interval qtli ON qtli.mapping_id = mk.mapping_id
WHERE track_Id = :trackId {(MapRegionIsSpecified ? MarkerExportQuery.TRACK_REGION_CLAUSE : "")}
{orderAndGroupingString}".Trim();

                // A map-set export is limited to QTL tracks with the given track name inside that
                // map set.
                case ExportSourceType.MAP_SET:
                    if (requestingMappingIdColumn)
                    {
                        return $@"
select {SqlColumnListString}
FROM qtl q
JOIN mk_mapping mk on mk.qtl_id = q.qtl_id
LEFT JOIN marker m1 ON m1.marker_id=left_marker_id
LEFT JOIN marker m2 ON m2.marker_id=right_marker_id
LEFT JOIN trait_term tt USING(term_id)
LEFT JOIN study USING (study_id)
LEFT JOIN qtl_confidence_interval qtli ON qtli.mapping_id = mk.mapping_id {TRACK_MAP_MAPSET_EXP_JOIN_CLAUSE}
WHERE ms.map_set_id=:mapSetId AND track_type='QTL_TRACK' AND track_name = :trackName
{orderAndGroupingString}".Trim();
                    }    
                    else
                    {
                        // Without mapping columns each QTL is returned once; the subquery filters
                        // by map set so the outer rows are not multiplied by mappings.
                        return $@"
select {SqlColumnListString}
FROM qtl q
LEFT JOIN marker m1 ON m1.marker_id=left_marker_id
LEFT JOIN marker m2 ON m2.marker_id=right_marker_id
LEFT JOIN trait_term tt USING(term_id)
LEFT JOIN study USING (study_id)
WHERE qtl_id IN (
   SELECT qtl_id
   FROM qtl q
   JOIN mk_mapping mk USING(qtl_id)
   JOIN track t USING(track_id)
      JOIN mk_map USING(map_id)
      JOIN map_set ms ON (ms.map_set_id = original_map_set_id OR ms.map_set_id = physical_map_set_id)
   WHERE ms.map_set_id=:mapSetId AND track_type='QTL_TRACK' AND track_name = :trackName
)
{orderAndGroupingString}".Trim();
                    }

                case ExportSourceType.ID_LIST:
                    // Only this branch filters on is_active, and nvl counts a missing flag as
                    // active, so rows from the left-joined track tables are kept.
                    if (requestingMappingIdColumn)
                    {
                        return $@"
select {SqlColumnListString}
FROM qtl q
JOIN mk_mapping mk on mk.qtl_id = q.qtl_id
LEFT JOIN marker m1 ON m1.marker_id=left_marker_id
LEFT JOIN marker m2 ON m2.marker_id=right_marker_id
LEFT JOIN trait_term tt on tt.term_id = q.term_id
LEFT JOIN study using (study_id)
LEFT JOIN qtl_confidence_interval qtli ON qtli.mapping_id = mk.mapping_id {TRACK_MAP_MAPSET_LEFT_JOIN_CLAUSE}
WHERE nvl(is_active, 1) = 1 AND q.qtl_id IN (:itemIds<list(numid)>)
{orderAndGroupingString}".Trim();
                    }
                    else
                    {
                        // Without mapping columns no mapping is joined, so each listed QTL is
                        // returned once, with or without a mapping.
                        return $@"
select {SqlColumnListString}
FROM qtl q
LEFT JOIN marker m1 ON m1.marker_id=left_marker_id
LEFT JOIN marker m2 ON m2.marker_id=right_marker_id
LEFT JOIN trait_term tt on tt.term_id = q.term_id
LEFT JOIN study using (study_id)
WHERE q.qtl_id IN (:itemIds<list(numid)>)
{orderAndGroupingString}".Trim();
                    }

                default:
                    // An unknown source type is an error here, not an empty query.
                    throw new ExportException("Unexpected SourceType " + SourceType.ToString() + " in " + GetType().Name);
            }
        }

        #region Qualifier SQL builders
        /// <summary>
        /// Builds the SQL join needed based on the export source to select distinct qualifier
        /// names.
        /// </summary>
        /// <param name="source">The export source.</param>
        /// <returns>The SQL selecting distinct qualifier names for the export source.</returns>
        public override string BuildDistinctQualifierJoin(IExportSourceInfo source)
        {
            // Each case appends its FROM and WHERE text straight after this select list.
            var sqlBuilder = new StringBuilder("select distinct qual_name ");
            switch (source.SourceType)
            {
                case ExportSourceType.SINGLE_TRACK:
                    sqlBuilder.Append(@"
from mk_mapping
join qtl_qualifier using(qtl_id)
where track_id = :trackId".Trim());
                    break;

                case ExportSourceType.MAP_SET:
                    // The is_active filter here applies to the map-set qualifier lookup only.
                    sqlBuilder.Append(@"
from mk_mapping mp
join qtl_qualifier using (qtl_id)
join track using (track_id)
join mk_map using (map_id)
join map_set using (map_set_id)
where map_set_id = :mapSetId
and is_active = 1 and track_name = :trackName".Trim());
                    break;

                case ExportSourceType.ID_LIST:
                    // Qualifiers for an id list are read straight from the qualifier table with no
                    // track filter.
                    sqlBuilder.Append(@"
from qtl_qualifier
where qtl_id in (:itemIds<list(numid)>)".Trim());
                    break;

                default:
                    // This builder throws ArgumentException where the basic column builder throws
                    // ExportException.
                    throw new ArgumentException("Unsupported source type: " + source.SourceType.ToString());
            };
            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Gets the name of the qualifier table.
        /// </summary>
        /// <returns>The qualifier table name.</returns>
        public override string GetQualifierTableName()
        {
            // Upper case, unlike the scaffold builder's table name.
            return "QTL_QUALIFIER";
        }
        #endregion
        #endregion
        #region QueryBuilder functions
        /// <summary>
        /// Sets the clauses that the three BuildSqlForQual methods insert, so it has to run before
        /// any of them.
        /// </summary>
        public override void InitSqlBuilderForQualifiers(IEnumerable<string> qualNames, bool distinctNamesOnly)
        {
            DistinctNamesOnly = distinctNamesOnly;
            if (distinctNamesOnly)
            {
                // Distinct-name mode drops the name filter and the sort, and binds no name list.
                SelectClause = "distinct qual_name";
                QualNameClause = string.Empty;
                SortClause = string.Empty;
            }
            else
            {
                // mapping_id is always 0, so every qualifier row applies at QTL level, not to one
                // mapping.
                SelectClause = "qtl_id, qual_name, qual_value, 0 as mapping_id";
                QualNameClause = "and qual_name in (:qualNames<list(varchar)>) ";
                SortClause = "order by qtl_id";
                // Binds the names for :qualNames; an empty list leaves an empty IN list.
                BindVariables[QUAL_LIST_BIND_VAR] = qualNames.ToArray();
            }
        }
        /// <summary>
        /// Build the qualifier portion of the query based upon a single track
        /// </summary>
        /// <returns>The qualifier SQL for a single track.</returns>
        public override string BuildSqlForQualTrack()
        {
            // The region clause is left out in distinct-name mode, so the name list covers the
            // whole track even when a region is set.
            return $@"
select {SelectClause}
from mk_mapping
join qtl_qualifier using(qtl_id)
where track_id = :trackId
{(MapRegionIsSpecified && !DistinctNamesOnly ? MarkerExportQuery.TRACK_REGION_CLAUSE : string.Empty)}
{QualNameClause} 
{SortClause}".Trim();
        }

        /// <summary>
        /// Build the qualifier portion of the query based upon a qtl track in a map set 
        /// </summary>
        /// <returns>The qualifier SQL for a map set.</returns>
        public override string BuildSqlForQualMapSet()
        {
            // The shared marker join clause supplies track, map and map set for the map_set_id
            // filter.
            return $@"
select {SelectClause}
from mk_mapping {MarkerExportQuery.TRACK_MAP_MAPSET_JOIN_CLAUSE}
join qtl_qualifier using(qtl_id)
where is_active = 1 and map_set_id = :mapSetId AND track_name= :trackName {QualNameClause}
{SortClause}".Trim();
        }

        /// <summary>
        /// Build the qualifier portion of the query based upon a list of Qtl ids the user provides
        /// </summary>
        /// <returns>The qualifier SQL for an id list.</returns>
        public override string BuildSqlForQualIdList()
        {
            return $@"
select {SelectClause}
from qtl_qualifier
where qtl_id in (:itemIds<list(numid)>) {QualNameClause} 
{SortClause}".Trim();
        }
        #endregion
    }
}
