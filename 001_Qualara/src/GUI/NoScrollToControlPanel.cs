using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// A panel whose scroll position stays put when a child control receives focus.
    /// </summary>
    public class NoScrollToControlPanel : Panel
    {
        /// <summary>
        /// https://stackoverflow.com/questions/2057005/prevent-windows-form-panel-scroll
        /// Prevent scrolling when an embedded control gets focus.
        /// Lets the DisplayRectangle stay at current scroll position
        /// Still allows scrolling when using the horizontal or vertical scrollbar
        /// </summary>
        /// <param name="activeControl"></param>
        protected override Point ScrollToControl(Control activeControl)
        {
            // Returning the current location prevents the panel from 
            // scrolling when a control is activated.
            return DisplayRectangle.Location;
        }
    }
}
