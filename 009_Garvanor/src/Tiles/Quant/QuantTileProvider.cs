/*
 * Base for tile providers of quantitative tracks, holding the comparer for lane values; when no
 * comparer is given, plain numeric order from Comparer<double>.Default is used.
 */
using NorveRel.QuantModels;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Qualara.Common;
using Qualara.Db;
using NorveRel.SnpModels;
using Qualara.Threading;

namespace Garvanor.Tiles.Quant
{
    public abstract class
        QuantTileProvider<T> : GarvanorTileProvider<T>, IQuantTileProvider where T : TrackTile
    {
        public IComparer<double> ValueComparer { get; protected internal set; }

        protected QuantTileProvider(int tileSize, IComparer<double> valueComparer = null)
            : base(tileSize)
        {
            ValueComparer = valueComparer ?? Comparer<double>.Default;
        }
    }
}
