/*
 * Identifies a track by a valid numeric track id or, failing that, by a custom file id. Equals and
 * GetHashCode follow the same rule: a valid TrackId decides alone, otherwise CustomFileId is
 * compared. Two keys with the same valid id but different file ids are therefore equal and hash
 * alike.
 */
using System;
using Qualara.Db;

namespace Garvanor.Tracks {
    public class TrackKey {
        public NumId TrackId { get; private set; }
        public string CustomFileId { get; private set; }

        public TrackKey(NumId trackId, string customFileId) {
            TrackId = trackId;
            CustomFileId = customFileId;
        }

        public TrackKey(NumId trackId) : this(trackId, null) { }

        public TrackKey(string customFileId) : this(NumId.INVALID_ID, customFileId) { }

        /// <summary>
        /// The validity test uses this key's TrackId only; other must not be null.
        /// </summary>
        public bool Equals(TrackKey other) {
            if (TrackId.IsValid)
                return TrackId.Equals(other.TrackId);
            return Equals(CustomFileId, other.CustomFileId);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same type, so a subclass instance never equals a plain TrackKey.
            if (obj.GetType() != GetType()) return false;
            return obj is TrackKey && Equals((TrackKey) obj);
        }

        public override int GetHashCode() {
            if (TrackId.IsValid)
                return TrackId.GetHashCode();

            if (!string.IsNullOrEmpty(CustomFileId))
                return CustomFileId.GetHashCode();

            // Keys with neither a valid id nor a non-empty file id all hash to 0, which stays
            // consistent with Equals.
            return 0;
        }

        public override string ToString() {
            // Renders as [TrackId:"CustomFileId"], with empty quotes when there is no file id.
            return string.Format("[{0}:\"{1}\"]", TrackId, CustomFileId);
        }
    }
}
