using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// The radio button group used across the forms.
    /// </summary>
    public class RadioGroupEx : RadioGroup
    {
        /// <summary>Whether the checked item is the one with this value (its text).</summary>
        public bool IsChecked(string value)
        {
            return Equals(EditValue, value);
        }

        /// <summary>Checks the item whose value (its text) is given.</summary>
        public void SelectByText(string value)
        {
            EditValue = value;
        }
    }
}
