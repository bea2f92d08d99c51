/*
 * Wraps a GDI+ Pen built from an IBrushDXGDI and a width, and exposes it through the shared pen
 * interface. The colour constructor and the pen-copy constructor both end by creating a new solid
 * brush wrapper that this pen owns.
 */
using System;
using SharpDX.Direct2D1;
using Brush = SharpDX.Direct2D1.Brush;
using Factory = SharpDX.Direct2D1.Factory;
using Color = System.Drawing.Color;
using GdiBrush = System.Drawing.Brush;
using GdiSolidBrush = System.Drawing.SolidBrush;
using Point = System.Drawing.Point;
using Pen = System.Drawing.Pen;
namespace TorleNex.GraphicsDX
{
    internal class PenDXGDI : IPenDX
    {
        internal Pen Pen;

        public IBrushDXGDI BrushGGI;

        /// <summary>
        /// Width and Color are read from the pen itself, so after Dispose they fall back to 0 and
        /// Color.Empty.
        /// </summary>
        public float Width => Pen?.Width ?? 0;
        public IBrushDX Brush => BrushGGI;
        public Color Color => Pen?.Color ?? Color.Empty;

        public PenDXGDI(IBrushDXGDI brush, float width = 1f)
        {
            BrushGGI = brush;
            Pen = new Pen(BrushGGI.Brush, width);
        }

        public PenDXGDI(Color color, float width = 1.0f)
            : this(new ColorBrushDxgdi(color), width)
        {
        }

        /// <summary>
        /// Copies only the colour and width from the given pen; other pen settings are not carried
        /// over, and the given pen is not taken over.
        /// </summary>
        public PenDXGDI(Pen pen)
            : this(pen.Color, pen.Width)
        { }

        /// <summary>
        /// Releases the pen, its brush and the brush wrapper, then clears both references so later
        /// Width and Color reads see null.
        /// </summary>
        public void Dispose()
        {
            Pen?.Brush?.Dispose();
            Pen?.Dispose();
            BrushGGI?.Dispose();
            BrushGGI = null;
            Pen = null;
        }

        public bool Equals(IPenDX other)
        {
            return BrushGGI.Equals(other?.Brush) && Width.Equals(other?.Width);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            return obj is IPenDX && Equals((IPenDX) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (BrushGGI.GetHashCode()*397) ^ Width.GetHashCode();
            }
        }
    }
}
