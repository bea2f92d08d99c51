/*
 * Request and response contracts for the add-bookmark endpoint. The DataMember orders fix each
 * member's position when the contracts are serialized, and the response pairs the usual
 * ResponseStatus with a boolean Result.
 */
using NorveRel.Bookmarks;
using EvtaTo.Rest;
using ServiceStack;
using System.Runtime.Serialization;


namespace EvtaTo.Bookmarks
{
    [Api("Adds new bookmark.")]
    [Route("/bookmarks/add")]
    [DataContract]
    public class AddBookmark
    {
        [DataMember(Order = 1)]
        public BookmarkData BookmarkData { get; set; }

        /// <summary>
        /// Null if current user is not logged in.
        /// </summary>
        [DataMember(Order = 2)]
        public string UserHash { get; set; }
    }

    [DataContract]
    public class AddBookmarkResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public bool Result { get; set; }
    }
}
