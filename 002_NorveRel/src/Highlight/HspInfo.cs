/*
 * Identifies a highlighted BLAST HSP by its NumId alone; GlobalId is that same id. Equality and
 * hashing follow only it, so entries with equal ids merge in hash-based collections.
 */
using System;
using Qualara.Db;

namespace NorveRel.Highlight
{
    /// <summary>
    /// Highlight entry for a BLAST HSP; its identity is HspId only.
    /// </summary>
    public class HspInfo : IItemHighlight, IEquatable<HspInfo>
    {
        public NumId HspId { get; set; }

        public HspInfo()
        {
        }

        public HspInfo(NumId hspId)
        {
            HspId = hspId;
        }

        public NumId GlobalId => HspId;

        public bool Equals(HspInfo other)
        {
            return other != null && other.HspId.Equals(HspId);
        }

        public override bool Equals(object obj)
        {
            // Checks the exact runtime type, so a subclass instance is never equal to an HspInfo
            // through this overload.
            return obj != null && obj.GetType() == typeof(HspInfo) && Equals((HspInfo)obj);
        }

        public override int GetHashCode()
        {
            return HspId.GetHashCode();
        }
    }
}
