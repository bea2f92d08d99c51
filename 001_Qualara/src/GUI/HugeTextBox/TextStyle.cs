/*
 * Holds a text color, background color and font style. Mix blends another style into this one in
 * place, using one of three modes. Clone is memberwise, and all three properties are value types,
 * so a clone does not share state with its source.
 */
using System;
using System.Drawing;

namespace Qualara.GUI.HugeTextBox
{
    public class TextStyle : ICloneable
    {
        public enum MixModeEnum
        {
            XOR = 0, ///< new = old XOR this
            ADD = 1, ///< new = (old+this) / 2
            OVERWRITE = 2, ///< new = this 
        };

        public Color TextColor { get; set; }

        public Color BgColor { get; set; }

        public FontStyle FontStyle { get; set; }

        public TextStyle(Color textColor, Color bgColor, FontStyle style)
        {
            TextColor = textColor;
            BgColor = bgColor;
            FontStyle = style;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// XOR combines each channel bitwise and ADD averages each channel; any other mode returns
        /// c2. For example, ADD of (200,0,100) and (100,50,0) gives (150,25,50). Alpha comes out
        /// fully opaque for XOR and ADD.
        /// </summary>
        public static Color MixColor(Color c1, Color c2, MixModeEnum mixMode)
        {
            if (mixMode == MixModeEnum.XOR)
            {
                return Color.FromArgb(c1.R ^ c2.R, c1.G ^ c2.G, c1.B ^ c2.B);
            }
            else if (mixMode == MixModeEnum.ADD)
            {
                return Color.FromArgb((c1.R + c2.R)/2, (c1.G + c2.G)/2, (c1.B + c2.B)/2);
            }
            else
            {
                return c2;
            }
        }

        /// <summary>
        /// XOR and ADD both return the union of the two flag sets, e.g. Bold with Italic gives
        /// Bold|Italic. OVERWRITE takes s2 alone.
        /// </summary>
        private FontStyle MixStyle(FontStyle s1, FontStyle s2, MixModeEnum mixMode)
        {
            if (mixMode == MixModeEnum.XOR)
            {
                return s1 | s2;
            }
            else if (mixMode == MixModeEnum.ADD)
            {
                return s1 | s2;
            }
            else
            {
                return s2;
            }
        }

        /// <summary>
        /// Mix this style and new style - result save to this
        /// </summary>
        public void Mix(TextStyle style, TextStyle.MixModeEnum mixMode)
        {
            // This style is the old value and the argument the new one; the three properties are
            // mixed independently with the same mode.
            TextColor = MixColor(TextColor, style.TextColor, mixMode);
            BgColor = MixColor(BgColor, style.BgColor, mixMode);
            FontStyle = MixStyle(FontStyle, style.FontStyle, mixMode);
        }
    }
}
