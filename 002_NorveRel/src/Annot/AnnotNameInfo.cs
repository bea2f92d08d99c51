using Qualara.Db;

namespace NorveRel.Annot
{
    /// <summary>
    /// Represents one annotation. Used while constructing annotation groups.
    /// </summary>
    public class AnnotNameInfo
    {
        /// <summary>
        /// Identifier of the annotation this name belongs to.
        /// </summary>
        public NumId PrimaryAnnotId { get; set; }
        public string Name { get; set; }
    }
}
