using System;
using System.Collections.Generic;
using System.Drawing;

namespace TorleNex.GraphicsDX
{
    /// <summary>
    /// Chooses hardware Direct2D drawing or classic GDI drawing.
    /// </summary>
    public enum GraphicsDXMode
    {
        Direct2D,
        GDI
    }

    /// <summary>
    /// Factory for color assets, which use a list of colors.
    /// </summary>
    public interface IColorListDX
    {
        /// <summary>
        /// List of base colors.
        /// </summary>
        IList<Color> Colors { get; }

        /// <summary>
        /// Number of base colors.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Color to be used when accessing wrong indexes.
        /// </summary>
        Color DefaultColor { get; }

        /// <summary>
        /// Number of alpha shades.
        /// </summary>
        int AlphaLevels { get; }

        /// <summary>
        /// Limit intensity of transparency.
        /// </summary>
        int MinAlpha { get; }

        /// <summary>
        /// The assets returned are disposable and belong to the caller.
        /// </summary>
        IColorAssetsDX GetColorAssets(GraphicsDX g);
    }

    public interface IColorAssetsDX : IDisposable
    {
        int Count { get; }

        IBrushDX GetBrush(int colorIndex);

        IBrushDX GetBrush(int colorIndex, double alphaRatio);

        IPenDX GetPen(int colorIndex);

        IList<IPenDX> GetAlphaPens(int colorIndex);

        IList<IBrushDX> GetAlphaBrushes(int colorIndex);

        /// <summary>
        /// Maps a requested index onto the valid color range of the palette.
        /// </summary>
        int ResolveColorIndex(int colorIndex);
    }

    public interface IPolygonDX : IDisposable
    {
        bool ContainsPoint(Point p);

        RectangleF Bounds { get; }
    }

    // ----------------------------------------------------------------------------------------------------------------

    public interface IBitmapDX : IDisposable
    {
        int Width { get; }

        int Height { get; }
    }

    // ----------------------------------------------------------------------------------------------------------------

    public interface ITextDX : IDisposable
    {
        string Text { get; }

        Font Font { get; }
    }

    // ----------------------------------------------------------------------------------------------------------------

    public interface IPenDX : IDisposable, IEquatable<IPenDX>
    {
        IBrushDX Brush { get; }

        float Width { get; }
    }
}
