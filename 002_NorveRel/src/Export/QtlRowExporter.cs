/*
 * Exports rows of the QTL track: it declares the track's fixed columns with their SQL column
 * names, builds the query cursors for basic and qualifier columns, and turns user-supplied QTL ids
 * or names into row keys. Each cursor builds a fresh QtlExportQuery per call and takes its SQL and
 * bind values from it. Row keys pair a qtl_id with a mapping_id, or hold the qtl_id alone when no
 * valid mapping id is available. The two resolve methods share one pattern: batched IN queries on
 * one connection, with periodic cancellation checks that return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Common;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export.QueryBuilder;
using NorveRel.Sequence;
using NorveRel.Session;
using NorveRel.Tracks;
using NorveRel.DataStore;
using Qualara.Threading;
using Qualara.IO;

namespace NorveRel.Export {
    /// <summary>
    /// ReflectionRowExporterFactory reads this attribute to map QTL_TRACK to this class, and it
    /// fails if another exporter type claims the same track type.
    /// </summary>
    [TrackType(TrackType.QTL_TRACK)]
    public class QtlRowExporter : RowExporter {
        #region New Code

        /// <summary>
        /// Chooses the cursor by column category; categories other than BASIC and QUALIFIER throw
        /// ExportException.
        /// </summary>
        protected override ExportCursor DoCreateCursor(ExportDataColumnCategory category,
                                                        IList<IExportDataColumn> columnsForCategory,
                                                        IExportRequest request) {
            switch (category) {
                case ExportDataColumnCategory.BASIC:
                    // The primary key column is removed from the basic cursor's fields. Every
                    // column property below builds a new ExportDataColumn on each access, so this
                    // match depends on how ExportDataColumn defines equality, not on object
                    // identity.
                    return new BasicQtlExportCursor(columnsForCategory.
                                                    Where(c => !Equals(c, GetPrimaryKeyColumn())).
                                                    ToList());

                case ExportDataColumnCategory.QUALIFIER:
                    return new QtlQualifierExportCursor(columnsForCategory);

                default:
                    throw new ExportException(String.Format("QtlRowExporter.CreateCursor() category:'{0}' not supported", category));
            }
        }

        private class BasicQtlExportCursor : ExportCursor {
            public BasicQtlExportCursor(IList<IExportDataColumn> fields)
                : base(fields) {
            }

            /// <summary>
            /// BuildSqlForBasicColumns and BuildBindVars take no arguments, so the fields and
            /// request they use come from the SetFieldsBasic call on the same query object; that
            /// call must come first.
            /// </summary>
            public override void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters) {
                QtlExportQuery query = new QtlExportQuery();
                query.SetFieldsBasic(Fields, request);
                sql = query.BuildSqlForBasicColumns();
                parameters = query.BuildBindVars();
            }
        }

        private class QtlQualifierExportCursor : QualifierExportCursor {
            /// <summary>
            /// The two strings are passed to the base cursor as the names of the result columns
            /// that hold each qualifier's name and value.
            /// </summary>
            public QtlQualifierExportCursor([NotNull] IList<IExportDataColumn> fields)
                : base(fields, "qual_name", "qual_value") {
            }

            public override void BuildSqlQuery(IExportRequest request,
                                                out string sql,
                                                out object[] parameters) {
                // Only the request's filter is set here, not the fields; the field list goes
                // straight to BuildSqlForQualifiers, filtered to QUALIFIER columns, so any
                // non-qualifier column in Fields is left out of the SQL.
                QtlExportQuery query = new QtlExportQuery();
                query.SetWhereClauseParameters(request);
                sql = query.BuildSqlForQualifiers(
                    Fields.Where(field => field.Category == ExportDataColumnCategory.QUALIFIER).
                        Select(field => field.Name), false);
                parameters = query.BuildBindVars();
            }
        }

        #endregion


        /// <summary>
        /// The resolve loops check for cancellation on every 50th record of a group, and once
        /// before each group.
        /// </summary>
        private const int CHECK_STATUS_RECORDS = 50;

        /// <summary>
        /// Each property returns a new column instance. Of the fixed columns, only the mapping id
        /// and the two confidence interval columns pass true as the last constructor argument.
        /// </summary>
        public static IExportDataColumn QTL_ID_FIELD {
            get {
                return new ExportDataColumn("QtlId",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(NumId),
                                            true,
                                            false);
            }
        }

        public static IExportDataColumn QTL_MAPPING_ID_FIELD {
            get {
                return new ExportDataColumn("MappingId",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(NumId),
                                            true,
                                            true);
            }
        }

        public static IExportDataColumn QTL_NAME_FIELD {
            get {
                return new ExportDataColumn("QtlName",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(String),
                                            true,
                                            false);
            }
        }

        public static IExportDataColumn LEFT_MARKER_FIELD {
            get {
                return new ExportDataColumn("LeftMarkerName",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(String),
                                            true,
                                            false);
            }
        }

        public static IExportDataColumn RIGHT_MARKER_FIELD {
            get {
                return new ExportDataColumn("RightMarkerName",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(String),
                                            true,
                                            false);
            }
        }

        public static IExportDataColumn TRAIT_FIELD {
            get {
                return new ExportDataColumn("Trait",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(String),
                                            true,
                                            false);
            }
        }

        public static IExportDataColumn PEAK_POSITION_FIELD {
            get {
                return new ExportDataColumn("PeakPos",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(Double?),
                                            true,
                                            false);
            }
        }

        public static IExportDataColumn AVERAGE_LOD_SCORE_FIELD {
            get {
                return new ExportDataColumn("AvgLodScore",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(Double?),
                                            true,
                                            false);
            }
        }

        public static IExportDataColumn START_CONFIDENCE_FIELD {
            get {
                return new ExportDataColumn("ConfidenceIntervalStart",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(Double?),
                                            true,
                                            true);
            }
        }

        public static IExportDataColumn END_CONFIDENCE_FIELD {
            get {
                return new ExportDataColumn("ConfidenceIntervalEnd",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(Double?),
                                            true,
                                            true);
            }
        }

        public static IExportDataColumn DESCRIPTION_FIELD {
            get {
                return new ExportDataColumn("Description",
                                            ExportDataColumnCategory.BASIC,
                                            typeof(String),
                                            true,
                                            false);
            }
        }



        /// <summary>
        /// The inner join with mk_mapping gives one row per mapping, so a name with three mappings
        /// resolves to three entries, and a QTL with no mapping row does not resolve at all.
        /// </summary>
        private const string SEARCH_BY_QTL_NAME_QUERY =
        #region SPROC
@"select qtl_id, mk_mapping.mapping_id, qtl_name
from qtl
join mk_mapping using (qtl_id)
where qtl_name in (:keywords<list(string)>)";
        #endregion

        /// <summary>
        /// Same join as the name search; the id list is bound as the ids parameter.
        /// </summary>
        private const string SEARCH_BY_QTL_ID_QUERY =
        #region SPROC
@"select qtl_id, mk_mapping.mapping_id
from qtl
join mk_mapping using (qtl_id)
where qtl_id in (:ids<list(numid)>)";
        #endregion



        #region RowExporter members

        /// <summary>
        /// A new dictionary is built on each access, keyed by fresh column instances, so lookups
        /// rely on the columns' Equals and GetHashCode. It covers the same eleven columns that
        /// GetFixedColumnsImpl returns.
        /// </summary>
        protected override IDictionary<IExportDataColumn, string> SpecificColumnSqlNames {
            get {
                return new Dictionary<IExportDataColumn, string>() {
                    { QTL_ID_FIELD, "qtl_id" },
                    { QTL_MAPPING_ID_FIELD, "mapping_id" },
                    { QTL_NAME_FIELD, "qtl_name" },
                    { LEFT_MARKER_FIELD, "left_name" },
                    { RIGHT_MARKER_FIELD, "right_name" },
                    { TRAIT_FIELD, "trait_name" },
                    { PEAK_POSITION_FIELD, "peak_pos" },
                    { AVERAGE_LOD_SCORE_FIELD, "avg_lod" },
                    { START_CONFIDENCE_FIELD, "ext_start_pos" },
                    { END_CONFIDENCE_FIELD, "ext_end_pos" },
                    { DESCRIPTION_FIELD, "description" }
                };
            }
        }

        public override ICollection<IExportDataColumn> GetFixedColumnsImpl() {
            return new List<IExportDataColumn>() { QTL_ID_FIELD, QTL_MAPPING_ID_FIELD, QTL_NAME_FIELD,
                LEFT_MARKER_FIELD, RIGHT_MARKER_FIELD, TRAIT_FIELD, PEAK_POSITION_FIELD,
                AVERAGE_LOD_SCORE_FIELD, START_CONFIDENCE_FIELD, END_CONFIDENCE_FIELD, DESCRIPTION_FIELD
            };
        }

        /// <summary>
        /// Only the two id columns are internal; together they identify a row through GetItemId.
        /// </summary>
        public override IList<IExportDataColumn> GetAllInternalColumns() {
            return new List<IExportDataColumn> { QTL_ID_FIELD, QTL_MAPPING_ID_FIELD };
        }

        public override IExportDataColumn GetMappingColumn() {
            return QTL_MAPPING_ID_FIELD;
        }
    

        /// <summary>
        /// A result set without a mapping_id column, or one whose mapping_id is null or invalid,
        /// yields a key of the qtl_id alone. For example, qtl_id 7 with mapping_id 12 gives key (7,
        /// 12), and qtl_id 7 with a null mapping_id gives key (7).
        /// </summary>
        protected override CompositeExportRowKey GetItemId(QualaraResultSet rs) {
            NumId qtlId = rs.GetNumId("qtl_id");

            if (!rs.HasColumn("mapping_id")) {
                return new QtlExportRowKey(qtlId);
            }

            NumId? mappingId = rs.GetNumIdNullable("mapping_id");
            
            if (mappingId.HasValue && mappingId.Value.IsValid) {
                return new QtlExportRowKey(qtlId, mappingId.Value);
            } else {
                return new QtlExportRowKey(qtlId);
            }
        }

        /// <summary>
        /// Delegates to the base counting overload with a fresh QtlExportQuery.
        /// </summary>
        public override int CountRows(IExportRequest request, ICancellableTask status = null) {
            return CountRows(request, new QtlExportQuery(), null);
        }

        /// <summary>
        /// Splits the ids with SplitInClause and runs one query per group on a single connection.
        /// Each match becomes a ResolvedNameData named by the id's string form. A cancellation at
        /// any point returns null and drops the partial results.
        /// </summary>
        protected override ICollection<ResolvedNameData> ResolveNumIds(ICollection<NumId> ids, ICancellableTask status = null) {
            List<ResolvedNameData> resolvedNames = new List<ResolvedNameData>();

            using (IQualaraDbConnection connection = QualaraDbFactory.OpenConnection(false)) {
                foreach (IList<NumId> idGroup in ids.SplitInClause().Select(QualaraUtil.CastList<NumId>)) {
                    // Checked before each group, so a cancellation between groups stops before the
                    // next query runs.
                    if (status != null && status.IsCancelled()) {
                        return null;
                    }
                    int countRecords = 0;
                    using (QualaraResultSet rs = QualaraDbHelper.SelectB(connection.Db,
                                                                    SEARCH_BY_QTL_ID_QUERY,
                                                                    "ids", idGroup)) {
                        while (rs.MoveNext()) {
                            NumId qtlId = rs.GetNumId("qtl_id");
                            NumId? mappingId = rs.GetNumIdNullable("mapping_id");
                            resolvedNames.Add(new ResolvedNameData(qtlId.ToString(),
                                                                    new QtlExportRowKey(qtlId, mappingId ?? NumId.INVALID_ID), qtlId));
                            if (status != null) {
                                // countRecords is tested before it is incremented, so the checks
                                // fall on the 1st, 51st, 101st record of each group; with 120
                                // records, three checks run. The counter restarts for every group.
                                if (countRecords++ % CHECK_STATUS_RECORDS == 0 && status.IsCancelled()) {
                                    return null;
                                }
                            }
                        }
                    }
                }
            }
            return resolvedNames;
        }

        /// <summary>
        /// Works like ResolveNumIds, but binds the names to the keywords parameter and uses the
        /// database's qtl_name as the display name, so a requested name that matches nothing adds
        /// no entry.
        /// </summary>
        protected override ICollection<ResolvedNameData> ResolveNames(ICollection<string> names, ICancellableTask status = null) {
            List<ResolvedNameData> resolvedNames = new List<ResolvedNameData>();

            using (IQualaraDbConnection connection = QualaraDbFactory.OpenConnection(false)) {
                foreach (IList<string> nameGroup in names.SplitInClause().Select(QualaraUtil.CastList<string>)) {
                    if (status != null && status.IsCancelled()) {
                        return null;
                    }
                    int countRecords = 0;
                    using (QualaraResultSet rs = QualaraDbHelper.SelectB(connection.Db,
                                                                    SEARCH_BY_QTL_NAME_QUERY,
                                                                    "keywords", nameGroup)) {
                        while (rs.MoveNext()) {
                            NumId qtlId = rs.GetNumId("qtl_id");
                            // Unlike ResolveNumIds, mapping_id is read as a non-nullable value
                            // here.
                            QtlExportRowKey combinedKey = new QtlExportRowKey(qtlId, rs.GetNumId("mapping_id"));
                            resolvedNames.Add(new ResolvedNameData(rs.GetString("qtl_name"),
                                                                    combinedKey, qtlId));
                            if (status != null) {
                                if (countRecords++ % CHECK_STATUS_RECORDS == 0 && status.IsCancelled()) {
                                    return null;
                                }
                            }
                        }
                    }
                }
            }
            return resolvedNames;
        }

        /// <summary>
        /// Qualifier names found for the request become QUALIFIER-category columns; those are the
        /// fields that QtlQualifierExportCursor later turns into SQL.
        /// </summary>
        public override ICollection<IExportDataColumn> GetDynamicColumns(IExportRequest request, ICancellableTask status = null) {
            return BuildQualifierColumns(GetQualifiers<QtlExportQuery>(request, status),
                                            ExportDataColumnCategory.QUALIFIER).ToList();
        }

        #endregion
    }
}
