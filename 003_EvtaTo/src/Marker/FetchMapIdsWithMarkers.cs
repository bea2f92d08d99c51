/*
 * Request and response contract that sends a collection of marker ids, bound from the route path,
 * and returns a dictionary from NumId to collections of NumIds alongside a ResponseStatus.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvtaTo.Rest;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Marker
{
	/// <summary>
	/// Fetches map ids using specified marker id collection.
	/// </summary>
	[Api("Fetches map ids using marker ids.")]
	[Route("/marker/mapids/{MarkerIds}")]
	[DataContract]
	public class FetchMapIdsWithMarkers
	{
		/// <summary>
		/// Order fixes this member's place in DataContract serialization, so any new member should
		/// take the next free Order.
		/// </summary>
		[DataMember(Order = 1)]
		public ICollection<NumId> MarkerIds { get; set; }
	}

	[DataContract]
	public class FetchMapIdsWithMarkersResponse : IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IDictionary<NumId, ICollection<NumId>> Results { get; set; }
	}
}
