/*
 * Exports marker rows for several track types. It declares the marker columns and their SQL names,
 * finds the qualifier and sequence columns for each request, and builds one cursor per column
 * category to fill row values from the database. Each cursor builds its SQL through a fresh
 * MarkerExportQuery given the request's where-clause parameters, then reads values from the result
 * set. Row keys are MarkerExportRowKey values built from marker_id, plus mapping_id when it is
 * present and valid. Resolving ids or names runs chunked IN-clause queries and returns null once
 * cancellation is seen, dropping partial results.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export.QueryBuilder;
using NorveRel.Tracks;
using Qualara.Threading;

using JetBrains.Annotations;


namespace NorveRel.Export
{
	[TrackType(TrackType.CYTOBAND_TRACK, TrackType.MARKER_TRACK, TrackType.GENERIC_BP_TRACK, TrackType.DENSE_BP_MARKER_TRACK, TrackType.HEAT_TRACK)]
	public class MarkerRowExporter : RowExporter
	{
		/// <summary>
		/// Cancellation is polled when numFound is 0, 50, 100 and so on, which means on the 1st,
		/// 51st, 101st row of each chunk.
		/// </summary>
		private const int CHECK_STATUS_RECORDS = 50;
		/// <summary>
		/// ResolveNames reads only primary_name and marker_id from this query; the constant
		/// mapping_id column is not read there.
		/// </summary>
		private const string SEARCH_BY_MARKER_NAME_QUERY = @"select primary_name, marker_id, 0 as mapping_id from marker where primary_name in (:keywords<list(string)>)";
		private const string SEARCH_BY_MARKER_ID_QUERY = @"select marker_id from marker where marker_id in (:ids<list(numid)>)";


		/// <summary>
		/// Only qualifier, sequence and value-list fields are merged from the previous row; the
		/// basic fields of exportRow are left as they are.
		/// </summary>
		protected override void CopySecondaryFieldValues(IIndexedRow exportRow, IIndexedRow previousRow)
		{
			exportRow.MergeFieldsByCategory(previousRow, new [] { ExportDataColumnCategory.QUALIFIER, ExportDataColumnCategory.SEQUENCE, ExportDataColumnCategory.VALUE_LIST });
		}
		/// <summary>
		/// A new dictionary is built on each access. OTHER_NAMES_FIELD has no entry because its
		/// values come from OtherNamesExportCursor rather than from a basic column.
		/// </summary>
		protected override IDictionary<IExportDataColumn, string> SpecificColumnSqlNames => new Dictionary<IExportDataColumn, string>
																							 {
																								 { MARKER_ID_FIELD, "marker_id" },
																								 { MARKER_MAPPING_ID_FIELD, "mapping_id" },
																								 { PRIMARY_NAME_FIELD, "primary_name" },
																								 { MARKER_TYPE_FIELD, "marker_type" },
																								 { SOURCE_ID_FIELD, "source_id" },
																								 { SOURCE_ORGANISM_FIELD, "source_organism" },
																								 { ASSAY_TYPE_FIELD, "assay_type" },
																								 { SCORE_FIELD, "score" },
																								 { DESCRIPTION_FIELD, "description" },
																							 };



		#region Columns

		/// <summary>
		/// Each column property creates a new ExportDataColumn on every access, so code that must
		/// recognise a column by hand, as DoCreateCursor does for OtherNames, compares by Name.
		/// </summary>
		public static IExportDataColumn MARKER_ID_FIELD => new ExportDataColumn("MarkerId", ExportDataColumnCategory.BASIC, typeof(NumId), true);
		public static IExportDataColumn MARKER_MAPPING_ID_FIELD => new ExportDataColumn("MappingId", ExportDataColumnCategory.BASIC, typeof(NumId?), true, true);
		public override IExportDataColumn GetMappingColumn() => MARKER_MAPPING_ID_FIELD;
		public static IExportDataColumn PRIMARY_NAME_FIELD => new ExportDataColumn("PrimaryName", ExportDataColumnCategory.BASIC, typeof(string));
		public static IExportDataColumn MARKER_TYPE_FIELD => new ExportDataColumn("MarkerType", ExportDataColumnCategory.BASIC, typeof(string));
		public static IExportDataColumn SOURCE_ID_FIELD => new ExportDataColumn("SourceId", ExportDataColumnCategory.BASIC, typeof(string));
		public static IExportDataColumn SOURCE_ORGANISM_FIELD => new ExportDataColumn("SourceOrganism", ExportDataColumnCategory.BASIC, typeof(string));
		public static IExportDataColumn SCORE_FIELD => new ExportDataColumn("Score", ExportDataColumnCategory.BASIC, typeof(double?), true, true);
		public static IExportDataColumn ASSAY_TYPE_FIELD => new ExportDataColumn("AssayType", ExportDataColumnCategory.BASIC, typeof(string));
		public static IExportDataColumn DESCRIPTION_FIELD => new ExportDataColumn("Description", ExportDataColumnCategory.BASIC, typeof(string), true, true);
		public static IExportDataColumn OTHER_NAMES_FIELD => new ExportDataColumn("OtherNames", ExportDataColumnCategory.VALUE_LIST, typeof(string));


		public override ICollection<IExportDataColumn> GetFixedColumnsImpl() =>
			new List<IExportDataColumn> { MARKER_ID_FIELD,
										  MARKER_MAPPING_ID_FIELD,
										  PRIMARY_NAME_FIELD,
										  MARKER_TYPE_FIELD,
										  SOURCE_ID_FIELD,
										  SOURCE_ORGANISM_FIELD,
										  SCORE_FIELD,
										  ASSAY_TYPE_FIELD,
										  DESCRIPTION_FIELD,
										  OTHER_NAMES_FIELD };

		/// <summary>
		/// Qualifier columns come before sequence columns. If cancellation is seen after the
		/// qualifier lookup, the method returns null instead of a partial list. The sequence lookup
		/// takes no status and cannot be cancelled.
		/// </summary>
		public override ICollection<IExportDataColumn> GetDynamicColumns(IExportRequest request, ICancellableTask status = null)
		{
			var dynamicColumns = new List<IExportDataColumn>();

			// get one row for each distinct qualifier type
			var qualifierCols = GetQualifiers<MarkerExportQuery>(request, status);
			dynamicColumns.AddRange(BuildQualifierColumns(qualifierCols, ExportDataColumnCategory.QUALIFIER));
			if (status?.IsCancelled() ?? false)
			{
				return null;
			}

			// get one row for each distinct sequence type
			var sequenceTypes = GetSequenceTypes(request);
			dynamicColumns.AddRange(BuildQualifierColumns(sequenceTypes, ExportDataColumnCategory.SEQUENCE));
			return dynamicColumns;
		}
		/// <summary>
		/// Falls back to a marker-only key when the result has no mapping_id column, when the value
		/// is null, or when its NumId is not valid. Only a valid mapping id gives the two-part key.
		/// </summary>
		protected override CompositeExportRowKey GetItemId(QualaraResultSet rs)
		{
			var markerId = rs.GetNumId("marker_id");
			if (!rs.HasColumn("mapping_id"))
			{
				return new MarkerExportRowKey(markerId);
			}
			var mappingId = rs.GetNumIdNullable("mapping_id");
			return (mappingId == null) || !mappingId.Value.IsValid ?
					new MarkerExportRowKey(markerId) :
					new MarkerExportRowKey(markerId, mappingId.Value);
		}
		/// <summary>
		/// These are the two columns GetItemId reads to build a row key.
		/// </summary>
		public override IList<IExportDataColumn> GetAllInternalColumns() => new List<IExportDataColumn> { MARKER_ID_FIELD, MARKER_MAPPING_ID_FIELD };


		#endregion

		#region Fetch Data

		public override int CountRows(IExportRequest request, ICancellableTask status = null)
		{
			return CountRows(request, new MarkerExportQuery(), status);
		}
		/// <summary>
		/// Returns the sequence type names that GetDynamicColumns turns into SEQUENCE columns.
		/// </summary>
		private IList<string> GetSequenceTypes(IExportRequest request)
		{
			var query = new MarkerExportQuery();
			query.SetWhereClauseParameters(request);

			var sql = query.BuildSqlForSequences(seqTypes: null , distinctNamesOnly:true);
			var queryParams = query.BuildBindVars();

			var result = new List<string>();
			using (var dbc = QualaraDbFactory.OpenConnection(false))
			{
				// For an ID_LIST source, the ids are split into IN-clause chunks and the same SQL
				// runs once per chunk, with the chunk bound to the first bind variable. Names from
				// all chunks are appended in order, with no merging across chunks.
				if (request.ExportSourceInfo.SourceType == ExportSourceType.ID_LIST)
				{
					var idOnlyChunks = QueryUtils.SplitInClause(request.ExportSourceInfo.IdentifierList);
					foreach (var chunkList in idOnlyChunks)
					{
						using (var rs = dbc.Db.SelectB(sql, queryParams[0], chunkList.ToArray()))
						{
							result.AddRange(rs.Select(c => c.GetString(0)));
						}
					}
				}
				else
				{
					// Every other source type runs a single query with all of the bind variables.
					using (var rs = dbc.Db.SelectB(sql, queryParams))
					{
						result.AddRange(rs.Select(c => c.GetString(0)));
					}
				}
			}
			return result;
		}

		#region Fill in Missing Column Values - Cursor

		/// <summary>
		/// Fills the basic columns; DoCreateCursor passes it the columns without the primary key.
		/// </summary>
		private class BasicMarkerExportCursor : ExportCursor
		{
			public BasicMarkerExportCursor(IList<IExportDataColumn> fields) : base(fields) { }

			public override void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters)
			{
				var query = new MarkerExportQuery();
				query.SetFieldsBasic(Fields, request);
				sql = query.BuildSqlForBasicColumns();
				parameters = query.BuildBindVars();
			}
		}

		private class MarkerSequenceExportCursor : ExportCursor
		{
			public MarkerSequenceExportCursor(IList<IExportDataColumn> columnsForCategory) : base(columnsForCategory) { }

			public override void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters)
			{
				var query = new MarkerExportQuery();
				query.SetWhereClauseParameters(request);
				// Limits the SQL to the names of the requested SEQUENCE columns. distinctNamesOnly
				// is false here, unlike in GetSequenceTypes.
				sql = query.BuildSqlForSequences(Fields.Where(field => field.Category == ExportDataColumnCategory.SEQUENCE).Select(field => field.Name), distinctNamesOnly: false);
				parameters = query.BuildBindVars();
			}

			/// <summary>
			/// Each result row carries one sequence: seq_type picks the target column by name and
			/// seq becomes its value. A type with no requested column is skipped.
			/// </summary>
			protected override void PopulateAdvancedColumns(IIndexedRow row)
			{
				var seqType = ResultSet.GetString("seq_type");
				var column = Fields.FirstOrDefault(f => f.Category == ExportDataColumnCategory.SEQUENCE && f.Name == seqType);
				if (column == null)
				{
					return;
				}
				row[column] = ResultSet.GetString("seq");
			}
		}

		private class OtherNamesExportCursor : StringListExportCursor
		{
			/// <summary>
			/// The only constructor sets this to true, so GetSqlRowValue prefixes the name type
			/// whenever one is present.
			/// </summary>
			readonly bool includeNameType;

			public OtherNamesExportCursor([NotNull]IList<IExportDataColumn> fields) : base(fields)
			{
				includeNameType = true;
			}

			public override void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters)
			{
				var query = new MarkerExportQuery();
				query.SetWhereClauseParameters(request);
				sql = query.BuildSqlForOtherNames();
				parameters = query.BuildBindVars();
			}
			/// <summary>
			/// Returns null for an empty display name. Otherwise NAME_TYPE "alias" with
			/// DISPLAY_NAME "M12" gives "alias:M12", and an empty NAME_TYPE gives just "M12".
			/// </summary>
			protected override string GetSqlRowValue(IExportDataColumn field)
			{
				var name = ResultSet.GetString("DISPLAY_NAME");
				if (string.IsNullOrEmpty(name))
				{
					return null;
				}
				if (!includeNameType)
				{
					return name;
				}
				var nameType = ResultSet.GetString("NAME_TYPE");
				if (!string.IsNullOrEmpty(nameType))
				{
					return nameType + ":" + name;
				}
				return name;
			}
			/// <summary>
			/// Assigns the value as is, replacing anything the row already held for that field.
			/// </summary>
			protected override void SetExportStringValue(IIndexedRow row, IExportDataColumn field, string value)
			{
				row[field] = value;
			}
		}

		private class MarkerQualifierExportCursor : QualifierExportCursor
		{
			/// <summary>
			/// Tells the base cursor which result columns hold the qualifier name and the qualifier
			/// value.
			/// </summary>
			public MarkerQualifierExportCursor([NotNull]IList<IExportDataColumn> fields) : base(fields, "qual_name", "qual_value") { }

			public override void BuildSqlQuery(IExportRequest request, out string sql, out object[] parameters)
			{
				var query = new MarkerExportQuery();
				query.SetWhereClauseParameters(request);
				sql = query.BuildSqlForQualifiers(Fields.Where(f => f.Category == ExportDataColumnCategory.QUALIFIER).Select(field => field.Name), distinctNamesOnly: false);
				parameters = query.BuildBindVars();
			}
		}

		/// <summary>
		/// Returns one cursor per column category. Unsupported categories fall through to the
		/// ExportException at the end.
		/// </summary>
		protected override ExportCursor DoCreateCursor(ExportDataColumnCategory category, IList<IExportDataColumn> columnsForCategory, IExportRequest request)
		{
			switch (category)
			{
				case ExportDataColumnCategory.BASIC:
					return new BasicMarkerExportCursor(columnsForCategory.Where(c => !Equals(c, GetPrimaryKeyColumn())).ToList());
				case ExportDataColumnCategory.SEQUENCE:
					return new MarkerSequenceExportCursor(columnsForCategory);
				case ExportDataColumnCategory.VALUE_LIST:
					// VALUE_LIST is supported only when it holds exactly the OtherNames column,
					// matched by Name. Any other set breaks out to the exception.
					if ((columnsForCategory.Count == 1) && (columnsForCategory[0].Name == OTHER_NAMES_FIELD.Name))
					{
						return new OtherNamesExportCursor(columnsForCategory);
					}
					break;
				case ExportDataColumnCategory.QUALIFIER:
					return new MarkerQualifierExportCursor(columnsForCategory);
			}
			throw new ExportException("MarkerRowExporter.CreateCursor() category:'" + category + "' not supported");
		}

		#endregion

		#endregion

		#region Search

		/// <summary>
		/// Opens one connection for all chunks. Each id found is shown as its own string form and
		/// keyed without a mapping id.
		/// </summary>
		protected override ICollection<ResolvedNameData> ResolveNumIds(ICollection<NumId> ids, ICancellableTask status = null)
		{
			var results = new List<ResolvedNameData>();
			using (var dbc = QualaraDbFactory.OpenConnection(false))
			{
				foreach (var idChunk in ids.SplitInClause().Select(Qualara.Common.QualaraUtil.CastList<NumId>))
				{
					// Checked before each chunk, so a cancel between chunks returns null before
					// the next query runs.
					if (status?.IsCancelled() ?? false)
					{
						return null;
					}
					var numFound = 0;
					using (var rs = dbc.Db.SelectB(SEARCH_BY_MARKER_ID_QUERY, "ids", idChunk))
					{
						while (rs.MoveNext())
						{
							var markerId = rs.GetNumId("marker_id");
							var key = new MarkerExportRowKey(markerId);
							results.Add(new ResolvedNameData(markerId.ToString(), key, markerId));
							// status != null is tested first, so numFound only advances when there
							// is a status to poll, and the counter restarts at 0 for each chunk.
							if ((status != null) && (numFound++ % CHECK_STATUS_RECORDS == 0) && status.IsCancelled())
							{
								return null;
							}
						}
					}
				}
			}
			return results;
		}

		/// <summary>
		/// Uses the same chunking and cancellation as ResolveNumIds. The display name, however, is
		/// the primary_name from the database row rather than the input string.
		/// </summary>
		protected override ICollection<ResolvedNameData> ResolveNames(ICollection<string> names, ICancellableTask status = null)
		{
			var results = new List<ResolvedNameData>();
			using (var dbc = QualaraDbFactory.OpenConnection(false))
			{
				foreach (var nameChunk in names.SplitInClause().Select(Qualara.Common.QualaraUtil.CastList<string>))
				{
					if (status?.IsCancelled() ?? false)
					{
						return null;
					}
					var numFound = 0;
					using (var rs = dbc.Db.SelectB(SEARCH_BY_MARKER_NAME_QUERY, "keywords", nameChunk))
					{
						while (rs.MoveNext())
						{
							var markerId = rs.GetNumId("marker_id");

							var key = new MarkerExportRowKey(markerId);
							results.Add(new ResolvedNameData(rs.GetString("primary_name"), key, markerId));
							if ((status != null) && (numFound++ % CHECK_STATUS_RECORDS == 0) && status.IsCancelled())
							{
								return null;
							}
						}
					}
				}
			}
			return results;
		}

		#endregion
	}
}
