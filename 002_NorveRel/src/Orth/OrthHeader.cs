/*
 * Value type naming a from side and a to side, each by map set accession, map accession and track
 * name, with field-wise equality and hashing so it can be used as a hash key.
 */
using System;

namespace NorveRel.Orth
{
    public struct OrthHeader : IEquatable<OrthHeader>
    {
        public string MapSetAccessionFrom { get; set; }

        public string MapAccessionFrom { get; set; }

        public string TrackNameFrom { get; set; }

        public string MapSetAccessionTo { get; set; }
        public string MapAccessionTo { get; set; }
        public string TrackNameTo { get; set; }

        /// <summary>
        /// Ordinal, case-sensitive comparison of all six strings; two nulls match, so
        /// default(OrthHeader) values are equal. Direction matters: swapping the From and To values
        /// gives a different header.
        /// </summary>
        public bool Equals(OrthHeader other)
        {
            return string.Equals(MapSetAccessionFrom, other.MapSetAccessionFrom) &&
                   string.Equals(MapAccessionFrom, other.MapAccessionFrom) &&
                   string.Equals(TrackNameFrom, other.TrackNameFrom) &&
                   string.Equals(MapSetAccessionTo, other.MapSetAccessionTo) &&
                   string.Equals(MapAccessionTo, other.MapAccessionTo) &&
                   string.Equals(TrackNameTo, other.TrackNameTo);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is OrthHeader && Equals((OrthHeader)obj);
        }

        /// <summary>
        /// Folds the six fields in declaration order with multiply-by-397 and XOR, a null field
        /// contributing 0; unchecked lets the multiplication wrap instead of throwing in a checked
        /// build.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = MapSetAccessionFrom != null ? MapSetAccessionFrom.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (MapAccessionFrom != null ? MapAccessionFrom.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (TrackNameFrom != null ? TrackNameFrom.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MapSetAccessionTo != null ? MapSetAccessionTo.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MapAccessionTo != null ? MapAccessionTo.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (TrackNameTo != null ? TrackNameTo.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
