namespace NorveRel.Search.SearchIndex
{
    /// <summary>
    /// Represents the index type
    /// </summary>
    public enum SearchIndexType
    {
        /// <summary>
        /// The values are set explicitly; keep them unchanged when adding members.
        /// </summary>
        MARKER = 0,
        ANNOTATION = 1,
        QTL = 2,
        MARKER_QUALIFIER = 3,
        QTL_QUALIFIER = 4,
        ANNOTATION_QUALIFIER = 5
    }

    /// <summary>
    /// This class represents the action applied to existing search index
    /// </summary>
    public enum UpdateMode
    {
        APPEND = 0,
        OVERWRITE = 1
    }

    /// <summary>
    /// A plain enum, not a flags enum, unlike the UpdateItemType in SolrSearch.
    /// </summary>
    public enum UpdateItemType
    {
        MARKER = 0,
        ANNOTATION = 1,
        QTL = 2,
        ALL = 3
    }
}
