/*
 * Request and response contracts for the markers related to one annotation. AnnotId may come in
 * the path or the body, and the result is a list of RelatedMarker.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using Qualara.Db;
using ServiceStack;


namespace EvtaTo.Annot
{
	[Api("Fetches related markers for an annotation id.")]
	[Route("/annot/markers")]
	[Route("/annot/markers/{AnnotId}")]
	[DataContract]
	public class FetchRelatedMarkers
	{
		[DataMember(Order = 1)]
		public NumId AnnotId { get; set;}
	}

	[DataContract]
	public class FetchRelatedMarkersResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IList<RelatedMarker> Results { get; set; }
	}
}
