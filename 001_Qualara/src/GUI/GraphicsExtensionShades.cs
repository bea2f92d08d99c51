using System;
using System.Drawing;

namespace Qualara.GUI
{
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// Black on a light colour and white on a dark one, by the colour's perceived brightness
        /// (0.299 R + 0.587 G + 0.114 B against half of 255).
        /// </summary>
        public static Color ContrastingColor(this Color color)
        {
            var brightness = 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;
            return brightness > 127.5 ? Color.Black : Color.White;
        }

        /// <summary>
        /// The colour with its red, green and blue times the factor, each at most 255, alpha kept:
        /// below 1 a darker shade, above 1 a lighter one.
        /// </summary>
        public static Color SameHueColor(this Color color, float factor)
        {
            return Color.FromArgb(color.A, Scale(color.R, factor), Scale(color.G, factor), Scale(color.B, factor));
        }

        private static int Scale(int channel, float factor)
        {
            return Math.Max(0, Math.Min(255, (int)Math.Round(channel * factor)));
        }
    }
}
