using DevExpress.XtraEditors;

namespace TorleNex.DevEx
{
    /// <summary>
    /// A progress bar that callers drive through <see cref="IAnyProgressBar"/>; the range and step
    /// are those of its Properties.
    /// </summary>
    public class ProgressBarEx : ProgressBarControl, IAnyProgressBar
    {
        public new int Minimum
        {
            get => Properties.Minimum;
            set => Properties.Minimum = value;
        }

        public new int Maximum
        {
            get => Properties.Maximum;
            set => Properties.Maximum = value;
        }

        public new int Step
        {
            get => Properties.Step;
            set => Properties.Step = value;
        }
    }
}
