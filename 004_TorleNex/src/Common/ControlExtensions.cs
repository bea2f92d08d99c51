using System.Drawing;
using System.Windows.Forms;

namespace TorleNex.Common
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Turns on the control's (protected) double buffering, against flicker when it repaints.
        /// </summary>
        public static void SetDoubleBuffered(this Control control)
        {
            typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(control, true, null);
        }

        /// <summary>
        /// The location of a control inside another, in the outer control's client coordinates, found by
        /// adding up the locations of the parents between them; null when it is not inside.
        /// </summary>
        public static Point? FindControlLocation(this Control outer, Control inner)
        {
            var location = Point.Empty;
            for (var control = inner; control != null; control = control.Parent)
            {
                if (control == outer)
                    return location;
                location.Offset(control.Location);
            }
            return null;
        }

        /// <summary>
        /// How many characters of the font fit on one line of the control's client area, less a
        /// margin of characters (borders and scroll bar); at least one. Meant for fixed-width fonts.
        /// </summary>
        public static int CalculateLineLength(this Control control, Font font, int marginChars)
        {
            int charWidth = System.Math.Max(1, TextRenderer.MeasureText("W", font, Size.Empty, TextFormatFlags.NoPadding).Width);
            return System.Math.Max(1, control.ClientSize.Width / charWidth - marginChars);
        }
    }
}
