using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// The numeric spin editor used across the forms.
    /// </summary>
    public class SpinEditEx : SpinEdit
    {
    }
}
