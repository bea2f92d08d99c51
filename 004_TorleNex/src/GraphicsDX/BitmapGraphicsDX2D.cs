/*
 * Renders Direct2D drawing into an in-memory WIC bitmap instead of a window, then exports the
 * pixels as a PNG stream, a raw byte buffer, a Direct2D bitmap for another target, or a GDI+
 * bitmap. RecreateTarget builds the WIC factory, the Direct2D factory, a Width by Height bitmap
 * and a render target over that bitmap, then rebuilds brushes for the new target. Every export
 * reads the same wicBitmap, so each one reflects whatever has been drawn into it up to that call.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using DXBitmap = SharpDX.Direct2D1.Bitmap;
using WICBitmap = SharpDX.WIC.Bitmap;
using Direct2D = SharpDX.Direct2D1;
using WIC = SharpDX.WIC;

namespace TorleNex.GraphicsDX
{
    /// <summary>
    /// A Direct2D based graphics context which does not depend on a window.
    /// Allows for drawing graphics into memory.
    /// </summary>
    /// <remarks>To resize the <see cref="BitmapGraphicsDX2D"/> instance create a new one with the new size</remarks>
    public class BitmapGraphicsDX2D : GraphicsDX2D
    {
        /// <summary>
        /// Backing pixel store for the render target and the single source for every export; it is
        /// replaced each time RecreateTarget runs.
        /// </summary>
        private WICBitmap wicBitmap;
        private WIC.ImagingFactory wicFactory;
        private readonly int imageDpi;

        /// <summary>
        /// The DPI, 96 by default, is applied to both axes of the render target.
        /// </summary>
        public BitmapGraphicsDX2D(int width, int height, int imageDpi = 96)
            : base(null, width, height)
        {
            this.imageDpi = imageDpi;
        }

        protected override void RecreateTarget()
        {
            // dispose of older resources
            Target?.Dispose();
            // Old objects are released before new ones are made, so a repeated call does not leave
            // the previous target, bitmap or factories alive.
            wicBitmap?.Dispose();
            Factory2D?.Dispose();
            wicFactory?.Dispose();

            // create factories and bitmap
            wicFactory = new WIC.ImagingFactory();
            Factory2D = new Direct2D.Factory(Direct2D.FactoryType.SingleThreaded);
            // The format is 32 bits per pixel, so each row is Width * 4 bytes, which the copy
            // methods below rely on.
            wicBitmap = new WICBitmap(wicFactory, Width, Height, WIC.PixelFormat.Format32bppBGR,
                                      WIC.BitmapCreateCacheOption.CacheOnLoad);

            // create target
            var renderTargetProperties = new Direct2D.RenderTargetProperties(Direct2D.RenderTargetType.Default,
                                                                              new Direct2D.PixelFormat(SharpDX.DXGI
                                                                                 .Format.Unknown,
                                                                                                       Direct2D
                                                                                   .AlphaMode.Unknown),
                                                                              imageDpi, imageDpi,
                                                                              Direct2D.RenderTargetUsage.None,
                                                                              Direct2D.FeatureLevel.Level_DEFAULT);

            // Drawing on Target writes directly into wicBitmap.
            Target = new Direct2D.WicRenderTarget(Factory2D, wicBitmap, renderTargetProperties);

            // Brushes are created on a specific render target, so they must be rebuilt after
            // Target is replaced.
            RebuildBrushes();
        }

        public void SaveBitmap(Stream outputStream)
        {
            using (var stream = new WIC.WICStream(wicFactory, outputStream))
            using (var pngEncoder = new WIC.BitmapEncoder(wicFactory, WIC.ContainerFormatGuids.Png, stream))
            using (var frame = new WIC.BitmapFrameEncode(pngEncoder))
            {
                // The frame is set up and filled first, and it must be committed before the
                // encoder is; FormatDontCare lets the encoder choose the stored pixel format.
                frame.Initialize();
                frame.SetSize(Width, Height);
                var pixelFormat = WIC.PixelFormat.FormatDontCare;
                frame.SetPixelFormat(ref pixelFormat);
                frame.WriteSource(wicBitmap);
                frame.Commit();
                pngEncoder.Commit();
            }
        }

        public byte[] ToRGBAData()
        {
            // Example: a 100 x 50 bitmap gives a stride of 400 and a 20000 byte buffer, with rows
            // top to bottom in the bitmap's 32bppBGR byte layout.
            var stride = Width * 4;
            var pixelBuffer = new byte[stride * Height];
            wicBitmap.CopyPixels(pixelBuffer, stride);
            return pixelBuffer;
        }

        /// <summary>
        /// Copies the contents of this graphics instance to a Direct 2D bitmap
        /// which can be used to render to another Direct2D context in a later pass
        /// </summary>
        public Bitmap2DX GetBitmap2DX(Direct2D.RenderTarget target)
        {
            // A fresh pixel copy is taken on each call, so later drawing here does not change the
            // returned bitmap.
            return new Bitmap2DX(target, ToRGBAData(), Width, Height);
        }

        public System.Drawing.Bitmap ToGdiBitmap()
        {
            var bitmap = new System.Drawing.Bitmap(Width, Height, PixelFormat.Format32bppRgb);
            var stride = Width * 4;
            var pixelBuffer = new byte[stride * Height];
            wicBitmap.CopyPixels(pixelBuffer, stride);

            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite,
                                       bitmap.PixelFormat);
            // With a 32 bits-per-pixel format every row is exactly Width * 4 bytes, so one
            // contiguous copy of the whole buffer fills all rows.
            Marshal.Copy(pixelBuffer, 0, data.Scan0, pixelBuffer.Length);
            bitmap.UnlockBits(data);
            return bitmap;
        }

        public override void Dispose()
        {
            // The factories are released after the bitmap that was created from them.
            base.Dispose();
            wicBitmap?.Dispose();
            Factory2D?.Dispose();
            wicFactory?.Dispose();
        }
    }
}
