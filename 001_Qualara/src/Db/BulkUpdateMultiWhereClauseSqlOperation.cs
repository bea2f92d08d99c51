/*
 * Batches UPDATE statements that each set one column under their own WHERE clause. AddUpdate
 * writes the whole semicolon-ended statement and stores it with AddLine, so FormatSqlClause is not
 * used. BuildSql then has the command helper join the statements into one multi-command SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.Common;

namespace Qualara.Db {
	public class BulkUpdateMultiWhereClauseSqlOperation : BulkSqlOperation {
		protected readonly IList<string> queryColumns;
		protected readonly int maxVarsPerOrClause;

		protected readonly string updatePrefix;

		public BulkUpdateMultiWhereClauseSqlOperation(QualaraDb db, string tableName,
			string columnToUpdate, IList<string> queryColumns, int maxVarsPerOrClause = 5)
				: base(db, tableName, "b", ":") {
			this.queryColumns = queryColumns;
			this.maxVarsPerOrClause = maxVarsPerOrClause;
			if (queryColumns.Count == 0) {
				throw new ArgumentException(string.Format("Expected at least one query column but got {0}",
					queryColumns.Count), "queryColumns");
			}
			updatePrefix = "UPDATE " + tableName + " SET " + columnToUpdate + " = ";
		}

		/// <summary>
		/// Reserves room for the new value plus maxVarsPerOrClause search terms.
		/// </summary>
		public bool CanAdd() {
			return CanAdd(1 + maxVarsPerOrClause);
		}

		/// <summary>
		/// Takes one value group per query column, in column order. Empty groups are skipped, and
		/// the rest are joined with AND and parenthesized when there are several columns. At least
		/// one group must have values.
		/// </summary>
		public void AddUpdate(object newColumnValue, IList<ICollection<object>> searchValues) {
			if (queryColumns.Count != searchValues.Count) {
				throw new ArgumentException(string.Format("Expected {0} group of conditions but got {1}",
					queryColumns.Count, searchValues.Count), "searchValues");
			}

			// Converted first, so a bound new value gets its bind name before this statement's
			// search values.
			string columnValue = ConvertToSqlSyntax(newColumnValue);

			StringBuilder lb = new StringBuilder();
			lb.Append(updatePrefix);
			lb.Append(columnValue);
			lb.Append(" WHERE ");

			bool addAnd = false;
			for (int i = 0; i < queryColumns.Count; i++) {
				List<string> queryValues = new List<string>();
				foreach (object value in searchValues[i])
					queryValues.Add(ConvertToSqlSyntax(value));
				if (queryValues.Any()) {
					if (addAnd)
						lb.Append(" AND ");
					addAnd = true;
					if (queryColumns.Count > 1)
						lb.Append("(");

					bool addOr = false;
					foreach (IEnumerable<string> range in QueryUtils.SplitInClause(queryValues)) {
						if (addOr)
							lb.Append(" OR ");
						addOr = true;
						List<string> subset = range.ToList();
						// A range of up to maxVarsPerOrClause values becomes col=v OR col=v, and a
						// longer one becomes an IN list. Example: column id with 1 and 2 gives
						// id=1 OR id=2.
						if (subset.Count <= maxVarsPerOrClause) {
							for (int j = 0; j < subset.Count; j++) {
								if (j > 0)
									lb.Append(" OR ");
								lb.Append(queryColumns[i] + "=" + subset[j]);
							}
						} else {
							lb.Append(queryColumns[i]).Append(" IN (" + QualaraUtil.JoinString(subset, ",") + ")");
						}
					}
					if (queryColumns.Count > 1)
						lb.Append(")");
				}
			}
			if (!addAnd)
				throw new ArgumentException("Expected at least one search value in where clause", "searchValues");
			lb.Append(";");
			
			AddLine(lb.ToString());
		}

		protected override string FormatSqlClause(IList<string> terms) {
			return null;
		}

		protected override string BuildSql(IList<string> commands) {
			return commandHelper.BuildSqlMultiCommand(commands);
		}
	}
}
