using System.Drawing;
using System.Drawing.Drawing2D;

namespace Qualara.GUI
{
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// Fills and outlines the path over a shadow of it moved down and right by the offset.
        /// </summary>
        public static void DrawFilledPathWithShadow(this Graphics g, Pen pen, Brush brush, GraphicsPath path, int offset = 3)
        {
            if (offset > 0)
            {
                using (var shadow = (GraphicsPath)path.Clone())
                using (var move = new Matrix())
                using (var shadowBrush = new SolidBrush(SHADOW_COLOR))
                {
                    move.Translate(offset, offset);
                    shadow.Transform(move);
                    g.FillPath(shadowBrush, shadow);
                }
            }
            if (brush != null)
                g.FillPath(brush, path);
            if (pen != null)
                g.DrawPath(pen, path);
        }

        /// <summary>
        /// Fills the shadow that a box of this rectangle casts, moved down and right by the offset.
        /// </summary>
        public static void DrawShadow(this Graphics g, Rectangle rect, int offset = 3)
        {
            var shadowRect = rect;
            shadowRect.Offset(offset, offset);
            using (var shadowBrush = new SolidBrush(SHADOW_COLOR))
                g.FillRectangle(shadowBrush, shadowRect);
        }
    }
}
