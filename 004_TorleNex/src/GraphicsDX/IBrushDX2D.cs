/*
 * Direct2D brush wrapper, where ResetTarget rebinds the brush to another RenderTarget.
 */
using SharpDX.Direct2D1;

namespace TorleNex.GraphicsDX
{
    internal interface IBrushDX2D : IBrushDX
    {
        Brush Brush { get; }

        void ResetTarget(RenderTarget target);
    }
}
