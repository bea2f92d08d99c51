/*
 * Declares the parameterless /qtl/treatments request and its response, which returns
 * TreatmentModel items as an IEnumerable together with the ResponseStatus field.
 */
using NorveRel.QtlModels;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches a list of treatments used in studies.")]
	[Route("/qtl/treatments")]
	public class FetchTreatmentsFromStudies
	{
	}

	[DataContract]
	public class FetchTreatmentsFromStudiesResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IEnumerable<TreatmentModel> Results { get; set; }
	}
}
