using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// The multi-line text editor used across the forms.
    /// </summary>
    public class MemoEditEx : MemoEdit
    {
    }
}
