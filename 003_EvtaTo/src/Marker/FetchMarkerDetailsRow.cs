/*
 * Request and response contract that takes a list of names, which can come from the route path,
 * and returns a list of MarkerDetailsRow objects with a ResponseStatus.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using NorveRel.Marker;
using EvtaTo.Rest;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Marker
{
	/// <summary>
	/// Fetches marker details row from the specified string id collection.
	/// </summary>
	[Api("Fetches marker details row.")]
	[Route("/marker/row")]
	[Route("/marker/row/{Names}")]
	[DataContract]
	public class FetchMarkerDetailsRow
	{
		[DataMember(Order = 1)]
		public IList<string> Names { get; set; }
	}

	[DataContract]
	public class FetchMarkerDetailsRowResponse : IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IList<MarkerDetailsRow> Results { get; set; }
	}
}
