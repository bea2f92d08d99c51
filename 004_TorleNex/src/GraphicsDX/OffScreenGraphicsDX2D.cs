/*
 * Draws off screen into a Direct2D BitmapRenderTarget made compatible with a parent GraphicsDX2D's
 * target, and hands out that target's bitmap through GetBitmap.
 */
using SharpDX;
using SharpDX.Mathematics.Interop;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using BitmapRenderTarget = SharpDX.Direct2D1.BitmapRenderTarget;
using Font = System.Drawing.Font;
using RectangleF = System.Drawing.RectangleF;
using Qualara.GUI;
using System.Drawing;
using Matrix = System.Drawing.Drawing2D.Matrix;
using System.Drawing.Text;
using SharpDX.DXGI;
using DXGIFactory = SharpDX.DXGI.Factory2;

namespace TorleNex.GraphicsDX
{
    class OffScreenGraphicsDX2D : GraphicsDX2D
    {       
        OffScreenBitmap2DX bitmap;

        readonly GraphicsDX2D parent;

        /// <summary>
        /// The base constructor gets no control; RecreateTarget runs here after parent is assigned,
        /// and then the default brushes are created.
        /// </summary>
        public OffScreenGraphicsDX2D(GraphicsDX2D parent, int width, int height):base(null, width, height)
        {
            this.parent = parent;
            this.RecreateTarget();
            CreateDefaultBrushes();
        }

        protected override void RecreateTarget()
        {
            // Without a parent there is no target to be compatible with, so nothing is built.
            if (parent == null)
                return;

            Target?.Dispose();
            // On the first call the bitmap field holds its default value with a null Bitmap, which
            // its Dispose skips.
            bitmap.Dispose();


            var renderTarget = new BitmapRenderTarget(parent.Target,
                CompatibleRenderTargetOptions.None,
                new SharpDX.Size2F(Width, Height)
                );


            // The bitmap belongs to the new render target, so GetBitmap returns what is drawn into
            // that target.
            bitmap = new OffScreenBitmap2DX(renderTarget.Bitmap);

            Target = renderTarget;

            // Re-create factory                
            Factory2D?.Dispose();
            Factory2D = new SharpDX.Direct2D1.Factory(SharpDX.Direct2D1.FactoryType.MultiThreaded);

            // The brushes are rebuilt for the new target.
            RebuildBrushes();
        }


        public override IBitmapDX GetBitmap()
        {
            return bitmap;
        }
    }
}
