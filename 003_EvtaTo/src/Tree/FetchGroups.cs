/*
 * Declares the ServiceStack request and response types for the tree, map, map set, track and
 * map-property lookups. Each request class pairs an Api description with one or more Route
 * templates, and a `{Name}` segment in a route fills the property of the same name from the URL.
 * Each response class carries a ResponseStatus at DataMember order 1 and its payload at order 2.
 * The payload is usually called Results, and its shape depends on the request: a dictionary, a
 * list, a single item or an int.
 */
using NorveRel.Tree;
using ServiceStack;
using Qualara.Db;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using EvtaTo.Rest;

namespace EvtaTo.Tree {

	/// <summary>
	/// Has no members, so /tree/groups takes no parameters and the response returns the whole set.
	/// </summary>
	[Api("Fetches all groups from the database.")]
	[Route("/tree/groups")]
	[DataContract]
	public class FetchGroups {
	} //FetchGroups

	[DataContract]
	public class FetchGroupsResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		/// <summary>
		/// Keyed by NumId so a caller can look up a group directly, without scanning.
		/// </summary>
		[DataMember(Order=2)]
		public IDictionary<NumId, GroupInfo> Results { get; set; }
	} //FetchGroupsResponse

	/// <summary>
	/// The bare route leaves MapSetId unset unless the client sends it outside the path; the second
	/// route binds it from the path.
	/// </summary>
	[Api("Fetches track ids by map set id.")]
	[Route("/tree/trackids")]
	[Route("/tree/trackids/{MapSetId}")]
	[DataContract]
	public class FetchTrackIds {
		[DataMember(Order = 1)]
		public NumId MapSetId { get; set; }
	} //FetchTrackIds

	[DataContract]
	public class FetchTrackIdsResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		/// <summary>
		/// Holds GroupInfo entries, not bare id values.
		/// </summary>
		[DataMember(Order = 2)]
		public IList<GroupInfo> Results { get; set; }
	} //FetchTrackIdsResponse

	[Api("Fetches map item")]
	[Route("/mapitem")]
	[Route("/mapitem/{MapId}")]
	[DataContract]
	public class FetchMapItem {
		[DataMember(Order = 1)]
		public Qualara.Db.NumId MapId { get; set; }
	} //FetchMapItem

	[DataContract]
	public class FetchMapItemResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public MapGridViewItem Results { get; set; }
	} //FetchMapItemResponse

	/// <summary>
	/// The plural `{MapIds}` segment has to be turned into the MapIds collection, so one path
	/// segment can carry several ids.
	/// </summary>
	[Api("Loads maps by MAP_ID")]
	[Route("/maps")]
	[Route("/maps/{MapIds}")]
	[DataContract]
	public class GetMapsById {
		[DataMember(Order = 1)]
		public ICollection<Qualara.Db.NumId> MapIds { get; set; }
	} //GetMapsById

	[DataContract]
	public class GetMapsByIdResponse: IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IList<MapGridViewItem> Results { get; set; }
	} //GetMapsByIdResponse

	[Api("Loads maps by accession (requires exact match)")]
	[Route("/maps")]
	[Route("/maps/accession/{MapAccessions}")]
	[DataContract]
	public class GetMapsByAccession {
		[DataMember(Order = 1)]
		public ICollection<String> MapAccessions { get; set; }
	} //GetMapsByAccession

	[DataContract]
	public class GetMapsByAccessionResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IList<MapGridViewItem> Results { get; set; }
	} //GetMapsByAccessionResponse

	[Api("Loads maps by GENOME_DNA_ID")]
	[Route("/genomedna")]
	[Route("/genomedna/{GenomeDnaIds}")]
	[DataContract]
	public class GetMapsByGenomeDnaId {
		[DataMember(Order = 1)]
		public ICollection<Qualara.Db.NumId> GenomeDnaIds { get; set; }
	} //GetMapsByGenomeDnaId

	[DataContract]
	public class GetMapsByGenomeDnaIdResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IList<MapGridViewItem> Results { get; set; }
	} //GetMapsByGenomeDnaIdResponse
	
	[Api("Loads map translation code by map id")]
	[Route("/maptranslationcode")]
	[Route("/maptranslationcode/{MapId}")]
	[DataContract]
	public class FetchMapTranslationCode {
		[DataMember(Order = 1)]
		public Qualara.Db.NumId MapId { get; set; }
	} //FetchMapTranslationCode

	[DataContract]
	public class FetchMapTranslationCodeResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		/// <summary>
		/// The payload is a single int code, not a list.
		/// </summary>
		[DataMember(Order = 2)]
		public int Results { get; set; }
	} //FetchMapTranslationCodeResponse
	
	[Api("Loads map sets by MAP_SET_ID")]
	[Route("/mapsets")]
	[Route("/mapsets/{MapSetIds}")]
	[DataContract]
	public class LoadMapSetsById {
		[DataMember(Order = 1)]
		public ICollection<Qualara.Db.NumId> MapSetIds { get; set; }
	} //LoadMapSetsById

	[DataContract]
	public class LoadMapSetsByIdResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IList<NorveRel.CommonModels.MapSetItem> Results { get; set; }
	} //LoadMapSetsByIdResponse

	[Api("Loads track metadata for the given track")]
	[Route("/track/metadata")]
	[Route("/track/metadata/{TrackId}")]
	[DataContract]
	public class LoadTrackInfo {
		/// <summary>
		/// TrackId is the only member bound from the route; TrackIds has no path placeholder, so it
		/// can only arrive through other request binding.
		/// </summary>
		[DataMember(Order = 1)]
		public Qualara.Db.NumId TrackId { get; set; }
		[DataMember(Order = 2)]
		public ICollection<Qualara.Db.NumId> TrackIds { get; set; }
	} //LoadTrackInfo

	[DataContract]
	public class LoadTrackInfoResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IList<NorveRel.CommonModels.TrackInfo> TrackInfos { get; set; }
	} //LoadTrackInfoResponse

	[Api("Loads map metadata for the given map, including the map description")]
	[Route("/map/properties")]
	[Route("/map/properties/{MapId}")]
	[DataContract]
	public class LoadMapProperties {
		[DataMember(Order = 1)]
		public Qualara.Db.NumId MapId { get; set; }
	} //LoadMapProperties

	[DataContract]
	public class LoadMapPropertiesResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		/// <summary>
		/// The payload is named MapProperties here instead of Results.
		/// </summary>
		[DataMember(Order = 2)]
		public NorveRel.Plate.MapPropertiesInfo MapProperties { get; set; }
	} //LoadMapPropertiesResponse
}
