/*
 * Supplies cached GDI+ solid brushes, pens and linear gradient brushes through the ColorSet cache.
 * The constructor registers one builder for each asset kind, and each Get method asks the base
 * class, which either returns a cached object or calls the matching builder. Callers must pass the
 * token returned by BorrowAssets. The returned objects stay owned by the cache, which disposes
 * them when they are evicted or when the set is disposed.
 */
using Qualara.Common;
using JetBrains.Annotations;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using GdiBrush = System.Drawing.Brush;
using GdiSolidBrush = System.Drawing.SolidBrush;
using GdiPen = System.Drawing.Pen;
using GdiLinearGradientBrush = System.Drawing.Drawing2D.LinearGradientBrush;
using Rect = System.Drawing.Rectangle;
using Color = System.Drawing.Color;
namespace TorleNex.GraphicsDX
{
    /// <summary>
    /// A colorset for system.Drawing
    /// </summary>
    public class ColorSetGdi : ColorSet
    {
        // asset indexes
        private readonly int BRUSH;
        /// <summary>
        /// Simple assets are found by their builder index rather than by type, which avoids a type
        /// lookup on each GetAsset call.
        /// </summary>
        private readonly int PEN;

        public ColorSetGdi(int maxAssetCount = 512)
            : base(maxAssetCount)
        {
            // Registration order fixes the indexes: the base builder list starts empty, so the
            // solid brush builder gets index 0 and the pen builder gets index 1.
            BRUSH = RegisterAssetBuilder<GdiSolidBrush>(BuildBrush);
            PEN = RegisterAssetBuilder<GdiPen>(BuildThinPen);

            // Gradient brushes need more than a colour, so they are registered by asset type and
            // options type together; registering the same pair a second time throws.
            RegisterAssetBuilder<GdiLinearGradientBrush, LinearGradientBrushOptions>(BuildGradientBrush);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private GdiLinearGradientBrush BuildGradientBrush(Color dummy, LinearGradientBrushOptions o)
        {
            // The colour argument is not used, and both colours come from the options;
            // GetLinearGradientBrush passes color1 as the cache key colour, and that value is also
            // in the options.
            return new GdiLinearGradientBrush(o.Rect, o.Color1, o.Color2, o.Mode);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private GdiSolidBrush BuildBrush(Color color)
        {
            return new GdiSolidBrush(color);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private GdiPen BuildThinPen(Color color)
        {
            // A pen built from a colour alone has width 1.
            return new GdiPen(color);
        }

        /// <summary>
        /// Gets, creating it if necessary, a solid brush of the given colour
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public GdiSolidBrush GetSolidBrush(IDisposable borrowedAssets, Color color) =>
            GetAsset<GdiSolidBrush>(borrowedAssets, color, BRUSH);

        /// <summary>
        /// Gets, creating it if necessary, a thin pen of the given colour.
        /// </summary>
        public GdiPen GetThinPen(IDisposable borrowedAssets, Color color) =>
            GetAsset<GdiPen>(borrowedAssets, color, PEN);

        /// <summary>
        /// Gets, creating it if necessary, a linear gradient brush of the given colours, dimensions and direction
        /// </summary>
        public GdiLinearGradientBrush GetLinearGradientBrush(IDisposable borrowedAssets, Rect rect, Color color1, Color color2, LinearGradientMode mode) =>
            GetAsset<GdiLinearGradientBrush, LinearGradientBrushOptions>(borrowedAssets, color1,
                new LinearGradientBrushOptions(rect, color1, color2, mode));

        /// <summary>
        /// All the options for a LinearGradientBrush positioned from one side of a control to another
        /// </summary>
        internal struct LinearGradientBrushOptions : IEquatable<LinearGradientBrushOptions>
        {
            /// <summary>
            /// Every field takes part in equality, so any change produces and caches a separate
            /// brush; for example, rect (0,0,100,20) and rect (0,0,100,21) give two entries.
            /// </summary>
            public readonly Rect Rect;
            public readonly Color Color1;
            public readonly Color Color2;
            public readonly LinearGradientMode Mode;

            public LinearGradientBrushOptions(Rect rect, Color color1, Color color2, LinearGradientMode mode)
            {
                Rect = rect;
                Color1 = color1;
                Color2 = color2;
                Mode = mode;
            }

            public bool Equals(LinearGradientBrushOptions other)
            {
                return Rect.Equals(other.Rect) && Color1.Equals(other.Color1) && Color2.Equals(other.Color2) &&
                       Mode == other.Mode;
            }

            public override bool Equals(object obj)
            {
                if (obj is LinearGradientBrushOptions other)
                {
                    return Equals(other);
                }

                return false;
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = Rect.GetHashCode();
                    hashCode = (hashCode * 397) ^ Color1.GetHashCode();
                    hashCode = (hashCode * 397) ^ Color2.GetHashCode();
                    // The mode enum is mixed into the hash as its integer value.
                    hashCode = (hashCode * 397) ^ (int) Mode;
                    return hashCode;
                }
            }
        }
    }
}
