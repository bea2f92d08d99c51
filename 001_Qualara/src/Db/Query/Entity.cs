/*
 * Pairs a SQL fragment with an alias and renders it as the fragment's SQL, a space, then the
 * alias, as in a FROM list; equality and hashing use both alias and fragment, and Column equality
 * depends on them.
 */
namespace Qualara.Db.Query {
	public class Entity : SqlFragment {
		protected string alias;
		protected SqlFragment sql;

		public virtual string Alias {
			get { return alias; }
			set { alias = value; }
		}

		public virtual SqlFragment SqlFragment {
			get { return sql; }
			set { sql = value; }
		}

		public virtual string Sql {
			get { return sql.Sql + " " + alias; }
		}

		public Entity(SqlFragment sql, string alias) {
			this.alias = alias;
			this.sql = sql;
		}

		public override int GetHashCode() {
			return alias.GetHashCode() + 29 * sql.GetHashCode();
		}

		public override bool Equals(object obj) {
			if (this == obj) {
				return true;
			}

			var oe = obj as Entity;
			if (oe == null) {
				return false;
			}

			if (!Equals(alias, oe.alias)) {
				return false;
			}

			if (!Equals(sql, oe.sql)) {
				return false;
			}

			return true;
		}
	}
}
