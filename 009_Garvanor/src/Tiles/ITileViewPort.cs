/*
 * Disposable view over tiles with a settable nucleotide range. RetainTilesAroundNuc takes a
 * position, a diameter and a sequence range, and returns an Interval.
 */
using System;
using Qualara.Common;

namespace Garvanor.Tiles
{
    public interface ITileViewPort : IDisposable
    {
        Interval NucRange { get; set; }
        Interval RetainTilesAroundNuc(int nucPosition, int diameterNucs, Interval seqRange);
    }
}
