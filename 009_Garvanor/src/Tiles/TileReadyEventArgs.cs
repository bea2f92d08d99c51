/*
 * Carries the tile whose load finished to AnyTileReady handlers.
 */
using System;

namespace Garvanor.Tiles
{

    public class TileReadyEventArgs : EventArgs
    {
	    public TrackTile Tile { get; protected internal set; }
	    public TileReadyEventArgs(TrackTile tile) { Tile = tile; }
    }
}
