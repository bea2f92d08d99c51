/*
 * Serializable statistics record for one cache key, holding optional hit and miss counts and
 * creation and expiration dates. Equality and hashing depend only on Key, so two records for the
 * same key compare equal even when their counts or dates differ.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace EvtaTo.Cache
{
    [DataContract]
    public class CacheKeyStats : IEquatable<CacheKeyStats>
    {
        /// <summary>
        /// IsRequired makes data-contract deserialization fail when the key member is absent.
        /// </summary>
        [Description("The cache key")]
        [DataMember(Order = 1, IsRequired = true)]
        public string Key { get; set; }

        [Description("The first time a hit or a miss was recorded for this key")]
        [DataMember(Order = 2, IsRequired = false)]
        public DateTime? CreationDate { get; set; }

        [Description("Number of hits from CreationDate to now, null if unknown")]
        [DataMember(Order = 3, IsRequired = false)]
        public int? HitCount { get; set; }

        [Description("Number of misses from CreationDate to now, null if unknown")]
        [DataMember(Order = 4, IsRequired = false)]
        public int? MissCount { get; set; }

        [Description("Expiration date for this key, if it has one")]
        [DataMember(Order = 5, IsRequired = false)]
        public DateTime? ExpirationDate { get; set; }

        public bool Equals(CacheKeyStats other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Ordinal, case-sensitive comparison; two records whose keys are both null are equal.
            return string.Equals(Key, other.Key);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type match is required, so a derived-type instance never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((CacheKeyStats)obj);
        }

        public override int GetHashCode()
        {
            // A null key hashes to 0, consistent with null keys comparing equal.
            return Key?.GetHashCode() ?? 0;
        }
    }
}
