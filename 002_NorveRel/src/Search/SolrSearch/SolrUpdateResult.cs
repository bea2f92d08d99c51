using NorveRel.Common;

namespace NorveRel.Search.SolrSearch
{
    /// <summary>
    /// The result of updating the SolrSearch index with new information.
    /// </summary>
    public struct SolrUpdateResult
    {
        /// <summary>
        /// Whether the operation was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// A human-readable message that summarizes the operation result. Typically, useful when operation has failed.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Error details.
        /// </summary>
        public ErrorDetails ErrorDetails { get; set; }

        /// <summary>
        /// A public field rather than a property. It is left unchanged by Fail.
        /// </summary>
        public long ProcessedItems;

        /// <summary>
        /// This is a struct, so Fail mutates only the variable it is called on. A copy, such as a
        /// value returned from a property, will not see the change.
        /// </summary>
        public void Fail(string message, System.Exception ex = null)
        {
            ErrorDetails = new ErrorDetails(ex);
            Message = message;
            Success = false;
        }
    }
}
