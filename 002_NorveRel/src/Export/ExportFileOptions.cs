using System;
using System.Collections.Generic;

namespace NorveRel.Export {
	/// <summary>
	/// Base for per-format output settings; Clone is shallow, so subclasses with mutable
	/// collections must override it.
	/// </summary>
	public abstract class ExportFileOptions : ICloneable {
		public IEnumerable<string> FileExtensions { get; protected set; }
		
		public abstract bool UserCanEdit { get; }
		
		public abstract bool IsPreviewable { get; }
		
		protected ExportFileOptions(params string[] fileExtensions) {
			// The params array is stored as it is, without a copy.
			FileExtensions = fileExtensions;
		}
		
		public abstract void Update(IExportSourceInfo info);
		
		public abstract IList<string> Validate();
		
		public virtual object Clone() {
			// "The MemberwiseClone method creates a shallow copy by creating a new object, and then copying the nonstatic fields of the current object to the new object."
			// http://msdn.microsoft.com/en-us/library/system.object.memberwiseclone.aspx
			return this.MemberwiseClone();
		}
	}
}
