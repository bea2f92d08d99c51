/*
 * Direct2D brush and pen wrappers that keep the values each brush was made from, so the device
 * brush can be rebuilt on another render target and brushes compare by value rather than by
 * reference. ColorBrushDX2D holds a solid colour, GradientBrushDX2D holds a two-stop linear
 * gradient between two points, and PenDx2d pairs either kind with a stroke width. Equality and
 * hash codes use only those stored values and never the current render target.
 */
using System;
using Qualara.Common;
using SharpDX.Direct2D1;
using Brush = SharpDX.Direct2D1.Brush;
using Factory = SharpDX.Direct2D1.Factory;
using Color = System.Drawing.Color;
using GdiBrush = System.Drawing.Brush;
using GdiSolidBrush = System.Drawing.SolidBrush;
using Point = System.Drawing.Point;

namespace TorleNex.GraphicsDX
{
    /// <summary>
    /// Solid colour brush: Color is fixed at construction, while Brush is replaced on every
    /// ResetTarget call.
    /// </summary>
    internal class ColorBrushDX2D : IBrushDX2D
    {
        public Brush Brush { get; private set; }
        public readonly Color Color;

        public ColorBrushDX2D(RenderTarget target, Color color)
        {
            Color = color;
            ResetTarget(target);
        }

        /// <summary>
        /// Runs at construction and whenever the render target changes; the previous
        /// SolidColorBrush is disposed first because it belongs to the old target.
        /// </summary>
        public void ResetTarget(RenderTarget target)
        {
            Brush?.Dispose();
            Brush = new SolidColorBrush(target, GraphicsDX2D.c2c(Color));
        }

        /// <summary>
        /// This matches only another ColorBrushDX2D of the same colour; a gradient brush or a GDI
        /// brush of that colour returns false.
        /// </summary>
        public bool Equals(IBrushDX other)
        {
            var otherColor = (other as ColorBrushDX2D);
            if (otherColor != null)
                return Color.Equals(otherColor.Color);

            return false;
        }

        public bool Equals(Color color)
        {
            return Color.Equals(color);
        }

        /// <summary>
        /// A bare Color is also accepted, so a brush can be matched directly against a colour;
        /// GetHashCode uses Color alone to stay consistent with that.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (obj is Color)
                return Equals((Color) obj);

            return obj is IBrushDX && Equals((IBrushDX) obj);
        }

        public override int GetHashCode()
        {
            return Color.GetHashCode();
        }

        public void Dispose()
        { }
    }

    /// <summary>
    /// Linear gradient running from ColorStart at PointStart (stop position 0) to ColorEnd at
    /// PointEnd (stop position 1), with colours between them interpolated along that line.
    /// </summary>
    internal class GradientBrushDX2D : IBrushDX2D
    {
        private LinearGradientBrush gradientBrush;
        public Color ColorStart { get; private set; }
        public Color ColorEnd { get; private set; }
        public Point PointStart { get; private set; }
        public Point PointEnd { get; private set; }

        public GradientBrushDX2D(RenderTarget target, Point pointStart, Point pointEnd, Color colorStart, Color colorEnd)
        {
            PointStart = pointStart;
            PointEnd = pointEnd;

            ColorStart = colorStart;
            ColorEnd = colorEnd;

            ResetTarget(target);
        }

        public Brush Brush => gradientBrush;

        /// <summary>
        /// Disposes the old gradient and rebuilds it for the given target; the integer points
        /// become float vectors, so (10, 20) becomes (10f, 20f).
        /// </summary>
        public void ResetTarget(RenderTarget target)
        {
            Brush?.Dispose();

            var startPoint = new SharpDX.Mathematics.Interop.RawVector2(PointStart.X, PointStart.Y);
            var endPoint = new SharpDX.Mathematics.Interop.RawVector2(PointEnd.X, PointEnd.Y);

            gradientBrush = new LinearGradientBrush(target,
                                                    new LinearGradientBrushProperties()
                                                    {
                                                        StartPoint = startPoint,
                                                        EndPoint = endPoint
                                                    },
                                                    new GradientStopCollection(target,
                                                                               new GradientStop[]
                                                                               {
                                                                                   new GradientStop()
                                                                                   {
                                                                                       Color = GraphicsDX2D.c2c(ColorStart),
                                                                                       Position = 0f
                                                                                   },
                                                                                   new GradientStop()
                                                                                   {
                                                                                       Color = GraphicsDX2D.c2c(ColorEnd),
                                                                                       Position = 1f
                                                                                   }
                                                                               }));
        }

        /// <summary>
        /// Lets a caller test a requested gradient against this one without building a brush first;
        /// all four values must match.
        /// </summary>
        public bool Equals(Color colorStart, Color colorEnd, Point pointStart, Point pointEnd)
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

        public bool Equals(IBrushDX other)
        {
            var otherGradient = (other as GradientBrushDX2D);
            return otherGradient != null && Equals(otherGradient.ColorStart, otherGradient.ColorEnd,
                                                   otherGradient.PointStart, otherGradient.PointEnd);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            return obj is IBrushDX && Equals((IBrushDX) obj);
        }

        /// <summary>
        /// The four values are combined with the multiplier 397 in unchecked arithmetic, so an
        /// overflow wraps instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = ColorStart.GetHashCode();
                hashCode = (hashCode * 397) ^ ColorEnd.GetHashCode();
                hashCode = (hashCode * 397) ^ PointStart.GetHashCode();
                hashCode = (hashCode * 397) ^ PointEnd.GetHashCode();
                return hashCode;
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Stroke description made of a Direct2D brush wrapper plus a width, which defaults to 1.
    /// </summary>
    internal class PenDx2d : IPenDX
    {
        internal readonly IBrushDX2D BrushDx2d;

        public float Width { get; }
        public IBrushDX Brush => BrushDx2d;

        public PenDx2d(IBrushDX2D brush, float width = 1f)
        {
            BrushDx2d = brush;
            Width = width;
        }

        public void Dispose()
        { }

        /// <summary>
        /// Both the brush and the width must match; a null other yields a null brush, which
        /// ColorBrushDX2D and GradientBrushDX2D both reject, so the result is false.
        /// </summary>
        public bool Equals(IPenDX other)
        {
            return BrushDx2d.Equals(other?.Brush) && Width.Equals(other?.Width);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            return obj is IPenDX &&
                   Equals((IPenDX) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the brush's value-based hash with the width, so pens that compare equal
                // also hash alike.
                return (BrushDx2d.GetHashCode()*397) ^ Width.GetHashCode();
            }
        }
    }
}
