/*
 * Dialog that collects a trimmed, non-empty source name into Source. OK stays disabled until the
 * box has non-blank text, and closing with any result other than OK clears Source.
 */
using DevExpress.XtraEditors;
using System;
using System.Windows.Forms;

namespace LandaNor
{
    public partial class AddSourceForm : XtraForm
    {
        public string Source = "";

        public AddSourceForm()
        {
            InitializeComponent();
        }

        private void AddSourceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                Source = textBoxSource.Text.Trim();
                // Checked again at close so OK never returns a blank Source; setting e.Cancel
                // keeps the dialog open.
                if(Source.Length == 0)
                {
                    MessageBox.Show("Source cannot be empty");
                    e.Cancel = true;
                }
            }
            else
            {
                Source = "";
            }
        }

        private void TextBoxSource_EditValueChanged(object sender, EventArgs e)
        {
            Source = textBoxSource.Text.Trim();
            buttonOK.Enabled = Source.Length > 0;
        }
    }
}
