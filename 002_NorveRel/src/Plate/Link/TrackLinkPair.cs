using System;
using Qualara.Db;

namespace NorveRel.Plate.Link
{
    /// <summary>
    /// A track on a map: the map's id, the track's name and, where known, the accession of the
    /// map set. Identifiers are equal when map id and track name agree.
    /// </summary>
    public class TrackIdentifier : IEquatable<TrackIdentifier>
    {
        public NumId MapId { get; set; }
        public string TrackName { get; set; }
        public string MapSetAccession { get; set; }

        public bool Equals(TrackIdentifier other)
        {
            if (other is null) return false;
            return MapId.Equals(other.MapId) && string.Equals(TrackName, other.TrackName);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TrackIdentifier);
        }

        public override int GetHashCode()
        {
            return MapId.GetHashCode() * 397 ^ (TrackName?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return $"{MapId}:{TrackName}";
        }
    }

    /// <summary>
    /// Two tracks that may be linked. The order of the tracks is part of the pair's identity.
    /// </summary>
    public class TrackLinkPair : IEquatable<TrackLinkPair>
    {
        public TrackIdentifier Track1 { get; }
        public TrackIdentifier Track2 { get; }

        public TrackLinkPair(TrackIdentifier track1, TrackIdentifier track2)
        {
            Track1 = track1;
            Track2 = track2;
        }

        /// <summary>A plain pair of the same two tracks, without what a subclass adds.</summary>
        public TrackLinkPair Reduce()
        {
            return new TrackLinkPair(Track1, Track2);
        }

        public bool Equals(TrackLinkPair other)
        {
            if (other is null) return false;
            return Equals(Track1, other.Track1) && Equals(Track2, other.Track2);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TrackLinkPair);
        }

        public override int GetHashCode()
        {
            return (Track1?.GetHashCode() ?? 0) * 397 ^ (Track2?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return $"{Track1} x {Track2}";
        }
    }
}
