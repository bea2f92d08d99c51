/*
 * Request and response contracts for the protein of one annotation. The three routes let AnnotId
 * and then AddGeneName move into the path one at a time, and the result is a single Protein.
 */
using Qualara.Db;
using ServiceStack;
using System.Runtime.Serialization;
using EvvoLia.Sequence;

namespace EvtaTo.Annot
{
	[Api("Fetches protein data for an annotation id.")]
	[Route("/annot/proteins")]
	[Route("/annot/proteins/{AnnotId}")]
	[Route("/annot/proteins/{AnnotId}/{AddGeneName}")]
	[DataContract]
	public class FetchAnnotProtein
	{
		[DataMember(Order = 1)]
		public NumId AnnotId { get; set;}

		/// <summary>
		/// AddGeneName is false whenever it is omitted, as on the two shorter routes.
		/// </summary>
		[DataMember(Order = 2, IsRequired = false)]
		public bool AddGeneName { get; set; }
	}

	[DataContract]
	public class FetchAnnotProteinResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public Protein Results { get; set; }
	}
}	
