namespace NorveRel.Search
{
    public enum SearchSubject
    {
        /// <summary>
        /// UNKNOWN is listed first, so it is the default value.
        /// </summary>
        UNKNOWN,
        ANNOT,
        QTL,
        MARKER,
        MAP,
        MAPSET,
        MAPPING,
        TRACK,
    }

    /// <summary>
    /// Represents the subject of the search
    /// </summary>
    public enum SearchTopic
    {
        /// <summary>
        /// UNKNOWN is listed first, so it is the default value.
        /// </summary>
        UNKNOWN,

        /// <summary>
        /// The search is by keyword
        /// </summary>
        KEYWORD,

        /// <summary>
        /// The search is by ID
        /// </summary>
        ID,

        /// <summary>
        /// Search by function
        /// </summary>
        FUNCTION,

        /// <summary>
        /// Search by the name of the member entity
        /// </summary>
        NAME,

        /// <summary>
        /// Search by region
        /// </summary>
        REGION,

        /// <summary>
        /// Search by accession
        /// </summary>
        ACCESSION,
        
        /// <summary>
        /// Search by genome_dna [maps]
        /// </summary>
        GENOME_DNA_ID,

        /// <summary>
        /// Search by gdna [map sets (folders)]
        /// </summary>
        GDNA_ID,

        /// <summary>
        /// Search by parent accession
        /// </summary>
        PARENT_ACCESSION,

        /// <summary>
        /// Search by parent Keyword
        /// </summary>
        PARENT_KEYWORD,

        /// <summary>
        /// Search by qualifier.
        /// </summary>
        QUALIFIER
    }
}
