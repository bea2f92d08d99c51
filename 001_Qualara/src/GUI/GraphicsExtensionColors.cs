using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Qualara.GUI
{
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// Switches the smoothing mode until the result is disposed.
        /// </summary>
        public static SmoothingPreserver TemporarilySwitchTo(this Graphics g, SmoothingMode mode)
        {
            return new SmoothingPreserver(g, mode);
        }

        /// <summary>
        /// Paints a rectangle with a glass look: the background brush, if any, under the colour,
        /// whose upper half brightens towards the top, framed in a darker shade of the colour. A
        /// transparent colour paints the background only.
        /// </summary>
        public static void DrawGlassRectangle(this Graphics g, int x, int y, int width, int height, Color color, Brush backBrush)
        {
            if (width <= 0 || height <= 0)
                return;
            if (backBrush != null)
                g.FillRectangle(backBrush, x, y, width, height);
            if (color.A == 0)
                return;
            using (var body = new SolidBrush(color))
                g.FillRectangle(body, x, y, width, height);
            var upper = new Rectangle(x, y, width, Math.Max(1, height / 2));
            using (var shine = new LinearGradientBrush(upper, Color.FromArgb(color.A, color.LighterColor()), color, LinearGradientMode.Vertical))
                g.FillRectangle(shine, upper);
            using (var border = new Pen(color.DarkerColor()))
                g.DrawRectangle(border, x, y, width, height);
        }

        /// <summary>
        /// The colour with its red, green and blue at 70%, alpha kept.
        /// </summary>
        public static Color DarkerColor(this Color color)
        {
            return Color.FromArgb(color.A, (int) (color.R * 0.7), (int) (color.G * 0.7), (int) (color.B * 0.7));
        }

        /// <summary>
        /// The colour 30% of the way to white, alpha kept.
        /// </summary>
        public static Color LighterColor(this Color color)
        {
            return Color.FromArgb(color.A, color.R + (int) ((255 - color.R) * 0.3), color.G + (int) ((255 - color.G) * 0.3), color.B + (int) ((255 - color.B) * 0.3));
        }
    }
}
