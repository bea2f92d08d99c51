/*
 * Request and response contracts for the ocdna data of one annotation. The result is an OcdnaInfo,
 * whose nested alignment is mapped in AnnotProto.
 */
using System.Runtime.Serialization;
using NorveRel.CommonModels;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Annot
{
	[Api("Fetches ocdna information for an annotation id.")]
	[Route("/annot/ocdna")]
	[Route("/annot/ocdna/{AnnotId}")]
	[DataContract]
	public class FetchOcdnaInfo
	{
		[DataMember(Order = 1)]
		public NumId AnnotId { get; set; }
	}

	[DataContract]
	public class FetchOcdnaInfoResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public OcdnaInfo Results { get; set; }
	}
}
