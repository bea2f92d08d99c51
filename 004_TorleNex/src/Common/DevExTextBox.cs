/*
 * Exposes a DevExpress TextEdit through IAnyTextBox, passing text and selection reads and writes
 * straight to the editor.
 */
using DevExpress.XtraEditors;
using Qualara.GUI;
using System.Windows.Forms;
using JetBrains.Annotations;

namespace TorleNex.Common
{
    /// <summary>
    /// Wraps <see cref="TextEdit"/>.
    /// </summary>
    public class DevExTextBox : IAnyTextBox
    {
        public Control ParentControl => _textBox;

        private readonly TextEdit _textBox;

        public DevExTextBox([NotNull] TextEdit textBox)
        {
            _textBox = textBox;
        }

        public string Text
        {
            get => _textBox.Text;
            set => _textBox.Text = value;
        }

        public string SelectedText => _textBox.SelectedText;

        public int SelectionStart => _textBox.SelectionStart;

        public int SelectionLength => _textBox.SelectionLength;

        /// <summary>
        /// No range check is done here; start and length go straight to the editor, start first.
        /// </summary>
        public void SelectRange(int start, int length)
        {
            _textBox.SelectionStart = start;
            _textBox.SelectionLength = length;
        }

        public void SelectAll()
        {
            _textBox.SelectAll();
        }
    }
}
