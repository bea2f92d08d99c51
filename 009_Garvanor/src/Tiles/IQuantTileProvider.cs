/*
 * Tile provider that also exposes a comparer for double values.
 */
using System.Collections.Generic;

namespace Garvanor.Tiles
{
    public interface IQuantTileProvider : ITileProvider
    {
        IComparer<double> ValueComparer { get; }
    }
}
