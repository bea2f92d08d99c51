/*
 * Exposes a lane's id together with its origin.
 */
using Qualara.Db;

namespace NorveRel.CommonModels {
    public interface ILaneWithOrigin {
        NumId LaneId { get; }
        Origin Origin { get; }
    }
}
