/*
 * Builds a SQL SELECT statement step by step. Entities are registered in a FROM map by alias,
 * selected columns and ORDER BY operands are collected in sets, and WHERE conditions go into one
 * combo clause joined with AND by default. Column references given as "alias.column" text are
 * resolved against the registered aliases, so entities must be added before any column, condition
 * or ordering that names them. The Sql property renders the statement afresh on every read, and
 * Execute sends that text along with the bind variables flattened into a key-value array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Qualara.Db.Query {
	public class Query : BindStatement {
		/// <summary>
		/// This is a hash set, so columns that compare equal are kept once, and output order is not
		/// tied to the order in which columns were selected.
		/// </summary>
		protected ISet<Column> Cols { get; private set; }
		/// <summary>
		/// Entities are keyed by alias, and AddFrom rejects a second entity with the same alias.
		/// </summary>
		protected IDictionary<string, Entity> From { get; private set; }
		protected ComboWhereClause Where { get; set; }
		protected ISet<Operand> OrderBy { get; private set; }
		public      string   Hint  { get; set; }

		public Query() {
            Cols    = new HashSet<Column>();
            From    = new Dictionary<string, Entity>();
            Where   = new ComboWhereClause();
            OrderBy = new Collections.Generic.LinkedSet<Operand>();
		}

		/// <summary>
		/// Returns null for an unknown alias, where GetFrom throws instead.
		/// </summary>
		protected virtual Entity SafeGetFrom(string alias) => From.TryGetValue(alias, out Entity e) ? e : null;

		public virtual Entity GetFrom(string alias) {
			if (! From.TryGetValue(alias, out Entity e)) {
				throw new CrsQueryException($"Table \"{alias}\" does not exist");
			}

			return e;
		}

        protected virtual Column CreateColumn(string alias, string name) => new Column(GetFrom(alias), name);

		/// <summary>
		/// Attempts to find a column from a string code; known formats are:
		///   :bind_variable
		///   table.column
		/// </summary>
		/// <param name="sql"></param>
		public virtual Operand CreateColumn(string sql) {
			// A leading colon marks a bind variable, and the whole string, colon included, is
			// passed to BindVariable.
			if (sql.StartsWith(":")) {
				return new BindVariable(sql);
			}

            // Splits at the first dot: "t.amount" gives alias "t" and column "amount", and "a.b.c"
            // gives alias "a" and column "b.c". The alias must already be registered, or GetFrom
            // throws.
            int dot = sql.IndexOf('.');
            if (dot == -1)
                throw new CrsQueryException("SQL must be of the form \"foo.bar\"");

            return CreateColumn(sql.Substring(0, dot), sql.Substring(dot + 1));
		}

		/// <summary>
		/// <para>Selects all available columns; removes the need for any preceding selects</para>
		/// </summary>
		public void SelectAll() {
			// Earlier selections are discarded so that only the all-columns marker remains.
			Cols.Clear();
			Cols.Add(Column.ALL);
		}

		/// <summary>
		/// <para>Selects all available columns for a specific entity; preceding selects that would otherwise overlap with explicit columns in the specified entity
		/// would be pointless and will be eclipsed by this, so don't do it.</para>
		/// </summary>
		/// <param name="tableName"></param>
		public void SelectAll(string tableName) => Cols.Add(new LiteralColumn($"{tableName}.{Column.ALL.Sql}"));

		/// <summary>
		/// <para>Selects the count(*) column; removes the need for any preceding selects</para>
		/// </summary>
		public void SelectCount() {
			Cols.Clear();
			Cols.Add(Column.COUNT);
		}

		/// <summary>
		/// <para>Selects an explicit column</para>
		/// </summary>
		/// <param name="c"></param>
		protected SqlFragment Select(SqlFragment c) {
			// Only Column fragments are checked against the FROM map and recorded. Any other
			// fragment is returned without being added to the select list.
			if (c is Column) {
				var cv = c as Column;
				if (SafeGetFrom(cv.Entity.Alias) == null) {
					throw new CrsQueryException($"Table \"{cv.Entity.Alias}\" for column \"{cv.Name}\" does not exist");
				}
				Cols.Add(c as Column);
			}
			return c;
		}

		public Column Select(string alias, string name) => (Column) Select(CreateColumn(alias, name));
		public Entity Select(string tableAlias, string name, string columnAlias) => (Entity) Select(new AliasedColumn(CreateColumn(tableAlias, name), columnAlias));
		public Entity Select(SqlPassthrough p, string columnAlias) => (Entity) Select(new AliasedColumn(p, columnAlias));

		protected virtual void AddFrom(Entity e) {
			// A duplicate alias throws rather than replacing the existing entity.
			if (From.TryGetValue(e.Alias, out _)) {
				throw new CrsQueryException($"Entity {e.Sql} already exists");
			}
			From.Add(e.Alias, e);
		}

		public Entity AddFromTable(string name, string alias) {
			var f = new Table(name, alias);
			AddFrom(f);
			return f;
		}

		public Entity AddFromTable(string name) {
			var f = new Table(name);
			AddFrom(f);
			return f;
		}

		public Entity AddFromSubView(Query q, string alias) {
			var f = new SubQuery(q, alias);
			AddFrom(f);
			return f;
		}

		protected WhereClause AddWhere(WhereClause w) {
			Where.Add(w);
			return w;
		}

		public WhereClause AddWhere(SqlPassthrough p) => Where.Add(new SqlPassthroughClause(p));

		public WhereClause AddWhere(string sql) => AddWhere(new SqlPassthroughClause(sql));

		public WhereClause AddWhere(Operand left, string op, Operand right) => Where.Add(new WhereClause(left, op, right));
		public WhereClause AddWhere(string leftCode, string op, Operand right) => AddWhere(CreateColumn(leftCode), op, right);
		public WhereClause AddWhere(string leftCode, string op, string rightCode) => AddWhere(CreateColumn(leftCode), op, CreateColumn(rightCode));

		public void AddJoin(string leftAlias, string leftColumn, Entity right, string rightColumn) {
			// The left alias is resolved before the right entity is added, so an unknown left
			// alias throws and leaves the query unchanged. The join itself becomes an equality
			// WHERE condition.
			Entity l = GetFrom(leftAlias);
			AddFrom(right);
			AddWhere(new Column(l, leftColumn), "=", new Column(right, rightColumn));
		}
		
		/// <summary>
		/// Wraps the right query as a subquery under rightAlias and joins it like a table.
		/// </summary>
		public void AddJoin(string leftAlias, string leftColumn, Query right, string rightAlias, string rightColumn)
			=> AddJoin(leftAlias, leftColumn, new SubQuery(right, rightAlias), rightColumn);

		/// <summary>
		/// Poorly though out work in progress; please do not use.
		/// </summary>
		/// <param name="leftCode"></param>
		/// <param name="right"></param>
		/// <param name="rightColumn"></param>
		public void AddJoin(string leftCode, Entity right, string rightColumn) {
			AddFrom(right);
			AddWhere(leftCode, "=", new Column(right, rightColumn));
		}

		protected Operand AddOrderBy(Operand o) {
			OrderBy.Add(o);
			return o;
		}

		public Operand AddOrderBy(string alias, string column) {
			Entity e = GetFrom(alias);
			return AddOrderBy(new Column(e, column));
		}

		public Operand AddOrderBy(string columnSql) => AddOrderBy(CreateColumn(columnSql));

		public Operand AddOrderBy(Constant l) => AddOrderBy((Operand) l);

		/// <summary>
		/// <para>Returns a new Query() with all the attributes of 'this' and 'other' combined.</para>
		/// </summary>
		/// <param name="other"></param>
		public Query CombineWith(Query other) {
			// When both queries use the same alias, this query's entity is kept, because aliases
			// already present in the result are skipped.
			Query r = new Query();

			foreach (var x in From) {
				if (r.SafeGetFrom(x.Key) == null) {
					r.AddFrom(x.Value);
				}
			}
			foreach (var x in other.From) {
				if (r.SafeGetFrom(x.Key) == null) {
					r.AddFrom(x.Value);
				}
			}

			// If either side selects all columns, the result selects all and drops the explicit
			// columns. Otherwise each column is selected again, which checks its table alias
			// against the merged FROM map.
			if (Cols.Contains(Column.ALL) || other.Cols.Contains(Column.ALL)) {
				r.SelectAll();
			} else {
				foreach (var x in Cols) {
					r.Select(x);
				}
				foreach (var x in other.Cols) {
					r.Select(x);
				}
			}

			// Conditions go into the new query's combo clause, which keeps its default AND joiner
			// whatever joiner either source used. The Hint is not carried over.
			foreach (WhereClause x in Where) {
				r.AddWhere(x);
			}
			foreach (WhereClause x in other.Where) {
				r.AddWhere(x);
			}

			foreach (var x in OrderBy) {
				r.AddOrderBy(x);
			}
			foreach (var x in other.OrderBy) {
				r.AddOrderBy(x);
			}

			return r;
		}

		#region util

		/// <summary>
		/// Joins each item's ToString text with the joiner: 1, 2, 3 with ", " gives "1, 2, 3". An
		/// empty list gives an empty string.
		/// </summary>
		internal static string BuildObjectList(IEnumerable list, string joiner) {
			string curr = "";
			var sb = new StringBuilder();
			foreach (var x in list) {
				sb.Append(curr);
				sb.Append(x);
				curr = joiner;
			}
			return sb.ToString();
		}
		/// <summary>
		/// The starter is written before the first item only, and the joiner goes between items.
		/// Every item must be a SqlFragment or the cast throws, and an empty list yields an empty
		/// string without the starter.
		/// </summary>
		protected internal static string BuildList(IEnumerable list, string joiner, string starter) {
			string curr = starter;
			var sb = new StringBuilder();
			foreach (SqlFragment x in list) {
				sb.Append(curr);
				sb.Append(x.Sql);
				curr = joiner;
			}
			return sb.ToString();
		}

		internal static string BuildList(IEnumerable list) => BuildList(list, ", ", "");
		#endregion

		#region SQL + exec
		private string BuildSql() {
			// At least one FROM entity is required. An empty select list still renders, leaving
			// nothing after SELECT.
			if (From.Count < 1)
				throw new CrsQueryException("No columns selected; call SelectAll() or Select(...) before attempting to build the SQL");

			var sql = new StringBuilder();
			sql.Append("SELECT");
			if (!string.IsNullOrEmpty(Hint)) {
				sql.Append(" /*+ ");
				sql.Append(Hint);
				sql.Append(" */");
			}
			sql.Append("\n  ");
			sql.Append(BuildList(Cols));
			sql.Append("\nFROM\n  ");
			sql.Append(BuildList(From.Values));
			// The WHERE and ORDER BY sections are written only when they have entries.
			if (Where.Count > 0) {
				sql.Append("\nWHERE ");
				sql.Append(Where.Sql);
			}
			if (OrderBy.Count > 0) {
				sql.Append("\nORDER BY\n  ");
				sql.Append(BuildList(OrderBy));
			}
			return sql.ToString();
		}

		public override string Sql => BuildSql();

        /// <summary>
        /// Array of objects built from BindVariables, as alternating keys and values.
        /// </summary>
        public object[] CreateBindArgs() {
			// Each bind variable adds two entries, key then value, so two variables produce a
			// four-element array.
			List<object> bindArgs = new List<object>();
			foreach (KeyValuePair<string, object> kvp in BindVariables) {
				bindArgs.Add(kvp.Key);
				bindArgs.Add(kvp.Value);
			}
			return bindArgs.ToArray();
		}

		/// <summary>
		/// Executes a query using QualaraDb
		/// </summary>
		public QualaraResultSet Execute(QualaraDb db) => QualaraDbHelper.SelectB(db, Sql, CreateBindArgs());
        #endregion
    }
}
