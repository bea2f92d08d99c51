/*
 * Request and response contract for one marker: the only route requires MarkerId in the path, and
 * the response carries a single MarkerLocationInfo rather than a collection, next to the
 * ResponseStatus.
 */
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using EvtaTo.Rest;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Marker
{
	/// <summary>
	/// Fetches the MarkerLocationInfo for the specified marker id.
	/// </summary>
	[Api("Fetches marker location information.")]
	[Route("/marker/location/info/{MarkerId}")]
	[DataContract]
	public class FetchMarkerLocationInfo
	{
		[DataMember(Order = 1)]
		public NumId MarkerId { get; set; }
	}

	[DataContract]
	public class FetchMarkerLocationInfoResponse : IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public MarkerLocationInfo Results { get; set; }
	}
}
