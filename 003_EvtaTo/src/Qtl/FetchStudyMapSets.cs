/*
 * Declares the request for map sets belonging to several studies at once and its response, which
 * groups MapSetTreeItem lists by NumId.
 */
using NorveRel.CommonModels;
using Qualara.Db;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches study map sets for a collection of study ids.")]
	[Route("/qtl/mapsets"), Route("/qtl/mapsets/{StudyIds}")]
	public class FetchStudyMapSets
	{
		[DataMember(Order = 1)]
		public System.Collections.Generic.ICollection<NumId> StudyIds { get; set; }
	}

	[DataContract]
	public class FetchStudyMapSetsResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		/// <summary>
		/// Each NumId key maps to its own list of MapSetTreeItem, so several groups return in one
		/// response.
		/// </summary>
		[DataMember(Order = 2)]
		public IDictionary<NumId, IList<MapSetTreeItem>> Results { get; set; }
	}
}
