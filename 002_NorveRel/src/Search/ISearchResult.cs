using Qualara.Db;
using System.Collections;
using NorveRel.Common;

namespace NorveRel.Search
{
    /// <summary>
    /// Every member is settable, so the search code fills in the result after the query has run.
    /// </summary>
    public interface ISearchResult
    {
        /// <summary>
        /// Gets the search query.
        /// </summary>
        /// <value>The query.</value>
        SearchQuery Query { get; set; }

        /// <summary>
        /// Gets a value indicating whether the user search succeeded.
        /// </summary>
        /// <value><c>true</c> if success; otherwise, <c>false</c>.</value>
        bool Success { get; set; }

        /// <summary>
        /// Gets the user search message (if the search resulted in no records or if the search failed it might provide
        /// a reason)
        /// </summary>
        /// <value>A message for the user</value>
        string Message { get; set; }

        /// <summary>
        /// Gets additional details for error logging.
        /// </summary>
        /// <value>A len message written to a log file.  This might contain the exception stack trace.</value>
        ErrorDetails ErrorDetails { get; set; }

        /// <summary>
        /// Gets the hits.
        /// </summary>
        /// <value>The hits.</value>
        IList Hits { get; set; }

        /// <summary>
        /// Gets the total hits from the database query.
        /// </summary>
        /// <value>The total hits.</value>
        int TotalHits { get; set; }

        /// <summary>
        /// Gets the duration taken to run the query.
        /// </summary>
        /// <value>The search time in milliseconds.</value>
        long SearchTimeMillisec { get; set; }
    }
}
