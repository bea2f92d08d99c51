using Qualara.Db;

namespace NorveRel.Search
{
    /// <summary>
    /// represents a query result row from the searchMapsByID and searchMapsByKeyword queries
    /// </summary>
    public class MapSearchHit : SearchHit
    {
        /// <summary>
        /// Both DNA ID forms are kept as the query returns them.
        /// </summary>
        public NumId? GdnaId { get; set; }

        public NumId? GenomeDnaId { get; set; }

        public string MapSetAccession { get; set; }

        /// <summary>
        /// Null when the row has no version.
        /// </summary>
        public int? ChromosomeVersion { get; set; }
    }
}
