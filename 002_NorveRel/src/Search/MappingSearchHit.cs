using Qualara.Db;

namespace NorveRel.Search
{
    /// <summary>
    /// Represents a row from search mapping queries
    /// </summary>
    public class MappingSearchHit : SearchHit
    {
        /// <summary>
        /// These are public fields rather than properties, so data binding that reads only
        /// properties skips them.
        /// </summary>
        public NumId? MarkerId;

        public NumId? QtlId;

        public NumId? TrackId;
    }
}
