/*
 * Exposes the GDI+ System.Drawing brush behind an IBrushDX.
 */
using System.Drawing;

namespace TorleNex.GraphicsDX
{
    internal interface IBrushDXGDI : IBrushDX
    {
        Brush Brush { get; }
    }
}
