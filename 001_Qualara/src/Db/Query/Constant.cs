/*
 * Represents a literal SQL operand. Constant renders its value through ToString without quoting,
 * or NULL when the value is null; BindVariable renders :name; SqlPassthrough renders its string
 * verbatim.
 */
namespace Qualara.Db.Query {
	/// <summary>
	/// A SQL constant, e.g. 10 or "foo'".
	/// </summary>
	///
	public class Constant: Operand, SqlFragment {
		private object value;

		public virtual object Value {
			get {
				return value;
			} set {
				this.value = value;
			}
		}

		public virtual string Sql {
			get {
				if (Value != null) {
					return Value.ToString();
				} else {
					return "NULL";
				}
			}
		}

		public Constant(object value) {
			this.value = value;
		}
	}

	public class BindVariable : Constant {

		/// <summary>
		/// A leading colon is dropped, so both ":id" and "id" store id and render as :id.
		/// </summary>
		public BindVariable(string name) : base(name.StartsWith(":") ? name.Substring(1) : name) {
		}

		public string Name {
			get {return (string)Value;}
		}

		public override string Sql {
			get {
				return ":" + Name;
			}
		}
	}

	public class SqlPassthrough : Constant {
		public SqlPassthrough(string sql) : base(sql) {
		}

		public override string Sql {
			get {
				return (string)Value;
			}
		}
	}
}
