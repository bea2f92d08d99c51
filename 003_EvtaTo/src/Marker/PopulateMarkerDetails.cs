/*
 * Request and response contract where the caller sends a MarkerDetails object plus a
 * MarkerLoadInfo and gets a MarkerDetails back in Results, with a ResponseStatus.
 */
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Marker
{
	/// <summary>
	/// Populates a MarkerDetails instance.
	/// </summary>
	[Api("Populates marker details.")]
	[Route("/marker/")]
	[Route("/marker/{MarkerDetails}")]
	[DataContract]
	public class PopulateMarkerDetails
	{
		[DataMember(Order = 1)]
		public MarkerDetails MarkerDetails { get; set; }
		/// <summary>
		/// InfoToLoad has no path slot in either route, so it travels only as a serialized member.
		/// </summary>
		[DataMember(Order = 2)]
		public MarkerLoadInfo InfoToLoad { get; set; }
	}

	[DataContract]
	public class PopulateMarkerDetailsResponse : IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public MarkerDetails Results { get; set; }
	}
}
