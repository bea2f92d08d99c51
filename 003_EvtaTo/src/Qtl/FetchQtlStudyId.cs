/*
 * Declares a request that sends a QtlId, with an optional MapSetId, and gets back a single StudyId
 * instead of a list.
 */
using Qualara.Db;
using ServiceStack;
using System.Runtime.Serialization;

namespace EvtaTo.Qtl
{
	[DataContract, Api("Fetches Qtl qualifier information for the specified Qtl id.")]
	[Route("/qtl/study/id"), Route("/qtl/study/id/{QtlId}")]
	public class FetchQtlStudyId
	{
		[DataMember(Order = 1)]
		public Qualara.Db.NumId QtlId { get; set; }

		[DataMember(Order = 2, IsRequired = false)]
		public Qualara.Db.NumId? MapSetId { get; set; }
	}

	[DataContract]
	public class FetchQtlStudyIdResponse : EvtaTo.Rest.IApiResponse
	{
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		/// <summary>
		/// The answer is a bare NumId rather than a Results collection.
		/// </summary>
		[DataMember(Order = 2)]
		public NumId StudyId { get; set; }
	}
}
