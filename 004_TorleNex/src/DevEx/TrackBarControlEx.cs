using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// The slider used across the forms.
    /// </summary>
    public class TrackBarControlEx : TrackBarControl
    {
    }
}
