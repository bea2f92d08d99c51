using Qualara.BrowserExtensibleData;
using System;
using System.Collections.Generic;
using System.Text;

namespace EvvoLia.Features
{
	/// <summary>
	/// This text is written after ##genome-build in the header.
	/// </summary>
	public class GffBuildInfo
	{
		/// <summary>
		/// Any name you wish to give, could be ENSEMBL for example
		/// </summary>
		public string Source { get; set; }

		/// <summary>
		/// BuildName for a name of the file in a naming scheme agreed upon, for example Ens_42
		/// </summary>
		public string BuildName { get; set; }

		/// <summary>
		/// Any comments as to what was the source of data, when this was built , ...
		/// </summary>
		public string Comments { get; set; }

		public GffBuildInfo(string source, string buildName, string comments)
		{
			Source = source;
			BuildName = buildName;
			Comments = comments;
		}

		public GffBuildInfo(string source, string buildName) : this(source, buildName, string.Empty)
		{
		}

		public override string ToString()
		{
			// When Comments is empty, no parentheses are written. For example, ENSEMBL and Ens_42
			// give "ENSEMBL Ens_42", and with comment "x" they give "ENSEMBL Ens_42 (x)".
			if (string.IsNullOrEmpty(Comments))
			{
				return Source + " " + BuildName;
			}
			return Source + " " + BuildName + " (" + Comments + ")";
		}
	}

	public class GffHeader
	{
		/// <summary>
		/// GFF or GTF? If false the file is not a legit GTF file
		/// </summary>
		public bool IsGtfFormat { get; set; }

		/// <summary>
		/// GFF or GTF version, non optional
		/// </summary>
		public int Version { get; set; }

		/// <summary>
		/// Regions of this map definedin gff header:
		/// ##sequence-region tetraodon_contig_58399 1 165974
		/// </summary>
		public IList<MapRegion> MapRegions { get; set; }

		/// <summary>
		/// As per Sequence Ontology under Feature Column that defines the scope of feature types used within a GFF file and their relationships within transcription units,for example
		/// Parenthood relationships can be determined using the Sequence Ontology.
		/// </summary>
		public Uri FeatureOntologyUri { get; set; }
		/// <summary>
		/// As per Sequence Ontology on the Attributes of Column 9 A GFF file is strongly attribute-rich, and the Sequence Ontology can be used to determine if a given attribute key is part of the
		/// Sequence Ontology or a linked ontology
		/// </summary>
		public Uri AttributeOntologyUri { get; set; }
		/// <summary>
		/// As per Sequence Ontology on the sources of features (Column 2). Members of the source ontology are valid controlled vocabulary terms for Column 2. Best practices implies that this
		/// ontology would simply be a flat list of source types.
		/// </summary>
		public Uri SourceOntologyUri { get; set; }
		/// <summary>
		/// NCBI taxonomy database code.
		/// Examples:
		/// ##species http://www.ncbi.nlm.nih.gov/Taxonomy/Browser/wwwtax.cgi?mode=Info&id=7227.
		/// ##species https://identifiers.org/taxonomy:6239
		/// </summary>
		public Uri SpeciesUri { get; set; }
		/// <summary>
		/// See GffBuildInfo
		/// </summary>
		public GffBuildInfo BuildInfo { get; set; }

		public GffHeader()
		{
			// This starts as an empty list so ToString can loop without a null check. Assigning
			// null through the setter makes ToString throw.
			MapRegions = new List<MapRegion>();
		}

		public override string ToString()
		{
			var strBuilder = new StringBuilder();
			// The version directive is always written first, even when Version is 0. IsGtfFormat
			// chooses only its keyword.
			if (!IsGtfFormat)
			{
				strBuilder.AppendLine(string.Format("##gff-version {0}", Version));
			}
			else
			{
				strBuilder.AppendLine(string.Format("##gtf-version {0}", Version));
			}
			foreach (var mapData in MapRegions)
			{
				// Each region becomes one line of name, start and end, in list order.
				strBuilder.AppendLine(string.Format("##sequence-region {0} {1} {2}", mapData.MapName, mapData.Start, mapData.End));
			}
			// Each optional directive is left out while its value is null.
			if (FeatureOntologyUri != null)
			{
				strBuilder.AppendLine(string.Format("##feature-ontology {0}", FeatureOntologyUri));
			}
			if (AttributeOntologyUri != null)
			{
				strBuilder.AppendLine(string.Format("##attribute-ontology {0}", AttributeOntologyUri));
			}
			if (SourceOntologyUri != null)
			{
				strBuilder.AppendLine(string.Format("##source-ontology {0}", SourceOntologyUri));
			}
			if (SpeciesUri != null)
			{
				strBuilder.AppendLine(string.Format("##species {0}", SpeciesUri));
			}
			if (BuildInfo != null)
			{
				// The build line uses GffBuildInfo.ToString for its text.
				strBuilder.AppendLine(string.Format("##genome-build {0}", BuildInfo));
			}
			return strBuilder.ToString();
		}
	}
}
