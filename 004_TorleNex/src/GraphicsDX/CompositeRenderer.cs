/*
 * Combines a GDI+ paint handler and a GraphicsDX render handler into one pass over a GraphicsDX
 * target. For a GraphicsDXGDI target the GDI handler paints straight onto its frame graphics. Any
 * other target gets the GDI output through a 32bpp premultiplied-ARGB bitmap drawn at the origin.
 * The DX handler runs last on both paths, so it draws over the GDI layer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using JetBrains.Annotations;

using TorleNex.Common;
using Qualara;

namespace TorleNex.GraphicsDX
{
    public class CompositeRenderer : IDisposable
    {
        private Bitmap bitmap;
        private Size size;

        public readonly EventHandler<System.Windows.Forms.PaintEventArgs> PaintGdi;
        public readonly EventHandler<GraphicsDX> RenderDx;

        public void Compose(object sender, GraphicsDX gdx)
        {
            // Both paths give the GDI handler the whole target as its clip rectangle; e.g. an
            // 800x600 target gives (0, 0, 800, 600).
            var clipRect = new Rectangle(0, 0, gdx.Width, gdx.Height);

            if (gdx is GraphicsDXGDI gdiGraphics)
            {
                if (PaintGdi != null)
                    PaintGdi(sender, new System.Windows.Forms.PaintEventArgs(gdiGraphics.FrameGraphics, clipRect));
                RenderDx?.Invoke(sender, gdx);
                return;
            }

            if (gdx.Width != size.Width || gdx.Height != size.Height)
            {
                bitmap?.Dispose();
                bitmap = null;
            }

            if (bitmap == null)
                bitmap = new Bitmap(gdx.Width, gdx.Height, PixelFormat.Format32bppPArgb);

            if (PaintGdi != null)
            {
                // The Graphics wrapping the bitmap is disposed before the bitmap is drawn to gdx.
                using (var bitmapGraphics = Graphics.FromImage(bitmap))
                    PaintGdi(sender, new System.Windows.Forms.PaintEventArgs(bitmapGraphics, clipRect));
            }

            gdx.DrawImage(bitmap, 0f, 0f);
            RenderDx?.Invoke(sender, gdx);
        }

        /// <summary>
        /// Releases only the bitmap; the two handlers are left as they are.
        /// </summary>
        public void Dispose()
        {
            bitmap?.Dispose();
            bitmap = null;
        }

        public CompositeRenderer(EventHandler<System.Windows.Forms.PaintEventArgs> paintGdi, EventHandler<GraphicsDX> renderDx)
        {
            PaintGdi = paintGdi;
            RenderDx = renderDx;
            bitmap = null;
            size = Size.Empty;
        }
    }
}
