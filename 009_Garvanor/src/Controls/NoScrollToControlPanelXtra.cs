using DevExpress.XtraEditors;
using System.Drawing;
using System.Windows.Forms;

namespace Garvanor.Controls
{
    /// <summary>
    /// This class Overrides DevExpress's code to keep the panel from scrolling when you switch the focus to a control that is only partly visible.
    /// </summary>
    public class NoScrollToControlPanelXtra : XtraScrollableControl
    {
        /// <summary>
        /// Returning the current display origin instead of the control's position means focusing a
        /// partly visible child leaves the scroll offset unchanged.
        /// </summary>
        protected override Point ScrollToControl(Control activeControl)
        {
            return this.DisplayRectangle.Location;
        }
    }
}
