/*
 * Identifies a tile in a table of SNP counts by genome DNA id, DNA library id and start and end
 * positions. Equality compares all four fields, and the string form joins them with colons.
 */
using System;
using System.Globalization;

using Qualara.Db;
using Qualara.DataStore;

namespace NorveRel.SnpModels
{
   /// <summary>
    /// Coordinates of a tile in a table with snp counts.
    /// </summary>
    public struct TileKey : IItemKey, IEquatable<TileKey>
    {
        public readonly NumId GenomeDnaId;
        public readonly NumId DnaLibraryId;
        /// <summary>
        /// The two ids are fixed after construction, but Pos and EndPos are writable fields.
        /// </summary>
        public int Pos;
        public int EndPos;

        public TileKey(NumId genomeDnaId, NumId dnaLibraryId, int pos, int endPos)
        {
            GenomeDnaId = genomeDnaId;
            DnaLibraryId = dnaLibraryId;
            Pos = pos;
            EndPos = endPos;
        }

        public bool Equals(TileKey other)
        {
            return GenomeDnaId.Equals(other.GenomeDnaId) && DnaLibraryId.Equals(other.DnaLibraryId) && Pos == other.Pos && EndPos == other.EndPos;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            // Only a boxed TileKey can compare equal; any other type returns false.
            return obj is TileKey && Equals((TileKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 397 and XORs in the next field, and unchecked lets
                // overflow wrap. With both id hashes 0, Pos 1 and EndPos 2, the result is 1*397 ^
                // 2 = 399.
                int hashCode = GenomeDnaId.GetHashCode();
                hashCode = (hashCode * 397) ^ DnaLibraryId.GetHashCode();
                hashCode = (hashCode * 397) ^ Pos;
                hashCode = (hashCode * 397) ^ EndPos;
                return hashCode;
            }
        }

        public string ToKeyString()
        {
            // Positions are formatted with the invariant culture, so the key text does not vary by
            // locale.
            return GenomeDnaId + ":" + DnaLibraryId + ":" + Pos.ToString(CultureInfo.InvariantCulture) + ":" + EndPos.ToString(CultureInfo.InvariantCulture);
        }

        public static bool operator ==(TileKey left, TileKey right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TileKey left, TileKey right)
        {
            return !left.Equals(right);
        }
    }
}
