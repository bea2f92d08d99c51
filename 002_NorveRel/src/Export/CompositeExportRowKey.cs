/*
 * Base for export row keys. The non-generic CompareTo and Equals(object) cast their argument to
 * this type and forward to the virtual typed overloads, which subclasses override. The base type's
 * own typed overloads return -1, false and null.
 */
using System;
using Qualara.Db;

namespace NorveRel.Export {
	public class CompositeExportRowKey : IComparable, IComparable<CompositeExportRowKey>, IEquatable<CompositeExportRowKey>, ICloneable {
		
		public virtual int NumberOfKeys { get; set; }
		
		public virtual NumId ObjectId {  get; set; }
		
		public int CompareTo(object obj) {
			var k = obj as CompositeExportRowKey;
			// A null argument, or one that is not a CompositeExportRowKey, compares as greater, so
			// this key sorts after it.
			if(k == null) { return 1; }
			return CompareTo(k);
		}
		
		public override bool Equals(object obj) {
			if(obj == null) return false;
			if(ReferenceEquals(this, obj)) return true;
			var k = obj as CompositeExportRowKey;
			return k != null && Equals(k);
		}
		
		public virtual int CompareTo(CompositeExportRowKey obj) {
			return -1;
		}
		
		public virtual bool Equals(CompositeExportRowKey other) {
			return false;
		}
		
		public virtual object Clone() {
			return null;
		}
	}
}
