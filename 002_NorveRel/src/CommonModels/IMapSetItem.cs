using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.CommonModels {
    /// <summary>
    /// Every member is read-only.
    /// </summary>
    public interface IMapSetItem {
        /// <summary>
        /// Uniquely identifies the map set in Crs framework.
        /// </summary>
        NumId MapSetId { get; }

        /// <summary>
        /// Accession is a string, separate from the numeric MapSetId.
        /// </summary>
        string Accession { get; }

        /// <summary>
        /// Organism names are not necessarily unique within database, but they are unique within any given datafile.
        /// </summary>
        string OrganismName { get; }

        /// <summary>
        /// MapTypeValue is read-only.
        /// </summary>
        MapType MapTypeValue { get; }
    }
}
