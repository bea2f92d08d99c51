using System.Collections.Generic;
using Qualara.Db;

namespace NorveRel.Search
{
    /// <summary>
    /// Marker Search Query
    /// </summary>
    public class MarkerSearchQuery : SearchQuery
    {
        /// <summary>
        /// List of organism IDs
        /// </summary>
        public IList<NumId> Organisms { get; set; }

        /// <summary>
        /// List of marker types
        /// </summary>
        public IList<string> MarkerTypes { get; set; }

        /// <summary>
        /// Also search Qualifier table
        /// </summary>
        public bool SearchQualifiers { get; set; }

        public MarkerSearchQuery()
        {
            // Every marker query is created with the MARKER subject, so callers do not need to set
            // it.
            Subject = SearchSubject.MARKER;
        }
    }
}
