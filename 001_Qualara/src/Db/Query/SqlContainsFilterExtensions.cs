using System.Collections.Generic;

namespace Qualara.Db.Query
{
    public static class SqlContainsFilterExtensions
    {
        /// <summary>
        /// Adds the <paramref name="keywords"/> given to the keyword scorer in this search object.
        /// </summary>
        public static void AddKeywords(this ISqlContainsFilter containsFilter, IEnumerable<string> keywords)
        {
            // Keywords are added one at a time in order, so each goes through the filter's own
            // AddKeyword rule.
            foreach (var keyword in keywords)
                containsFilter.AddKeyword(keyword);
        }
    }
}
