/*
 * Metadata search on top of ISearchDao. It loads organism qualifiers, marker-search setup, QTL map
 * options and a map set's annotation qualifiers. It finds maps by an id or by name and accession
 * fields, and it returns the Interval for a gDNA id.
 */
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Common;
using NorveRel.Common;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.QtlModels;
using NorveRel.Tree;

namespace NorveRel.Search
{
    /// <summary>
    /// This interface describes the operations of the metadata search dao
    /// /// </summary>
    public interface ISearchMetadataDao : ISearchDao, IDao
    {
        IList<OrganismQualifiersInfo> LoadOrganismQualifiers();
        MarkerSearchInitResult LoadMarkerSearch();
        /// <summary>
        /// searchBy chooses which SearchTopic the id is matched against, for example ID or GDNA_ID.
        /// </summary>
        List<MapGridViewItem> SearchMapsById(NumId id, SearchTopic searchBy);
        /// <summary>
        /// mapSetId is nullable, so the map-set criterion can be left out; exactMatch is passed
        /// with the name fields.
        /// </summary>
        List<MapGridViewItem> SearchMaps(string mapSetName,
                                         string mapSetAccession,
                                         string mapName,
                                         NumId? mapSetId,
                                         bool exactMatch);
        Interval GetGdnaInterval(NumId gdnaId);
        IList<QtlMapInfo> GetQtlMapOptions();
        QualifiersInfo LoadMapSetAnnotQualifiers(NumId mapSetId);
    }
}
