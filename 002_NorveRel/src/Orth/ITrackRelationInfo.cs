using System.Collections.Generic;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Orth {

	/// <summary>
	/// A base class for exposing the linkt information between two tracks. Denotes the from-to relationship of the track IDs only applies to databases which 
	/// have this distinction
	/// </summary>
	public interface ITrackRelationInfo {
		/// <summary>
		/// The from/to direction only matters for databases that keep that distinction.
		/// </summary>
		NumId FromTrackId { get; }
		NumId ToTrackId { get; }
		int Count { get; }
		/// <summary>
		/// Analysis is CanBeNull and settable, unlike the other members.
		/// </summary>
		[CanBeNull] string Analysis { get; set; }
	}


	/// <summary>
	/// A relation set that also holds the connected feature pairs.
	/// </summary>
	public interface ITrackRelationSet : ITrackRelationInfo
	{
		void Populate(IEnumerable<RelatedFeaturePair> pairs);
		/// <summary>
		/// Returns a bool to report whether the pair was added.
		/// </summary>
		bool Add(RelatedFeaturePair pair);
		IEnumerable<RelatedFeaturePair> GetConnectedPairs();
		/// <summary>
		/// Returns the same pairs as GetConnectedPairs, with from and to swapped.
		/// </summary>
		IEnumerable<RelatedFeaturePair> GetConnectedPairsFlipped();
		/// <summary>
		/// Filters the pairs by feature ids on the from track or on the to track.
		/// </summary>
		IEnumerable<RelatedFeaturePair> GetPairsOnFromTrack(ICollection<NumId> fromFeatureIds);
		IEnumerable<RelatedFeaturePair> GetPairsOnToTrack(ICollection<NumId> toFeatureIds);
	}

}
