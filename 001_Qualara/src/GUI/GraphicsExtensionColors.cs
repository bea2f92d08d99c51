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
        public static IDisposable TemporarilySwitchTo(this Graphics g, SmoothingMode mode)
        {
            return new SmoothingPreserver(g, mode);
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
