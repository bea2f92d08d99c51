/*
 * Response DTO for a bookmark update: Result carries the boolean outcome and ResponseStatus
 * carries any error status.
 */
using System.Runtime.Serialization;
using EvtaTo.Rest;
using ServiceStack;

namespace EvtaTo.Bookmarks {
	[DataContract]
	public class UpdateBookmarkResponse : IApiResponse {
		[DataMember(Order = 1)]
		public ResponseStatus ResponseStatus { get; set; }

		[DataMember(Order = 2)]
		public bool Result { get; set; }
	}
}
