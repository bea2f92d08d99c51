/*
 * Pairs the parameterless /qtl/genotypes request with a response listing GenotypeModel items;
 * Results is an IList rather than an IEnumerable, so receivers get an indexable collection.
 */
using NorveRel.QtlModels;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches a list of genotypes that are associated to studies.")]
	[Route("/qtl/genotypes")]
	public class FetchGenotypesFromStudies
	{
	}

	[DataContract]
	public class FetchGenotypesFromStudiesResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IList<GenotypeModel> Results { get; set; }
	}
}
