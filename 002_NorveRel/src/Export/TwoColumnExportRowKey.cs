/*
 * Row key of one or two NumIds, where Key2 is NumId.INVALID_ID for rows that carry only Key1.
 * NumberOfKeys counts the valid keys from the left. CompareTo looks at Key2 only when it is valid
 * on both sides. Equals and GetHashCode always include Key2.
 */
using System;
using Qualara.Db;

namespace NorveRel.Export {
	public class TwoColumnExportRowKey : CompositeExportRowKey, IComparable<TwoColumnExportRowKey>, IEquatable<TwoColumnExportRowKey> {
		
		public override int NumberOfKeys {
			get {
				// Example: a valid Key1 with an invalid Key2 gives 1, and an invalid Key1 gives 0
				// whatever Key2 holds.
				if(!Key1.IsValid) { return 0; }
				if(!Key2.IsValid) { return 1; }
				return 2;
			}
			set {}
		}
		
		public override NumId ObjectId {
			get {  return this.Key1; }
			set {}
		}
		
		public NumId Key1 { get; set; }
		public NumId Key2 { get; set; }
		
		
		public TwoColumnExportRowKey() {}

		
		/// <summary>
		/// Key2 is set to NumId.INVALID_ID to mark a single-key row.
		/// </summary>
		public TwoColumnExportRowKey(NumId key1) {
			Key1 = key1;
			Key2 = NumId.INVALID_ID;
		}

		
		public TwoColumnExportRowKey(NumId key1, NumId key2) {
			Key1 = key1;
			Key2 = key2;
		}
		
		public override int CompareTo (CompositeExportRowKey obj) {
			TwoColumnExportRowKey k = obj as TwoColumnExportRowKey;
			if(k == null) { return 1; }
			return CompareTo(k);
		}
		
		/// <summary>
		/// Example: {7} against {7, 3} returns 0 because this Key2 is invalid. {7, 2} against {7,
		/// 3} returns a negative value.
		/// </summary>
		public int CompareTo(TwoColumnExportRowKey obj) {
			int v = Key1.CompareTo(obj.Key1);
			if(v != 0) return v;
			// If this is just a fake row without object value check 
			if(Key2.IsValid) {
				if(obj.Key2.IsValid) {
					v = Key2.CompareTo(obj.Key2);
					if(v != 0) return v;
				}
			}
			return v;
		}
		
		public override bool Equals(object obj) {
			if(obj == null) return false;
			if(ReferenceEquals(this, obj)) return true;
			var k = obj as TwoColumnExportRowKey;
			return k != null && Equals(k);
		}
		
		public override int GetHashCode() {
			unchecked {
				var hashCode = Key1.GetHashCode();
				return (hashCode * 397) ^ Key2.GetHashCode();
			}
		}
		
		public override string ToString() {
			// Prints "{7}" when Key2 is invalid and "{7, 3}" otherwise; doubled braces are format
			// escapes.
			if(!Key2.IsValid) { return string.Format("{{{0}}}", Key1); }
			return string.Format("{{{0}, {1}}}", Key1, Key2);
		}
		
		public override bool Equals (CompositeExportRowKey other) {
			if(other == null) return false;
			if(ReferenceEquals(this, other)) return true;
			var k = other as TwoColumnExportRowKey;
			return k != null && Equals(k);
		}
		
		/// <summary>
		/// Unlike CompareTo, both keys must match exactly, so {7} and {7, 3} are not equal.
		/// </summary>
		public bool Equals(TwoColumnExportRowKey obj) {
			if(obj == null) return false;
			if(ReferenceEquals(this, obj)) return true;
			if(Key1.Equals(obj.Key1)) {
				return (Key2.Equals(obj.Key2));
			}
			return false;
		}
		
		public override object Clone() {
			return new TwoColumnExportRowKey(Key1, Key2);
		}
	}
}
