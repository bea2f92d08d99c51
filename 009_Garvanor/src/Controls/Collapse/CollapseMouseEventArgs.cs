/*
 * Mouse event arguments that also carry the parent control's location, alongside the standard
 * button, click count, position and wheel delta.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Garvanor.Controls.Collapse
{
    public class CollapseMouseEventArgs : MouseEventArgs
    {
        public readonly Point ParentControlLocation;

        public CollapseMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta, Point parentControlLocation)
            : base(button, clicks, x, y, delta)
        {
            ParentControlLocation = parentControlLocation;
        }
    }
}
