using Qualara.Collections.Generic;

namespace Qualara.Db.Query {
	/// <summary>
	/// The BindStatement class is an abstract class for DML statement classes
	/// like DmlInsert that employ bind variables.
	/// </summary>
	public abstract class BindStatement: SqlFragment {
		/// <summary>
		/// Null is passed to the SafeDictionary constructor; how reading an unset name behaves
		/// depends on that class.
		/// </summary>
		private readonly SafeDictionary<string, object> values;

		public abstract string Sql { get; }

		protected SafeDictionary<string, object> BindVariables {
			get {return values; }
		}

		protected BindStatement() {
			values = new SafeDictionary<string, object>(null);
		}

		public virtual void SetValue(string name, object value) {
			values[name] = value;
		}

		public virtual object this[string colName] {
			get {
				return values[colName];
			}
			set {
				SetValue(colName, value);
			}
		}

		public virtual void ClearValues() {
			values.Clear();
		}
	}
}
