/*
 * Value type holding one link between two feature ids, with equality and hashing that ignore which
 * side each id sits on.
 */
using System;
using Qualara.Db;

namespace NorveRel.Orth
{
    /// <summary>
    /// Stores the relationship between two features
    /// </summary>
    public struct RelatedFeaturePair : IEquatable<RelatedFeaturePair>
    {
        public readonly NumId FromFeatureId;
        public readonly NumId ToFeatureId;
        
        public RelatedFeaturePair(NumId fromFeatureId, NumId toFeatureId)
        {
            this.FromFeatureId = fromFeatureId;
            this.ToFeatureId = toFeatureId;
        }
        
        #region Debug ehaviours
        
        /// <summary>
        /// Pairs are equal in either orientation, so (1, 2) equals (2, 1).
        /// </summary>
        public bool Equals(RelatedFeaturePair other)
        {
            return (FromFeatureId.Equals(other.FromFeatureId) && ToFeatureId.Equals(other.ToFeatureId)) ||
                   (FromFeatureId.Equals(other.ToFeatureId) && ToFeatureId.Equals(other.FromFeatureId));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is RelatedFeaturePair && Equals((RelatedFeaturePair) obj);
        }

        /// <summary>
        /// Swapped pairs such as (1, 2) and (2, 1) get the same hash, as Equals requires; a pair
        /// whose two ids are equal always hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // Symmetrical, so XOR.
                return FromFeatureId.GetHashCode() ^ ToFeatureId.GetHashCode();
            }
        }
        
        public override string ToString()
        {
            return $"{FromFeatureId} x {ToFeatureId}";
        }
        #endregion
    }
}
