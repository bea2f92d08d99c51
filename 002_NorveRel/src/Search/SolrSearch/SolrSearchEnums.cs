/*
 * Solr item kinds, flags for the scope of an index update, and the update mode.
 */
namespace NorveRel.Search.SolrSearch
{
    /// <summary>
    /// Values start at 1, so default(SolrItemType), which is 0, matches no member.
    /// </summary>
    public enum SolrItemType { ANNOTATION = 1, MARKER = 2, QTL = 3, QUALIFIER = 4, MAP = 5, TRACK = 6, MAPSET = 7 };

    [System.Flags]
    public enum UpdateItemType
    {
        MARKER = 0x1,
        ANNOTATION = 0x2,
        QTL = 0x4,
        PARENT = 0x8, //for the future support of qualifiers by parent
        /// <summary>
        /// ALL is 0xFF and covers bits 0x1 to 0x80; SYNC is 0x100, so ALL does not include it and
        /// SYNC must be OR-ed in separately.
        /// </summary>
        ALL = 0xFF,
        SYNC = 0x100
    }

    public enum UpdateMode
    {
        APPEND = 0,
        OVERWRITE = 1
    }
}
