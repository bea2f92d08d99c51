namespace NorveRel.Search
{
    /// <summary>
    /// represents a query result row from CMAP_MAP_SET
    /// </summary>
    public class MapSetSearchHit : SearchHit
    {
        /// <summary>
        /// Accession of the map set this row describes.
        /// </summary>
        public string MapSetAccession { get; set; }

        /// <summary>
        /// Number of maps that belong to the set.
        /// </summary>
        public int MapsCount { get; set; }
    }
}
