using System;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// A label of any toolkit.
    /// </summary>
    public interface IAnyLabel
    {
        string Text { get; set; }

        bool Visible { get; set; }

        Color ForeColor { get; set; }

        bool Underlined { get; set; }

        bool AutoEllipsis { get; set; }

        Control WrappedLabel { get; }

        event MouseEventHandler MouseClick;

        /// <summary>
        /// Raised when the label's handle is created.
        /// </summary>
        event EventHandler Loaded;
    }
}
