/*
 * Identifying fields a qualifier document takes from its parent item: unique id, item type, map
 * set, organism, map type and track. ItemType is a plain int here, not a SolrItemType.
 */
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.Search.SolrSearch
{
    public interface ISolrQualifierParent
    {
        string UniqueId { get; }

        int ItemType { get; }

        string MapSetId { get; }

        string OrganismId { get; }

        MapType MapType { get; }

        string TrackName { get; }

        string TrackId { get; }
    }
}
