/*
 * Declares the ServiceStack request and response for the /qtl/studies route: the request takes no
 * parameters, and the response returns StudyModel items together with a ResponseStatus.
 */
using NorveRel.QtlModels;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches complete list of studies")]
	[Route("/qtl/studies")]
	public class FetchAllStudies
	{
	}

	[DataContract]
	public class FetchAllStudiesResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IEnumerable<StudyModel> Results { get; set; }
	}
}
