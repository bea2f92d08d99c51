using NorveRel.Bookmarks;
using EvtaTo.Rest;
using ServiceStack;
using System.Runtime.Serialization;

namespace EvtaTo.Bookmarks
{
    /// <summary>
    /// Updates metadata only; the state and image data are not part of this request.
    /// </summary>
    [Api("Updates metadata on existing bookmark.")]
    [Route("/bookmarks/update")]
    [DataContract]
    public class UpdateBookmark
    {
        /// <summary>
        /// Typed as the interface; BookmarksProto registers Bookmark as its only subtype.
        /// </summary>
        [DataMember(Order = 1)]
        public IBookmark Bookmark { get; set; }
        
        /// <summary>
        /// Null if current user is not logged in.
        /// </summary>
        [DataMember(Order = 2)]
        public string UserHash { get; set; }
    }
}
