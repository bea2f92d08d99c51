/*
 * Declares the request for QTL details addressed by MappingId, answered with one QtlDetails object
 * and a ResponseStatus.
 */
using ServiceStack;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches Qtl details for the specified Qtl and mapping id's.")]
	[Route("/qtl"), Route("/qtl/{MappingId}")]
	public class FetchQtlDetails
	{

		/// <summary>
		/// Bound from the path on /qtl/{MappingId}, or from the query string or body on the bare
		/// /qtl route.
		/// </summary>
		[DataMember(Order = 1)]
		public Qualara.Db.NumId MappingId { get; set; }
	}

	[DataContract]
	public class FetchQtlDetailsResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public NorveRel.QtlModels.QtlDetails Results { get; set; }
	}
}
