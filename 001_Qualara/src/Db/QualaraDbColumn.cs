using System;

namespace Qualara.Db {
	public class QualaraDbColumn : IEquatable<QualaraDbColumn> {
		public string TableName { get; set; }
		public string ColumnName { get; set; }


		public QualaraDbColumn(string tableName, string columnName) {
			TableName = tableName;
			ColumnName = columnName;
		}


		/// <summary>
		/// Both names must be non-null, or this throws.
		/// </summary>
		public bool Equals(QualaraDbColumn other) {
			if (ReferenceEquals(other, null)) return false;
			return TableName.Equals(other.TableName, StringComparison.InvariantCultureIgnoreCase) && ColumnName.Equals(other.ColumnName, StringComparison.InvariantCultureIgnoreCase);
		}

		
		public override bool Equals(object other) {
			return Equals(other as QualaraDbColumn);
		}

		
		/// <summary>
		/// Invariant-culture case-insensitive hashing makes names that differ only in letter case hash alike, as Equals requires;
		/// don't rename a reference held in a set.
		/// </summary>
		public override int GetHashCode() {
			return StringComparer.InvariantCultureIgnoreCase.GetHashCode(TableName) ^ StringComparer.InvariantCultureIgnoreCase.GetHashCode(ColumnName);
		}

		
		public override string ToString() {
			return TableName + "." + ColumnName;
		}
	}
}
