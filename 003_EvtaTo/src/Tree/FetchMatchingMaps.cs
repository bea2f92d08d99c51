/*
 * Declares ServiceStack request and response types for matching maps, either against external maps
 * read from a file or by criteria. FetchMatchingMaps returns the matched grid items keyed by
 * NumId. FindMatchingMapsByCriteria wraps a CriteriaMapMatchRequest and gets back CriteriaMapMatch
 * records. FindExactMatchingMaps carries map names together with flags that say which fields to
 * match.
 */
using NorveRel.CommonModels;
using NorveRel.Match;
using NorveRel.Tree;
using ServiceStack;
using System;
using System.Collections.Generic;
using Qualara.Db;
using System.Linq;
using System.Runtime.Serialization;
using EvtaTo.Rest;

namespace EvtaTo.Tree {
	
	/// <summary>
	/// The routes go from shortest to longest, binding SelectedMapSetId, then ExternalMaps, then
	/// Criteria; a shorter path leaves the later members unset.
	/// </summary>
	[Api("Fetches Garvanor maps that match external maps loaded from file.")]
	[Route("/tree/mapmatches")]
	[Route("/tree/mapmatches/{SelectedMapSetId}")]
	[Route("/tree/mapmatches/{SelectedMapSetId}/{ExternalMaps}")]
	[Route("/tree/mapmatches/{SelectedMapSetId}/{ExternalMaps}/{Criteria}")]
	[DataContract]
	public class FetchMatchingMaps {

		[DataMember(Order = 1)]
		public Qualara.Db.NumId SelectedMapSetId { get; set; }

		/// <summary>
		/// IsRequired = false lets serialized input leave this member out entirely.
		/// </summary>
		[DataMember(Order = 2, IsRequired = false)]
		public IList<ExternalMapInfo> ExternalMaps { get; set; }

		[DataMember(Order = 3, IsRequired = false)]
		public IList<MatchCriteria> Criteria { get; set; }

	} //FetchMatchingMaps


	[DataContract]
	public class FetchMatchingMapsResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IDictionary<NumId, MapGridViewItem> Results { get; set; }
	} //FetchMatchingMapsResponse
	
	
	[Api("Fetches Garvanor maps that match external maps loaded from file.")]
	[Route("/tree/map/match")]
	[DataContract]
	public class FindMatchingMapsByCriteria {

		/// <summary>
		/// The whole match request travels in this one wrapped property, not as separate members.
		/// </summary>
		[DataMember(Order = 1)]
		public CriteriaMapMatchRequest Request { get; set; }

	} //FindMatchingMapsByCriteria


	[DataContract]
	public class FindMatchingMapsByCriteriaResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IList<CriteriaMapMatch> Results { get; set; }
	} //FindMatchingMapsByCriteriaResponse
	
	/// <summary>
	/// Each record links the criterion that produced a match with a contig name and the matched
	/// grid cell, so a caller can tell which rule hit.
	/// </summary>
	[DataContract]
	public class CriteriaMapMatch {

		[DataMember(Order = 1)]
		public MatchCriteria Criterion { get; set; }
		[DataMember(Order = 2)]
		public String ContigName { get; set; }
		[DataMember(Order = 3)]
		public MatchGridCell MapItem { get; set; }
	} //CriteriaMapMatch
	
	[Api("Finds exact map matches by name or accession (case-sensitive)")]
	[Route("/tree/map/match/exact")]
	[DataContract]
	public class FindExactMatchingMaps {

		[DataMember(Order = 1)]
		public Qualara.Db.NumId MapSetId { get; set; }

		[DataMember(Order = 2)]
		public ICollection<String> MapNames { get; set; }

		/// <summary>
		/// ByAccession and ByName are independent flags; both can be set at once.
		/// </summary>
		[DataMember(Order = 3)]
		public bool ByAccession { get; set; }

		[DataMember(Order = 4)]
		public bool ByName { get; set; }

	} //FindExactMatchingMaps
}
