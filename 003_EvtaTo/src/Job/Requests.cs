/*
 * ServiceStack request and response contracts for listing long-running jobs, served at /job and at
 * /job/{JobIds}.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Qualara.Db;
using Qualara.Threading.Job;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Job {

	[Api("Lists all the long-running jobs")]
	[Route("/job")]
	[Route("/job/{JobIds}")]
	[DataContract]
	public class ListJobs {
		[ApiMember(Description = "If not null, loads only the given jobs. Otherwise, loads all jobs", IsRequired = false)]
		[DataMember(Order = 1, IsRequired = false)] public ICollection<NumId> JobIds      { get; set; }
	}

	[DataContract]
	public class ListJobsResponse: IApiResponse, IHasResponseStatus {
		/// <summary>
		/// Carries error details when the request fails. Jobs holds the loaded Job records and is
		/// serialized as field 2.
		/// </summary>
		[DataMember(Order = 1, IsRequired = false)] public ResponseStatus ResponseStatus { get; set; }
		[DataMember(Order = 2, IsRequired = false)] public IList<Qualara.Threading.Job.Job> Jobs { get; set; }
	}
}
