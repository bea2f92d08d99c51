using Qualara.Db;

namespace NorveRel.Export
{
    /// <summary>
    /// Pairs a name from a feature list with its already resolved id, so the export can skip a
    /// second search.
    /// </summary>
    public struct ResolvedExportElement
    {
        /// <summary>
        /// Identifier name - must correspond to the name expected by track or table being exported (e.g. "hg18")
        /// </summary>
        public string Name { get;  }

        /// <summary>
        /// Database Id of track or table this export is targeting
        /// </summary>
        public CompositeExportRowKey Id { get; }

        public ResolvedExportElement(string name, CompositeExportRowKey id)
        {
            Name = name;
            Id = id;
        }
    }
}
