/*
 * Request and response contracts for the qualifier details of several annotations at once. The IDs
 * come as a list, either in the path or in the body. The result maps each NumId to its
 * QualifierFormattingModel.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NorveRel.Qualifier;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Annot
{
	[Api("Fetches qualifier details of annotations by annot_id.")]
	[Route("/annot/annotqualifierdetails")]
	[Route("/annot/annotqualifierdetails/{AnnotIds}")]
	[DataContract]
	public class FetchAnnotQualifierDetails
	{
		[DataMember(Order = 1)]
		public IList<NumId> AnnotIds { get; set; }
		
	}
	
	
	[DataContract]
	public class FetchAnnotQualifierDetailsResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }
		
		[DataMember(Order = 2)]
		public IDictionary<NumId,QualifierFormattingModel> Results { get; set; }
	}
}
