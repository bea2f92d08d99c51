/*
 * Extends the plate load arguments with a required track, exposes the track's numeric id, and
 * folds the track into equality and hashing on top of the stage and plate.
 */
using System;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Plate;
using JetBrains.Annotations;
using Garvanor.Elements;
using Garvanor.Elements.Tracks;
namespace Garvanor.Controls.Stage
{
    internal class LoadTrackArgs : LoadPlateArgs, IEquatable<LoadTrackArgs>
    {
        [NotNull]
        public readonly Track Track;

        public NumId TrackId
        {
            get
            {
                // Returns INVALID_ID when the track has no model or the model's TrackId has no
                // value, so callers get a sentinel rather than an exception.
                if (Track.Model != null)
                    if (Track.Model.TrackId.HasValue)
                        return Track.Model.TrackId.Value;

                return NumId.INVALID_ID;
            }
        }
        public LoadTrackArgs([NotNull] MapStage mapStage, [NotNull] Plate plate, [NotNull] Track track)
            : base(mapStage, plate)
        {
            if (track is null) throw new ArgumentNullException(nameof(track));
            Track = track;
        }
        public bool Equals(LoadTrackArgs other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // base.Equals resolves to the typed LoadPlateArgs overload, which compares stage and
            // plate; the static object.Equals then compares the tracks through Track's own Equals.
            return base.Equals(other) && Equals(Track, other.Track);
        }
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals((LoadTrackArgs)obj);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Chains the base hash the same way, giving (base hash * 397) ^ track hash, so
                // equal arguments produce equal hashes.
                return base.GetHashCode() * 397 ^ Track.GetHashCode();
            }
        }
    }
}
