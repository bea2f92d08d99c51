/*
 * Declares the request for qualifiers attached to one QTL and its response, a list of
 * QualifierContent plus the ResponseStatus used for errors.
 */
using Qualara.Db;
using NorveRel.Qualifier;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches Qtl qualifier information for the specified Qtl id.")]
	[Route("/qtl/quals"), Route("/qtl/quals/{QtlId}")]
	public class FetchQtlQualifiers
	{
		[DataMember(Order = 1)]
		public Qualara.Db.NumId QtlId { get; set; }

		/// <summary>
		/// Optional and nullable; neither route has a segment for it, so it can only arrive through
		/// the query string or body.
		/// </summary>
		[DataMember(Order = 2, IsRequired = false)]
		public Qualara.Db.NumId? MapSetId { get; set; }
	}

	[DataContract]
	public class FetchQtlQualifiersResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IList<QualifierContent> Results { get; set; }
	}
}
