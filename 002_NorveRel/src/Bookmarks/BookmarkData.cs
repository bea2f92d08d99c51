namespace NorveRel.Bookmarks
{
    /// <summary>
    /// Represents a single bookmark with the associated data
    /// </summary>
    public class BookmarkData
    {
        /// <summary>
        /// Bookmark (metadata)
        /// </summary>
        public IBookmark Bookmark { get; set; }
        /// <summary>
        /// Serialized bookmark state. Often (but not always) stored as zip-stream.
        /// File extension indicates state data type (different for each tool)
        /// </summary>
        public byte[] StateData { get; set; }
        /// <summary>
        /// Image formatted in binary; usually PNG (or may be other image format).
        /// All images should retain original aspect ratio (typically 1:2).
        /// </summary>
        public byte[] ImageData { get; set; }
    }
}
