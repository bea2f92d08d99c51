using System;
using System.Text;

namespace Qualara.GenBank
{
	/// <summary>
	/// Header fields from one record; 0 stands for unknown in ExpectedLength, Version and Gi.
	/// </summary>
	public class AnnotHeader
	{
		public const int UNKNOWN = 0;

		/// <summary>
		/// Locus (as specified in GenBank's format key=value).
		/// </summary>
		public string Locus { get; set; }

		/// <summary>
		/// Locus type (as specified in GenBank's format key=value).
		/// </summary>
		public string LocusType { get; set; }

		/// <summary>
		/// Locus date created (as specified in GenBank's format key=value).
		/// </summary>
		public DateTime DateCreated { get; set; }

		/// <summary>
		/// GI (as specified in GenBank's format key=value).
		/// </summary>
		public int? Gi { get; set; }

		/// <summary>
		/// Version (as specified in GenBank's format key=value).
		/// </summary>
		public int Version { get; set; }

		/// <summary>
		/// Definition (as specified in GenBank's format key=value).
		/// </summary>
		public string Definition { get; set; }

		/// <summary>
		/// Accession (as specified in GenBank's format key=value).
		/// </summary>
		public string Accession { get; set; }

		/// <summary>
		/// Keywords (as specified in GenBank's format key=value).
		/// </summary>
		public string Keywords { get; set; }

		/// <summary>
		/// Organism (as specified in GenBank's format key=value).
		/// </summary>
		public string Organism { get; set; }

		/// <summary>
		/// Comment (as specified in GenBank's format key=value).
		/// </summary>
		public string Comment { get; set; }

		/// <summary>
		/// Expected length of the sequence, actually found length might be different.
		/// </summary>
		public int ExpectedLength { get; set; }

		/// <summary>
		/// Name of the chromosome, this field is only found in the 'source' feature for some annotations.
		/// </summary>
		public string ChromosomeName { get; set; }

		/// <summary>
		/// Taxonomy identifier at NCBI. This is a unique identifier for each organism.
		/// </summary>
		public int TaxId { get; set; }

		public AnnotHeader()
		{
			ExpectedLength = 0; // UNKNOWN
			// Gi starts at 0, but ParseHeader sets it to null whenever VERSION has no GI part.
			Gi = 0; // UNKNOWN
			// This is kept as the current time only when the LOCUS line is never parsed;
			// ParseHeader always overwrites it with the file date.
			DateCreated = DateTime.Now;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("LOCUS       ");
			sb.Append(Locus);
			sb.Append("               ");
			sb.Append(ExpectedLength);
			sb.Append(" bp   ");
			sb.Append(LocusType);
			sb.Append("  ");
			sb.AppendLine(DateCreated.ToShortDateString());
			sb.Append("DEFINITION  ");
			sb.AppendLine(Definition);
			sb.Append("ACCESSION   ");
			sb.AppendLine(Accession);
			// A null Gi is not equal to UNKNOWN, so a null Gi still prints a VERSION line with an
			// empty GI value.
			if (Gi != UNKNOWN && Version != UNKNOWN)
			{
				sb.Append("VERSION   ");
				sb.Append(Accession);
				sb.Append(".");
				sb.Append(Version.ToString());
				sb.Append("  GI:");
				sb.AppendLine(Gi.ToString());
			}
			if (Organism != null)
			{
				sb.Append("ORGANISM   ");
				sb.AppendLine(Organism);
				// TaxId is printed even when no source taxon was found, in which case it shows 0.
				sb.AppendLine("TAXID:" + TaxId);
			}
			if (Comment != null)
			{
				sb.Append("COMMENT    ");
				sb.AppendLine(Comment);
			}
			return sb.ToString();
		}
	}
}
