/*
 * Defines two keys for track connections: VarietyLinePair pairs a source and a target
 * VarietyLineKey and turns itself into a string key, while OrthSetKey records a directed
 * connection between tracks of two map sets by map set id, track name and track id. Both compare
 * by field values rather than by reference, and their hash codes fold field hashes together with a
 * multiplier of 397, so either can serve as a dictionary or set key.
 */
using JetBrains.Annotations;
using Qualara.Db;
using Qualara.DataStore;
using System;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;

namespace NorveRel.Orth
{
    /// <summary>
    /// A group of connections from any number of varieties onto some other set of varieties
    /// eg, all the variety orth records of a given type that go onto a given set of tracks.
    /// </summary>
    public class VarietyLinePair : IEquatable<VarietyLinePair>, IItemKey
    {
        [NotNull] public VarietyLineKey FromLine { get; set; }
        [NotNull] public VarietyLineKey ToLine { get; set; }


        /// <summary>
        /// Leaves FromLine and ToLine null, so both must be assigned before Equals or GetHashCode
        /// is called, or those calls will throw.
        /// </summary>
        public VarietyLinePair()
        {
        }

        public VarietyLinePair(VarietyLineKey fromLine, VarietyLineKey toLine)
        {
            FromLine = fromLine;
            ToLine = toLine;
        }

        public bool Equals(VarietyLinePair other)
        {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Direction counts: a pair with its two lines swapped is a different key.
            return FromLine.Equals(other.FromLine) && ToLine.Equals(other.ToLine);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // An exact type check, so an instance of a derived type never equals an instance of
            // this type.
            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((VarietyLinePair) obj);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR, giving (From * 397) ^ To, so swapping the two lines
            // usually changes the hash.
            return FromLine.GetHashCode() * 397 ^ ToLine.GetHashCode();
        }

        public string ToKeyString()
        {
            // The key is "vl.conn:" followed by the two lines' ToString output joined by "x".
            return $"vl.conn:{FromLine}x{ToLine}";
        }

        public override string ToString()
        {
            return ToKeyString();
        }

        public VarietyLinePair ApplyTrackType(TrackType defaultType, DistanceUnitTypes defaultDistanceUnit)
        {
            // Returns a new pair with the same defaults applied to both sides and leaves this one
            // unchanged.
            return new VarietyLinePair(FromLine.ApplyTrackType(defaultType, defaultDistanceUnit), ToLine.ApplyTrackType(defaultType, defaultDistanceUnit));
        }
    }

    /// <summary>
    /// A key that represents a track connection deduced between two mapsets.
    /// This is (presently) a one way direction and the order is important.
    /// </summary>
    public class OrthSetKey : ICloneable, IEquatable<OrthSetKey>
    {
        public readonly NumId FromMapSetId;
        public readonly string FromTrackName;
        public readonly NumId FromTrackId;
        public readonly NumId ToMapSetId;
        public readonly string ToTrackName;
        public readonly NumId ToTrackId;


        public OrthSetKey(NumId fromMapSetId, [NotNull] string fromTrackName, NumId fromTrackId, NumId toMapSetId, [NotNull] string toTrackName, NumId toTrackId)
        {
            FromMapSetId = fromMapSetId;
            FromTrackName = fromTrackName;
            FromTrackId = fromTrackId;
            ToMapSetId = toMapSetId;
            ToTrackName = toTrackName;
            ToTrackId = toTrackId;
        }

        public object Clone()
        {
            // A shallow field-by-field copy, and because every field is readonly the clone always
            // equals the original.
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return $"orthkey,from:{FromMapSetId}:{FromTrackName}:{FromTrackId},to:{ToMapSetId}:{ToTrackName}:{ToTrackId}";
        }

        public bool Equals(OrthSetKey other)
        {
            if (other == null) {
                return false;
            }

            // Names use ordinal, case-sensitive comparison, and a null name matches only another
            // null.
            if (FromMapSetId.Equals(other.FromMapSetId) && string.Equals(FromTrackName, other.FromTrackName) && FromTrackId.Equals(other.FromTrackId) && ToMapSetId.Equals(other.ToMapSetId) && string.Equals(ToTrackName, other.ToTrackName) && ToTrackId.Equals(other.ToTrackId)) {
                return true;
            }
            else {
                return false;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((OrthSetKey) obj);
        }

        public override int GetHashCode()
        {
            // Null names hash as 0, which matches Equals treating two nulls as equal.
            return ((((FromMapSetId.GetHashCode() * 397 ^ (FromTrackName != null ? FromTrackName.GetHashCode() : 0)) * 397 ^ FromTrackId.GetHashCode()) * 397 ^ ToMapSetId.GetHashCode()) * 397 ^ (ToTrackName != null ? ToTrackName.GetHashCode() : 0)) * 397 ^ ToTrackId.GetHashCode();
        }
    }
}
