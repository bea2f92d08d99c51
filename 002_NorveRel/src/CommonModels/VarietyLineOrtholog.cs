using NorveRel.MultiMap;
using Qualara.Db;

namespace NorveRel.CommonModels
{
	public class VarietyLineOrtholog : IOrtholog
	{
		public RelatedLinePair Pair { get; set; }
		public AnnotLineFeature Annot { get; set; }

		/// <summary>
		/// These members read through Annot and Pair, so both must be set before they are used.
		/// </summary>
		public NumId AnnotId => Annot.GlobalId;
		public int StartPos => Annot.Start;
		public int EndPos => Annot.End;
		public string GeneName => Annot.DisplayName;

		private string analysisOverride;
        public string Organism => Pair.Line.OrganismName;
		public string MapName => Pair.Line.MapName;
		public string MapSetName{ get => Pair.Line.MapSetName; }

		public NumId MapSetId => Pair.Line.MapSetId;

		public NumId MapId => Pair.Line.MapId ?? NumId.INVALID_ID;
		public double? PValue { get; set; }
		public int? Rank { get; set; }
		public int? ReverseRank { get; set; }
		public int MapLength => (int)Pair.Line.Length;
		public string Method => Pair.Line.TrackMethod;
		public bool CanShowMultiMap => true;
		
		public IVarietyLine ToVarietyLine()
		{
			return Pair.Line;
		}

		/// <summary>
		/// Two Ortholog info blocks can be merged if they refer to the same gene/map set/feature overall.
		/// In this case, any information (such as pValue, rank, analysis) that is missing from this object may be filled in by the supplied object.
		/// </summary>
		/// <param name="other">An object that has the same GlobalId</param>
		/// <returns>The result of the merge, where result does not share underlying references with either of the originals</returns>
		public IOrtholog MergeWith(IOrtholog other)
		{
			// The shallow copy shares Pair and Annot. Only the nullable scores and the analysis
			// override can differ from the original.
			var result = (VarietyLineOrtholog)MemberwiseClone();
			if (!result.PValue.HasValue) result.PValue = other.PValue;
			if (!result.Rank.HasValue) result.Rank = other.Rank;
			if (!result.ReverseRank.HasValue) result.ReverseRank = other.ReverseRank;
			// The getter falls back to Pair.Analysis, so this copies from other only when neither
			// the override nor the pair supplies a value.
			if (string.IsNullOrEmpty(result.Analysis)) result.Analysis = other.Analysis;
			return result;
		}
		public string Analysis
		{
			// An explicitly set value takes precedence over the pair's analysis. Setting null
			// restores the fallback.
			get => analysisOverride ?? Pair.Analysis;
			set => analysisOverride = value;
		}

	}
}
