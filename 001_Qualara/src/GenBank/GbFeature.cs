/*
 * Holds one parsed feature entry: its key name, its location text and its qualifier pairs.
 * GbParser.ParseFeature fills these, and GbParser.Parse attaches a Gene when the location text
 * yields coordinates.
 */
using System.Collections.Specialized;
using EvvoLia;

namespace Qualara.GenBank
{
	/// <summary>
	///  Adapter class for: http://www.ncbi.nlm.nih.gov/collab/FT/index.html#molinfo
	/// </summary>
	public class GbFeature
	{
		private string name;
		private string featureLine;
		private NameValueCollection qualifiers;
		private Gene gene;

		#region Properties

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
                name = value;
			}
		}

		public string FeatureLine
		{
			get
			{
				return featureLine;
			}
			set
			{
                featureLine = value;
			}
		}

		public Gene Gene
		{
			get
			{
				return gene;
			}
			set
			{
				gene = value;
			}
		}

		public NameValueCollection Qualifiers
		{
			get
			{
				return qualifiers;
			}
			internal set
			{
                qualifiers = value;
			}
		}
		#endregion

		public GbFeature()
		{
			name = null;
			featureLine = null;
			// Qualifiers starts as an empty collection, so the parser can Add without a null
			// check. A repeated qualifier name is kept, and its values come back comma-joined from
			// the indexer.
			qualifiers = new NameValueCollection(3);
			gene = null;
		}

		public override string ToString()
		{
			return string.Format("[{0} {1}]", name, featureLine);
		}
	}
}
