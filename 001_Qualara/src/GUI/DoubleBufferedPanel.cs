/*
 * Panel that turns on WinForms double buffering when created, reducing repaint flicker.
 */
using System.Windows.Forms;

namespace Qualara.GUI
{
    public partial class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel()
        {
            DoubleBuffered = true;
        }
    }
}
