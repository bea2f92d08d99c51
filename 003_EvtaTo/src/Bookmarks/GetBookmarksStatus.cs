/*
 * Contracts for the status endpoint. The request has no fields, and the response returns a
 * BookmarkDaoStatus, whose Available flag is the one field BookmarksProto registers.
 */
using EvtaTo.Rest;
using ServiceStack;
using System.Runtime.Serialization;
using NorveRel.Bookmarks;

namespace EvtaTo.Bookmarks
{
    [Api("Get status of bookmarks.")]
    [Route("/bookmarks/status")]
    [DataContract]
    public class GetBookmarksStatus
    {
    }

    [DataContract]
    public class GetBookmarksStatusResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public BookmarkDaoStatus Result { get; set; }
    }
}
