/*
 * GDI+ counterparts of the Direct2D brushes: each one wraps a System.Drawing brush that is built
 * once at construction, with no render target to rebuild against. Each also keeps the values it
 * was made from, which drive its value equality. The wrapper owns its GDI+ brush and releases it
 * in Dispose, after which Brush is null.
 */
using System;
using Qualara.Common;
using SharpDX.Direct2D1;
using Color = System.Drawing.Color;

namespace TorleNex.GraphicsDX
{
    /// <summary>
    /// Solid brush whose equality and hash code depend on Color alone.
    /// </summary>
    internal class ColorBrushDxgdi : IBrushDXGDI
    {
        public Color Color { get; private set; }
        public System.Drawing.Brush Brush { get; private set; }

        public ColorBrushDxgdi(Color color)
        {
            Color = color;
            Brush = new System.Drawing.SolidBrush(Color);
        }

        /// <summary>
        /// Setting Brush to null after disposing it turns any second Dispose call into a no-op.
        /// </summary>
        public void Dispose()
        {
            Brush?.Dispose();
            Brush = null;
        }

        public bool Equals(IBrushDX other)
        {
            var otherColor = (other as ColorBrushDxgdi);
            if (otherColor != null)
                return Color.Equals(otherColor.Color);

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            return obj is IBrushDX && Equals((IBrushDX) obj);
        }

        public override int GetHashCode()
        {
            return Color.GetHashCode();
        }
    }

    /// <summary>
    /// Linear gradient from ColorStart at PointStart to ColorEnd at PointEnd, passed to GDI+ as two
    /// points and two colours.
    /// </summary>
    internal class GradientBrushDxgdi : IBrushDXGDI
    {
        private System.Drawing.Drawing2D.LinearGradientBrush gradientBrush;
        public System.Drawing.Brush Brush => gradientBrush;
        public Color ColorStart { get; private set; }
        public Color ColorEnd { get; private set; }
        public System.Drawing.Point PointStart { get; private set; }
        public System.Drawing.Point PointEnd { get; private set; }

        public GradientBrushDxgdi(System.Drawing.Point pointStart, System.Drawing.Point pointEnd, Color colorStart, Color colorEnd)
        {
            PointStart = pointStart;
            PointEnd = pointEnd;

            ColorStart = colorStart;
            ColorEnd = colorEnd;

            gradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(pointStart, pointEnd, colorStart, colorEnd);
        }

        public void Dispose()
        {
            gradientBrush?.Dispose();
            gradientBrush = null;
        }

        public bool Equals(IBrushDX other)
        {
            var otherGradient = (other as GradientBrushDxgdi);
            return otherGradient != null && Equals(otherGradient.ColorStart, otherGradient.ColorEnd,
                                                   otherGradient.PointStart, otherGradient.PointEnd);
        }

        /// <summary>
        /// All four values must match; the IBrushDX overload calls this after its cast succeeds.
        /// </summary>
        public bool Equals(Color colorStart, Color colorEnd, System.Drawing.Point pointStart, System.Drawing.Point pointEnd)
        {
            if(ColorStart.Equals(colorStart))
            {
                if(ColorEnd.Equals(colorEnd))
                {
                    if(PointStart.Equals(pointStart))
                    {
                        if(PointEnd.Equals(pointEnd))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the solid brush, this overload accepts only another GradientBrushDxgdi.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            return (obj is GradientBrushDxgdi && Equals((IBrushDX) obj));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same 397-based unchecked mixing as the Direct2D gradient, over the same
                // four values.
                int hashCode = ColorStart.GetHashCode();
                hashCode = (hashCode * 397) ^ ColorEnd.GetHashCode();
                hashCode = (hashCode * 397) ^ PointStart.GetHashCode();
                hashCode = (hashCode * 397) ^ PointEnd.GetHashCode();
                return hashCode;
            }
        }
    }
}
