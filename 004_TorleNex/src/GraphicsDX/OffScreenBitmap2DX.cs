/*
 * Wraps a Direct2D bitmap as an IBitmapDX2D, reporting its size truncated to whole pixels and
 * disposing the bitmap along with the wrapper.
 */
using SharpDX.Direct2D1;

namespace TorleNex.GraphicsDX
{
    struct OffScreenBitmap2DX : IBitmapDX2D
    {        
        public Bitmap Bitmap { get; internal set; }

        public OffScreenBitmap2DX(Bitmap bitmap)
        {
            this.Bitmap = bitmap;
        }

        public void Dispose()
        {
            Bitmap?.Dispose();
        }

        public int Width { get { return (int)Bitmap.Size.Width; } }
        public int Height { get { return (int)Bitmap.Size.Height; } }
    }
}
