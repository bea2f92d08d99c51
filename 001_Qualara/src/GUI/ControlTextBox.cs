using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Wraps any control as a text box over its Text. A plain control has no selection of its own,
    /// so the selection is kept here.
    /// </summary>
    public class ControlTextBox : IAnyTextBox
    {
        private readonly Control control;

        public ControlTextBox(Control control)
        {
            this.control = control;
        }

        public Control ParentControl => control;

        public string Text
        {
            get => control.Text;
            set => control.Text = value;
        }

        public string SelectedText
        {
            get
            {
                var text = Text ?? "";
                var start = System.Math.Min(SelectionStart, text.Length);
                return text.Substring(start, System.Math.Min(SelectionLength, text.Length - start));
            }
        }

        public int SelectionStart { get; private set; }

        public int SelectionLength { get; private set; }

        public void SelectRange(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
        }

        public void SelectAll()
        {
            SelectRange(0, Text?.Length ?? 0);
        }
    }
}
