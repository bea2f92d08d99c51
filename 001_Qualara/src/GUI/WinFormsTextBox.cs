/*
 * Adapts a Windows Forms TextBoxBase to IAnyTextBox by forwarding every member to the wrapped box;
 * no state is kept here.
 */
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Wraps a Windows Forms <see cref="TextBoxBase"/>.
    /// </summary>
    public class WinFormsTextBox : IAnyTextBox
    {
        private readonly TextBoxBase textBox;

        public WinFormsTextBox(TextBoxBase textBox)
        {
            this.textBox = textBox;
        }

        /// <summary>
        /// The wrapped box itself is returned as the control that owns the text.
        /// </summary>
        public Control ParentControl => textBox;

        public string Text
        {
            get => textBox.Text;
            set => textBox.Text = value;
        }

        public string SelectedText => textBox.SelectedText;

        public int SelectionStart => textBox.SelectionStart;

        public int SelectionLength => textBox.SelectionLength;

        public void SelectRange(int start, int length)
        {
            // The start-and-length selection maps directly onto TextBoxBase.Select, which takes
            // the same two values.
            textBox.Select(start, length);
        }

        public void SelectAll()
        {
            textBox.SelectAll();
        }
    }
}
