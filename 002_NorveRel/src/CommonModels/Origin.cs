/*
 * Origin pairs a name with a NumId key and compares by value over both, so separately built
 * instances with the same name and key are equal, hash alike and match under == and !=. A shared
 * "DB" instance keyed by long.MinValue marks the database, and IsDatabase also accepts null.
 */
using System;
using System.ComponentModel;
using System.IO;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.CommonModels
{
    [Serializable]
    public class Origin : IEquatable<Origin>
    {
        /// <summary>
        /// Matched by value, so any Origin named "DB" with key long.MinValue counts as the
        /// database.
        /// </summary>
        public static readonly Origin DB_ORIGIN = new Origin("DB", new NumId(long.MinValue));

        [Browsable(false)]
        public NumId OriginKey { get; set; }
        [Browsable(false)]
        public string OriginName { get; set; }

        [Browsable(false)]
        [UsedImplicitly]
        public string OriginFileName => OriginName == null ? null : Path.GetFileName(OriginName);

        public Origin(string originName, NumId originKey) : this()
        {
            OriginKey = originKey;
            OriginName = originName;
        }

        public Origin()
        {
        }

        public bool Equals(Origin other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return OriginKey.Equals(other.OriginKey) && string.Equals(OriginName, other.OriginName);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact type match means a subclass instance never equals a base Origin through this
            // overload.
            if (obj.GetType() != GetType())
                return false;
            return Equals((Origin) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null name contributes 0 to the hash.
                return (OriginKey.GetHashCode() * 397) ^ (OriginName != null ? OriginName.GetHashCode() : 0);
            }
        }

        public static bool operator ==(Origin left, Origin right)
        {
            // Static object.Equals handles nulls before reaching the override, so two nulls are
            // equal.
            return Equals(left, right);
        }

        public static bool operator !=(Origin left, Origin right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return $"[{OriginName}.{OriginKey}]";
        }

        public static bool IsDatabase(Origin o)
        {
            // A missing origin is treated as the database.
            return o == null || o == DB_ORIGIN;
        }
    }
}
