/*
 * Plain value type grouping a parent id, a name and a collection of string values.
 */
using System.Collections.Generic;
using Qualara.Db;

namespace NorveRel.Search.SolrSearch {
    public struct SimpleSolrQualifier {
        public NumId ParentId { get; set; }
        public string Name { get; set; }
        public ICollection<string> Values { get; set; }
    }
}
