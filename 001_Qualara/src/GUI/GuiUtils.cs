using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Helpers for controls: design-time detection, filling text fields, and rich text made from
    /// plain text with styled ranges.
    /// </summary>
    public static partial class GuiUtils
    {
        /// <summary>
        /// True in a designer: when the designer is creating components, or when the control or
        /// one of its parents is sited in design mode.
        /// </summary>
        public static bool IsDesignMode(Control control = null)
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return true;
            for (var c = control; c != null; c = c.Parent)
            {
                if (c.Site != null && c.Site.DesignMode)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The control itself or its nearest parent that is a T, or null when none is.
        /// </summary>
        public static T FindControlInParentChain<T>(Control control) where T : Control
        {
            for (var c = control; c != null; c = c.Parent)
            {
                if (c is T found)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Puts the text on the clipboard; no text leaves the clipboard as it is.
        /// </summary>
        public static void CopyTextToClipboard(string text)
        {
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }

        /// <summary>
        /// Makes the spinner the large kind: more, longer and thicker blades.
        /// </summary>
        public static void ConfigureLargeSpinner(AbstractTransparentSpinnerOverlay spinner)
        {
            spinner.BladeCount = 13;
            spinner.InnerRadius = 12;
            spinner.OuterRadius = 30;
            spinner.BladeThickness = 5;
        }

        /// <summary>
        /// A spinner centred over the control, hidden until shown; it is disposed with the owner
        /// when one is given.
        /// </summary>
        public static TransparentSpinnerOverlay CreateSpinnerOverlay(this Control control, Control owner = null)
        {
            var spinner = new TransparentSpinnerOverlay(control) { AutoCenter = true };
            if (owner != null)
                owner.Disposed += (s, e) => spinner.Dispose();
            return spinner;
        }

        /// <summary>
        /// A spinner of the large kind centred over the control (see ConfigureLargeSpinner).
        /// </summary>
        public static TransparentSpinnerOverlay CreateLargeSpinnerOverlay(this Control control, Control owner = null)
        {
            var spinner = CreateSpinnerOverlay(control, owner);
            ConfigureLargeSpinner(spinner);
            return spinner;
        }

        /// <summary>
        /// The first colour laid over the second with the given opacity (0 to 255).
        /// </summary>
        public static Color FromColors(Color color, Color background, int alpha)
        {
            int Mix(int c, int b) => (c * alpha + b * (255 - alpha)) / 255;
            return Color.FromArgb(Mix(color.R, background.R), Mix(color.G, background.G), Mix(color.B, background.B));
        }

        /// <summary>
        /// Shows the text in the control, which is disabled when there is no text.
        /// </summary>
        public static void SetTextOrDisable(Control control, string text)
        {
            control.Text = text ?? string.Empty;
            control.Enabled = !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// A style over the characters Start to End, both inclusive; a Newline style breaks the
        /// line before its Start.
        /// </summary>
        public class RtfStyle
        {
            public RtfStyle()
            {
            }

            public RtfStyle(int start, int end)
            {
                Start = start;
                End = end;
            }

            public int Start { get; set; }
            public int End { get; set; }
            public bool Underlined { get; set; }
            public bool Newline { get; set; }
        }

        /// <summary>
        /// A copy of the style moved by offset characters.
        /// </summary>
        public static RtfStyle CopyRtfStyle(RtfStyle style, int offset)
        {
            return new RtfStyle(style.Start + offset, style.End + offset) { Underlined = style.Underlined, Newline = style.Newline };
        }

        /// <summary>
        /// The styles in the order of their start, the default style, if any, first.
        /// </summary>
        public static List<RtfStyle> BuildCondensedStyles(RtfStyle defaultStyle, IEnumerable<RtfStyle> styles)
        {
            var result = new List<RtfStyle>();
            if (defaultStyle != null)
                result.Add(defaultStyle);
            result.AddRange(styles.Where(s => s != null).OrderBy(s => s.Start).ThenBy(s => s.End));
            return result;
        }

        /// <summary>
        /// The text as RTF, underlined where an underlined style covers it, with a line break
        /// before each newline style.
        /// </summary>
        public static string CreateRtf(string text, IList<RtfStyle> styles)
        {
            text = text ?? string.Empty;
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0 ");
            var underlined = false;
            for (var i = 0; i < text.Length; i++)
            {
                if (i > 0 && styles.Any(s => s.Newline && s.Start == i))
                    rtf.Append(@"\line ");
                var underline = styles.Any(s => s.Underlined && s.Start <= i && i <= s.End);
                if (underline != underlined)
                {
                    rtf.Append(underline ? @"\ul " : @"\ulnone ");
                    underlined = underline;
                }
                var c = text[i];
                if (c == '\\' || c == '{' || c == '}')
                    rtf.Append('\\').Append(c);
                else if (c == '\n')
                    rtf.Append(@"\line ");
                else if (c == '\r')
                    continue;
                else if (c > 127)
                    rtf.Append(@"\u").Append((int) (short) c).Append('?');
                else
                    rtf.Append(c);
            }
            return rtf.Append('}').ToString();
        }
    }
}
