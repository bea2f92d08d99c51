/*
 * Identifies one annotation export row by genome DNA id, left coordinate and annotation id, and
 * overrides the virtual comparison and equality hooks of CompositeExportRowKey. Keys sort by DNA
 * id first, then Left, then annotation id. Equality and the hash use the same three values, so
 * sorting and hashing treat keys alike. ObjectId reports the annotation id. When compared with a
 * key of another subclass, this key sorts after it.
 */
using System;
using Qualara.Db;

namespace NorveRel.Export {
	public class AnnotExportRowKey : CompositeExportRowKey, IEquatable<AnnotExportRowKey>, IComparable<AnnotExportRowKey> {
		
		/// <summary>
		/// The count is fixed at 3 whatever the values are, and the empty setter drops any
		/// assignment.
		/// </summary>
		public override int NumberOfKeys { get { return 3; } set {} }
		
		public override NumId ObjectId {  get { return this.AnnotId; } set {} }

		
		public NumId GenomeDnaId { get; set; }
		public int Left { get; set; }
		public NumId AnnotId { get; set; }
		
		
		public AnnotExportRowKey() {}

		
		public AnnotExportRowKey(NumId genomeDnaId, int left, NumId annotId) {
			GenomeDnaId = genomeDnaId;
			Left = left;
			AnnotId = annotId;
		}
		
		public override int CompareTo (CompositeExportRowKey obj) {
			AnnotExportRowKey k = obj as AnnotExportRowKey;
			// A null argument, or a key of a different subclass, makes the cast yield null, so
			// this key compares as greater (1).
			if(k == null) { return 1; }
			return CompareTo(k);
		}
		
		/// <summary>
		/// Example: {5, 100, 9} against {5, 200, 1} gives equal DNA ids, then Left 100 &lt; 200
		/// returns a negative value, so the annotation id is never consulted.
		/// </summary>
		public int CompareTo(AnnotExportRowKey obj) {
			int v = this.GenomeDnaId.CompareTo(obj.GenomeDnaId);
			if(v != 0) return v;
			v = this.Left.CompareTo(obj.Left);
			if(v != 0) return v;
			return this.AnnotId.CompareTo(obj.AnnotId);
		}
		
		public override bool Equals(object obj) {
			if(obj == null) return false;
			if(ReferenceEquals(this, obj)) return true;
			var k = obj as AnnotExportRowKey;
			return k != null && Equals(k);
		}
		
		public override bool Equals (CompositeExportRowKey other) {
			if(other == null) return false;
			if(ReferenceEquals(this, other)) return true;
			var k = other as AnnotExportRowKey;
			return k != null && Equals(k);
		}
		
		public bool Equals(AnnotExportRowKey obj) {
			if(obj == null) return false;
			if(ReferenceEquals(this, obj)) return true;
			return (this.GenomeDnaId == obj.GenomeDnaId && this.Left == obj.Left && this.AnnotId == obj.AnnotId);
		}
		
		public override int GetHashCode() {
			// Multiplying by 397 and XOR-ing mixes the three fields in order; unchecked lets the
			// products wrap instead of throwing on overflow.
			unchecked {
				var hashCode = this.GenomeDnaId.GetHashCode();
				hashCode = (hashCode * 397) ^ Left.GetHashCode();
				return (hashCode * 397) ^ this.AnnotId.GetHashCode();
			}
		}
		
		public override object Clone() {
			return new AnnotExportRowKey(GenomeDnaId, Left, AnnotId);
		}
		
		public override string ToString() {
			return string.Format("{{{0}, {1}, {2}}}", GenomeDnaId, Left, AnnotId);
		}
	}
}
