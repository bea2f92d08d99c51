/*
 * Delegate that signals a track is ready, with the sender typed as Track.
 */
using System;

namespace Garvanor.Elements.Tracks
{
    public delegate void TrackReadyHandler(Track sender, EventArgs e);
}
