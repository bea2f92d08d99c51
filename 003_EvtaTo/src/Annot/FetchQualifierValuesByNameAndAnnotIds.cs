/*
 * Request and response contracts for reading one named qualifier across many annotations. The
 * result maps each annot NumId to that qualifier's value as a string. The route has no
 * placeholders, so all members come from the body or query string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Annot
{
	[Api("Retrieves the qualifier values with the given qualifier name and a list of Annot IDs")]
	[Route("/qual_values")]
	[DataContract]
	public class FetchQualifierValuesByNameAndAnnotIds
	{
		[DataMember(Order = 1)]
		public string QualifierName { get; set; }

		[DataMember(Order = 2)]
		public ICollection<NumId> AnnotIds { get; set; }
	}

	[DataContract]
	public class FetchQualifierValuesByNameAndAnnotIdsResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IDictionary<NumId, string> Results { get; set; }
	}
} 
