using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// The two-panel splitter used across the forms.
    /// </summary>
    public class SplitContainerEx : SplitContainerControl
    {
    }
}
