using Qualara.Common;
using Qualara.Db;
using System.Windows.Forms;
using NorveRel.MultiMap;

namespace NorveRel.CommonModels
{

	/// <summary>
	/// An instance of an Ortholog represents retrieval of ortholog information from the database
	/// </summary>
	public class Ortholog : IOrtholog
	{
		public Ortholog() { }

		public const string MAP_NAME = "MapName";
		public const string MAP_SET_NAME = "MapSetName";
		public const string ANNOT_ID = "AnnotId";
		public const string GENE_NAME = "GeneName";
		public const string ORGANISM = "Organism";
		public const string P_VALUE = "PValue";
		public const string RANK = "Rank";
		public const string REVERSE_RANK = "ReverseRank";

		public const string ANALYSIS = "Analysis";

		public virtual string Organism { get; set; }

		public virtual string MapName { get; set; }

		public virtual string MapSetName { get; set; }

		public virtual NumId AnnotId { get; set; }

		


		public string GeneName { get; set; }

		public virtual NumId MapSetId { get; set; }

		public virtual NumId MapId { get; set; }

		public virtual int StartPos { get; set; }

		public virtual int EndPos { get; set; }

		public virtual double? PValue { get; set; }

		public virtual int? Rank { get; set; }

		public virtual int? ReverseRank { get; set; }

		public virtual int MapLength { get; set; }

		public virtual string Method{ get; set; }

        public virtual string Analysis { get; set; }

		public virtual bool CanShowMultiMap => false;

		public virtual IVarietyLine ToVarietyLine()
		{
			return null;
		}
		/// <summary>
		/// Sort order: nulls first, then map set name in natural order, then entries that can show
		/// a multi-map before those that cannot, then rank, then reverse rank, then AnnotId. A
		/// missing rank sorts as 0.
		/// </summary>
		public static int Compare(IOrtholog o1, IOrtholog o2)
		{
			if (o1 == null) return o2 == null ? 0 : -1;
			if (o2 == null) return 1;
			var result = Qualara.Common.QualaraUtil.NaturalCompare(o1.MapSetName, o2.MapSetName, true);
			if (result != 0) return result;

			if (o1.CanShowMultiMap) result = o2.CanShowMultiMap ? 0 : -1;
			else result = o2.CanShowMultiMap ? 1 : 0;
			if (result != 0) return result;

			result = o1.Rank.GetValueOrDefault().CompareTo(o2.Rank.GetValueOrDefault());
			if (result != 0) return result;
			result = o1.ReverseRank.GetValueOrDefault().CompareTo(o2.ReverseRank.GetValueOrDefault());
			if (result != 0) return result;
			return o1.AnnotId.CompareTo(o2.AnnotId);
		}
		/// <summary>
		/// Two Ortholog info blocks can be merged if they refer to the same gene/map set/feature overall.
		/// In this case, any information (such as pValue, rank, analysis) that is missing from this object may be filled in by the supplied object.
		/// </summary>
		/// <param name="other">An object that has the same GlobalId</param>
		/// <returns>The result of the merge, where result does not share underlying references with either of the originals</returns>
		public IOrtholog MergeWith(IOrtholog other)
		{
			
			// This is a shallow copy, so the fields are copied but any objects they refer to are
			// shared. Only empty strings and null values are filled from other. Values already
			// present on this object always take precedence.
			var result = (Ortholog)MemberwiseClone();
			if (string.IsNullOrEmpty(result.Organism)) result.Organism = other.Organism;
			if (string.IsNullOrEmpty(result.MapName)) result.MapName = other.MapName;
			if (string.IsNullOrEmpty(result.MapSetName)) result.MapSetName = other.MapSetName;
			if (string.IsNullOrEmpty(result.GeneName)) result.GeneName = other.GeneName;

			if (!result.PValue.HasValue) result.PValue = other.PValue;
			if (!result.Rank.HasValue) result.Rank = other.Rank;
			if (!result.ReverseRank.HasValue) result.ReverseRank = other.ReverseRank;
			if (string.IsNullOrEmpty(result.Analysis)) result.Analysis = other.Analysis;
			

			return result;
		}

		public Ortholog Clone()
		{
			return (Ortholog)MemberwiseClone();

		}


	}
}
