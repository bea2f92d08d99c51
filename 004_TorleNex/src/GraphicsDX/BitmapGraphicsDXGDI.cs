using Qualara.GUI;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace TorleNex.GraphicsDX
{
    public class BitmapGraphicsDXGDI : GraphicsDXGDI
    {
        private readonly BitmapGDI bitmap;

        public BitmapGraphicsDXGDI(int width, int height)
            : base((Control)null)
        {
            Width = width;
            Height = height;
            // Premultiplied 32-bit ARGB is the format GDI+ draws fastest, and it keeps alpha for
            // blending later.
            bitmap = new BitmapGDI(new Bitmap(width, height, PixelFormat.Format32bppPArgb));
            FrameGraphics = Graphics.FromImage(bitmap.Bitmap);
        }

        public override IBitmapDX GetBitmap()
        {
            return bitmap;
        }

        /// <summary>
        /// The drawn bitmap itself, which outlives Dispose; the caller owns it, as with
        /// BitmapGraphicsDX2D's copy.
        /// </summary>
        public Bitmap ToGdiBitmap()
        {
            return (Bitmap)bitmap.Bitmap;
        }

        /// <summary>
        /// An off-screen bitmap to draw into: Direct2D's on Windows, else this GDI+ one, as
        /// GraphicsDXControl chooses (Direct2D needs Windows).
        /// </summary>
        public static GraphicsDX ForPlatform(int width, int height, int imageDpi = 96)
        {
            return System.Environment.OSVersion.Platform == System.PlatformID.Win32NT
                ? new BitmapGraphicsDX2D(width, height, imageDpi)
                : new BitmapGraphicsDXGDI(width, height);
        }

        /// <summary>The drawn bitmap of one that ForPlatform made.</summary>
        public static Bitmap GdiBitmapOf(GraphicsDX graphics)
        {
            return graphics is BitmapGraphicsDX2D g2d ? g2d.ToGdiBitmap() : ((BitmapGraphicsDXGDI)graphics).ToGdiBitmap();
        }

        public override void DrawFilledRectangleWithShadow(IPenDX pen, IBrushDX brush, Rectangle rect, int offset = 3, int cornerRadius = 0)
        {
            // Unlike the base version, casts directly, so a null or non-solid pen or brush throws.
            FrameGraphics.DrawFilledRectangleWithShadow(((PenDXGDI)pen).Pen, ((ColorBrushDxgdi)brush).Brush, rect, offset, cornerRadius);
        }

        /// <summary>
        /// Disposes only the Graphics; the bitmap stays alive so it can be handed out through
        /// GetBitmap.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            FrameGraphics.Dispose();
        }
    }
}
