/*
 * Collects keywords for a text-containment filter and lists them.
 */
using System.Collections.Generic;

namespace Qualara.Db.Query
{
    public interface ISqlContainsFilter
    {
        IList<string> FilteredKeywords { get; }
        void AddKeyword(string keyWord);
    }
}
