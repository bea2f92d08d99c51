/*
 * Contracts for fetching a bookmark's body by its hash. The route takes BookmarkHash from the URL
 * path, and the response returns the body as a raw byte array.
 */
using EvtaTo.Rest;
using ServiceStack;
using System.Runtime.Serialization;


namespace EvtaTo.Bookmarks
{
    [Api("Loads bookmark data (body).")]
    [Route("/bookmarks/getdata/{BookmarkHash}")]
    [DataContract]
    public class LoadBookmarkData
    {
        [DataMember(Order = 1)]
        public string BookmarkHash { get; set; }
    }

    [DataContract]
    public class LoadBookmarkDataResponse : IApiResponse
    {
        [DataMember(Order = 1)]
        public ResponseStatus ResponseStatus { get; set; }

        [DataMember(Order = 2)]
        public byte[] Result { get; set; }
    }
}
