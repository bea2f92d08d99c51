/*
 * Request and response contracts for the spliced sequence of one annotation, returned as a
 * SplicedSeq. AddGeneName can be put in the path only on the longest route, and it is false when
 * omitted.
 */
using Qualara.Db;
using ServiceStack;
using System.Runtime.Serialization;
using NorveRel.Annot;

namespace EvtaTo.Annot
{
	[Api("Fetches spliced sequence for an annotation id.")]
	[Route("/annot/spliced")]
	[Route("/annot/spliced/{AnnotId}")]
	[Route("/annot/spliced/{AnnotId}/{AddGeneName}")]
	[DataContract]
	public class FetchSplicedSeq
	{
		[DataMember(Order = 1)]
		public NumId AnnotId { get; set;}

		[DataMember(Order = 2, IsRequired = false)]
		public bool AddGeneName { get; set; }
	}

	[DataContract]
	public class FetchSplicedSeqResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public SplicedSeq Results { get; set; }
	}
}	
