/*
 * Holds qualifier tab settings: tab entries keyed by NumId plus a list of tab mappings.
 */
using System.Collections.Generic;

using Qualara.Db;

namespace NorveRel.Qualifier
{
    public class QualifierTabConfig
    {
        public IDictionary<NumId, QualifierTabInfo> Tabs { get; set; }
        public IList<QualifierTabMapping> TabMappings { get; set; }
    }
}
