/*
 * Request and response contract for fetching MarkerCoordinatesInfo. It takes an optional map id
 * and a collection of marker ids, and returns the coordinates in a dictionary keyed by NumId, next
 * to a ResponseStatus.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using NorveRel.Marker;
using EvtaTo.Rest;
using Qualara.Common;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Marker
{
	/// <summary>
	/// Fetches marker coordinates info from the specified marker id collection.
	/// </summary>
	[Api("Fetches marker coordinates.")]
	[Route("/marker/coord/")]
	[Route("/marker/coord/{MapId}")]
	[DataContract]
	public class FetchMarkerCoordinates
	{
		[DataMember(Order = 1)]
		public NumId MapId { get; set; }
		[DataMember(Order = 2)]
		public ICollection<NumId> MarkerIds { get; set; }
	}

	[DataContract]
	public class FetchMarkerCoordinatesResponse : IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IDictionary<NumId, MarkerCoordinatesInfo> Results { get; set; }
	}
}
