/*
 * Holds the event-argument types that plates raise: track visibility changes, screen-rectangle
 * moves, dirty-rectangle repaints and highlighted-track switches. Each type stores its values once
 * in its constructor; only TrackVisibilityInfo keeps settable properties next to its fixed node
 * id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Db;

namespace Garvanor.Elements.TrackPanels
{
    /// <summary>
    /// Has event arguments being used by the plates.
    /// </summary>
    public class TrackStateChangedEventArgs : EventArgs
    {
        public readonly ICollection<TrackVisibilityInfo> ChangedTracks;

        /// <summary>
        /// FirstOrDefault yields null when the collection is empty; a null ChangedTracks makes it
        /// throw instead.
        /// </summary>
        public TrackVisibilityInfo FirstChangedTrack => this.ChangedTracks.FirstOrDefault();

        public TrackStateChangedEventArgs(ICollection<TrackVisibilityInfo> changedTracks)
        {
            this.ChangedTracks = changedTracks;
        }
    }

    public class TrackVisibilityInfo
    {
        /// <summary>
        /// Nullable, so a visibility entry can describe a node that has no track id.
        /// </summary>
        public NumId? TrackId { get; set; }

        public string TrackName { get; set; }

        /// <summary>
        /// Fixed at construction; the track id, name and new visibility can still be filled in
        /// afterwards.
        /// </summary>
        public readonly NumId NodeId;

        public bool NewVisibility { get; set; }

        public TrackVisibilityInfo(NumId nodeId)
        {
            this.NodeId = nodeId;
        }
    }

    public class ScreenRectChangedEventArgs : EventArgs
    {
        public readonly Rectangle OldScreenRect;

        public readonly Rectangle NewScreenRect;

        public ScreenRectChangedEventArgs(Rectangle oldScreenRect, Rectangle newScreenRect)
        {
            this.OldScreenRect = oldScreenRect;
            this.NewScreenRect = newScreenRect;
        }
    }

    public class DirtyRectangleChangedEventArgs : EventArgs
    {
        public readonly Rectangle DirtyRectangle;

        public DirtyRectangleChangedEventArgs(Rectangle rect)
        {
            this.DirtyRectangle = rect;
        }
    }

    public class HighlightedTrackChangedEventArgs : EventArgs
    {
        public readonly ITrackPanelNode OldHighlightedTrack;
        public readonly ITrackPanelNode NewHighlightedTrack;

        public HighlightedTrackChangedEventArgs ( ITrackPanelNode oldNode, ITrackPanelNode newNode )
        {
            OldHighlightedTrack = oldNode;
            NewHighlightedTrack = newNode;
        }
    }
}
