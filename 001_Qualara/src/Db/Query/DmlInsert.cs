using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Qualara.Exceptions;

namespace Qualara.Db.Query {
	/// <summary>
	/// The DmlInsert class is a simple query structure designed to handle
	/// INSERT statements with bind variables in a predictable and readable manner.
	/// </summary>
	public class DmlInsert : BindStatement {
		/// <summary>
		/// Takes the first identifier in the returning variable, so ":newId" yields "newId".
		/// </summary>
		private static readonly Regex RX_VAR = new Regex(@"[a-zA-Z_][a-zA-Z_0-9]*", RegexOptions.Compiled);
		private Table table;
		private IDictionary<string, Constant> columns;
		private string sql;
		private string returningColumn;
		private string returningVar;
		private string returningVarName;

		public string ReturningColumn {
			get { return returningColumn; }
			set { returningColumn = value; }
		}
		public string ReturningVar {
			get { return returningVar; }
			set {
				returningVar = value;
				ParseReturningVarName();
			}
		}

		public DmlInsert(string tableName) {
			table = new Table(tableName, "t");
			columns = new Dictionary<string, Constant>();
			sql = null;
			returningColumn = null;
			returningVar = null;
			returningVarName = null;
		}

		/// <summary>
		/// Most uses of AddColumn will call this method. This one adds a
		/// constant to the list of columns rather than a bind variable.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		protected void AddColumn(string name, Constant value) {
			// Column names are lowercased before the duplicate check, so "ID" and "id" clash.
			name = name.ToLower();
			if (columns.ContainsKey(name)) {
				throw new QualaraException("Column \"" + name + "\" already exists");
			}
			columns.Add(name, value);
			// Sql is built lazily and cached, so any change to the columns must reset it.
			sql = null; //clear the cached SQL string
		}

		public void AddGeneratedColumn(string name, string genSql) {
			AddColumn(name, new SqlPassthrough(genSql));
		}

		public void AddColumn(string name, string bindVar) {
			AddColumn(name, new BindVariable(bindVar));
		}

		public void AddColumn(string name) {
			// Binds the column to a variable of the same name, e.g. AddColumn("name") renders
			// ":name".
			AddColumn(name, name);
		}

		public void AddReturningClause(string colName, string bindVar) {
			ReturningColumn = colName;
			// A leading colon is added if missing, so "id" and ":id" give the same clause.
			ReturningVar = bindVar.StartsWith(":") ? bindVar : ":" + bindVar;
		}

		protected void CompileSql() {
			var sb = new StringBuilder();

			// Start with the INSERT portion and table name
			sb.Append("INSERT INTO ");
			sb.Append(table.Name);
			sb.AppendLine();

			// Specify the columns we're inserting into
			sb.Append("  (");
			var sep = "";
			// Keys and Values are enumerated in the same order, so each column lines up with its
			// value.
			foreach (var key in columns.Keys) {
				sb.Append(sep);
				sb.Append(key);
				sep = ", ";
			}
			sb.Append(")");
			sb.AppendLine();

			// Values clause
			sb.AppendLine("VALUES");
			sb.Append("  (");
			sep = "";
			foreach (var entry in columns.Values) {
				sb.Append(sep);
				sb.Append(entry.Sql);
				sep = ", ";
			}
			sb.Append(")");

			// Returning clause
			if (returningColumn != null && returningVar != null) {
				sb.AppendLine();
				sb.Append("RETURNING ");
				sb.Append(returningColumn);
				sb.Append(" INTO ");
				sb.Append(returningVar);
			}

			sql = sb.ToString();
		}

		private void ParseReturningVarName() {
			var match = RX_VAR.Match(ReturningVar);
			if (!match.Success) {
				throw new QualaraException("Malformed variable clause: \"" + returningVar + "\"");
			}
			returningVarName = match.Groups[0].Value;
		}

		public override string Sql {
			get {
				if (sql == null) {
					CompileSql();
				}
				return sql;
			}
		}

		/// <summary>
		/// Executes this statement against the specified database.
		/// </summary>
		/// <param name="db"></param>
		/// <returns></returns>
		public object Execute(QualaraDb db) {
			// The returning variable is not one of these pairs; it is passed separately by name.
			var vars = new object[BindVariables.Count * 2];
			var i = 0;
			foreach (var entry in BindVariables) {
				vars[i++] = entry.Key;
				vars[i++] = entry.Value;
			}
			if (returningColumn != null && returningVar != null) {
				return QualaraDbHelper.InsertReturningB(db, Sql, returningVarName, vars);
			} else {
				QualaraDbHelper.DmlB(db, Sql, vars);
				return null;
			}
		}
	}
}
