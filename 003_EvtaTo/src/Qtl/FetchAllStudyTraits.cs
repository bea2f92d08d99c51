/*
 * Declares the parameterless request bound to /qtl/traits and its response, which returns
 * StudyTraitModel items beside a ResponseStatus for reporting errors.
 */
using NorveRel.QtlModels;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches a list of study traits.")]
	[Route("/qtl/traits")]
	public class FetchAllStudyTraits
	{
	}

	[DataContract]
	public class FetchAllStudyTraitsResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IEnumerable<StudyTraitModel> Results { get; set; }
	}
}
