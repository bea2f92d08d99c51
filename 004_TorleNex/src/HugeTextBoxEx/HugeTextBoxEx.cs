using Qualara.GUI.HugeTextBox;

namespace TorleNex.HugeTextBoxEx
{
    /// <summary>
    /// The huge text box as the DevExpress-styled forms place it.
    /// </summary>
    public class HugeTextBoxEx : HugeTextBox
    {
    }
}
