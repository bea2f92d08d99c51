/*
 * Declares the request for location information about one QTL, identified by QtlId, and its
 * response carrying a single QtlLocationInfo.
 */
using Qualara.Db;
using NorveRel.QtlModels;
using ServiceStack;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches Qtl location information for the specified Qtl id.")]
	[Route("/qtl/loc"), Route("/qtl/loc/{QtlId}")]
	public class FetchQtlLocationDetails
	{
		[DataMember(Order = 1)]
		public Qualara.Db.NumId QtlId { get; set; }

		/// <summary>
		/// Nullable and not required, so it can be left out; only QtlId has a slot in either route.
		/// </summary>
		[DataMember(Order = 2, IsRequired = false)]
		public Qualara.Db.NumId? MapSetId { get; set; }
	}

	[DataContract]
	public class FetchQtlLocationDetailsResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public QtlLocationInfo Results { get; set; }
	}
}
