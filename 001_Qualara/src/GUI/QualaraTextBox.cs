/*
 * Text box that handles Ctrl+A itself by selecting all of its text.
 */
using System.Windows.Forms;

namespace Qualara.GUI
{
    public class QualaraTextBox : TextBox
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only Control is checked, so Ctrl+Shift+A also selects all; SuppressKeyPress stops
            // the keystroke from reaching the control as a character.
            if (e.Control && e.KeyCode == Keys.A)
            {
                SelectAll();
                e.SuppressKeyPress = true;
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
