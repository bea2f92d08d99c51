/*
 * Exports scaffold map rows, one per scaffold_map_id in scaffold_map_bp, with a fixed id column
 * and name column plus qualifier columns when a MAP_QUALIFIER table exists. ResolveNumIds and
 * ResolveNames turn user input into row keys by querying in IN-clause batches over one connection,
 * and they return null when the task is cancelled. Row counts and the per-category cursors build
 * their SQL through fresh ScaffoldBpExportQuery objects. The qualifier-table check queries the
 * database once per exporter instance and is then cached.
 */
using System.Collections.Generic;
using NorveRel.Export.QueryBuilder;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using JetBrains.Annotations;

namespace NorveRel.Export
{
    /// <summary>
    /// Exports scaffold map tracks.
    /// </summary>
    [TrackType(TrackType.SCAFFOLD_BP_TRACK)]
    public class ScaffoldBpRowExporter : RowExporter
    {
        /// <summary>
        /// Cancellation is polled on the first row and then every 50 rows of each batch in the
        /// resolve loops.
        /// </summary>
        private const int CHECK_STATUS_RECORDS = 50;

        /// <summary>
        /// Joining mk_map keeps only names of maps that are scaffold maps; Trim strips the leading
        /// newline of the verbatim string.
        /// </summary>
        private static readonly string SEARCH_BY_MAP_NAME = @"
select scaffold_map_id, map_name
from scaffold_map_bp sm
join mk_map m1 on m1.map_id = sm.scaffold_map_id
where map_name in (:keywords<list(string)>)".Trim();

        /// <summary>
        /// Returns only those requested ids that exist in scaffold_map_bp, so unknown ids resolve
        /// to nothing.
        /// </summary>
        private const string SEARCH_BY_SCAFFOLD_MAP_ID = "select scaffold_map_id from scaffold_map_bp where scaffold_map_id in (:ids<list(numid)>)";

        /// <summary>
        /// Each access constructs a new column object, so dictionary keys and comparisons against
        /// these columns depend on ExportDataColumn's equality rather than on reference identity.
        /// </summary>
        [NotNull] public static IExportDataColumn SCAFFOLD_MAP_ID_COLUMN { get { return new ExportDataColumn("ScaffoldMapId", ExportDataColumnCategory.BASIC, typeof(NumId), true); } }
        [NotNull] public static IExportDataColumn SCAFFOLD_MAP_NAME_COLUMN { get { return new ExportDataColumn("ScaffoldMapName", ExportDataColumnCategory.BASIC, typeof(string), true); } }

        #region Custom Properties, Attributes

        /// <summary>
        /// Null means not yet checked; the first read of MapQualifierTableExists queries the
        /// database and stores the answer.
        /// </summary>
        private bool? mapQualifierTableExists = null;
        protected bool MapQualifierTableExists { get {
                if (mapQualifierTableExists == null) {
                    mapQualifierTableExists = DoesMapQualifierTableExists();
                }
                return mapQualifierTableExists.Value;
        } }

        #endregion

        /// <summary>
        /// Maps the two fixed columns to their SQL column names; a new dictionary is built on each
        /// access.
        /// </summary>
        protected override IDictionary<IExportDataColumn, string> SpecificColumnSqlNames
        {
            get
            {
                return new Dictionary<IExportDataColumn, string>
                {
                    { SCAFFOLD_MAP_ID_COLUMN, "scaffold_map_id" },
                    { SCAFFOLD_MAP_NAME_COLUMN, "scaffold_map_name" },
                };
            }
        }

        public override ICollection<IExportDataColumn> GetFixedColumnsImpl()
        {
            return new List<IExportDataColumn>
            {
                SCAFFOLD_MAP_ID_COLUMN,
                SCAFFOLD_MAP_NAME_COLUMN
            };
        }

        /// <summary>
        /// Qualifier columns are offered only when the MAP_QUALIFIER table exists; otherwise the
        /// exporter has no dynamic columns.
        /// </summary>
        public override ICollection<IExportDataColumn> GetDynamicColumns(IExportRequest request, ICancellableTask status = null)
        {
            if (MapQualifierTableExists) {
                return BuildQualifierColumns(this.GetQualifiers<ScaffoldBpExportQuery>(request, status), ExportDataColumnCategory.QUALIFIER).ToList();
            } else {
                return new List<IExportDataColumn>();
            }
        }

        public override IList<IExportDataColumn> GetAllInternalColumns()
        {
            return new List<IExportDataColumn> { SCAFFOLD_MAP_ID_COLUMN };
        }

        /// <summary>
        /// The row key comes from the scaffold_map_id column of the current result row.
        /// </summary>
        protected override CompositeExportRowKey GetItemId(QualaraResultSet rs)
        {
            return new ScaffoldExportRowKey(rs.GetNumId("scaffold_map_id"));
        }

        public override int CountRows(IExportRequest request, ICancellableTask status = null)
        {
            return CountRows(request, new ScaffoldBpExportQuery(), status);
        }

        /// <summary>
        /// Splits ids into IN-clause sized batches and runs SEARCH_BY_SCAFFOLD_MAP_ID per batch on
        /// one connection; each found id becomes an entry whose display name is the id's text.
        /// Cancellation is checked before each batch and while reading, and a cancelled run returns
        /// null, discarding entries already collected.
        /// </summary>
        protected override ICollection<ResolvedNameData> ResolveNumIds(ICollection<NumId> ids, ICancellableTask status = null)
        {
            List<ResolvedNameData> nameList = new List<ResolvedNameData>();
            using (IQualaraDbConnection conn = QualaraDbFactory.OpenConnection(false)) {
                foreach (IList<NumId> inClauseParameters in ids.SplitInClause().Select(QualaraUtil.CastList<NumId>)) {
                    if (status != null && status.IsCancelled()) {
                        return null;
                    }
                    int recordsRead = 0;
                    using (QualaraResultSet rs = QualaraDbHelper.SelectB(conn.Db, SEARCH_BY_SCAFFOLD_MAP_ID, new object[]{"ids", inClauseParameters})) {
                        while (rs.MoveNext()) {
        		            NumId id = rs.GetNumId("scaffold_map_id");
                            nameList.Add(new ResolvedNameData(id.ToString(), new ScaffoldExportRowKey(id), id));
                            // recordsRead advances only when status is given, because &&
                            // short-circuits; with a status, rows 1, 51 and 101 see counter values
                            // 0, 50 and 100, and each of those triggers the check.
                            if (status != null && recordsRead++ % CHECK_STATUS_RECORDS == 0) {
                                if (status.IsCancelled()) {
                                    return null;
                                }
                            }
                        }
                    }
                }
            }
            return nameList;
        }

        /// <summary>
        /// Uses the same batching and cancellation as ResolveNumIds, but matches on map_name; a
        /// name shared by several scaffold maps yields one entry per map.
        /// </summary>
        protected override ICollection<ResolvedNameData> ResolveNames(ICollection<string> names, ICancellableTask status = null)
        {
            List<ResolvedNameData> nameList = new List<ResolvedNameData>();
            using (IQualaraDbConnection conn = QualaraDbFactory.OpenConnection(false)) {
                foreach (IList<string> inClauseParameters in names.SplitInClause().Select(QualaraUtil.CastList<string>)) {
                    if (status != null && status.IsCancelled()) {
                        return null;
                    }
                    int recordsRead = 0;
                    using (QualaraResultSet rs = QualaraDbHelper.SelectB(conn.Db, SEARCH_BY_MAP_NAME, new object[]{"keywords", inClauseParameters})) {
            	        while (rs.MoveNext()) {
     		                NumId id = rs.GetNumId("scaffold_map_id");
                            nameList.Add(new ResolvedNameData(rs.GetString("map_name"), new ScaffoldExportRowKey(id), id));
                            if (status != null && recordsRead++ % CHECK_STATUS_RECORDS == 0) {
                                if (status.IsCancelled()) {
                                    return null;
                                }
                            }
                        }
                    }
                }
            }
            return nameList;
        }

        /// <summary>
        /// Looks for MAP_QUALIFIER in Oracle's sys.all_tables view, which lists the tables the
        /// connected user can access; the name is written in uppercase, as unquoted names are
        /// stored there.
        /// </summary>
        private bool DoesMapQualifierTableExists()
        {
            using (IQualaraDbConnection conn = QualaraDbFactory.OpenConnection(false)) {
                bool exists;
                return QualaraDbHelper.SelectScalarBoolB(conn.Db, "select 1 from sys.all_tables where table_name = 'MAP_QUALIFIER'", out exists);
            }
        }

        public ScaffoldBpRowExporter()
        {
        }

        /// <summary>
        /// The basic cursor gets every requested basic column except the primary key column. The
        /// qualifier cursor is made only when the qualifier table exists, and every other case,
        /// including qualifiers without that table, ends in the exception below.
        /// </summary>
        protected override ExportCursor DoCreateCursor(ExportDataColumnCategory category, IList<IExportDataColumn> columnsForCategory, IExportRequest request)
        {
            switch (category) {
                case ExportDataColumnCategory.BASIC:
                    return new BasicScaffoldExportCursor(columnsForCategory.Where(c => !Equals(c, GetPrimaryKeyColumn())).ToList());
                case ExportDataColumnCategory.QUALIFIER:
                    if (MapQualifierTableExists) {
                        return new QualifierScaffoldExportCursor(columnsForCategory, "qual_Name", "qual_value");
                    }
                    break;
            }

            throw new ExportException(string.Format("MarkerRowExporter.CreateCursor() category:'{0}' not supported", category));
        }

        private class BasicScaffoldExportCursor : ExportCursor
        {
            public BasicScaffoldExportCursor([NotNull] IList<IExportDataColumn> fields) : base(fields) { }

            /// <summary>
            /// Each call uses a fresh query object: fields and request are applied first, the SQL
            /// is built from them, and the bind values are then read from the same object.
            /// </summary>
            public override void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters)
            {
                ScaffoldBpExportQuery q = new ScaffoldBpExportQuery();
                q.SetFieldsBasic(Fields, request);
                sql = q.BuildSqlForBasicColumns();
                parameters = q.BuildBindVars();
            }
        }

        private class QualifierScaffoldExportCursor : QualifierExportCursor
        {
            /// <summary>
            /// qual_Name and qual_value are handed to the base cursor as the SQL column names for
            /// the qualifier name and the qualifier value.
            /// </summary>
            public QualifierScaffoldExportCursor([NotNull] IList<IExportDataColumn> fields, string qualNameSqlColumnName, string qualValueSqlColumnName)
                : base(fields, qualNameSqlColumnName, qualValueSqlColumnName) { }

            /// <summary>
            /// The where parameters come from the request before the SQL is built, and only the
            /// names of QUALIFIER-category fields are passed to the query builder.
            /// </summary>
            public override void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters)
            {
                ScaffoldBpExportQuery q = new ScaffoldBpExportQuery();
                q.SetWhereClauseParameters(request);
                sql = q.BuildSqlForQualifiers(Fields.Where(field => field.Category == ExportDataColumnCategory.QUALIFIER).Select(field => field.Name), false);
                parameters = q.BuildBindVars();
            }
        }
    }
}
