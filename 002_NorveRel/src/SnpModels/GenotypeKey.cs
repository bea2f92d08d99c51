/*
 * Pairs an Origin with a lane id into a value-type key that compares by both parts, so it can
 * index dictionaries, and renders itself as a string key for storage.
 */
using System;
using NorveRel.CommonModels;
using Qualara.Db;
using Qualara.DataStore;

namespace NorveRel.SnpModels
{
    public struct GenotypeKey : IEquatable<GenotypeKey>, IItemKey
    {
        public Origin Origin { get; }
        public NumId LaneId { get; }
    
        public GenotypeKey(Origin origin, NumId laneId)
        {
            Origin = origin;
            LaneId = laneId;
        }

        public bool Equals(GenotypeKey other)
        {
            return Equals(Origin, other.Origin) && LaneId.Equals(other.LaneId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is GenotypeKey && Equals((GenotypeKey) obj);
        }

        public override int GetHashCode()
        {
            // A null Origin hashes as 0; unchecked lets the multiply by 397 wrap instead of
            // throwing.
            unchecked
            {
                return ((Origin != null ? Origin.GetHashCode() : 0) * 397) ^ LaneId.GetHashCode();
            }
        }

        public string ToKeyString()
        {
            // With a null Origin the result is just an underscore followed by the lane id.
            return $"{Origin?.OriginKey.ToString()}_{LaneId}";
        }
    }
}
