using System.Windows.Forms;
using DevExpress.XtraEditors;
using Garvanor.Controls.SyntenyMatrix;

namespace Garvanor.Forms
{
    public partial class SyntenyMatrixForm : DevExpress.XtraEditors.XtraForm
    {
        public SyntenyMatrixForm()
        {
            InitializeComponent();
            // Escape closes the form; the control holds no close button to stand as the form's
            // cancel button, so the form reads the key before the control does.
            KeyPreview = true;
            KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                    Close();
            };
        }
    }
}
