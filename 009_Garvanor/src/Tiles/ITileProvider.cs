/*
 * Tile source for nucleotide ranges. PrepareAsync returns an opaque result, and UpdatePreparedData
 * takes that result back with its range; IsPrepared checks a range. Tiles can be counted, fetched,
 * discarded as a group or at one nucleotide, and cleared, and AnyTileReady signals readiness. The
 * generic form redeclares GetTiles with a typed result that hides the base one, and overloads
 * DiscardTiles for TrackTile subtypes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Qualara.Common;

namespace Garvanor.Tiles
{
    public interface ITileProvider
    {
        bool IsPrepared(Interval nucRange);
        object PrepareAsync(Interval nucRange);
        void UpdatePreparedData(Interval nucRange, object result);
        int CountTiles(Interval nucRange);
        int TileSize { get; }
        IEnumerable GetTiles(Interval nucRange);
        void DiscardTiles(IEnumerable tiles);
        void DiscardTileAt(int nuc);
        ITileViewPort CreateViewPort(Interval nucRange = null);
        void Clear();

        event EventHandler<TileReadyEventArgs> AnyTileReady;
    }

    public interface ITileProvider<T> : ITileProvider
        where T : TrackTile
    {
        IEnumerable<T> GetTiles(Interval nucRange);
        void DiscardTiles(IEnumerable<T> tiles);
    }
}
