/*
 * Wraps a GDI+ Image as an IBitmapDX, reporting its pixel size and disposing the image when the
 * wrapper is disposed.
 */
using System.Drawing;

namespace TorleNex.GraphicsDX
{
    struct BitmapGDI: IBitmapDX
    {
        public readonly Image Bitmap;

        public BitmapGDI(Image bitmap)
        {
            Bitmap = bitmap;
        }

        public void Dispose()
        {
            Bitmap?.Dispose();
        }

        public int Width { get { return Bitmap.Width; } }
        public int Height { get { return Bitmap.Height; } }
    }
}
