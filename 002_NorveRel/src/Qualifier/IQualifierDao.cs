using Qualara.Db;
using System.Collections.Generic;
using NorveRel.Common;
using NorveRel.CommonModels;

namespace NorveRel.Qualifier
{
    /// <summary>
    /// Reads qualifier metadata for maps and organisms.
    /// </summary>
    public interface IQualifierDao: IDao
    {
        /// <summary>
        /// Loads all organism data for the config. Includes all the organism id and names from both the map sets and measurement sets.
        /// </summary>
        IList<OrganismConfigRow> LoadOrganismConfig();

        /// <summary>
        /// Gets the qualifiers for a specific map.
        /// </summary>
        IList<QualifierContent> GetMapQualifiers(NumId mapId);

        /// <summary>
        /// Loads qualifier names and qq plot filter criteria
        /// </summary>
        QualifierTabConfig LoadQualifierTabsInfo();

        /// <summary>
        /// Collates the data for available qualifiers.
        /// </summary>
        /// <param name="filterType">(Optional) Item type to filter for.</param>
        IDictionary<string, QualifierInfo> GetQualifierInfos(IList<string> qualNames, QualifierTables? filterType);

    }
}
