using System;
using System.Collections.Generic;
using System.Drawing;

namespace Qualara.GUI
{
    /// <summary>
    /// The pens and brushes of a colour list, by colour index, also in fainter alpha levels.
    /// </summary>
    public interface IColorAssets : IDisposable
    {
        int Count { get; }
        Brush GetBrush(int colorIndex);
        Brush GetBrush(int colorIndex, double alphaRatio);
        Pen GetPen(int colorIndex);
        Pen GetPen(int colorIndex, double alphaRatio);
        IList<Brush> GetAlphaBrushes(int colorIndex);
        IList<Pen> GetAlphaPens(int colorIndex);
        int GetColorIndex(int colorIndex);
    }

    /// <summary>
    /// Raised when points are chosen with the lasso.
    /// </summary>
    public delegate void PointsSelectedHandler(object sender, EventArgs e);

    /// <summary>
    /// Raised about one point of a 3D plot.
    /// </summary>
    public delegate void Point3DHandler(object sender, Point3D point);
}
