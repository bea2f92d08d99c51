/*
 * Request and response contract that takes one marker id and returns a list of MarkerSequence
 * objects with a ResponseStatus.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using EvtaTo.Rest;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Marker
{
	/// <summary>
	/// Fetches marker sequences from the specified marker id.
	/// </summary>
	[Api("Fetches sequences related to marker.")]
	[Route("/marker/seq/")]
	[Route("/marker/seq/{MarkerId}")]
	[DataContract]
	public class FetchMarkerSequences
	{
		[DataMember(Order = 1)]
		public NumId MarkerId { get; set; }
	}

	[DataContract]
	public class FetchMarkerSequencesResponse : IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IList<MarkerSequence> Results { get; set; }
	}
}
