namespace Garvanor.Forms
{
    /// <summary>
    /// Shows the sequence of a map region with its tracks; a measurement between two guides
    /// dropped on the tracks is shown in the status line.
    /// </summary>
    public partial class ExtractSeqForm : DevExpress.XtraEditors.XtraForm
    {
        private ExtractSeqForm()
        {
            InitializeComponent();
        }

        public void SetMeasurement(int distance)
        {
            labelMeasurement.Text = "Length: " + distance.ToString("N0");
        }

        public void ClearMeasurement()
        {
            labelMeasurement.Text = string.Empty;
        }
    }
}
