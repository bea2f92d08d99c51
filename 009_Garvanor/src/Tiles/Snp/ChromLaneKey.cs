using System;
using Qualara.Db;

namespace Garvanor.Tiles.Snp
{
    /// <summary>
    /// Names one lane of one chromosome: the key under which a lane's distance is collected.
    /// </summary>
    public struct ChromLaneKey : IEquatable<ChromLaneKey>
    {
        public readonly NumId GenomeDnaId;
        public readonly NumId LaneId;

        public ChromLaneKey(NumId genomeDnaId, NumId laneId)
        {
            GenomeDnaId = genomeDnaId;
            LaneId = laneId;
        }

        public bool Equals(ChromLaneKey other)
        {
            return GenomeDnaId.Equals(other.GenomeDnaId) && LaneId.Equals(other.LaneId);
        }

        public override bool Equals(object obj)
        {
            return obj is ChromLaneKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            return GenomeDnaId.GetHashCode() * 397 ^ LaneId.GetHashCode();
        }
    }
}
