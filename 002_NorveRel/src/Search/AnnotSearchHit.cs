/*
 * Annotation hit whose identity rests on Id alone: equality, ordering and hashing all use it, so a
 * hash set or sorted set keeps one hit per Id.
 */
using System;
using Qualara.Db;

namespace NorveRel.Search
{
    public class AnnotSearchHit : SearchHit, IEquatable<AnnotSearchHit>, IComparable<AnnotSearchHit>
    {
        public AnnotSearchHit()
        {
            // Defaults to base pairs, so SearchHit.ToDisplayCoords adds one to Start and End
            // unless a caller sets another unit.
            DistanceUnit = "bp";
        }

        public string Method { get; set; }

        public string QualifierName { get; set; }

        public string QualifierValue { get; set; }

        public NumId? TrackId { get; set; }

        [System.ComponentModel.Browsable(false)]
        public NumId? OrganismId { get; set; }

        public bool Equals(AnnotSearchHit other)
        {
            if (ReferenceEquals(null, other)) return false;
            return ReferenceEquals(this, other) || Id.Equals(other.Id);
        }

        public int CompareTo(AnnotSearchHit other)
        {
            return Id.CompareTo(other.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
