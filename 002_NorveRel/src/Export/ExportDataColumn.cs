/*
 * Describes one exported column. Identity rests only on Name, Category and ValueType. Static
 * Equals and GetHashCode apply that rule to any IExportDataColumn, and the instance overrides use
 * them. Clone copies every property into a new instance.
 */
using System;
using Qualara;

namespace NorveRel.Export {
	public class ExportDataColumn : IExportDataColumn, IEquatable<IExportDataColumn>, ICloneable {

		public bool SupportsParameters { get; set; }
		
		public string Name { get; set; }
		
		public string DisplayName { get; set; }
		
		public Type ValueType { get; set; }
		
		public ExportDataColumnCategory Category { get; set; }
		
		public object Parameters { get; set; }

		public ColumnCompressionMethod CompressionMethod { get; set; }
		
		/// <summary>
		/// TestDistinct and IsMappingColumn can be set only in constructors. The parameterless
		/// constructor leaves TestDistinct false, while the named constructor defaults it to true.
		/// </summary>
		public bool TestDistinct { get; }
		
		
		public bool IsMappingColumn { get; }
		
		/// <summary>
		/// Chaining to this() first sets CompressionMethod to AUTO. A null valueType becomes
		/// string.
		/// </summary>
		public ExportDataColumn(string name, ExportDataColumnCategory category, Type valueType = null, bool testDistinct = true, bool isMappingColumn = true) : this() {
			Name = name;
			Category = category;
			ValueType = valueType ?? typeof(string);
			TestDistinct = testDistinct;
			IsMappingColumn = isMappingColumn;
		}
		
		public ExportDataColumn() {
			Name = string.Empty;
			CompressionMethod = ColumnCompressionMethod.AUTO;
			IsMappingColumn = true;
		}
		
		public bool Equals(IExportDataColumn other) {
			if(other == null) return false;
			if(ReferenceEquals(this, other)) return true;
			// Overload resolution picks the static Equals(IExportDataColumn, IExportDataColumn),
			// so this applies the Name, Category and ValueType rule.
			return Equals(this, other);
		}
		
		public override bool Equals(object obj) {
			if(obj == null) return false;
			if(ReferenceEquals(this, obj)) return true;
			return obj is IExportDataColumn && Equals((IExportDataColumn)obj);
		}
		
		public override int GetHashCode() {
			return GetHashCode(this);
		}
		
		public override string ToString() {
			return Name + "(" + Category + ")";
		}
		
		public static bool Equals(IExportDataColumn obj1, IExportDataColumn obj2) {
			// If both are NULL, we return true.
			if (obj1 == null) { return obj2 == null; }
			if (obj2 == null) { return false; }
			
			// Equal if they have the same NAME, CATEGORY and VALUE type.
			return string.Equals(obj1.Name, obj2.Name) && obj1.Category == obj2.Category && obj1.ValueType == obj2.ValueType;
		}
		
		/// <summary>
		/// Calls GetHashCode on Name and ValueType, so both must be non-null.
		/// </summary>
		public static int GetHashCode(IExportDataColumn column) {
			unchecked {
				var hashCode = column.Name.GetHashCode ();
				hashCode = (hashCode * 397) ^ (int)column.Category;
				return (hashCode * 397) ^ (column.ValueType.GetHashCode());
			}
		}
		
		public object Clone() {
			// Parameters is copied by reference, so the clone and the original share that object.
			return new ExportDataColumn(Name, Category, ValueType, TestDistinct, IsMappingColumn) {
				CompressionMethod = CompressionMethod,
				DisplayName = DisplayName,
				Parameters = Parameters,
				SupportsParameters = SupportsParameters
			};
		}
	}
}
