/*
 * Holds CSV or TSV export settings: separator, whether to write a header and whether to quote
 * every value. ToCsvFormatDescriptor turns them into the descriptor the writer takes. ToString and
 * TryParse round-trip the settings as three parts joined by ":~:", in the same order. Equality
 * compares the three settings, and the hash also folds in the file extensions.
 */
using Qualara.Collections.Generic;
using Qualara.Common.Excel;
using System.Collections.Generic;

namespace NorveRel.Export {
	public class CsvExportFileOptions : ExportFileOptions, System.IEquatable<CsvExportFileOptions> {
		/// <summary>
		/// Number of ":~:"-separated parts TryParse reads. It must match the number of parts
		/// ToString writes.
		/// </summary>
		private const int PROPERTY_COUNT = 3;
		private static readonly string PART_SEPARATOR = ":~:";

		public const char TAB = '\t';
		public const char COMMA = ',';
		
		public bool IncludeHeader;
		public char Separator;
		public bool AlwaysQuoteValues;
		
		public override bool IsPreviewable { get { return true; } }
		
		public override bool UserCanEdit { get { return true; } }
		

		/// <summary>
		/// The defaults are comma, header on and no forced quoting, which serialise as
		/// ",:~:True:~:False".
		/// </summary>
		public CsvExportFileOptions() : base(new[] { "csv", "tsv" }) {
			Separator = COMMA;
			IncludeHeader = true;
			AlwaysQuoteValues = false;
		}
		
		public CsvFormatDescriptor ToCsvFormatDescriptor() {
			// The three character arguments are fixed constants; only Separator, IncludeHeader and
			// AlwaysQuoteValues come from these options.
			return new CsvFormatDescriptor(Separator, '"', '\\', '#', IncludeHeader, AlwaysQuoteValues);
		}
		
		public override void Update(IExportSourceInfo info) {}
		
		/// <summary>
		/// Returns null rather than an empty list, so callers have to handle null.
		/// </summary>
		public override IList<string> Validate() { return null; }
		
		public bool Equals(CsvExportFileOptions other) {
			if (other == null) { return false; }
			if (ReferenceEquals(this, other)) { return true; }
			return AlwaysQuoteValues == other.AlwaysQuoteValues && IncludeHeader == other.IncludeHeader && Separator == other.Separator;
		}
		
		public override bool Equals(object obj) {
			if (obj == null) { return false; }
			if (ReferenceEquals(this, obj)) { return true; }
			return obj is CsvExportFileOptions && Equals((CsvExportFileOptions)obj);
		}
		
		public override int GetHashCode() {
			unchecked {
				int result = FileExtensions.GetUnorderedHashCode();
				result = (result * 643) ^ AlwaysQuoteValues.GetHashCode();
				result = (result * 643) ^ Separator.GetHashCode();
				return (result * 643) ^ IncludeHeader.GetHashCode();
			}
		}
		
		public override string ToString() {
			// bool values print as "True" or "False", which bool.TryParse reads back.
			return Separator + PART_SEPARATOR + IncludeHeader + PART_SEPARATOR + AlwaysQuoteValues;
		}
		
		public static bool TryParse(string str, out CsvExportFileOptions result) {
			// result is created before any check. On a false return it holds the defaults plus any
			// parts already parsed.
			result = new CsvExportFileOptions();
			if(string.IsNullOrEmpty(str)) { return false; }
			var start = 0;
			for (int i = 0; i < PROPERTY_COUNT; i++) {
				// When no separator follows, IndexOf returns -1 and the part runs to the end of
				// the string. Example: in ",:~:True:~:False" the parts are "," (sep 1), then
				// "True" (start 4, sep 8), then "False" (start 11, sep -1).
				var sep = str.IndexOf (PART_SEPARATOR, start);
				var part = str.Substring (start, sep > 0 ? sep - start : str.Length - start);
				switch(i) {
					case 0:
						if(part.Length == 0) { return false; }
						// Only the first character is kept, so a tab separator survives as long as
						// ToString wrote it as that single character.
						result.Separator = part [0];
						break;
					case 1:
						bool header;
						if(!bool.TryParse (part, out header)) { return false; }
						result.IncludeHeader = header;
						break;
					case 2:
						bool quote;
						if(!bool.TryParse (part, out quote)) { return false; }
						result.AlwaysQuoteValues = quote;
						break;
				}
				start = sep + PART_SEPARATOR.Length;
			}
			return true;
		}
	}
}
