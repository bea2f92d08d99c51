/*
 * Request and response contracts for the label of one annotation. The result is an
 * AnnotLabelDetails, which AnnotProto maps with AnnotId required.
 */
using System.Runtime.Serialization;
using NorveRel.Annot;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Annot
{
	[Api("Fetches gene label details for an annotation id.")]
	[Route("/annot/label")]
	[Route("/annot/label/{AnnotId}")]
	[DataContract]
	public class FetchGeneLabel
	{
		[DataMember(Order = 1)]
		public NumId AnnotId { get; set; }
	}

	[DataContract]
	public class FetchGeneLabelResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public AnnotLabelDetails Results { get; set; }
	}
}
