using System.Drawing;
using System.Windows.Forms;

namespace TorleNex.Common
{
    public static class ControlExtensions
    {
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
    }
}
