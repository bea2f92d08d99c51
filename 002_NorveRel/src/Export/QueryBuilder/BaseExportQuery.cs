/*
 * Builds SQL text and bind variables for an export whose rows come from one track (optionally a
 * region of it), from a map set's named track, or from a list of item IDs. A filter call, either
 * SetWhereClauseParameters or one of the FilterBy methods, must come before any Build method. It
 * sets SourceType and clears and refills BindVariables, and the builders then read both. Basic
 * fields collect in BasicFields, and AddFields turns them into a select list through the
 * SqlColumnName map, unless SelectCount has switched to counting. BuildBindVars flattens whatever
 * variables the filter and builders stored into name/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

// ReSharper disable BuiltInTypeReferenceStyle

namespace NorveRel.Export.QueryBuilder
{
    public abstract class BaseExportQuery : IExportQuery
    {
        /// <summary>
        /// Names under which values are stored in BindVariables; the SQL refers to them with a
        /// leading colon, e.g. :trackId or :itemIds&lt;list(numid)&gt;.
        /// </summary>
        protected const string TRACK_ID_BIND_VAR = "trackId";
        protected const string TRACK_NAME_BIND_VAR = "trackName";
        protected const string MAP_SET_ID_BIND_VAR = "mapSetId";
        protected const string LEFT_POS_BIND_VAR = "leftPos";
        protected const string RIGHT_POS_BIND_VAR = "rightPos";
        protected const string QUAL_LIST_BIND_VAR = "qualNames";
        protected const string ID_LIST_BIND_VAR = "itemIds";
        protected const string START_ROW_BIND_VAR = "startRow";
        protected const string END_ROW_BIND_VAR = "endRow";
        protected static readonly string NL = Environment.NewLine;
        protected const string Indent = "    ";
        protected const string Indent2 = "        ";
        protected const string Indent3 = "            ";


        public abstract string GetQualifierTableName();
        public abstract string BuildDistinctQualifierJoin(IExportSourceInfo source);
        public abstract void InitSqlBuilderForQualifiers(IEnumerable<string> qualNames, bool distinctNamesOnly);
        public abstract string BuildSqlForQualTrack();
        public abstract string BuildSqlForQualMapSet();
        public abstract string BuildSqlForQualIdList();
        public abstract string BuildSqlForBasicColumns();

        /// <summary>
        /// Set by SelectCount; the marker builder checks it and skips AddFields, so the count(*)
        /// select list is kept.
        /// </summary>
        public bool RowCountMode { get; set; }

        protected string SqlColumnListString { get; set; }

        public ExportSourceType SourceType { get; set; }

        protected LinkedSet<string> BasicFields { get; set; }
        protected LinkedSet<string> QualifierFields { get; set; }
        protected IDictionary<string, object> BindVariables { get; set; }

        /// <summary>
        /// Maps a basic field name to the SQL select expression for it; a field with no entry is
        /// selected under its own name.
        /// </summary>
        protected IDictionary<string, string> SqlColumnName { get; set; }
        protected bool DistinctNamesOnly { get; set; }

        /// <summary>
        /// Filled by InitSqlBuilderForQualifiers and read by the BuildSqlForQual* methods, so that
        /// call must come first.
        /// </summary>
        protected string SelectClause { get; set; }
        protected string QualNameClause { get; set; }
        protected string SortClause { get; set; }

        protected BaseExportQuery()
        {
            BasicFields = new LinkedSet<string>();
            QualifierFields = new LinkedSet<string>();
            BindVariables = new Dictionary<string, object>();
            SqlColumnName = new Dictionary<string, string>();
            RowCountMode = false;
        }

        public virtual void Setup(IQualaraDbConnection conn, IExportRequest req)
        {
        }

        public virtual void SetWhereClauseParameters(IExportRequest request)
        {
            switch (request.ExportSourceInfo.SourceType)
            {
                case ExportSourceType.MAP_SET:
                    FilterByMapSet(request.ExportSourceInfo.MapSetId, request.ExportSourceInfo.TrackName);
                    break;
                case ExportSourceType.ID_LIST:
                    FilterByIdList(request.ExportSourceInfo.IdentifierList);
                    break;
                case ExportSourceType.SINGLE_TRACK:
                    // A bp map's region is zero-based, as the stage's positions are, while the
                    // stored positions are one-based, so the region is shifted up by one.
                    var mapRegion = request.ExportSourceInfo.MapRegion;
                    // Other distance units pass the region through unchanged, as do null or
                    // invalid regions. FilterByTrackRegion then binds no range for a null or
                    // invalid region.
                    FilterByTrackRegion(request.ExportSourceInfo.TrackId, request.ExportSourceInfo.DistanceUnit == DistanceUnitTypes.BP_DU && mapRegion != null && mapRegion.IsValid ? mapRegion.ShiftedBy(1) : mapRegion);
                    break;
                default:
                    throw new ArgumentException("Unknown source type: " + request.ExportSourceInfo.SourceType);
            }
        }

        /// <summary>
        /// Builds an overlap test between element span A and range B. least/greatest make it
        /// independent of whether the start column holds the larger value. Example: A from 50 down
        /// to 10 with B 40..60 gives greatest 50 &gt;= 40 and least 10 &lt;= 60, so the first
        /// branch matches.
        /// </summary>
        protected static string BuildRangeClause(string startColumnNameA, string endColumnNameA, string leftColumnNameB = ":leftPos", string rightColumnNameB = ":rightPos")
        {
            return $"((greatest({startColumnNameA}, {endColumnNameA}) >= {leftColumnNameB} and least({startColumnNameA}, {endColumnNameA}) <= {rightColumnNameB}) or\r\n{Indent3} (least({startColumnNameA}, {endColumnNameA}) >= {leftColumnNameB} and greatest({startColumnNameA}, {endColumnNameA}) <= {rightColumnNameB}) or\r\n{Indent3} (least({startColumnNameA}, {endColumnNameA}) <= {leftColumnNameB} and greatest({startColumnNameA}, {endColumnNameA}) >= {rightColumnNameB}))";
        }

        /// <summary>
        /// Replaces the select list with count(*); the request is not read.
        /// </summary>
        public void SelectCount(IExportRequest request)
        {
            RowCountMode = true;
            SqlColumnListString = "count(*) as cnt";
        }

        public void SetFieldsBasic(IList<IExportDataColumn> columns, IExportRequest request)
        {
            // Runs first and clears earlier bind variables; afterwards only BASIC-category columns
            // are marked for selection, and other categories are skipped here.
            SetWhereClauseParameters(request);
            foreach (var column in columns)
            {
                if (column.Category == ExportDataColumnCategory.BASIC)
                    SelectBasicColumn(column.Name, true);
            }
        }

        public virtual void FilterByTrackRegion(NumId trackId, IntervalD mapRegion)
        {
            SourceType = ExportSourceType.SINGLE_TRACK;
            // Clearing drops any previous filter's variables, so only trackId and, for a valid
            // region, leftPos/rightPos remain.
            BindVariables.Clear();
            BindVariables[TRACK_ID_BIND_VAR] = trackId;
            if (mapRegion != null && mapRegion.IsValid)
            {
                BindVariables[LEFT_POS_BIND_VAR] = mapRegion.Left;
                BindVariables[RIGHT_POS_BIND_VAR] = mapRegion.Right;
            }
        }

        /// <summary>
        /// True only after FilterByTrackRegion bound a valid region; builders use it to decide
        /// whether to append the :leftPos/:rightPos range clause.
        /// </summary>
        protected bool MapRegionIsSpecified => BindVariables.ContainsKey(LEFT_POS_BIND_VAR);

        public virtual void FilterByMapSet(NumId mapSetId, string trackName)
        {
            SourceType = ExportSourceType.MAP_SET;
            BindVariables.Clear();
            BindVariables[MAP_SET_ID_BIND_VAR] = mapSetId;
            BindVariables[TRACK_NAME_BIND_VAR] = trackName;
        }

        public virtual void FilterByIdList(ICollection<object> idList)
        {
            SourceType = ExportSourceType.ID_LIST;
            BindVariables.Clear();
            // The whole collection is one bind value; the SQL uses it as :itemIds<list(numid)>.
            BindVariables[ID_LIST_BIND_VAR] = idList;
        }

        public virtual string GetQualifierNameColumn()
        {
            return "qual_name";
        }

        public virtual string GetQualifierValueColumn()
        {
            return "qual_value";
        }

        /// <summary>
        /// Build a query that returns rows containing for the source object ID column, qual name and qual value
        /// </summary>
        /// <param name="qualNames">the list of qualifiers to include for each item.
        /// If distinctNamesOnly is true the qual_value column is omitted.</param>
        /// <param name="distinctNamesOnly">if true only distinct qualifier names are returned</param>
        /// <returns>the requested SQL query</returns>
        public string BuildSqlForQualifiers(IEnumerable<string> qualNames, bool distinctNamesOnly)
        {
            // The clauses must be set before a builder runs; the builder is then chosen by the
            // SourceType from the last filter call.
            InitSqlBuilderForQualifiers(qualNames, distinctNamesOnly);

            switch (SourceType)
            {
                case ExportSourceType.SINGLE_TRACK:
                    return BuildSqlForQualTrack();
                case ExportSourceType.MAP_SET:
                    return BuildSqlForQualMapSet();
                case ExportSourceType.ID_LIST:
                    return BuildSqlForQualIdList();
                default:
                    throw new ExportException("Unexpected SourceType " + SourceType + " in " + GetType().Name);
            }
        }

        /// <summary>
        /// With a table name, the distinct-name query is wrapped in a left join to
        /// qualifier_display. Each name gets a display name, visibility, data type and format,
        /// falling back to the name, 1 and 'string'. Display rows with a null qual_table match any
        /// table. Without a table name, the plain query is returned.
        /// </summary>
        public virtual string BuildDistinctQualifierQuery(IExportSourceInfo source, string tableName)
        {
            var qualifierQuery = BuildDistinctQualifierJoin(source);
            var qualifierNameColumn = GetQualifierNameColumn();

            if (!string.IsNullOrEmpty(tableName))
            {
                // The name is written into the SQL as a literal, not bound, so single quotes are
                // doubled; O'X becomes O''X.
                var quotedTableName = tableName.Replace("'", "''");
                // left join with QUALIFIER_DISPLAY
                var query = $@"
select 
   q.{qualifierNameColumn},
   nvl(d.display_name, q.{qualifierNameColumn}) as display_name,
   nvl(d.is_visible, 1) as is_visible,
   nvl(d.data_type, 'string') as data_type,
   d.value_format
from ({qualifierQuery}) q
left outer join qualifier_display d on q.{qualifierNameColumn} = d.qual_name and nvl(d.qual_table, '{quotedTableName}') = '{quotedTableName}'";

                return query.Trim();
            }
            else
                return qualifierQuery;
        }

        /// <summary>
        /// Flattens BindVariables into alternating names and values; {trackId: 7, leftPos: 1} gives
        /// ["trackId", 7, "leftPos", 1].
        /// </summary>
        public object[] BuildBindVars()
        {
            var l = new List<object>();
            foreach (var bindVar in BindVariables)
            {
                l.Add(bindVar.Key);
                l.Add(bindVar.Value);
            }

            return l.ToArray();
        }

        /// <summary>
        /// Passing isSelect false takes back a field added earlier.
        /// </summary>
        public void SelectBasicColumn(string name, bool isSelect = true)
        {
            if (isSelect)
                BasicFields.Add(name);
            else
                BasicFields.Remove(name);
        }

        /// <summary>
        /// TrackName and MapSetName are kept only for ID-list sources, and End also pulls in Start.
        /// Each field is then mapped through SqlColumnName, and duplicate expressions are dropped.
        /// For a marker query, End plus MarkerId yields elem_end, elem_start and marker_id
        /// expressions in HashSet order.
        /// </summary>
        protected virtual void AddFields()
        {
            var fieldSet = new HashSet<string>();
            foreach (var field in BasicFields)
            {
                if (SourceType == ExportSourceType.ID_LIST || (field != "TrackName" && field != "MapSetName"))
                    fieldSet.Add(field);
            }

            if (fieldSet.Contains("End")) // Always include Start field if End is requested
                fieldSet.Add("Start");

            SqlColumnListString = fieldSet.Select(field => SqlColumnName.TryGetValue(field, out var columnName) ? columnName : field).Distinct().JoinString(", ");
        }
    }
}
