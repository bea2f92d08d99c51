/*
 * An immutable set of CSV dialect settings, with CSV and TSV presets, that the loaders and
 * QualaraCsvReader hand to the LumenWorks CsvReader.
 */
using System;

namespace Qualara.Common.Excel
{
	public struct CsvFormatDescriptor
	{
		public readonly char Delimeter;
		public readonly char Quote;
		public readonly char Escape;
		public readonly char Comment;
		public readonly bool FirstRowHeaders;
		public readonly bool AlwaysQuote;

		public const char EMPTY = '\0';

		/// <summary>
		/// The two presets differ only in delimiter. Both read the first row as headers and leave
		/// AlwaysQuote off.
		/// </summary>
		public static readonly CsvFormatDescriptor CSV = new CsvFormatDescriptor(',', '"', '\\', '#', true);
		public static readonly CsvFormatDescriptor TSV = new CsvFormatDescriptor('\t', '"', '\\', '#', true);
		public static readonly CsvFormatDescriptor DEFAULT = CSV;

		/// <summary>
		/// Every parameter is optional, so new CsvFormatDescriptor('\t') means tab with all other
		/// defaults.
		/// </summary>
		public CsvFormatDescriptor(char delimeter = ',', char quote = '"', char escape = '\\', char comment = '#',
			bool firstRowHeaders = true, bool alwaysQuote = false)
		{
			Delimeter = delimeter;
			Quote = quote;
			Escape = escape;
			Comment = comment;
			FirstRowHeaders = firstRowHeaders;
			AlwaysQuote = alwaysQuote;
		}

		/// <summary>
		/// Equals and GetHashCode use the same five fields, so descriptors that compare equal also
		/// hash equally.
		/// </summary>
		public bool Equals(CsvFormatDescriptor other)
		{
			return Delimeter == other.Delimeter && Quote == other.Quote && Escape == other.Escape && Comment == other.Comment &&
				   FirstRowHeaders.Equals(other.FirstRowHeaders);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is CsvFormatDescriptor && Equals((CsvFormatDescriptor) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = Delimeter.GetHashCode();
				hashCode = (hashCode*397) ^ Quote.GetHashCode();
				hashCode = (hashCode*397) ^ Escape.GetHashCode();
				hashCode = (hashCode*397) ^ Comment.GetHashCode();
				hashCode = (hashCode*397) ^ FirstRowHeaders.GetHashCode();
				return hashCode;
			}
		}
	}
}
