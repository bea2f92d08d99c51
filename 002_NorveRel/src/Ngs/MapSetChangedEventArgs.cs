using System;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Ngs
{
    /// <summary>
    /// EventArgs for events that inform the receiver of a MapSet change.
    /// Specifically implemented for MapSetExt.OriginatingControl and
    /// MapSetExt.MapSetChanged/MapSetChanging, so that the receiver knows the
    /// Origin of the change.
    /// </summary>
    public class MapSetChangedEventArgs : EventArgs
    {
        /// <summary> The MapSetId changed from.</summary>
        public readonly NumId OldMapSetId;

        /// <summary>The MapSetId changed to.</summary>
        public readonly NumId NewMapSetId;

        /// <summary>The Origin of the change.</summary>
        public readonly Origin Origin;

        /// <summary>
        /// For use with canceling events.
        /// When true, the change will not happen under MapSetChanging events.
        /// Must be set by code that subscribes to MapSetChanging.
        /// No effect on MapSetChanged.
        /// </summary>
        public readonly bool Success;
        /// <summary>
        /// True only when old and new ids differ, as judged by the inequality operator of NumId.
        /// </summary>
        public bool AnyChange
        {
            get { return OldMapSetId != NewMapSetId; }
        }

        /// <summary>
        /// The readonly Success is fixed here, so a subscriber can only read the value given at
        /// construction.
        /// </summary>
        public MapSetChangedEventArgs(NumId oldMapSetId, NumId newMapSetId, Origin origin, bool success)
        {
            OldMapSetId = oldMapSetId;
            NewMapSetId = newMapSetId;
            Origin = origin;
            Success = success;
        }

        /// <summary>
        /// This route is for when there is no change.
        /// </summary>
        public static MapSetChangedEventArgs NoChange(NumId newMapSetId)
        {
            // Old and new ids are the same, so AnyChange is false; the origin is null, so
            // receivers must allow for no origin.
            return new MapSetChangedEventArgs(newMapSetId, newMapSetId, null, true);
        }
    }
}
