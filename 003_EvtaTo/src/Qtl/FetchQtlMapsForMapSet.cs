using NorveRel.QtlModels;
using Qualara.Db;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	/// <summary>
	/// The second route also names a {Status} segment, which binds to the Status member.
	/// </summary>
	[DataContract, Api("Fetches maps  for Qtl map sets.")]
	[Route("/qtl/maps"), Route("/qtl/maps/{MapSetId}/{Status}")]
	public class FetchQtlMapsForMapSet
	{
		[DataMember(Order = 1)]
		public Qualara.Db.NumId MapSetId { get; set; }

		[DataMember(Order = 2)]
		public string Status { get; set; }
	}

	[DataContract]
	public class FetchQtlMapsForMapSetResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		/// <summary>
		/// The list holds one QtlMapModel per map in the requested map set.
		/// </summary>
		[DataMember(Order = 2)]
		public IList<QtlMapModel> Results { get; set; }
	}
}
