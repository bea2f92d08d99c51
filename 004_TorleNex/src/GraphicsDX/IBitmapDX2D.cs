/*
 * Exposes the Direct2D bitmap behind an IBitmapDX to internal drawing code.
 */
using SharpDX.Direct2D1;

namespace TorleNex.GraphicsDX
{
    internal interface IBitmapDX2D : IBitmapDX
    {
        Bitmap Bitmap { get; }
    }
}
