/*
 * Plots bars built from rectangles with integer or double positions, limiting the work to a dirty
 * pixel region.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Qualara.Common.Axis
{
    /// <summary>
    /// A bar given by start, span and size as integers.
    /// </summary>
    public interface IBar
    {
        int Start { get; }
        int Span { get; }
        int Size { get; }
    }

    /// <summary>
    /// Has one GetBars overload for integer nucleotide rectangles and one for double-positioned
    /// rectangles.
    /// </summary>
    public interface IBarPlot : IPlot
    {
        IEnumerable<IBar> GetBars(IEnumerable<IQuantRectangle> data, Interval dirtyRegionPix);
        IEnumerable<IBar> GetBars(IEnumerable<IQuantRectangleD> data, Interval dirtyRegionPix);
    }
}
