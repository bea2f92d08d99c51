using System.Drawing;

namespace Qualara.GUI
{
    public static class FontExtensions
    {
        /// <summary>
        /// Whether every character of the font is as wide as the others, judged by a narrow and a wide
        /// letter measured without padding.
        /// </summary>
        public static bool IsMonoSpace(this Font font, Graphics graphics)
        {
            var format = StringFormat.GenericTypographic;
            var narrow = graphics.MeasureString("iiiii", font, int.MaxValue, format).Width;
            var wide = graphics.MeasureString("WWWWW", font, int.MaxValue, format).Width;
            return System.Math.Abs(narrow - wide) < 0.5f;
        }
    }
}
