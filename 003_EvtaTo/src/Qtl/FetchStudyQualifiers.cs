/*
 * Declares the request for qualifiers of one study, identified by StudyId, and its response
 * listing QualifierContent items; the routes sit under /study rather than /qtl.
 */
using Qualara.Db;
using NorveRel.Qualifier;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches Study qualifier information for the specified Study id.")]
	[Route("/study/quals"), Route("/study/quals/{StudyId}")]
	public class FetchStudyQualifiers
	{
		[DataMember(Order = 1)]
		public Qualara.Db.NumId StudyId { get; set; }

		/// <summary>
		/// Nullable and not required; the routes leave it out, so a caller supplies it through the
		/// query string or body when needed.
		/// </summary>
		[DataMember(Order = 2, IsRequired = false)]
		public Qualara.Db.NumId? MapSetId { get; set; }
	}

	[DataContract]
	public class FetchStudyQualifiersResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public IList<QualifierContent> Results { get; set; }
	}
}
