using System;
using System.Collections;
using NorveRel.Common;

namespace NorveRel.Search
{
    /// <summary>
    /// Search result
    /// </summary>
    public class SearchResult : ISearchResult
    {
        /// <summary>
        /// Search query
        /// </summary>
        public SearchQuery Query { get; set; }

        /// <summary>
        /// If search completed successfully
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// List of results
        /// </summary>
        public IList Hits { get; set; }

        /// <summary>
        /// Total number of search hits
        /// </summary>
        public int TotalHits { get; set; }

        /// <summary>
        /// How long search took
        /// </summary>
        public long SearchTimeMillisec { get; set; }

        /// <summary>
        /// Message describing error
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Error details
        /// </summary>
        public ErrorDetails ErrorDetails { get; set; }

        /// <summary>
        /// Creates ErrorDetails even when ex is null, then clears Success; Hits and TotalHits are
        /// left unchanged.
        /// </summary>
        public void Fail(string message, Exception ex = null)
        {
            ErrorDetails = new ErrorDetails(ex);
            Message = message;
            Success = false;
        }
    }
}
