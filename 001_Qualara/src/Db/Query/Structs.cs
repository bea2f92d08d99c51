/*
 * Defines the FROM and WHERE building blocks that Query renders into SQL. Table is given or parses
 * a name and an alias, and it compares by name alone. WhereClause renders "left op right" and
 * compares by those three parts. The derived clauses build an IN against a subquery or a literal
 * list, pass raw SQL through, or combine sub-clauses with AND or OR.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Qualara.Db.Query {
    public class Table : Entity {
        private string name;

		/// <summary>
		/// Group 1 is the table name, and group 2 is the optional alias after the spaces. "orders
		/// o" gives name "orders" and alias "o", while "orders" leaves the alias empty.
		/// </summary>
		private static readonly Regex RX_TABLE = new Regex("([^ ]+) *([^ ]*)");

		public virtual string Name {
			get { return name; }
			set { name = value; }
		}

		public Table(string name, string alias)
				: base(new Constant(name), alias) {
			this.name = name;
		}

		/// <summary>
		/// <para>Accepts a tableName / alias combination.</para>
		/// </summary>
		/// <param name="code"></param>
		public Table(string code)
				: base(null, null) {
			Match m = RX_TABLE.Match(code);
			if (!m.Success) {
				throw new CrsQueryException($"Could not parse table name \"{code}\"");
			}
			this.name   = m.Groups[1].Value;
			this.sql    = new Constant(name);
			this.alias = m.Groups[2].Value;
			// A missing alias falls back to the table name, so Sql then renders just the name.
			if (this.alias == null || this.alias.Length < 1) {
				this.alias = name;
			}
		}

		/// <summary>
		/// When the alias equals the name, only the bare name is emitted; otherwise the base entity
		/// rendering is used.
		/// </summary>
		public override string Sql => 
			(! name.Equals(alias)) ? 
				base.Sql : 
				name;
		/// <summary>
		/// Hashing and equality use only the name, so the same table under two aliases compares
		/// equal.
		/// </summary>
		public override int GetHashCode() =>
			name.GetHashCode();

		public override bool Equals(object obj) {
			if (this == obj) {
				return true;
			}
			var other = obj as Table;
			if (other == null) {
				return false;
			}
			if (!Equals(name, other.name)) {
				return false;
			}
			return true;
		}
	}
	public class WhereClause : SqlFragment {
		private Operand left;
		private string  op;
		private Operand right;

		public virtual Operand Left => left;
		public virtual string Op => op;
		public virtual Operand Right => right;

		public virtual string Sql => $"{left.Sql} {op} {right.Sql}";

		protected internal WhereClause()
			: this(null, null, null) {
		}

		public WhereClause(Operand left, string op, Operand right) {
			this.left  = left;
			this.op    = op;
			this.right = right;
		}

		public override int GetHashCode() {
			// Left, op and right may be null; passthrough and combo clauses
			// are built with nulls.
			int hash = left?.GetHashCode() ?? 0;
			// Folds the three parts together with multiplier 29, the same parts that Equals
			// compares.
			hash = 29 * hash + (op?.GetHashCode() ?? 0);
			hash = 29 * hash + (right?.GetHashCode() ?? 0);
			return hash;
		}

		public override bool Equals(object obj) {
			if (this == obj) {
				return true;
			}
			if (!(obj is WhereClause other)) {
				return false;
			}

			if (!Equals(left, other.left)) {
				return false;
			}
			if (!Equals(op, other.op)) {
				return false;
			}
			if (!Equals(right, other.right)) {
				return false;
			}
			return true;
		}
	}
	public class InSubqueryClause : WhereClause {
        /// <summary>
        /// The subquery is always given the alias "in_subquery".
        /// </summary>
        public InSubqueryClause(Column left, Query right)
			: base(left, "in", new SubQuery(right, "in_subquery")) {
        }
    }
	public class InListClause : WhereClause {
        public InListClause(Column left, IEnumerable right)
			: base(left, "in", buildInClause(right)) {
        }

        /// <summary>
        /// The items are joined by their ToString text into one constant, and Sql wraps that in
        /// parentheses. A list 1, 2, 3 renders as the column's Sql followed by "in (1, 2, 3)".
        /// </summary>
        private static Operand buildInClause(IEnumerable obj) => new Constant(Query.BuildObjectList(obj, ", "));

        public override string Sql => $"{Left.Sql} {Op} ({Right.Sql})";
	}

	public class SqlPassthroughClause : WhereClause {
		private SqlPassthrough p;
		public SqlPassthrough P => p;

		/// <summary>
		/// Left, op and right stay null, and Sql comes only from the passthrough.
		/// </summary>
		public SqlPassthroughClause(SqlPassthrough p)
			: base(null, null, null) {

			this.p = p;
		}

		public SqlPassthroughClause(string s)
			: this(new SqlPassthrough(s)) {
		}

		public override string Sql => p.Sql;
	}

	public class ComboWhereClause : WhereClause, IEnumerable {

		#region CONSTS:
		public const string AND = "AND";
		public const string OR  = "OR";
		#endregion

		/// <summary>
		/// Holds the added clauses, nested combo clauses included, in the order they were added.
		/// </summary>
		private readonly IList subClauses;
		private string whereJoiner;

		public ComboWhereClause() : base() {
			this.subClauses = new ArrayList();
			this.whereJoiner = AND;
		}

		public string WhereJoiner {
			get => whereJoiner;
			set => whereJoiner = value;
		}

		public WhereClause Add(WhereClause w) {
			subClauses.Add(w);
			return w;
		}

		/// <summary>
		/// Clauses are joined by a line break, two spaces and the joiner. With OR the joined text
		/// is wrapped in parentheses, while any other joiner, AND included, is left bare. An empty
		/// combo renders as an empty string.
		/// </summary>
		public override string Sql {
			get {
				if (Count < 1) {
					return "";
				}
				var s = Query.BuildList(subClauses, $"\n  {whereJoiner} ", "");
				if (!OR.Equals(whereJoiner)) {
					return s;
				}
				return $"({s})";
			}
		}

		public IEnumerator GetEnumerator() => subClauses.GetEnumerator();
		public int Count => subClauses.Count;
	}
}
