using System.Collections.Generic;
using System.Linq;

namespace Qualara.Db.Query
{
    public class LikeSqlContainsFilter : ISqlContainsFilter
    {
        private readonly IList<string> filteredKeywords;
        public IList<string> FilteredKeywords
        {
            // Returns a copy, so callers cannot change the stored keywords.
            get { return filteredKeywords.ToList(); }
        }

        /// <summary>
        /// Create a Sql filter that creates a text-filter for use with a like clause.
        /// </summary>
        public LikeSqlContainsFilter()
        {
            filteredKeywords = new List<string>();
        }

        /// <summary>
        /// Add the keyword given, unchanged, to the list of keywords used to filter text.
        /// </summary>
        /// <param name="keyWord">The keyword to use when filtering text.</param>
        public void AddKeyword(string keyWord)
        {
            // No escaping here, unlike the CONTAINS builder; duplicates and nulls are kept as
            // given.
            filteredKeywords.Add(keyWord);
        }

    }
}
