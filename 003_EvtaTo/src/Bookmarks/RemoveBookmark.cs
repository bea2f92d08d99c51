/*
 * Contracts for deleting a bookmark. Both identifiers come from the route path, and the response
 * returns a boolean Result alongside the standard ResponseStatus.
 */
using EvtaTo.Rest;
using ServiceStack;
using System.Runtime.Serialization;


namespace EvtaTo.Bookmarks
{
    [Api("Remove bookmark.")]
    [Route("/bookmarks/remove/{UserHash}/{BookmarkHash}")]
    [DataContract]
    public class RemoveBookmark
    {
        /// <summary>
        /// Bound from the {UserHash} route segment, which the only route here needs to be present.
        /// </summary>
        [DataMember(Order = 1)]
        public string UserHash { get; set; }

        /// <summary>
        /// Hash of bookmark being removed
        /// </summary>
        [DataMember(Order = 2)]
        public string BookmarkHash { get; set; }
    }

    [DataContract]
    public class RemoveBookmarkResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public bool Result { get; set; }
    }
}
