/*
 * Declares the parameterless /qtl/ontology request whose response returns the trait ontology as
 * two dictionaries keyed by NumId: Terms for the terms themselves and TermParents for their parent
 * links.
 */
using Qualara.Db;
using NorveRel.TO;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches trait ontology model.")]
	[Route("/qtl/ontology")]
	public class FetchTraitOntologyModel
	{
	}

	[DataContract]
	public class FetchTraitOntologyModelResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IDictionary<NumId, TraitTerm> Terms { get; set; }

		[DataMember(Order = 3)]
		public IDictionary<NumId, ICollection<NumId>> TermParents { get; set; }
	}
}
