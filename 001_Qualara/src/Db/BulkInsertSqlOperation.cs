/*
 * Builds one multi-row INSERT for a table. Each Add checks the value count against columnCount,
 * the base class turns values into literals or bind variables, FormatSqlClause wraps each row in
 * parentheses, and BuildSql has the command helper join the rows under the column list. With an
 * Oracle sequence set, each row starts with its nextval, which Execute may replace with ids
 * fetched beforehand.
 */
using System;
using Qualara.Common;
using System.Text;
using System.Collections.Generic;

namespace Qualara.Db {
	public class BulkInsertSqlOperation: BulkSqlOperation {
		private string fieldsString;
		private int columnCount;
		private string oraSequenceName;

		private readonly StringBuilder valuesBuilder;

		private const int AUTO_GENERATE_IDS_THRESHOLD = 100;
		/// <summary>
		/// Static, so once GenerateIds throws, no instance in the process tries it again and rows
		/// keep nextval.
		/// </summary>
		private static bool canBulkGenerateIds = true;

		public BulkInsertSqlOperation(QualaraDb db, string tableName, params string[] columnNames)
			: base(db, tableName, "b", ":") {
			SetColumns(columnNames);
			this.valuesBuilder = new StringBuilder();
		}

		protected BulkInsertSqlOperation(QualaraDb db, string tableName)
			: base(db, tableName, "b", ":") {
			this.valuesBuilder = new StringBuilder();
		}

		protected void SetColumns(params string[] columnNames) {
			this.fieldsString = "(" + QualaraUtil.JoinString(columnNames, ",") + ")";
			this.columnCount = columnNames.Length;
		}

		/// <summary>
		/// The column list must include the id column, which the sequence's nextval fills, so each
		/// row takes one value fewer. The count drops only on the change from no sequence to one.
		/// Example: columns (id,name) take 2 values, then 1.
		/// </summary>
		public void SetIdOracleSequence(string oracleSequenceName) {
			if (string.IsNullOrEmpty(this.oraSequenceName) && !string.IsNullOrEmpty(oracleSequenceName)) {
				this.columnCount--;
			}
			this.oraSequenceName = oracleSequenceName;
		}

		public override void Add(ICollection<object> values) {
			DoAdd(values);
		}
		public void Add(params object[] values) {
			DoAdd(values);
		}
		private void DoAdd(ICollection<object> values) {
			if (values.Count != this.columnCount) {
				throw new ArgumentException("Expected " + this.columnCount + " values but got " + values.Count, "values");
			}
			base.Add(values);
		}

		public bool CanAdd() {
			return base.CanAdd(this.columnCount);
		}

		/// <summary>
		/// addComma starts true to mean no comma before the first term, and a sequence prefix takes
		/// over that place. Example: sequence s with terms :b0 and 'x' gives (s.nextval,:b0,'x').
		/// </summary>
		protected override string FormatSqlClause(IList<string> terms) {
			this.valuesBuilder.Clear();
			this.valuesBuilder.Append("(");

			bool addComma = true;
			if (!string.IsNullOrEmpty(this.oraSequenceName)) {
				valuesBuilder.Append(this.oraSequenceName).Append(".nextval");
				addComma = false;
			}

			foreach (string term in terms) {
				if (addComma) {
					addComma = false;
				} else {
					this.valuesBuilder.Append(",");
				}
				this.valuesBuilder.Append(term);
			}
			this.valuesBuilder.Append(")");

			return this.valuesBuilder.ToString();
		}

		protected override string BuildSql(IList<string> lineValues) {
			return this.commandHelper.BuildSqlBulkInsert(this.TableName, this.fieldsString, lineValues);
		}

		public override int Execute(QualaraDb db, bool clear = true) {
			if (string.IsNullOrEmpty(this.oraSequenceName)) {
				return base.Execute(db, clear);
			}
			if (IsEmpty) {
				return 0;
			}

			string sql = this.BuildSql();

			if (BulkInsertSqlOperation.canBulkGenerateIds) {
				// Needs room for one more bind per row. Example: 150 rows holding 300 terms under
				// a limit of 1000 need 450, so ids are fetched.
				if (this.Lines.Count > AUTO_GENERATE_IDS_THRESHOLD && ((this.TermsCount + this.Lines.Count) <= MaxTermsCount)) {
					IList<NumId> idValues = null;
					try {
						idValues = db.CommandHelper.GenerateIds(db, oraSequenceName, this.Lines.Count);
					} catch {
						BulkInsertSqlOperation.canBulkGenerateIds = false;
						idValues = null;
					}
					if (idValues != null && idValues.Count == this.Lines.Count) {
						StringBuilder sb = new StringBuilder();
						int i = 0;
						string sequenceName = oraSequenceName + ".nextval";
						var idIndex = 0;
						int clauseLength;
						// Copies the text between nextval occurrences and puts bind variables i0,
						// i1 and so on in their place, in row order. Each name and id goes into
						// BindParameters in the same name-then-value pairs the base class uses.
						do {
							int j = sql.IndexOf(sequenceName, i, StringComparison.Ordinal);
							if (j < 0)
								break;

							clauseLength = j - i;
							if (clauseLength > 0) {
								sb.Append(sql, i, j - i);
								string name = "i" + idIndex;
								sb.Append(this.BindVarPrefix).Append(name);
								BindParameters.Add(name);
								BindParameters.Add(idValues[idIndex]);
								idIndex++;
							}
							i = j + sequenceName.Length;
						} while (true);
						clauseLength = sql.Length - i;
						if (clauseLength > 0) {
							sb.Append(sql, i, clauseLength);
						}
						sql = sb.ToString();
					}
				}
			}

			int result = db.DmlB(sql, BuildParams());
			if (clear)
				Clear();

			return result;
		}

	}
}
