/*
 * Declares the parameterless /qtl/browse/init request, whose response bundles the QTL browser's
 * starting data into a single QtlTabDataModel instead of a list.
 */
using NorveRel.QtlModels;
using ServiceStack;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches initial data for Qtl browser.")]
	[Route("/qtl/browse/init")]
	public class FetchInitialQtlTabData
	{
	}

	[DataContract]
	public class FetchInitialQtlTabDataResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public QtlTabDataModel Results { get; set; }
	}
}
