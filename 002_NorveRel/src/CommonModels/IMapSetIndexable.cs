/*
 * Exposes the map set id and map id that locate a map.
 */
using Qualara.Db;

namespace NorveRel.CommonModels {
    public interface IMapSetIndexable {
        NumId MapSetId { get; }
        NumId MapId { get; }
    }
}
