using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// The radio button group used across the forms.
    /// </summary>
    public class RadioGroupEx : RadioGroup
    {
    }
}
