/*
 * Marker hit whose identity is the pair of Id and MappingId, so one marker placed by several
 * mappings stays distinct in a set. Equality, ordering and hashing all use that pair.
 */
using System;
using Qualara.Db;

namespace NorveRel.Search
{
    /// <summary>
    /// Search Hit for a marker
    /// </summary>
    public class MarkerSearchHit : SearchHit, IEquatable<MarkerSearchHit>, IComparable<MarkerSearchHit>
    {
        public string Type { get; set; }

        public string Position { get; set; }

        public NumId? TrackId { get; set; }

        /// <summary>
        /// Gives an empty string rather than null when no track is set.
        /// </summary>
        public string TrackIdString => TrackId.HasValue ? TrackId.Value.ToString() : "";

        public string TrackName { get; set; }

        public string TrackType { get; set; }

        public NumId? MappingId { get; set; }

        public bool Equals(MarkerSearchHit other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // A hit with a mapping never equals one without a mapping, even when their Ids match.
            if (MappingId != null && other.MappingId == null) return false;
            if (MappingId == null && other.MappingId != null) return false;
            if (MappingId == null && other.MappingId == null) return Id.Equals(other.Id);
            return Id.Equals(other.Id) && MappingId.Equals(other.MappingId);
        }

        public int CompareTo(MarkerSearchHit other)
        {
            if (ReferenceEquals(null, other)) return 1;
            if (ReferenceEquals(this, other)) return 0;
            // Hits without a MappingId sort before hits with one. Among hits that have one,
            // MappingId decides first and Id breaks ties, so (Id 5, MappingId 2) sorts before (Id
            // 3, MappingId 7).
            if (MappingId != null && other.MappingId == null) return 1;
            if (MappingId == null && other.MappingId != null) return -1;
            // ReSharper disable once PossibleNullReferenceException
            if (MappingId == null && other.MappingId == null) return Id.CompareTo(other.Id);
            int cmp = MappingId.Value.CompareTo(other.MappingId.Value);
            return cmp == 0 ? Id.CompareTo(other.Id) : cmp;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply wrap on overflow instead of throwing. A null
                // MappingId adds zero, which matches Equals falling back to Id alone.
                return (Id.GetHashCode() * 397) ^ (MappingId != null ? MappingId.GetHashCode() : 0);
            }
        }
    }
}
