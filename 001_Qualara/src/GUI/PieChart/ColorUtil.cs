/*
 * Lightens or darkens a color by moving each RGB channel toward white or toward black, while
 * keeping its alpha.
 */
using System.Drawing;

namespace Qualara.GUI.PieChart
{
    public struct ColorUtil
    {
        public static readonly float BrightnessEnhancementFactor1 = 0.3f;
        public static readonly float BrightnessEnhancementFactor2 = 0.5f;

        /// <summary>
        /// A negative factor scales each channel by 1 + factor, so -0.3 turns R=200 into 140. A
        /// positive factor moves each channel that fraction of the way to 255, so 0.5 turns R=100
        /// into 177.5, which is truncated to 177. A factor of zero returns the input color
        /// unchanged.
        /// </summary>
        public static Color CreateColorWithCorrectedLightness(Color color, float correctionFactor)
        {
            if (correctionFactor == 0)
                return color;

            float red = color.R;
            float green = color.G;
            float blue = color.B;

            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
        }
    }
}
