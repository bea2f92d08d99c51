/*
 * Request and response contracts for finding annot IDs by protein name within one map set. The
 * response's Results dictionary is keyed by the protein name string and maps it to its NumId. The
 * route has no path placeholders, so both members come from the body or query string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using ServiceStack;

namespace EvtaTo.Annot
{
	[Api("Retrieves the annot IDs for the given protein names.")]
	[Route("/annots")]
	[DataContract]
	public class AnnotIdsByMapSetAndProteinNames
	{
		[DataMember(Order = 1)]
		public IList<string> ProteinNames { get; set; }

		[DataMember(Order = 2)]
		public NumId MapSetId { get; set; }
	}

	[DataContract]
	public class AnnotIdsByMapSetAndProteinNamesResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IDictionary<string, NumId> Results { get; set; }
	}
} 
