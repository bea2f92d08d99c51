using System;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// A tab control of any toolkit, its pages known by name.
    /// </summary>
    public interface IAnyTabControl
    {
        Control ParentControl { get; }

        string SelectedTabName { get; set; }

        void SetTabVisible(string tabName, bool visible, bool force = false);

        event EventHandler SelectedPageChanged;
    }
}
