namespace NorveRel.Search
{
    /// <summary>
    /// Represents a query result row from the searchTracksByID and searchTracksByKeyword queries
    /// </summary>
    public class TrackSearchHit : SearchHit
    {
        /// <summary>
        /// Name and type of the matched track.
        /// </summary>
        public string TrackName { get; set; }

        public string TrackType { get; set; }
    }
}
