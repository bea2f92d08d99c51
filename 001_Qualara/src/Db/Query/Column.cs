/*
 * Models a column reference that renders as alias.name. Equality and hashing are based on its
 * entity and name, so two separately built references to the same aliased column compare equal.
 * LiteralColumn instead emits fixed text, which ALL and COUNT use for * and count(1).
 */
namespace Qualara.Db.Query {
	/// <summary>
	/// A SQL column.
	/// </summary>
	///
	public class Column: Operand, SqlFragment {
		public static readonly Column ALL = new Qualara.Db.Query.LiteralColumn("*");
		public static readonly Column COUNT = new Qualara.Db.Query.LiteralColumn("count(1)");
		private Entity entity;
		private string name;

		public virtual Entity Entity { get { return entity; } }
		public virtual string Name { get { return name; } }
		public virtual string Sql { get { return entity.Alias + "." + Name; } }

		public Column(Entity entity, string name) {
			this.entity = entity;
			this.name = name;
		}

		public override int GetHashCode() {
			return entity.GetHashCode() + 29 * name.GetHashCode();
		}

		public override bool Equals(object obj) {
			if (this == obj) {
				return true;
			}

			var oc = obj as Column;
			if (oc == null) {
				return false;
			}

			if (!Equals(entity, oc.entity)) {
				return false;
			}

			if (!Equals(name, oc.name)) {
				return false;
			}

			return true;
		}
	}

	internal class LiteralColumn : Column {
		private string sql;
	
		/// <summary>
		/// No entity or name is kept; the overridden Sql returns the raw text without any alias
		/// prefix.
		/// </summary>
		public LiteralColumn(string sql) : base(null, null) {
			this.sql = sql;
		}
	
		public override string Sql {
			get {
				return sql;
			}
		}
	}
}
