using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// A text box of any toolkit: its text and its selection.
    /// </summary>
    public interface IAnyTextBox
    {
        Control ParentControl { get; }

        string Text { get; set; }

        string SelectedText { get; }

        int SelectionStart { get; }

        int SelectionLength { get; }

        void SelectRange(int start, int length);

        void SelectAll();
    }
}
