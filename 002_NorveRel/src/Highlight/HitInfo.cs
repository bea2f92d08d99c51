/*
 * Identifies a highlighted BLAST hit by its NumId alone and returns that id as GlobalId. Equals
 * and GetHashCode use only that id, so two entries with equal ids count as one in sets and
 * dictionaries.
 */
using System;
using Qualara.Db;

namespace NorveRel.Highlight
{
    /// <summary>
    /// Highlight entry for a BLAST hit; its identity is HitId only.
    /// </summary>
    public class HitInfo : IItemHighlight, IEquatable<HitInfo>
    {
        public NumId HitId { get; set; }

        public HitInfo()
        {
        }

        public HitInfo(NumId hitId)
        {
            HitId = hitId;
        }

        public NumId GlobalId => HitId;

        public bool Equals(HitInfo other)
        {
            return other != null && other.HitId.Equals(HitId);
        }

        public override bool Equals(object obj)
        {
            // Compares by exact runtime type, so an instance of a class derived from HitInfo never
            // equals a HitInfo here.
            return obj != null && obj.GetType() == typeof(HitInfo) && Equals((HitInfo)obj);
        }

        public override int GetHashCode()
        {
            return HitId.GetHashCode();
        }
    }
}
