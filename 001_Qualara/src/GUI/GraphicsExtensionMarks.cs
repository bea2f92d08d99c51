using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI
{
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// An arrow pointing right: a bar <paramref name="length"/> by <paramref name="height"/>
        /// pixels from (x, y) whose right end is a head <paramref name="headLength"/> pixels long.
        /// </summary>
        public static void DrawArrow(this Graphics g, Pen pen, Brush brush, int x, int y, int length, int height, int headLength)
        {
            g.FillArrowRectangle(pen, brush, new Rectangle(x, y, length, height), headLength, DockStyle.Right);
        }

        /// <summary>
        /// A rectangle with rounded corners of the given radius over its shadow.
        /// </summary>
        public static void DrawFilledRoundRectWithShadow(this Graphics g, Pen pen, Brush brush, Rectangle rect, int cornerRadius)
        {
            g.DrawFilledRectangleWithShadow(pen, brush, rect, 3, cornerRadius);
        }

        /// <summary>
        /// Hue, saturation and lightness as ToHSL gives them, and the alpha, each 0.0 - 1.0, as
        /// GraphUtil.FromHSLA takes them.
        /// </summary>
        public static void ToHSLA(this Color c, out double h, out double s, out double l, out double a)
        {
            c.ToHSL(out h, out s, out l);
            a = c.A / 255.0;
        }
    }
}
