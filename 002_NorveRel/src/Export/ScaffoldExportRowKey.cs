/*
 * Single-value export row key for scaffold mappings. Ordering, equality and the hash all use
 * ScaffoldMappingId, and ObjectId reports the same id. Compared with a key of a different
 * subclass, CompareTo returns 1 and Equals returns false.
 */
using System;
using Qualara.Db;

namespace NorveRel.Export {
	public class ScaffoldExportRowKey : CompositeExportRowKey, IComparable<ScaffoldExportRowKey>, IEquatable<ScaffoldExportRowKey> {
		
		/// <summary>
		/// Always 1, even when the id is invalid, unlike TwoColumnExportRowKey, which counts only
		/// valid keys. The setter drops assignments.
		/// </summary>
		public override int NumberOfKeys { get { return 1; } set {} }
		
		public override NumId ObjectId {
			get {  return this.ScaffoldMappingId; }
			set {}
		}
		
		public NumId ScaffoldMappingId { get; set; }
		
		
		public ScaffoldExportRowKey() {}
		
		public ScaffoldExportRowKey(NumId scaffoldMappingId) {
			ScaffoldMappingId = scaffoldMappingId;
		}
		
		public override int CompareTo (CompositeExportRowKey obj) {
			ScaffoldExportRowKey k = obj as ScaffoldExportRowKey;
			// A null argument or a different subclass compares as greater.
			if(k == null) { return 1; }
			return CompareTo(k);
		}
		
		public int CompareTo(ScaffoldExportRowKey obj) {
			return this.ScaffoldMappingId.CompareTo(obj.ScaffoldMappingId);
		}
		
		public override bool Equals(object obj) {
			if(obj == null) return false;
			if(ReferenceEquals(this, obj)) return true;
			var k = obj as ScaffoldExportRowKey;
			return k != null && Equals(k);
		}
		
		public override int GetHashCode() {
			return this.ScaffoldMappingId.GetHashCode();
		}
		
		public override string ToString() {
			// Doubled braces are format escapes, so the result looks like "{42}".
			return string.Format("{{{0}}}", ScaffoldMappingId);
		}
		
		public override bool Equals (CompositeExportRowKey other) {
			if(other == null) return false;
			if(ReferenceEquals(this, other)) return true;
			var k = other as ScaffoldExportRowKey;
			return k != null && Equals(k);
		}
		
		public bool Equals(ScaffoldExportRowKey obj) {
			if(obj == null) return false;
			if(ReferenceEquals(this, obj)) return true;
			return this.ScaffoldMappingId.Equals(obj.ScaffoldMappingId);
		}
		
		/// <summary>
		/// The clone keeps the subclass, so it still compares and equals as a ScaffoldExportRowKey.
		/// </summary>
		public override object Clone() {
			return new ScaffoldExportRowKey(this.ScaffoldMappingId);
		}
	}
}
