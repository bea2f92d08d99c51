/*
 * Pairs a major and a minor NumId into one value that orders by major id and then by minor id. All
 * four relational operators route through CompareTo. == and != call Equals, which the struct does
 * not override, so they fall back to the runtime's field-by-field comparison of both ids. The
 * single-argument constructor sets the minor id to NumId.INVALID_ID.
 */
using System;
using Qualara.Db;

namespace NorveRel.Export {
	public struct ComplexId : IComparable<ComplexId> {
		
		public NumId majorId;
		public NumId minorId;
		
		
		public ComplexId(NumId majorNumId) {
			this.majorId = majorNumId;
			this.minorId = NumId.INVALID_ID;
		}
		
		public ComplexId(NumId majorNumId, NumId minorNumId) {
			this.majorId = majorNumId;
			this.minorId = minorNumId;
		}
		
		public static bool operator == (ComplexId left, ComplexId right) { return left.Equals(right); }
		public static bool operator != (ComplexId left, ComplexId right) { return !left.Equals(right); }
		public static bool operator <= (ComplexId left, ComplexId right) { return left.CompareTo(right) <= 0; }
		public static bool operator >= (ComplexId left, ComplexId right) { return left.CompareTo(right) >= 0; }
		public static bool operator < (ComplexId left, ComplexId right) { return left.CompareTo(right) < 0; }
		public static bool operator > (ComplexId left, ComplexId right) { return left.CompareTo(right) > 0; }
		
		/// <summary>
		/// Example: (3, 7) &lt; (4, 1) because the majors already differ, while (3, 1) &lt; (3, 7)
		/// is decided by the minor ids.
		/// </summary>
		public int CompareTo(ComplexId other) {
			int result = majorId.CompareTo(other.majorId);
			if(result == 0) {
				return minorId.CompareTo(other.minorId);
			}
			return result;
		}
	}
}
