using NorveRel.Bookmarks;
using EvtaTo.Rest;
using ServiceStack;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvtaTo.Bookmarks
{
    /// <summary>
    /// The shorter route leaves BookmarkHash null, which selects the whole list for the user rather
    /// than one bookmark.
    /// </summary>
    [Api("Loads bookmarks list for user, or single bookmark by its id.")]
    [Route("/bookmarks/get/{UserHash}")]
    [Route("/bookmarks/get/{UserHash}/{BookmarkHash}")]
    [DataContract]
    public class LoadBookmarks
    {
        [DataMember(Order = 1)]
        public string UserHash { get; set; }

        /// <summary>
        /// Not uniform -- due to possibility that bookmark must be referenced on the URL (e.g. in viewer by user name).
        /// </summary>
        [DataMember(Order = 2)]
        public string BookmarkHash { get; set; }
    }

    [DataContract]
    public class LoadBookmarksResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// A list both for the user's bookmarks and for a single bookmark looked up by hash.
        /// </summary>
        [DataMember(Order = 2)]
        public IList<BookmarkData> Result { get; set; }
    }
}
