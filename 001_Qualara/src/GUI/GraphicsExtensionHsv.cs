using System;
using System.Drawing;

namespace Qualara.GUI
{
    public static partial class GraphicsExtension
    {
        /// <summary>
        /// Hue in degrees (0 - 360), saturation and value (0.0 - 1.0) of the color, as
        /// GraphUtil.FromHSV takes them; a grey has hue 0 and saturation 0.
        /// </summary>
        public static void ToHSV(this Color color, out double hue, out double saturation, out double value)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));
            hue = max == min ? 0 : color.GetHue();
            saturation = max == 0 ? 0 : 1d - (1d * min / max);
            value = max / 255d;
        }

        /// <summary>
        /// The hue halfway between two hues (degrees) the short way round the wheel: 100 and 200
        /// give 150, 350 and 10 give 0.
        /// </summary>
        public static double HueBetween(double hue1, double hue2)
        {
            double delta = hue2 - hue1;
            if (delta > 180) delta -= 360;
            else if (delta < -180) delta += 360;
            double between = (hue1 + delta / 2) % 360;
            return between < 0 ? between + 360 : between;
        }
    }
}
