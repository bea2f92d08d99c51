/*
 * Mutable value type that pairs a model coordinate with its pixel position, label text and tick
 * width.
 */
namespace Garvanor.Controls.BirdEye
{
    public struct BirdEyeRulerTick
    {
        public double ModelCoord;
        public string Text;
        public int PixelCoord;
        public short TickWidth;
    }
}
