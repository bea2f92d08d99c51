/*
 * Settings for FASTA export: which column supplies the sequence, which columns form the header
 * line and what separates them, an optional prefix and suffix, and optional line wrapping.
 * Validate returns a list of problems, which is empty when the settings are usable. Clone and
 * Equals work on the contents of HeaderColumns rather than the list reference.
 */
using Qualara.Collections.Generic;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.Export {
	public class FastaExportFileOptions : ExportFileOptions, System.IEquatable<FastaExportFileOptions> {
		public const string DEFAULT_SEPARATOR = "|";
		/// <summary>
		/// Used as the default line length when SplitLines is on.
		/// </summary>
		public const int DEFAULT_LINE_LENGTH = 60;
		
		public string Prefix;
		public IList<IExportDataColumn> HeaderColumns;
		public string Suffix;
		public string Separator;
		public IExportDataColumn SequenceColumn;
		public bool SplitLines;
		public int LineLength;
		
		public override bool IsPreviewable { get { return true; } }
		
		public override bool UserCanEdit { get { return true; } }

		public FastaExportFileOptions() : base("fasta") {
			Prefix = string.Empty;
			Suffix = string.Empty;
			Separator = DEFAULT_SEPARATOR;
			SplitLines = true;
			LineLength = DEFAULT_LINE_LENGTH;
		}
		
		public override object Clone() {
			var options = (FastaExportFileOptions)this.MemberwiseClone();
			// MemberwiseClone would share the header list, so it is copied; the clone can then be
			// edited without changing the original. The column objects in the list, and
			// SequenceColumn, remain shared.
			options.HeaderColumns = HeaderColumns?.ToList();
			return options;
		}
		
		public override void Update(IExportSourceInfo info) {}
		
		public override IList<string> Validate() {
			var list = new List<string>();
			if(SequenceColumn == null) { list.Add("Sequence column cannot be null."); }
			if(HeaderColumns == null) { list.Add("Header columns cannot be null."); }
			else if(HeaderColumns.Count == 0) { list.Add("Header columns must contain at least 1 column."); }
			else if(HeaderColumns.Count > 1) {
				// The separator is checked only when there are two or more header columns. With
				// one column, a null or empty Separator passes.
				if(Separator == null) { list.Add("Separator cannot be null."); }
				else if(Separator.Equals(string.Empty)) { list.Add("Separator must not be empty."); }
			}
			// LineLength is checked only when SplitLines is true, so 0 or a negative value is
			// accepted when lines are not split.
			if(SplitLines && LineLength <= 0) { list.Add("When split lines is true Line length must be greater than 0."); }
			
			return list;
		}

		public bool Equals(FastaExportFileOptions other) {
			if (other == null) { return false; }
			if (ReferenceEquals(this, other)) { return true; }
			// Static Equals is null-safe for Prefix, Suffix and SequenceColumn. A null
			// HeaderColumns is treated as an empty list, so null and empty compare equal. Header
			// order matters because SequenceEqual compares position by position.
			return Separator == other.Separator && SplitLines == other.SplitLines && LineLength == other.LineLength && Equals(Prefix, other.Prefix) && Equals(Suffix, other.Suffix) && Equals(SequenceColumn, other.SequenceColumn) && (HeaderColumns ?? new List<IExportDataColumn>()).SequenceEqual(other.HeaderColumns ?? new List<IExportDataColumn>());
		}
		
		public override bool Equals(object obj) {
			if (obj == null) { return false; }
			if (ReferenceEquals(this, obj)) { return true; }
			return obj is FastaExportFileOptions && Equals((FastaExportFileOptions)obj);
		}
		
		public override int GetHashCode() {
			unchecked {
				var result = FileExtensions.GetUnorderedHashCode();
				result = (result * 643) ^ SplitLines.GetHashCode ();
				// A null Separator, which Validate accepts for a single header column, hashes as 0.
				result = (result * 643) ^ (Separator != null ? Separator.GetHashCode() : 0);
				result = (result * 643) ^ LineLength.GetHashCode ();
				result = (result * 643) ^ (SequenceColumn != null ? SequenceColumn.GetHashCode() : 0);
				result = (result * 643) ^ (HeaderColumns != null ? HeaderColumns.GetUnorderedHashCode() : 0);
				result = (result * 643) ^ (Suffix != null ? Suffix.GetHashCode() : 0);
				return (result * 643) ^ (Prefix != null ? Prefix.GetHashCode() : 0);
			}
		}
	}
}
