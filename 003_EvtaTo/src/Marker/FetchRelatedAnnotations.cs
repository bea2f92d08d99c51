/*
 * Request and response contract that takes one marker id and returns a list of RelatedAnnotation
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
	/// Fetches the RelatedAnnotations for the specified marker id.
	/// </summary>
	[Api("Fetches annotations related to the specified marker.")]
	[Route("/marker/annot/")]
	[Route("/marker/annot/{MarkerId}")]
	[DataContract]
	public class FetchRelatedAnnotations
	{
		[DataMember(Order = 1)]
		public NumId MarkerId { get; set; }
	}

	[DataContract]
	public class FetchRelatedAnnotationsResponse : IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2)]
		public IList<RelatedAnnotation> Results { get; set; }
	}
}
