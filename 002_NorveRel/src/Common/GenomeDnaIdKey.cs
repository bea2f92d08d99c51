/*
 * Makes a NumId usable as a data-store item key: equality and hash follow the id alone.
 */
using System;
using Qualara.DataStore;
using Qualara.Db;

namespace NorveRel.Common
{
    public struct GenomeDnaIdKey : IEquatable<GenomeDnaIdKey>, IItemKey
    {
        public readonly NumId GenomeDnaId;

        public GenomeDnaIdKey(NumId genomeDnaId)
        {
            GenomeDnaId = genomeDnaId;
        }

        public bool Equals(GenomeDnaIdKey other) => GenomeDnaId.Equals(other.GenomeDnaId);
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is GenomeDnaIdKey && Equals((GenomeDnaIdKey)obj);
        }

        public override int GetHashCode() => GenomeDnaId.GetHashCode();
        /// <summary>
        /// The key string is the id's text after a "g_" prefix.
        /// </summary>
        public string ToKeyString() => "g_" + GenomeDnaId.ToString();
    }
}
